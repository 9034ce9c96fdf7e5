/*
 * Runs one ally rank training at a time in a shooting-range building, over the shared ally unit
 * list. StartTrain needs a free builder slot and a next rank for the unit, pays the rank price,
 * stores the unit as TrainUnit and starts a pausable timer. OnUpdate closes training when the
 * timer ends, and TakeUnit raises the rank and moves the unit to LastTrainUnit. Unlike the factory
 * and laboratory, cancelling also publishes an event. Both unit references are saved by Id and
 * looked up again in the ally list on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Common;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using Yarx.Collections;
using Assets.Plugins.GameModel;
using Assets.Plugins.TimeEvents;
using static ServerData.Building;

namespace Evolution.GameModel
{
    class ModelBuildingPolygon : ModelBuilding
    {
        public ModelBuildingPolygon(BuilderController builder, IEnumerable<BuildingOnLocation> data) : base(BuildingType.Polygon, builder, data)
        {
            Timer = Assets.Plugins.TimeEvents.Main.CreateNonInternetTimeEventWithPause();
        }


        protected override void OnInit()
        {
            SetExtData();
        }


        protected override void OnIncreaseGameTime(Protocols.IncreaseGameTime msg)
        {
            base.OnIncreaseGameTime(msg);
            // Game time is passed to the timer in whole seconds; for example, 59.9 seconds becomes
            // 59.
            Timer.EatTime(new TimeSpan(0, 0, (int)msg.AddTime.TotalSeconds));
        }


        void SetExtData()
        {
            ExtCurrentLevel = CurrentLevel == null ? null : CurrentLevel.Building.Meta as ShootingRange;
            ExtNextLevel = NextLevel == null ? null : NextLevel.Building.Meta as ShootingRange;
        }


        protected override void OnConstructed()
        {
            SetExtData();
        }


        protected override void OnUpdate(float deltaTime)
        {
            // A broken building pauses training, and repairing it resumes the training.
            Timer.Pause = IsBroken;

            // When the timer ends, training is closed without raising the rank; the unit waits in
            // TrainUnit for TakeUnit.
            if (Timer.Update())
                CompleteTrainImmediately(null, false);
        }


        public ShootingRange ExtCurrentLevel { get; private set; }
        public ShootingRange ExtNextLevel { get; private set; }


        public ModelUnit GetUnit(int id)
        {
            // Find returns null when no unit has the id, which is how the -1 written for no unit
            // turns back into null on load.
            return Units.Find(item => item.Id == id);
        }


        public List<ModelUnit> Units
        {
            // The list is read from ModelGame.I each time, so lookups always see the current
            // allies.
            get { return ModelGame.I.Allies.UnitsList; }
        }


        public bool StartTrain(ModelUnit unit, Transform sender)
        {
            // sender is dereferenced here, so it must not be null.
            if(BuilderSquadController.I.IsFreeSlotAvaliable(sender.gameObject, this, BuilderSquadController.ProcessType.AllyTraining))
            {
                var nextRank = unit.GetNextRank();
                // A unit with no next rank cannot train, and the call returns before anything is
                // charged.
                if(nextRank == null)
                    return false;

                var take = ModelGame.I.Warehouse.QueryTakeResources(unit.GetUpgradeRankPrice(nextRank), "", sender);
                if(!take.IsCanBeDone)
                    return false;

                take.Take();

                ModelGame.I.BuildSquadInWork++;

                TrainUnit = unit;

                var time = unit.GetUpgradeRankTime(nextRank);
                var id = Notifications.GetId(Notifications.NotificationIdTrain, this);
                var message = Utils.SafeF(ModelGame.I.ServerData.GetPhrase("NotificationTrain"), new object[] { TrainUnit.Title });
                Timer.Start(time, id, message);

                // The start event carries the resources actually taken, unlike the factory and
                // laboratory start events.
                CommandsStreams.Main.OnNext(new Protocols.Locations.BuildingPolygonEvent(this, Protocols.Locations.BuildingPolygonEvent.EventTypeE.StartTrain, unit, take.OriginalTakeTupleArray));
                return true;
            }
            else
                return false;
        }


        void CompleteTrainImmediately(Tuple<Item, int>[] price, bool takeUnit)
        {
            if(TrainUnit == null)
                return;

            Timer.ForceDone();

            // Each call that gets past the TrainUnit guard decrements the shared counter, and the
            // clamp keeps it at zero or above.
            ModelGame.I.BuildSquadInWork--;
            if(ModelGame.I.BuildSquadInWork < 0)
                ModelGame.I.BuildSquadInWork = 0;

            CommandsStreams.Main.OnNext(new Protocols.Locations.BuildingPolygonEvent(this, Protocols.Locations.BuildingPolygonEvent.EventTypeE.TrainComplete, TrainUnit, price));

            if(takeUnit)
                TakeUnit(null);
        }


        public bool CompleteTrain()
        {
            // Finished training cannot be rushed; a running job is charged the price for its
            // remaining time.
            if(TrainUnit == null || TrainDone)
                return false;

            var take = ModelGame.I.Warehouse.QueryTakeResources(CompleteTrainPrice, "", null);
            if(!take.IsCanBeDone)
                return false;
            take.Take();

            CompleteTrainImmediately(take.OriginalTakeTupleArray, true);
            return true;
        }
        

        public void CancelTrain()
        {
            if(TrainUnit == null)
                return;

            // Training that already finished has already lowered the counter, so only unfinished
            // training decrements it here.
            if(!TrainDone && ModelGame.I.BuildSquadInWork > 0)
                ModelGame.I.BuildSquadInWork--;

            Timer.ForceDone();
 
            // The unit is copied before TrainUnit is cleared, so the TrainCancel event still names
            // it.
            var sendUnit = TrainUnit;
            TrainUnit = null;

            CommandsStreams.Main.OnNext(new Protocols.Locations.BuildingPolygonEvent(this, Protocols.Locations.BuildingPolygonEvent.EventTypeE.TrainCancel, sendUnit));
        }


        public void TakeUnit(Transform sender)
        {
            if(TrainUnit == null)
                return;

            // Taking unfinished training closes it first, which stops the timer and lowers the
            // counter.
            if(!TrainDone)
                CompleteTrainImmediately(null, false);

            // The next rank is checked again when the unit is taken; if there is none, no rank is
            // applied, but the unit still becomes LastTrainUnit and the event is sent.
            var nextRank = TrainUnit.GetNextRank();
            if(nextRank != null)
                TrainUnit.UpgradeRank(nextRank, sender == null ? null : sender.gameObject, false);

            LastTrainUnit = TrainUnit;
            TrainUnit = null;

            CommandsStreams.Main.OnNext(new Protocols.Locations.BuildingPolygonEvent(this, Protocols.Locations.BuildingPolygonEvent.EventTypeE.UnitTake, LastTrainUnit));
        }


        public bool TrainDone
        {
            get { return Timer.Done; }
        }

        public ModelUnit TrainUnit { get; private set; }
        public ModelUnit LastTrainUnit { get; set; }


        public void ResetLastTrainUnit()
        {
            LastTrainUnit = null;
        }


        public ITimeEventWithPause Timer { get; private set; }


        public Tuple<Item, int> CompleteTrainPrice
        {
            // The remaining time is priced as one item and count, so the cost falls as training
            // goes on.
            get { return ModelGame.I.GetTimeCostInTimeOrDiamonds(Timer.TimeLeft); }
        }
        
        


        public static void Write(ModelBuildingPolygon polygon, JsonSaver save)
        {
            // -1 marks no unit, and GetUnit resolves it back to null on load.
            save.Add("trainUnit", polygon.TrainUnit == null ? -1 : polygon.TrainUnit.Id);
            save.Add("lastUnit", polygon.LastTrainUnit == null ? -1 : polygon.LastTrainUnit.Id);
            save.Add("trainTimer", polygon.Timer.GetSerializationString());
        }


        public static void Read(ModelBuildingPolygon polygon, Dictionary<string, object> json)
        {
            if(polygon == null)
                return;

            var trainUnit = JsonUtils.JsonGetInt("trainUnit", json);
            var lastUnit = JsonUtils.JsonGetInt("lastUnit", json, -1);
            var trainTimer = JsonUtils.JsonTryGet("trainTimer", json, "");

            polygon.TrainUnit = polygon.GetUnit(trainUnit);
            polygon.LastTrainUnit = polygon.GetUnit(lastUnit);
            // With no unit to train, the timer is forced done instead of being restored from the
            // saved string.
            if(polygon.TrainUnit != null)
                polygon.Timer.StartFromSerializationString(trainTimer);
            else
                polygon.Timer.ForceDone();
        }
    }
}
