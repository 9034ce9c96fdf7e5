/*
 * Tracks the prerequisites ("conditions") and rewards ("discoveries") attached to each tech in a
 * tech tree. A Condition counts progress from zero up to IterCount. Most subclasses subscribe in
 * their constructor to game messages on CommandsStreams.Main, such as battle results, location
 * events, item events and level changes, and turn matching messages into CompleteIteration calls.
 * Reaching the target sends tree events through ModelTechTree.SendEvent and then calls
 * Owner.OnConditionCompleted. ConditionTech instead listens to the tree's own events. Progress
 * survives saves through Write and Read, and Dispose must be called to release the subscriptions.
 * Discoveries are read-only wrappers that expose fields of their server data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.GameModel;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using static ServerData.Technology;
using UnityEngine;

namespace Evolution.GameModel.Technologies
{
    #region Conditions

    /// <summary>
    /// Base progress counter shared by all condition kinds. IterNum runs from 0 to IterCount, and
    /// Completed is set once and never cleared, except through Read. Subclasses react to the game
    /// only through the OnDispose, OnComplete and OnInvalidate hooks.
    /// </summary>
    public class Condition : IDisposable
    {
        public readonly Tech Owner;
        public readonly ConditionType Type;
        /// <summary>
        /// Item and amount that Buy takes from the warehouse. The ConditionDesc constructor
        /// defaults it to null, and every subclass in this document builds its desc without a
        /// price.
        /// </summary>
        public readonly System.Tuple<ServerData.Item, int> Price;

        /// <summary>
        /// Progress always starts at zero here. A saved state is applied afterwards by Read, which
        /// overwrites Completed and IterNum but keeps IterCount from the desc.
        /// </summary>
        public Condition(Tech owner, ConditionType type, ConditionDesc desc)
        {
            Owner = owner;
            Type = type;
            Price = desc.Price;
            IterCount = desc.IterCount;
            Completed = false;
            IterNum = 0;
        }

        /// <summary>
        /// Dispose goes through the virtual hook, so subclasses can drop their message
        /// subscriptions or tree listener registration. No other cleanup happens here.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
        }

        protected virtual void OnDispose() { }

        protected virtual void OnComplete() { }

        protected virtual void OnInvalidate() { }

        /// <summary>
        /// Resolved through the owning tech on each access, so it needs Owner and Owner.Owner to be
        /// set already.
        /// </summary>
        public ModelTechTree Tree
        {
            get { return Owner.Owner; }
        }

        public bool Completed { get; private set; }

        public int IterNum { get; private set; }

        public int IterCount { get; private set; }

        /// <summary>
        /// Adds count to the progress and clamps it at IterCount. It does nothing when this
        /// condition or its tech is already completed. When checkAvailable is true and
        /// Owner.CheckAvailable(false) fails, the progress is dropped, not deferred. Example:
        /// IterCount 5, IterNum 3, count 4 gives 3+4&gt;5, so count becomes 2 and IterNum becomes
        /// 5; Complete runs, and the iteration event then reports 2.
        /// </summary>
        public void CompleteIteration(int count = 1, bool checkAvailable = true)
        {
            if (Completed || Owner.Completed)
                return;

            if (checkAvailable && !Owner.CheckAvailable(false))
                return;

            // The clamp rewrites count to the amount actually applied, so listeners of the
            // iteration event never see more than the remaining steps.
            if (IterNum + count > IterCount)
            {
                count = IterCount - IterNum;
                IterNum = IterCount;
            }
            else
            {
                IterNum += count;
            }

            // Complete fires before the iteration event below. Listeners therefore get
            // CondCompleted, and the owner notification, before the CondIterCompleted event for
            // the same step.
            if (IterNum >= IterCount)
                Complete();

            // The event is sent even when count is zero. In that case IterNum is unchanged and
            // listeners get an iteration event with count 0.
            Tree.SendEvent(new ModelTechTreeEvent(Tree, ModelTechTreeEvent.EventTypeE.CondIterCompleted,
                this, count));
        }

        /// <summary>
        /// Returns early on a second call. The flag is set before the hook, event and owner
        /// notification run, so anything they trigger sees this condition as completed. The owner
        /// is told last, after tree listeners have had the event.
        /// </summary>
        public void Complete()
        {
            if (Completed)
                return;
            Completed = true;

            OnComplete();

            Tree.SendEvent(new ModelTechTreeEvent(Tree, ModelTechTreeEvent.EventTypeE.CondCompleted, this, 0));
            Owner.OnConditionCompleted();
        }

        /// <summary>
        /// Completes the condition in full by paying Price, whatever IterNum is. It returns false
        /// and takes nothing if the condition is already completed or the warehouse reports the
        /// transaction cannot be done. Unlike CompleteIteration, it does not check Owner.Completed
        /// or Owner.CheckAvailable.
        /// </summary>
        public bool Buy(Transform sender)
        {
            if (Completed)
                return false;

            var transaction = ModelGame.I.Warehouse.QueryTakeResources(Price, string.Empty, sender);
            if (!transaction.IsCanBeDone)
                return false;
            // The resources are taken only after the check above succeeds, and Complete follows
            // it, so a failed query leaves both the warehouse and the condition unchanged.
            transaction.Take();

            Complete();

            return true;
        }

        /// <summary>
        /// Asks the subclass to re-check its state from outside data. Among the classes shown, only
        /// ConditionTech overrides the hook.
        /// </summary>
        public void Invalidate()
        {
            OnInvalidate();
        }

        #region load-save

        /// <summary>
        /// Only Completed and IterNum are stored. IterCount and Price are rebuilt from server data
        /// when the condition is constructed, so the saved counter is read against the current
        /// IterCount.
        /// </summary>
        public static void Write(Assets.Plugins.Common.JsonSaver save, Condition cond)
        {
            save.Add("Completed", cond.Completed);
            save.Add("IterNum", cond.IterNum);
        }

        /// <summary>
        /// Assigns the fields directly, so OnComplete, the tree events and
        /// Owner.OnConditionCompleted do not run for a condition loaded as completed. A null
        /// condition is skipped, and missing keys fall back to false and 0.
        /// </summary>
        public static void Read(System.Collections.Generic.Dictionary<string, object> json, Condition cond)
        {
            if (cond == null)
                return;
            cond.Completed = JsonUtils.JsonGetBool("Completed", json, false);
            cond.IterNum = JsonUtils.JsonGetInt("IterNum", json, 0);
        }

        #endregion
    }

    /// <summary>
    /// Static settings for a condition: the number of iterations needed and an optional purchase
    /// price. The defaults are one iteration and no price.
    /// </summary>
    public class ConditionDesc
    {
        public readonly System.Tuple<ServerData.Item, int> Price;
        public readonly int IterCount;

        public ConditionDesc(int iterCount = 1, System.Tuple<ServerData.Item, int> price = null)
        {
            IterCount = iterCount;
            Price = price;
        }
    }

    /// <summary>
    /// Base for conditions driven by message-stream subscriptions. Subclass constructors add their
    /// subscriptions to _subscriptions, so each condition listens from construction until Dispose.
    /// </summary>
    public abstract class ConditionWithSubscriptionsBase : Condition
    {
        protected Yarx.CompositeDisposable _subscriptions = new Yarx.CompositeDisposable();

        internal ConditionWithSubscriptionsBase(Tech owner, ConditionType type, ConditionDesc desc) : base(owner, type, desc) { }
        protected override void OnDispose()
        {
            // Releases every subscription the subclass constructors added, through the utility
            // helper, which also takes a reference to the field.
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }

    /// <summary> Уничтожить определенного юнита на поле Боя </summary>
    public class ConditionKillBot : ConditionWithSubscriptionsBase
    {
        private readonly ServerData.Technology.ConditionKillBot _data;

        /// <summary>
        /// The server-side kill count becomes IterCount.
        /// </summary>
        internal ConditionKillBot(Tech owner, ServerData.Technology.ConditionKillBot data) : base(owner, ConditionType.KillBot, new ConditionDesc(data.Count)) 
        {
            _data = data;
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.Battle.FinishBattle>(msg=>OnFinishBattle(msg)));
        }

        /// <summary>
        /// Ignores test battles and a missing bot, and counts only wins or adventure battles. With
        /// SnipeShot set, only kills by sniper shot are considered. Each entry whose unit Id equals
        /// the bot's Id adds its kill number. Example: two killed of the bot and Count 5 gives
        /// IterNum 2. After each matching entry in an adventure battle, the tree's condition
        /// counters are reset.
        /// </summary>
        private void OnFinishBattle(Protocols.Battle.FinishBattle msg)
        {
            if (msg.IsTestBattle)
                return;

            if (_data.Bot == null)
                return;

            if (msg.IsWin || msg.IsAdventure)
            {
                var enemies = _data.SnipeShot ? msg.KilledEnemiesBySniperShot : msg.KilledEnemies;
                foreach (var kv in enemies)
                    if (_data.Bot.Id == kv.Key.Id)
                    {
                        CompleteIteration(kv.Value);
                        if (msg.IsAdventure) 
                            ModelGame.I.TechTree.ResetConditionsIterCounter();
                    }
            }
        }

        public string BotName
        {
            get
            {
                // An empty string stands in for the title when no bot is configured.
                return _data.Bot == null ? string.Empty : _data.Bot.Title;
            }
        }
    }

    /// <summary> Уничтожить определенный вид юнита на поле Боя </summary>
    public class ConditionKillBotOfKind : ConditionWithSubscriptionsBase
    {
        private readonly ServerData.Technology.ConditionKillBotOfKind _data;

        internal ConditionKillBotOfKind(Tech owner, ServerData.Technology.ConditionKillBotOfKind data) : base(owner, ConditionType.KillBotOfKind,
                                                                                        new ConditionDesc(data.Count))
        {
            _data = data;
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.Battle.FinishBattle>(msg => OnFinishBattle(msg)));
        }

        /// <summary>
        /// These accessors read through _data.Bot, the bot kind, and its Bot unit model.
        /// </summary>
        internal ServerData.Unit ModelUnit { get { return _data.Bot.Bot; } }
        internal string KindTitle { get { return _data.Bot.Title; } }
        internal ServerData.BotKind Kind { get { return _data.Bot; } }
        internal string Picture { get { return _data.Bot.Bot.Preview; } }

        /// <summary>
        /// If the tech needs the analytical center and it is not yet marked available, it is marked
        /// available before progress is added. This order matters because CompleteIteration then
        /// runs its availability check on the owner.
        /// </summary>
        internal void Iterate(int count, bool isAdventure)
        {
            if (Owner.IsNeedAnalyticalCenterAvailable && !Owner.IsAnalyticalCenterAvailable)
                Owner.IsAnalyticalCenterAvailable = true;

            CompleteIteration(count);

            if (isAdventure)
                ModelGame.I.TechTree.ResetConditionsIterCounter();
        }

        /// <summary>
        /// Kills count only while the analytical center building exists and is in the Normal state,
        /// and only for wins or adventure battles. Each killed entry whose Kind equals the
        /// configured bot kind, compared with ==, adds its count through Iterate.
        /// </summary>
        private void OnFinishBattle(Protocols.Battle.FinishBattle msg)
        {
            if (msg.IsTestBattle)
                return;

            if (msg.IsWin || msg.IsAdventure)
            {
                var killed = msg.KilledEnemies;
                var analyticalCenter = ModelGame.I.GetBuilding(BuildingType.AnalyticalCenter, true);

                if (analyticalCenter != null && analyticalCenter.State == ModelBuilding.StateE.Normal)
                {
                    foreach (var kv in killed)
                        if (kv.Key.Kind == _data.Bot)
                            Iterate(kv.Value, msg.IsAdventure);
                }
            }
        }
    }

    /// <summary> Уничтожить определенного юнита с определенным тегом на поле Боя </summary>
    public class ConditionKillTagBot : ConditionWithSubscriptionsBase
    {
        private readonly ServerData.Technology.ConditionKillTagBot _data;

        internal ConditionKillTagBot(Tech owner, ServerData.Technology.ConditionKillTagBot data) : base(owner, ConditionType.KillBotTag, 
                                                                                  new ConditionDesc(data.Count))
        {
            _data = data;
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.Battle.FinishBattle>(OnFinishBattle));
        }

        /// <summary>
        /// Same flow as ConditionKillBot, but any killed unit for which IsInCategory(_data.Tag)
        /// holds contributes its count. The sniper-only dictionary is used when SnipeShot is set.
        /// </summary>
        void OnFinishBattle(Protocols.Battle.FinishBattle msg)
        {
            if (msg.IsTestBattle)
                return;

            if (msg.IsWin || msg.IsAdventure)
            {
                var enemies = _data.SnipeShot ? msg.KilledEnemiesBySniperShot : msg.KilledEnemies;
                foreach (var kv in enemies)
                {
                    if (kv.Key.IsInCategory(_data.Tag))
                    {
                        CompleteIteration(kv.Value);
                        if (msg.IsAdventure)
                            ModelGame.I.TechTree.ResetConditionsIterCounter();
                    }
                }
            }
        }

        public string TagName
        {
            get
            {
                // An empty string stands in for the title when no tag is configured.
                return _data.Tag == null ? string.Empty : _data.Tag.Title;
            }
        }
    }

    /// <summary>
    /// A single-iteration condition that completes when a unique item with the configured Id is
    /// added.
    /// </summary>
    public class ConditionItem : ConditionWithSubscriptionsBase
    {
        private readonly ServerData.Technology.ConditionItem _data;

        internal ConditionItem(Tech owner, ServerData.Technology.ConditionItem data) : base(owner, ConditionType.Item, new ConditionDesc())
        {
            _data = data;
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.Game.UniqueItemEvent>(OnUniqueItemEvent));
        }

        private void OnUniqueItemEvent(Protocols.Game.UniqueItemEvent msg)
        {
            // Requires both items to be present, the ids to match, and the event to be Added. For
            // technology-type items the availability check is skipped, so such items count even
            // while the owning tech is not available.
            if (_data.Item != null && msg.Item != null && msg.Item.Item.Id == _data.Item.Id && msg.EventType == Protocols.Game.UniqueItemEvent.EventTypeE.Added)
                CompleteIteration(1, !(_data.Item.Type == ServerData.Item.TypeE.Technology));
        }

        public ServerData.Item Item
        { 
            get { return _data.Item; } 
        }
    }

    /// <summary>
    /// Counts game points completed on a location that carry a puzzle, one per event. The server
    /// data supplies only the target count.
    /// </summary>
    public class ConditionPuzzle : ConditionWithSubscriptionsBase
    {
        private readonly ServerData.Technology.ConditionPuzzle _data;

        internal ConditionPuzzle(Tech owner, ServerData.Technology.ConditionPuzzle data) : base(owner, ConditionType.Puzzle, 
                                                                           new ConditionDesc(data.Count))
        {
            _data = data;
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.Locations.LocationExplorerEvent>(msg=>
                OnLocationExplorerEvent(msg)));
        }

        private void OnLocationExplorerEvent(Protocols.Locations.LocationExplorerEvent msg)
        {
            if (msg.EventType == Protocols.Locations.LocationExplorerEvent.EventTypeE.GamePointComplete 
                && msg.GamePoint.Puzzle != null)
                CompleteIteration(1, true);
        }
    }

    /// <summary>
    /// Counts completed hack-game points and killed units of minigame quests. Each matching event
    /// from either stream adds one iteration.
    /// </summary>
    public class ConditionBreakGame : ConditionWithSubscriptionsBase
	{
        private readonly ServerData.Technology.ConditionBreakGame _data;

        internal ConditionBreakGame(Tech owner, ServerData.Technology.ConditionBreakGame data) : base(owner, ConditionType.BreakGame,
                                                                                new ConditionDesc(data.Count))
        {
            _data = data;
            _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationExplorerEvent>(OnLocationExplorerEvent));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<QuestManagerEvent>(OnQuestManagerEvent));
        }

        private void OnLocationExplorerEvent(LocationExplorerEvent msg)
        {
            if (msg.EventType == LocationExplorerEvent.EventTypeE.GamePointComplete
                && msg.GamePoint.HackGame != null)
                CompleteIteration(1, true);
        }

        private void OnQuestManagerEvent(QuestManagerEvent msg)
        {
            if (msg.EventType == QuestManagerEvent.EventTypeE.KillUnit && msg.AssaultQuest.Quest.Type == Quests.QuestTypeE.Minigame)
                CompleteIteration(1, true);
        }
	}

	#region new implementations

	/// <summary>
	/// Single iteration, completed by a level change message whose new level is at least the
	/// required level. The availability check is skipped, and no other path besides Buy adds
	/// progress.
	/// </summary>
	public class ConditionPlayerLevel : ConditionWithSubscriptionsBase
    {
        private readonly ServerData.Technology.ConditionPlayerLevel _data;

        internal ConditionPlayerLevel(Tech owner, ServerData.Technology.ConditionPlayerLevel data) : base(owner, ConditionType.PlayerLevel,
                                                                                    new ConditionDesc())
        {
            _data = data;
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.PlayerLevelChanged>(OnPlayerLevelChanged));
        }

        private void OnPlayerLevelChanged(Protocols.PlayerLevelChanged msg)
        {
            if (msg.NewLevel >= _data.Level)
                CompleteIteration(1, false);
        }

        public int Level { get { return _data.Level; } }
    }

    public class ConditionUseAbility : ConditionWithSubscriptionsBase
    {
        private readonly ServerData.Technology.ConditionUseAbility _data;
        internal ConditionUseAbility(Tech owner, ServerData.Technology.ConditionUseAbility data) : base(owner, ConditionType.UseAbility,
                                                                                  new ConditionDesc(data.Count))
        {
            _data = data;
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.Battle.FinishBattle>(OnFinishBattle));
        }

        /// <summary>
        /// Ignores test battles and a missing ability item, and counts only wins or adventure
        /// battles. Every used-ability entry with the item's Id adds its use count. In adventure
        /// battles the tree counters are reset after each match.
        /// </summary>
        private void OnFinishBattle(Protocols.Battle.FinishBattle msg)
        {
            if (msg.IsTestBattle)
                return;

            if (_data.Item == null)
                return;

            if (msg.IsWin || msg.IsAdventure)
            {
                foreach (var kv in msg.AbilitiesCountUsedByPlayer)
                    if (_data.Item.Id == kv.Key.Id)
                    {
                        CompleteIteration(kv.Value);
                        if (msg.IsAdventure) 
                            ModelGame.I.TechTree.ResetConditionsIterCounter();
                    }
            }
        }

        public string ItemName
        {
            // An empty string stands in for the title when no item is configured.
            get { return _data.Item == null ? string.Empty : _data.Item.Title; }
        }
    }

    public class ConditionWinBattle : ConditionWithSubscriptionsBase
    {
        private readonly ServerData.Technology.ConditionWinBattle _data;

        internal ConditionWinBattle(Tech owner, ServerData.Technology.ConditionWinBattle data) : base(owner, ConditionType.WinBattle,
                                                                                new ConditionDesc(data.Count))
        {
            _data = data;
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.Battle.FinishBattle>(OnFinishBattle));
        }

        /// <summary>
        /// Adds one iteration per finished battle that is a win or an adventure, so an adventure
        /// battle counts even when it is not won.
        /// </summary>
        private void OnFinishBattle(Protocols.Battle.FinishBattle msg)
        {
            if (msg.IsTestBattle)
                return;

            if (msg.IsWin || msg.IsAdventure)
            {
                CompleteIteration(1, true);
                if (msg.IsAdventure) 
                    ModelGame.I.TechTree.ResetConditionsIterCounter();
            }
        }
    }

    public class ConditionRejectedGrenade : ConditionWithSubscriptionsBase
    {
        private readonly ServerData.Technology.ConditionRejectedGrenade _data;

        internal ConditionRejectedGrenade(Tech owner, ServerData.Technology.ConditionRejectedGrenade data) : base(owner, ConditionType.RejectedGrenade,
                                                                                            new ConditionDesc(data.Count))
        {
            _data = data;
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.Battle.FinishBattle>(OnFinishBattle));
        }

        /// <summary>
        /// Adds the battle's rejected-grenade count, clamped by CompleteIteration. A count of zero
        /// still sends an iteration event.
        /// </summary>
        private void OnFinishBattle(Protocols.Battle.FinishBattle msg)
        {
            if (msg.IsTestBattle)
                return;

            if (msg.IsWin || msg.IsAdventure)
            {
                CompleteIteration(msg.RejectedGrenadeCount, true);
                if (msg.IsAdventure)
                    ModelGame.I.TechTree.ResetConditionsIterCounter();
            }
        }
    }

    public class ConditionAnomaly : ConditionWithSubscriptionsBase
    {
        private readonly ServerData.Technology.ConditionAnomaly _data;

        internal ConditionAnomaly(Tech owner, ServerData.Technology.ConditionAnomaly data) : base(owner, ConditionType.Anomaly, new ConditionDesc(data.Count))
        {
            _data = data;
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.Locations.LocationAnomalyEvent>(OnLocationAnomalyEvent));
        }

        private void OnLocationAnomalyEvent(Protocols.Locations.LocationAnomalyEvent msg)
        {
            // Each Collected anomaly event adds one iteration. Other anomaly event types are
            // ignored.
            if (msg.EventType == Protocols.Locations.LocationAnomalyEvent.EventTypeE.Collected)
                CompleteIteration(1, true);
        }
    }

    public class ConditionKillPsyShot : ConditionWithSubscriptionsBase
    {
        private readonly ServerData.Technology.ConditionKillPsyShot _data;

        internal ConditionKillPsyShot(Tech owner, ServerData.Technology.ConditionKillPsyShot data) : base(owner, ConditionType.KillPsyShot,
                                                                                    new ConditionDesc(data.Count))
        {
            _data = data;
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.Battle.FinishBattle>(OnFinishBattle));
        }

        /// <summary>
        /// Adds the number of psy-shot kills reported for a win or an adventure battle, and resets
        /// the tree counters after an adventure battle.
        /// </summary>
        private void OnFinishBattle(Protocols.Battle.FinishBattle msg)
        {
            if (msg.IsTestBattle)
                return;

            if (msg.IsWin || msg.IsAdventure)
            {
                CompleteIteration(msg.NumKillsPsyShot, true);
                if (msg.IsAdventure)
                    ModelGame.I.TechTree.ResetConditionsIterCounter();
            }
        }
    }

    public class ConditionKillSniperShot : ConditionWithSubscriptionsBase
    {
        private readonly ServerData.Technology.ConditionKillSniperShot _data;

        internal ConditionKillSniperShot(Tech owner, ServerData.Technology.ConditionKillSniperShot data) : base(owner, ConditionType.KillSniperShot,
                                                                                           new ConditionDesc(data.Count))
        {
            _data = data;
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.Battle.FinishBattle>(OnFinishBattle));
        }


        /// <summary>
        /// Same as the psy-shot condition, but it uses the sniper-shot kill count.
        /// </summary>
        private void OnFinishBattle(Protocols.Battle.FinishBattle msg)
        {
            if (msg.IsTestBattle)
                return;

            if (msg.IsWin || msg.IsAdventure)
            {
                CompleteIteration(msg.NumKillsSniperShot, true);
                if (msg.IsAdventure)
                    ModelGame.I.TechTree.ResetConditionsIterCounter();
            }
        }
    }

    public class ConditionKillDominator : ConditionWithSubscriptionsBase
    {
        private readonly ServerData.Technology.ConditionKillDominator _data;

        internal ConditionKillDominator(Tech owner, ServerData.Technology.ConditionKillDominator data) : base(owner, ConditionType.KillDominator,
                                                                                        new ConditionDesc(data.Count))
        {
            _data = data;
            _subscriptions.Add(CommandsStreams.Main.Subscribe<DominionEvent>(OnDominionEvent));
        }

        /// <summary>
        /// Each of the three release event types adds one iteration, and every other dominion event
        /// is ignored.
        /// </summary>
        private void OnDominionEvent(DominionEvent msg)
        {
            switch (msg.EventType)
            {
                case DominionEvent.EventTypeE.ReleasedBomb:
                case DominionEvent.EventTypeE.ReleasedHack:
                case DominionEvent.EventTypeE.ReleasedTime:
                    CompleteIteration(1, true);
                    break;
            }
        }
    }

    /// <summary>
    /// Completes when another tech completes. Instead of message streams, it registers with the
    /// tree as an event listener in its constructor and unregisters in OnDispose. The tree must
    /// therefore be reachable through Owner when the condition is built.
    /// </summary>
    public class ConditionTech : Condition, IInternalEventListener
    {
        private readonly ServerData.Technology.ConditionTech _data;

        internal ConditionTech(Tech owner, ServerData.Technology.ConditionTech data) : base(owner, ConditionType.Tech, new ConditionDesc())
        {
            _data = data;
            Tree.RegEventListener(this);
        }

        protected override void OnDispose()
        {
            Tree.UnregEventListener(this);
        }

        /// <summary>
        /// Covers the case where the referenced tech was already completed before this listener
        /// could receive its TechCompleted event, for example one restored by loading. The
        /// referenced tech is looked up by TechId.
        /// </summary>
        protected override void OnInvalidate()
        {
            if (!Completed)
            {
                var tech = Owner.Owner.GetTech(this.TechId);
                if (tech != null && tech.Completed)
                {
                    Complete();
                }
            }
        }

        /// <summary>
        /// Reacts only to TechCompleted events and compares tech ids. Events are ignored entirely
        /// when no tech is configured.
        /// </summary>
        public void OnEvent(ModelTechTreeEvent msg)
        {
            if (_data.Tech != null)
            {
                if (msg.EventType == ModelTechTreeEvent.EventTypeE.TechCompleted)
                {
                    if (_data.Tech.Id == msg.Tech.Id)
                        this.Complete();
                }
            }
        }

        public int TechId { get { return _data.Tech.Id; } }

        public string TechName { get { return _data.Tech.Title; } }
    }

    public class ConditionTerraform : ConditionWithSubscriptionsBase
    {
        private readonly ServerData.Technology.ConditionTerraform _data;

        internal ConditionTerraform(Tech owner, ServerData.Technology.ConditionTerraform data) : base(owner, ConditionType.Terraform, 
                                                                                new ConditionDesc(data.Count))
        {
            _data = data;
            _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationModelChanged>(OnLocationModelChanged));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<HackTerraformFromSaveGame>(OnHackTerraformFromSaveGame));
        }

        /// <summary>
        /// Each terraform change of the location model adds one iteration.
        /// </summary>
        void OnLocationModelChanged(LocationModelChanged msg)
        {
            if (msg.Change == LocationModelChanged.ChangeE.Terraform)
                CompleteIteration(1, true);
        }

        /// <summary>
        /// Every message of this type adds one iteration, with no further filtering.
        /// </summary>
        void OnHackTerraformFromSaveGame(HackTerraformFromSaveGame msg)
        {
            CompleteIteration(1, true);
        }
    }

    #endregion

    #endregion

    #region Discoveries

    /// <summary>
    /// Base for the reward side of a tech. It holds only the owning tech and the discovery kind,
    /// and a Dispose hook that subclasses can override.
    /// </summary>
    public class Discovery : IDisposable
    {
        public readonly Tech Owner;
        public readonly DiscoveryType Type;

        public Discovery(Tech owner, DiscoveryType type)
        {
            Owner = owner;
            Type = type;
        }

        public void Dispose()
        {
            OnDispose();
        }

        protected virtual void OnDispose() { }

        public ModelTechTree Tree
        {
            get { return Owner.Owner; }
        }
    }

    public class DiscoveryUpgrade : Discovery
    {
        private readonly ServerData.Technology.DiscoveryUpgrade _data;

        internal DiscoveryUpgrade(Tech owner, ServerData.Technology.DiscoveryUpgrade data) : base(owner, DiscoveryType.Upgrade)
        {
            _data = data;
        }

        /// <summary>
        /// Upgrade kind and amount are passed straight through from the server data.
        /// </summary>
        internal ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE UpgradeType { get { return _data.UpgradeType; } }
        public int Value
        {
            get { return _data.Value; }
        }
    }

    public class DiscoveryBuilding : Discovery
    {
        private readonly ServerData.Technology.DiscoveryBuilding _data;

        internal DiscoveryBuilding(Tech owner, ServerData.Technology.DiscoveryBuilding data) : base(owner, DiscoveryType.Building)
        {
            _data = data;
        }

        /// <summary>
        /// The building this tech unlocks, taken from the server data.
        /// </summary>
        internal ServerData.Building Building
        {
            get { return _data.Building; }
        }
    }

    public class DiscoveryAnalyticalCenter : Discovery
    {
        private readonly ServerData.Technology.DiscoveryAnalyticalCenter _data;

        internal DiscoveryAnalyticalCenter(Tech owner, ServerData.Technology.DiscoveryAnalyticalCenter data) : base(owner, DiscoveryType.AnalyticalCenter)
        {
            _data = data;
        }

        /// <summary>
        /// The analytical center tech category, taken from the data's Type field.
        /// </summary>
        internal ServerData.Technology.DiscoveryAnalyticalCenter.TechTypeE TechType
        {
            get { return _data.Type; }
        }
    }

    public class DiscoveryItem : Discovery
    {
        private readonly ServerData.Technology.DiscoveryItem _data;

        internal DiscoveryItem(Tech owner, ServerData.Technology.DiscoveryItem data) : base(owner, DiscoveryType.Item)
        {
            _data = data;
        }

        /// <summary>
        /// The item this tech grants, taken from the server data.
        /// </summary>
        internal ServerData.Item Item
        {
            get { return _data.Item; }
        }
    }

    #region New implementations

    public class DiscoveryAnomalyDrop : Discovery
    {
        private readonly ServerData.Technology.DiscoveryAnomalyDrop _data;

        internal DiscoveryAnomalyDrop(Tech owner, ServerData.Technology.DiscoveryAnomalyDrop data) : base(owner, DiscoveryType.AnomalyDrop)
        {
            _data = data;
        }

        /// <summary>
        /// The anomaly drop bonus, taken from the server data.
        /// </summary>
        internal ServerData.Bonus Drop
        {
            get { return _data.Drop; }
        }
    }

    public class DiscoveryBattleStyleAttack : Discovery
    {
        private readonly ServerData.Technology.DiscoveryBattleStyleAttack _data;

        internal DiscoveryBattleStyleAttack(Tech owner, ServerData.Technology.DiscoveryBattleStyleAttack data) : base(owner, DiscoveryType.AttackStyle)
        {
            _data = data;
        }

        internal int DamageAttackPercent
        {
            get { return _data.DamageAttackPercent; }
        }

        /// <summary>
        /// Exposes the data's DamageReceivePercent value under this name.
        /// </summary>
        internal int DamageArmorPercent
        {
            get { return _data.DamageReceivePercent; }
        }
    }

    #endregion

    #endregion
}
