/*
 * Holds the player's inventory and the rules for changing it: a list of countable resources, one
 * CountableItem with a reactive count for each countable item in the server data, and a reactive
 * bag of UniqueItem entries that carry a parts count and per-skill Upgrade levels, plus id lists
 * for arsenal favorites, items kept out of battle and sold items. The JSON constructor rebuilds
 * all of this from a save, and ISaveable.Save writes it back under the same keys. Spending has two
 * steps: QueryTakeResources builds a TakeResourceTransaction that checks stock at once and
 * announces any shortfall, then the caller calls Take to subtract. ShopBuy commands from
 * CommandsStreams.Main run Buy, which checks capacity limits, charges the price and grants goods
 * through ApplyBuy, and added resources are clamped by GetMaxCapacityForResource. Changes are
 * broadcast as messages on CommandsStreams channels.
 */
using System.Collections.Generic;
using Evolution.GameModel;
using ServerData;
using System;
using System.Linq;
using System.Text;
using Assets.Plugins.Common;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Assets.Plugins.TimeEvents;
using Evolution;
using Evolution.Protocols;
using Evolution.Protocols.Game;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Yarx.Subjects;
using JetBrains.Annotations;
using Object = UnityEngine.Object;

namespace Assets.Plugins.GameModel
{
	public class ModelWarehouse : ISaveable
	{
		/// <summary>
		/// Owns the two command-stream subscriptions made in InitSubscriptions; Destroy disposes
		/// them and sets the field to null, so Destroy must come last.
		/// </summary>
		private CompositeDisposable _subscriptions = new CompositeDisposable();
		public List<Tuple<Item, int>> Drop = new List<Tuple<Item, int>>();

		private readonly List<CountableItem> _countable = new List<CountableItem>();
		private readonly ReactiveList<UniqueItem> _bag = new ReactiveList<UniqueItem>();
		/// <summary>
		/// Item ids marked as favorites in the arsenal; saved as one comma-separated string and
		/// read back through ParseSavedIds.
		/// </summary>
		internal readonly HashSet<int> ArsenalFavorited = new HashSet<int>();
		internal bool ArsenalFavoritedEnabled;
		internal bool ArsenalFavoritedWasShown;
		/// <summary>
		/// Item ids flagged by SetDontGetInBattle; saved as a comma-separated string, like the
		/// favorites.
		/// </summary>
		private List<int> _dontGetInBatteItemsIdList = new List<int>();
		/// <summary>
		/// Ids of items sold through Sell; saved separated by ';' and read back keeping only
		/// positive values.
		/// </summary>
		private List<int> _selledItems = new List<int>();



		internal const string JSON_FIELD_NAME_DONTGETINBATTLE = "dontgetinbattle";
		internal const string JSON_FIELD_NAME_FAVORITED = "favorited_arsenal";
		internal const string JSON_FIELD_NAME_FAVORITED_ENABLED = "favorited_arsenal_enabled";
		internal const string JSON_FIELD_NAME_FAVORITED_WAS_SHOWN = "favorited_arsenal_was_shown";
		internal const string JSON_FIELD_NAME_SOLD_IDS = "sold_items_ids";
		internal const string _jsonFieldNameCountable = "countable";

		public const string cReasonProduction = "production";
		public const string cReasonBuilding = "building";
		public const string cReasonDontWait = "dontWait";
		public const string cReasonMiniGameStart = "miniGameStart";
		public const string cReasonMiniGameContinue = "miniGameContinue";
		public const string cReasonMiniGameMoneyWin = "miniGameMoneyWin";
		public const string cReasonBreakingGameStart = "breakingGameStart";
		public const string cReasonTerraform = "reasonTerraform";

		/// <summary>
		/// Restores the warehouse from a save dictionary; the "countable" and "bag" lists must be
		/// present, while the favorites, battle and sold keys are optional and fall back to false
		/// or empty.
		/// </summary>
		public ModelWarehouse(Dictionary<string, object> json, List<ActionD> postLoad)
		{
			var storage = ModelGame.I.ServerData;
			// Must run before the countable loop: LoadGameCountable only updates entries that
			// InitCountable has already created, and ids it cannot find are dropped silently.
			InitCountable(ModelGame.I.ServerData.Items);
			_bag.Clear();
			foreach (Dictionary<string, object> bj in (List<object>) json[_jsonFieldNameCountable])
			{
				var id = JsonUtils.JsonGetInt("id", bj);
				var cnt = JsonUtils.JsonGetInt("v", bj);
				LoadGameCountable(id, cnt);
			}
			// Collects each loaded bag entry with its saved worn flag, so the flags are applied
			// only after every entry exists.
			var ui2puton = new Dictionary<UniqueItem, bool>();
			foreach (Dictionary<string, object> bj in (List<object>) json["bag"])
			{
				var id = JsonUtils.JsonGetInt("id", bj);
				var cnt = JsonUtils.JsonGetInt("count", bj);
				var isnew = JsonUtils.JsonGetBool("new", bj);
				var isPutOn = JsonUtils.JsonGetBool("puton", bj);
				var isComplete = JsonUtils.JsonGetBool("complete", bj);
				var item = LoadGameBagItem(id, cnt, isnew, isPutOn, isComplete, ui2puton);
				if(item==null) continue;

				// Saved upgrade levels are matched by skill code; codes that the item's current
				// upgrade dictionary lacks are ignored.
				var skillUpgrades = JsonUtils.GetList(bj, "skills");
				if (skillUpgrades != null)
				{
					foreach (Dictionary<string, object> d in skillUpgrades)
					{
						var code = JsonUtils.JsonGetString("code", d, string.Empty);
						var upgrade = item.GetSkillUpgrade(code);
						if (upgrade != null)
						{
							upgrade.Read(d);
						}
					}
				}
					
			}

			// Setting IsPuton publishes ItemPutOn and fires Changed, so this runs after the whole
			// bag is built and listeners see every entry already present.
			foreach (var i2p in ui2puton)
			{
				i2p.Key.IsPuton = i2p.Value;
			}

			// Both flags are stored as "1"/"0" strings; a value that does not parse gives 0 and so
			// false.
			this.ArsenalFavoritedEnabled = false;
			if (json.ContainsKey(JSON_FIELD_NAME_FAVORITED_ENABLED))
			{
				var s = (string) json[JSON_FIELD_NAME_FAVORITED_ENABLED];
				int x;
				int.TryParse(s, out x);
				this.ArsenalFavoritedEnabled = x > 0;
			}

			this.ArsenalFavoritedWasShown = false;
			if (json.ContainsKey(JSON_FIELD_NAME_FAVORITED_WAS_SHOWN))
			{
				var s = (string) json[JSON_FIELD_NAME_FAVORITED_WAS_SHOWN];
				int x;
				int.TryParse(s, out x);
				this.ArsenalFavoritedWasShown = x > 0;
			}

			ArsenalFavorited.Clear();
			// A value such as "12,,abc,7," adds 12 and 7; empty pieces, text and zero are skipped.
			ParseSavedIds(json, JSON_FIELD_NAME_FAVORITED, n => ArsenalFavorited.Add(n));

			_dontGetInBatteItemsIdList.Clear();
			ParseSavedIds(json, JSON_FIELD_NAME_DONTGETINBATTLE, n => _dontGetInBatteItemsIdList.Add(n));

			_selledItems.Clear();
			// A missing key leaves the sold list empty, matching Save, which omits the key when
			// nothing was sold.
			var selledIds = JsonUtils.JsonGet<string>(JSON_FIELD_NAME_SOLD_IDS, json, null);
			if (selledIds!=null)
			{
				var splittedSelled = selledIds.Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries);
				foreach (var i in splittedSelled)
				{
					int ii = 0;
					if(int.TryParse(i,out ii)&&ii>0)
						Utils.AddUnique(_selledItems, ii);
				}
			}

			InitSubscriptions();
		}

		/// <summary>
		/// Splits a comma-separated id string stored under keyName and passes each non-zero parsed
		/// id to action; a missing key does nothing.
		/// </summary>
		private static void ParseSavedIds(Dictionary<string, object> json, string keyName, System.Action<int> action)
		{
			if (json.ContainsKey(keyName))
			{
				var str = (string) json[keyName];
				var spl = str.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
				foreach (var itemIdStr in spl)
				{
					int itemId;
					int.TryParse(itemIdStr, out itemId);
					if (itemId != 0)
					{
						action((itemId));
					}
				}
			}
		}


