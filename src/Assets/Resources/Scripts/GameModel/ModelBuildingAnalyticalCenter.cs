/*
 * Runs a research building with one research slot, made up of the current tech, a pause-capable
 * countdown timer and its save data. StartResearch pays the price and starts the timer. The
 * countdown ends in CompleteResearchImmediately, reached either when the timer fires in OnUpdate
 * or when CompleteResearch buys the remaining time. TakeTech then completes the tech and moves it
 * from CurTech to LastTech. UpTechProgress advances kill-bot conditions on the building's techs,
 * two tech lists feed the GUI, and Write/Read persist the slot.
 */
using UnityEngine;
using System.Collections;
using System;
using Evolution.GameModel.Technologies;
using Assets.Plugins.Common;
using System.Collections.Generic;
using ServerData;
using Evolution.Protocols.Locations;
using Assets.Plugins.TimeEvents;
using Assets.Plugins.GameModel;
using static Assets.Plugins.GameModel.ModelWarehouse;

namespace Evolution.GameModel
{
    class ModelBuildingAnalyticalCenter : ModelBuilding
    {
        public ModelBuildingAnalyticalCenter(BuilderController builder, IEnumerable<BuildingOnLocation> data) :
            base(BuildingType.AnalyticalCenter, builder, data)
        {
            Timer = Assets.Plugins.TimeEvents.Main.CreateNonInternetTimeEventWithPause();
        }

        /// <summary>
        /// Tech being researched or waiting to be taken; null when the slot is empty, which every
        /// research method checks first.
        /// </summary>
        public Tech CurTech { get; private set; }
        /// <summary>
        /// Tech handed over by the most recent TakeTech.
        /// </summary>
        public Tech LastTech { get; private set;}
        public ITimeEventWithPause Timer { get; private set; }
        public float LastPos { get; set; }

        public bool TechDone { get { return Timer.Done; } }
        /// <summary>
        /// Price of skipping the rest of the research, derived from the timer's remaining time, so
        /// it shrinks as the countdown runs.
        /// </summary>
        public Tuple<Item, int> CompleteTechPrice { get {return ModelGame.I.GetTimeCostInTimeOrDiamonds(Timer.TimeLeft); } }

        public ModelTechTree TechTree { get { return ModelGame.I.TechTree; } }

        /// <summary>
        /// The body runs only when enumeration starts. Each call re-reads the tech tree, so results
        /// reflect completion state at that moment.
        /// </summary>
        public IEnumerable<Tech> AvailableTechsForGUI
        {
            get {
                // Techs grouped by bot kind; techs without a kind are skipped.
                var botKindTechs = new Dictionary<BotKind, List<Tech>>();
                foreach (Tech tech in ModelGame.I.TechTree.Techs.Values)
                {
                    BotKind techKind = tech.AnalyticalCenterBotKind;
                    if (techKind != null)
                    {
                        if (botKindTechs.ContainsKey(techKind))
                        {
                            botKindTechs[techKind].Add(tech);
                        }
                        else
                        {
                            botKindTechs.Add(techKind, new List<Tech>() { tech});
                        }
                    }                    
                }

                var listOrTechs = new List<Tech>();
                foreach (var botKindList in botKindTechs.Values)
                {                    
                    // Find returns the first match in tech tree order, so each kind shows at most
                    // one incomplete explored tech.
                    Tech incompleteTech = botKindList.Find(x => !x.Completed && x.CheckExplored());
                    // Completed tech priority is botKindDamage, then sniperShotDamage, then
                    // critUpgrade. For example, completed critUpgrade and sniperShotDamage with an
                    // explored incomplete botKindDamage yields sniperShotDamage then
                    // botKindDamage.
                    Tech topCompletedTech = botKindList.Find(x => x.Completed && x.AnalyticalCenterTech == ServerData.Technology.DiscoveryAnalyticalCenter.TechTypeE.botKindDamage);
                    if (topCompletedTech == null)
                        topCompletedTech = botKindList.Find(x => x.Completed && x.AnalyticalCenterTech == ServerData.Technology.DiscoveryAnalyticalCenter.TechTypeE.sniperShotDamage);
                    if (topCompletedTech == null)
                        topCompletedTech = botKindList.Find(x => x.Completed && x.AnalyticalCenterTech == ServerData.Technology.DiscoveryAnalyticalCenter.TechTypeE.critUpgrade);

                    if (topCompletedTech != null)
                    {
                        listOrTechs.Add(topCompletedTech);
                    }

                    if (incompleteTech != null)
                    {
                        listOrTechs.Add(incompleteTech);
                    }
                }

                foreach (var c in listOrTechs )
                {
                    yield return c;  
                }     
            }
        }

