/*
 * Holds one placement of a unit group read from server data: a group id, a count, a zone name, a
 * boss flag and three more string fields. Instances are built from a JSON hash, from explicit
 * values, or by copying another instance, and every instance keeps the Storage it was given. The
 * group id stays a raw int and is resolved against Storage.UnitsGroups only when GroupId is read.
 * IsAllLinksValid runs the same lookup as a yes/no check.
 */
namespace ServerData {
	public class UnitGroupLocation {
		internal readonly string GuardPoints;

		internal readonly bool IsBoss;

		internal readonly string OpenZones;

		internal readonly Storage Storage;

		internal readonly string UnitsDrop;

		internal readonly string Zone;

		private readonly int _GroupId;

		/// <summary>
		/// Count is kept in this per-instance IntEx wrapper rather than in a plain int. The field
		/// initializer creates the wrapper before any constructor body runs, so every constructor
		/// can write through Count or .Val.
		/// </summary>
		private readonly Assets.Plugins.Common.IntEx Count_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

		internal UnitGroupLocation(UnitGroupLocation other) {
			this.Storage = other.Storage;
			this._GroupId = other._GroupId;
			// Copies the wrapped value, not the wrapper, so the copy and the source each keep
			// their own IntEx.
			this.Count_countable_helper__.Val = other.Count_countable_helper__.Val;
			this.Zone = other.Zone;
			this.IsBoss = other.IsBoss;
			this.OpenZones = other.OpenZones;
			this.UnitsDrop = other.UnitsDrop;
			this.GuardPoints = other.GuardPoints;
		}

		internal UnitGroupLocation(Storage storage, System.Collections.Generic.Dictionary<string, object> hash) {
			this.Storage = storage;
			JsonUtils.GetValues values = new JsonUtils.GetValues(null, hash);
			// A missing key falls back to the last argument: 0 for the id and the count, an empty
			// string for text, and false for the flag.
			values.Get(out this._GroupId, "groupId", 0);
			this.Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", hash, 0);
			values.Get(out this.Zone, "zone", string.Empty);
			values.Get(out this.IsBoss, "isBoss", false);
			values.Get(out this.OpenZones, "openZones", string.Empty);
			values.Get(out this.UnitsDrop, "unitsDrop", string.Empty);
			values.Get(out this.GuardPoints, "guardPoints", string.Empty);
		}

		internal UnitGroupLocation(Storage storage, int GroupId_, int Count_, string Zone_, bool IsBoss_, string OpenZones_, string UnitsDrop_, string GuardPoints_) {
			this.Storage = storage;
			this._GroupId = GroupId_;
			// Goes through the private setter, which writes into the wrapper the field initializer
			// already created.
			this.Count = Count_;
			this.Zone = Zone_;
			this.IsBoss = IsBoss_;
			this.OpenZones = OpenZones_;
			this.UnitsDrop = UnitsDrop_;
			this.GuardPoints = GuardPoints_;
		}

		internal int Count {
			get {
				return this.Count_countable_helper__.Val;
			} private set {
				this.Count_countable_helper__.Val = value;
			}
		}

		internal UnitsGroup GroupId {
			get {
				// Looks the id up on every read and caches nothing, so a change to
				// Storage.UnitsGroups shows on the next access.
				return Utils.GetFrom<UnitsGroup>(this.Storage.UnitsGroups, this._GroupId, "GroupId");
			}
		}

		public override string ToString() {
			// Prints the raw group id rather than the resolved group, so formatting does no
			// Storage lookup.
			return string.Format("GroupId={0}, Count={1}, Zone={2}, IsBoss={3}, OpenZones={4}, UnitsDrop={5}, GuardPoints={6}", Utils.ToString(this._GroupId), Utils.ToString(this.Count), Utils.ToString(this.Zone), Utils.ToString(this.IsBoss), Utils.ToString(this.OpenZones), Utils.ToString(this.UnitsDrop), Utils.ToString(this.GuardPoints));
		}

		/// <summary>
		/// With a single link, the result of this one lookup check is the whole answer.
		/// </summary>
		internal bool IsAllLinksValid() {
			if ( ! Utils.IsGetFromValid<UnitsGroup>(this.Storage.UnitsGroups, this._GroupId, "GroupId")) {
				return false;
			}
			return true;
		}
	} // class UnitGroupLocation
} // namespace ServerData
