/*
 * Tracks a hack-minigame or puzzle point placed on a random tile of a named zone in the explorer's
 * location, together with its progress: completed, hints used and drop spawned. Whether it can be
 * seen and whether it can be played both depend on living unit groups that list its zone name, and
 * OnUnitDead rechecks both after a group dies. Each state change publishes a LocationExplorerEvent
 * on CommandsStreams.Main. Write and Read persist progress, and Read spawns a drop that was earned
 * but never placed.
 */
using System;
using Assets.Plugins.Common;
using Evolution.GameModel.Quests;
using Evolution.Protocols;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;

namespace Evolution.GameModel.LocationExplorer
{
    public class GamePoint
    {
        public readonly LocationExplorer Owner;
        public readonly int Id;
        public readonly int LocationId;
        public readonly Bonus Drop;
        public readonly string ZoneName;

        /// <summary>
        /// Only one of HackGame and Puzzle is set, by the public constructor that matches the point
        /// kind; the other stays null and decides which price branch applies.
        /// </summary>
        public readonly MinigamePoint HackGame;
        public readonly PuzzlePoint Puzzle;

        /// <summary>
        /// ZoneName and Owner are assigned before the checks because both checks read them. If the
        /// zone has no mask, BaseCoord stays null.
        /// </summary>
        GamePoint(LocationExplorer owner, int id, Bonus drop, string zoneName, int locationId)
        {
            Owner = owner;
            Id = id;
            LocationId = locationId;
            Drop = drop;
            ZoneName = zoneName;

            var zoneMask = Owner.Location.GetZoneMaskByName(zoneName, locationId);
            if (zoneMask != null)
                BaseCoord = zoneMask.GetRandomTile();
            IsCompleted = false;
            IsDropSpawned = false;
            // A point starts hidden while any living unit group lists this zone in UnitsDrop.
            IsVisible = CheckUnitsDependenses();
            // A point starts unavailable while any living unit group guards this zone.
            Available = CheckUnitConditions();
            HintUseCount = 0;
        }

        public GamePoint(LocationExplorer owner, MinigamePoint data, int locationId)
            : this(owner, data.Minigame.Id, data.Minigame.Drop, data.ZoneName, locationId)
        {
            HackGame = data;
        }

        public GamePoint(LocationExplorer owner, PuzzlePoint data, int locationId)
            : this(owner, data.PuzzleGame.Id, data.PuzzleGame.Drop, data.ZoneName, locationId)
        {
            Puzzle = data;
        }

        /// <summary>
        /// Puzzles and points of neither kind have no start price. Hack games pay the first entry
        /// of the server MiniGameStartPrice setting, wrapped as a one-element array.
        /// </summary>
        public Tuple<Item, int>[] StartPrice
        {
            get
            {
                if (Puzzle != null)
                    return null;
                if (HackGame != null)
                {
                    var price = ModelGame.I.ServerData.Settings.MiniGameStartPrice[0];
                    return new[] {new Tuple<Item, int>(price.Item, price.Count)};
                }
                return null;
            }
        }

        public void Start()
        {
            CommandsStreams.Main.OnNext(new LocationExplorerEvent(Owner, LocationExplorerEvent.EventTypeE.GamePointStart, this));
        }

        /// <summary>
        /// Repeated calls do nothing, so the completion event is published at most once per point.
        /// </summary>
        public void Complete(bool forMoney = false)
        {
            if (IsCompleted)
                return;
            IsCompleted = true;
            CommandsStreams.Main.OnNext(new LocationExplorerEvent(Owner, LocationExplorerEvent.EventTypeE.GamePointComplete, this));
        }

        public Tuple<Item, int>[] CompletePrice
        {
            get
            {
                if (Puzzle != null)
                    return null;
                if (HackGame != null)
                {
                    var price = ModelGame.I.ServerData.Settings.MiniGameStartPrice[0];
                    return new[] {new Tuple<Item, int>(price.Item, price.Count)};
                }
                return null;
            }
        }

