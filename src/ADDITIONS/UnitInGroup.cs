/*
 * Describes one unit entry inside a group: a bot id resolved against Storage.Units, a level, a
 * size, a wave, a kind from TypeE and two flags. The three constructors mirror each other: one
 * reads a JSON hash, one takes explicit values and one copies another instance. Level, Size and
 * Wave each sit in their own IntEx wrapper and are exposed as ints that only the constructors set.
 * The bot stays a raw id that is looked up on each read of Bot and checked by IsAllLinksValid.
 */
namespace ServerData {
	public class UnitInGroup {
		internal readonly bool IsRemoveHelm;

		internal readonly bool PutInRandomWave;

		internal readonly Storage Storage;

		internal readonly UnitInGroup.TypeE Type;

		private readonly int _Bot;

		/// <summary>
		/// The field initializer creates each wrapper before any constructor body runs. That is why
		/// the value constructor can assign Level, Size and Wave through their private setters.
		/// </summary>
		private readonly Assets.Plugins.Common.IntEx Level_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx Size_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		private readonly Assets.Plugins.Common.IntEx Wave_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		internal UnitInGroup(UnitInGroup other) {
			this.Storage = other.Storage;
			this._Bot = other._Bot;
			this.Level_countable_helper__.Val = other.Level_countable_helper__.Val;
			this.Size_countable_helper__.Val = other.Size_countable_helper__.Val;
			this.Type = other.Type;
			this.IsRemoveHelm = other.IsRemoveHelm;
			// The wrapped values are copied one by one, so the new instance never shares an IntEx
			// with the source.
			this.Wave_countable_helper__.Val = other.Wave_countable_helper__.Val;
			this.PutInRandomWave = other.PutInRandomWave;
		}

		internal UnitInGroup(Storage storage, System.Collections.Generic.Dictionary<string, object> hash) {
			this.Storage = storage;
			JsonUtils.GetValues values = new JsonUtils.GetValues(null, hash);
			// Keys that are absent give the fallback in the last argument: 0 for the id and the
			// numbers, false for both flags.
			values.Get(out this._Bot, "bot", 0);
			this.Level_countable_helper__.Val = JsonUtils.JsonGetInt("level", hash, 0);
			this.Size_countable_helper__.Val = JsonUtils.JsonGetInt("size", hash, 0);
			// Enum.ToObject does not check whether the int is a member of TypeE. A missing "type"
			// gives 0, which is Ordinary, and an int such as 7 gives a TypeE value with no name.
			this.Type = (UnitInGroup.TypeE)System.Enum.ToObject(typeof(UnitInGroup.TypeE), values.GetInt("type", 0));
			values.Get(out this.IsRemoveHelm, "isRemoveHelm", false);
			this.Wave_countable_helper__.Val = JsonUtils.JsonGetInt("wave", hash, 0);
			values.Get(out this.PutInRandomWave, "putInRandomWave", false);
		}

		internal UnitInGroup(Storage storage, int Bot_, int Level_, int Size_, UnitInGroup.TypeE Type_, bool IsRemoveHelm_, int Wave_, bool PutInRandomWave_) {
			this.Storage = storage;
			this._Bot = Bot_;
			this.Level = Level_;
			this.Size = Size_;
			this.Type = Type_;
			this.IsRemoveHelm = IsRemoveHelm_;
			this.Wave = Wave_;
			this.PutInRandomWave = PutInRandomWave_;
		}

		internal Unit Bot {
			get {
				// Resolves the stored id through Storage.Units on every access; nothing is cached.
				return Utils.GetFrom<Unit>(this.Storage.Units, this._Bot, "Bot");
			}
		}

		internal int Level {
			get {
				return this.Level_countable_helper__.Val;
			} private set {
				this.Level_countable_helper__.Val = value;
			}
		}

		internal int Size {
			get {
				return this.Size_countable_helper__.Val;
			} private set {
				this.Size_countable_helper__.Val = value;
			}
		}

		internal int Wave {
			get {
				return this.Wave_countable_helper__.Val;
			} private set {
				this.Wave_countable_helper__.Val = value;
			}
		}

		public override string ToString() {
			// Uses the raw bot id, so no unit lookup happens while formatting.
			return string.Format("Bot={0}, Level={1}, Size={2}, Type={3}, IsRemoveHelm={4}, Wave={5}, PutInRandomWave={6}", Utils.ToString(this._Bot), Utils.ToString(this.Level), Utils.ToString(this.Size), Utils.ToString(this.Type), Utils.ToString(this.IsRemoveHelm), Utils.ToString(this.Wave), Utils.ToString(this.PutInRandomWave));
		}

		internal bool IsAllLinksValid() {
			if ( ! Utils.IsGetFromValid<Unit>(this.Storage.Units, this._Bot, "Bot")) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Ordinary is 0, so it is the kind an entry gets when the JSON has no "type". None sits at
		/// int.MaxValue, well apart from the small codes.
		/// </summary>
		public enum TypeE {
			Capitan = 1,

			Boss = 2,

			Ordinary = 0,

			Ally = 3,

			InPVP = 4,

			None = 2147483647
		}
	} // class UnitInGroup
} // namespace ServerData
