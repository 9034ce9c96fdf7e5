/*
 * Models a Kristalit mine from MineKristalit level metadata. OnInit and OnConstructed both run
 * SetExtData. It refreshes the cached current and next MineKristalit entries and, when a current
 * level is present, recreates the resource-mining model from its income, resource and capacity,
 * then the sabotage model. GeneratedResource uses the entry at Levels[Level], while the capacity
 * and income overrides cast whichever level data they receive.
 */
using System.Collections.Generic;
using Assets.Plugins;
using ServerData;
using static ServerData.Building;

namespace Evolution.GameModel
{
    class ModelBuildingMineKristalit : ModelBuilding
    {
        public ModelBuildingMineKristalit(BuilderController builder, IEnumerable<BuildingOnLocation> data) : base(BuildingType.MineKristalit, builder, data)
        {
        }


        /// <summary>
        /// Indexes Levels by Level; the result is null if that level's metadata is not a
        /// MineKristalit.
        /// </summary>
        internal MineKristalit Meta
        {
            get { return Levels[Level].Building.Meta as MineKristalit; }
        }


        protected override void OnInit()
        {
            SetExtData();
        }


        /// <summary>
        /// Runs again from OnConstructed, so the cached levels and the mining model pick up the
        /// level now current.
        /// </summary>
        void SetExtData()
        {
            ExtCurrentLevel = CurrentLevel == null ? null : CurrentLevel.Building.Meta as MineKristalit;
            ExtNextLevel = NextLevel == null ? null : NextLevel.Building.Meta as MineKristalit;

            if(ExtCurrentLevel != null)
            {
                // The starting amount is full Capacity only while ResMining is still null. After
                // that the existing ResAmount carries over, for example 40 stored stays 40 even if
                // Capacity rises to 600.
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
        /// Unlike Meta, this cast throws instead of returning null when the metadata is a different
        /// type.
        /// </summary>
        protected override int LevelCapacity(BuildingOnLocation data)
        {
            return ((MineKristalit)data.Building.Meta).Capacity;
        }


        protected override int LevelIncomeResourcePerHour(BuildingOnLocation data)
        {
            return ((MineKristalit)data.Building.Meta).IncomeResourcePerHour;
        }
        public MineKristalit ExtCurrentLevel { get; private set; }
        public MineKristalit ExtNextLevel { get; private set; }
    }
}
