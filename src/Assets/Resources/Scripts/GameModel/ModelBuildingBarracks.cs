/*
 * Builds a flat list of recruitable units from the metadata of every barracks level, pairing each
 * ally with the level's building and the upgrade price of the rank whose Order is 0. The list is
 * rebuilt on both init and construction. Within each level, allies the player already owns are
 * sorted ahead of the others.
 */
using UnityEngine;
using System.Collections;
using ServerData;
using System.Collections.Generic;
using System;
using Evolution.GameModel;
using Evolution.GameModel.Technologies;

namespace Evolution.GameModel
{
    class ModelBuildingBarracks : ModelBuilding
    {
        public class BarracksUnit
        {
            public ServerData.Building.Barracks.Ally Unit;            
            public ServerData.Building BarrackBuildingRequrement;
            public List<Tuple<Item, int>> ResourseUpgradeRequrement = new List<Tuple<Item,int>>();
        }
        public List<BarracksUnit> Units = new List<BarracksUnit>();

        public ModelBuildingBarracks(BuilderController builder, IEnumerable<BuildingOnLocation> data) :
            base(BuildingType.Barraks, builder, data)
        {
        }

        protected override void OnInit()
        {            
            SetExtData();
        }

        /// <summary>
        /// Comparison for List.Sort: if only a is owned it returns -1, so a goes first; if only b
        /// is owned it returns 1; if both or neither are owned it returns 0.
        /// </summary>
        int LevelAllysSort(ServerData.Building.Barracks.Ally a, ServerData.Building.Barracks.Ally b)
        {
            bool aOwned = false;
            bool bOwned = false;
            foreach (ModelUnit unit in ModelGame.I.Allies.Units)
            {
                if (a.Unit.Id == unit.Id)
                {
                    aOwned = true;
                }
                if (b.Unit.Id == unit.Id)
                {
                    bOwned = true;
                }
            }

            if (aOwned == bOwned)
            {
                return 0;
            }
            return aOwned ? -1 : 1;
        }

        private void SetExtData()
        {
            // Null when there is no current level, or when its Meta is not barracks data.
            ExtCurrentLevel = CurrentLevel == null ? null : (CurrentLevel.Building.Meta as ServerData.Building.Barracks);

            // Cleared first so repeated calls do not duplicate entries.
            Units.Clear();
            foreach (var l in Levels)
            {                
                ServerData.Building.Barracks l_barracks = (ServerData.Building.Barracks)l.Value.Building.Meta;
                // Sorts the level's own Allys list in place.
                l_barracks.Allys.Sort(LevelAllysSort);
                foreach (var ally in l_barracks.Allys)
                {
                    BarracksUnit unit = new BarracksUnit();
                    unit.Unit = ally;
                    unit.BarrackBuildingRequrement = l.Value.Building;
                    foreach (var rank in ModelGame.I.ServerData.PlayerRanks)
                    {
                        // Only the first rank found with Order 0 supplies the price. If there is
                        // none, the requirement list stays empty.
                        if (rank.Value.Order == 0)
                        {
                            unit.ResourseUpgradeRequrement.AddRange(rank.Value.UpgradePrice);
                            break;
                        }
                    }
                    
                    Units.Add(unit);
                }                 
            }            
        }

        protected override void OnConstructed()
        {
            SetExtData();
        }

        public ServerData.Building.Barracks ExtCurrentLevel { get; private set; }
    }
}
