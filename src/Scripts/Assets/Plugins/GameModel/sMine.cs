/*
 * Models one search point on a location: a timed search that costs resources, rolls one loot
 * element from the point's drop, and hands it to the warehouse. It also tracks a separate open
 * condition, which advances on qualifying battles or can be bought. A mine moves from Wait to
 * InProgress in StartSearch, then to Done by timer (Update or IncreaseGameTime) or by
 * BuySearchTime, and back to Wait after GiveLoot. Every state change is published on
 * CommandsStreams.Main, and SearchQuads.StartWork and StopWork bracket each in-progress search.
 * Build it with either constructor, and call Destroy to drop the IncreaseGameTime subscription.
 */
using System;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using ServerData;
using Assets.Plugins.TimeEvents;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Assets.Plugins.TiledLocation;
using System.Collections.Generic;
using Assets.Plugins.GameModel;

namespace Assets.Plugins.GameModel
{
	internal class Mine
	{
		public enum StateE
		{
			Wait,
			InProgress,
			Done,
		}

		/// <summary>
		/// Shared by all mines; each new instance takes the next value as its _id, which only
		/// ToString uses.
		/// </summary>
		private static int _counter = 0;

		public readonly string ZoneName;
		public readonly SearchPoint Point;
		internal readonly ModelLocation Location;
		private readonly int _id = _counter++;
		/// <summary>
		/// Loot rolled in StartSearch or restored from a save; null means GiveLoot hands out
		/// nothing.
		/// </summary>
		private BonusElement _loot;
		private CompositeDisposable _subscriptions = new CompositeDisposable();

		/// <summary>
		/// A fresh mine picks a random tile in its zone and resets to Wait through Restart, which
		/// publishes a change event before the subscription is set up.
		/// </summary>
		public Mine(ModelLocation location, SearchPointOnLocation point)
		{
			Location = location;
			ZoneName = point.Zone;
			Point = point.Point;
			Timer = TimeEvents.Main.CreateNonInternetTimeEvent();

			GenerateZoneCoord(location.ZonesMasks);
			Restart();

			InitSubscription();
		}

		/// <summary>
		/// Restores a saved mine without calling Restart, so no change event is published during
		/// loading.
		/// </summary>
		public Mine(ModelLocation location,
					int pointId,
					string zone,
					Mine.StateE state,
					string progress,
					int lootId,
					int lootCount,
					bool isOpened,
					bool isFirstShown,
					int openProgressCount,
					int openProgressMax,
					List<MaskData> zones)
		{
			Location = location;
			IsFirstShown = isFirstShown;
			Point = ModelGame.I.ServerData.SearchPoints[pointId];
			Timer = TimeEvents.Main.CreateNonInternetTimeEvent();
			ZoneName = zone;
			State = state;

			// With no FightResult condition the max is 0, so a count of 0 already satisfies
			// IsOpened (0 >= 0).
			if (openProgressMax <= 0)
			{
				OpenProgressCount = 0;
			}
			else
			{
				// An opened mine stores the current max rather than the saved count, so it still
				// reads as opened if the condition's count has changed.
				OpenProgressCount = isOpened ? OpenProgressMax : openProgressCount;
			}

			// Loot is restored only if the item id still exists in server data and the count is
			// positive; otherwise _loot stays null.
			Item lootItem = Utils.FirstOrDefaultValue(ModelGame.I.ServerData.Items, y => y.Id == lootId);
			if(lootItem != null && lootCount > 0)
			{
				_loot = new BonusElement(ModelGame.I.ServerData, 0, lootItem.Id, lootCount, true, false);
			}

			GenerateZoneCoord(zones);
			// Re-arms the timer from its saved string and repeats the StartWork call that
			// StartSearch made, keeping it paired with the StopWork in FinishSearch.
			if(State == StateE.InProgress)
			{
				Timer.StartFromSerializationString(progress);
				ModelGame.I.SearchQuads.StartWork();
			}

			InitSubscription();
		}

		public Mine.StateE State { get; private set; }

		public ITimeEvent Timer { get; private set; }

		public Item.TypeE BuyTimeMoneyType { get { return Item.TypeE.Diamond; } }

		/// <summary>
		/// The price is based on the remaining time truncated to whole seconds, so 90.7 s left is
		/// priced as 90 s.
		/// </summary>
		public int BuyTimePrice { get { return ModelGame.I.GetTimeCost((int)TimeLeft.TotalSeconds); } }

