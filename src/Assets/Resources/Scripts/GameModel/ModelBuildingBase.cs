/*
 * Models the main building, whose level metadata is cast to the base building type and drives
 * resource mining. OnInit and OnConstructed both refresh the cached current and next level
 * metadata and rebuild mining. The capacity and income overrides read the same metadata for
 * whichever level data they are given.
 */
using UnityEngine;
using System.Collections;
using ServerData;
using Assets.Plugins.Common;

namespace Evolution.GameModel
{
    class ModelBuildingBase : ModelBuilding
    {
        public ModelBuildingBase(BuilderController builder, System.Collections.Generic.IEnumerable<BuildingOnLocation> levelsData) :
            base(BuildingType.Main, builder, levelsData)
        {
		}

        public ServerData.Building.Base Meta { get { return Levels[Level].Building.Meta as ServerData.Building.Base; } }

		protected override void OnInit()
		{
			SetExtData();
		}

		private void SetExtData()
		{
			// Either value is null when its level does not exist; mining is set up only if the
			// current level exists.
			ExtCurrentLevel = CurrentLevel == null ? null : CurrentLevel.Building.Meta as ServerData.Building.Base;
			ExtNextLevel = NextLevel == null ? null : NextLevel.Building.Meta as ServerData.Building.Base;

            if (ExtCurrentLevel != null)
            {
                // On first setup mining starts full at the level's capacity. Later, the stored
                // amount is passed on unchanged, while rate, resource and capacity come from the
                // current level.
                CreateResMining(ExtCurrentLevel.IncomeResourcePerHour, ResMining == null ? ExtCurrentLevel.Capacity : ResMining.ResAmount, ExtCurrentLevel.Resource, ExtCurrentLevel.Capacity);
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
            return (data.Building.Meta as ServerData.Building.Base).Capacity;
        }

        protected override int LevelIncomeResourcePerHour(BuildingOnLocation data)
        {
            return (data.Building.Meta as ServerData.Building.Base).IncomeResourcePerHour;
        }

		public ServerData.Building.Base ExtCurrentLevel { get; private set; }
		public ServerData.Building.Base ExtNextLevel { get; private set; }		
	}
}
