/*
 * Holds read-only game data records built from parsed JSON dictionaries: assault waves, bag and
 * bonus entries, bot kinds and bot tags. Each class can be built by copying another instance, by
 * reading keys from a hash, or from explicit values. When a key is missing from the hash, the
 * field gets 0, false or an empty string. Integer fields live in IntEx holders read and written
 * through Val. References to other records are kept as integer ids and looked up on demand in
 * collections on the shared Storage. IsAllLinksValid, where a class has it, checks those ids
 * against the same collections without resolving them.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData {
	/// <summary>
	/// Six integer settings for one wave, with no links to other records, so it needs no
	/// IsAllLinksValid check.
	/// </summary>
	public class AssaultWave {

		internal readonly Storage Storage;
		private readonly IntEx Chance_countable_helper__ = IntEx.Create();
		private readonly IntEx Level_countable_helper__ = IntEx.Create();
		private readonly IntEx MaxEnergy_countable_helper__ = IntEx.Create();
		private readonly IntEx MaxInterval_countable_helper__ = IntEx.Create();
		private readonly IntEx MinEnergy_countable_helper__ = IntEx.Create();
		private readonly IntEx MinInterval_countable_helper__ = IntEx.Create();

		/// <summary>
		/// Copies each value out of the other instance's holders into this instance's own, so the
		/// two never share an IntEx; only Storage is shared.
		/// </summary>
		internal AssaultWave(AssaultWave other) {
			Storage = other.Storage;
			MinEnergy_countable_helper__.Val = other.MinEnergy_countable_helper__.Val;
			MaxEnergy_countable_helper__.Val = other.MaxEnergy_countable_helper__.Val;
			Level_countable_helper__.Val = other.Level_countable_helper__.Val;
			MinInterval_countable_helper__.Val = other.MinInterval_countable_helper__.Val;
			MaxInterval_countable_helper__.Val = other.MaxInterval_countable_helper__.Val;
			Chance_countable_helper__.Val = other.Chance_countable_helper__.Val;
		}

		internal AssaultWave(Storage storage, Dictionary<string, object> hash) {
			Storage = storage;
			var values = new JsonUtils.GetValues(null, hash);
			// Keys are camelCase forms of the property names. Values are stored as given, with
			// nothing checking that each Min value lies at or below its Max.
			MinEnergy_countable_helper__.Val = JsonUtils.JsonGetInt("minEnergy", hash, 0);
			MaxEnergy_countable_helper__.Val = JsonUtils.JsonGetInt("maxEnergy", hash, 0);
			Level_countable_helper__.Val = JsonUtils.JsonGetInt("level", hash, 0);
			MinInterval_countable_helper__.Val = JsonUtils.JsonGetInt("minInterval", hash, 0);
			MaxInterval_countable_helper__.Val = JsonUtils.JsonGetInt("maxInterval", hash, 0);
			Chance_countable_helper__.Val = JsonUtils.JsonGetInt("chance", hash, 0);
		}

		/// <summary>
		/// Writes through the private setters, which store into the same holders the hash
		/// constructor fills directly.
		/// </summary>
		internal AssaultWave(Storage storage, int MinEnergy, int MaxEnergy, int Level, int MinInterval, int MaxInterval, int Chance) {
			Storage = storage;
			this.MinEnergy = MinEnergy;
			this.MaxEnergy = MaxEnergy;
			this.Level = Level;
			this.MinInterval = MinInterval;
			this.MaxInterval = MaxInterval;
			this.Chance = Chance;
		}

		/// <summary>
		/// The setter is private, so after construction the value can only be read.
		/// </summary>
		internal int Chance {
			get {
				return Chance_countable_helper__.Val;
			}
			private set {
				Chance_countable_helper__.Val = value;
			}
		}

		internal int Level {
			get {
				return Level_countable_helper__.Val;
			}
			private set {
				Level_countable_helper__.Val = value;
			}
		}

		internal int MaxEnergy {
			get {
				return MaxEnergy_countable_helper__.Val;
			}
			private set {
				MaxEnergy_countable_helper__.Val = value;
			}
		}

		internal int MaxInterval {
			get {
				return MaxInterval_countable_helper__.Val;
			}
			private set {
				MaxInterval_countable_helper__.Val = value;
			}
		}

		internal int MinEnergy {
			get {
				return MinEnergy_countable_helper__.Val;
			}
			private set {
				MinEnergy_countable_helper__.Val = value;
			}
		}

		internal int MinInterval {
			get {
				return MinInterval_countable_helper__.Val;
			}
			private set {
				MinInterval_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// Lists the six values in the order the constructors take them, not in field declaration
		/// order.
		/// </summary>
		public override string ToString() {
			return string.Format("MinEnergy={0}, MaxEnergy={1}, Level={2}, MinInterval={3}, MaxInterval={4}, Chance={5}", Utils.ToString(MinEnergy), Utils.ToString(MaxEnergy), Utils.ToString(Level), Utils.ToString(MinInterval), Utils.ToString(MaxInterval), Utils.ToString(Chance));
		}

	}

	/// <summary>
	/// An item count whose item is stored as an id into Storage.Items rather than as an object.
	/// </summary>
	public class BagElement {

		internal readonly Storage Storage;
		/// <summary>
		/// A plain int rather than an IntEx; it is an id, resolved through the Item property.
		/// </summary>
		private readonly int _Item;
		private readonly IntEx Count_countable_helper__ = IntEx.Create();

		internal BagElement(BagElement other) {
			Storage = other.Storage;
			_Item = other._Item;
			Count_countable_helper__.Val = other.Count_countable_helper__.Val;
		}

		internal BagElement(Storage storage, Dictionary<string, object> hash) {
			Storage = storage;
			var values = new JsonUtils.GetValues(null, hash);
			// The item id is read as a plain int through GetValues, while the count goes through
			// JsonUtils.JsonGetInt into its holder.
			values.Get(out _Item, "item", 0);
			Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", hash, 0);
		}

		internal BagElement(Storage storage, int Item, int Count) {
			Storage = storage;
			_Item = Item;
			this.Count = Count;
		}

		internal int Count {
			get {
				return Count_countable_helper__.Val;
			}
			private set {
				Count_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// Looks the id up in Storage.Items on every access, so the result follows the storage's
		/// current contents; the label "Item" is passed along with the id.
		/// </summary>
		internal Item Item {
			get {
				return Utils.GetFrom<Item>(Storage.Items, _Item, "Item");
			}
		}

		public override string ToString() {
			// Prints the raw id, not the resolved Item, so formatting never looks anything up in
			// Storage.
			return string.Format("Item={0}, Count={1}", Utils.ToString(_Item), Utils.ToString(Count));
		}

		/// <summary>
		/// Returns false when Utils.IsGetFromValid rejects the id for Storage.Items; an id of 0
		/// from a missing key is checked like any other.
		/// </summary>
		internal bool IsAllLinksValid() {
			if (!Utils.IsGetFromValid<Item>(Storage.Items, _Item, "Item")) {
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// A group of BonusElement entries plus DropAll and GiveCount; unlike the element classes, it
	/// carries an id through ServerDataEntry.
	/// </summary>
	public class Bonus : ServerDataEntry {

		internal readonly bool DropAll;
		internal readonly Storage Storage;
		private BonusElement[] _Items;
		private readonly IntEx GiveCount_countable_helper__ = IntEx.Create();

		internal Bonus(Bonus other) :
			base(other.Id) {
			Storage = other.Storage;
			// The element array is shared with the source, not copied, so both Bonus instances
			// hold the same BonusElement objects.
			_Items = other._Items;
			DropAll = other.DropAll;
			GiveCount_countable_helper__.Val = other.GiveCount_countable_helper__.Val;
		}

		internal Bonus(int id, Storage storage, Dictionary<string, object> hash) :
			base(id) {
			Storage = storage;
			var values = new JsonUtils.GetValues(null, hash);
			// GetArray gets StorageBase.IsValidVersionFilter and a factory that builds each
			// element from its entry hash with this same storage.
			_Items = values.GetArray<BonusElement, Dictionary<string, object>>(
				"items",
				StorageBase.IsValidVersionFilter,
				objHash => new BonusElement(storage, objHash));
			values.Get(out DropAll, "dropAll", false);
			GiveCount_countable_helper__.Val = JsonUtils.JsonGetInt("giveCount", hash, 0);
		}

		internal Bonus(Storage storage, int id, BonusElement[] Items, bool DropAll, int GiveCount) :
			base(id) {
			Storage = storage;
			_Items = Items;
			this.DropAll = DropAll;
			this.GiveCount = GiveCount;
		}

		internal int GiveCount {
			get {
				return GiveCount_countable_helper__.Val;
			}
			private set {
				GiveCount_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// Returns the stored array itself, so every caller gets the same instance.
		/// </summary>
		internal BonusElement[] Items {
			get {
				return _Items;
			}
		}

		public override string ToString() {
			return string.Format("Items={0}, DropAll={1}, GiveCount={2}", Utils.ToString<BonusElement>(_Items), Utils.ToString(DropAll), Utils.ToString(GiveCount));
		}
	}

	/// <summary>
	/// One possible reward: an item id with a count and a Prob value, plus two flags.
	/// </summary>
	public class BonusElement {

		internal readonly bool DropFromBaseAttackers;
		internal readonly bool GiveAlways;
		internal readonly Storage Storage;
		private readonly int _Item;
		private readonly IntEx Count_countable_helper__ = IntEx.Create();
		private readonly IntEx Prob_countable_helper__ = IntEx.Create();

		internal BonusElement(BonusElement other) {
			Storage = other.Storage;
			Prob_countable_helper__.Val = other.Prob_countable_helper__.Val;
			_Item = other._Item;
			Count_countable_helper__.Val = other.Count_countable_helper__.Val;
			GiveAlways = other.GiveAlways;
			DropFromBaseAttackers = other.DropFromBaseAttackers;
		}

		internal BonusElement(Storage storage, Dictionary<string, object> hash) {
			Storage = storage;
			var values = new JsonUtils.GetValues(null, hash);
			// Prob and Count go into IntEx holders and the item id stays a plain int. The two
			// flags are readonly fields set through out parameters, which C# allows only inside a
			// constructor.
			Prob_countable_helper__.Val = JsonUtils.JsonGetInt("prob", hash, 0);
			values.Get(out _Item, "item", 0);
			Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", hash, 0);
			values.Get(out GiveAlways, "giveAlways", false);
			values.Get(out DropFromBaseAttackers, "dropFromBaseAttackers", false);
		}

		internal BonusElement(Storage storage, int Prob, int Item, int Count, bool GiveAlways, bool DropFromBaseAttackers) {
			Storage = storage;
			this.Prob = Prob;
			_Item = Item;
			this.Count = Count;
			this.GiveAlways = GiveAlways;
			this.DropFromBaseAttackers = DropFromBaseAttackers;
		}

		internal int Count {
			get {
				return Count_countable_helper__.Val;
			}
			private set {
				Count_countable_helper__.Val = value;
			}
		}

		/// <summary>
		/// Resolves the id against Storage.Items on each call, using the same lookup as
		/// BagElement.Item.
		/// </summary>
		internal Item Item {
			get {
				return Utils.GetFrom<Item>(Storage.Items, _Item, "Item");
			}
		}

		internal int Prob {
			get {
				return Prob_countable_helper__.Val;
			}
			private set {
				Prob_countable_helper__.Val = value;
			}
		}

		public override string ToString() {
			return string.Format("Prob={0}, Item={1}, Count={2}, GiveAlways={3}, DropFromBaseAttackers={4}", Utils.ToString(Prob), Utils.ToString(_Item), Utils.ToString(Count), Utils.ToString(GiveAlways), Utils.ToString(DropFromBaseAttackers));
		}

		/// <summary>
		/// Checks only the item link; Prob and Count are not range-checked here.
		/// </summary>
		internal bool IsAllLinksValid() {
			if (!Utils.IsGetFromValid<Item>(Storage.Items, _Item, "Item")) {
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// A titled record that links by id to one Unit in Storage.Units.
	/// </summary>
	public class BotKind : ServerDataEntry {

		internal readonly Storage Storage;
		internal readonly string Title;
		private readonly int _Bot;

		internal BotKind(BotKind other) :
			base(other.Id) {
			Storage = other.Storage;
			Title = other.Title;
			_Bot = other._Bot;
		}

		internal BotKind(int id, Storage storage, Dictionary<string, object> hash) :
			base(id) {
			Storage = storage;
			var values = new JsonUtils.GetValues(null, hash);
			values.Get(out Title, "title", string.Empty);
			values.Get(out _Bot, "bot", 0);
		}

		internal BotKind(Storage storage, int id, string Title, int Bot) :
			base(id) {
			Storage = storage;
			this.Title = Title;
			_Bot = Bot;
		}

		internal Unit Bot {
			get {
				// Unlike the item lookups, this GetFrom call also receives the owning record as
				// its first argument.
				return Utils.GetFrom<Unit>(this, Storage.Units, _Bot, "Bot");
			}
		}

		public override string ToString() {
			return string.Format("Title={0}, Bot={1}", Utils.ToString(Title), Utils.ToString(_Bot));
		}

		/// <summary>
		/// Checks the Bot id against Storage.Units with IsGetFromValid, without going through the
		/// Bot property.
		/// </summary>
		internal bool IsAllLinksValid() {
			if (!Utils.IsGetFromValid<Unit>(Storage.Units, _Bot, "Bot")) {
				return false;
			}
			return true;
		}
	}

	public class BotTag : ServerDataEntry {

		internal readonly Storage Storage;
		internal readonly string Title;
		/// <summary>
		/// Unlike the other id fields, this one is internal, and it starts as an empty list. The
		/// copy and explicit constructors replace it with the given list, which must not be null,
		/// because IncludeList, ToString and IsAllLinksValid all enumerate it.
		/// </summary>
		internal readonly List<int> _IncludeList = new List<int>();
		private readonly IntEx LevelMax_countable_helper__ = IntEx.Create();
		private readonly IntEx LevelMin_countable_helper__ = IntEx.Create();

		internal BotTag(BotTag other) :
			base(other.Id) {
			Storage = other.Storage;
			Title = other.Title;
			// The list reference is shared, so ids added to one tag's list also show up in its
			// copy.
			_IncludeList = other._IncludeList;
			LevelMin_countable_helper__.Val = other.LevelMin_countable_helper__.Val;
			LevelMax_countable_helper__.Val = other.LevelMax_countable_helper__.Val;
		}

		internal BotTag(int id, Storage storage, Dictionary<string, object> hash) :
			base(id) {
			Storage = storage;
			var values = new JsonUtils.GetValues(null, hash);
			values.Get(out Title, "title", string.Empty);
			// Fills the existing empty list from "includeList" rather than replacing it.
			values.Get(_IncludeList, "includeList");
			LevelMin_countable_helper__.Val = JsonUtils.JsonGetInt("levelMin", hash, 0);
			LevelMax_countable_helper__.Val = JsonUtils.JsonGetInt("levelMax", hash, 0);
		}

		internal BotTag(Storage storage, int id, string Title, List<int> IncludeList, int LevelMin, int LevelMax) :
			base(id) {
			Storage = storage;
			this.Title = Title;
			_IncludeList = IncludeList;
			this.LevelMin = LevelMin;
			this.LevelMax = LevelMax;
		}

		/// <summary>
		/// A lazy iterator: each enumeration walks the ids again and resolves each one in
		/// Storage.BotTags. Nothing here follows the included tags any further.
		/// </summary>
		internal IEnumerable<BotTag> IncludeList {
			get {
				foreach (var i in _IncludeList) {
					yield return Utils.GetFrom<BotTag>(this, Storage.BotTags, i, "_IncludeList");
				}
			}
		}

		internal int LevelMax {
			get {
				return LevelMax_countable_helper__.Val;
			}
			private set {
				LevelMax_countable_helper__.Val = value;
			}
		}

		internal int LevelMin {
			get {
				return LevelMin_countable_helper__.Val;
			}
			private set {
				LevelMin_countable_helper__.Val = value;
			}
		}

		public override string ToString() {
			return string.Format("Title={0}, IncludeList={1}, LevelMin={2}, LevelMax={3}", Utils.ToString(Title), Utils.ToString<int>(_IncludeList), Utils.ToString(LevelMin), Utils.ToString(LevelMax));
		}

		internal bool IsAllLinksValid() {
			// Stops at the first id that fails; an empty list returns true.
			foreach (var i in _IncludeList) {
				if (!Utils.IsGetFromValid<BotTag>(Storage.BotTags, i, "_IncludeList")) {
					return false;
				}
			}
			return true;
		}
	}
}