        /// <summary>
        /// Every explored tech of the analytical-center type, regardless of completion.
        /// </summary>
        public IEnumerable<Tech> AvailableTechs
        {
            get
            {
                foreach (var c in ModelGame.I.TechTree.Techs)
                {
                    if (c.Value.Type == Tech.TypeE.FromAnalyticalCenter && c.Value.CheckExplored())
                    {
                        yield return c.Value;
                    }
                }
            }
        }

        internal void UpTechProgress()
        {
            // Progress is not counted while the building is in any state other than Normal.
            if (State != ModelBuilding.StateE.Normal) return;

            foreach (Tech tech in ModelGame.I.TechTree.Techs.Values)
            {
                if (tech.AnalyticalCenterTech == ServerData.Technology.DiscoveryAnalyticalCenter.TechTypeE.critUpgrade)
                {
                    // Before critUpgrade becomes available, each call advances its kill-bot
                    // conditions by one step.
                    if (!tech.IsAnalyticalCenterAvailable)
                    {          
                         foreach (var condition in tech.Conditions)
                            {
                                var target = condition as ConditionKillBotOfKind;
                                if (target != null)
                                {
                                    target.Iterate(1,false);
                                }
                            }
                    }
                    else if (tech.IsAnalyticalCenterAvailable && !tech.Completed)
                    {
                        // Once available and still incomplete, each condition is advanced by its
                        // full iteration count.
                        foreach (var condition in tech.Conditions)
                        {
                            var target = condition as ConditionKillBotOfKind;
                            if (target != null)
                            {
                                target.Iterate(target.IterCount,false);
                            }
                        }

                    }
                }
                else if(tech.AnalyticalCenterTech == ServerData.Technology.DiscoveryAnalyticalCenter.TechTypeE.sniperShotDamage)
                {
                    // Damage techs progress only after they are explored, again by the full
                    // iteration count.
                    if (tech.IsExplored && !tech.Completed)
                    {
                        foreach (var condition in tech.Conditions)
                        {
                            var target = condition as ConditionKillBotOfKind;
                            if (target != null)
                            {
                                target.Iterate(target.IterCount,false);
                            }
                        }
                    }
                }                
                else if (tech.AnalyticalCenterTech == ServerData.Technology.DiscoveryAnalyticalCenter.TechTypeE.botKindDamage)
                {
                    if (tech.IsExplored && !tech.Completed)
                    {
                        foreach (var condition in tech.Conditions)
                        {
                            var target = condition as ConditionKillBotOfKind;
                            if (target != null)
                            {
                                target.Iterate(target.IterCount, false);
                            }
                        }
                    }
                }
            }
        }

        public bool StartResearch(Tech tech, Transform sender)
        {
            // Fails with no side effects when no builder slot is free or the price cannot be paid.
            if (BuilderSquadController.I.IsFreeSlotAvaliable(sender.gameObject, this, BuilderSquadController.ProcessType.TechLearn))
            {
                TakeResourceTransaction tr = ModelGame.I.Warehouse.QueryTakeResources(tech.ResearchPrice, string.Empty, sender);
                if (!tr.IsCanBeDone)
                    return false;
                tr.Take();

                // Counts this research as busy builder work; CompleteResearchImmediately
                // decrements it.
                ModelGame.I.BuildSquadInWork++;

                CurTech = tech;

                string notificationId = Notifications.GetId(Notifications.NotificationIdResearch, this);
                string notificationText = Utils.SafeF(ModelGame.I.ServerData.GetPhrase(@"NotificationResearch"), CurTech.Title);
                // The timer also schedules a notification under an id tied to this building.
                Timer.Start(tech.ResearchTime, notificationId, notificationText);

                CommandsStreams.Main.OnNext(new BuildingLaboratoryEvent(this, BuildingLaboratoryEvent.EventTypeE.StartResearch, tech, null));

                return true;
            }

            return false;
        }

