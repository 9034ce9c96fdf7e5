/*
 * Keeps two sets of quests built from server data: ordinary quests, and assault quests that get
 * placed on globe locations. Invalidate gathers the locations that can host assaults, sorts the
 * respawn probability table and splits the server quests into the two lists. A timer advances
 * through Update and IncreaseGameTime messages. Each time it expires it is restarted and
 * TryGenerateAssault rolls for new assaults, and every successful roll lets GenerateAssault pick a
 * location and a weighted-random quest. Write and Read save and restore quest state keyed by
 * persist id, and a terraform change to a location ends the assault quests on it.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.TimeEvents;
using Evolution.Protocols;
using Evolution.Protocols.Locations;
using Yarx;
using Yarx.Subjects;

namespace Evolution.GameModel.Quests
{
    using UnityEngine;
    using ServerData;
    using System.Linq;

    public class QuestManager : IDisposable
    {
        public QuestManager()
        {
            Quests = new List<ModelQuest>();
            Locations = new List<AssaultLocation>();
            AssaultTimer = Main.CreateNonInternetTimeEvent();
            _probs = new List<CaptureEntry>();
            NewsInQuest = new UnityBehavior<bool>(false);
            // The lists must be assigned before this call, because Invalidate starts with Clear,
            // which iterates Quests, AssaultQuests and Locations; the message subscriptions are
            // only created after this first build.
            Invalidate();
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<IncreaseGameTime>   (OnIncreaseGameTime)
                , CommandsStreams.Main.Subscribe<LocationModelChanged>(OnLocationModelChanged)
            };
        }

        /// <summary>
        /// Sorted respawn probability table, replaced on every Invalidate; TryGenerateAssault
        /// indexes into it by the number of assault quests already started.
        /// </summary>
        private List<CaptureEntry>  _probs  = new List<CaptureEntry>();

        public List<AssaultQuest>   AssaultQuests       = new List<AssaultQuest>();
        private CompositeDisposable _subscriptions;

        public void Dispose()
        {
            Clear();
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnIncreaseGameTime(IncreaseGameTime msg)
        {
            // Only whole seconds are fed to the timer, so an AddTime of 90.7 s counts as 90 s;
            // nothing else happens unless EatTime returns true.
            if (!AssaultTimer.EatTime(new TimeSpan(0, 0, (int)msg.AddTime.TotalSeconds)))
                return;
            
            // The timer is restarted before rolling, so the next period starts counting even if no
            // assault is generated.
            StartAssaultTimeout();
            TryGenerateAssault();
        }

        private void OnLocationModelChanged(LocationModelChanged msg)
        {
            if (msg.Change != LocationModelChanged.ChangeE.Terraform)
                return;

            foreach (var aq in AssaultQuests)
            {
                // Quests with no location assigned are skipped before the location comparison.
                if (aq.Location != null && aq.Location.GeoPoint.Location == msg.Location)
                    aq.End();
            }
        }

        internal SettingsQuest Settings { get { return ModelGame.I.ServerData.SettingsQuest; } }

        public void Invalidate()
        {
            Clear();
            _probs  = ModelSabotage.SortProbs(Settings.AssaultProbs);

            foreach (var geo in ModelGame.I.Globe.GeoPoints)
            {
                var loc = geo.Location;
                // && binds tighter than ||, so a location qualifies when either its BaseData or
                // its CleanData has a ZoneAssaultQuest different from string.Empty.
                if (loc.BaseData != null && loc.BaseData.ZoneAssaultQuest != string.Empty ||
                    loc.CleanData != null && loc.CleanData.ZoneAssaultQuest != string.Empty)
                    Locations.Add(new AssaultLocation(geo));
            }

            foreach (var it in ModelGame.I.ServerData.Quests)
            {
                var value = ModelQuest.CreateQuest(it.Value);
                // Server entries that CreateQuest turns into null are dropped and appear in
                // neither list.
                if (value == null)
                    continue;
                
                if (it.Value.AssaultQuest)
                    AssaultQuests.Add(new AssaultQuest(this, value));
                else
                    Quests.Add(value);
            }

            // StartAssaultTimeout does nothing while the timer is running, so an Invalidate call
            // does not reset a countdown already in progress.
            StartAssaultTimeout();
            NewsInQuest.OnNext(false);
        }

        public void Clear()
        {
            foreach (var quest in Quests)
                quest.Destroy();
            
            Quests.Clear();

            foreach (var aq in AssaultQuests)
                aq.Dispose();
            
            AssaultQuests.Clear();
            Locations.Clear();
        }

        public void Restart()
        {
            Invalidate();
            // Listeners get a Reset event with no quest attached once the rebuild is finished.
            CommandsStreams.Main.OnNext(new QuestManagerEvent(null, QuestManagerEvent.EventTypeE.Reset));
        }

        public void Update(float deltaTime)
        {
            if (AssaultTimer.Update())
                TryGenerateAssault();
            
            // This restarts the timer on the frame after it expires, so the periodic countdown
            // never stays stopped.
            if (!IsAssaultTimeoutStarted)
                StartAssaultTimeout();
        }

        private void TryGenerateAssault()
        {
            // Every existing assault is ended before any new ones are rolled.
            foreach (AssaultQuest q in AssaultQuests)
                q.End();

            for (int i = 0; i < _probs.Count; ++i)
            {
                // Each pass looks up the entry for the current started count, so later rolls can
                // use different entries as assaults are added. The loop runs at most _probs.Count
                // times and stops at the first failed roll or missing entry. For example, a
                // RespProb of 40 succeeds when Random.value*100 < 40.
                CaptureEntry prob   = ModelSabotage.GetProb(_probs, GetAssaultQuestsStartedCount(), false);

                if (prob != null && Random.value * 100 < prob.RespProb)
                    GenerateAssault();
                else
                    return;
            }
        }

        public void GenerateAssault()
        {
            // Nothing is generated while no map is loaded.
            if (ModelGame.I.CurrentMap == null)
                return;

            List<AssaultLocation> freeForAssault = new List<AssaultLocation>();
            List<AssaultLocation> busyForAssault = new List<AssaultLocation>();

            foreach (AssaultLocation loc in Locations)
            {
                if (loc.Zones == null)
                    continue;
                
                var state = loc.GeoPoint.GetState();
                if (state == ModelGlobe.GeoPoint.StateE.Clean || state == ModelGlobe.GeoPoint.StateE.Available)
                {
                    var as1 = GetAssaultQuests(loc);
                    // Locations holding three or more assault quests are full; those with one or
                    // two are kept only as a fallback.
                    if (as1.Count >= 3)
                        continue;
                    
                    if (as1.Count > 0)
                        busyForAssault.Add(loc);
                    else
                        freeForAssault.Add(loc);
                }
            }

            // Free locations are preferred. loc1 stays null when neither list has candidates.
            AssaultLocation loc1 = freeForAssault.Count <= 0 ? null : freeForAssault[Random.Range(0, freeForAssault.Count)];
            if (loc1 == null)
                loc1 = busyForAssault.Count <= 0 ? null : busyForAssault[Random.Range(0, busyForAssault.Count)];

            int chancesSum  = 0;
            List<AssaultQuest> chanceAss    = new List<AssaultQuest>();

            //Посчитать доступные квесты и сложить их веса вероятностей
            foreach (var aq in AssaultQuests)
            {
                //На непустой локации, могут быть видео квесты, однако они не имеют значимости
                if (loc1 != null || aq.IsVideoAd)
                {
                    // When loc1 is null, only video-ad quests can pass this point, so only they
                    // can be chosen.
                    if (aq.CheckGeneration())
                    {
                        chanceAss.Add(aq);
                        chancesSum   += aq.Quest.AssaultChance;
                    }
                }
            }

            //Подсчитываем квест с выпавшим весом
            int res = UnityEngine.Random.Range(0, chancesSum);
            chancesSum  = 0;
            foreach (var aq in chanceAss)
            {
                // Each quest owns the interval [running sum, running sum + its chance). With
                // chances 10, 30 and 60 the total is 100, and a res of 25 falls in [10, 40), so
                // the second quest starts. If the total is 0, Range(0,0) gives 0, no interval
                // matches and nothing starts.
                if (chancesSum <= res && chancesSum + aq.Quest.AssaultChance > res)
                {
                    aq.Start(loc1);
                    break;
                }

                chancesSum += aq.Quest.AssaultChance;
            }
        }

        public int GetAssaultQuestsCountLimit(int group)
        {
            KeyValueInt group2CountEntry = Settings.GroupCountLimit.Find(x => x.Key == group);
            
            // Returns -1 when the group has no configured limit.
            return group2CountEntry == null ? -1 : group2CountEntry.Value;
        }

        public int GetAssaultQuestsStartedCount(int group)
        {
            int count   = 0;
            foreach (AssaultQuest aq in AssaultQuests)
            {
                if (aq.IsStarted && aq.Quest.AssaultGroup == group)
                    ++count;
            }
            return count;
        }

        public int GetAssaultQuestsStartedCount()
        {
            int count   = 0;
            foreach (AssaultQuest aq in AssaultQuests)
            {
                if (aq.IsStarted)
                    ++count;
            }
            return count;
        }

        public List<AssaultQuest> GetAssaultQuests(AssaultLocation loc)
        {
            var res = new List<AssaultQuest>();
            foreach (AssaultQuest aq in AssaultQuests)
            {
                if (aq.Location == loc)
                    res.Add(aq);
            }

            return res;
        }

        public AssaultQuest GetAssaultQuest(AssaultLocation loc)
        {
            var res = GetAssaultQuests(loc);
            // Gives the first match in AssaultQuests order, or null when the location has none.
            return res.Count <= 0 ? null : res[0];
        }

        public AssaultQuest GetAssaultQuest(int id)
        {
            return AssaultQuests.Find(a => a.Quest.PersistId == id);
        }

        /// <summary>
        /// Looks only at assault quests; ordinary quests are never checked here.
        /// </summary>
        public bool IsHasQuestOnLocation(int locationId, FuncD<ModelQuest, bool> predicate)
        {
            return AssaultQuests.Find(a => a.Location != null 
                                           && a.Location.GeoPoint.Location.CompareId(locationId) 
                                           && predicate(a.Quest)) != null;
        }

        private void StartAssaultTimeout()
        {
            if (IsAssaultTimeoutStarted)
                return;
            
            // AssaultPeriod is read as minutes.
            AssaultTimer.Start(new TimeSpan(0, Settings.AssaultPeriod, 0));
        }

        public void ForceEndAssaultTimeoutAndGenerateAssault()
        {
            // Does nothing if the timer has already expired. Otherwise it forces the timer done,
            // restarts it and rolls at once.
            if (!IsAssaultTimeoutStarted)
                return;
            
            AssaultTimer.ForceDone();
            StartAssaultTimeout();
            TryGenerateAssault();
        }

        /// <summary>
        /// The timeout counts as started for as long as the timer is not Done.
        /// </summary>
        private bool IsAssaultTimeoutStarted { get { return !AssaultTimer.Done; } }

        public ITimeEvent AssaultTimer { get; private set; }

        public AssaultLocation GetAssaultLocation(int locId)
        {
            return Locations.Find(x => x.GeoPoint.Location.CompareId(locId));
        }

        public List<AssaultLocation> Locations { get; private set; }

        public ModelQuest GetQuest(int id)
        {
            return Quests.Find(a => a.PersistId == id);
        }
             

        public AssaultQuest GetQuestStarted()
        {
            return AssaultQuests.Find(a => a.IsStarted);
        }

        public List<ModelQuest> Quests { get; private set; }
        public UnityBehavior<bool> NewsInQuest { get; set; }

        public static void Write(JsonSaver save, QuestManager model)
        {
            JsonSaver ssq = save.AddList("quests");
            foreach (var quest in model.Quests)
            {
                JsonSaver ss = ssq.AddListElement();
                // The persist id is written next to each quest's own data, because Read matches
                // saved entries to rebuilt quests by this id.
                ss.Add("id", quest.PersistId);
                quest.Save(ss);
            }
            save.Add("assaultTimer", model.AssaultTimer.GetSerializationString());
            ssq = save.AddList("assaultQuests");
            foreach (var aq in model.AssaultQuests)
            {
                JsonSaver ss    = ssq.AddListElement();
                ss.Add("id", aq.Quest.PersistId);
                AssaultQuest.Write(ss, aq);
            }
            save.Add("newsInQuest", model.NewsInQuest.CurrentValue);
        }

        public static void Read(Dictionary<string, object> json, QuestManager model)
        {
            // Both lists are rebuilt from server data first, so saved entries whose id no longer
            // matches a quest are skipped silently.
            model.Invalidate();
            
            var quests = json.GetList("quests");
            if (quests != null)
            {
                foreach (Dictionary<string, object> saveQuest in quests)
                {
                    int id = JsonUtils.JsonGetInt("id", saveQuest);
                    var mq = model.GetQuest(id);
                    if (mq != null)
                        mq.Load(saveQuest);
                }
            }
            
            // A missing assaultTimer key passes an empty string to the timer.
            model.AssaultTimer.StartFromSerializationString(JsonUtils.JsonTryGet<string>("assaultTimer", json, ""), false);
            
            var aQuests = json.GetList("assaultQuests");
            if (aQuests != null) {
                foreach (Dictionary<string, object> saveQuest in aQuests)
                {
                    int id = JsonUtils.JsonGetInt("id", saveQuest);
                    var mq = model.GetAssaultQuest(id);
                    if (mq != null)
                        AssaultQuest.Read(saveQuest, mq);
                }
            }

            bool nin = JsonUtils.JsonTryGet<bool>("newsInQuest", json, false);
            // The news flag is restored only while some assault quest is started; otherwise it is
            // cleared.
            model.NewsInQuest.OnNext(nin && model.GetQuestStarted() != null);
        }
    }
}
