/*
 * Holds a trash point placed on a random tile of a named zone, with its completion and
 * drop-spawned state. It stays unavailable while a living unit group guards the zone, and
 * OnUnitDead rechecks that condition. Completing it publishes a TrashPointComplete event on
 * CommandsStreams.Main. Write and Read persist the two flags, and Read places a drop that was
 * earned but not spawned.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Evolution.Protocols.Locations;
using ServerData;

namespace Evolution.GameModel.LocationExplorer
{
    public class TrashGamePoint
    {
        TrashPoint _data;
        public readonly string ZoneName;
        public readonly LocationExplorer Owner;
        public readonly Tuple<int, int> Coord;

        /// <summary>
        /// If the zone has no mask, Coord stays null. Availability is computed after ZoneName is
        /// set because the check reads it.
        /// </summary>
        public TrashGamePoint(LocationExplorer owner, TrashPoint data, string zone, TrashPointsLink.RotateE rotate)
        {
            Owner = owner;
            _data = data;
            ZoneName = zone;
            Rotate = rotate;
            var zoneMask = Owner.Location.GetZoneMaskByName(zone);
            if (zoneMask != null)
                Coord = zoneMask.GetRandomTile();
            Available = CheckUnitsCondition();
            IsCompleted = false;
            IsDropSpawned = false;
        }

        /// <summary>
        /// Later calls return early, so the completion event fires once.
        /// </summary>
        public void Complete()
        {
            if (IsCompleted)
                return;
            IsCompleted = true;
            CommandsStreams.Main.OnNext(new LocationExplorerEvent(Owner, LocationExplorerEvent.EventTypeE.TrashPointComplete, this));
        }

        public bool IsCompleted { get; private set; }

        /// <summary>
        /// Marking the drop as spawned before the null check makes any later call a no-op, even
        /// when no drop was given.
        /// </summary>
        internal void SpawnDrop(Tuple<int, int> coord, Tuple<Item, int>[] drop)
        {
            if (IsDropSpawned)
                return;
            IsDropSpawned = true;
            if (drop != null)
                Owner.Location.SpawnDrop(drop, coord, BonusGenerator.DropTypeE.AutoTake);
        }

        public bool IsDropSpawned { get; private set; }

        bool CheckUnitsCondition()
        {
            foreach (var unit in Owner.Location.UnitGroups)
            {
                if (!unit.IsDead && unit.GuardPoints.Length > 0 && Array.FindIndex(unit.GuardPoints, item => item == ZoneName) != -1)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The passed list is ignored. The check scans the owner's current unit groups, and
        /// availability only changes from false to true.
        /// </summary>
        internal void OnUnitDead(List<ModelLocation.UnitGroupData> units)
        {
            if (!Available && CheckUnitsCondition())
                Show();
        }

        void Show()
        {
            if (Available)
                return;
            Available = true;
        }

        public bool Available { get; private set; }
        public TrashPoint Data { get { return _data; } }
        public Bonus Drop { get { return _data.Drop; } }
        public string Image { get { return _data.Image; } }
        public string Sound { get { return _data.Sound; } }
        public TrashPointsLink.RotateE Rotate { get; private set; }

        public static void Write(JsonSaver save, TrashGamePoint model)
        {
            save.Add("completed", model.IsCompleted);
            save.Add("dropSpawned", model.IsDropSpawned);
        }

        /// <summary>
        /// dropSpawned falls back to completed when the key is absent. A completed point saved with
        /// dropSpawned=false gets its bonus drop spawned at Coord during loading.
        /// </summary>
        public static void Read(System.Collections.Generic.Dictionary<string, object> json, TrashGamePoint model)
        {
            bool completed = JsonUtils.JsonGetBool("completed", json);
            bool dropSpawned = JsonUtils.JsonGetBool("dropSpawned", json, completed);
            model.IsCompleted = completed;
            model.IsDropSpawned = dropSpawned;
            if (completed && !dropSpawned)
                model.SpawnDrop(model.Coord, model.Owner.Location.GetBonusDrop(model.Drop, false));
        }
    }
}
