using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.TimeEvents;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using Yarx;

// The trader who visits a terraformed location of the map for a time (SettingsTrader.LifeTime): he sells,
// buys and lets hack an assortment of trader goods picked at his arrival (between the settings' minimum and
// maximum of each purpose, by the goods' trader chance), and leaves when his time runs out. His guards can be
// raided (the settings' quest). The player's reputation gives a discount: the reputation levels of the
// settings (CaptureEntry: Count the reputation, RespProb the discount percent); at the last level the
// discount NPC adds NpcDiscountValue percent.
public class ModelTrader : IDisposable
{
	private readonly List<StoreGood> _goods = new List<StoreGood>();
	private CompositeDisposable _subscriptions;
	private IDisposable _finishBattle;

	internal readonly ModelLocation Location;

	/// <summary>
	/// Starts with no visit, no goods and a finished timer; IncreaseGameTime messages advance the
	/// timer.
	/// </summary>
	internal ModelTrader(ModelLocation location)
	{
		Location = location;
		Timer = Main.CreateNonInternetTimeEvent();
		Invalidate();
		_subscriptions = new CompositeDisposable
		{
			CommandsStreams.Main.Subscribe<IncreaseGameTime>(OnIncreaseGameTime),
		};
	}

	private static SettingsTrader Settings { get { return ModelGame.I.ServerData.SettingsTrader; } }

	public ITimeEvent Timer { get; private set; }
	public bool IsStartMission { get; private set; }
	public bool TraderEnabled { get { return !string.IsNullOrEmpty(Location.Data.ZoneTrader); } }
	public string ZoneName { get { return Location.Data.ZoneTrader; } }
	public UnitsGroup UnitsGroup { get { return Settings.UnitsGroup; } }
	public string Replica { get { return Settings.Replica; } }
	/// <summary>
	/// The discount NPC shows exactly when ReputationDiscountBonus is nonzero, that is at the last
	/// reputation level with a nonzero NpcDiscountValue.
	/// </summary>
	public Npc Npc { get { return ReputationDiscountBonus != 0 ? Settings.NpcDiscount : Settings.Npc; } }

	public Evolution.GameModel.Quests.ModelQuest Quest
	{
		get { return ModelGame.I.QuestManager.Quests.Find(quest => quest.PersistId == Settings.Quest.Id); }
	}

	public int Reputation
	{
		get
		{
			var reputation = ModelGame.I.Warehouse.GetCountableByType(Item.TypeE.Reputation);
			return reputation == null ? 0 : (int)reputation.Count.CurrentValue;
		}
	}

	// The reputation level reached: the last one whose Count the reputation has.
	private CaptureEntry ReputationLevel
	{
		get
		{
			CaptureEntry level = null;
			// Keeps the last matching entry in the order ReputationLevels returns, so the levels
			// are expected in ascending Count. If no level is reached this is null, and the base
			// discount is 0.
			foreach (var entry in ReputationLevels)
			{
				if (Reputation >= entry.Count)
					level = entry;
			}
			return level;
		}
	}

	private List<CaptureEntry> ReputationLevels
	{
		// Missing settings give an empty list, so every reputation value below comes out 0.
		get { return Settings.ReputationDiscount == null ? new List<CaptureEntry>() : ModelSabotage.SortProbs(Settings.ReputationDiscount); }
	}

	// The reputation of the next level (the last level's when all are reached).
	public int ReputationNextLevel
	{
		get
		{
			var levels = ReputationLevels;
			foreach (var entry in levels)
			{
				if (entry.Count > Reputation)
					return entry.Count;
			}
			return levels.Count == 0 ? 0 : levels[levels.Count - 1].Count;
		}
	}

	public int ReputationDiscountBase
	{
		get
		{
			var level = ReputationLevel;
			return level == null ? 0 : level.RespProb;
		}
	}

