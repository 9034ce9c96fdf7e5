/*
 * Keeps the exploration state of one location: its exploration points, its minigame and puzzle
 * points and its trash points, all built from the location's data. Invalidate is the one rebuild
 * routine, and the constructor, Restart and Terraform all go through it. Unit kills and frame
 * updates are passed on to the points. Write and Read save and load each point's own state; Read
 * only updates points that already exist, so the lists must be built first. The static RunGame
 * methods load a minigame's settings into its controller and push its screen. WinGame hands out
 * the rewards and records each won context in a list shared by all explorers.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Evolution.GameModel.Quests;
using Evolution.Protocols;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using Assets.Plugins.GameModel;
using Assets.Plugins.TiledLocation;
using ServerData;
using UnityEngine;

namespace Evolution.GameModel.LocationExplorer
{
    public class LocationExplorer
    {
        /// <summary>
        /// Version tag that Write stores. Read compares against it to choose between matching saved
        /// points by zone name and matching them by list position.
        /// </summary>
        const string cVersion2 = "2";

        internal readonly ModelLocation Location;

        public readonly List<ExpPoint> ExpPoints = new List<ExpPoint>();

        /// <summary>
        /// Null means no exploration point is selected, and CurrentExpCoord then falls back to
        /// StartCoord.
        /// </summary>
        public ExpPoint CurrentExpPoint;
        public readonly List<GamePoint> GamePoints = new List<GamePoint>();
        public readonly List<TrashGamePoint> TrashPoints = new List<TrashGamePoint>();
        /// <summary>
        /// Static, so every explorer shares it. WinGame appends each won context, and nothing in
        /// this class removes entries.
        /// </summary>
        public static readonly List<MinigameContext> MiniGamesWin = new List<MinigameContext>();

        internal LocationExplorer(ModelLocation location)
        {
            Location = location;
            Invalidate(false);
        }

        /// <summary>
        /// Resets the news and unlock flags and rebuilds the point lists. With terraform set to
        /// true, the existing non-puzzle game points stay in place with their state, and only the
        /// puzzle points are dropped. Those puzzle points are added again at the end from
        /// Location.Data.PuzzlePoints.
        /// </summary>
        void Invalidate(bool terraform)
        {
            News = false;
            UnlockedExpPoints = false;

            CurrentExpPoint = null;
            ExpPoints.Clear();
            TrashPoints.Clear();

            StartZone = Location.GetZoneMaskByName(Location.Data.StartZoneName);
            var coord = Location.GetZoneMaskByName(Location.Data.StartPoint);
            // The zone lookup can return null, and StartCoord is then null too. CurrentExpCoord
            // can pass that null on.
            StartCoord = coord == null ? null : coord.GetCenter();
            StartRadius = Location.Data.StartPointRadius;

            foreach (var point in Location.Data.ExplorationPoints)
                ExpPoints.Add(new ExpPoint(this, point));

            foreach (var point in Location.Data.TrashPoints)
                TrashPoints.Add(new TrashGamePoint(this, point.TraspPoint, point.Zone, point.Rotate));

            // Example: if the location is terraformed and BaseData.DontObjectsToTerraformed is
            // set, showGamePoints becomes false, so every game point is cleared. Only CleanData
            // points and puzzle points are added back below.
            var showGamePoints = true;
            if (Location.IsTerraformed && Location.BaseData.DontObjectsToTerraformed)
                showGamePoints = false;

            if (!showGamePoints && Location.IsTerraformed)
            {
                GamePoints.Clear();
            }
            else
            {
                // This branch is reached when the location is not terraformed or the flag allows
                // objects. A terraform call keeps the current points, while a restart or the
                // constructor rebuilds them from BaseData.
                if (terraform)
                    GamePoints.RemoveAll(a => a.Puzzle != null);
                else
                {
                    GamePoints.Clear();
                    foreach (var point in Location.BaseData.MinigamePoints)
                        GamePoints.Add(new GamePoint(this, point, Location.BaseData.Id));
                }
            }

            if (Location.IsTerraformed)
            {
                // После терраформирования добавляем доп. точки
                foreach (var point in Location.CleanData.MinigamePoints)
                    GamePoints.Add(new GamePoint(this, point, Location.CleanData.Id));
            }

            // Добавляем точки с паззлами
            foreach (var point in Location.Data.PuzzlePoints)
                GamePoints.Add(new GamePoint(this, point, Location.Data.Id));
        }

        /// <summary>
        /// Every point in all three lists receives the killed groups. Each point decides for itself
        /// whether it depends on them.
        /// </summary>
        internal void OnUnitsKilled(List<ModelLocation.UnitGroupData> units)
        {
            foreach (var point in ExpPoints)
                point.OnUnitDead(units);
            foreach (var point in GamePoints)
                point.OnUnitDead(units);
            foreach (var point in TrashPoints)
                point.OnUnitDead(units);
        }

        public void Restart()
        {
            Invalidate(false);
        }

        public void Terraform()
        {
            Invalidate(true);
        }

        /// <summary>
        /// Only exploration points are advanced over time. Game and trash points change through
        /// kills, saves and wins.
        /// </summary>
        public void Update(float deltaTime)
        {
            foreach (var point in ExpPoints)
                point.Update(deltaTime);
        }

        public MaskData StartZone { get; private set; }
        public Tuple<int, int> StartCoord { get; private set; }
        public int StartRadius { get; private set; }

        /// <summary>
        /// A coordinate is available if it lies in an open exploration point or in the start zone.
        /// A location with no exploration points at all treats every coordinate as available. A
        /// null coordinate skips the point loop but is still passed to StartZone.ContainsCoord.
        /// </summary>
        public bool IsPointAvailable(Tuple<int, int> coord)
        {
            if (coord != null)
            {
                foreach (var point in ExpPoints)
                {
                    if (point.IsOpen)
                    {
                        if (point.ContainsCoord(coord))
                            return true;
                    }
                }
            }
            if (StartZone != null && StartZone.ContainsCoord(coord))
                return true;
            return ExpPoints.Count == 0 ;
        }

        /// <summary>
        /// The event is raised only when the value actually changes, so setting the same value
        /// again sends nothing.
        /// </summary>
        public void SetNews(bool value)
        {
            if (News != value)
            {
                News = value;
                CommandsStreams.Main.OnNext(new LocationExplorerEvent(this, LocationExplorerEvent.EventTypeE.News));
            }
        }

        public bool News { get; private set; }

        public int GetOpenedExpPointCount()
        {
            var result = 0;
            foreach (var point in ExpPoints)
                if (point.IsOpen)
                    result++;
            return result;
        }

        /// <summary>
        /// Find returns null when no name matches, for example the empty string that Write saves
        /// when no point is current. CurrentExpCoord then uses StartCoord.
        /// </summary>
        public void SetCurrentExpPoint(string coordName)
        {
            CurrentExpPoint = ExpPoints.Find(item => item.CoordName == coordName);
        }

        public Tuple<int, int> CurrentExpCoord
        {
            get
            {
                // Если точки исследования нет, то возвращаем координату старта
                return CurrentExpPoint == null ? StartCoord : CurrentExpPoint.Coord;
            }
        }

        /// <summary>
        /// LocationModelChanged is raised on every call, even when the value does not change.
        /// </summary>
        public void UnlockExpPoints(bool value)
        {
            UnlockedExpPoints = value;
            CommandsStreams.Main.OnNext(new LocationModelChanged(Location, LocationModelChanged.ChangeE.Unknown, null));
        }

        public bool UnlockedExpPoints { get; private set; }
        /// <summary>
        /// Returns the first point in list order that is not completed, is visible and is
        /// available. hackGame requires a HackGame, and puzzleGame requires a Puzzle. If both are
        /// set, the point needs both.
        /// </summary>
        public GamePoint GetAvailableGamePoint(bool hackGame = false, bool puzzleGame = false)
        {
            return GamePoints.Find(item => !item.IsCompleted && item.IsVisible && item.Available && (!hackGame || item.HackGame != null) && (!puzzleGame || item.Puzzle != null));
        }

        /// <summary>
        /// Несколько точек могут зависеть от одного юнита, непонятно какие точки в этом случае должны быть выбраны,
        /// или вообще непонятно нужно ли это.
        /// </summary>
        internal GamePoint GetGamePoint(ModelLocation.UnitGroupData unit, bool checkAvailability)
        {
            // Stops at the first point that depends on the unit. If checkAvailability is set and
            // that point is invisible, it returns null without looking at later points.
            foreach (var point in GamePoints)
            {
                if (point.DependsFromUnit(unit))
                    return checkAvailability && !point.IsVisible ? null : point;
            }
            return null;
        }

        public GamePoint GetGamePoint(int id)
        {
            return GamePoints.Find(a => a.Id == id);
        }

        public int GetCompletedGamePointCount()
        {
            var result = 0;
            foreach (var point in GamePoints)
                if (point.IsCompleted)
                    result++;
            return result;
        }

        /// <summary>
        /// A search mine counts as completed once it is empty.
        /// </summary>
        public int GetCompletedSearchMineCount()
        {
            var result = 0;
            foreach (var point in Location.SearchPoints)
                if (point.IsEmpty)
                    result++;
            return result;
        }

        public int GetSearchMinesCount()
        {
            return Location.SearchPoints.Count;
        }

        /// <summary>
        /// Prefers a mine that is already opened, then an unopened one. Either way the mine must be
        /// non-empty and pass its unit condition, and the result is null if none qualifies.
        /// </summary>
        internal Mine GetAvailableSearchMine()
        {
            foreach (var point in Location.SearchPoints)
            {
                if (!point.IsEmpty && point.IsOpened && point.CheckUnitsCondition())
                    return point;
            }
            foreach (var point in Location.SearchPoints)
            {
                if (!point.IsEmpty && !point.IsOpened && point.CheckUnitsCondition())
                    return point;
            }
            return null;
        }

        /// <summary>
        /// Each entry stores its zone or coordinate name before the point's own data. Read uses
        /// that name to match entries in version "2".
        /// </summary>
        public void Write(JsonSaver save)
        {
            save.Add("version", cVersion2);
            var points = save.AddList("expPoints");
            foreach (var point in ExpPoints)
            {
                var json = points.AddListElement();
                json.Add("zone", point.CoordName);
                ExpPoint.Write(json, point);
            }
            // The empty string stands for no current point, and on Read it matches nothing, so the
            // current point stays null.
            save.Add("currentExpPoint", CurrentExpPoint == null ? String.Empty : CurrentExpPoint.CoordName);

            points = save.AddList("gamePoints");
            foreach (var point in GamePoints)
            {
                var json = points.AddListElement();
                json.Add("zone", point.ZoneName);
                GamePoint.Write(json, point);
            }

            points = save.AddList("trashPoints");
            foreach (var point in TrashPoints)
            {
                var json = points.AddListElement();
                json.Add("zone", point.ZoneName);
                TrashGamePoint.Write(json, point);
            }
        }

        public void Read(System.Collections.Generic.Dictionary<string, object> json)
        {
            // A save without a version reads as the empty string and falls back to matching by
            // position.
            var version = JsonUtils.JsonGetString("version", json, string.Empty);
            var index = 0;

            // The casts assume that all three lists are present in the save.
            foreach (System.Collections.Generic.Dictionary<string, object> jsonPoint in (List<object>)json["expPoints"])
            {
                ExpPoint item;
                if (version == cVersion2)
                {
                    string zoneName = JsonUtils.JsonGetString("zone", jsonPoint, string.Empty);
                    item = ExpPoints.Find(a => a.CoordName == zoneName);
                }
                else 
                    item = index >= ExpPoints.Count ? null : ExpPoints[index];
                if (item != null)
                    ExpPoint.Read(jsonPoint, item);
                index++;
            }
            SetCurrentExpPoint(JsonUtils.JsonTryGet("currentExpPoint", json, string.Empty));

            index = 0;
            foreach (System.Collections.Generic.Dictionary<string, object> jsonPoint in (List<object>)json["gamePoints"])
            {
                GamePoint item;
                if (version == cVersion2)
                {
                    string zoneName = JsonUtils.JsonGetString("zone", jsonPoint, string.Empty);
                    // A saved zone name with no matching point leaves item null, so that entry is
                    // ignored.
                    item = GamePoints.Find(a => a.ZoneName == zoneName);
                }
                else
                    item = index >= GamePoints.Count ? null : GamePoints[index];
                if (item != null)
                    GamePoint.Read(jsonPoint, item);
                index++;
            }

            index = 0;
            foreach (System.Collections.Generic.Dictionary<string, object> jsonPoint in (List<object>)json["trashPoints"])
            {
                TrashGamePoint item;
                if (version == cVersion2)
                {
                    string zoneName = JsonUtils.JsonGetString("zone", jsonPoint, string.Empty);
                    item = TrashPoints.Find(a => a.ZoneName == zoneName);
                }
                else
                    item = index >= TrashPoints.Count ? null : TrashPoints[index];
                if (item != null)
                    TrashGamePoint.Read(jsonPoint, item);
                index++;
            }
        }

        /// <summary>
        /// Each branch writes the game's settings into the controller's static fields before
        /// pushing its screen. A type not handled here reaches Invs.Inv.
        /// </summary>
        public static void RunGame(MiniGame hackGame, MinigameContext context)
        {
            if (hackGame.Type == MiniGame.GameTypeE.Colors)
            {
                MiniGameController.ExpContext = context;
                MiniGameController.TimeoutInSec = hackGame.Timeout;
                MiniGameController.ColorsCount = hackGame.ColorsCount;
                GUIController.I.Push(GUIType.MiniGame);
                return;
            }
            if (hackGame.Type == MiniGame.GameTypeE.Chain)
            {
                // Chain games use the numbers screen unless IsDominatorHackType is set, in which
                // case they use the breaking game screen.
                if (!hackGame.IsDominatorHackType)
                {
                    MiniGameNumbersController.ExpContext = context;
                    MiniGameNumbersController.TimeoutInSec = hackGame.Timeout;
                    MiniGameNumbersController.ChainLength = hackGame.ChainLength;
                    MiniGameNumbersController.ChainShowElementTime = hackGame.ChainShowElementTime;
                    GUIController.I.Push(GUIType.MiniGame2);
                    return;
                }
                else
                {
                    BreakingGameController.ExpContext = context;
                    BreakingGameController.Dominion = null;
                    BreakingGameController.IsManualSettings = true;
                    BreakingGameController.TimeoutInSec = hackGame.Timeout;
                    BreakingGameController.ChainLength = hackGame.ChainLength;
                    BreakingGameController.ChainShowElementTime = hackGame.ChainShowElementTime;
                    GUIController.I.Push(GUIType.BreakingGame);
                    return;
                }

            }
            if (hackGame.Type == MiniGame.GameTypeE.Pair)
            {
                PairGameController.GameTimeLimit = hackGame.Timeout;
                // The pair game gets ChainShowElementTime converted from milliseconds to seconds,
                // while the chain games receive it unconverted.
                PairGameController.ShowTime = Utils.FromMillisecondsToSeconds(hackGame.ChainShowElementTime);
                PairGameController.ContextDifficulty = hackGame.PairGameDifficulty;
                PairGameController.ExpContext = context;
                GUIController.I.Push(GUIType.PairGame);
                return;
            }
            Invs.Inv(false, "Unknown minigame type", hackGame);
        }

        public static void RunGame(PuzzleGame puzzle, MinigameContext context)
        {
            PuzzleGameController.PuzzleGame = puzzle;
            PuzzleGameController.ExpContext = context;
            GUIController.I.Push(GUIType.PuzzleGame);
        }

        /// <summary>
        /// A null context, or one with no game point, does nothing.
        /// </summary>
        public static void StartGame(MinigameContext context)
        {
            if (context == null)
                return;
            if (context.GamePoint != null)
                context.GamePoint.Start();
        }

        /// <summary>
        /// Runs in this order: achievement increment, game point completion with the story page for
        /// puzzles, goods and prices, quest unit kill, MiniGameWin event, the won flag, and finally
        /// recording the context.
        /// </summary>
        public static void WinGame(MinigameContext context, bool forMoney)
        {
            if (context == null)
                return;
            UnityApi.IncrementAchievement(UnityApi.Achievements.Hacker);
            if (context.GamePoint != null)
            {
                context.GamePoint.Complete(forMoney);
                if (context.GamePoint.Puzzle != null)
                {
                    // A completed puzzle point opens the story page named by its puzzle's
                    // StoryPic.
                    var page = ModelGame.I.GameStory.GetPage(context.GamePoint.Puzzle.PuzzleGame.StoryPic);
                    page.Open();
                }
            }
            if (context.Good != null)
            {
                // Every price tuple is added to the warehouse as item and amount before the good
                // is taken from the shop with the same price list.
                if (context.Price != null)
                {
                    foreach (var price in context.Price)
                        ModelGame.I.Warehouse.AddItem(price.Item1, price.Item2);
                }
                ModelGame.I.Shop.TakeGood(context.Good, context.Trader, null, context.Price);
            }
            if (context.QuestUnit != null)
                context.QuestUnit.Kill();
            CommandsStreams.Main.OnNext(new MiniGameWin(context));
            // The owner is marked as won only when this is the last game and its drop has not been
            // received yet.
            if (context.QuestUnit != null && !context.QuestUnit.Owner.IsDropReceived && context.LastGame)
                context.QuestUnit.Owner.IsWon = true;
            MiniGamesWin.Add(context);
        }
    }
}