        protected override void OnUpdate(float deltaTime)
        {
            // Research time freezes while the building is broken.
            Timer.Pause = IsBroken;
            if (Timer.Update())
            {
                // A finished timer only ends the countdown; the tech stays in CurTech until
                // TakeTech is called.
                CompleteResearchImmediately(null, false);
            }
        }

        /*
		 * price - in real!
		 * takeTech - is true if not take price and take in transaction
		 */       
		void CompleteResearchImmediately(Tuple<ServerData.Item, int>[] price, bool takeTech) 
        {
            // Ends the countdown and publishes CompleteResearch with the price paid (null when
            // time ran out normally), then takes the tech when takeTech is true.
            if (CurTech == null) return;
            // Forcing the timer first makes TechDone true, so the TakeTech call below does not
            // re-enter here and decrement the counter twice.
            Timer.ForceDone();

            ModelGame.I.BuildSquadInWork--;
            // Clamped so an extra completion cannot drive the busy count negative.
            if (ModelGame.I.BuildSquadInWork  < 0)
                ModelGame.I.BuildSquadInWork = 0;

            CommandsStreams.Main.OnNext(new BuildingLaboratoryEvent(this, BuildingLaboratoryEvent.EventTypeE.CompleteResearch, CurTech, price));

            if (takeTech)
                TakeTech(null);
        }

        public bool CompleteResearch()
        {
            // Nothing to buy when the slot is empty or the timer already finished.
            if (CurTech == null || TechDone)
                return false;
            var tr = ModelGame.I.Warehouse.QueryTakeResources(CompleteTechPrice, string.Empty, null);
            if (!tr.IsCanBeDone)
                return false;
            tr.Take();

            // Passes the resources actually taken into the event and takes the tech at once.
            CompleteResearchImmediately(tr.OriginalTakeTupleArray, true);
            return true;
        }

        public void TakeTech(Transform sender)
        {
            if (CurTech == null) return;
            // Covers taking before the countdown ends: the countdown is finished first so the busy
            // count and CompleteResearch event still happen exactly once.
            if (!TechDone)
            { // if taken by buyng time
                CompleteResearchImmediately(null, false);
            }

            CurTech.Complete();
            
            // The message appears at the sender's screen position, or at the origin when there is
            // no sender.
            GUIController.I.ShowTechMessage(CurTech, sender != null ? GUIController.CalculateScreenPoint(sender.gameObject) : Vector3.zero, false);

            LastTech = CurTech;
            CurTech = null;

            CommandsStreams.Main.OnNext(new BuildingLaboratoryEvent(this, BuildingLaboratoryEvent.EventTypeE.TakeResearch, LastTech, null));
        }

        /// <summary>
        /// Stores -1 when idle, otherwise the tech id, plus the timer state.
        /// </summary>
        public static void Write(ModelBuildingAnalyticalCenter analyticalCenter, JsonSaver save)
        {
            save.Add("curTech", analyticalCenter.CurTech == null ? -1 : analyticalCenter.CurTech.Id);
            save.Add("labTimer", analyticalCenter.Timer.GetSerializationString());
        }
        public static void Read(ModelBuildingAnalyticalCenter analyticalCenter, Dictionary<string, object> json)
        {
            if (analyticalCenter != null)
            {
                // A missing key reads as 0.
                int curTech = JsonUtils.JsonGetInt("curTech", json, 0);
                string labTimer = JsonUtils.JsonTryGet<string>("labTimer", json, string.Empty);

                analyticalCenter.CurTech = analyticalCenter.TechTree.GetTech(curTech);
                if (analyticalCenter.CurTech != null)
                {
                    // Resumes the saved countdown for the restored tech.
                    analyticalCenter.Timer.StartFromSerializationString(labTimer, false);
                }
                else
                {
                    // When the lookup yields no tech, the timer is marked done so TechDone reports
                    // an idle slot.
                    analyticalCenter.Timer.ForceDone();
                }
            }
        }
    }
}