		/// <summary>
		/// Writes the same keys the JSON constructor reads: countables as id/"v" pairs, bag entries
		/// with count, new, puton, complete and a "skills" list of code plus level.
		/// </summary>
		void ISaveable.Save(JsonSaver save)
		{
			var lis = save.AddList(_jsonFieldNameCountable);
			foreach (var ci in _countable)
			{
				lis.AddListElement("id", ci.Item.Id, "v", ci.Count.CurrentValue);
			}
			var bagJson = save.AddList("bag");

			foreach (var uii in this._bag)
			{
				var bagElementJson = bagJson.AddListElement("id", uii.Item.Id, "count", uii.Count, "new", uii.IsNew, "puton", uii.IsPuton, "complete", uii.IsCompleted);
				var skillUpgrades = bagElementJson.AddList("skills");
				foreach (var kvp in uii.SkillUpgrades)
				{
					var d = skillUpgrades.AddListElement();
					d.Add("code", kvp.Key);
					kvp.Value.Write(d);
				}
			}

			// Written as "1"/"0" strings because the loader parses them with int.TryParse.
			save.Add(JSON_FIELD_NAME_FAVORITED_WAS_SHOWN, this.ArsenalFavoritedWasShown ? "1" : "0");
			save.Add(JSON_FIELD_NAME_FAVORITED_ENABLED, this.ArsenalFavoritedEnabled ? "1" : "0");

			{
				// Each id is followed by a comma, e.g. "12,7,"; the loader's RemoveEmptyEntries
				// drops the empty piece after the last comma.
				var sbFavorited = new StringBuilder(4096);
				foreach (var i in ArsenalFavorited)
				{
					sbFavorited.Append(i).Append(",");
				}
				save.Add(JSON_FIELD_NAME_FAVORITED, sbFavorited.ToString());
			}
			var sbDontGetInBattle = new StringBuilder(_dontGetInBatteItemsIdList.Count*5);
			foreach (var i in _dontGetInBatteItemsIdList)
			{
				sbDontGetInBattle.Append(i).Append(",");
			}
			save.Add(JSON_FIELD_NAME_DONTGETINBATTLE, sbDontGetInBattle.ToString());

			// The key is left out when the list is empty; the loader treats a missing key as no
			// sold items.
			if (_selledItems.Count>0)
			{
				save.Add(JSON_FIELD_NAME_SOLD_IDS, Utils.ParamsToString(_selledItems, String.Empty, ";", false));
			}
		}

		/// <summary>
		/// Sets a saved resource count on an existing countable entry; counts of zero or less,
		/// unknown ids and items without a countable entry are skipped.
		/// </summary>
		private void LoadGameCountable(int id, int count)
		{
			if (count > 0)
			{
				Item item = null;
				if (ModelGame.I.ServerData.Items.TryGetValue(id, out item))
				{
					var countable = GetCountableById(item);
					if (countable != null)
					{
						countable.Count.OnNext(count);
					}
				}
			}
		}



		/// <summary>
		/// Rebuilds one bag entry from its saved fields and returns it, or null when the id is not
		/// in the server data; isPuton is recorded in ui2puton, not applied here.
		/// </summary>
		private UniqueItem LoadGameBagItem(int id, int count, bool isNew, bool isPuton, bool isComplete, Dictionary<UniqueItem, bool> ui2puton)
		{
			Item item = null;
			if (ModelGame.I.ServerData.Items.TryGetValue(id, out item))
			{
				var uitem = new UniqueItem(item);
				// Completed non-consumable items go through AddUniqueItem, which reuses an
				// existing bag entry for the same id, adds one part and publishes a
				// UniqueItemEvent; other items get a fresh entry holding the saved count.
				if (isComplete && !item.Type.IsRashodka())
				{
					uitem = AddUniqueItem(item);
				}
				else
				{
					uitem.AddParts(count);
					_bag.Add(uitem);

				}
				// When two saved rows resolve to the same entry, the first row's worn flag is
				// kept.
				if(!ui2puton.ContainsKey(uitem))
					ui2puton.Add(uitem, isPuton);
				uitem.IsNew = isNew;

				return uitem;
			}
			return null;
		}

		/// <summary>
		/// Starts with an empty countable list and bag; counts exist only after InitCountable runs,
		/// for example through RestartGame.
		/// </summary>
		public ModelWarehouse()
		{
			InitSubscriptions();
		}

