/*
 * Runs an overlord mission cycle for one location. A globe timer event can start a mission with a
 * probability looked up from how many overlord missions are already active on the map. A timer
 * then limits how long the mission lasts, and a mission ending without an attack sends an assault
 * wave to the player's main base. The player ends it early by killing the bomb or winning the
 * quest battle started through Attack, which listens for FinishBattle only while that battle is
 * pending. Changes to the start flag go through SetStartMission so the map's OverlordCount stays
 * in step.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins;
using Assets.Plugins.Common;
using Assets.Plugins.Evolution.Logging;
using Assets.Plugins.GameModel;
using Assets.Plugins.TimeEvents;
using Assets.Plugins.TiledLocation;
using Evolution.Battle.LocalServer;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using ServerData;

namespace Evolution.GameModel
{
    public class ModelOverlord : IDisposable
    {
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Probability table sorted by ModelSabotage.SortProbs and looked up by the current active
        /// overlord count.
        /// </summary>
        private List<CaptureEntry> _probs = new List<CaptureEntry>();
        /// <summary>
        /// Non-null only while a battle started by Attack awaits FinishBattle; while it is set,
        /// Update skips timer checks.
        /// </summary>
        private IDisposable _finishBattle;

        internal readonly ModelLocation Location;

        internal ModelOverlord(ModelLocation location)
        {
            Location = location;
            // The timer must exist before Invalidate, which calls ForceDone on it.
            Timer = TimeEvents.Main.CreateNonInternetTimeEvent();
            Invalidate();

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<ModelGlobeTimerEvent>(OnModelGlobeTimerEvent),
                CommandsStreams.Main.Subscribe<IncreaseGameTime>(OnIncreaseGameTime),
            };
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Reloads the probability table, zone mask and zone centre. It clears the mission flag
        /// directly rather than through SetStartMission, so OverlordCount is not decremented here;
        /// ModelMap.Restart zeroes that counter itself. ForceDone leaves no countdown running from
        /// before.
        /// </summary>
        private void Invalidate()
        {
            _probs = Settings == null || Settings.Probs == null ? new List<CaptureEntry>() : ModelSabotage.SortProbs(Settings.Probs);
            Zone = Location.GetZoneMaskByName(Location.Data.ZoneOverlord, -1);
            Coord = Zone == null ? null : Zone.GetCenter();

            IsStartMission = false;
            IsDropSpawned = false;
            Timer.ForceDone();
        }

        private SettingsOverlord Settings { get { return ModelGame.I.ServerData.SettingsOverlord; } }

        public void Restart()
        {
            Invalidate();
        }

        public void Write(JsonSaver save)
        {
            save.Add("startMission", IsStartMission);
            save.Add("timer", Timer.GetSerializationString());
        }

        /// <summary>
        /// Going through SetStartMission means a restored active mission adds to the map's count. A
        /// missing timer key restores from an empty string.
        /// </summary>
        public void Read(Dictionary<string, object> json)
        {
            if (json == null)
                return;

            var startMission = JsonUtils.JsonGetBool("startMission", json);
            var timerString = JsonUtils.JsonTryGet("timer", json, string.Empty);

            SetStartMission(startMission);
            Timer.StartFromSerializationString(timerString, false);
        }

        internal ModelMap Map { get { return Location.Map; } }

        /// <summary>
        /// Timer expiry matters only during a mission, and ends it as not attacked, which spawns a
        /// wave.
        /// </summary>
        private void TimerCompleted()
        {
            if (IsStartMission)
                EndMission(false);
        }


        void OnModelGlobeTimerEvent(ModelGlobeTimerEvent msg)
        {
            if (msg.EventTimer == ModelGlobe.EventTimerE.Overlord && !msg.Handled)
            {
                if (TryStartMission())
                    msg.Handle();
            }
        }

        void OnIncreaseGameTime(IncreaseGameTime msg)
        {
            // Added time is cut to whole seconds before the timer consumes it, so 90.7 seconds
            // counts as 90.
            if (Timer.EatTime(new TimeSpan(0, 0, (int)msg.AddTime.TotalSeconds), true))
                TimerCompleted();
        }

        /// <summary>
        /// Paused while a battle is pending so the mission cannot expire during it. The second
        /// branch ends a mission whose timer is already done, for example after a load, even though
        /// Update no longer reports completion.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (_finishBattle == null)
            {
                if (Timer.Update())
                    TimerCompleted();
                else if (Timer.Done && IsStartMission)
                    TimerCompleted();
            }
        }

        public ITimeEvent Timer { get; private set; }
        /// <summary>
        /// PeriodTime and LifeTime from settings are read as minutes.
        /// </summary>
        public TimeSpan TimoutPeriod { get { return new TimeSpan(0, Settings.PeriodTime, 0); } }
        public TimeSpan MissionDuration { get { return new TimeSpan(0, Settings.LifeTime, 0); } }

        /// <summary>
        /// Only a real change touches the counter, so repeated calls with the same value never
        /// count twice.
        /// </summary>
        private void SetStartMission(bool value)
        {
            if (IsStartMission != value)
            {
                IsStartMission = value;

                if (value)
                    Map.OverlordCount++;
                else
                    Map.OverlordCount--;
            }
        }

        /// <summary>
        /// Needs a zone, no running mission, a terraformed location and enough player level.
        /// Setting the KeyNoOverlord ini value blocks every start. The roll compares Random.value
        /// times 100 with RespProb, so RespProb 25 starts a mission on about a quarter of the
        /// events.
        /// </summary>
        private bool TryStartMission()
        {
            if (OverlordEnabled && !IsStartMission && Location.IsTerraformed && ModelGame.I.Player.Level.CurrentValue >= Settings.MinLevel)
            {
                var overloadCount = Map.OverlordCount;

                var prob = ModelSabotage.GetProb(_probs, overloadCount, false);
                if (XCodeIniFile.I.GetValue(XCodeIniFile.KeyNoOverlord, null) == null)
                    if (prob != null && UnityEngine.Random.value * 100 < prob.RespProb)
                    {
                        StartMission();
                        return true;
                    }
            }

            return false;
        }

        public void StartMission()
        {
            if (IsStartMission)
                return;

            SetStartMission(true);
            Timer.Start(MissionDuration);
            CommandsStreams.Main.OnNext(new OverlordEvent(this, OverlordEvent.EventTypeE.StartMission));
            // The globe news is refreshed only when the player is not looking at this location.
            if (!Location.Focused)
                ModelGame.I.Globe.NewsUpdated();
        }

        /// <summary>
        /// When attacked is true the mission ends without a wave; in both cases the drop flag is
        /// reset for the next mission.
        /// </summary>
        public void EndMission(bool attacked)
        {
            if (!IsStartMission)
                return;

            SetStartMission(false);
            IsDropSpawned = false;
            if (!attacked)
                GenerateWave();

            CommandsStreams.Main.OnNext(new OverlordEvent(this, OverlordEvent.EventTypeE.EndMission));
        }

        public bool IsStartMission { get; private set; }

        /// <summary>
        /// Refuses a second attack while one is pending, and logs and refuses when the overlord
        /// quest cannot be found.
        /// </summary>
        public bool Attack()
        {
            if (_finishBattle != null)
                return false;

            if (Quest == null)
            {
                Debug.LogError("modelQuest == null. May be savegame deprecated");
                return false;
            }

            if (Location.StartBattle(Quest))
            {
                _finishBattle = CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle);
                // Adding it to _subscriptions lets Dispose release it too.
                _subscriptions.Add(_finishBattle);
                return true;
            }
            else
                return false;
        }

        public void KillBomb()
        {
            EndMission(true);

            PlayerActionsLog.AddMetricOid(350, 3);
        }

        /// <summary>
        /// Test battles are ignored and keep the subscription. After a loss the subscription is
        /// dropped but the mission goes on, so the timer can still end it with a wave. After a win,
        /// the location's battle group dies and the mission ends as attacked.
        /// </summary>
        void OnFinishBattle(FinishBattle msg)
        {
            if (msg.IsTestBattle)
                return;

            _subscriptions.Remove(_finishBattle);
            _finishBattle = null;
            if (msg.IsWin)
            {
                var unitsGroup = Location.BattleUnitData;
                if (unitsGroup != null)
                    unitsGroup.Die(ModelLocation.UnitGroupData.DieReasonE.InBattle);

                EndMission(true);
            }
        }


        public void GenerateWave()
        {
            // The wave is built from overlord settings and spawned only when both a main base
            // location and generated bots exist.
            var w = new AssaultWave(Settings.Storage, Settings.WaveEnergy, Settings.WaveEnergy, 0, 0, 0, 100);
            var bots = GameModel.Assaults.Wave.Generate(w, Settings.WaveBots);

            var main = ModelGame.I.GetMainBase(true);
            var loc = main == null ? null : main.Location;
            if (loc != null && bots != null)
                loc.Assault.SpawnUnits(bots, false);
        }

        /// <summary>
        /// The drop spawns at most once per mission. The flag is set even when drop is null, and
        /// EndMission or Invalidate clears it.
        /// </summary>
        internal void SpawnDrop(Tuple<int, int> coord, Tuple<Item, int>[] drop)
        {
            if (IsDropSpawned)
                return;

            IsDropSpawned = true;
            if (drop != null)
                Location.SpawnDrop(drop, coord, BonusGenerator.DropTypeE.AutoTake);
        }

        public bool IsDropSpawned { get; private set; }

        /// <summary>
        /// Reads the warehouse's reputation countable and returns 0 when there is none.
        /// </summary>
        public int Reputation
        {
            get
            {
                var reputation = ModelGame.I.Warehouse.GetCountableByType(Item.TypeE.Reputation);
                if (reputation != null)
                    return reputation.Count.CurrentValue;
                else
                    return 0;
            }
        }

        public bool OverlordEnabled { get { return Location.Data.ZoneOverlord != string.Empty; } }

        public Npc Npc { get { return Settings.Npc; } }

        public string Replica { get { return Settings.Replica; } }

        public UnitsGroup UnitsGroup { get { return Settings.UnitsGroup; } }

        public string ZoneName { get { return Location.Data.ZoneOverlord; } }

        public MaskData Zone { get; private set; }

        public Tuple<int, int> Coord { get; internal set; }

        /// <summary>
        /// Looked up again on every access by matching the settings quest id to PersistId; null
        /// when no such quest exists.
        /// </summary>
        public GameModel.Quests.ModelQuest Quest
        {
            get
            {
                return ModelGame.I.QuestManager.Quests.Find(quest => quest.PersistId == Settings.Quest.Id);
            }
        }

        public UnitsGroup QuestGroup
        {
            get
            {
                var quest = Quest;
                return quest == null ? null : quest.Group;
            }
        }

        /// <summary>
        /// Recomputed on each access from the quest group's unit levels and drop table; null
        /// without a quest group.
        /// </summary>
        public Tuple<Item, int>[] Drop
        {
            get
            {
                var group = QuestGroup;
                return group == null ? null : BattleData.GetDrop(null, group.GetUnitsLevelsList(), group.Drop, false).ToArray();
            }
        }
    }
}
