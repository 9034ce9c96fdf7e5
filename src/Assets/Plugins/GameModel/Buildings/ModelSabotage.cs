/*
 * Tracks whether a building has been captured and how it gets freed. Globe timer events drive
 * random capture attempts, and the chance of each depends on how many buildings on the map are
 * already captured. A capture raises the map's captured count, rolls a ransom price and publishes
 * a sabotage event. Release comes from winning the quest battle, paying the ransom from the
 * warehouse, or a direct call with a reason, and it lowers the count and publishes an event.
 * Capture state and ransom are saved to and read from JSON.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Assets.Plugins.Common;
using Evolution.GameModel;
using Evolution.GameModel.Quests;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Tuple=System.Tuple;

using Evolution.Protocols.Locations;

internal class ModelSabotage : IDisposable
{
    private ServerData.SettingsCapture _settings;
    /// <summary>
    /// Kept sorted ascending by Count so that GetProb can scan it from the highest entry down.
    /// </summary>
    private List<ServerData.CaptureEntry> _probs;
    private CompositeDisposable _subscriptions;
    /// <summary>
    /// Holds the battle-finish subscription so that it can be removed from _subscriptions once a
    /// result arrives.
    /// </summary>
    private IDisposable _finishBattle;

    public ModelSabotage(ModelBuilding model)
    {
        Model = model;
        Captured = false;
        _settings = ModelGame.I.ServerData.SettingsCapture;
        _probs = SortProbs(_settings.Probs);
        Quest = _settings.Quest;
        NpcUnit = _settings.UnitsGroup;

        _subscriptions = new CompositeDisposable();
        // Capture attempts only happen in response to this timer stream, and Dispose ends that by
        // disposing _subscriptions.
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Game.ModelGlobeTimerEvent>(OnModelGlobeTimerEvent));
    }

    public void Init()
    {
        
    }

    public void Dispose()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void OnFinishBattle(Evolution.Protocols.Battle.FinishBattle msg)
    {
        // Stops listening after the first battle result, win or loss, so a later unrelated battle
        // cannot release this building.
        _subscriptions.Remove(_finishBattle);
        if (msg.IsWin)
        {
            var unitGroupData = Model.Location.BattleUnitData;
            // On a win the battle's unit group is marked dead before the building is released.
            if (unitGroupData != null) unitGroupData.Die(ModelLocation.UnitGroupData.DieReasonE.InBattle);
            Release(ReleaseReasonE.Killed);
        }
    }

    public void Update(float deltaTime)
    {
        
    }

    public enum ReleaseReasonE
    {
        Bomb,
        Killed,
        Pay,
    }

    public ModelBuilding Model { get; private set; }

	internal ModelMap Map { get { return Model.Location.Map; } }

    public bool Captured { get; private set; }
    /// <summary>
    /// Changes Map.CapturedCount only when the value actually flips, so calling it twice with the
    /// same value, as Read may do, does not count twice.
    /// </summary>
    private void SetCaptured(bool value)
    {
        if (Captured != value)
        {
            Captured = value;
            if (value)
            {
                ++Map.CapturedCount;

				// A fresh capture resets the group of a fight-base quest.
				var modelQuest = GetModelQuest();
				var modelFightBaseQuest = modelQuest as Evolution.GameModel.Quests.ModelQuestFightBase;
				if (modelFightBaseQuest != null)
				{
					modelFightBaseQuest.ManualGroupReset();
				}
            }
            else
            {
                --Map.CapturedCount;
            }
        }
    }

    public ServerData.Quest Quest { get; private set; }

    public Tuple<ServerData.Item, int> PricePayoff { get; private set; }
    private void GeneratePayoff()
    {
        // Utils.Random picks an index from the Prob values, and that index selects the price
        // entry. The count is spread between MinCount and MaxCount and rounded: with Min 10, Max
        // 20 and a random value of 0.37, 13.7 becomes 14.
        int[] probs = Utils.ConvertAll(_settings.Prices, delegate(ServerData.CapturePriceInfo info) { return info.Prob; });
        Utils.Random(probs, 1, true, delegate(int number, int index)
        {
            ServerData.CapturePriceInfo item = _settings.Prices[index];
            PricePayoff = Tuple.Create(item.Item, Mathf.RoundToInt(item.MinCount + (item.MaxCount - item.MinCount) * UnityEngine.Random.value));
        });
    }

    public bool TryCapture()
    {
        // No capture happens if there are no entries, the building is already captured, or the
        // location forbids captures.
        if (_probs.Count > 0 && !Captured && Model.Builder.Location.IsCapturesAllowed)
        {
            int count = Map.CapturedCount;
            // With clamping off, no entry is found once the captured count exceeds the largest
            // Count, so captures stop there.
            ServerData.CaptureEntry entry = GetProb(_probs, count, false);
            if (entry != null)
            {
                // RespProb is a percentage: a RespProb of 25 captures on about a quarter of
                // attempts.
                float rand = UnityEngine.Random.value*100f;
                if (rand < entry.RespProb)
                {
                    Capture();
                    return true;
                }
            }
        }
        return false;
    }

    public void Capture()
    {
        if (Captured) return;
        SetCaptured(true);
        GeneratePayoff();
        CommandsStreams.Main.OnNext(new Evolution.Protocols.Locations.LocationSabotageEvent(this, LocationSabotageEvent.EventE.Captured, null));
        // News is refreshed only when the player is not looking at this location.
        if (!Model.Location.Focused) { ModelGame.I.Globe.NewsUpdated(); }
    }

    public void Release(ReleaseReasonE reason, Tuple<ServerData.Item, int>[] price = null)
    {
        if (!Captured) return;
        SetCaptured(false);
        CommandsStreams.Main.OnNext(new Evolution.Protocols.Locations.LocationSabotageEvent(this, price, reason));
    }

    public bool HasPayoffResources()
    {
        return ModelGame.I.Warehouse.Has(PricePayoff);
    }

    public bool Payoff(Transform sender)
    {
        var transaction = ModelGame.I.Warehouse.QueryTakeResources(PricePayoff, string.Empty, sender);
        if (transaction.IsCanBeDone)
        {
            transaction.Take();
            // The release event carries the resources actually taken, not the rolled PricePayoff.
            Release(ReleaseReasonE.Pay, transaction.OriginalTakeTupleArray);
            return true;
        }
        return false;
    }

    internal Evolution.GameModel.Quests.ModelQuest GetModelQuest()
    {
        // Goes through Model.Sabotage to reach the quest id and returns null when no quest has
        // that PersistId.
        return ModelGame.I.QuestManager.Quests.Find(quest => quest.PersistId == this.Model.Sabotage.Quest.Id);
    }

    public Tuple<ServerData.Item, int>[] Drop
    {
        get
        {
            var allDrops = Evolution.Battle.LocalServer.BattleData.GetDrop(GetModelQuest(), null, null, false, false);
            return allDrops.ToArray();
        }
    }

    /// <summary>
    /// Returns false when the quest is missing, battles are not allowed, or the battle fails to
    /// start.
    /// </summary>
    public bool Attack()
    {
        var quest = GetModelQuest();
        if (quest == null)
        {
            UnityEngine.Debug.LogError("modelQuest == null. May be savegame deprecated");
            return false;
        }

        if (!ModelGame.I.IsAllowBattleIfNotCheater())
        {
            return false;
        }

        if (Model.Location.StartBattle(quest))
        {
            // The FinishBattle subscription is made only after the battle has actually started.
            _finishBattle = CommandsStreams.Main.Subscribe<Evolution.Protocols.Battle.FinishBattle>(OnFinishBattle);
            _subscriptions.Add(_finishBattle);
            return true;
        }

        return false;
    }

    public ServerData.UnitsGroup NpcUnit { get; private set; }
    
    private void OnModelGlobeTimerEvent(Evolution.Protocols.Game.ModelGlobeTimerEvent msg)
    {
        // The first building whose TryCapture succeeds marks the event handled, so at most one
        // capture happens per timer event.
        if (msg.EventTimer == ModelGlobe.EventTimerE.MineCaptures && !msg.Handled && TryCapture())
        {
            msg.Handle();
        }
    }

    public void Write(JsonSaver save)
    {
        save.Add("captured", Captured);
        // A value of -1 marks a missing payoff, and Read checks for it.
        save.Add("pricePayoffId", PricePayoff == null || PricePayoff.Item1 == null ? -1 : PricePayoff.Item1.Id);
        save.Add("pricePayoffCount", PricePayoff == null ? -1 : PricePayoff.Item2);
    }

    public void Read(Dictionary<string, object> json)
    {
        bool captured = JsonUtils.JsonGetBool("captured", json, false);
        int pricePayoffId = JsonUtils.JsonGetInt("pricePayoffId", json, -1);
        int pricePayoffCount = JsonUtils.JsonGetInt("pricePayoffCount", json, -1);

        SetCaptured(captured);
        ServerData.Item pricePayoffItem = null;
        if (pricePayoffId != -1)
            ModelGame.I.ServerData.Items.TryGetValue(pricePayoffId, out pricePayoffItem);
        if (pricePayoffItem != null && pricePayoffCount != -1)
        {
            this.PricePayoff = new Tuple<ServerData.Item, int>(pricePayoffItem, pricePayoffCount);
        }
        else
        {
            // When the saved item is unknown or missing, a new ransom is rolled, even for a
            // building that is not captured.
            GeneratePayoff();
        }
    }

    public static List<ServerData.CaptureEntry> SortProbs(ServerData.CaptureEntry[] probs)
    {
        List<ServerData.CaptureEntry> sorted = new List<ServerData.CaptureEntry>(probs);

        sorted.Sort(delegate(ServerData.CaptureEntry entry1, ServerData.CaptureEntry entry2)
        {
            return entry1.Count < entry2.Count ? -1 : entry1.Count > entry2.Count ? 1 : 0;
        });

        return sorted;
    }

    /// <summary>
    /// Scans from the highest Count down. An exact match returns that entry, and otherwise the
    /// first lower entry is returned. With Counts 0, 2 and 5, a count of 3 gives the entry for 2. A
    /// count of 7 gives null unless clamping is on, and with clamping on it gives the entry for 5.
    /// </summary>
    public static ServerData.CaptureEntry GetProb(List<ServerData.CaptureEntry> probs, int count, bool clampOutOfRange)
    {
        for (int i = probs.Count - 1; i >= 0; --i)
        {
            if (count == probs[i].Count) return probs[i];
            if (count > probs[i].Count)
            {
                return !clampOutOfRange && i >= probs.Count - 1 ? null: probs[i];
            }
        }

        // This is reached only when count is below every entry, or when the list is empty.
        return !clampOutOfRange || probs.Count <= 0 ? null : probs[0];
    }
}