		private void InitSubscriptions()
		{
			_subscriptions.Add(CommandsStreams.Main.Subscribe<ShopBuy>(OnShopBuy));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIBuyItemProgress>(OnGUIBuyItemProgress));
		}

		/// <summary>
		/// For an unfinished item, charges its BuyPartsPrice and, if affordable, tops its parts up
		/// to Item.Parts and publishes BuyedItemsPart with the amount added and the price paid.
		/// </summary>
		private void OnGUIBuyItemProgress(GUIBuyItemProgress msg)
		{
			if (!msg.Item.IsCompleted)
			{
				var trans = QueryTakeResources(msg.Item.BuyPartsPrice);
				if (trans.IsCanBeDone)
				{
					trans.Take();
					var add = msg.Item.Item.Parts - msg.Item.Count;
					msg.Item.AddParts(add);
					CommandsStreams.Main.OnNext(new BuyedItemsPart(msg.Item, add, trans.OriginalTakeTupleArray));
				}
			}
		}

		internal void Destroy()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		/// <summary>
		/// Resets the warehouse for a new game: countable counts go to zero, the bag and sold and
		/// battle lists are emptied, then start bonuses are granted.
		/// </summary>
		internal void RestartGame(ModelGame game)
		{
			InitCountable(game.ServerData.Items);
			_selledItems.Clear();

			// Setting each entry to zero parts first makes every entry report a zero count on
			// UniqueChan before it leaves the bag.
			foreach (var uitem in _bag)
			{
				uitem.SetParts(0);
			}
			_bag.Clear();
			_dontGetInBatteItemsIdList.Clear();
			#region apply bonuses
			var startBonus = game.ServerData.Settings.StartBonus;
			if (startBonus != null)
			{
				AddBonus(startBonus, AddBonusReasonE.StartGame);
			}
			// Diamonds are given only when the setting is positive and the data manager allows the
			// startup bonus.
			if (game.ServerData.Settings.CrystalAfterPreviousFullFinish > 0)
			{
				if (game.DataManager.IsGiveBonusAtStartup)
					this.AddResources(Item.TypeE.Diamond, game.ServerData.Settings.CrystalAfterPreviousFullFinish);
			}
			#endregion
		}

		private void OnShopBuy(ShopBuy msg)
		{
			this.Buy(msg);
		}

		/// <summary>
		/// Credits a bank purchase: adds the count including bonus and discount, calls commit, then
		/// updates lifetime gold or diamond totals and publishes OperationSuccessfully with the
		/// count and the bonus part.
		/// </summary>
		internal void BuyInBank(BankGood good, string purshaceId, System.Action commit)
		{
			var cntAndBonus = good.CountWithBonusWithDiscount(purshaceId);
			AddResources(good.Item.Type, cntAndBonus.Item1);
			// commit runs after the resources are added and before the totals and the success
			// message.
			commit();

			if (good.Item.Type == Item.TypeE.Gold)
			{
				ModelGame.I.TotalGoldBought.OnNext(ModelGame.I.TotalGoldBought.CurrentValue + cntAndBonus.Item1);
			}

			if (good.Item.Type == Item.TypeE.Diamond)
			{
				ModelGame.I.TotalDiamondBought.OnNext(ModelGame.I.TotalDiamondBought.CurrentValue + cntAndBonus.Item1);
			}

			var rsp = new BuyInBank(good, Tuple.Create(good.Item, cntAndBonus.Item1), cntAndBonus.Item2);
			CommandsStreams.Main.OnNext(new OperationSuccessfully<BuyInBank>(rsp));

		}

		internal ICollection<CountableItem> CountableItems
		{
			get
			{
				return _countable;
			}
		}


		[NotNull]
		public CountableItem GetCountableByType(Item.TypeE type)
		{
			// Returns the first entry of that type, or null when none matches.
			return _countable.Find(ci => ci.Item.Type == type);
		}


		[NotNull]
		public CountableItem GetCountableById(Item item)
		{
			return _countable.Find(ci => ci.Item.Id == item.Id);
		}

		/// <summary>
		/// Sums the counts of every countable entry of the given type, unlike GetCountableByType,
		/// which returns only the first.
		/// </summary>
		public int GetCountableCountByType(Item.TypeE type)
		{
			var cnt = 0;
			foreach (var ci in _countable)
			{
				if (ci.Item.Type == type)
				{
					cnt += ci.Count.CurrentValue;
				}
			}
			return cnt;
		}

		public int GetUniqueCountByType(Item.TypeE type)
		{
			var cnt = 0;
			foreach (var ui in _bag)
			{
				if (ui.Item.Type == type)
				{
					cnt += ui.Count;
				}
			}
			return cnt;
		}

		/// <summary>
		/// Checks stock net of what the current battle has reserved. Example: count 100, 30 used in
		/// battle, request 80 gives 70 &lt; 80, so false. A request of zero is always met, even
		/// when countable is null.
		/// </summary>
		private bool IsHasCountable(CountableItem countable, int count)
		{
			if (count == 0)
			{
				return true;
			}
			if (countable == null)
			{
				return false;
			}
			int cntBusyInBattle = 0;
			if (ModelGame.I.BattleData != null)
			{
				ModelGame.I.BattleData.ResourcesUsedByPlayer.TryGetValue(countable.Item, out cntBusyInBattle);
			}
			var cur = countable.Count.CurrentValue - cntBusyInBattle;
			return cur >= count;
		}

		/// <summary>
		/// Unlike the private overload, a null item or a count of zero or less returns false.
		/// </summary>
		public bool IsHasCountable(Item item, int count)
		{
			if (item == null || count <= 0)
			{
				return false;
			}
			return IsHasCountable(GetCountableById(item), count);
		}

		public bool IsHasCountable(Item.TypeE item, int count)
		{
			return IsHasCountable(this.GetCountableByType(item), count);
		}

		public CountableItem GetTotalAmmoItem(WeaponE wpn)
		{
			switch (wpn)
			{
				case WeaponE.Heavygun: return GetCountableByType(Item.TypeE.AmmoHeavygun);
				case WeaponE.MachineGun: return GetCountableByType(Item.TypeE.AmmoMachinegun);
				case WeaponE.Shotgun: return GetCountableByType(Item.TypeE.AmmoShotgun);
				default: return null;
			}
		}

		/// <summary>
		/// Reads the unit's max-ammo skill for the weapon; a value of zero or less becomes -1, and
		/// -1 is also returned when the unit lacks the skill.
		/// </summary>
		public int GetMaxAmmo(WeaponE wpn, ModelUnit unit)
		{
			string skillName = null;
			switch (wpn)
			{
				case WeaponE.Shotgun:
					skillName = "TotalMaxAmmoShotgun";
					break;
				case WeaponE.MachineGun:
					skillName = "TotalMaxAmmoMachinegun";
					break;
				case WeaponE.Heavygun:
					skillName = "TotalMaxAmmoHeavygun";
					break;
			}
			var skill = unit.GetSkill<SkillInt>(skillName);
			if (skill != null)
			{
				var val = skill.ValueAsInt > 0 ? skill.ValueAsInt : -1;
				StoreGood bonus = ModelGame.I.Baffs.ActiveList.Find(x => x.Item.IsHasSkill("BonusBullets"));

				if (bonus != null)
				{
					// An active buff with BonusBullets adds that percentage, rounded: 200 with a
					// bonus of 25 gives 200 + round(2 × 25) = 250.
					val += Mathf.RoundToInt((float)(val / 100f) * bonus.Item.GetSkill<SkillInt>("BonusBullets").ValueAsInt);
				}
				return val;
			}
			return -1;
		}

		public string GetFirstSkillIcon(Item item)
		{
			Skill[] skills = item.Skills;
			if (skills != null && skills.Length > 0)
			{
				// only one skill for arsenal items possible
				var skill = skills[0];

				return skill.GetArtikul().GetSymbol();
			}
			return "[?]";
		}

		/// <summary>
		/// Syncs the countable list with the server item dictionary while keeping existing
		/// CountableItem objects, so anything bound to their Count keeps working; every count is
		/// reset to zero first.
		/// </summary>
		private void InitCountable(Dictionary<int, Item> list)
		{
			var newItems = new List<Item>(list.Values);
			foreach (var x in this._countable)
			{
				x.Count.OnNext(0);
			}

			List<Item> toAdd = new List<Item>();
			foreach (var c in newItems)
			{
				if(c.Type.IsCountable() && _countable.Find(x => x.Item.Id == c.Id) == null)
					toAdd.Add(c);
			}
			// Drops entries whose item id no longer exists in the dictionary; the lookups are
			// linear, so the cost grows with entries × items.
			_countable.RemoveAll(z => newItems.Find(x => x.Id == z.Item.Id) == null);
			foreach (var c in toAdd)
			{
				_countable.Add(new CountableItem(c));
			}
		}

		internal ReactiveList<UniqueItem> Bag
		{
			get
			{
				return _bag;
			}
		}

		[CanBeNull]
		public UniqueItem GetUniqueItem(Item item)
		{
			return GetUniqueItemById(item.Id);
		}

		[CanBeNull]
		public UniqueItem GetUniqueItemById(int itemId)
		{
			return _bag.Find(x => x.Item.Id == itemId);
		}

		/// <summary>
		/// Returns the first bag entry of that type in bag order; with putton set, entries not worn
		/// are skipped.
		/// </summary>
		[CanBeNull]
		public UniqueItem GetUniqueItemByType(Item.TypeE type, bool putton)
		{
			foreach (var ui in _bag)
			{
				if (putton && !ui.IsPuton) continue;
				if (ui.Item.Type == type)
				{
					return ui;
				}
			}
			return null;
		}

		internal void RemoveUniqueItem(UniqueItem item)
		{
			_bag.Remove(item);
		}

		public bool BagContainsItem(Item item)
		{
			if (item != null)
			{
				var uitem = GetUniqueItem(item);
				if (uitem != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Walks the item's Upgrade chain and returns true as soon as any item in it is in the bag.
		/// </summary>
		public bool BagContainsItemOrUpgrade(Item item)
		{
			if (item == null)
			{
				return false;
			}
			while (item != null)
			{
				if (BagContainsItem(item))
				{
					return true;
				}
				item = item.Upgrade;
			}
			return false;
		}

		/// <summary>
		/// Matches by type, not id: true when any countable entry has the same type as item.
		/// </summary>
		public bool IsCountable(Item item)
		{
			return Utils.IndexOf(_countable, it => it.Item.Type == item.Type) >= 0;
		}

		#region Bag.Add... | Warehouse.Add...
		// Bag.Add... => Warehouse.Add...
		/// <summary>
		/// Warehouse.AddResources возвращает true в случае если resource is item.IsCountable
		/// </summary>
		internal bool AddResources(Item item, int count, string reason = "")
		{
			// Experience is not stored here; it goes to the player as a drop and counts as
			// handled.
			if (item.Type == Item.TypeE.Exp)
			{
				ModelGame.I.Player.AddDrop(item, count, UnitExpChanged.ReasonE.ExpAddedFromQuest);
				return true;
			}
			// Returns false when no countable entry exists for the type, which AddBonus uses to
			// send the item to the bag instead.
			return AddResources(item.Type, count).Item1 != null;
		}

		/// <summary>
		/// Finds the cap for a resource in this order: the player's max-ammo skill with any
		/// BonusBullets buff for bullet types, the ResourceStorage building's current level, then
		/// the settings limit. Returns false, leaving int.MaxValue, when none applies.
		/// </summary>
		public bool GetMaxCapacityForResource(Item.TypeE resource, out int val)
		{
			val = int.MaxValue;
			if (resource.IsBullets())
			{
				string skillName = null;
				if (resource == Item.TypeE.AmmoShotgun)
				{
					skillName = "TotalMaxAmmoShotgun";
				}
				else if (resource == Item.TypeE.AmmoMachinegun)
				{
					skillName = "TotalMaxAmmoMachinegun";
				}
				else if (resource == Item.TypeE.AmmoHeavygun)
				{
					skillName = "TotalMaxAmmoHeavygun";
				}
				var s = ModelGame.I.Player.GetSkill<SkillInt>(skillName);
				if (s != null)
				{
					val = s.ValueAsInt;
					var bonus = ModelGame.I.Baffs.ActiveList.Find(x => x.Item.IsHasSkill("BonusBullets"));

					if (bonus != null)
					{
						val += Mathf.RoundToInt((float)(val / 100f) * bonus.Item.GetSkill<SkillInt>("BonusBullets").ValueAsInt);
					}
					return true;
				}
			}

			// limitations
			var lim = Utils.Find(ModelGame.I.ServerData.Settings.ResourcesLimit, x => x.Item.Type == resource);
			// The storage building's capacity wins over the settings limit, even though the limit
			// is looked up first.
			ModelBuilding rs = ModelGame.I.GetBuilding(BuildingType.ResourceStorage);
			if (rs != null)
			{
				ModelBuildingResourceStorage rsr = (ModelBuildingResourceStorage) rs;
				var w = rsr.ExtCurrentLevel.Resources.Find(x => x.Resource.Type == resource);
				if (w != null)
				{
					val = (int) w.Capacity;
					return true;
				}
			}
			if (lim != null)
			{
				val = lim.Count;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns int.MaxValue when no cap applies, so callers can compare it directly.
		/// </summary>
		public int GetMaxCapacityForResource(Item.TypeE resource)
		{
			int rc;
			GetMaxCapacityForResource(resource, out rc);
			return rc;
		}

		/// <summary>
		/// При попытке добавить больше чем можно, добавится ровно столько, 
		/// сколько можно и покажется соответствующая DLG_INFO
		/// </summary>
		internal Tuple<Item, int> AddResources(Item.TypeE type, int amount)
		{
			// Adds amount, which may be negative, to the countable of that type and returns the
			// item with the change actually applied.
			var res = _countable.Find(x => x.Item.Type == type);
			if (res != null)
			{
				var before = res.Count.CurrentValue;

				// Counts never drop below zero, and reaching the cap stops at it. Example: before
				// 900, cap 1000, add 300 gives 1000 and a change of 100; before 50, add -80 gives
				// 0 and a change of -50.
				var val = Mathf.Max(before + amount, 0);
				var max = GetMaxCapacityForResource(type);
				if (val >= max)
				{
					if (before < max)
					{
						val = max;
					}
					else
					{
						val = before;
					}

					//show dialog only for main resources
					if (VoiceController.I && type != Item.TypeE.AmmoHeavygun && type != Item.TypeE.AmmoMachinegun && type != Item.TypeE.AmmoShotgun)
						VoiceController.I.ProcessComputerEvent(SoundProfileEntry.EventE.ResourceLimitReached);
				}

				// Checked on every addition that leaves gold at 10000 or more, not only when
				// crossing that value.
				if (val >= 10000 && type == Item.TypeE.Gold)
					UnityApi.UnlockAchievement(UnityApi.Achievements.Collector);

				res.Count.OnNext(val);
				return Tuple.Create(res.Item, val - before);
			}
			else
			{
				Utils.Log("dddddddddddddddddddddddddddddddddd > ", type, amount);
				return Tuple.Create(res == null ? null : res.Item, 0);
			}
		}

		/// <summary>
		/// Returns null if added countable item
		/// </summary>
		public UniqueItem AddItem(Item item, int count)
		{
			// Countables go to AddResources and return null; anything else goes to the bag and
			// returns its UniqueItem.
			if (item.Type.IsCountable())
			{
				AddResources(item, count, "AddItem");
			}
			else
			{
				return AddUniqueItems(item, count);
			}
			return null;
		}

		public void AddItems(Tuple<Item, int>[] items)
		{
			foreach (var ii in items)
			{
				this.AddItem(ii.Item1, ii.Item2);
			}
		}


		/// <summary>
		/// Use AddUniqueItems instead
		/// </summary>
		internal UniqueItem AddUniqueItem(Item item)
		{
			return AddUniqueItems(item, 1);
		}

		/// <summary>
		/// Routes by kind: countables become resources, sets are opened and each member added with
		/// its own count from the set, and only plain items reach the bag. Returns null for the
		/// first two.
		/// </summary>
		internal UniqueItem AddUniqueItems(Item item, int count)
		{
			if (item.Type.IsCountable())
			{
				AddResources(item, count);
				return null;
			}

			if(item.IsSetOfItems())
			{
				foreach (var a in item.ItemsInSet)
					AddUniqueItems(a.Item, a.Count);
				return null;
			}

			return AddUniqueItemToBagImpl(item, count);
		}

		internal UniqueItem AddParts(Item item, int count)
		{
			Invs.Inv(count >= 0, "ModelWarehouse.AddParts count >= 0", item, count);
			return AddUniqueItemToBagImpl(item, count);
		}

		/// <summary>
		/// Creates the bag entry when missing, even for count 0, so a zero-part entry can exist;
		/// positive counts add parts.
		/// </summary>
		private UniqueItem AddUniqueItemToBagImpl(Item item, int count)
		{
			var u = GetUniqueItem(item);
			if (u == null)
			{
				u = new UniqueItem(item);
				_bag.Add(u);
			}

			if (count > 0)
			{
				var prevCount = u.Count;
				u.AddParts(count);
				// Added is published when the entry had zero parts before, IncreasedCount
				// otherwise.
				if (prevCount == 0)
				{
					CommandsStreams.Main.OnNext(new UniqueItemEvent(u, UniqueItemEvent.EventTypeE.Added));
				}
				else
				{
					CommandsStreams.Main.OnNext(new UniqueItemEvent(u, UniqueItemEvent.EventTypeE.IncreasedCount));
				}
			}

			return u;
		}
		#endregion
		#region Bag.Query... | Warehouse.Query...
		/// <summary>
		/// Обеспечивает проверку и сообщения
		/// </summary>
		internal bool Has(IEnumerable<Tuple<Item, int>> resources)
		{
			// Converts each pair into a BagElement built from the item's Storage, id and count,
			// then runs the list check.
			var list = new List<BagElement>();
			foreach (var r in resources)
			{
				list.Add(new BagElement(r.Item1.Storage, r.Item1.Id, r.Item2));
			}
			return Has(list);
		}

		internal bool Has(Tuple<Item, int> resource)
		{
			var list = new List<Tuple<Item, int>>();
			list.Add(resource);
			return Has(list);
		}

		/// <summary>
		/// True when every element is either Time or has a countable entry with the same id holding
		/// at least the needed count; an empty list passes. Unlike IsHasCountable, reserved battle
		/// usage is not subtracted.
		/// </summary>
		internal bool Has(List<BagElement> list)
		{
			if (list.Count == 0)
			{
				return true;
			}
			return list.TrueForAll(x => ((x.Item.Type == Item.TypeE.Time) || (Utils.IndexOf(_countable, z => z.Item.Id == x.Item.Id && z.Count.CurrentValue >= x.Count) >= 0)));
		}

		/// <summary>
		/// Lists the shortfall for each element with a positive count, skipping Time. With no
		/// countable entry the full need is reported, e.g. 50; with an entry the value is current
		/// minus needed, e.g. 30 - 50 = -20.
		/// </summary>
		internal List<Tuple<Item.TypeE, int>> GetNotEnoughResources(BagElement[] list)
		{
			var ret = new List<Tuple<Item.TypeE, int>>();
			foreach (var x in list)
			{
				if (x.Item.Type != Item.TypeE.Time)
				{
					if (x.Count <= 0)
						continue;
					var cnt = _countable.Find(z => z.Item.Id == x.Item.Id);
					if (cnt == null)
						ret.Add(Tuple.Create(x.Item.Type, x.Count));
					else if (cnt.Count.CurrentValue < x.Count)
						ret.Add(Tuple.Create(x.Item.Type, cnt.Count.CurrentValue - x.Count));
				}
			}
			return ret;
		}

		/// <summary>
		/// Same rules as the array overload.
		/// </summary>
		internal List<Tuple<Item.TypeE, int>> GetNotEnoughResources(List<BagElement> list)
		{
			var ret = new List<Tuple<Item.TypeE, int>>();
			foreach (var x in list)
			{
				if (x.Item.Type != Item.TypeE.Time)
				{
					if (x.Count <= 0)
						continue;
					var cnt = _countable.Find(z => z.Item.Id == x.Item.Id);
					if (cnt == null)
						ret.Add(Tuple.Create(x.Item.Type, x.Count));
					else if (cnt.Count.CurrentValue < x.Count)
						ret.Add(Tuple.Create(x.Item.Type, cnt.Count.CurrentValue - x.Count));
				}
			}
			return ret;
		}

		/// <summary>
		/// Subtracts each element from its countable entry without checking stock; Time elements
		/// are skipped. Every other element must have a countable entry, so callers run Has first.
		/// </summary>
		private void TakeUnchecked(List<BagElement> list)
		{
			foreach (var x in list)
			{
				if (x.Item.Type == Item.TypeE.Time)
				{
					continue;
				}
				var cnt = GetCountableById(x.Item);
				// Floors at zero, so taking 50 from 30 leaves 0.
				var until0 = Mathf.Max(0, cnt.Count.CurrentValue - x.Count);
				Invs.Inv(until0 >= 0, "Warehouse.Take failed n>=0", cnt, until0, list);

				Utils.Log("Warehouse.Take", x.Item.Title, x.Count, until0);

				cnt.Count.OnNext(until0);
			}
		}

		/// <summary>
		/// Tries the item as a resource first and falls back to the bag when AddResources reports
		/// no countable entry; a null item is ignored.
		/// </summary>
		internal void AddBonus(Item item, int count)
		{
			if (item == null)
			{
				return;
			}

			if (!ModelGame.I.Warehouse.AddResources(item, count, "Add(Bonus)"))
			{
				ModelGame.I.Warehouse.AddUniqueItems(item, count);
			}
		}

		/// <summary>
		/// Grants each item in the bonus as AddBonus(Item, int) does, through ModelGame.I.Warehouse
		/// rather than this instance.
		/// </summary>
		internal void AddBonus(Bonus bonus, AddBonusReasonE addBonusReason)
		{
			if (bonus == null)
				return;

			// Only Ramadan bonuses show a popup, and only for items added as resources, with the
			// total held after the addition.
			bool show = addBonusReason == AddBonusReasonE.Ramadan;

			foreach (var b in bonus.Items)
			{
				if (!ModelGame.I.Warehouse.AddResources(b.Item, b.Count, "Add(Bonus)"))
				{
					ModelGame.I.Warehouse.AddUniqueItems(b.Item, b.Count);
				}
				else if (show)
				{
					
					GUIController.I.ShowItemPopup(b.Item, b.Count, GetTotalCount(b.Item), false);
				}
			}
		}

		/// <summary>
		/// Requires a countable entry of itemType, since its Item is read directly.
		/// </summary>
		internal TakeResourceTransaction QueryTakeResources(Item.TypeE itemType, int amount, string reason = "", Transform button = null)
		{
			return QueryTakeResources(Tuple.Create(GetCountableByType(itemType).Item, amount), reason, button);
		}

		internal TakeResourceTransaction QueryTakeResources(IEnumerable<Tuple<Item, int>> resources, string reason = "", Transform button = null)
		{
			return QueryTakeResources(MakeListOfBagElements(resources), reason, button);
		}

		internal TakeResourceTransaction QueryTakeResources(PriceCount[] resources, string reason = "", Transform button = null)
		{
			return QueryTakeResources(MakeListOfBagElements(resources), reason, button);
		}

		internal TakeResourceTransaction QueryTakeResources(Tuple<Item, int> resource, string reason = "", Transform button = null)
		{
			var list = new List<Tuple<Item, int>>();
			list.Add(resource);
			return QueryTakeResources(list, reason, button);
		}

		/// <summary>
		/// On success this overload publishes ResourceTransactionSuccess at once, before any Take;
		/// Take publishes it again when called.
		/// </summary>
		internal TakeResourceTransaction QueryTakeResources(BagElement[] list, string reason = "", Transform button = null)
		{
			var trans = new TakeResourceTransaction(this, list, reason);
			if (!trans.IsCanBeDone)
			{
				CommandsStreams.Main.OnNext(new NotEnoughResource(trans.NotEnough, reason, button));
			}
			else
			{
				CommandsStreams.Main.OnNext(new ResourceTransactionSuccess(trans.OriginalTakeTupleArray, reason));
			}
			return trans;
		}

		/// <summary>
		/// Unlike the array overload, only the failure is published here; success is announced when
		/// Take runs.
		/// </summary>
		internal TakeResourceTransaction QueryTakeResources(List<BagElement> list, string reason = "", Transform button = null)
		{
			var trans = new TakeResourceTransaction(this, list, reason);
			if (!trans.IsCanBeDone)
			{
				CommandsStreams.Main.OnNext(new NotEnoughResource(trans.NotEnough, reason, button));
			}
			return trans;
		}

		/// <summary>
		/// Keeps only entries with an item and a positive count, so a price of (gold, 0) yields an
		/// empty list, which Has accepts.
		/// </summary>
		[NotNull]
		private List<BagElement> MakeListOfBagElements(List<PriceCount> resources)
		{
			var list = new List<BagElement>();
			foreach (var ii in resources)
			{
				if (ii.Item != null && ii.Count > 0)
				{
					list.Add(new BagElement(ii.Item.Storage, ii.Item.Id, ii.Count));
				}
			}
			return list;
		}

		[NotNull]
		private List<BagElement> MakeListOfBagElements(PriceCount[] resources)
		{
			var list = new List<BagElement>();
			foreach (var ii in resources)
			{
				if (ii.Item != null && ii.Count > 0)
				{
					list.Add(new BagElement(ii.Item.Storage, ii.Item.Id, ii.Count));
				}
			}
			return list;
		}

		/// <summary>
		/// A null sequence gives an empty list; entries with a null item or a count of zero or less
		/// are dropped.
		/// </summary>
		[NotNull]
		private List<BagElement> MakeListOfBagElements(IEnumerable<Tuple<Item, int>> resources)
		{
			var list = new List<BagElement>();
			if (resources != null)
			{
				foreach (var ii in resources)
				{
					if (ii.Item1 != null && ii.Item2 > 0)
					{
						list.Add(new BagElement(ii.Item1.Storage, ii.Item1.Id, ii.Item2));
					}
				}
			}
			return list;
		}

		internal int GetItemPartsCount(Item item)
		{
			var u = this.GetUniqueItem(item);
			return u == null ? 0 : u.Count;
		}

		/// <summary>
		/// Looks in the bag first and then among countables; returns 0 when the item is in neither.
		/// </summary>
		internal int GetTotalCount(Item item)
		{
			var ui = GetUniqueItem(item);
			if (ui != null)
			{
				return ui.Count;
			}
			var ci = GetCountableById(item);
			if (ci != null)
			{
				return ci.Count.CurrentValue;
			}
			return 0;
		}

		/// <summary>
		/// For a set, returns the sum of its members' counts and ignores the passed count;
		/// otherwise returns count unchanged.
		/// </summary>
		public int GetItemCount(Item item, int count)
		{
			if (item.IsSetOfItems())
			{
				count = 0;
				foreach (var i in item.ItemsInSet)
					count += i.Count;
			}
			return count;
		}

		/// <summary>
		/// For a set, sums what is held of each member; otherwise the passed count is replaced by
		/// what is held of item.
		/// </summary>
		public int GetTotalCount(Item item, int count)
		{
			if (item.IsSetOfItems())
			{
				count = 0;
				foreach (var i in item.ItemsInSet)
					count += ModelGame.I.Warehouse.GetTotalCount(i.Item);
			}else
				count = ModelGame.I.Warehouse.GetTotalCount(item);
			return count;
		}
		#endregion

		#region Bag.Limit... | Warehouse.Limit...
		/// <summary>
		/// Use LimitReached(item)
		/// </summary>
		internal bool LimitReached(Item item, out Item singleSetItemOrSelf, int count = -1)
		{
			singleSetItemOrSelf = item;
			// Applies only to countable types with an entry; a set holding exactly one item is
			// judged by that item, which is returned through singleSetItemOrSelf.
			var w = ServerDataExtensions.IsCountable(item.Type) && _countable.Find(x => x.Item.Type == item.Type) != null;

			if (!w && item.IsSetOfItems() && item.ItemsInSet.Length == 1)
			{
				w = true;
				item = item.ItemsInSet[0].Item;
				singleSetItemOrSelf = item;
			}

			if (w)
			{
				var max = GetMaxCapacityForResource(item.Type);
				// With the default -1 this only tests whether the held total is at or above the
				// cap and publishes nothing.
				if (count == -1)
				{
					return GetTotalCount(item) >= max;
				}
				// Example: 950 gold, cap 1000, count 100 gives 1050 > 1000, so NotEnoughResource
				// is published with a zero amount and true is returned.
				if (GetTotalCount(item) + count > max)
				{
					var notEnough = new List<Tuple<Item.TypeE, int>>();
					notEnough.Add(Tuple.Create(item.Type, 0));
					CommandsStreams.Main.OnNext(new NotEnoughResource(notEnough, string.Empty, null));
					return true;
				}
			}
			return false;
		}

		internal bool LimitReached(Item item)
		{
			Item _;
			return LimitReached(item, out _);
		}
		#endregion

		#region Bag.Buy... | Warehouse.Buy...
		/// <summary>
		/// Does not limit item count
		/// </summary>
		private int ApplyBuy(Item item, int count, ITimeEvent timer, StoreGood good)
		{
			// Grants bought goods after payment; countables return the amount actually added after
			// clamping, every other path returns count.
			if (item.Type.IsCountable())
			{
				var bought = AddResources(item.Type, count);
				return bought.Item2;
			}

			if (item.Type.IsRashodka())
			{
				AddUniqueItems(item, count);
			}
			else if (item.Type == Item.TypeE.Flag)
			{
				// A flag already in the bag is not added a second time.
				if (GetUniqueItemById(item.Id) == null)
				{
					AddUniqueItems(item, 1);
				}
			}
			else
			{
				// A timed good with a positive time is not added here.
				var puton = false;
				if (timer != null)
				{
					int sec = good.GetTimeInSec();

					if (sec > 0 && good != null)
						puton = true;
				}
				if (!puton)
				{
					AddUniqueItem(item);
				}
			}
			return count;
		}

		// subscribe inside constructor
		internal bool Buy(ShopBuy msg, int count = -1, BuyContextE buyContext = BuyContextE.Common)
		{
			// Returns true only when a price was set and taken; a message with no gold, diamond or
			// generic price charges nothing and grants nothing.
			var enough = false;
			var item = msg.ShopGood.Item;

			if (item != null)
			{
				Item singleSetItemOrSelf;
				// Ограничиваем выдачу ресурсов (но не предметов)
				if (LimitReached(item, out singleSetItemOrSelf, count))
				{
					// The message key depends on whether the capped item is ammunition.
					string msgId = singleSetItemOrSelf.Type.IsBullets() ? "BuyMaxAmmo" : "BuyMaxResources";
					GUIController.I.ShowMessageBox(msgId, "OK", () => { });
					return false;
				}

				// Owning the flag already cancels the purchase before any price is taken.
				if (item.Type == Item.TypeE.Flag && GetUniqueItemById(item.Id) != null)
				{
					return false;
				}

				TakeResourceTransaction trans = null;

				// Gold price wins over diamond price, which wins over the generic Price; for a
				// partial count the diamond price is recomputed through PriceInDiamondsForPartial.
				if (msg.GoldPrice > 0)
				{
					trans = QueryTakeResources(Item.TypeE.Gold, msg.GoldPrice, string.Empty, msg.Button == null ? null : msg.Button.transform);
				}
				else if (msg.DiamondPrice > 0)
				{
					var price = msg.DiamondPrice;
					if (count != -1)
					{
						price = msg.ShopGood.PriceInDiamondsForPartial(count);
					}
					trans = QueryTakeResources(Item.TypeE.Diamond, price, string.Empty, msg.Button == null ? null : msg.Button.transform);
				}
				else if (msg.Price != null)
				{
					var price = msg.Price;
					if (price.Item1.Type == Item.TypeE.Diamond && count != -1)
					{
						price = Tuple.Create(price.Item1, msg.ShopGood.PriceInDiamondsForPartial(count));
					}
					trans = QueryTakeResources(price, string.Empty, msg.Button == null ? null : msg.Button.transform);
				}

				if (trans != null && trans.IsCanBeDone)
				{
					trans.Take();
					enough = true;
				}
			}

			if (enough)
			{
				var good = msg.ShopGood;
				// Each set member receives the partial count when one is given, otherwise its own
				// count; ShopGoodBuyed is skipped in the Trader context.
				if (good.Item.IsSetOfItems())
				{
					foreach (var i in good.Item.ItemsInSet)
					{
						int count1 = count != -1 ? count : i.Count;
						ApplyBuy(i.Item, count1, null, good);
						if (buyContext != BuyContextE.Trader)
							CommandsStreams.Main.OnNext(new ShopGoodBuyed(msg, i.Item, count1, count1, msg.PreferCorner));
					}
				}
				else
				{
					// For single goods the message carries both the requested count and the amount
					// actually granted, which can be smaller when a resource hits its cap.
					var count2 = count != -1 ? count : good.Count;
					var bought = ApplyBuy(item, count2, good.Timer, good);
					if (buyContext != BuyContextE.Trader)
						CommandsStreams.Main.OnNext(new ShopGoodBuyed(msg, item, count2, bought, msg.PreferCorner));
				}
			}
			return enough;
		}
		#endregion

		internal enum BuyContextE { Common, Trader }

		#region Bag.Destroy... | Warehouse.Destroy...
		/// <summary>
		/// Sets both currencies to zero directly, without a transaction or capacity checks.
		/// </summary>
		internal void ZeroAllMoney()
		{
			GetCountableByType(Item.TypeE.Diamond).Count.OnNext(0);
			GetCountableByType(Item.TypeE.Gold).Count.OnNext(0);
		}
		#endregion



		internal bool IsDontGetInBattle(Item item)
		{
			return _dontGetInBatteItemsIdList.Contains(item.Id);
		}

		/// <summary>
		/// true adds the id, false removes it.
		/// </summary>
		internal void SetDontGetInBattle(Item item, bool value)
		{
			if (value)
			{
				Utils.AddUnique(_dontGetInBatteItemsIdList, item.Id);
			}
			else
			{
				_dontGetInBatteItemsIdList.Remove(item.Id);
			}
		}

		internal bool IsSelled(Item item)
		{
			return _selledItems.Contains(item.Id);
		}

		/// <summary>
		/// Only weapons not flagged IsDontSell whose first sell price entry has an item and a
		/// positive count.
		/// </summary>
		internal bool IsSellable(UniqueItem itemToSell)
		{
			var item = itemToSell.Item;
			if (item.Type == Item.TypeE.Weapon && !item.IsDontSell)
			{
				var sellPrice = item.SellPrice;
				if (sellPrice != null && sellPrice.Length >0 && sellPrice[0].Item != null && sellPrice[0].Count > 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Also needs at least one skill upgrade at max level; an item with no upgrades cannot be
		/// sold.
		/// </summary>
		internal bool IsCanSell(UniqueItem itemToSell)
		{
			return IsSellable(itemToSell) && (itemToSell.SkillUpgrades.Values.FirstOrDefault(x => x.MaxLevelAchieved) != null);
		}

		/// <summary>
		/// Removes the entry, records its id as sold, credits the upgrade-scaled SellPrice, moves
		/// worn-state off a sold weapon and forces a save.
		/// </summary>
		internal void Sell(UniqueItem itemToSell)
		{
			var item = _bag.Find(x => x == itemToSell);
			Invs.Inv(item != null, "Sell item error item != null", itemToSell);
			Invs.Inv(IsCanSell(item), "IsCanSell(item)", item);

			_bag.Remove(item);
			Utils.AddUnique(this._selledItems, item.Item.Id);

			// SellPrice is read from the removed entry; it depends only on its item and upgrades,
			// so removal does not change it.
			foreach (var skillUpgradeVal in itemToSell.SellPrice)
			{
				this.AddItem(skillUpgradeVal.Item1, skillUpgradeVal.Item2);
			}
			

			if (item.IsPuton)
			{
				if (item.Item.Type == Item.TypeE.Weapon)
				{
					item.IsPuton = false;
				}

				// Selling a worn pistol equips the first bag weapon flagged IsDontSell, if any.
				if (item.Item.IsPistol())
				{
					var standartWpn = _bag.Find(x => x.Item.Type == Item.TypeE.Weapon && x.Item.IsDontSell);
					if (standartWpn != null)
					{
						standartWpn.IsPuton = true;
					}
				}
			}

			// make sure save
			ModelGame.I.SaveGame(true);

			if (itemToSell.SellPrice.Length > 0)
			{
				UnityApi.AddMetricWithId(itemToSell.SellPrice[0].Item1.Type == Item.TypeE.Diamond ? 405 : 406, itemToSell.SellPrice[0].Item2, (int)ModelGame.I.Player.Level.CurrentValue, itemToSell.Item.Id);
				int num = 0;

				foreach (var skUpg in itemToSell.SkillUpgrades.Values)
					if (skUpg.MaxLevelAchieved) num++;

				// The last argument packs the item id and the number of maxed upgrades: item 12
				// with 3 maxed gives 12003.
				UnityApi.AddMetricWithId(407, itemToSell.SellPrice[0].Item2, (int)ModelGame.I.Player.Level.CurrentValue, itemToSell.Item.Id * 1000 + num);
			}
			
		}

		#region UniqueItem
		/// <summary>
		/// One bag entry: a parts count, new and worn flags, and an Upgrade per skill code taken
		/// from the item; changes go out through the Changed event and CommandsStreams.
		/// </summary>
		public class UniqueItem
		{
			internal readonly Item Item;

			private bool _isNew;
			private bool _isPuton;

			public readonly Dictionary<string, Upgrade> SkillUpgrades;

			/// <summary>
			/// Reactive box holding the parts count; Count reads it as an int.
			/// </summary>
			private readonly UnityBehavior<IntEx> _count = new UnityBehavior<IntEx>(IntEx.Create());
			internal UniqueItem(Item item)
			{
				Item = item;
				_isNew = IsCompleted;
				_isPuton = false;
				SkillUpgrades = item.CreateUpgradesDictionary(0);
			}

			/// <summary>
			/// Raised by OnChanged after any channel reports, with the kind of change.
			/// </summary>
			internal event System.Action<What> Changed;

			public override string ToString()
			{
				return Utils.F("new={0} puton={1} parts={2} item={3}", _isNew, _isPuton, _count, Item);
			}

			internal int Count
			{
				get
				{
					return (int) _count.CurrentValue;
				}
			}

			/// <summary>
			/// Overwrites the count without a floor and reports a Count change.
			/// </summary>
			internal void SetParts(int count)
			{
				_count.CurrentValue.Val = count;
				OnChanged(What.Count);
			}

			/// <summary>
			/// Adds amount, floored at zero: 3 parts plus -5 gives 0.
			/// </summary>
			internal void AddParts(int amount)
			{
				var v = Math.Max(0, (int) _count.CurrentValue + amount);
				_count.CurrentValue.Val = v;
				OnChanged(What.Count);
			}

			internal enum What
			{
				New,
				Puton,
				PutonWings,
				Count
			}

			/// <summary>
			/// Count changes update UniqueChan; worn changes on flags go to FlagChan; the Changed
			/// event fires last in every case.
			/// </summary>
			internal void OnChanged(What what)
			{
				if (what == What.Count)
				{
					ReportToUniqueChan();
				}

				if (what == What.Puton && Item.Type == Item.TypeE.Flag)
				{
					ReportToFlagChan();
				}

				var ev = Changed;
				if (ev != null)
				{
					ev(what);
				}
			}

			private void ReportToFlagChan()
			{
				CommandsStreams.FlagChan.OnNext(this);
			}

			/// <summary>
			/// Mutates the channel's current dictionary in place, keyed by a one-element tuple of
			/// the item id, and republishes the same dictionary.
			/// </summary>
			private void ReportToUniqueChan()
			{
				var key = Tuple.Create(Item.Id);
				var v = CommandsStreams.UniqueChan.CurrentValue;
				v[key] = (int) _count.CurrentValue;
				CommandsStreams.UniqueChan.OnNext(v);
			}

			internal bool IsCompleted
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// Fires a New change only when the value actually changes.
			/// </summary>
			internal bool IsNew
			{
				get
				{
					return _isNew;
				}
				set
				{
					if (value != _isNew)
					{
						_isNew = value;
						OnChanged(What.New);
					}
				}
			}

			/// <summary>
			/// No-op when the value is unchanged; otherwise stores it, fires a Puton change and
			/// publishes ItemPutOn.
			/// </summary>
			internal bool IsPuton
			{
				get
				{
					return _isPuton;
				}
				set
				{
					if (_isPuton == value)
					{
						return;
					}
					// Putting an item on clears the new flag directly, without a New change event.
					if (value)
					{
						_isNew = false;
					}
					if (Item.Type == Item.TypeE.Armor && Item.Helm != null)
					{
						var helm = new UniqueItem(Item.Helm);
						helm.IsPuton = true;
					}
					_isPuton = value;
					OnChanged(What.Puton);
					CommandsStreams.Main.OnNext(new ItemPutOn(this, false));
				}
			}

			internal Tuple<Item, int> BuyPartsPrice
			{
				get
				{
					if (!IsCompleted)
					{
						var price = Item.Price.FirstOrDefault();
						if (price.Item1 != null && price.Item2 > 0)
						{
							double completePart = (double) (Item.Parts - (int) this._count.CurrentValue) / Item.Parts;
							return Tuple.Create(price.Item1, Mathf.Clamp((int) (completePart * price.Item2), 1, price.Item2));
						}
					}
					return Tuple.Create((Item) null, 0);
				}
			}

			public int Order
			{
				get
				{
					return Item.SortOrder;
				}
			}

			public TimeSpan ProduceTime
			{
				get
				{
					return Utils.MinutesToTimespan(Item.ProduceTime);
				}
			}


			public Upgrade GetSkillUpgrade(string code)
			{
				Upgrade _;
				if (this.SkillUpgrades.TryGetValue(code, out _))
				{
					return _;
				}
				return null;
			}

			public int GetUpgradedValue(string skillName, int baseValue)
			{
				return GetUpgradedValue(this.SkillUpgrades, skillName, baseValue);
			}

			/// <summary>
			/// Uses the upgrade's current value when positive, otherwise baseValue; a null upgrade
			/// also gives baseValue.
			/// </summary>
			public static int GetUpgradedValue(Upgrade upgrade, int baseValue)
			{
				if (upgrade != null)
				{
					var currentValue = upgrade.GetCurrentValue();
					if (currentValue > 0)
					{
						return currentValue;
					}
				}
				return baseValue;
			}

			/// <summary>
			/// A skill name with no upgrade entry returns baseValue.
			/// </summary>
			public static int GetUpgradedValue(Dictionary<string, Upgrade> upgrades, string skillName, int baseValue)
			{
				Upgrade upgrade = null;

				if (!upgrades.TryGetValue(skillName, out upgrade))
				{
					return baseValue;
				}

				return GetUpgradedValue(upgrade, baseValue);
			}

			/// <summary>
			/// True when at least one upgrade is below its max level; false for an item without
			/// upgrades.
			/// </summary>
			public bool IsCanUpgrade
			{
				get
				{
					return SkillUpgrades.Values.FirstOrDefault(x => !x.MaxLevelAchieved) != null;
				}
			}

			public void UpgradeAll()
			{
				foreach (var skUpg in SkillUpgrades.Values)
				{
					skUpg.UpgradeToMaxLevel();
				}
			}

			public void RemoveAllUpgrades()
			{
				foreach (var skUpg in SkillUpgrades.Values)
				{
					skUpg.DowngradeToFirstLevel();
				}
			}

			internal Tuple<Item, int>[] MaxSellPrice
			{
				get
				{
					var list = new List<Tuple<Item, int>>();
					foreach (var cnt in Item.SellPrice)
					{
						list.Add(Tuple.Create(cnt.Item, cnt.Count));
					}
					return list.ToArray();
				}
			}
			/// <summary>
			/// Scales the item's sell price by the share of maxed upgrades, keeping at least 1 and
			/// at most the full count. Example: 4 upgrades, 1 maxed, price 100 gives 25; none maxed
			/// gives 1.
			/// </summary>
			internal Tuple<Item, int>[] SellPrice
			{
				get
				{
					var skUpMacLevelCount = 0;
					foreach (var skUp in this.SkillUpgrades.Values)
					{
						if (skUp.MaxLevelAchieved)
						{
							++skUpMacLevelCount;
						}
					}
					var list = new List<Tuple<Item, int>>();
					foreach (var cnt in Item.SellPrice)
					{
						list.Add(Tuple.Create(cnt.Item, cnt.Count));
					}

					// With every upgrade maxed, or with no upgrades at all since 0 equals 0, the
					// full price is returned.
					if (skUpMacLevelCount != this.SkillUpgrades.Count)
					{
						var percent = ((double)skUpMacLevelCount / this.SkillUpgrades.Count);
						for (int i = 0; i < list.Count; i++)
						{
							var cnt = list[i];
							list[i] = Tuple.Create(
								cnt.Item1,
								(int)Math.Min(Math.Max(1, (cnt.Item2 * percent)), cnt.Item2)
								);
						}
					}

					return list.ToArray();
				}
			}

			[NotNull]
			public bool IsSellable
			{
				get
				{
					return ModelGame.I.Warehouse.IsSellable(this);
				}
			}

			[NotNull]
			public bool IsCanSell
			{
				get
				{
					return ModelGame.I.Warehouse.IsCanSell(this);
				}
			}

			/// <summary>
			/// Sells through the warehouse when allowed and returns whether it did; either way a
			/// warning is logged.
			/// </summary>
			public bool Sell()
			{
				if (ModelGame.I.Warehouse.IsCanSell(this))
				{
					ModelGame.I.Warehouse.Sell(this);
					Utils.LogWarning("SELLED");
					return true;
				}
				else
				{
					Utils.LogWarning("CANT SELL");
				}

				return false;
			}
		}

		#endregion

		#region Upgrade
		/// <summary>
		/// The level of one skill upgrade on an item, with values, prices and times derived from
		/// its SkillsUpgrade data by linear interpolation over the level.
		/// </summary>
		public class Upgrade
		{
			public Upgrade(Item item, Skill skill, SkillsUpgrade data, int level = 0)
			{
				this.Item = item;
				this.Skill = skill;
				this.Data = data;
				this.Level = level;
			}

			/// <summary>
			/// Maps a level to 0..1; a maxLevel below 1 gives 1.
			/// </summary>
			private float GetLevelAlpha(int level, int maxLevel)
			{
				return maxLevel < 1f ? 1f : ((float) level / (float) maxLevel);
			}

			private float GetLevelAlpha(int level)
			{
				return GetLevelAlpha(level, this.MaxLevel);
			}

			public void UpgradeToMaxLevel()
			{
				this.Level = this.MaxLevel;
			}

			/// <summary>
			/// Increments without an upper bound; GetValue clamps the level and MaxLevelAchieved
			/// uses &gt;=.
			/// </summary>
			public bool UpgradeOneLevel()
			{
				this.Level++;
				return true;
			}

			internal void DowngradeToFirstLevel()
			{
				this.Level = 0;
			}

			/// <summary>
			/// Parses the skill's value; text that does not parse gives 0.
			/// </summary>
			public int GetBaseValue()
			{
				int v = 0;
				int.TryParse(this.Skill.Value, out v);
				return v;
			}

			/// <summary>
			/// Interpolates from base to Data.MaxValue. Example: base 10, max 50, MaxLevel 4, level
			/// 2 gives alpha 0.5, so 30.
			/// </summary>
			public int GetValue(int level)
			{
				level = UnityEngine.Mathf.Clamp(level, 0, MaxLevel);
				return (int)Mathf.Lerp(GetBaseValue(), GetMaxValue(), GetLevelAlpha(level));
			}

			public int GetCurrentValue()
			{
				return GetValue(this.Level);
			}

			public int GetNextValue()
			{
				return GetValue(this.Level + 1);
			}

			public int GetMaxValue()
			{
				return this.Data.MaxValue;
			}

			public ItemCountMinMax[] GetPriceBase()
			{
				return this.Data.Price;
			}

			/// <summary>
			/// Divides by MaxLevel-1, so the last level before max costs MaxCount. Example:
			/// 100..400 with MaxLevel 4 gives 100, 200, 300, 400 for levels 0 to 3; with MaxLevel 1
			/// the alpha is always 1.
			/// </summary>
			public Tuple<Item, int>[] GetPrice(int level)
			{
				var ret = new List<Tuple<Item, int>>();
				var bprc = GetPriceBase();
				for (int i = 0; i < bprc.Length; i++)
				{
					var curPrice = Mathf.Lerp(bprc[i].MinCount, bprc[i].MaxCount, GetLevelAlpha(level, this.MaxLevel-1));
					ret.Add(Tuple.Create(bprc[i].Item, (int) Mathf.FloorToInt(curPrice)));
				}
				return ret.ToArray();
			}

			public Tuple<Item, int>[] GetCurPrice()
			{
				return this.GetPrice(this.Level);
			}

			/// <summary>
			/// Same interpolation as GetPrice over STime..ETime, floored and read as minutes.
			/// </summary>
			public TimeSpan GetUpgradeTime(int level)
			{
				var ut = Mathf.FloorToInt(Mathf.Lerp(this.Data.STime, this.Data.ETime, GetLevelAlpha(level, this.MaxLevel-1)));
				return new TimeSpan(0, ut, 0);
			}

			public TimeSpan GetCurUpgradeTime()
			{
				return this.GetUpgradeTime(this.Level);
			}

			public Item Item
			{
				get;
				private set;
			}

			/// <summary>
			/// Looks up the bag entry for the item on the global warehouse each time; null when not
			/// in the bag.
			/// </summary>
			public UniqueItem UItem
			{
				get
				{
					return ModelGame.I.Warehouse.GetUniqueItem(Item);
				}
			}

			public Skill Skill
			{
				get;
				private set;
			}

			public string SkillCode { get { return this.Skill.SkillCode; } }

			public SkillsUpgrade Data
			{
				get;
				private set;
			}

			public int Level
			{
				get;
				private set;
			}

			/// <summary>
			/// Never below 1, even when LevelCount is 0 or negative.
			/// </summary>
			public int MaxLevel
			{
				get
				{
					return Mathf.Max(Data.LevelCount, 1);
				}
			}

			public bool MaxLevelAchieved
			{
				get
				{
					return this.Level >= MaxLevel;
				}
			}

			public void Write(JsonSaver save)
			{
				save.Add("level", this.Level);
			}

			/// <summary>
			/// A missing "level" key leaves whatever JsonUtils.JsonGetInt returns for it.
			/// </summary>
			public void Read(Dictionary<string, object> json)
			{
				this.Level = JsonUtils.JsonGetInt("level", json);
			}
		}
		#endregion

		/// <summary>
		/// One resource type's stock; Count starts at 0 and is set by the warehouse.
		/// </summary>
		public class CountableItem
		{
			internal readonly Item Item;
			internal readonly CountableBehavior Count;

			internal CountableItem(Item item)
			{
				Item = item;
				Count = new CountableBehavior(0, item.Type);
			}
		}

		#region TakeResourceTransaction
		/// <summary>
		/// A spend prepared against the warehouse: stock is checked once at construction and Take
		/// subtracts later without checking again, so counts can change in between.
		/// </summary>
		public class TakeResourceTransaction
		{
			private readonly ModelWarehouse _warehouse;
			private readonly List<BagElement> _take;
			public readonly List<Tuple<Item.TypeE, int>> NotEnough;
			public readonly Tuple<Item, int>[] OriginalTakeTupleArray;
			public readonly string Reason;

			public TakeResourceTransaction(ModelWarehouse warehouse, BagElement[] takeItems, string reason)
			{
				Reason = reason == null ? string.Empty : reason;

				_warehouse = warehouse;
				_take = new List<BagElement>(takeItems);
				OriginalTakeTupleArray = takeItems.Select(x => new Tuple<Item, int>(x.Item, x.Count)).ToArray();
				// Has ignores battle reservations; NotEnough is filled only when the check fails.
				IsCanBeDone = _take != null && _warehouse.Has(_take);
				if (IsCanBeDone)
				{
					NotEnough = new List<Tuple<Item.TypeE, int>>();
				}
				else
				{
					NotEnough = _warehouse.GetNotEnoughResources(takeItems);
				}
			}

			/// <summary>
			/// Same as the array constructor, for a list of elements.
			/// </summary>
			public TakeResourceTransaction(ModelWarehouse warehouse, List<BagElement> takeItems, string reason)
			{
				Reason = reason == null ? string.Empty : reason;

				_warehouse = warehouse;
				_take = new List<BagElement>(takeItems);
				OriginalTakeTupleArray = takeItems.Select(x => new Tuple<Item, int>(x.Item, x.Count)).ToArray();
				IsCanBeDone = _take != null && _warehouse.Has(_take);
				if (IsCanBeDone)
				{
					NotEnough = new List<Tuple<Item.TypeE, int>>();
				}
				else
				{
					NotEnough = _warehouse.GetNotEnoughResources(takeItems);
				}
			}

			public bool IsCanBeDone { get; private set; }

			// Actually take a resources
			public void Take()
			{
				// Callers must test IsCanBeDone first, since TakeUnchecked floors at zero instead
				// of refusing.
				if (_take != null)
				{
					Utils.LogWarning("TAKE", Utils.ToString(_take));
					_warehouse.TakeUnchecked(_take);
					// Clearing the list means a second Take subtracts nothing, though it still
					// publishes ResourceTransactionSuccess.
					_take.Clear();
					CommandsStreams.Main.OnNext(new ResourceTransactionSuccess(OriginalTakeTupleArray, Reason));
				}else
					Utils.LogWarning("TAKE", null);
			}
		}
		#endregion
	}
}
