/*
 * Models a mine building whose settings come from Mine metadata. Both the OnInit and OnConstructed
 * hooks call SetExtData. It caches the current and next level's Mine data and, when a current
 * level exists, rebuilds the resource-mining and sabotage models. The capacity and hourly-income
 * overrides read the same metadata from whatever level data the base passes in.
 */
using System.Collections.Generic;
using ServerData;
using static ServerData.Building;

namespace Evolution.GameModel
{
    class ModelBuildingMine : ModelBuilding
    {
        public ModelBuildingMine(BuilderController builder, IEnumerable<BuildingOnLocation> data) : base(BuildingType.Mine, builder, data)
        {
        }
        

        /// <summary>
        /// Reads the metadata at index Level in Levels; the as cast yields null when that entry is
        /// not a Mine.
        /// </summary>
        public Mine Meta
        {
            get { return Levels[Level].Building.Meta as Mine; }
        }

        protected override void OnInit()
        {
            SetExtData();
        }


        /// <summary>
        /// Either level is null when the base has none, and the as cast also gives null for
        /// non-Mine metadata.
        /// </summary>
        void SetExtData()
        {
            ExtCurrentLevel = CurrentLevel == null ? null : CurrentLevel.Building.Meta as Mine;
            ExtNextLevel = NextLevel == null ? null : NextLevel.Building.Meta as Mine;

            if(ExtCurrentLevel != null)
            {
                // On the first call ResMining is null, so storage starts full at Capacity. Later
                // calls keep the stored ResAmount: with 120 stored and a new capacity of 800, this
                // passes 120 and 800.
                CreateResMining(ExtCurrentLevel.IncomeResourcePerHour, ResMining == null ? ExtCurrentLevel.Capacity : ResMining.ResAmount, ExtCurrentLevel.Resource, ExtCurrentLevel.Capacity);
                CreateSabotageModel();
            }
        }


        protected override void OnConstructed()
        {
            SetExtData();
        }


        public override Item GeneratedResource
        {
            get { return Meta.Resource; }
        }


        /// <summary>
        /// The direct cast throws InvalidCastException when the data's metadata is not a Mine,
        /// unlike the as-based lookups above.
        /// </summary>
        protected override int LevelCapacity(BuildingOnLocation data)
        {
            return ((Mine)data.Building.Meta).Capacity;
        }


        protected override int LevelIncomeResourcePerHour(BuildingOnLocation data)
        {
            return ((Mine)data.Building.Meta).IncomeResourcePerHour;
        }

        public Mine ExtCurrentLevel { get; private set; }
        public Mine ExtNextLevel { get; private set; }
    }
}
