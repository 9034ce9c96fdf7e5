/*
 * Runs one technology research at a time in a laboratory building, using the same flow as the
 * other production buildings. StartResearch checks for a free builder slot, pays the research
 * price, stores the tech as CurTech and starts a pausable timer. OnUpdate closes the research when
 * the timer finishes, and TakeTech completes the tech and moves it to LastTech. CompleteResearch
 * pays a time-based price to finish and take the research at once. Only CurTech and the timer are
 * saved, in either a JSON or a binary form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Plugins.Common;
using Assets.Plugins.TimeEvents;
using Evolution.GameModel.Technologies;
using Evolution.Protocols;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using Yarx.Collections;
using Assets.Plugins.GameModel;
using static ServerData.Building;

namespace Evolution.GameModel
{
    class ModelBuildingLaboratory : ModelBuilding
    {
        public ModelBuildingLaboratory(BuilderController builder, IEnumerable<BuildingOnLocation> data) : base(BuildingType.Laboratory, builder, data)
        {
            Timer = Assets.Plugins.TimeEvents.Main.CreateNonInternetTimeEventWithPause();
        }


        protected override void OnInit()
        {
            SetExtData();
        }


        private void SetExtData()
        {
            ExtCurrentLevel = CurrentLevel == null ? null : CurrentLevel.Building.Meta as Laboratory;
            ExtNextLevel = NextLevel == null ? null : NextLevel.Building.Meta as Laboratory;
        }


        protected override void OnConstructed()
        {
            SetExtData();
        }


        protected override void OnUpdate(float deltaTime)
        {
            // The timer is paused for as long as the building is broken.
            Timer.Pause = IsBroken;

            // A finished timer closes the research without completing the tech; the tech still
            // waits in CurTech for TakeTech.
            if (Timer.Update())
                CompleteResearchImmediately(null, false);
        }


        public ServerData.Building.Laboratory ExtCurrentLevel { get; private set; }
        public ServerData.Building.Laboratory ExtNextLevel { get; private set; }
        

        public ModelTechTree TechTree
        {
            get { return ModelGame.I.TechTree; }
        }


        public bool StartResearch(Tech tech, Transform sender)
        {
            // sender is dereferenced here, so it must not be null. The slot is checked first, so
            // nothing is charged when no builder slot is free.
            if(BuilderSquadController.I.IsFreeSlotAvaliable(sender.gameObject, this, BuilderSquadController.ProcessType.TechLearn))
            {
                var take = ModelGame.I.Warehouse.QueryTakeResources(tech.ResearchPrice, "", sender);
                if(!take.IsCanBeDone)
                    return false;

                // Payment is made before the counter and CurTech change; both false returns leave
                // the laboratory untouched.
                take.Take();
                ModelGame.I.BuildSquadInWork++;

                CurTech = tech;

                var id = Notifications.GetId(Notifications.NotificationIdResearch, this);
                var message = Utils.SafeF(ModelGame.I.ServerData.GetPhrase("NotificationResearch"), new object[] { CurTech.Title });
                Timer.Start(tech.ResearchTime, id, message);

                CommandsStreams.Main.OnNext(new Protocols.Locations.BuildingLaboratoryEvent(this, Protocols.Locations.BuildingLaboratoryEvent.EventTypeE.StartResearch, tech));
                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// Guarded only by CurTech, so each call that gets past the guard decrements
        /// BuildSquadInWork, and the clamp stops it below zero.
        /// </summary>
        void CompleteResearchImmediately(Tuple<Item, int>[] price, bool takeTech)
        {
            if(CurTech == null)
                return;

            Timer.ForceDone();

            ModelGame.I.BuildSquadInWork--;
            if(ModelGame.I.BuildSquadInWork < 0)
                ModelGame.I.BuildSquadInWork = 0;

            // price is null when the timer ran out and holds the resources paid when
            // CompleteResearch bought the finish.
            CommandsStreams.Main.OnNext(new Protocols.Locations.BuildingLaboratoryEvent(this, Protocols.Locations.BuildingLaboratoryEvent.EventTypeE.CompleteResearch, CurTech, price));

            if(takeTech)
                TakeTech(null);
        }


        public bool CompleteResearch()
        {
            // Research that is already done cannot be rushed, so the time price applies only while
            // the timer is still running.
            if(CurTech == null || TechDone)
                return false;

            var take = ModelGame.I.Warehouse.QueryTakeResources(CompleteTechPrice, "", null);
            if(!take.IsCanBeDone)
                return false;
            take.Take();

            CompleteResearchImmediately(take.OriginalTakeTupleArray, true);
            return true;
        }
        

        public void CancelResearch()
        {
            if(CurTech == null)
                return;

            // The decrement is skipped when the research already finished, because finishing
            // already lowered the counter once.
            if(!TechDone && ModelGame.I.BuildSquadInWork > 0)
                ModelGame.I.BuildSquadInWork--;

            Timer.ForceDone();
 
            CurTech = null;
        }


        public void TakeTech(Transform sender)
        {
            if(CurTech == null)
                return;

            // Taking unfinished research closes it first, stopping the timer and lowering the
            // counter.
            if(!TechDone)
                CompleteResearchImmediately(null, false);

            // The tech is marked complete before the message is shown, and the event below carries
            // it through LastTech after CurTech is cleared.
            CurTech.Complete();

            GUIController.I.ShowTechMessage(CurTech, sender == null ? Vector3.zero : GUIController.CalculateScreenPoint(sender.gameObject));

            LastTech = CurTech;
            CurTech = null;

            CommandsStreams.Main.OnNext(new Protocols.Locations.BuildingLaboratoryEvent(this, Protocols.Locations.BuildingLaboratoryEvent.EventTypeE.TakeResearch, LastTech));
        }


        public bool TechDone
        {
            get { return Timer.Done; }
        }

        public Tech CurTech { get; private set; }


        public Tech LastTech { get; private set; }


        public float LastPos { get; set; }


        public void ResetLastLastTech()
        {
            LastTech = null;
        }


        public ITimeEventWithPause Timer { get; private set; }


        public Tuple<Item, int> CompleteTechPrice
        {
            // The remaining time is converted to one item and count, so the price shrinks as the
            // research runs.
            get { return ModelGame.I.GetTimeCostInTimeOrDiamonds(Timer.TimeLeft); }
        }
        


        public static void Write(ModelBuildingLaboratory laboratory, JsonSaver save)
        {
            // -1 stands for no research and makes GetTech find nothing on load.
            save.Add("curTech", laboratory.CurTech == null ? -1 : laboratory.CurTech.Id);
            save.Add("labTimer", laboratory.Timer.GetSerializationString());
        }


        public static void Read(ModelBuildingLaboratory laboratory, Dictionary<string, object> json)
        {
            if(laboratory == null)
                return;

            var curTech = JsonUtils.JsonGetInt("curTech", json);
            var labTimer = JsonUtils.JsonTryGet("labTimer", json, "");

            // If the saved id names no tech, the timer is forced done so no countdown runs without
            // research.
            laboratory.CurTech = laboratory.TechTree.GetTech(curTech);
            if(laboratory.CurTech != null)
                laboratory.Timer.StartFromSerializationString(labTimer);
            else
                laboratory.Timer.ForceDone();
        }


        /// <summary>
        /// Writes an int and then a string, the exact order in which the binary Read takes them
        /// back.
        /// </summary>
        public static void Write(ModelBuildingLaboratory laboratory, BinaryWriter sw)
        {
            sw.Write(laboratory.CurTech == null ? -1 : laboratory.CurTech.Id);
            sw.Write(laboratory.Timer.GetSerializationString());
        }


        public static void Read(ModelBuildingLaboratory laboratory, BinaryReader sr)
        {
            // Both values are read before the null check, so the stream moves past this record
            // even when there is no laboratory to fill.
            var curTech = sr.ReadInt32();
            var labTimer = sr.ReadString();

            if(laboratory == null)
                return;

            laboratory.CurTech = laboratory.TechTree.GetTech(curTech);
            if(laboratory.CurTech != null)
                laboratory.Timer.StartFromSerializationString(labTimer);
            else
                laboratory.Timer.ForceDone();
        }
    }
}
