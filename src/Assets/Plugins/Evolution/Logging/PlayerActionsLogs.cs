/*
 * Turns game commands into analytics metrics and log entries, and builds JSON-style text for
 * server commands and for a snapshot of the player's state. The constructor subscribes one handler
 * per command type to the command streams. Each handler is wrapped so it is skipped while a game
 * is loading, and so a game save follows it unless the game is restarting or a battle is running.
 * Most handlers end in the static AddMetric* helpers, which pass the current player level to
 * UnityApi.AddMetricWithId. First, second and third battle and minigame milestones are tracked as
 * flag keys in ModelGame.I.Values, which the start and finish handlers read and write in turn.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Plugins.Common;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using Evolution.Protocols.PVP;
using UnityEngine;
using Assets.Plugins.GameModel;
using Evolution.GameModel.LocationExplorer;
using Evolution.GameModel.Offers;
using Yarx;
using Yarx.Collections;
using Yarx.Subjects;
using ServerData;
using Assets.Plugins.Evolution.Protocols;

namespace Assets.Plugins.Evolution.Logging
{
    /// <summary>
    /// Holds every subscription it makes in one composite, so a single Dispose call releases all of
    /// them together.
    /// </summary>
    internal class PlayerActionsLog : IDisposable
    {
        /// <summary>
        /// Collects the token returned by every Subscribe overload; Dispose hands it to
        /// Utils.DisposeAndSetNull, which leaves this field null.
        /// </summary>
        private CompositeDisposable _subscriptions = new CompositeDisposable();
        /// <summary>
        /// Milestone flag keys in ModelGame.I.Values. Handlers test them only with Contains, so it
        /// is the key being present that marks a milestone as already reported; the stored true
        /// value is never read back.
        /// </summary>
        private const string JSON_KEY_FIRST_BATTLE_STARTED = "metric_first_battle_started";
        private const string JSON_KEY_SECOND_BATTLE_STARTED = "metric_second_battle_started";
        private const string JSON_KEY_THIRD_BATTLE_STARTED = "metric_third_battle_started";
        private const string JSON_KEY_FIRST_BATTLE_FINISHED = "metric_first_battle_finished";
        private const string JSON_KEY_SECOND_BATTLE_FINISHED = "metric_second_battle_finished";
        private const string JSON_KEY_THIRD_BATTLE_FINISHED = "metric_third_battle_finished";
        private const string JSON_KEY_FIRST_TERRAFORMATION = "metric_first_terraformation";
        private const string JSON_KEY_FIRST_MINIGAME = "metric_first_minigame";
        private const string JSON_KEY_SECOND_MINIGAME = "metric_second_minigame";
        /// <summary>
        /// Every AddMetric* helper checks this flag before calling UnityApi, so this one value
        /// controls whether any metric is sent.
        /// </summary>
        private static readonly bool UseMetrics = true;

        /// <summary>
        /// Each Subscribe call here wires one command type to its handler on CommandsStreams.Main
        /// through the saving wrapper. The exceptions are LocationBonusEvent, which goes through
        /// the predicate overload, and ModelPVPResponse, which is read from the Client stream.
        /// </summary>
        public PlayerActionsLog()
        {
            Subscribe<AllyListChangeCommand>(OnAllyListChangeCommand);
            Subscribe<UnitExpChanged>(OnUnitExpChanged);
            Subscribe<PlayerSkillPointsApplied>(OnPlayerSkillPointsApplied);
            Subscribe<ShopGoodBuyed>(OnShopGoodBuyed);
            Subscribe<PlayerLevelChanged>(OnPlayerLevelChanged);
            Subscribe<UpgradedMaxEnergy>(OnUpgradedMaxEnergy);
            Subscribe<BuyedEnergyRestore>(OnBuyedEnergyRestore);
            Subscribe<BuyedHealthRestore>(OnBuyedHealthRestore);
            Subscribe<BuyedMineTime>(OnBuyedMineTime);
            Subscribe<BuyedSearchSquad>(OnBuyedSearchSquad);
            Subscribe<BuyedBuildSquad>(OnBuyedBuildSquad);
            Subscribe<LocationBuildingEvent>(OnLocationBuildingEvent);
            Subscribe<LocationSearchStart>(OnLocationSearchStart);
            Subscribe<TakeLootFromSearchPoint>(OnTakeLootFromSearchPoint);
            Subscribe<LocationModelChanged>(OnLocationModelChanged);
            Subscribe<BattleStarted>(OnBattleStarted);
            // The predicate overload is used here, so this subscription goes through the
            // two-argument Wrap instead of the plain one.
            Subscribe<LocationBonusEvent>(OnLocationBonusEvent, OnLocationBonusEventPredicateIsDoLiteSave);
            Subscribe<GetDropFromQuest>(OnGetDropFromQuest);
            Subscribe<QuestDoneOnce>(OnQuestDoneOnce);
            Subscribe<FinishBattle>(OnFinishBattle);
            Subscribe<OperationSuccessfully<BuyInBank>>(OnBuyInBank);
            Subscribe<BuyedMineOpen>(OnBuyedMineOpen);
            Subscribe<BuyedItemsPart>(OnBuyedItemsPart);
            Subscribe<LocationSabotageEvent>(OnLocationSabotageEvent);
            Subscribe<LocationAnomalyEvent>(OnLocationAnomalyEvent);
            Subscribe<UnitInSquadStatusChanged>(OnUnitInSquadStatusChanged);
            Subscribe<LocationZrkEvent>(OnLocationZrkEvent);
            Subscribe<LocationExplorerEvent>(OnLocationExplorerEvent);
            Subscribe<DominionEvent>(OnDominionEvent);
            Subscribe<BuildingPolygonEvent>(OnBuildingPolygonEvent);
            Subscribe<BuildingWorkshopEvent>(OnBuildingWorkshopEvent);
            Subscribe<ModelOrdealsEvent>(OnModelOrdealsEvent);
            Subscribe<MineCollectResources>(OnMineCollectResources);
            Subscribe<GameStoryEvent>(OnGameStoryEvent);
            Subscribe<BreakingGameStarted>(OnBreakingGameStarted);
            Subscribe<BreakingGameWin>(OnBreakingGameWin);
            Subscribe<BreakingGameFail>(OnBreakingGameFail);
            Subscribe<BuildingLaboratoryEvent>(OnBuildingLaboratoryEvent);
            Subscribe<BuildingFactoryEvent>(OnBuildingFactoryEvent);
            Subscribe<ModelTechTreeEvent>(OnModelTechTreeEvent);
            Subscribe<TraderEvent>(OnTraderEvent);
            Subscribe<BuyInventoryItem>(OnBuyInventoryItem);
            Subscribe<QuestManagerEvent>(OnQuestManagerEvent);
            Subscribe<ModelGlobeEvent>(OnModelGlobeEvent);
            Subscribe<EmbassyEvent>(OnEmbassyEvent);
            Subscribe<ModelBaffsEvent>(OnModelBaffsEvent);
            Subscribe<ModelBuildingAirportEvent>(OnModelBuildingAirportEvent);
            // This type is the only one subscribed on CommandsStreams.Client. The lambda adapts
            // the handler into the Action<T> that the stream overload expects.
            Subscribe(CommandsStreams.Client, (global::Evolution.Protocols.PVP.ModelPVPResponse msg) => OnModelPVPResponse(msg));
            Subscribe<ModelLocationProgressEvent>(OnModelLocationProgressEvent);
            Subscribe<OfferEvent>(OnOfferEvent);
            Subscribe<ModelInstancesEvent>(OnModelInstancesEvent);
            Subscribe<BuildingSupplyEvent>(OnBuildingSupplyEvent);
            Subscribe<BuildingRadarEvent>(OnBuildingRadarEvent);
            Subscribe<MiniGameBuyed>(OnMiniGameBuyed);
            Subscribe<OverlordEvent>(OnOverlordEvent);
            Subscribe<Match3Result>(OnMatch3Result);
            Subscribe<Match3SecondResult>(OnMatch3SecondResult);
            Subscribe<StartRunner>(OnStartRunner);
            Subscribe<RunnerResult>(OnRunnerResult);
            Subscribe<MiniGameWin>(OnMiniGameWin);
        }

        /// <summary>
        /// Reports at most two wins in total. The first win adds the first key and reports metric
        /// 414. The next win finds that key, adds the second key and reports 415. Every later win
        /// finds both keys and reports nothing.
        /// </summary>
        private void OnMiniGameWin(MiniGameWin msg)
        {
            var namedValues = ModelGame.I.Values;
            if (!namedValues.Contains(JSON_KEY_FIRST_MINIGAME))
            {
                namedValues.Set(JSON_KEY_FIRST_MINIGAME, true);
                AddMetric(414);
            }
            else if (!namedValues.Contains(JSON_KEY_SECOND_MINIGAME))
            {
                namedValues.Set(JSON_KEY_SECOND_MINIGAME, true);
                AddMetric(415);
            }
        }

        /// <summary>
        /// Only won runs that carry a runner are reported, using the runner's data id as the object
        /// id.
        /// </summary>
        private void OnRunnerResult(RunnerResult msg)
        {
            if (msg.IsWin)
            {
                if (msg.Runner != null)
                    AddMetricOid(398, msg.Runner.Data.Id);
            }
        }

        private void OnStartRunner(StartRunner msg)
        {
            if (msg.Quest != null)
                AddMetricOid(397, msg.Quest.Id);
        }

        /// <summary>
        /// Each awarded item is reported once with value 1. The counted resource is then reported
        /// under the warehouse item for CountItemType, or under object id 0 if the warehouse has no
        /// countable of that type.
        /// </summary>
        private void OnMatch3SecondResult(Match3SecondResult msg)
        {
            foreach (Item item in msg.Items)
            {
                AddMetricOidValue(395, item.Id, 1);
            }

            // A null result here would throw at itemCount.Item, so the null check below is what
            // lets an unknown type fall back to object id 0.
            var itemCount = ModelGame.I.Warehouse.GetCountableByType(msg.CountItemType);
            AddMetricOidValue(
                396,
                itemCount == null ? 0 : itemCount.Item.Id,
                msg.Count);
        }

        /// <summary>
        /// Result and Pickups are both keyed by tuples whose Item1 is a countable item type.
        /// Entries with a non-positive count, or whose type has no warehouse item, are skipped.
        /// </summary>
        private void OnMatch3Result(Match3Result msg)
        {
            if (msg.Result != null)
            {
                foreach (var pair in msg.Result)
                {
                    if (pair.Value > 0)
                    {
                        var count = ModelGame.I.Warehouse.GetCountableByType(pair.Key.Item1);
                        if (count != null && count.Item != null)
                            AddMetricOidValue(394, count.Item.Id, pair.Value);
                    }
                }
            }
            if (msg.Pickups != null)
            {
                foreach (var pair in msg.Pickups)
                {
                    if (pair.Key != null && pair.Value > 0)
                    {
                        // The pickup object id packs the item id and the tuple's second part into
                        // one number. For example, item id 7 with Item2 = 3 gives 7 * 1000 + 3 =
                        // 7003. The two parts stay separable only while Item2 is below 1000.
                        var count = ModelGame.I.Warehouse.GetCountableByType(pair.Key.Item1);
                        if (count != null && count.Item != null)
                            AddMetricOidValue(399, count.Item.Id * 1000 + pair.Key.Item2, pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// This is an explicit interface implementation, so it can be called only through an
        /// IDisposable reference. After it runs, _subscriptions is null.
        /// </summary>
        void IDisposable.Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Formats the command name and its alternating key/value arguments with ServerCommand,
        /// then passes the resulting text to SendToServer.
        /// </summary>
        public void SendDebugCommandToServer(string name, params object[] args)
        {
            SendToServer(ServerCommand(name, args));
        }

        /// <summary>
        /// The default overload. It subscribes on the Main stream and uses the wrapper that saves
        /// after the handler runs.
        /// </summary>
        private void Subscribe<T>(Action<T> action) where T : Command
        {
            _subscriptions.Add(CommandsStreams.Main.Subscribe(Wrap(action)));
        }

        /// <summary>
        /// Same as the default overload, but the caller chooses the stream. The constructor uses
        /// this for the Client stream.
        /// </summary>
        private void Subscribe<T>(CommandSubject stream, Action<T> action) where T : Command
        {
            _subscriptions.Add(stream.Subscribe(Wrap(action)));
        }

        /// <summary>
        /// The predicate is passed along to the two-argument Wrap, together with the handler.
        /// </summary>
        private void Subscribe<T>(Action<T> action, Predicate<T> doLiteSave) where T : Command
        {
            _subscriptions.Add(CommandsStreams.Main.Subscribe(Wrap(action, doLiteSave)));
        }

        /// <summary>
        /// Subscribes on Main with a wrapper that keeps the loading guard but starts no save
        /// afterwards.
        /// </summary>
        private void SubscribeWithoutSaveGame<T>(Action<T> action) where T : Command
        {
            _subscriptions.Add(CommandsStreams.Main.Subscribe(WrapWithoutSaveGame(action)));
        }

        /// <summary>
        /// The returned closure does three things in order: it returns early during a game load, it
        /// runs the handler, and then it requests a lite save. Without the load guard, commands
        /// raised while loading would report metrics and start saves. The save is skipped during a
        /// restart, and whenever BattleData is set, so no save happens in the middle of a battle.
        /// </summary>
        private Action<T> Wrap<T>(Action<T> action)
        {
            return value =>
            {
                if (ModelGame.I.IsInLoadGame)
                {
                    return;
                }

                action(value);

                if (ModelGame.I.State != ModelGame.StateE.InRestart && ModelGame.I.BattleData == null)
                {
                    ModelGame.I.SaveGame(true, GameSaveContextE.Default);
                }
            };
        }

        /// <summary>
        /// Uses the same load guard and the same save condition as the one-argument Wrap, and
        /// requests the save with lite set to true.
        /// </summary>
        private Action<T> Wrap<T>(Action<T> action, Predicate<T> doLiteSave)
        {
            return value =>
            {
                if (ModelGame.I.IsInLoadGame)
                {
                    return;
                }

                action(value);

                if (ModelGame.I.State != ModelGame.StateE.InRestart && ModelGame.I.BattleData == null)
                {
                    var lite = true;
                    ModelGame.I.SaveGame(lite, GameSaveContextE.Default);
                }
            };
        }

        /// <summary>
        /// Keeps only the loading guard; nothing is saved after the handler.
        /// </summary>
        private Action<T> WrapWithoutSaveGame<T>(Action<T> action)
        {
            return value =>
            {
                if (ModelGame.I.IsInLoadGame)
                {
                    return;
                }
                action(value);
            };
        }

        void Write(LogservTypeE logserverType, TypeE type, ResourceTypeE resource, int id, int amount, int currentAmount, string description)
        {
        }

        /// <summary>
        /// Builds the command text as { "rc" : "name", "k" : "v" ... }. pairs alternate key and
        /// value, and every value is written quoted through ToString. A pair whose value is null is
        /// left out completely. For example, name "x" with ("a", 1, "b", null) gives { "rc" : "x",
        /// "a" : "1"}. The pairs array must have an even length: with an odd length, reading the
        /// missing value throws IndexOutOfRangeException. If action is given, it runs before the
        /// closing brace and must start each field it adds with a comma.
        /// </summary>
        private string ServerCommand_(string name, Action<StringBuilder> action, object[] pairs)
        {
            var sb = new StringBuilder(128);
            sb.Append("{ \"rc\" : \"");
            sb.Append(name);
            sb.Append('"');
            for (int i = 0; i < pairs.Length; i += 2)
            {
                if (pairs[i + 1] != null)
                {
                    sb.Append(", \"");
                    sb.Append(pairs[i].ToString());
                    sb.Append("\" : \"");
                    sb.Append(pairs[i + 1].ToString());
                    sb.Append('"');
                }
            }

            if (action != null)
            {
                action(sb);
            }

            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Formats a plain command that has no extra nested fields.
        /// </summary>
        string ServerCommand(string name, params object[] pairs)
        {
            return ServerCommand_(name, null, pairs);
        }

        /// <summary>
        /// Writes the bonus id, then an items object keyed by position starting at 1. Each entry
        /// holds the item id, the amount granted and the player's current warehouse total for that
        /// item. For example, two items give "1" : {...},"2" : {...}. The caller supplies the
        /// braces around the whole bonus.
        /// </summary>
        private void ToStringBuilder(StringBuilder sb, Bonus bonus)
        {
            sb.Append("\"id\" : ");
            sb.Append(bonus.Id);
            var j = 1;
            sb.Append(", \"items\" : {");

            foreach (var bonusElement in bonus.Items)
            {
                if (j > 1)
                {
                    sb.Append(",");
                }
                sb.Append('"');
                sb.Append(j);
                sb.Append("\" : { ");
                sb.Append("\"id\" : ");
                sb.Append(bonusElement.Item.Id);
                sb.Append(", \"count\" : ");
                sb.Append(bonusElement.Count);
                sb.Append(", \"current\" : ");
                sb.Append(ModelGame.I.Warehouse.GetTotalCount(bonusElement.Item));
                sb.Append("}");
                j++;
            }
            sb.Append("}");
        }

        /// <summary>
        /// Writes price entries in the same shape as bonus items, keyed 1, 2, and so on; j is
        /// always i + 1. An empty array writes nothing, which leaves an empty object once the
        /// caller adds its braces.
        /// </summary>
        private void ToStringBuilder(StringBuilder sb, Tuple<Item, int>[] price)
        {
            int j = 1;
            for (int i = 0; i < price.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(",");
                }
                sb.Append('"');
                sb.Append(j);
                sb.Append("\" : { ");
                sb.Append("\"id\" : ");
                sb.Append(price[i].Item1.Id);
                sb.Append(", \"count\" : ");
                sb.Append(price[i].Item2);
                sb.Append(", \"current\" : ");
                sb.Append(ModelGame.I.Warehouse.GetTotalCount(price[i].Item1));
                sb.Append("}");
                j += 1;
            }
        }

        /// <summary>
        /// Adds a "price" object only when price is not null.
        /// </summary>
        string ServerCommandWithPrice(string name, Tuple<Item, int>[] price, params object[] pairs)
        {
            return ServerCommand_(name, sb =>
            {
                if (price != null)
                {
                    sb.Append(", \"price\" : {");

                    ToStringBuilder(sb, price);
                    sb.Append("}");
                }
            }
                , pairs);
        }

        /// <summary>
        /// Adds the "bonus" object and the "price" object, each only when its argument is not null,
        /// before the command's closing brace.
        /// </summary>
        string ServerCommandWithBonusAndPrice(string name, Bonus bonus, Tuple<Item, int>[] price, params object[] pairs)
        {
            return ServerCommand_(name, sb =>
            {
                if (bonus != null)
                {
                    sb.Append(", \"bonus\" : {");

                    ToStringBuilder(sb, bonus);

                    sb.Append("}");
                }

                if (price != null)
                {
                    sb.Append(", \"price\" : {");

                    ToStringBuilder(sb, price);
                    sb.Append("}");
                }

                sb.Append("}");
            }
                , pairs);
        }

        /// <summary>
        /// Adds a "bonus" object only when bonus is not null.
        /// </summary>
        string ServerCommandWithBonus(string name, Bonus bonus, params object[] pairs)
        {
            return ServerCommand_(name, sb =>
            {
                if (bonus != null)
                {
                    sb.Append(", \"bonus\" : {");

                    ToStringBuilder(sb, bonus);

                    sb.Append("}");
                }
            }
                , pairs);
        }

        /// <summary>
        /// Writes the tuple array under the key "drop", in the same layout as a price.
        /// </summary>
        string ServerCommandWithDrop(string name, Tuple<Item, int>[] bonus, params object[] pairs)
        {
            return ServerCommand_(name, sb =>
            {
                if (bonus != null)
                {
                    sb.Append(", \"drop\" : {");
                    ToStringBuilder(sb, bonus);
                    sb.Append("}");
                }
            }
                , pairs);
        }

        private void SendToServer(string text)
        {
        }

        void OnMineCollectResources(MineCollectResources msg)
        {
            if (msg.Amount > 0)
            {
            }
        }

        void OnBreakingGameWin(BreakingGameWin msg)
        {
            var location = msg.Dominion.Location;
        }

        void OnBreakingGameFail(BreakingGameFail msg)
        {
            var location = msg.Dominion.Location;
        }

        /// <summary>
        /// A completed research is reported as a time purchase only when it has a non-empty price.
        /// AddMetricBuyTime then decides whether the price was paid in diamonds or in markers.
        /// </summary>
        void OnBuildingLaboratoryEvent(global::Evolution.Protocols.Locations.BuildingLaboratoryEvent msg)
        {
            if (msg.EventType == BuildingLaboratoryEvent.EventTypeE.CompleteResearch)
            {
                if (msg.Price != null && msg.Price.Length > 0)
                    AddMetricBuyTime(BuyTimeContextE.ResearchComplete, msg.Price, 225);
            }
        }

        /// <summary>
        /// For a taken product, the object id falls back to 0 when the product or its item is
        /// missing. For a completed production, the price is passed on unchecked, because
        /// GetPriceTuple treats a null or empty price as no payment and nothing is reported.
        /// </summary>
        void OnBuildingFactoryEvent(global::Evolution.Protocols.Locations.BuildingFactoryEvent msg)
        {
            if (msg.EventType == BuildingFactoryEvent.EventTypeE.TakeProduct)
            {
                AddMetricOid(297, msg.Item == null || msg.Item.Item == null ? 0 : msg.Item.Item.Id);
            }

            if (msg.EventType == BuildingFactoryEvent.EventTypeE.CompleteProduce)
                AddMetricBuyTime(BuyTimeContextE.FactoryItemUpgrade, msg.Price, 225);
        }

        void OnBuyInventoryItem(BuyInventoryItem msg)
        {
            if (Utils.IndexOf(msg.Price, x => x.Item1.Type == Item.TypeE.Gold) >= 0)
            {
            }

            if (Utils.IndexOf(msg.Price, x => x.Item1.Type == Item.TypeE.Diamond) >= 0)
            {
            }
        }

        private void OnModelGlobeEvent(ModelGlobeEvent msg)
        {
        }

        /// <summary>
        /// A Facebook login requests a full, non-lite save. The wrapper's lite save still runs
        /// after this handler returns.
        /// </summary>
        private void OnEmbassyEvent(EmbassyEvent msg)
        {
            if (msg.EventType == EmbassyEvent.EventTypeE.FacebookLogin)
                ModelGame.I.SaveGame(false, GameSaveContextE.Default);

            if (msg.EventType == EmbassyEvent.EventTypeE.TakeBonusFriend)
                AddMetric(353);
        }

        void OnModelBaffsEvent(ModelBaffsEvent msg)
        {
        }

        /// <summary>
        /// A finished assault quest is reported only when it was completed, using the quest's
        /// persist id. A taken drop is reported with the item id and the count taken.
        /// </summary>
        void OnQuestManagerEvent(QuestManagerEvent msg)
        {
            if (msg.EventType == QuestManagerEvent.EventTypeE.EndAssaultQuest)
            {
                if (msg.Completed && msg.AssaultQuest != null)
                    AddMetricOid(337, msg.AssaultQuest.Quest.PersistId);
            }

            if (msg.EventType == QuestManagerEvent.EventTypeE.DropTaken)
            {
                if (msg.TakenDropItem != null)
                    AddMetricOidValue(346, msg.TakenDropItem.Id, msg.TakenDropItemCount);
            }
        }

        /// <summary>
        /// A completed tech always reports metric 234. It also reports 235 when the tech's discount
        /// conditions were not met, so a single event can produce two metrics.
        /// </summary>
        void OnModelTechTreeEvent(ModelTechTreeEvent msg)
        {
            if (msg.EventType == ModelTechTreeEvent.EventTypeE.CreditUsed)
            {
                AddMetricOid(233, msg.Tech.Id);
            }
            if (msg.EventType == ModelTechTreeEvent.EventTypeE.TechCompleted)
            {
                AddMetricOid(234, msg.Tech.Id);

                if (!msg.Tech.IsDiscountConditionsCompleted)
                    AddMetricOid(235, msg.Tech.Id);
            }
        }

        /// <summary>
        /// A taken trader good is reported under 352 when its purpose is Purchase and under 390
        /// when it is Sale. The value is the good's count, so a count of 0 or less is sent as 1.
        /// </summary>
        void OnTraderEvent(TraderEvent msg)
        {
            if (msg.EventType == TraderEvent.EventTypeE.TakeGood)
            {
                var good = msg.StoreGood;
                if (good != null && good.Item != null)
                {
                    if (good.TraderPurpose == StoreGood.TraderPurposeE.Purchase)
                    {
                        AddMetricOidValue(352, good.Item.Id, good.Count);
                    }

                    if (good.TraderPurpose == StoreGood.TraderPurposeE.Sale)
                    {
                        AddMetricOidValue(390, good.Item.Id, good.Count);
                    }
                }
            }
        }

        void OnBreakingGameStarted(BreakingGameStarted msg)
        {
            if (msg.Dominion != null)
            {
                var location = msg.Dominion.Location;
            }
        }

        void OnGameStoryEvent(GameStoryEvent msg)
        {
        }

        /// <summary>
        /// A created bomb is reported as a time purchase only when the event carries a non-empty
        /// price.
        /// </summary>
        void OnLocationZrkEvent(LocationZrkEvent msg)
        {
            if (msg.EventType == LocationZrkEvent.EventTypeE.BombCreated)
            {
                if (msg.Price != null && msg.Price.Length > 0)
                    AddMetricBuyTime(BuyTimeContextE.BombCreation, msg.Price, 225);
            }
        }

        /// <summary>
        /// Metric 350 is shared by several handlers. Object id 1 here means a bomb released from a
        /// dominion, and the sabotage handler uses 2. OnLocationModelChanged reports the same
        /// metric with unit group ids.
        /// </summary>
        void OnDominionEvent(DominionEvent msg)
        {
            if (msg.EventType == DominionEvent.EventTypeE.ReleasedBomb)
            {
                AddMetricOid(350, 1);
            }
        }

        /// <summary>
        /// A completed training can report both a time purchase and an achievement: the Officer
        /// achievement is unlocked when the trained unit's rank id is 442. A taken unit is reported
        /// with the unit id.
        /// </summary>
        void OnBuildingPolygonEvent(BuildingPolygonEvent msg)
        {
            if (msg.EventType == BuildingPolygonEvent.EventTypeE.TrainComplete)
            {
                if (msg.Price != null && msg.Price.Length > 0)
                    AddMetricBuyTime(BuyTimeContextE.TrainComplete, msg.Price, 225);
            }

            if (msg.EventType == BuildingPolygonEvent.EventTypeE.UnitTake)
                AddMetricOid(295, msg.Unit.Id);

            if (msg.EventType == BuildingPolygonEvent.EventTypeE.TrainComplete
                && msg.Unit.Rank.Id == 442)
            {
                UnityApi.UnlockAchievement(UnityApi.Achievements.Officer);
            }
        }

        /// <summary>
        /// Reported when a plan appears, using the airport model's data id.
        /// </summary>
        void OnModelBuildingAirportEvent(ModelBuildingAirportEvent msg)
        {
            if (msg.EventType == ModelBuildingAirportEvent.EventTypeE.PlanAppear)
                AddMetricOid(351, msg.Model.Data.Id);
        }

        /// <summary>
        /// A validated replacement reports its diamond price when that price is positive. Any other
        /// price, including none at all, sends 0, and AddMetricValue raises 0 to 1. This means a
        /// free replacement and one costing 1 diamond report the same value.
        /// </summary>
        void OnModelPVPResponse(global::Evolution.Protocols.PVP.ModelPVPResponse msg)
        {
            if (msg.EventType == ModelPVPResponse.EventTypeE.ReplaceValidated)
            {
                if (msg.Price != null && msg.Price.Item1 != null && msg.Price.Item1.Type == Item.TypeE.Diamond && msg.Price.Item2 > 0)
                {
                    AddMetricValue(371, msg.Price.Item2);
                }
                else
                {
                    AddMetricValue(371, 0);
                }
            }
        }

        void OnModelLocationProgressEvent(ModelLocationProgressEvent msg)
        {
        }

        void OnOfferEvent(OfferEvent msg)
        {
            if (msg.EventType == OfferEvent.EventTypeE.Use)
            {
                AddMetricOid(354, msg.Offer.Data.Id);
            }
        }

        void OnModelInstancesEvent(ModelInstancesEvent msg)
        {
        }

        /// <summary>
        /// Only purchases of the Win kind are reported. The object id is the minigame type cast to
        /// int, and the value is the diamond price, with 0 raised to 1.
        /// </summary>
        void OnMiniGameBuyed(MiniGameBuyed msg)
        {
            if (msg.BuyKind == MiniGameBuyed.BuyKindE.Win)
                AddMetricOidValue(373, (int)( msg.MiniGameType ), GetDiamondsPrice(msg.Price));
        }

        void OnOverlordEvent(OverlordEvent msg)
        {

        }

        /// <summary>
        /// A slot unlock is reported only when its diamond part is positive, so unlocking with
        /// other currencies produces no metric.
        /// </summary>
        void OnBuildingSupplyEvent(BuildingSupplyEvent msg)
        {
            if (msg.EventType == BuildingSupplyEvent.EventTypeE.UnlockSlot)
            {
                if (msg.Price != null)
                {
                    var diamondsPrice = GetDiamondsPrice(msg.Price);
                    if (diamondsPrice > 0)
                        AddMetricValue(375, diamondsPrice);
                }
            }
        }

        /// <summary>
        /// A successful radar start is always reported. If no diamonds were paid, GetDiamondsPrice
        /// returns 0 and the value sent is 1.
        /// </summary>
        void OnBuildingRadarEvent(BuildingRadarEvent msg)
        {
            if (msg.EventType == BuildingRadarEvent.EventTypeE.StartProduceResponse
                && msg.Success)
            {
                AddMetricValue(384, GetDiamondsPrice(msg.Price));
            }
        }

        /// <summary>
        /// A taken product is counted once, under its item id. A completed production becomes a
        /// time purchase only when it has a non-empty price.
        /// </summary>
        void OnBuildingWorkshopEvent(BuildingWorkshopEvent msg)
        {
            if (msg.EventType == BuildingWorkshopEvent.EventTypeE.ProductTake)
                AddMetricOidValue(230, msg.Item.Item.Id, 1);

            if (msg.EventType == BuildingWorkshopEvent.EventTypeE.ProduceComplete
                && msg.Price != null && msg.Price.Length > 0)
                AddMetricBuyTime(BuyTimeContextE.WorkshopProduceComplete, msg.Price, 225);
        }

        /// <summary>
        /// A completed ordeal with a known location reports 361 with the diamonds paid when it was
        /// finished for money, and 360 when it was not.
        /// </summary>
        void OnModelOrdealsEvent(ModelOrdealsEvent msg)
        {
            if (msg.EventType == ModelOrdealsEvent.EventTypeE.Completed
                && msg.Ordeal != null
                && msg.Ordeal.Location != null)
            {
                if (msg.CompleteForMoneyPrice != null)
                {
                    AddMetricOidValue(361, msg.Ordeal.Location.Id, GetDiamondsPrice(msg.CompleteForMoneyPrice));
                }
                else
                {
                    AddMetricOid(360, msg.Ordeal.Location.Id);
                }
            }
        }

        /// <summary>
        /// The metric below is sent only for a hint purchase that carries a game point.
        /// </summary>
        void OnLocationExplorerEvent(LocationExplorerEvent msg)
        {
            var location = msg.Explorer.Location;
            GamePoint gamePoint = msg.GamePoint;
            string typeGamePoint = string.Empty;
            if (gamePoint != null)
            {
                if (gamePoint.Puzzle != null)
                {
                    typeGamePoint = "puzzle";
                }
                else if (gamePoint.HackGame != null)
                {
                    typeGamePoint = "hack";
                }
            }

            if (msg.EventType == LocationExplorerEvent.EventTypeE.TrashPointComplete)
            {
                var point = msg.TrashGamePoint;
            }
            else
            {
                if (msg.EventType == LocationExplorerEvent.EventTypeE.GamePointBuyHint && gamePoint != null)
                {
                    AddMetric(374);
                }

                if (msg.EventType == LocationExplorerEvent.EventTypeE.ExpPointOpen)
                {
                    var point = msg.ExpPoint;
                }
            }
        }

        /// <summary>
        /// Logs the number of parts bought, with the item's current count, then logs each price
        /// entry as a negative resource change.
        /// </summary>
        void OnBuyedItemsPart(BuyedItemsPart msg)
        {
            var text = Utils.F("Item {0} parts {1} is bought.", msg.Item.Item.Id, msg.BuyedParts);
            Write(LogservTypeE.Operation, TypeE.BuyedItemsPart, ResourceTypeE.Item, msg.Item.Item.Id, msg.BuyedParts, msg.Item.Count, text);
            WriteResourceChange(msg.Price, text, false);
        }

        /// <summary>
        /// A sabotage released by a bomb shares metric 350 with object id 2.
        /// </summary>
        void OnLocationSabotageEvent(LocationSabotageEvent msg)
        {
            if (msg.EventType == LocationSabotageEvent.EventE.Released && msg.ReleaseReason == ModelSabotage.ReleaseReasonE.Bomb)
            {
                AddMetricOid(350, 2);
            }
        }

        /// <summary>
        /// A collected anomaly is logged as a note that carries only the location's persist id in
        /// its text.
        /// </summary>
        void OnLocationAnomalyEvent(LocationAnomalyEvent msg)
        {
            if (msg.EventType == LocationAnomalyEvent.EventTypeE.Collected)
            {
                var location = msg.Location;

                var text = Utils.F("Collected anomaly on location {0}", location.PersistId);
                Write(LogservTypeE.Note, TypeE.AnomalyCollected, ResourceTypeE.None, 0, 0, 0, text);
            }
        }

        void OnUnitInSquadStatusChanged(UnitInSquadStatusChanged msg)
        {
            var index = ModelGame.I.Allies.GetUnitIndex(msg.Unit);
        }

        /// <summary>
        /// Logs the opening of the mine's point, then logs each price entry as a negative resource
        /// change.
        /// </summary>
        void OnBuyedMineOpen(BuyedMineOpen msg)
        {
            var text = Utils.F("Buy search point {0} open is bought", msg.Mine.Point.Id);
            Write(LogservTypeE.Note, TypeE.BuyOpenSearchPoint, ResourceTypeE.Building, msg.Mine.Point.Id, 0, 0, text);
            WriteResourceChange(msg.Price, text, false);
        }

        /// <summary>
        /// A purchase without a bonus reports 240 under the product id. A purchase with a bonus
        /// reports 393 under the product id times 100 plus the bonus percent; for example, product
        /// 12 with a 25 percent bonus gives object id 1225. Both report the amount received as the
        /// value.
        /// </summary>
        void OnBuyInBank(OperationSuccessfully<BuyInBank> msg)
        {
            if (msg.Original.BonusPercent <= 0)
                AddMetricOidValue(240, msg.Original.What.Id, msg.Original.Good.Item2);
            else
                AddMetricOidValue(393, msg.Original.What.Id * 100 + msg.Original.BonusPercent, msg.Original.Good.Item2);

            // Metric 404 packs four fields into one int: 100000000 for gold or 200000000
            // otherwise, plus 200000000 for a one-time product, plus the bonus percent times
            // 1000000, plus the amount. For example, gold, not one-time, 10 percent bonus and 500
            // received gives 110000500. The fields stay separable only while the bonus is below
            // 100 and the amount is below 1000000.
            int miscanalT = msg.Original.Good.Item1.Type != Item.TypeE.Gold ? ( 2 * 100000000 ) : ( 1 * 100000000 );
            int secondT = msg.Original.What.OneTime ? ( 2 * 100000000 ) : 0;
            int bonusT = msg.Original.BonusPercent > 0 ? ( msg.Original.BonusPercent * 1000000 ) : 0;
            AddMetricOid(404, miscanalT + secondT + bonusT + msg.Original.Good.Item2);
        }

        /// <summary>
        /// Public entry point for reporting a resurrection under the unit group id that the caller
        /// supplies.
        /// </summary>
        public void OnRessurection(int unitGroupId)
        {
            AddMetricOid(241, unitGroupId);
        }

        /// <summary>
        /// Test battles return before anything is reported, so they also leave the battle
        /// milestones untouched.
        /// </summary>
        void OnFinishBattle(FinishBattle msg)
        {
            if (msg.IsTestBattle)
            {
                return;
            }

            // The object id prefers the enemy unit group id, then the quest's persist id, then 0.
            // The same id is used for the battle metric and for the loss metric.
            var questId = msg.UnitsGroup == null
                            ? ( msg.Quest == null ? 0 : msg.Quest.PersistId )
                            : msg.UnitsGroup.Id;
            AddMetricOid(msg.IsPVPBattle ? 355 : 223, questId);


            // A PVP win increments both Conqueror and Fighter; a non-PVP win increments only
            // Fighter.
            if (msg.IsWin && msg.IsPVPBattle)
                UnityApi.IncrementAchievement(UnityApi.Achievements.Conqueror);

            if (msg.IsWin)
                UnityApi.IncrementAchievement(UnityApi.Achievements.Fighter);

            if (msg.PsyShotUsedCount > 0)
                AddMetricValue(382, msg.PsyShotUsedCount);

            if (!msg.IsWin)
                AddMetricOid(msg.IsPVPBattle ? 356 : 224, questId);
            else
            {
                // On a win, a location counts as cleared, and reports 227, only when the group
                // fought there leaves every unit on it dead.
                if (ModelGame.I.SocialFriends != null) ModelGame.I.SocialFriends.AddWin();

                if (msg.UnitsGroupOnLocation != null)
                {
                    var location = msg.UnitsGroupOnLocation.Location;
                    if (location.IsAllDead)
                    {
                        AddMetricOid(227, location.PersistId);
                    }
                }
            }

            // Spent abilities and bullets are reported one entry per kind used. Entries with zero
            // uses are skipped.
            if (msg.SpendAmmoAndAbilities)
            {

                foreach (var pair in msg.AbilitiesCountUsedByPlayer)
                {
                    if (pair.Value > 0)
                        AddMetricOidValue(243, pair.Key.Id, pair.Value);
                }

                foreach (var pair in msg.BulletsCountUsedByPlayer)
                {
                    if (pair.Value > 0)
                        AddMetricOidValue(244, pair.Key.Id, pair.Value);
                }
            }

            // Marks as finished the earliest milestone battle that has started but not finished.
            // For example, with only the first-started key present, this adds the first-finished
            // key and reports 409. The next start can then record the second battle.
            var namedValues = ModelGame.I.Values;

            if (namedValues.Contains(JSON_KEY_FIRST_BATTLE_STARTED) && !namedValues.Contains(JSON_KEY_FIRST_BATTLE_FINISHED))
            {
                namedValues.Set(JSON_KEY_FIRST_BATTLE_FINISHED, true);
                AddMetric(409);
            }
            else if (namedValues.Contains(JSON_KEY_SECOND_BATTLE_STARTED) && !namedValues.Contains(JSON_KEY_SECOND_BATTLE_FINISHED))
            {
                namedValues.Set(JSON_KEY_SECOND_BATTLE_FINISHED, true);
                AddMetric(411);
            }
            else if (namedValues.Contains(JSON_KEY_THIRD_BATTLE_STARTED) && !namedValues.Contains(JSON_KEY_THIRD_BATTLE_FINISHED))
            {
                namedValues.Set(JSON_KEY_THIRD_BATTLE_FINISHED, true);
                AddMetric(413);
            }
        }

        /// <summary>
        /// A step counts as the quest's completion only for a non-endless quest whose current count
        /// has reached its maximum. Every other step, including each step of an endless quest, is
        /// logged as progress in the form "n/max".
        /// </summary>
        void OnQuestDoneOnce(QuestDoneOnce msg)
        {
            var questId = msg.Quest.PersistId;
            string text = string.Empty;

            if (!msg.Quest.IsEndless && msg.Quest.CurrentCount == msg.Quest.MaxCount)
            {
                text = Utils.F("Quest {0}. Completed", questId);
            }
            else
            {
                text = Utils.F("Quest {0}. Step done {1}/{2}", questId, msg.Quest.CurrentCount, msg.Quest.MaxCount);
            }

            Write(LogservTypeE.Note, TypeE.QuestDoneOnce, ResourceTypeE.None, questId, msg.Quest.CurrentCount, msg.Quest.MaxCount, text);
        }

        /// <summary>
        /// Logs the quest drop as a note, then logs each drop item as a positive resource change.
        /// </summary>
        void OnGetDropFromQuest(GetDropFromQuest msg)
        {
            var questId = msg.Quest.PersistId;
            var text = Utils.F("Get drop from quest {0}", questId);
            Write(LogservTypeE.Note, TypeE.GetDropFromQuest, ResourceTypeE.None, questId, 0, 0, text);
            WriteResourceChange(msg.Drop, text, true);
        }

        /// <summary>
        /// Returns true only for the Collected event type, and is passed as the doLiteSave
        /// predicate when subscribing.
        /// </summary>
        bool OnLocationBonusEventPredicateIsDoLiteSave(LocationBonusEvent msg)
        {
            return msg.EventType == LocationBonusEvent.EventTypeE.Collected;
        }

        /// <summary>
        /// Each collected generator bonus with a positive amount is logged as an addition. Other
        /// event types log nothing.
        /// </summary>
        void OnLocationBonusEvent(LocationBonusEvent msg)
        {
            if (msg.EventType == LocationBonusEvent.EventTypeE.Collected)
            {
                foreach (var bonus in msg.Bonuses)
                {
                    if (bonus.Amount > 0)
                    {
                        WriteResourceChange(bonus.Item, bonus.Amount, "Get from resource generator", true);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a description from whichever of quest, location and enemy group are present. For
        /// example, a location-only battle produces "Fight started. Locaton 5. ".
        /// </summary>
        void OnBattleStarted(BattleStarted msg)
        {
            var text = "Fight started. ";
            object questId = null;
            object locationId = null;
            object enemyUnitsGroupId = null;
            object mapId = null;

            if (msg.Quest != null)
            {
                text += Utils.F("Quest {0}. ", msg.Quest.PersistId);
                questId = msg.Quest.PersistId;
            }

            if (msg.Location != null)
            {
                text += Utils.F("Locaton {0}. ", msg.Location.PersistId);
                locationId = msg.Location.PersistId;
                mapId = msg.Location.Map.Id;
            }

            if (msg.UnitsGroup != null)
            {
                text += Utils.F("Enemy group {0}. ", msg.UnitsGroup.Id);
                enemyUnitsGroupId = msg.UnitsGroup.Id;
            }

            Write(LogservTypeE.Action, TypeE.BattleStarted, ResourceTypeE.None, 0, 0, 0, text);
            // The next milestone start is recorded only after the previous milestone has finished.
            // First start: the first key is set and 408 is reported. A second start before that
            // battle finishes matches no branch. After OnFinishBattle sets the first-finished key,
            // the next start reports 410, and the third start works the same way with 412.
            var namedValues = ModelGame.I.Values;
            if (!namedValues.Contains(JSON_KEY_FIRST_BATTLE_STARTED))
            {
                namedValues.Set(JSON_KEY_FIRST_BATTLE_STARTED, true);
                AddMetric(408);
            }
            else if (!namedValues.Contains(JSON_KEY_SECOND_BATTLE_STARTED)
                     && namedValues.Contains(JSON_KEY_FIRST_BATTLE_FINISHED))
            {
                namedValues.Set(JSON_KEY_SECOND_BATTLE_STARTED, true);
                AddMetric(410);
            }
            else if (!namedValues.Contains(JSON_KEY_THIRD_BATTLE_STARTED)
                     && namedValues.Contains(JSON_KEY_SECOND_BATTLE_FINISHED))
            {
                namedValues.Set(JSON_KEY_THIRD_BATTLE_STARTED, true);
                AddMetric(412);
            }
        }

        /// <summary>
        /// Every group killed by a bomb is reported under metric 350. The id comes from the unit
        /// group's GroupId when present, otherwise from the quest unit's group. Groups with neither
        /// are skipped.
        /// </summary>
        void OnLocationModelChanged(LocationModelChanged msg)
        {
            if (msg.Change == LocationModelChanged.ChangeE.UnitsKilled && msg.DieReason == ModelLocation.UnitGroupData.DieReasonE.ByBomb
                && msg.Units != null)
            {
                foreach (ModelLocation.UnitGroupData unitGroupData in msg.Units)
                {
                    if (unitGroupData.UnitsGroup != null && unitGroupData.UnitsGroup.GroupId != null)
                        AddMetricOid(350, unitGroupData.UnitsGroup.GroupId.Id);
                    else if (unitGroupData.QuestUnit != null && unitGroupData.QuestUnit.Group != null)
                        AddMetricOid(350, unitGroupData.QuestUnit.Group.Id);
                }
            }
            // Each terraformation reports 242 with the location's persist id. The first
            // terraformation ever seen also sets its flag key and reports 416.
            if (msg.Change == LocationModelChanged.ChangeE.Terraform)
            {
                AddMetricOid(242, msg.Location.PersistId);

                if (!ModelGame.I.Values.Contains(JSON_KEY_FIRST_TERRAFORMATION))
                {
                    ModelGame.I.Values.Set(JSON_KEY_FIRST_TERRAFORMATION, true);
                    AddMetric(416);
                }
            }
        }

        /// <summary>
        /// Logs the search point's id as a note, then logs the looted item's count as an addition.
        /// </summary>
        void OnTakeLootFromSearchPoint(TakeLootFromSearchPoint msg)
        {
            var text = Utils.F("Get drop from search point {0}", msg.Mine.Point.Id);
            Write(LogservTypeE.Note, TypeE.TakeLootFromSearchPoint, ResourceTypeE.None, 0, 0, 0, text);
            WriteResourceChange(msg.Item.Item, msg.Count, text, true);
        }

        /// <summary>
        /// Logs the start of the search under its point id, then logs each price entry as a
        /// deduction.
        /// </summary>
        void OnLocationSearchStart(LocationSearchStart msg)
        {
            int breakDownPointId = msg.Search.Point.Id;

            var text = Utils.F("Search started {0}", breakDownPointId);
            Write(LogservTypeE.Note, TypeE.SearchStart, ResourceTypeE.None, breakDownPointId, 0, 0, text);
            WriteResourceChange(msg.Price, text, false);

            var location = msg.Search.Location;
        }

        /// <summary>
        /// A repair reports 232. A completed construction reports 229 with the new level as the
        /// value, so a building reaching level 3 sends value 3.
        /// </summary>
        void OnLocationBuildingEvent(LocationBuildingEvent msg)
        {
            if (msg.EventType == LocationBuildingEvent.EventE.Repair)
            {
                AddMetricOid(232, msg.Building.PersistId);
            }

            if (msg.EventType == LocationBuildingEvent.EventE.Constructed)
            {
                AddMetricOidValue(229, msg.Building.PersistId, msg.Building.Level);

                if (msg.Building.BuildingType == BuildingType.Mine
                    && msg.Building.Level == 1)
                {
                    // The flag key makes the rating window appear only for the first level-1 mine;
                    // once the key is stored as true, later mines skip the window.
                    const string key = "ShowFeedbackWindowMine1Build";
                    if (!ModelGame.I.Values.Get<bool>(key, false))
                    {
                        ModelGame.I.Values.Set(key, true);
                        UnityApi.ShowRateItWindow();
                    }
                }

                if (msg.Building.BuildingType == BuildingType.ResourceStorage
                    && msg.Building.Level == 10)
                {
                    UnityApi.UnlockAchievement(UnityApi.Achievements.Builder);
                }
            }

            // A non-empty price becomes a time purchase only when the build was finished by buying
            // or the event is a repair. For example, a repair costing 30 diamonds goes out under
            // context BuildingRepair, which is 8.
            if (msg.Price != null && msg.Price.Length > 0)
            {
                if (msg.BuildReason == ModelBuilding.FinishBuildReasonE.Buy ||
                    msg.EventType == LocationBuildingEvent.EventE.Repair)
                {
                    AddMetricBuyTime(
                        msg.EventType == LocationBuildingEvent.EventE.Repair
                            ? BuyTimeContextE.BuildingRepair
                            : BuyTimeContextE.BuildingConstruction,
                        msg.Price,
                        225);
                }
            }
        }

        void OnBuyedBuildSquad(BuyedBuildSquad msg)
        {
            AddMetric(231);
        }

        void OnBuyedSearchSquad(BuyedSearchSquad msg)
        {
        }

        void OnBuyedMineTime(BuyedMineTime msg)
        {
        }

        void OnBuyedEnergyRestore(BuyedEnergyRestore msg)
        {
        }

        void OnBuyedHealthRestore(BuyedHealthRestore msg)
        {
        }
        /// <summary>
        /// Logs the price of the energy upgrade as a deduction, then reports metric 293.
        /// </summary>
        void OnUpgradedMaxEnergy(UpgradedMaxEnergy msg)
        {
            string logText = "Max energy is bought";
            WriteResourceChange(msg.Price, logText, false);

            AddMetric(293);
        }

        /// <summary>
        /// FindKey looks up the level table for the entry whose Level equals the new level. The
        /// metric is sent only when the key found is greater than zero, so a key of 0 is not
        /// reported.
        /// </summary>
        void OnPlayerLevelChanged(PlayerLevelChanged msg)
        {
            var levels = ModelGame.I.ServerData.UnitLevels;
            var index = Utils.FindKey(levels, x => x.Level == msg.NewLevel);
            if (index > 0)
            {
                AddMetricOid(222, index);
            }
        }

        /// <summary>
        /// Reported under the shop item's id, with the number of units added as the value.
        /// </summary>
        void OnShopGoodBuyed(ShopGoodBuyed msg)
        {
            AddMetricOidValue(221, msg.ShopGood.Item.Id, msg.AddedCount);
        }

        /// <summary>
        /// The skill enum value is passed as the id, along with the points spent and the points
        /// left.
        /// </summary>
        void OnPlayerSkillPointsApplied(PlayerSkillPointsApplied msg)
        {
            var text = "Skillpoint used";
            Write(LogservTypeE.Operation, TypeE.PlayerSkillPointsApplied, ResourceTypeE.Skill, (int)msg.Skill, msg.SkillPointsSpended, msg.SkillPointsLeft, text);
        }

        void OnUnitExpChanged(UnitExpChanged msg)
        {
        }

        void OnAllyListChangeCommand(AllyListChangeCommand msg)
        {
            AddMetricOid(245, msg.Unit.Id);
        }

        /// <summary>
        /// Internal entry point that reports a cleared game with no object id.
        /// </summary>
        internal void OnGameClear()
        {
            AddMetric(228);
        }

        /// <summary>
        /// A null bonus is ignored. Otherwise each item and its count is forwarded to the
        /// single-item overload.
        /// </summary>
        void WriteResourceChange(Bonus changes, string info, bool addOrRemove)
        {
            if (changes == null)
            {
                return;
            }

            foreach (var change in changes.Items)
            {
                WriteResourceChange(change.Item, change.Count, info, addOrRemove);
            }
        }

        /// <summary>
        /// A null or empty array is ignored. Otherwise each tuple is forwarded as an item and an
        /// amount.
        /// </summary>
        void WriteResourceChange(Tuple<Item, int>[] changes, string info, bool addOrRemove)
        {
            if (changes != null && changes.Length > 0)
            {
                foreach (var change in changes)
                {
                    WriteResourceChange(change.Item1, change.Item2, info, addOrRemove);
                }
            }
        }

        /// <summary>
        /// Skips a null item or an amount of zero or less. addOrRemove set to false turns the
        /// amount negative, so a price of 50 is logged as -50. Experience is logged against the
        /// player's current experience. Countable items are logged against the warehouse count and
        /// tagged as gold, diamond or other. All remaining items are logged against their bag
        /// entry, and an item missing from the warehouse is not logged at all.
        /// </summary>
        void WriteResourceChange(Item item, int amount, string info, bool addOrRemove)
        {
            if (item != null && amount > 0)
            {
                if (!addOrRemove)
                {
                    amount = -amount;
                }

                if (item.Type == Item.TypeE.Exp)
                {
                    Write(LogservTypeE.Operation, TypeE.PlayerExpAdded, ResourceTypeE.Skill, item.Id, amount, ModelGame.I.Player.Experience.CurrentValue, info);
                }
                else if (ServerDataExtensions.IsCountable(item.Type))
                {
                    var countableItem = ModelGame.I.Warehouse.GetCountableById(item);

                    if (countableItem != null)
                    {
                        var logType = TypeE.CountableChanged;

                        if (countableItem.Item.Type == Item.TypeE.Diamond)
                        {
                            logType = TypeE.DiamondChanged;
                        }
                        else if (countableItem.Item.Type == Item.TypeE.Gold)
                        {
                            logType = TypeE.GoldChanged;
                        }

                        Write(LogservTypeE.Operation, logType, GetResourceType(item), item.Id, amount, countableItem.Count.CurrentValue, info);
                    }
                }
                else
                {
                    var item1 = ModelGame.I.Warehouse.GetUniqueItem(item);

                    if (item1 != null)
                    {
                        Write(LogservTypeE.Operation, TypeE.BagItemChanged, ResourceTypeE.Item, item.Id, amount, item1.Count, info);
                    }
                }
            }
        }

        /// <summary>
        /// Diamonds and gold are grouped as Money; every other type is grouped as Resouce.
        /// </summary>
        ResourceTypeE GetResourceType(Item item)
        {
            return item.Type == Item.TypeE.Diamond || item.Type == Item.TypeE.Gold ? ResourceTypeE.Money : ResourceTypeE.Resouce;
        }

        /// <summary>
        /// UnityEngine.Time.frameCount counts rendered frames since the game started, not seconds.
        /// </summary>
        int Time()
        {
            return UnityEngine.Time.frameCount;
        }

        public void Snapshot()
        {
        }

        /// <summary>
        /// Writes the player's state as nested JSON objects. Each WriteJson and WriteJsonList call
        /// gets a comma flag that is false for the last field of its object, so no trailing comma
        /// is produced. The gold and diamond lookups read .Count directly, so both countables must
        /// exist in the warehouse or this throws.
        /// </summary>
        public string SnapshotJson()
        {
            var model = ModelGame.I;

            var player = model.Player;
            var sb = new StringBuilder(4 * 1024);

            var warehouse = model.Warehouse;

            sb.Append('{');

            // игровые ресурсы (алмазы/золото)
            WriteJson(sb, "gold", warehouse.GetCountableByType(Item.TypeE.Gold).Count.CurrentValue, true);
            WriteJson(sb, "crystals", warehouse.GetCountableByType(Item.TypeE.Diamond).Count.CurrentValue, true);
            WriteJson(sb, "player_level", (int)player.Level.CurrentValue, true);
            WriteJson(sb, "player_exp", player.Experience.CurrentValue, true);
            WriteJson(sb, "player_own_health", player.OwnHealth, true);
            WriteJson(sb, "player_rank", player.Rank.Id, true);
            WriteJson(sb, "builders", model.BuildSquadCount, true);
            WriteJson(sb, "miners", model.SearchQuads.SearchSquadCount, true);

            // ресурсы в хранилище
            WriteJsonList(sb, "resources", warehouse.CountableItems, x => x.Item.Id, x =>
            {
                WriteJson(sb, "id", x.Item.Id, true);
                WriteJson(sb, "count", x.Count.CurrentValue, false);
            }, true);

            // хранилище предметов
            WriteJsonList(sb, "items", warehouse.Bag, x => x.Item.Id, x =>
            {
                WriteJson(sb, "id", x.Item.Id, true);
                WriteJson(sb, "count", x.Count, true);
                WriteJson(sb, "complete", x.IsCompleted, false);
            }, true);

            // союзники
            WriteJsonList(sb, "ally", model.Allies.Units, null, x =>
            {
                WriteJson(sb, "id", x.Id, true);
                // The comma after rank is written only when the in_squad field follows it, which
                // keeps the ally object valid in both cases.
                WriteJson(sb, "rank", x.Rank.Id, x.SquadStatus == SquadMemberStatus.InSquad);
                if (x.SquadStatus == SquadMemberStatus.InSquad)
                {
                    WriteJson(sb, "in_squad", true, false);
                }
            }, true);

            // карты
            WriteJsonList(sb, "maps", model.Maps, x => x.Id, x =>
                {
                    WriteJson(sb, "id", x.Id, true);
                    WriteJsonList(sb, "locations", x.Locations, loc => loc.PersistId, z =>
                        {
                            WriteJson(sb, "id", z.PersistId, true);
                            WriteJson(sb, "terramorfed", z.IsTerraformed, true);
                            WriteJson(sb, "live_squads_count", z.LeaveCount, true);
                            WriteJsonList(sb, "bonuses", z.BonusGenerator.Bonuses, null, bonus =>
                            {
                                WriteJson(sb, "id", bonus.Item.Id, true);
                                WriteJson(sb, "count", bonus.Amount, false);
                            }, true);
                            WriteJsonList(sb, "buildings", z.Builder.Buildings, null, building =>
                            {
                                WriteJson(sb, "id", (int)building.BuildingType, true);
                                WriteJson(sb, "state", (int)building.State, true);
                                WriteJson(sb, "level", building.CurrentLevel == null ? 0 : building.CurrentLevel.Building.Level, false);
                            }, false);
                        }, false);
                }, false);
            sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// Writes "name":{ "key" : { fields } , ... }, where the key comes from getId or, when
        /// getId is null, from a counter starting at 1. An empty list writes "name":{} .
        /// writeElement must leave out the comma after its last field.
        /// </summary>
        static void WriteJsonList<T>(StringBuilder sb, string name, IEnumerable<T> list, Func<T, int> getId, Action<T> writeElement, bool comma)
        {
            sb.Append('"' + name + '"' + ":{");
            int i = 0;
            foreach (var element in list)
            {
                if (i != 0)
                {
                    sb.Append(",");
                }
                ++i;
                sb.Append(Utils.F("\"{0}\" : {{ ", getId == null ? i : getId(element)));
                writeElement(element);
                sb.Append("} ");
            }

            sb.Append("} " + ( comma ? "," : string.Empty ));
        }

        /// <summary>
        /// Writes the int unquoted, followed by a comma when comma is true.
        /// </summary>
        static void WriteJson(StringBuilder sb, string name, int value, bool comma)
        {
            sb.Append(Utils.F("\"{0}\" : {1} {2}", name, value.ToString(), comma ? "," : string.Empty));
        }

        /// <summary>
        /// Writes the bool quoted through bool.ToString, so the output is "True" or "False", not a
        /// JSON literal.
        /// </summary>
        static void WriteJson(StringBuilder sb, string name, bool value, bool comma)
        {
            sb.Append(Utils.F("\"{0}\" : \"{1}\" {2}", name, value.ToString(), comma ? "," : string.Empty));
        }

        /// <summary>
        /// The numeric values are sent as the object id of metrics 402 and 403, so renumbering a
        /// member changes what has already been reported under it.
        /// </summary>
        internal enum BuyTimeContextE
        {
            BuildingConstruction = 1,       // Строительство/улучшение здания
            WorkshopProduceComplete = 2,    // Завершение производства бустов
            ResearchComplete = 3,           // Завершение исследования
            TrainComplete = 4,              // Завершение обучения юнита
            FactoryItemUpgrade = 5,         // Улучшение предмета на заводе
            PvPSearchUpgrade = 6,           // Улучшение поиска pvp оппонентов
            MissionsListUpdate = 7,         // Обновление списка миссий
            BuildingRepair = 8,             // Ремонт
            BombCreation = 9,               // Создание бомбы
            SupplyDelivery = 10, // Доставка снабжения
        }

        #region Statistics WriteToLog

        /// <summary>
        /// Sends the metric id with a value of 0, the current player level and object id 0.
        /// </summary>
        internal static void AddMetric(int id)
        {
            if ( UseMetrics )
                UnityApi.AddMetricWithId(id, 0, (int)ModelGame.I.Player.Level.CurrentValue, 0);
        }

        /// <summary>
        /// Returns the diamond amount in a price, or 0 when the price contains no diamonds.
        /// </summary>
        private static int GetDiamondsPrice(Tuple<Item, int>[] price)
        {
            return GetTypePrice(price, Item.TypeE.Diamond);
        }

        /// <summary>
        /// Returns the amount of the entry that Utils.Find returns for the given item type, with
        /// negative amounts clamped to 0. A null or empty price, or one with no match, returns 0.
        /// </summary>
        private static int GetTypePrice(Tuple<Item, int>[] price, Item.TypeE priceType)
        {
            if (price != null && price.Length > 0)
            {
                var tuple = Utils.Find(price, x => x.Item1 != null && x.Item1.Type == priceType);
                if (tuple != null)
                {
                    return Math.Max(0, tuple.Item2);
                }
            }
            return 0;
        }


        /// <summary>
        /// Same search as GetTypePrice, but returns the whole tuple, and returns null when no entry
        /// matches or the amount is not positive. This is how callers tell that nothing was paid in
        /// that currency.
        /// </summary>
        private static Tuple<Item, int> GetPriceTuple(Tuple<Item, int>[] price, Item.TypeE priceType)
        {
            if (price != null && price.Length > 0)
            {
                var tuple = Utils.Find(price, x => x.Item1 != null && x.Item1.Type == priceType);
                if (tuple != null && tuple.Item2 > 0)
                {
                    return tuple;
                }
            }
            return null;
        }

        /// <summary>
        /// Diamonds take priority over markers. For example, 30 diamonds for a repair send metricId
        /// under the diamond item id with 30, then 403 under context 8 with 30. With no diamonds, a
        /// positive marker price goes to metricId and to 402 instead. With neither, nothing is
        /// sent.
        /// </summary>
        internal static void AddMetricBuyTime(BuyTimeContextE context, Tuple<Item, int>[] price, int metricId = 225)
        {
            var diamondPrice = GetPriceTuple(price, Item.TypeE.Diamond);
            if (diamondPrice != null)
            {
                AddMetricOidValue(metricId, diamondPrice.Item1.Id, diamondPrice.Item2);
                AddMetricOidValue(403, (int)context, diamondPrice.Item2);
            }
            else
            {
                var markerPrice = GetPriceTuple(price, Item.TypeE.MarkerForDaysPrize);
                if (markerPrice != null)
                {
                    AddMetricOidValue(metricId, markerPrice.Item1.Id, markerPrice.Item2);
                    AddMetricOidValue(402, (int)context, markerPrice.Item2);
                }
            }
        }

        /// <summary>
        /// Sends a value of 1 together with the object id.
        /// </summary>
        internal static void AddMetricOid(int id, int objectId)
        {
            if ( UseMetrics )
                UnityApi.AddMetricWithId(id, 1, (int)ModelGame.I.Player.Level.CurrentValue, objectId);
        }

        /// <summary>
        /// Values of zero or less are raised to 1, so an event with a value of 0 still counts once.
        /// </summary>
        internal static void AddMetricOidValue(int id, int objectId, int value)
        {
            if ( UseMetrics )
                UnityApi.AddMetricWithId(id, value <= 0 ? 1 : value, (int)ModelGame.I.Player.Level.CurrentValue, objectId);
        }

        /// <summary>
        /// Same clamping as AddMetricOidValue, but with object id 0.
        /// </summary>
        internal static void AddMetricValue(int id, int value)
        {
            if ( UseMetrics )
                UnityApi.AddMetricWithId(id, value <= 0 ? 1 : value, (int)ModelGame.I.Player.Level.CurrentValue, 0);
        }
        #endregion

        /// <summary>
        /// The category passed as the first argument of every Write call.
        /// </summary>
        private enum LogservTypeE
        {
            Operation = 1,
            Note = 2,
            Action = 3,
            Auth = 4,
            Summary = 5
        }

        private enum ResourceTypeE
        {
            None = 0,
            Money = 1,
            Resouce = 2,
            Item = 3,
            Building = 4,
            Army = 5,
            Skill = 6,
            Unit = 7,
            Location = 8
        }

        /// <summary>
        /// The values are explicit and some numbers are skipped, so a new member needs its own
        /// unused number, not the next one in sequence.
        /// </summary>
        private enum TypeE
        {
            NewGame = 1,
            AllyAdded = 3,
            GoldChanged = 4,
            DiamondChanged = 5,
            CountableChanged = 6,
            BagItemChanged = 7,
            AllyRankChanged = 8,

            PlayerExpAdded = 9,
            PlayerSkillPointsApplied = 10,
            ShopGoodBuyed = 11,
            PlayerLevelChanged = 12,
            PlayerSkillPointsAdded = 13,
            MaxEnergyChanged = 14,

            EnergyRestore = 15,
            BuyedMineTime = 16,
            BuyedSquad = 17,
            StartBuildBuilding = 18,
            BuyedBuildingComplete = 19,
            SearchStart = 20,
            TakeLootFromSearchPoint = 21,
            Terraform = 22,
            BattleStarted = 23,
            GetDropFromQuest = 24,
            QuestDoneOnce = 25,
            FinishBattle = 26,
            Snapshot = 27,
            EnergySpend = 28,
            BuyInBankDone = 29,
            BuyOpenSearchPoint = 30,
            BuyedItemsPart = 31,
            AnomalyCollected = 33,

            AchiviementDone = 101,
            TryBuyInBank = 103
        }
    }
}