	public int ReputationDiscountBonus
	{
		get
		{
			var levels = ReputationLevels;
			return levels.Count > 0 && Reputation >= levels[levels.Count - 1].Count ? Settings.NpcDiscountValue : 0;
		}
	}

	public int ReputationDiscount
	{
		// Example: levels (100, 5) and (300, 10) with NpcDiscountValue 5. Reputation 200 gives 5 +
		// 0 = 5 percent; reputation 350 gives 10 + 5 = 15 percent.
		get { return ReputationDiscountBase + ReputationDiscountBonus; }
	}

	public bool HasGood(StoreGood good)
	{
		return _goods.Contains(good);
	}

	public bool HasShopGoodWithId(int id)
	{
		return _goods.Exists(good => good.Id == id);
	}

	// A good was bought, sold or hacked: it leaves the assortment.
	public void TakeGood(StoreGood good)
	{
		// A good not in the assortment, such as one taken twice, raises no TakeGood event.
		if (!_goods.Remove(good))
			return;
		CommandsStreams.Main.OnNext(new TraderEvent(this, TraderEvent.EventTypeE.TakeGood, false, good));
	}

	// Sends the trader to a terraformed location of the map that has a trader zone, with the probability of
	// the settings for the number of traders already there.
	internal static bool TryStartTrader(ModelMap map)
	{
		// Locations with a visit already running are excluded, so a location hosts one visit at a
		// time.
		var location = map.GetRandomLocation(x => x.Trader != null && x.Trader.TraderEnabled && !x.Trader.IsStartMission && x.IsTerraformed);
		if (location == null)
			return false;

		var probs = Settings.Probs == null ? new List<CaptureEntry>() : ModelSabotage.SortProbs(Settings.Probs);
		// The chance entry is chosen by the number of traders already on the map. RespProb is a
		// percent: 30 starts the visit when the roll falls below 30. With no entry there is no
		// visit.
		var prob = ModelSabotage.GetProb(probs, map.TraderCount, false);
		if (prob == null || UnityEngine.Random.value * 100 >= prob.RespProb)
			return false;

		location.Trader.StartMission();
		return true;
	}

	public void StartMission()
	{
		if (IsStartMission)
			return;

		SetStartMission(true);
		PickGoods();
		// LifeTime is in minutes, so 90 gives a 1 h 30 min visit.
		Timer.Start(new TimeSpan(0, Settings.LifeTime, 0));
		CommandsStreams.Main.OnNext(new TraderEvent(this, TraderEvent.EventTypeE.StartMission, false));
	}

	public void EndMission(bool attacked)
	{
		if (!IsStartMission)
			return;

		SetStartMission(false);
		_goods.Clear();
		Timer.ForceDone();
		CommandsStreams.Main.OnNext(new TraderEvent(this, TraderEvent.EventTypeE.EndMission, attacked));
	}