        /// <summary>
        /// Only puzzles have a hint price: PuzzleHelpPrice counted in the diamond item from the
        /// warehouse.
        /// </summary>
        public Tuple<Item, int>[] HintPrice
        {
            get
            {
                if (Puzzle != null)
                    return new[] { new Tuple<Item, int>(ModelGame.I.Warehouse.GetCountableByType(Item.TypeE.Diamond).Item, ModelGame.I.ServerData.Settings.PuzzleHelpPrice) };
                if (HackGame != null)
                    return null;
                return null;
            }
        }
        /// <summary>
        /// Resources are taken and the hint is counted only when the warehouse query reports the
        /// take can be done. Otherwise nothing changes and false is returned.
        /// </summary>
        public bool BuyHint(Transform sender)
        {
            var tt = ModelGame.I.Warehouse.QueryTakeResources(HintPrice, "dontWait", sender);
            if (tt.IsCanBeDone)
            {
                tt.Take();
                HintUseCount++;
                CommandsStreams.Main.OnNext(new LocationExplorerEvent(Owner, LocationExplorerEvent.EventTypeE.GamePointBuyHint, this));
                return true;
            }
            return false;
        }
        public bool IsCompleted { get; private set; }

        bool CheckUnitsDependenses()
        {
            foreach (var unit in Owner.Location.UnitGroups)
            {
                if (!unit.IsDead && DependsFromUnit(unit))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// This is true when the zone name appears in the group's UnitsDrop list. An empty list
        /// never matches.
        /// </summary>
        internal bool DependsFromUnit(ModelLocation.UnitGroupData unit)
        {
            if (unit.UnitsDrop.Length > 0 && Array.FindIndex(unit.UnitsDrop, item => item == ZoneName) != -1)
                return true;
            return false;
        }

        bool CheckUnitConditions()
        {
            foreach (var unit in Owner.Location.UnitGroups)
            {
                if (!unit.IsDead && unit.GuardPoints.Length > 0 && Array.FindIndex(unit.GuardPoints, item => item == ZoneName) != -1)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The units argument is not read. Both conditions are recomputed from the location's
        /// current groups, and each state only ever switches from false to true.
        /// </summary>
        internal void OnUnitDead(System.Collections.Generic.List<ModelLocation.UnitGroupData> units)
        {
            if (!Available && CheckUnitConditions())
                SetAvailable();
            if (!IsVisible && CheckUnitsDependenses())
                Open();
        }

        void SetAvailable()
        {
            if (Available)
                return;
            Available = true;
        }

        public bool Available { get; private set; }

        /// <summary>
        /// The early return ensures GamePointOpen is published only on the first transition to
        /// visible.
        /// </summary>
        void Open()
        {
            if (IsVisible)
                return;
            IsVisible = true;
            CommandsStreams.Main.OnNext(new LocationExplorerEvent(Owner, LocationExplorerEvent.EventTypeE.GamePointOpen, this));
        }

        public bool IsVisible { get; private set; }

        /// <summary>
        /// The flag is set before the null check, so a null drop still marks the point as spawned
        /// and later calls are ignored.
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
        public int HintUseCount { get; private set; }
        public Tuple<int, int> BaseCoord { get; private set; }
        public Tuple<int, int> NewCoord { get; set; }

        /// <summary>
        /// NewCoord, once assigned, overrides the random BaseCoord. Both can be null if the zone
        /// mask was missing.
        /// </summary>
        public Tuple<int, int> Coord
        {
            get { return NewCoord == null ? BaseCoord : NewCoord; }
        }

        public static void Write(JsonSaver save, GamePoint model)
        {
            save.Add("completed", model.IsCompleted);
            save.Add("hintUseCount", model.HintUseCount);
            save.Add("dropSpawned", model.IsDropSpawned);
        }

        /// <summary>
        /// A missing dropSpawned key defaults to completed. For example, completed=true with no key
        /// gives dropSpawned=true, so nothing spawns. A save with completed=true and
        /// dropSpawned=false spawns the bonus drop at Coord, which also sets IsDropSpawned.
        /// IsDropSpawned is assigned before that call so the guard in SpawnDrop lets it through.
        /// </summary>
        public static void Read(System.Collections.Generic.Dictionary<string, object> json, GamePoint model)
        {
            bool completed = JsonUtils.JsonGetBool("completed", json);
            int hintUseCount = JsonUtils.JsonGetInt("hintUseCount", json);
            bool dropSpawned = JsonUtils.JsonGetBool("dropSpawned", json, completed);
            model.IsCompleted = completed;
            model.IsDropSpawned = dropSpawned;
            model.HintUseCount = hintUseCount;
            if (completed && !dropSpawned)
                model.SpawnDrop(model.Coord, model.Owner.Location.GetBonusDrop(model.Drop, false));
        }
    }
}
