/*
 * Describes one bot entry with a weight, level, speed and life, plus two id links: a UnitsGroup
 * for the bot and a Bonus for its drop. An entry is built from a JSON dictionary, from arguments,
 * or by copying another entry. The links are resolved against the shared Storage only when Bot or
 * Drop is read. IsAllLinksValid checks both ids against their collections.
 */
using System.Collections.Generic;

namespace ServerData {
	public class AssaultBot {
		internal readonly float Speed;
		internal readonly Storage Storage;
		private readonly int _Bot;
		private readonly int _Drop;
		private readonly Assets.Plugins.Common.IntEx Level_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		private readonly Assets.Plugins.Common.IntEx Life_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		private readonly Assets.Plugins.Common.IntEx Weight_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		internal AssaultBot(AssaultBot other) {
			this.Storage = other.Storage;
			this.Weight_countable_helper__.Val = other.Weight_countable_helper__.Val;
			this._Bot = other._Bot;
			this.Level_countable_helper__.Val = other.Level_countable_helper__.Val;
			this.Speed = other.Speed;
			this.Life_countable_helper__.Val = other.Life_countable_helper__.Val;
			this._Drop = other._Drop;
		}
		
		/// <summary>
		/// Weight, level and life use JsonUtils.JsonGetInt with a default of 0, while the two ids
		/// and the speed go through hashget with defaults of 0 and 0f.
		/// </summary>
		internal AssaultBot(Storage storage, Dictionary<string,object> hash) {
			this.Storage = storage;
			var hashget = new JsonUtils.GetValues(null, hash);
			this.Weight_countable_helper__.Val = JsonUtils.JsonGetInt("weight", hash, 0);
			hashget.Get(out this._Bot, "bot", 0);
			this.Level_countable_helper__.Val = JsonUtils.JsonGetInt("level", hash, 0);
			hashget.Get(out this.Speed, "speed", 0f);
			this.Life_countable_helper__.Val = JsonUtils.JsonGetInt("life", hash, 0);
			hashget.Get(out this._Drop, "drop", 0);
		}
		
		internal AssaultBot(Storage storage, int Weight_, int Bot_, int Level_, float Speed_, int Life_, int Drop_) {
			this.Storage = storage;
			this.Weight = Weight_;
			this._Bot = Bot_;
			this.Level = Level_;
			this.Speed = Speed_;
			this.Life = Life_;
			this._Drop = Drop_;
		}
		
		/// <summary>
		/// Looks the group up in Storage.UnitsGroups on each read; Drop does the same lookup in
		/// Storage.Bonus.
		/// </summary>
		internal UnitsGroup Bot { get { return this.Storage.UnitsGroups.GetFrom(_Bot, "Bot"); } }
		internal Bonus Drop { get { return this.Storage.Bonus.GetFrom(_Drop, "Drop"); } }
		internal int Level {
			get { return Level_countable_helper__.Val; }
			private set { Level_countable_helper__.Val = value; }
		}
		
		internal int Life {
			get { return Life_countable_helper__.Val; }
			private set { Life_countable_helper__.Val = value; }
		}
		
		internal int Weight {
			get { return Weight_countable_helper__.Val; }
			private set { Weight_countable_helper__.Val = value; }
		}
		
		public override string ToString() {
			// Bot and Drop are printed as raw ids, so printing triggers no lookup.
			return string.Format("Weight={0}, Bot={1}, Level={2}, Speed={3}, Life={4}, Drop={5}", Utils.ToString(Weight), Utils.ToString(_Bot), Utils.ToString(Level), Utils.ToString(Speed), Utils.ToString(Life), Utils.ToString(_Drop));
		}
		
		internal bool IsAllLinksValid() {
			// Stops at the first failing link, so when the Bot id is bad the Drop id is never
			// checked.
			if( !this.Storage.UnitsGroups.IsGetFromValid(_Bot, "Bot") ) return false;
			if( !this.Storage.Bonus.IsGetFromValid(_Drop, "Drop") ) return false;
			return true;
		}
	}
}
