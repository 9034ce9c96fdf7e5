/*
 * Model for a resource storage building. It keeps its current and next level metadata, and when
 * construction completes it tells the warehouse counter of each resource it stores to recompute
 * its maximum.
 */
using Assets.Plugins.Common;
using Assets.Plugins.GameModel;
using ServerData;
using static ServerData.Building;
using UnityEngine;

namespace Evolution.GameModel {
    class ModelBuildingResourceStorage : ModelBuilding {
        public ModelBuildingResourceStorage(BuilderController builder, System.Collections.Generic.IEnumerable<BuildingOnLocation> data)
            : base(BuildingType.ResourceStorage, builder, data) {}

        /// <summary>
        /// Indexes Levels directly by Level instead of going through CurrentLevel.
        /// </summary>
        public ResourceStorage Meta {
            get { return Levels[Level].Building.Meta as ResourceStorage; }
        }

        protected override void OnInit() {
            SetExtData();
        }

        void SetExtData() {
            ExtCurrentLevel = CurrentLevel == null ? null : CurrentLevel.Building.Meta as ResourceStorage;
            ExtNextLevel = NextLevel == null ? null : NextLevel.Building.Meta as ResourceStorage;
        }

        protected override void OnConstructed() {
            SetExtData();
            // Only resources that the warehouse can resolve to a countable are refreshed. Others
            // are skipped.
            foreach (var res in ExtCurrentLevel.Resources) {
                var countable = ModelGame.I.Warehouse.GetCountableByType(res.Resource.Type);
                if (countable != null) {
                    countable.Count.UpdateMax();
                }
            }
        }

        /// <summary>
        /// Returns the largest capacity for this resource over every level of the building. For
        /// example, capacities of 100, 250 and 400 give 400.
        /// </summary>
        public int GetMaxCapacityForResource(ResourceStorage.StorageResource res) {
            int c = 0;
            foreach (var data in Levels.Values) {
                c = Mathf.Max(c, ((ResourceStorage) data.Building.Meta).Resources.Find(x => x.Resource.Id == res.Resource.Id).Capacity);
            }
            return c;
        }

        public ResourceStorage ExtCurrentLevel { get; private set; }
        public ResourceStorage ExtNextLevel { get; private set; }
    }
}