		/// <summary>
		/// Zero outside InProgress, so a finished or reset timer is never reported as progress.
		/// </summary>
		public float Progress01 { get { return State == StateE.InProgress ? Timer.Progress01 : 0; } }

		public TimeSpan TimeLeft { get { return State == StateE.InProgress ? Timer.TimeLeft : default(TimeSpan); } }

		public Bonus Drop
		{
			get
			{
				// Built anew on every access; each element of the point's drop gets probability
				// 100 and is always given.
				BonusElement[] bonusElements = Utils.ConvertAll(Point.Drop, x => new BonusElement(x.Storage, 100, x.Item.Id, x.Count, GiveAlways: true, DropFromBaseAttackers: false));
				var bonus = new Bonus(Point.Storage, 0, bonusElements,
					DropAll: true, GiveCount: 1);
				return bonus;
			}
		}

		/// <summary>
		/// True when no drop item is available for search, meaning each one is completed or already
		/// has all its parts in the warehouse.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				foreach(var item in Drop.Items)
				{
					if(IsAvailableForSearch(item.Item))
					{
						return false;
					}
				}

				return true;
			}
		}
		internal List<BonusElement> DropItems
		{
			get
			{
				var bonuses = new List<BonusElement>();
				foreach(var item in Drop.Items)
				{
					if(IsAvailableForShow(item.Item))
					{
						bonuses.Add(item);
					}
				}

				return bonuses;
			}
		}
		/// <summary>
		/// Works only on an in-progress search. It checks that the diamond cost can be paid,
		/// finishes the search, and only then takes the diamonds, so nothing is charged if
		/// finishing fails.
		/// </summary>
		public bool BuySearchTime()
		{
			if(State == StateE.InProgress)
			{
				var transaction = ModelGame.I.Warehouse.QueryTakeResources(BuyTimeMoneyType, BuyTimePrice, "dontWait");
				if(transaction.IsCanBeDone && FinishSearch(false))
				{
					transaction.Take();
					State = StateE.Done;
					CommandsStreams.Main.OnNext(new BuyedMineTime(this, transaction.OriginalTakeTupleArray));
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Elements that fail the filter get weight 0 and the rest keep their Prob; each pick that
		/// Utils.Random reports by index j is added. An empty bonus returns an empty list without
		/// calling Utils.Random.
		/// </summary>
		private static List<BonusElement> GetRandomElements(Bonus bonus, FuncD<BonusElement, bool> filter, int count)
		{
			List<BonusElement> result = new List<BonusElement>();
			BonusElement[] items = bonus.Items;
			if(items.Length > 0)
			{
				Utils.Random(items, a => filter(a) ? a.Prob : 0, count, false, (i, j) =>
				{
					BonusElement el = items[j];
					result.Add(el);
				});
			}

			return result;
		}

		public bool StartSearch()
		{
			if(State == StateE.Wait)
			{
				// The point's price is charged before anything else changes; if the warehouse
				// can't cover it, the state stays Wait and false is returned.
				var transaction = ModelGame.I.Warehouse.QueryTakeResources(Point.Price, "production");
				if(transaction.IsCanBeDone)
				{
					transaction.Take();
					State = StateE.InProgress;
					ModelGame.I.SearchQuads.StartWork();

					// One element is rolled among the items still needed; if none qualify, _loot
					// is null and the notification text names no item.
					var buf = GetRandomElements(Drop, a => IsAvailableForSearch(a.Item), 1);
					_loot = buf.Count <= 0 ? null : buf[0];
					string notifyId = Notifications.GetId(Notifications.NotificationIdMineSearch, this);
					string notifyText = ModelGame.I.ServerData.GetPhrase("NotificationMineFinded").F(_loot == null ? string.Empty : _loot.Item.Title);
					// The duration is Point.TimeoutInSeconds(), and the notification id is derived
					// from this mine.
					Timer.Start(new TimeSpan(0, 0, Point.TimeoutInSeconds()), notifyId, notifyText);

					CommandsStreams.Main.OnNext(new LocationSearchStart(this, transaction.OriginalTakeTupleArray));

					Changed();
					return true;
				}
				else
				{
					Utils.LogForce("take.IsCanBeDone: FALSE");
				}
			}
			else
			{
				Utils.LogForce("State: " + State);
			}

			return false;
		}

		/// <summary>
		/// Called by the timer paths with byTimer true and by BuySearchTime with false. It returns
		/// false unless the search is InProgress, so a second call after Done does nothing.
		/// ForceDone completes the timer, which stops Progress01 and TimeLeft from counting.
		/// </summary>
		private bool FinishSearch(bool byTimer)
		{
			Utils.Log("MINE.FinishSearch", State, byTimer);
			if(State == StateE.InProgress || (State == StateE.InProgress && byTimer))
			{
				Timer.ForceDone();
				State = StateE.Done;
				ModelGame.I.SearchQuads.StopWork();
				CommandsStreams.Main.OnNext(new LocationSearchFinish() { Search = this });
				Changed();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Completes any running timer and returns to Wait; runs on creation and after loot is
		/// taken.
		/// </summary>
		private void Restart()
		{
			Timer.ForceDone();
			State = StateE.Wait;
			Changed();
		}

		/// <summary>
		/// Adds the rolled parts to the warehouse and resets to Wait even when there is no loot, in
		/// which case it returns null. It publishes a change, and Restart then publishes another.
		/// </summary>
		internal ModelWarehouse.UniqueItem GiveLoot()
		{
			ModelWarehouse.UniqueItem itemEl = null;
			if(_loot != null)
			{
				itemEl = ModelGame.I.Warehouse.AddParts(_loot.Item, _loot.Count);
				CommandsStreams.Main.OnNext(new TakeLootFromSearchPoint(this, itemEl, _loot.Count));
			}

			Changed();
			Restart();
			return itemEl;
		}

		internal Item GiveItem { get { return _loot == null ? null : _loot.Item; } }

		internal int GiveCount { get { return _loot == null ? 0 : _loot.Count; } }

		/// <summary>
		/// Items the warehouse has no record of are available. Example: for an item with Parts 5, a
		/// warehouse Count of 5 makes it unavailable, while a Count of 3 keeps it available unless
		/// the item is marked completed.
		/// </summary>
		public bool IsAvailableForSearch(Item item)
		{
			var el = ModelGame.I.Warehouse.GetUniqueItem(item);
			if(el == null)
			{
				return true;
			}
			if(el.IsCompleted)
			{
				return false;
			}

			if(el.Count >= el.Item.Parts)
			{
				return false;
			}

			return true;
		}

		private bool IsAvailableForShow(Item item)
		{
			var el = ModelGame.I.Warehouse.GetUniqueItem(item);
			if(el == null)
			{
				return true;
			}
			if(el.IsCompleted)
			{
				return true;
			}

			if(el.Count >= el.Item.Parts)
			{
				return true;
			}

			return true;
		}

		private void Changed()
		{
			CommandsStreams.Main.OnNext(new LocationSearchChanged() { Search = this });
		}

		/// <summary>
		/// Init subscription.
		/// </summary>
		private void InitSubscription()
		{
			// Kept in _subscriptions so that Destroy can release it.
			_subscriptions.Add(CommandsStreams.Main.Subscribe<IncreaseGameTime>(OnIncreaseGameTime));
		}

		/// <summary>
		/// Accelerate of search progress.
		/// </summary>
		/// <param name="msg">Message.</param>
		private void OnIncreaseGameTime(IncreaseGameTime msg)
		{
			// EatTime returns true once the added time completes the timer, and the search then
			// ends as if by timer.
			if(Timer.EatTime(msg.AddTime, isFaster: true))
			{
				FinishSearch(byTimer: true);
			}
		}

		public override string ToString()
		{
			return Utils.F("{2}: {0} location={3} state={1} ", _id, State, GetHashCode(), Location);
		}
		internal void Update()
		{
			// Polling path: when Timer.Update reports completion, the search is finished the same
			// way.
			if(Timer.Update())
			{
				FinishSearch(true);
			}
		}
		internal bool IsOpened
		{
			// With no FightResult condition OpenProgressMax is 0, so such a mine always counts as
			// opened.
			get { return OpenProgressCount >= OpenProgressMax; }
		}
		internal int OpenProgressCount { get; private set; }
		internal int OpenProgressMax
		{
			get
			{
				// Only a FightResult open condition carries a count; any other condition yields 0.
				var condition = Point.OpenCondition as SearchPoint.FightResult;
				return condition == null ? 0 : Mathf.Clamp(condition.Count, 0, condition.Count);
			}
		}

		/// <summary>
		/// A battle counts toward opening only when it is a real battle, the mine is not open yet,
		/// it has been shown, it has a FightResult condition with a positive count, and stats
		/// exist. Each matching battle adds exactly 1.
		/// </summary>
		internal void OnFinishBattle(FinishBattle msg)
		{
			if(msg.IsTestBattle)
			{
				return;
			}

			if(IsOpened)
			{
				return;
			}

			if (!IsFirstShown)
			{
				return;
			}

			var condition = Point.OpenCondition as SearchPoint.FightResult;
			if (condition == null)
			{
				return;
			}

			if (condition.Count <= 0)
			{
				return;
			}

			if (msg.Stats == null)
			{
				return;
			}

			var stats = msg.Stats;
			double currentValue = 0;
			// Picks the stat named by the condition: Accuracy reads PsyShotAddedHealth and
			// ShieldDmgAbsorbed reads TotalAbsorbedDamages. An unknown param adds nothing.
			switch (condition.Param)
			{
				case SearchPoint.FightResult.ParamTypeE.Accuracy:
					currentValue = stats.PsyShotAddedHealth;
					break;
				case SearchPoint.FightResult.ParamTypeE.ShieldDmgAbsorbed:
					currentValue = stats.TotalAbsorbedDamages;
					break;
				case SearchPoint.FightResult.ParamTypeE.DamagePerSecond:
					currentValue = stats.DamagePerSecond;
					break;
				case SearchPoint.FightResult.ParamTypeE.Survival:
					currentValue = stats.SurvivalPercent;
					break;
				case SearchPoint.FightResult.ParamTypeE.TotalDamage:
					currentValue = stats.TotalDamages;
					break;
				case SearchPoint.FightResult.ParamTypeE.TotalDamagePlayer:
					currentValue = stats.TotalDamagesPlayer;
					break;
				case SearchPoint.FightResult.ParamTypeE.TotalDamageAlly:
					currentValue = stats.TotalDamagesAlly;
					break;
				default:
					return;
			}

			// Example: with the condition Greater 500 on TotalDamage and a battle TotalDamages of
			// 620, the values match, the count goes from 0 to 1, and the window is queued with old
			// progress 0.
			bool match = false;
			switch (condition.Operation)
			{
				case SearchPoint.FightResult.OpTypeE.Less:
					match = currentValue < condition.Value;
					break;
				case SearchPoint.FightResult.OpTypeE.LessOrEqual:
					match = currentValue <= condition.Value;
					break;
				case SearchPoint.FightResult.OpTypeE.Equal:
					match = currentValue == condition.Value;
					break;
				case SearchPoint.FightResult.OpTypeE.Greater:
					match = currentValue > condition.Value;
					break;
				case SearchPoint.FightResult.OpTypeE.GreaterOrEqual:
					match = currentValue >= condition.Value;
					break;
				default:
					return;
			}

			if (match)
			{
				Utils.Log("MINE INC PROGRESS", this);
				OpenProgressCount++;
				// Passes the previous count so the window can show the change from old to new; the
				// window waits in the queue rather than opening at once.
				OnOpenProgressChanged(ProgressText, OpenProgressCount - 1, false);
			}
		}

		/// <summary>
		/// Less and Greater use localized phrases; the other operations show plain symbols.
		/// </summary>
		private string OpenConditionOpText
		{
			get
			{
				var condition = Point.OpenCondition as SearchPoint.FightResult;
				if (condition == null)
				{
					return string.Empty;
				}

				switch (condition.Operation)
				{
					case SearchPoint.FightResult.OpTypeE.Less:
						return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextLess");
					case SearchPoint.FightResult.OpTypeE.LessOrEqual:
						return "<=";
					case SearchPoint.FightResult.OpTypeE.Equal:
						return "==";
					case SearchPoint.FightResult.OpTypeE.Greater:
						return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextMore");
					case SearchPoint.FightResult.OpTypeE.GreaterOrEqual:
						return ">=";
					default:
						return string.Empty;
				}
			}
		}

		private string OpenConditionParamText
		{
			get
			{
				var condition = Point.OpenCondition as SearchPoint.FightResult;
				if (condition == null)
				{
					return string.Empty;
				}

				switch (condition.Param)
				{
					case SearchPoint.FightResult.ParamTypeE.Accuracy:
						return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextAccuracy");
					case SearchPoint.FightResult.ParamTypeE.ShieldDmgAbsorbed:
						return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextCrits");
					case SearchPoint.FightResult.ParamTypeE.DamagePerSecond:
						return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextDamagePerSecond");
					case SearchPoint.FightResult.ParamTypeE.Survival:
						return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextSurvival");
					case SearchPoint.FightResult.ParamTypeE.TotalDamage:
						return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextDamage");
					case SearchPoint.FightResult.ParamTypeE.TotalDamagePlayer:
						return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextDamagePlayer");
					case SearchPoint.FightResult.ParamTypeE.TotalDamageAlly:
						return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextDamageAlly");
					default:
						return string.Empty;
				}
			}
		}

		private string ProgressText
		{
			get
			{
				var condition = Point.OpenCondition as SearchPoint.FightResult;
				if (condition == null)
				{
					return string.Empty;
				}

				// The phrase is filled with the max count, the param text, the operation text and
				// the threshold, in that order.
				return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionText").F(OpenProgressMax, OpenConditionParamText, OpenConditionOpText, condition.Value);
			}
		}

		/// <summary>
		/// Updates only the ref value that matches this mine's condition param, passing the
		/// condition threshold to CheckValue; the ShieldDmgAbsorbed threshold goes into crits.
		/// Without a FightResult condition all refs stay unchanged.
		/// </summary>
		internal void FillNearest(BattleStats stats,
			ref int psyShotAddedHealth,
			ref float damagePerSecond,
			ref int totalDamages,
			ref int totalDamagesPlayer,
			ref int totalDamagesAlly,
			ref float crits,
			ref float survival)
		{
			var condition = Point.OpenCondition as SearchPoint.FightResult;
			if (condition == null)
			{
				return;
			}

			switch (condition.Param)
			{
				case SearchPoint.FightResult.ParamTypeE.Accuracy:
					psyShotAddedHealth = CheckValue(condition.Value, stats.PsyShotAddedHealth, psyShotAddedHealth);
					break;
				case SearchPoint.FightResult.ParamTypeE.ShieldDmgAbsorbed:
					crits = CheckValue(condition.Value, stats.TotalAbsorbedDamages, crits);
					break;
				case SearchPoint.FightResult.ParamTypeE.DamagePerSecond:
					damagePerSecond = CheckValue(condition.Value, stats.DamagePerSecond, damagePerSecond);
					break;
				case SearchPoint.FightResult.ParamTypeE.Survival:
					survival = CheckValue(condition.Value, stats.SurvivalPercent, survival);
					break;
				case SearchPoint.FightResult.ParamTypeE.TotalDamage:
					totalDamages = CheckValue(condition.Value, stats.TotalDamages, totalDamages);
					break;
				case SearchPoint.FightResult.ParamTypeE.TotalDamagePlayer:
					totalDamagesPlayer = CheckValue(condition.Value, stats.TotalDamagesPlayer, totalDamagesPlayer);
					break;
				case SearchPoint.FightResult.ParamTypeE.TotalDamageAlly:
					totalDamagesAlly = CheckValue(condition.Value, stats.TotalDamagesAlly, totalDamagesAlly);
					break;
			}
		}

		/// <summary>
		/// Chooses between this mine's threshold (myValue) and the running nearest value. A
		/// non-positive threshold is ignored and a negative nearest is replaced. Otherwise the
		/// threshold wins only if nearest is below current and the threshold is either above both
		/// or below both. Example: threshold 500, current 300, nearest 200 returns 500; a threshold
		/// of 100 with the same values returns 100.
		/// </summary>
		private static float CheckValue(float myValue, float currentValue, float nearestValue)
		{
			if (myValue <= 0)
			{
				return nearestValue;
			}
			else if (nearestValue < 0)
			{
				return myValue;
			}
			else if (myValue > currentValue && myValue > nearestValue && nearestValue < currentValue)
			{
				return myValue;
			}
			else if (myValue < currentValue && myValue < nearestValue && nearestValue < currentValue)
			{
				return myValue;
			}
			return nearestValue;
		}

		/// <summary>
		/// Integer twin of the float overload, with the same rules.
		/// </summary>
		private static int CheckValue(int myValue, int currentValue, int nearestValue)
		{
			if (myValue <= 0)
			{
				return nearestValue;
			}
			else if (nearestValue < 0)
			{
				return myValue;
			}
			else if (myValue > currentValue && myValue > nearestValue && nearestValue < currentValue)
			{
				return myValue;
			}
			else if (myValue < currentValue && myValue < nearestValue && nearestValue < currentValue)
			{
				return myValue;
			}
			return nearestValue;
		}

		/// <summary>
		/// Shows the window immediately, with old and new progress equal.
		/// </summary>
		public void ShowProgressWindow()
		{
			OnOpenProgressChanged(ProgressText, OpenProgressCount, true);
		}

		/// <summary>
		/// The window type follows IsOpened at the moment of the call. When now is false, the GUI
		/// waits until the next GUI is Location, QuestsInfo or QuestsList. The queue item takes the
		/// count of the first price element, or 1 when Price is empty.
		/// </summary>
		private void OnOpenProgressChanged(string text, int oldProgress, bool now)
		{
			GUIType type = IsOpened ? GUIType.ExtraSearchOpened : GUIType.ExtraSearch;

			GUIController.I.Enqueue(
			type,
			delegate { return now ? true : GUIController.I.NextGUI == GUIType.Location || GUIController.I.NextGUI == GUIType.QuestsInfo || GUIController.I.NextGUI == GUIType.QuestsList; },
			delegate
			{
				int count = 1;
				foreach (var el in Point.Price)
				{
					count = el.Count;
					break;
				}

				ExtraSearchController.ExtraSearchQueue.Enqueue(new ExtraSearchController.ExtraSearchQueueItem(text, oldProgress, OpenProgressCount, count, this));
			});
		}

		/// <summary>
		/// An already opened mine returns true with no charge. Otherwise the method pays
		/// Point.Price, jumps to full progress and shows the window at once with empty text.
		/// </summary>
		internal bool BuyOpen()
		{
			if (IsOpened)
			{
				return true;
			}

			var transaction = ModelGame.I.Warehouse.QueryTakeResources(Point.Price, "production");
			if (transaction.IsCanBeDone)
			{
				transaction.Take();
				int oldCount = OpenProgressCount;
				OpenProgressCount = OpenProgressMax;
				CommandsStreams.Main.OnNext(new BuyedMineOpen(this, transaction.OriginalTakeTupleArray));
				OnOpenProgressChanged(string.Empty, oldCount, true);
				return true;
			}

			return false;
		}

		internal void Destroy()
		{
			// Releases the IncreaseGameTime subscription; _subscriptions is null afterwards.
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		internal void GoTo()
		{
			ModelGame.I.GoTo(this);
		}

		/// <summary>
		/// Generates random zone coordinates from masks.
		/// </summary>
		/// <param name="zones">List of masks.</param>
		/// <returns>Flag of generation.</returns>
		private bool GenerateZoneCoord(List<MaskData> zones)
		{
			// Cleared first, so a zone name missing from the masks leaves ZoneCoord null and the
			// method returns false.
			ZoneCoord = null;
			MaskData maskData = zones.Find(x => x.Name == ZoneName);
			if (maskData == null)
			{
				return false;
			}
			ZoneCoord = maskData.GetRandomTile();

			return true;
		}

		public Tuple<int, int> ZoneCoord { get; set; }

		internal bool IsFirstShown { get; private set; }

		/// <summary>
		/// Marks the mine as seen once and saves the game immediately; later calls do nothing.
		/// OnFinishBattle ignores battles until this has run.
		/// </summary>
		internal void Shown()
		{
			if (IsFirstShown == false)
			{
				IsFirstShown = true;

				ModelGame.I.SaveGame(true);
			}
		}

		#region Unit with drops
		/// <summary>
		/// Determines if Mine in the unit's offsets.
		/// </summary>
		/// <param name="unit">Unit.</param>
		/// <returns>TRUE if dependes from Mine.</returns>
		public bool DependsFromUnit(ModelLocation.UnitGroupData unit)
		{
			// True when the unit group's UnitsDrop lists this mine's zone name.
			if (unit.UnitsDrop.Length > 0 &&
				Array.FindIndex(unit.UnitsDrop, item => item == ZoneName) != -1)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Checks the units condition.
		/// </summary>
		/// <returns>TRUE if condition.</returns>
		public bool CheckUnitsCondition()
		{
			// True when no living unit group on the location lists this zone, which includes a
			// location with no groups at all.
			foreach (var unit in Location.UnitGroups)
			{
				if (!unit.IsDead && DependsFromUnit(unit))
				{
					return false;
				}
			}

			return true;
		}
		#endregion
	}
}
