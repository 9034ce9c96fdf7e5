/*
 * Plays voice lines and computer announcements through one AudioSource, using a priority queue,
 * rate limits and a pending list that holds announcements until the player is back on a location.
 * Game messages arrive through the subscriptions made in Awake. Their handlers map them to event
 * types and call ProcessComputerEvent, which either stores the event or passes it to ProcessEvent.
 * ProcessEvent applies per-type traits and per-profile replicas to drop, replace, queue or start
 * the sound, and Update moves the queue on when the source goes silent and discards queued items
 * whose wait has run out. Init, called from Start, must run before any event is processed, because
 * it creates the AudioSource, the profiles and the traits table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ServerData;
using Evolution;
using Evolution.GameModel;
using Evolution.Protocols.Game;
using Yarx;
using Evolution.Protocols.Locations;

public class VoiceController : MonoBehaviour
{
    // private //////////
    private float _volume = 1.0f;

    /// <summary>
    /// Sound profiles keyed by the ids in ServerData.SoundProfiles; Init rebuilds them and unloads
    /// the old ones first.
    /// </summary>
    private Dictionary<int, Profile> _profiles = new Dictionary<int, Profile>();

    /// <summary>
    /// Traits per event type, filled by Init. One EventTraits object is shared by every profile, so
    /// its LastStartTime counts plays of that type across all profiles.
    /// </summary>
    [SerializeField]
    private Dictionary<ServerData.SoundProfileEntry.EventE, EventTraits> _eventTraits = new Dictionary<ServerData.SoundProfileEntry.EventE, EventTraits>();
    /// <summary>
    /// Single output for every voice line, so starting any line stops whatever is playing.
    /// </summary>
    private AudioSource _source;
    /// <summary>
    /// Events waiting behind the active one, kept in descending priority order by ProcessEvent;
    /// index 0 plays next.
    /// </summary>
    private List<EventItem> _queue = new List<EventItem>();
    /// <summary>
    /// Time.time of the last line that actually started, from any profile; -1 means none yet and
    /// turns off the checks that use it.
    /// </summary>
    private float _lastStartTime = -1.0f;
    /// <summary>
    /// Last Time.timeScale applied to the pitch; Update recomputes the pitch only when the scale
    /// differs from this value.
    /// </summary>
    private float _timeScale = 1.0f;
    /// <summary>
    /// The event whose clip was last started; it stays set until Update finds the source silent
    /// with an empty queue.
    /// </summary>
    private EventItem _activeEvent = null;
    private AudioClip _activeClip = null;
    /// <summary>
    /// Computer events held back while the player is away from a location, at most one per type,
    /// replayed by ProcessAllLocationEvents.
    /// </summary>
    private List<VoiceEvent> _locationEvents = new List<VoiceEvent>();
    /// <summary>
    /// Holds every message-stream subscription made in Awake so OnDestroy can end them together.
    /// </summary>
    private CompositeDisposable _subscriptions = new CompositeDisposable();

    /// <summary>
    /// When set, PlayEvent starts nothing, but events still pass through ProcessEvent's filters and
    /// may be queued.
    /// </summary>
    public bool DisableVoice { get; set; }

    // public //////////
    /// <summary>
    /// Приоритет по умолчанию.
    /// </summary>
    public const int cDefPriority = 0;

    /// <summary>
    /// Singleton instance.
    /// </summary>
    public static VoiceController I { get; private set; }

    ////////

    public string VoicePath = "sounds/voice/";

    ////////////////////////////////////////////////////////////////////////// MonoBehaviour //////////////////////////////////////////////////////////////////////////

    void Awake()
    {
        // Instance
        I = this;
        // Keeps the controller and its subscriptions alive across scene loads.
        DontDestroyOnLoad(this.gameObject);

        _subscriptions = new CompositeDisposable();
        // Each handler runs when CommandsStreams.Main publishes the matching message type; most
        // react to only one EventType value of their message.
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.BuildingLaboratoryEvent>(OnBuildingLaboratoryEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.BuildingWorkshopEvent>(OnBuildingWorkshopEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.BuildingPolygonEvent>(OnBuildingPolygonEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.LocationBuildingEvent>(OnLocationBuildingEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.LocationAssaultEvent>(OnLocationAssaultEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.LocationZrkEvent>(OnLocationZrkEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.LocationSabotageEvent>(OnLocationSabotageEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.DominionEvent>(OnDominionEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.TraderEvent>(OnTraderEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.LocationAnomalyEvent>(OnLocationAnomalyEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.QuestManagerEvent>(OnQuestManagerEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.EmbassyEvent>(OnEmbassyEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.BuildingFactoryEvent>(OnBuildingFactoryEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Game.GoalsChange>(OnGoalsChange));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.MineResourcesLimit>(OnMineResourcesLimit));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.LocationModelChanged>(OnLocationModelChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Game.DialogFinished>(OnDialogFinished));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Game.ModelOrdealsEvent>(OnModelOrdealsEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Locations.OverlordEvent>(OnOverlordEvent));

        // These two drive the pending location events: leaving a runner or returning to the Normal
        // state flushes _locationEvents.
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Assets.Plugins.Evolution.Protocols.ModelGameStateChanged>(OnModelGameStateChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Assets.Plugins.Evolution.Protocols.ExitFromRunner>(OnExitFromRunner));
    }

    void OnDestroy()
    {
        // Ends all handlers before the singleton reference is cleared, so no message reaches a
        // destroyed object.
        _subscriptions.Dispose();

        I = null;
    }

    void Start()
    {
        // Init reads ModelGame.I.ServerData, so that data has to be ready by the time Start runs.
        Init();
    }

    /// <summary>
    /// Can be called again to rebuild everything: it unloads and drops old profiles, empties the
    /// queue, reuses or adds an AudioSource and refills the traits table. The active event and
    /// _locationEvents are left as they are.
    /// </summary>
    public void Init()
    {
        // Forgetting the last start lets the first line after a rebuild pass the Interval and
        // Period checks.
        _lastStartTime = -1;

        // Unload releases each profile's cached clips before the dictionary is cleared.
        foreach (var profile in _profiles)
            profile.Value.Unload();
        _profiles.Clear();
        _queue.Clear();

        // An AudioSource already on the object keeps its own settings; only a newly added one is
        // set to bypass effects and to play centred without 3D panning.
        _source = GetComponent<AudioSource>();
        if (_source == null)
        {
            _source = gameObject.AddComponent<AudioSource>();
            _source.bypassEffects = true;
            _source.pan = 0.0f;
            _source.panLevel = 0.0f;
        }
        // Pushes the stored volume to the source, which may have just been created.
        ApplyVolume();
        // Profiles only parse sound names here; clips load on demand through GetClip or in bulk
        // through LoadProfile.
        foreach (var profile in ModelGame.I.ServerData.SoundProfiles)
        {
            Profile newProfile = new Profile(this, profile.Value);
            _profiles.Add(profile.Key, newProfile);
        }

        // Init _eventTraits
        _eventTraits.Clear();
        // Constructor order is priority, interval, waitTime, busyAction, chance, then the optional
        // intervalSequence and onLocation. Every row passes 0 as priority, so priorities never
        // differ. The third argument, cDefPriority + 1 in some rows, sets WaitTime to 1, so such
        // an item is discarded if it is still queued after about a second.
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.Reload, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f));                        // Перезарядка
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.Crit, new EventTraits(0, 0, cDefPriority + 1, BusyActionE.Queue, 1.0f));                // Крит
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.NearDeath, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f));                         // Опасное ранение
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.KillEnemy, new EventTraits(0, 0, cDefPriority + 1, BusyActionE.Queue, 1.0f));           // Убийство врага
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.EnemyDodge, new EventTraits(0, 0, cDefPriority + 1, BusyActionE.Queue, 1.0f));           // Враг ушел от урона
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.Grenade, new EventTraits(0, 0, cDefPriority + 1, BusyActionE.Queue, 1.0f));              // Граната
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.NearVictory, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f));                         // Окружен
        // Replace makes a greeting interrupt the current line; with all priorities equal at zero,
        // the check in ProcessEvent always lets it through.
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.HelloInBattle, new EventTraits(0, 0, 0, BusyActionE.Replace, 1.0f));                     // приветствие в бою
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.HelloInPolygon, new EventTraits(0, 0, 0, BusyActionE.Replace, 1.0f));                     // приветствие в полигоне
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.Win, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f));                                  // выэигрыш в схватке
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.ReloadHit, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f));                            // Попадание при перезарядке
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.ReloadMiss, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f));                             // Промах при перезарядке
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.AllyThrowGrenade, new EventTraits(0, 0, cDefPriority + 1, BusyActionE.Queue, 1.0f));               // Союзник закинул гранату

        // Голос компьютера
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.TechCompleted, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));       // Исследование закончено в лаборатории
        // Every computer-voice row sets onLocation, so ProcessComputerEvent holds these back until
        // the player is on a location. The sixth argument is the minimum number of seconds between
        // two starts of the same type.
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.ArsenalProductCompleted, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));       // Произведено в арсенале
        // A second BaseAttacked that arrives less than 10 seconds after the last one started is
        // dropped by ProcessEvent's IntervalSequence check.
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.BaseAttacked, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 10.0f, true));          // Ваша база атакуется
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.BuildingRepair, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));           // Здание было отремонтировано
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.PolygonTrainCompleted, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Тренировка закончена
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.ReactorFull, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Склад реактора заполнен
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.AnomalyStart, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Взлом закончен, обнаружена аномалия
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.BuildingBroken, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Здание сломано
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.DominatorStart, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Зона доминации захвачена
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.FriendHasBonus, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Ваш друг получил печать дружбы
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.GameMissionUpdated, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 5.0f, true));    // Новая миссия доступна
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.IronMineFull, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Склад шахты заполнен полностью
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.MagmatitMineFull, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Склад шахты(магматит) полностью заполнен
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.KristalitMineFull, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Склад шахты(кристалл) заполнен полностью
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.MineCaptured, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Шахта была захвачена
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.NewAssaultQuest, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Обнаружен сигнал бедствия
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.RocketCreated, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Ракета спроектирована
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.TraderStart, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Торговцам можно слать запросы
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.FactoryItemImprove, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Внимание усовершенствование сформировано, товар изменен
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.LocationIsClear, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Территория полностью очищена, врагов не обнаружено
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.GeoPointUnlocked, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 1.0f, true));      // Новая территория доступна
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.ResourceLimitReached, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 6.0f, true));    // Склад полностью заправлен
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.BuildingNowAvailable, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 1.0f, true));    // Для вас открылась новая территория для исследования
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.SecondWeaponAmmoMissingAfterBattle, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 1.0f, true));    // Заряжай второе оружие
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.GrenadeMissingAfterBattle, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 1.0f, true));    // Не нашли гранату
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.MedpackMissingAfterBattle, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 1.0f, true));    // Не нашли медпак
        _eventTraits.Add(ServerData.SoundProfileEntry.EventE.OverlordStart, new EventTraits(0, 0, 0, BusyActionE.Queue, 1.0f, 0.0f, true));    // Лорду можно слать запросы
    }

    /// <summary>
    /// Callers treat a null result as an unknown profile id.
    /// </summary>
    Profile GetProfile(int id)
    {
        return _profiles.GetValueAlways(id);
    }

    /// <summary>
    /// Callers treat a null result as a type with no traits and log a warning.
    /// </summary>
    EventTraits GetEventTraits(ServerData.SoundProfileEntry.EventE type)
    {
        return _eventTraits.GetValueAlways(type);
    }

    /// <summary>
    /// Starts an event at once and cuts off the current clip. If voice is disabled or the chosen
    /// file cannot be loaded, it returns before touching any state, so the previous active event
    /// remains and Update moves on to the next queued item.
    /// </summary>
    void PlayEvent(EventItem eventItem)
    {
        if (DisableVoice)
            return;

        // A file is picked at random from the replica's sounds on each play; GetClip caches it
        // after its first load.
        AudioClip clip = eventItem.Profile.GetClip(eventItem.Replica.GetRandom());
        if (clip == null)
            return;
        _activeEvent = eventItem;
        _activeClip = clip;
        // Both timestamps are set only when a clip really starts. They feed the global Interval
        // and Period checks and the per-type IntervalSequence check.
        _lastStartTime = Time.time;
        eventItem.Traits.LastStartTime = Time.time;

        // Stopping first lets the new clip be assigned and started from its beginning.
        _source.Stop();

        _source.clip = clip;
        _source.Play();
    }

    void ResetEvent()
    {
        _activeEvent = null;
        _activeClip = null;
    }

    /// <summary>
    /// The event that is playing, or the front of the queue when nothing is active; ProcessEvent
    /// compares Replace priorities against it.
    /// </summary>
    EventItem GetCurEvent()
    {
        if (_activeEvent != null)
            return _activeEvent;
        return _queue.Count > 0 ? _queue[0] : null;
    }

    /// <summary>
    /// The newest event in line: the queue tail, or the active event when the queue is empty. Null
    /// means nothing is playing or waiting. ProcessEvent uses it for its busy and duplicate checks.
    /// </summary>
    EventItem GetLastEvent()
    {
        return _queue.Count > 0 ? _queue[_queue.Count - 1] : _activeEvent;
    }

    void ApplyVolume()
    {
        _source.volume = _volume;
    }

    void Update()
    {
        // Counts down only items with a positive WaitTime and removes each one when its time
        // reaches zero. WaitTime is therefore how long an item may wait in the queue, not a delay
        // before it plays, and items with WaitTime 0 wait with no limit. Example: WaitTime 1 at 60
        // fps is dropped after about 60 frames in the queue.
        _queue.RemoveAll(item => item.WaitTime > 0.0f && (item.WaitTime -= Time.deltaTime) <= 0.0f);

        // A finished or stopped clip moves the queue on. The check needs an active event, so this
        // step never starts a sound from an idle state.
        if (_activeEvent != null && !_source.isPlaying)
        {
            if (_queue.Count > 0)
            {
                var newEvent = _queue[0];
                _queue.RemoveAt(0);
                PlayEvent(newEvent);
            }
            else
                ResetEvent();
        }

        // Pitch follows game speed as 0.5 + 0.5 * timeScale, so a scale of 1 gives 1.0, 0.5 gives
        // 0.75, 0 gives 0.5 and 2 gives 1.5. A timeScale of exactly -1 maps to 1.0.
        if (_timeScale != Time.timeScale)
        {
            _timeScale = Time.timeScale;
            float min = 0.5f;
            float max = 1.0f;

            _source.pitch = _timeScale == -1.0f ? max : min + (max - min) * _timeScale;
        }
    }

    // public //////////

    /// <summary>
    /// Загрузить набор звуков.
    /// </summary>
    public void LoadProfile(int profileId)
    {
        // Preloads every clip of the profile; an unknown id does nothing.
        Profile profile = GetProfile(profileId);
        if (profile != null)
            profile.Load();
    }

    /// <summary>
    /// Выгрузить набор звуков.
    /// </summary>
    public void UnloadProfile(int profileId)
    {
        // Releases the profile's cached clips; a later play reloads the file it needs through
        // GetClip.
        Profile profile = GetProfile(profileId);
        if (profile != null)
            profile.Unload();
    }

    /// <summary>
    /// Runs a voice event through a chain of filters, then starts, queues or drops it. Every failed
    /// check returns silently, except missing traits or a missing profile, which log a warning.
    /// </summary>
    public void ProcessEvent(VoiceEvent voiceEvent)
    {
        // Получаем традиты
        EventTraits eventTraits = GetEventTraits(voiceEvent.Type);
        if (eventTraits == null)
        {
            UnityEngine.Debug.LogWarning("traits == null");
            return;
        }

        // Проверяем на общие ограничения интервалов и вероятность
        if (eventTraits.Interval > 0 && _lastStartTime != -1 && eventTraits.Interval > Time.time - _lastStartTime)
            return;
        // The Interval check above measures from the last start of any line, while this one
        // measures from the last start of the same type. Example: with IntervalSequence 10 and the
        // last BaseAttacked started at 100 s, an event at 105 s is dropped and one at 111 s
        // passes.
        if (eventTraits.IntervalSequence > 0 && eventTraits.LastStartTime != -1 && eventTraits.IntervalSequence > Time.time - eventTraits.LastStartTime)
            return;
        // Chance below 1 acts as a probability: with 0.3 the event continues only when
        // Random.value is at most 0.3. Every row in Init uses 1.0, so this check is skipped.
        if (eventTraits.Chance < 1.0f && eventTraits.Chance < UnityEngine.Random.value)
            return;

        // Текущий или последний воспороизводимый(стоящий в очереди) звук
        EventItem lastEvent = GetLastEvent();
        // curEvent is non-null whenever lastEvent is, because both come from the active event or
        // the queue.
        EventItem curEvent = GetCurEvent();

        // Если сейчас воспроизводится какой то звук и событие функционирует по правилам то скипаем
        if (lastEvent != null && eventTraits.BusyAction == BusyActionE.Skip)
            return;

        // Получаем набор звуков
        Profile profile = GetProfile(voiceEvent.ProfileId);
        if (profile == null)
        {
            UnityEngine.Debug.LogWarning("profile == null");
            return;
        }

        // Получаем реплику
        Replica replica = profile.GetReplica(voiceEvent.Type);
        // A missing replica means the profile has no lines for this type. The Period check after
        // it measures from the last start of any line, not just this profile's: with Period 4 and
        // a line started 3 s ago, the event is dropped.
        if (replica == null)
            return;

        // Если для данного набора недавно уже был запущен звук, то скипаем
        if (replica.Period > 0 && _lastStartTime != -1 && replica.Period > Time.time - _lastStartTime)
            return;

        // Создаем конфиг для проигрывания
        EventItem curEventItem = new EventItem();
        // The item copies the event fields and refers to the shared traits, the profile and the
        // replica; its queue wait starts from the traits' WaitTime.
        curEventItem.Type = voiceEvent.Type;
        curEventItem.Pos = voiceEvent.Pos;
        curEventItem.Volume = voiceEvent.Volume;
        curEventItem.WaitTime = eventTraits.WaitTime;
        curEventItem.Data = voiceEvent.Data;
        curEventItem.Profile = profile;
        curEventItem.Replica = replica;
        curEventItem.Traits = eventTraits;

        // Если последний(Или уже воспроизводимый) звук находится в очереди и это событие не разрешает дублирование, то скипаем
        if (lastEvent != null)
        {
            // An event of the same type and profile as the tail of the line, or as the playing
            // event when the queue is empty, is dropped.
            if (lastEvent.Type == voiceEvent.Type && lastEvent.Profile == profile)
                return;

            switch (eventTraits.BusyAction)
            {
            case BusyActionE.Skip:
                return;
            case BusyActionE.Replace:
                // Replace interrupts the playing or front event unless that event has a strictly
                // higher priority. PlayEvent cuts the current clip, and the queue is left intact.
                if (eventTraits.Priority < curEvent.Traits.Priority)
                    return;
                else
                {
                    PlayEvent(curEventItem);
                    return;
                }
            case BusyActionE.Queue:
                // Если есть в очереди то скипаем, если нет то вставляем таким образом что бы сохранилась сортировка по приоритету
                int find = _queue.FindIndex(queueItem => eventTraits.Priority > queueItem.Traits.Priority);
                // A waiting item with the same profile and type blocks a second copy; the active
                // event is not part of this search.
                if (_queue.Find(a => a.Profile == profile && a.Type == voiceEvent.Type) == null)
                    _queue.Insert(find == -1 ? _queue.Count : find, curEventItem);
                return;
            }
        }

        // Nothing is playing or waiting, so the event starts at once.
        PlayEvent(curEventItem);
    }

    /// <summary>
    /// Entry point for announcer events. It uses the computer sound profile from settings, or -1
    /// when the settings have none. Types whose traits lack OnLocation are ignored here; every
    /// computer-voice row in Init sets it.
    /// </summary>
    public void ProcessComputerEvent(ServerData.SoundProfileEntry.EventE type)
    {
        // Получаем традиты
        EventTraits eventTraits = GetEventTraits(type);
        if (eventTraits == null)
        {
            UnityEngine.Debug.LogWarning("traits == null");
            return;
        }

        VoiceEvent voiceEvent = new VoiceEvent();
        voiceEvent.Type = type;
        voiceEvent.ProfileId = ModelGame.I.ServerData.Settings.ComputerSoundProfile == null ? -1 : ModelGame.I.ServerData.Settings.ComputerSoundProfile.Id;

        // Если событие только для локации
        if (eventTraits.OnLocation)
        {
            // проверяем находится ли игрок сейчас на локации, если нет то добавляем в отложенные, которые проиграем при заходе на локацию
            if (ModelGame.I.State != ModelGame.StateE.Normal || ModelGame.I.IsInRunner)
            {
                // Only one pending event per type is kept, so repeated triggers while away lead to
                // a single announcement later.
                if (_locationEvents.Find(a => a.Type == type) == null)
                    _locationEvents.Add(voiceEvent);
                return;
            }

            // иначе проигрывается сразу же
            ProcessEvent(voiceEvent);
        }
    }

    /// <summary>
    /// Stopping the source is enough: the next Update sees it silent and either plays the next
    /// queued item or clears the active event.
    /// </summary>
    public void SkipCurrentVoice()
    {
        _source.Stop();
    }

    /// <summary>
    /// Checks only that the profile defines lines for the type; clips are neither loaded nor
    /// verified.
    /// </summary>
    public bool HasVoice(int profileId, SoundProfileEntry.EventE type)
    {
        Profile profile = GetProfile(profileId);
        if (profile == null)
            return false;

        Replica replica = profile.GetReplica(type);
        if (replica == null)
            return false;
        return true;
    }

    /// <summary>
    /// Removes only the first queued item that matches the predicate.
    /// </summary>
    public void RemoveFromQueue(Predicate<EventItem> pred)
    {
        int index = _queue.FindIndex(pred);
        if (index != -1)
            _queue.RemoveAt(index);
    }

    /// <summary>
    /// Drops waiting items only; the current clip keeps playing.
    /// </summary>
    public void ClearQueue()
    {
        _queue.Clear();
    }

    // public fields
    public float Volume
    {
        get { return _volume; }
        set
        {
            // Applied to the source at once; Init applies the stored value again whenever it runs.
            _volume = value;
            ApplyVolume();
        }
    }

    ////////////////////////////////////////////////////////////////////////// Events //////////////////////////////////////////////////////////////////////////

    void OnExitFromRunner(Assets.Plugins.Evolution.Protocols.ExitFromRunner msg)
    {
        // Passing Normal as the previous state keeps the storage-full announcements when pending
        // events are flushed after the runner.
        ProcessAllLocationEvents(ModelGame.StateE.Normal);
    }

    /// <summary>
    /// Leaving battle triggers equipment checks, and entering Normal flushes pending location
    /// events. The checks run first, so their announcements are deferred or played according to the
    /// game state at that moment.
    /// </summary>
    void OnModelGameStateChanged(Assets.Plugins.Evolution.Protocols.ModelGameStateChanged msg)
    {
        if (msg.Prev == ModelGame.StateE.InBattle)
        {
            // Проверяем снаряжение после боя
            ModelUnit player = ModelGame.I.Player;
            // Nothing is said when the player has no second weapon; only an empty one counts.
            if (player != null && player.SecondWeaponParams != null && player.SecondWeaponParams.TotalAmmo == 0)
                ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.SecondWeaponAmmoMissingAfterBattle);

            Assets.Plugins.GameModel.ModelWarehouse warehouse = ModelGame.I.Warehouse;
            if (warehouse != null)
            {
                // Zero unique grenade or heal-potion items triggers the matching announcement.
                int grenadeCount = warehouse.GetUniqueCountByType(ServerData.Item.TypeE.Grenade);
                if (grenadeCount == 0)
                    ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.GrenadeMissingAfterBattle);

                int medpackCount = warehouse.GetUniqueCountByType(ServerData.Item.TypeE.HealPotion);
                if (medpackCount == 0)
                    ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.MedpackMissingAfterBattle);
            }
        }

        if (msg.Current == ModelGame.StateE.Normal)
            ProcessAllLocationEvents(msg.Prev);
    }

    /// <summary>
    /// Plays pending events in the order they were deferred. They go straight to ProcessEvent
    /// without the location check, so they are not deferred again. After a restart or from the None
    /// state, the four mine and reactor full types are discarded; other types, ResourceLimitReached
    /// included, still go through.
    /// </summary>
    void ProcessAllLocationEvents(ModelGame.StateE prevState)
    {
        while (_locationEvents.Count > 0)
        {
            // Removing each event before processing it means it is handled once, even when
            // ProcessEvent drops it.
            VoiceEvent voiceEvent = _locationEvents[0];
            _locationEvents.RemoveAt(0);

            // После перезапуска не сообщаем о заполненных складах
            bool isRestart = prevState == ModelGame.StateE.InRestart || prevState == ModelGame.StateE.None;
            bool isStorageFull = voiceEvent.Type == ServerData.SoundProfileEntry.EventE.IronMineFull
                || voiceEvent.Type == ServerData.SoundProfileEntry.EventE.MagmatitMineFull
                || voiceEvent.Type == ServerData.SoundProfileEntry.EventE.KristalitMineFull
                || voiceEvent.Type == ServerData.SoundProfileEntry.EventE.ReactorFull;
            if (isRestart && isStorageFull)
                continue;

            ProcessEvent(voiceEvent);
        }
    }

    /// <summary>
    /// Handlers from here on map particular message values to announcements through
    /// ProcessComputerEvent and ignore all other values.
    /// </summary>
    void OnBuildingLaboratoryEvent(Evolution.Protocols.Locations.BuildingLaboratoryEvent msg)
    {
        if (msg.EventType == Evolution.Protocols.Locations.BuildingLaboratoryEvent.EventTypeE.CompleteResearch)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.TechCompleted);
    }

    void OnBuildingWorkshopEvent(Evolution.Protocols.Locations.BuildingWorkshopEvent msg)
    {
        if (msg.EventType == Evolution.Protocols.Locations.BuildingWorkshopEvent.EventTypeE.ProduceComplete)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.ArsenalProductCompleted);
    }

    void OnBuildingPolygonEvent(Evolution.Protocols.Locations.BuildingPolygonEvent msg)
    {
        if (msg.EventType == Evolution.Protocols.Locations.BuildingPolygonEvent.EventTypeE.TrainComplete)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.PolygonTrainCompleted);
    }

    void OnLocationBuildingEvent(Evolution.Protocols.Locations.LocationBuildingEvent msg)
    {
        // Repair and Broken each map to their own announcement.
        if (msg.EventType == Evolution.Protocols.Locations.LocationBuildingEvent.EventE.Repair)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.BuildingRepair);
        else if (msg.EventType == Evolution.Protocols.Locations.LocationBuildingEvent.EventE.Broken)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.BuildingBroken);
    }

    void OnLocationAssaultEvent(Evolution.Protocols.Locations.LocationAssaultEvent msg)
    {
        if (msg.EventType == Evolution.Protocols.Locations.LocationAssaultEvent.EventTypeE.AttackStarted)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.BaseAttacked);
    }

    void OnLocationZrkEvent(Evolution.Protocols.Locations.LocationZrkEvent msg)
    {
        if (msg.EventType == Evolution.Protocols.Locations.LocationZrkEvent.EventTypeE.BombCreated)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.RocketCreated);
    }

    void OnLocationSabotageEvent(Evolution.Protocols.Locations.LocationSabotageEvent msg)
    {
        if (msg.EventType == Evolution.Protocols.Locations.LocationSabotageEvent.EventE.Captured)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.MineCaptured);
    }

    void OnDominionEvent(Evolution.Protocols.Locations.DominionEvent msg)
    {
        if (msg.EventType == Evolution.Protocols.Locations.DominionEvent.EventTypeE.Captured)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.DominatorStart);
    }

    void OnTraderEvent(Evolution.Protocols.Locations.TraderEvent msg)
    {
        if (msg.EventType == Evolution.Protocols.Locations.TraderEvent.EventTypeE.StartMission)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.TraderStart);
    }

    void OnLocationAnomalyEvent(Evolution.Protocols.Locations.LocationAnomalyEvent msg)
    {
        if (msg.EventType == Evolution.Protocols.Locations.LocationAnomalyEvent.EventTypeE.Added)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.AnomalyStart);
    }

    void OnQuestManagerEvent(Evolution.Protocols.Locations.QuestManagerEvent msg)
    {
        if (msg.EventType == Evolution.Protocols.Locations.QuestManagerEvent.EventTypeE.StartAssaultQuest)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.NewAssaultQuest);
    }

    void OnEmbassyEvent(Evolution.Protocols.Locations.EmbassyEvent msg)
    {
        // After a successful sync, announces once if at least one friend has WinsMaxium, then
        // stops looking.
        if (msg.EventType != Evolution.Protocols.Locations.EmbassyEvent.EventTypeE.SyncSuccess)
            return;

        foreach (var friend in msg.Model.Friends)
        {
            if (friend.WinsMaxium)
            {
                ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.FriendHasBonus);
                return;
            }
        }
    }

    void OnBuildingFactoryEvent(Evolution.Protocols.Locations.BuildingFactoryEvent msg)
    {
        if (msg.EventType == Evolution.Protocols.Locations.BuildingFactoryEvent.EventTypeE.CompleteProduce)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.FactoryItemImprove);
    }

    void OnGoalsChange(Evolution.Protocols.Game.GoalsChange msg)
    {
        if (msg.Type == Evolution.Protocols.Game.GoalsChange.TypeE.Added)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.GameMissionUpdated);
    }

    void OnMineResourcesLimit(Evolution.Protocols.Locations.MineResourcesLimit msg)
    {
        // Mines without resource data stay silent.
        ModelResMining resMining = msg.Building.ResMining;
        if (resMining == null || resMining.ResItem == null)
            return;

        // Steklovit maps to KristalitMineFull, Steel or Metal to IronMineFull, Magmatit or Gold to
        // MagmatitMineFull and Mineral to ReactorFull; other types are ignored.
        switch (resMining.ResItem.Type)
        {
        case ServerData.Item.TypeE.Steklovit:
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.KristalitMineFull);
            break;
        case ServerData.Item.TypeE.Steel:
        case ServerData.Item.TypeE.Metal:
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.IronMineFull);
            break;
        case ServerData.Item.TypeE.Magmatit:
        case ServerData.Item.TypeE.Gold:
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.MagmatitMineFull);
            break;
        case ServerData.Item.TypeE.Mineral:
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.ReactorFull);
            break;
        }
    }

    void OnLocationModelChanged(Evolution.Protocols.Locations.LocationModelChanged msg)
    {
        // Acts only when units were killed and every unit on the location is dead.
        if (msg.Change != Evolution.Protocols.Locations.LocationModelChanged.ChangeE.UnitsKilled || !msg.Location.IsAllDead)
            return;

        ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.LocationIsClear);

        ModelGlobe.GeoPoint geoPoint = ModelGame.I.Globe.GetGeoPoint(msg.Location);
        if (geoPoint == null)
            return;

        // Announces GeoPointUnlocked for each child point that is neither NotAvailable nor Hidden.
        // The pending list and the queue refuse a second entry of the same type, which limits
        // repeats when several children qualify.
        foreach (var child in geoPoint.Children)
        {
            ModelGlobe.GeoPoint.StateE state = child.GetLocalState(false, true);
            if (state != ModelGlobe.GeoPoint.StateE.NotAvailable && state != ModelGlobe.GeoPoint.StateE.Hidden)
                ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.GeoPointUnlocked);
        }
    }

    void OnDialogFinished(Evolution.Protocols.Game.DialogFinished msg)
    {
        // Announces when the dialog's geo point is now neither NotAvailable nor Hidden.
        ModelGlobe.GeoPoint geoPoint = ModelGame.I.Globe.GetGeoPoint(msg.Dialog);
        if (geoPoint == null)
            return;

        ModelGlobe.GeoPoint.StateE state = geoPoint.GetLocalState(false, true);
        if (state != ModelGlobe.GeoPoint.StateE.NotAvailable && state != ModelGlobe.GeoPoint.StateE.Hidden)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.GeoPointUnlocked);
    }

    void OnModelOrdealsEvent(Evolution.Protocols.Game.ModelOrdealsEvent msg)
    {
        if (msg.EventType != Evolution.Protocols.Game.ModelOrdealsEvent.EventTypeE.Completed || msg.Ordeal == null)
            return;

        // Ordeals without a location, or whose location has no geo point, produce nothing. This
        // handler reads GetState, while the others use GetLocalState(false, true).
        ModelGlobe.GeoPoint geoPoint = msg.Ordeal.Location == null ? null : ModelGame.I.Globe.GetGeoPoint(msg.Ordeal.Location.Id);
        if (geoPoint == null)
            return;

        ModelGlobe.GeoPoint.StateE state = geoPoint.GetState();
        if (state != ModelGlobe.GeoPoint.StateE.NotAvailable && state != ModelGlobe.GeoPoint.StateE.Hidden)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.GeoPointUnlocked);
    }

    void OnOverlordEvent(Evolution.Protocols.Locations.OverlordEvent msg)
    {
        if (msg.EventType == Evolution.Protocols.Locations.OverlordEvent.EventTypeE.StartMission)
            ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.OverlordStart);
    }

    ////////////////////////////////////////////////////////////////////////// Local classes //////////////////////////////////////////////////////////////////////////

    public class EventTraits
    {
        /// <summary>
        /// Higher values go first in the queue and decide Replace; every row in Init uses 0.
        /// </summary>
        public int Priority;                            // Приоритет воспроизведения
        /// <summary>
        /// Seconds that must pass since the last start of any line; 0 turns the check off.
        /// </summary>
        public int Interval;                    // Минимальный интервал воспроизведения
        /// <summary>
        /// Seconds that must pass since the last start of this same type; 0 turns the check off.
        /// </summary>
        public float IntervalSequence;         // Интервал между этим и крайним проигрывание того же скилла
        /// <summary>
        /// Seconds a queued item may wait before Update discards it; 0 means it waits with no
        /// limit.
        /// </summary>
        public int WaitTime;                                    // Время секунд сколько ждем прежде чем проигрывать
        /// <summary>
        /// A value of 1 or more skips the random check.
        /// </summary>
        public float Chance = 1.0f;                                     // Шанс воспроизведения
        /// <summary>
        /// Set for announcer types; ProcessComputerEvent ignores types without it.
        /// </summary>
        public bool OnLocation;                                    // Ждать прихода на локацию, для компьютерной озвучки
        public BusyActionE BusyAction = BusyActionE.Queue;              // Действие для вновь активного события
        /// <summary>
        /// Written by PlayEvent and shared by all profiles; -1 means this type has never started.
        /// </summary>
        public float LastStartTime = -1.0f;                             // Время последнего воспроизведения

        ////////

        public EventTraits(int priority, int interval, int waitTime, BusyActionE busyAction, float chance, float intervalSequence = 0.0f, bool onLocation = false)
        {
            Priority = priority;
            Interval = interval;
            IntervalSequence = intervalSequence;
            WaitTime = waitTime;
            BusyAction = busyAction;
            Chance = chance;
            OnLocation = onLocation;
        }
    }

    /// <summary>
    /// All candidate files for one event type in one profile, plus the minimum gap Period that
    /// ProcessEvent checks.
    /// </summary>
    public class Replica
    {
        public ServerData.SoundProfileEntry.EventE Type { get; private set; }
        public List<string> Sounds { get; private set; }                       // список возможных звуковых файлов
        public float Period { get; set; }                   // Минимальный интервал проигрывания

        public Replica(ServerData.SoundProfileEntry.EventE type)
        {
            Sounds = new List<string>();
            Type = type;
            Period = 0.0f;
        }

        public string GetRandom()
        {
            // Integer Random.Range excludes the upper bound, so any index from 0 to Count - 1 can
            // come up.
            return Sounds[UnityEngine.Random.Range(0, Sounds.Count)];
        }
    }

    /// <summary>
    /// Parses a server sound profile into replicas and caches clips loaded from Resources.
    /// </summary>
    public class Profile
    {
        public readonly Dictionary<SoundProfileEntry.EventE, Replica> ReplicaList = new Dictionary<SoundProfileEntry.EventE, Replica>();      // список всевозможного набора звуков в этом профиле
        public readonly Dictionary<string, AudioClip> ClipList = new Dictionary<string, AudioClip>();            // список звуков в этом профиле

        public readonly VoiceController Owner;

        ////////

        public Profile(VoiceController owner, ServerData.SoundProfile data)
        {
            Owner = owner;
            // Entries for the same event merge into one replica. Its Period becomes the largest
            // value any entry asks for: 0 for PlayAlways entries, otherwise SoundsPeriodInSec from
            // battle settings, so a single non-PlayAlways entry is enough to set it.
            foreach (var entry in data.Sounds)
            {
                if (entry.SoundName == string.Empty)
                    continue;

                Replica replica;
                if (!ReplicaList.TryGetValue(entry.Event, out replica))
                {
                    replica = new Replica(entry.Event);
                    ReplicaList.Add(entry.Event, replica);
                }

                // Парсим список возможных реплик разделенных зяпятой
                string[] screams = entry.SoundName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // схлопываем пробелы
                for (int i = 0; i < screams.Length; i++)
                    screams[i] = screams[i].Trim();
                // Names are split on commas and trimmed, so "a, b" appends a and b to any sounds
                // already gathered for this event.
                replica.Sounds.InsertRange(replica.Sounds.Count, screams);      // Добавляем все найденные реплики в список

                // устанавливаем макс период проигрывания событий в секундах.
                replica.Period = Mathf.Max(replica.Period, entry.PlayAlways ? 0.0f : ModelGame.I.ServerData.SettingsBattle.SoundsPeriodInSec);
            }
        }

        /// <summary>
        /// Loads a clip on its first request and caches it. Failed loads are not cached, so they
        /// are tried again on every call.
        /// </summary>
        public AudioClip GetClip(string soundName)
        {
            AudioClip clip;
            if (!ClipList.TryGetValue(soundName, out clip))
            {
                UnityEngine.Object obj = null;

                string voiceFolder = Owner.VoicePath;
                // A prefix before the first underscore selects a subfolder, so "abc_1" loads
                // VoicePath + "abc/abc_1". A name with no underscore, or one that starts with it,
                // loads straight from VoicePath.
                int index = soundName.IndexOf('_');
                if (index != -1 && index > 0)
                {
                    string folder = soundName.Substring(0, index);
                    voiceFolder += folder + "/";
                }

                obj = Resources.Load(voiceFolder + soundName);

                // Any loaded object that is not an AudioClip counts as missing.
                clip = obj as AudioClip;
                if (clip == null)
                    return null;

                ClipList.Add(soundName, clip);
            }

            return clip;
        }

        public Replica GetReplica(SoundProfileEntry.EventE type)
        {
            Replica clip;
            if (ReplicaList.TryGetValue(type, out clip))
                return clip;
            return null;
        }

        public bool Loaded { get; private set; }
        /// <summary>
        /// Does nothing while Loaded is set; otherwise it runs every sound of every replica through
        /// GetClip. PlayEvent loads clips through GetClip whether or not the profile is Loaded.
        /// </summary>
        public void Load()
        {
            if (Loaded)
                return;
            Loaded = true;

            foreach (var replicaKeyVal in ReplicaList)
                foreach (var soundName in replicaKeyVal.Value.Sounds)
                    GetClip(soundName);
        }

        /// <summary>
        /// Releases every cached clip and resets Loaded, so a later Load preloads again.
        /// </summary>
        public void Unload()
        {
            Loaded = false;

            foreach (var clip in ClipList)
                Resources.UnloadAsset(clip.Value);
            ClipList.Clear();
        }
    }

    /// <summary>
    /// What ProcessEvent does when something is already playing or waiting: Skip drops the new
    /// event, Replace interrupts unless the current event has a higher priority, and Queue inserts
    /// by priority.
    /// </summary>
    public enum BusyActionE
    {
        Skip = 0,
        Replace,
        Queue
    }

    /// <summary>
    /// One waiting or playing event; its WaitTime counts down only while it sits in the queue.
    /// </summary>
    public class EventItem
    {
        public SoundProfileEntry.EventE Type;
        public Profile Profile;
        public Replica Replica;
        public EventTraits Traits;
        public Vector3 Pos;
        public float Volume;
        public float WaitTime;
        public object Data;
    }
}