	// Raids the trader's guards: the battle of the trader quest; a win ends his visit.
	public bool Attack()
	{
		// A pending finish subscription means a raid is already running, so a second raid is
		// refused.
		if (_finishBattle != null || !IsStartMission)
			return false;

		var quest = Quest;
		if (quest == null)
		{
			Debug.LogError("ModelTrader: no trader quest");
			return false;
		}

		if (!Location.StartBattle(quest))
			return false;

		_finishBattle = CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle);
		_subscriptions.Add(_finishBattle);
		return true;
	}

	private void OnFinishBattle(FinishBattle msg)
	{
		if (msg.IsTestBattle)
			return;

		// Any real battle end closes the raid. Only a win ends the visit; after a loss the trader
		// keeps his goods.
		_subscriptions.Remove(_finishBattle);
		_finishBattle = null;
		if (msg.IsWin)
			EndMission(true);
	}

	/// <summary>
	/// Keeps Map.TraderCount equal to the number of visiting traders. The equality guard stops one
	/// trader from being counted twice.
	/// </summary>
	private void SetStartMission(bool value)
	{
		if (IsStartMission == value)
			return;
		IsStartMission = value;
		if (value)
			Location.Map.TraderCount++;
		else
			Location.Map.TraderCount--;
	}

	private void PickGoods()
	{
		_goods.Clear();
		PickGoods(StoreGood.TraderPurposeE.Purchase, Settings.MinCountPurchase, Settings.MaxCountPurchase);
		PickGoods(StoreGood.TraderPurposeE.Sale, Settings.MinCountSale, Settings.MaxCountSale);
		PickGoods(StoreGood.TraderPurposeE.Hack, Settings.MinCountHack, Settings.MaxCountHack);
	}

	// Draws between min and max goods of a purpose for the player's level, each by its trader chance.
	private void PickGoods(StoreGood.TraderPurposeE purpose, int min, int max)
	{
		var level = (int)ModelGame.I.Player.Level.CurrentValue;
		var candidates = new List<StoreGood>();
		foreach (var pair in ModelGame.I.ServerData.StoreGoods)
		{
			var good = pair.Value;
			// A MaxLevel of 0 sets no upper level bound. Goods with zero chance never appear.
			if (good.TraderGood && good.TraderPurpose == purpose && good.TraderChance > 0
				&& level >= good.MinLevel && (good.MaxLevel == 0 || level <= good.MaxLevel))
				candidates.Add(good);
		}

		var count = Utils.Random(min, max + 1);
		for (var i = 0; i < count && candidates.Count > 0; i++)
		{
			var total = 0;
			foreach (var good in candidates)
				total += good.TraderChance;
			// Weighted pick: chances 10, 30 and 60 give a total of 100. A roll of 35 passes the
			// first good (35 - 10 = 25) and lands on the second (25 - 30 < 0).
			var roll = Utils.Random(0, total);
			foreach (var good in candidates)
			{
				roll -= good.TraderChance;
				if (roll < 0)
				{
					_goods.Add(good);
					// The break right after this ends the enumeration of the changed list.
					// Removing the good keeps it from being picked twice.
					candidates.Remove(good);
					break;
				}
			}
		}
	}

	private void Invalidate()
	{
		SetStartMission(false);
		_goods.Clear();
		Timer.ForceDone();
	}

	public void Restart()
	{
		Invalidate();
	}

	public void Dispose()
	{
		Utils.DisposeAndSetNull(ref _subscriptions);
	}

	private void OnIncreaseGameTime(IncreaseGameTime msg)
	{
		if (Timer.EatTime(new TimeSpan(0, 0, (int)msg.AddTime.TotalSeconds), true) && IsStartMission)
			EndMission(false);
	}

	public void Update(float deltaTime)
	{
		// While a raid battle runs, the timer does not end the visit here. The visit ends on the
		// first Update after the battle if the timer is done by then.
		if (_finishBattle == null && IsStartMission && (Timer.Update() || Timer.Done))
			EndMission(false);
	}

	public void Write(JsonSaver save)
	{
		save.Add("startMission", IsStartMission);
		save.Add("timer", Timer.GetSerializationString());
		var goods = save.AddList("goods");
		foreach (var good in _goods)
			goods.AddListElement("id", good.Id);
	}

	public void Read(Dictionary<string, object> json)
	{
		if (json == null)
			return;

		// Going through SetStartMission keeps Map.TraderCount in step with a loaded visit.
		SetStartMission(JsonUtils.JsonGetBool("startMission", json));
		Timer.StartFromSerializationString(JsonUtils.JsonTryGet("timer", json, string.Empty), false);
		_goods.Clear();
		var goods = JsonUtils.GetList(json, "goods");
		if (goods == null)
			return;
		foreach (Dictionary<string, object> item in goods)
		{
			StoreGood good;
			// Ids missing from StoreGoods, or absent ones (-1), are dropped from the assortment.
			if (ModelGame.I.ServerData.StoreGoods.TryGetValue(JsonUtils.JsonGetInt("id", item, -1), out good))
				_goods.Add(good);
		}
	}
}
