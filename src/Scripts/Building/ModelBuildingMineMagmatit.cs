/*
 * Models a Magmatit mine driven by MineMagmatit level metadata. SetExtData is the shared step
 * behind both the OnInit and OnConstructed hooks. It stores the current and next MineMagmatit data
 * and, only when a current level exists, recreates the resource-mining model and then the sabotage
 * model. The capacity and income overrides cast each level's data to MineMagmatit to supply
 * per-level values.
 */
using System.Collections.Generic;
using ServerData;
using static ServerData.Building;

namespace Evolution.GameModel
{
    class ModelBuildingMineMagmatit : ModelBuilding
    {
        public ModelBuildingMineMagmatit(BuilderController builder, IEnumerable<BuildingOnLocation> data) : base(BuildingType.MineMagmatit, builder, data)
        {
        }

        /// <summary>
        /// Private lookup of the metadata at Levels[Level]; null when it is not a MineMagmatit.
        /// </summary>
        MineMagmatit Meta
        {
            get { return Levels[Level].Building.Meta as MineMagmatit; }
        }


        protected override void OnInit()
        {
            SetExtData();
        }


        void SetExtData()
        {
            // The next level may be null while the current one is set, and vice versa.
            ExtCurrentLevel = CurrentLevel == null ? null : CurrentLevel.Building.Meta as MineMagmatit;
            ExtNextLevel = NextLevel == null ? null : NextLevel.Building.Meta as MineMagmatit;

            if(ExtCurrentLevel != null)
            {
                // A null ResMining means the mine starts filled to Capacity. Otherwise the current
                // ResAmount is kept, so 250 stored with Capacity going from 300 to 500 passes 250
                // and 500.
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


        protected override int LevelCapacity(BuildingOnLocation data)
        {
            // A hard cast, so non-MineMagmatit metadata raises InvalidCastException here.
            return ((MineMagmatit)data.Building.Meta).Capacity;
        }


        protected override int LevelIncomeResourcePerHour(BuildingOnLocation data)
        {
            return ((MineMagmatit)data.Building.Meta).IncomeResourcePerHour;
        }
        public MineMagmatit ExtCurrentLevel { get; private set; }
        public MineMagmatit ExtNextLevel { get; private set; }
    }
}
