/*
 * Models the airport building, which keeps a list of helicopters from server data that can be
 * bought, selected and saved. Whenever the building initializes or gains a level, the list is
 * rebuilt in Order with every Buyed flag reset, and the first entry is bought and selected.
 * Purchases and selection are announced as ModelBuildingAirportEvent commands on
 * CommandsStreams.Main. Write and Read store and restore the selection, the last product and the
 * Buyed flags as JSON. Read sets flags on the current list, so a rebuild after it replaces them.
 */
namespace Evolution.GameModel
{
	using System;
    using System.Collections;
    using System.Collections.Generic;
	using ObjectNs = UnityEngine.Object;
	using Random = UnityEngine.Random;
    using UnityEngine;
	using Evolution.GameModel.Technologies;
	using Evolution.Protocols;
	using Evolution.Protocols.Locations;
	using ServerData;
  	using Assets.Plugins.Common;
	using Assets.Plugins.GameModel;
	using Assets.Plugins.TimeEvents;

    /// <summary>
    /// Command published on CommandsStreams.Main for a helicopter change; it carries the helicopter
    /// and the kind of change.
    /// </summary>
    sealed class ModelBuildingAirportEvent : Command
	{
        public readonly ModelBuildingAirport.Helicopter Model;
        public readonly EventTypeE EventType;

        internal ModelBuildingAirportEvent( 
                    ModelBuildingAirport.Helicopter model
                  , EventTypeE eventType)
        {
            this.Model = model;
            this.EventType = eventType;
        }

        public enum EventTypeE
        {
            Buyed,
            Select,
            PlanAppear,
        }
	}

    class ModelBuildingAirport : ModelBuilding
    {
        internal class Helicopter
        {
            public readonly Helicopters Data;
            public Helicopter(Helicopters data, bool buyed)
            {
                this.Data = data;
                this.Buyed = buyed;
            }

            public bool Buyed { get; set; }

            public bool IsAvailable
            {
                get
                {
                    // A helicopter with no required technology is available. Otherwise the
                    // technology must exist in the tech tree and be completed.
                    if (this.Data.NeedTech != null)
                    {
                        var tech = ModelGame.I.TechTree.GetTech(this.Data.NeedTech.Id);
                        if (tech == null)
                            return false;

                        return tech.Completed;
                    }

                    return true;
                }
            }
        }

        public ModelBuildingAirport(BuilderController builder, IEnumerable<BuildingOnLocation> data)
            : base(BuildingType.Airport, builder, data)
        {
        }

        protected override void OnInit()
        {
            this.SetExtData(constructed: false);
        }

        private void SetExtData(bool constructed)
        {
            // Null when nothing is built or the level's meta is not airport data.
            this.ExtCurrentLevel = this.CurrentLevel == null ? null : this.CurrentLevel.Building.Meta as ServerData.Building.Airport;

            this._helicopterList.Clear();

            // Helicopter objects are created anew on each call, so references held from before no
            // longer match GetHelicopter results.
            foreach (var pair in ModelGame.I.ServerData.Helicopters)
            {
                this._helicopterList.Add(new Helicopter(pair.Value, false));
            }

            // Sorted ascending by Order; the first becomes current and counts as bought, so one
            // helicopter is owned from the start.
            this._helicopterList.Sort((a, b) => a.Data.Order.CompareTo(b.Data.Order));

            this.CurrentHelicopter = this._helicopterList.Count <= 0 ? null : this._helicopterList[0];

            if (this.CurrentHelicopter != null)
                this.CurrentHelicopter.Buyed = true;
        }

        protected override void OnConstructed()
        {
            SetExtData(constructed: true);
        }

        public ServerData.Building.Airport ExtCurrentLevel { get; private set; }

        readonly List<Helicopter> _helicopterList = new List<Helicopter>();

        public Helicopter GetHelicopter(int id)
        {
            foreach (var helicopter in this._helicopterList)
                if (helicopter.Data.Id == id)
                    return helicopter;

            return null;
        }

        public bool BuyHelicopter(ModelBuildingAirport.Helicopter helicopter, Transform sender)
        {
            // Refuses a helicopter already owned. Otherwise the full price must be affordable; it
            // is taken and a Buyed event follows.
            if (helicopter.Buyed)
                return false;

            var transaction = ModelGame.I.Warehouse.QueryTakeResources(helicopter.Data.Price, string.Empty, null);

            if (!transaction.IsCanBeDone)
                return false;

            transaction.Take();
            helicopter.Buyed = true;

            CommandsStreams.Main.OnNext(new ModelBuildingAirportEvent(helicopter, ModelBuildingAirportEvent.EventTypeE.Buyed));
            return true;
        }

        public void SetCurrentHelicopter(Helicopter helicopter)
        {
            // Selecting the current helicopter again does nothing and sends no event.
            if (this.CurrentHelicopter == helicopter)
                return;

            this.CurrentHelicopter = helicopter;
            CommandsStreams.Main.OnNext(new ModelBuildingAirportEvent(helicopter, ModelBuildingAirportEvent.EventTypeE.Select));
        }

        /// <summary>
        /// Built by MakeList on each read, with IsAvailable as the filter.
        /// </summary>
        public List<Helicopter> HelicopterList { get { return this._helicopterList.MakeList(x => x.IsAvailable); } }
        public Helicopter CurrentHelicopter { get; private set; }

        public void ResetLastProduct()
        {
            this.LastProduct = null;
        }

        public Helicopter LastProduct { get; set; }

        #region Serialization
        /// <summary>
        /// A missing current helicopter or last product is saved as -1. Each helicopter in the list
        /// is written with its id and Buyed flag.
        /// </summary>
        public static void Write(ModelBuildingAirport model, JsonSaver save)
        {
            save.Add("currentHelicopter", model.CurrentHelicopter == null ? -1 : model.CurrentHelicopter.Data.Id);
            save.Add("lastProduct", model.LastProduct == null ? -1 : model.LastProduct.Data.Id);
            var list = save.AddList("heliList");

            foreach (var heli in model._helicopterList)
            {
                var g = list.AddListElement();
                g.Add("id", heli.Data.Id);
                g.Add("buyed", heli.Buyed);
            }
        }

        /// <summary>
        /// A null model is ignored. An unknown or -1 current id falls back to the first helicopter,
        /// or to null for an empty list; an unknown last product id leaves it null.
        /// </summary>
        public static void Read(ModelBuildingAirport model, Dictionary<string, object> json)
        {
            if (model != null)
            {
                var currentHeliId = JsonUtils.JsonGetInt("currentHelicopter", json, -1);
                var lastProductHeliId = JsonUtils.JsonGetInt("lastProduct", json, -1);
                model.CurrentHelicopter = model.GetHelicopter(currentHeliId);

                if (model.CurrentHelicopter == null)
                    model.CurrentHelicopter = model._helicopterList.Count <= 0 ? null : model._helicopterList[0];

                model.LastProduct = model.GetHelicopter(lastProductHeliId);

                var list = JsonUtils.GetList(json, "heliList");
                if (list != null)
                {
                    // Each entry must be a Dictionary<string, object>, or the foreach cast throws.
                    // Entries whose id matches no helicopter are skipped, and a missing buyed flag
                    // reads as false.
                    foreach (Dictionary<string, object> heliInfo in list)
                    {
                        var id = JsonUtils.JsonGetInt("id", heliInfo);
                        var buyed = JsonUtils.JsonGetBool("buyed", heliInfo, false);
                        var heli = model.GetHelicopter(id);

                        if (heli != null)
                            heli.Buyed = buyed;
                    }
                }
            }
        }
        #endregion
    }
}
