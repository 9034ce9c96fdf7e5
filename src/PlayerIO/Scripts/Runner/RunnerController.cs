/*
 * Runs a lane-based chase minigame: Fido follows an enemy along a chain of tube sections, firing
 * automatically, while a small AI makes the enemy dodge and jump. Start fills the pools, lays out
 * three sections and puts both units on the middle one. Update then drives a state machine: an
 * intro camera pan with phrases, the running loop (AI, enemy, Fido, camera, GUI), and win or lose
 * outros. When Fido finishes a section, the one behind him goes back to the pool and a new random
 * section is appended. Bullets, missiles, obstacles and bonuses report back through the internal
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Random = UnityEngine.Random;

public class RunnerController : MonoBehaviour
{
    /// <summary>
    /// Start fills the route to this count, and UpdateFido removes one section and appends one per
    /// crossing, so the count stays at three. Fido and the enemy start on index 1, which leaves
    /// index 0 behind them for the trailing camera and index 2 ahead of them.
    /// </summary>
    private const int MIN_ROUTE_SECTIONS_COUNT = 3;
    /// <summary>
    /// Compared with _totalSectionsCounter, which counts every section ever appended. The first two
    /// sections get no obstacles and the third gets them. With MIN_ROUTE_SECTIONS_COUNT at 3, the
    /// last section built in Start is already populated.
    /// </summary>
    private const int SECTION_WITHOUT_OBSTACLES_COUNT = 2;

    /// <summary>
    /// Crash is entered on an obstacle hit and held for _fidoCrashDuration seconds. While in Crash,
    /// UpdateFido skips all speed changes and shooting, so Fido keeps the reduced speed set by the
    /// hit.
    /// </summary>
    private enum FidoState
    {
        Run,
        Crash
    }

    /// <summary>
    /// Keyboard keys read in UpdateFido and swipe gestures from OnGUIGesture both end up in
    /// DoInputRemap, so both inputs share one set of lane rules.
    /// </summary>
    public enum InputRemap
    {
        GoLeft,
        GoRight,
        Missile
    }

    /// <summary>
    /// Center, Left and Right are the floor lanes. When obstacles are placed they map to
    /// FilteredTrajectory1, 2 and 3 respectively. Up and the four diagonal values are used only by
    /// the enemy AI for climbing onto and dropping off the top path. Win and DamageMissile map them
    /// back to floor lanes.
    /// </summary>
    public enum PathType
    {
        Center,
        Left,
        Right,
        Up,
        LeftUp,
        LeftDown,
        RightUp,
        RightDown
    }

    /// <summary>
    /// The shown transitions are Intro to Running at the end of UpdateIntro, then Running to
    /// OutroWin through Win or to OutroLose through Lose. Update chooses which per-frame methods
    /// run from this value.
    /// </summary>
    private enum RunnerState
    {
        Running,
        Win,
        Lose,
        Intro,
        OutroWin,
        OutroLose
    }

    /// <summary>
    /// Assigned in Start, so it is null before this component's Start has run. The internal
    /// callbacks such as Damage and OnObstacleTriggerEnter are reachable from other components
    /// through it.
    /// </summary>
    public static RunnerController I { get; private set; }
    /// <summary>
    /// Stays null until the run ends. Lose creates it with only the failure text, and
    /// CalculateStats fills it with duration, hit count, pickup count and a speed score on a win.
    /// </summary>
    public RunnerStats Stats { get; private set; }

    /// <summary>
    /// Shot picks one of these at random for each bullet fired.
    /// </summary>
    private readonly static string[] _shotSounds = new string[]
    {
        "mg_robodog_shot1",
        "mg_robodog_shot2",
    };

    /// <summary>
    /// UpdateFido writes a random entry into the FSM string variable every frame, so each step the
    /// FSM plays can use a different sound.
    /// </summary>
    private readonly static string[] _stepSounds = new string[]
    {
        "mg_robodog_step1",
        "mg_robodog_step2",
        "mg_robodog_step3",
        "mg_robodog_step4",
    };

    /// <summary>
    /// Replaced with a fresh instance in every OnEnable and disposed in OnDisable. This lets the
    /// gesture subscription be added again after the component is disabled and re-enabled.
    /// </summary>
    private Yarx.CompositeDisposable _subscriptions = new Yarx.CompositeDisposable();
    private int _totalSectionsCounter;
    
    /// <summary>
    /// A scratch transform used only by SetStartTransform as a temporary parent to line up section
    /// joints. It is destroyed in OnDestroy.
    /// </summary>
    private GameObject _helper;

    /// <summary>
    /// Parent for every inactive pooled section, obstacle and bullet, so they stay out of the live
    /// route hierarchy.
    /// </summary>
    private GameObject _cacheRoot;
    /// <summary>
    /// Each key is the RunnerRoute of the first instance pooled for a prefab index. Lookups scan
    /// for a matching PrefabIndex instead of using the key itself, so the key serves only as a
    /// representative of that prefab. Each stack holds the inactive instances ready for reuse.
    /// </summary>
    private Dictionary<RunnerRoute, Stack<GameObject>> _cacheSections = new Dictionary<RunnerRoute, Stack<GameObject>>();
    /// <summary>
    /// Obstacle pools are kept per lane because the central, left and right prefab arrays are
    /// different. PrefabIndex is an index into that lane's array, so the same number can mean a
    /// different prefab in each dictionary.
    /// </summary>
    private Dictionary<RunnerObstacle, Stack<GameObject>> _cacheCentralObstacles = new Dictionary<RunnerObstacle, Stack<GameObject>>();
    private Dictionary<RunnerObstacle, Stack<GameObject>> _cacheLeftObstacles = new Dictionary<RunnerObstacle, Stack<GameObject>>();
    private Dictionary<RunnerObstacle, Stack<GameObject>> _cacheRightObstacles = new Dictionary<RunnerObstacle, Stack<GameObject>>();
    private Stack<RunnerBullet> _cacheBullets = new Stack<RunnerBullet>();

    /// <summary>
    /// Live sections in travel order, each holding the section GameObject and its RunnerRoute.
    /// Index 0 is behind Fido, index 1 holds Fido, and the last entry is the furthest section
    /// ahead.
    /// </summary>
    private List<Tuple<GameObject, RunnerRoute>> _currentRoute = new List<Tuple<GameObject, RunnerRoute>>();

    private RunnerState _currentState = RunnerState.Intro;
    /// <summary>
    /// Set in SetStartPositions as EnemyMaxSpeed × MaxTime, for example 0.25 × 120 = 30 units.
    /// UpdateEnemy calls Lose once the enemy's travelled distance exceeds it, and the GUI shows
    /// both units' distances against it.
    /// </summary>
    private float _maxDistance;
    /// <summary>
    /// Missile charge from 0 to 100. Each bonus pickup adds MissileBonusPercent, clamped at 100,
    /// and DoInputRemap fires a missile only at exactly 100, after which the charge resets to 0.
    /// </summary>
    private int _currentMissilePercent;
    /// <summary>
    /// Makes the animation events and camera capture at the top of UpdateIntro run only on the
    /// first intro frame.
    /// </summary>
    private bool _isStarted;
    private bool _isFarDistanceWarningShowed;
    private bool _isFarDistanceWarningShowed2;
    /// <summary>
    /// Each entry pairs phrase text with a shown flag. UpdateIntro sets the flag after displaying
    /// the phrase, so each phrase appears once even though its time slot spans many frames.
    /// </summary>
    private List<Tuple<string, bool>> _introPhrases = new List<Tuple<string,bool>>();
    private float _introTimer;

    /// <summary>
    /// Camera pose captured on the first intro frame and again in Win. The intro returns the camera
    /// to it, and stage 1 of the win outro moves the camera away from it.
    /// </summary>
    private Vector3 _transitionCameraStartPos;
    private Quaternion _transitionCameraStartRot;

    /// <summary>
    /// Shared by both outros. Besides measuring time, it is passed as the yaw angle in degrees to
    /// Quaternion.Euler, so the orbiting camera turns one degree per second of timer.
    /// </summary>
    private float _outroTimer;
    /// <summary>
    /// Win outro stages: stage 0 holds for 2 s, stage 1 moves the camera to the enemy over 2 s, and
    /// stage 2 orbits for 0.5 s before the RunnerWin GUI is requested.
    /// </summary>
    private float[] _outroWinStageDurations = new float[] { 2f, 2f, .5f };

    private int _currentStage;

    /// <summary>
    /// Seconds Fido stays in FidoState.Crash after an obstacle hit, measured by _fidoTimer, which
    /// the hit resets to 0.
    /// </summary>
    private float _fidoCrashDuration = .5f;
    /// <summary>
    /// Speed in world units per second along the current spline. UpdateFido converts it into a
    /// SplineT step by dividing by the spline length.
    /// </summary>
    private float _fidoCurrentSpeed;
    private float _fidoTimer;
    private FidoState _fidoCurrentState;
    /// <summary>
    /// Minimum seconds between automatic shots. _fidoShotTimer advances only while the enemy is
    /// inside RangeFiring, and a shot also needs both units on the same lane.
    /// </summary>
    private float _fidoShotDelay = .3f;
    private float _fidoShotTimer;
    /// <summary>
    /// Alternates between 0 and 1 after each shot, so bullets leave from the left and right fire
    /// bones in turn.
    /// </summary>
    private int _fidoFireBoneIndex;
    /// <summary>
    /// Slots 0 and 1 hold the left and right fire bones. Shot fills them lazily through
    /// InitFireBones the first time the current slot is null.
    /// </summary>
    private Transform[] _fidoFireBones = new Transform[2];
    private string _wpnFireRight = "wpn_fire_r";
    private string _wpnFireLeft = "wpn_fire_l";
    private float _fidoLastDamageTimer;
    private float _fidoObstacleDifficultyDelay = 10f;
    /// <summary>
    /// Compared by reference with the collider passed to OnObstacleTriggerEnter, so only Fido's own
    /// collider can cause an obstacle hit.
    /// </summary>
    private BoxCollider _fidoCollider;
    private ContentFxs _fidoContentFx;

    /// <summary>
    /// Each Update* method moves a unit by the factor Time.deltaTime × smoothness of the remaining
    /// gap to its spline target. At 60 fps, 3.14 / 60 ≈ 0.05, so about 5% of the gap closes per
    /// frame. SetStartPositions sets these to 10000 for one pass; Lerp clamps the factor to 1, so
    /// the units snap into place.
    /// </summary>
    public float FidoSmoothness = 3.14f; // slow effect
    public float EnemySmoothness = 3.14f; // slow effect
    public float CameraSmoothness = 3.14f; // slow effect

    /// <summary>
    /// Together with EnemyMaxSpeed, sets _maxDistance. Start overwrites this and most of the tuning
    /// fields below with RunnerData when that data exists.
    /// </summary>
    public float MaxTime = 120;
    /// <summary>
    /// Chance that an obstacle point gets obstacles on two lanes instead of one. Missile bonuses
    /// are only placed next to single obstacles.
    /// </summary>
    public float DoubleObstacleProb = 0.6f;
    /// <summary>
    /// Charge added per pickup. At 20, five pickups take the charge from 0 to 100.
    /// </summary>
    public int MissileBonusPercent = 20;
    public float MissileBonusProb = 0.5f;
    /// <summary>
    /// Caps missile bonuses per section. Start does not take this value from RunnerData.
    /// </summary>
    public int MissileBonusMaxCountPerSection = 2;

    public float FidoStartSpeed = 0.1f;
    public float FidoAccel = 0.005f;
    public float FidoMaxSpeed = 0.3f;
    public int FidoBulletDamage = 1;
    public int FidoMissileDamage = 10;
    /// <summary>
    /// Multiplies Fido's current speed on each obstacle hit. With 0.5 and a speed of 0.3, Fido
    /// drops to 0.15.
    /// </summary>
    public float FidoObstacleHitMultiplier = 0.5f;

    /// <summary>
    /// When false, Update skips UpdateAI, so the enemy stays on whatever path it has and only moves
    /// forward.
    /// </summary>
    public bool EnableAI = true;

    public float EnemyStartSpeed = 0.25f;
    public float EnemyAccel = 0.005f;
    public float EnemyMaxSpeed = 0.25f;
    /// <summary>
    /// The floor and top durations are ranges for Random.Range in ResetDurations. They set how long
    /// the enemy stays on the floor lanes or on the top path before the AI may change between them.
    /// </summary>
    public float EnemyFloorDurationMin = 5f;
    public float EnemyFloorDuration = 10f;
    public float EnemyTopDurationMin = 5f;
    public float EnemyTopDuration = 7f;
    /// <summary>
    /// Read by CheckObstacle for every unit passed to it. Only obstacles ahead of the unit on its
    /// lane and within this straight-line distance count as a threat.
    /// </summary>
    public float EnemyObstacleWarningRange = 3f;
    /// <summary>
    /// Head start given to the enemy. SetStartPositions clamps it to the enemy spline's length,
    /// places Fido that far back along the section, and counts it in the enemy's Distance.
    /// </summary>
    public float EnemyStartDistance = 30f;
    /// <summary>
    /// Reduced by Damage and DamageMissile. Reaching 0 or below while Running triggers Win.
    /// _enemyMaxHealth keeps the starting value for the health bar.
    /// </summary>
    public int EnemyHealth = 100;
    public float EnemyObstacleHitMultiplier = 0.5f;

    //cahced in the scene stuff
    public GameObject[] TubePrefabs;
    public GameObject[] LeftObstacles;
    public GameObject[] CentralObstacles;
    public GameObject[] RightObstacles;
    public RunnerUnitController Fido;
    public RunnerUnitController Enemy;
    public Camera RunnerCamera;
    public GameObject BulletPrefab;
    public GameObject RocketPrefab;
    public GameObject RocketExplosionFx;
    public GameObject RocketBonusPrefab;
    public GameObject RocketBonusPickupFxPrefab;
    public GameObject DustFx;

    //test member
    public bool TestAI;
    public bool TestObstacles;
    public bool TestObstaclesDisable;
    /// <summary>
    /// Straight-line distance from Fido to the enemy, written each UpdateFido. RangeMin and
    /// RangeFiring split it into bands: too close, where Fido falls back; the firing band, where
    /// Fido shoots and matches speed; and out of range, where Fido only accelerates.
    /// </summary>
    public float RangeCurrent;
    public float RangeMin = 7f;
    public float RangeFiring = 14f;
    /// <summary>
    /// Fraction of a section the camera trails behind Fido along the camera spline. UpdateCamera
    /// clamps it to 0..1.
    /// </summary>
    public float CameraOffset;

    /// <summary>
    /// Damage increments the hit count. When it reaches the random maximum, the AI moves the enemy
    /// to another floor lane and ResetHitsCounts picks a new maximum from 2 to 5. The maximum
    /// starts at 0, so the first floor-lane AI check with no obstacle ahead and floor time left
    /// also moves the enemy sideways.
    /// </summary>
    private int _enemyHitsCount;
    private int _enemyHitsMaxCount;

    private float _enemyCurrentSpeed;
    private float _enemyTimer;
    private float _enemyCurrentFloorDuration;
    private float _enemyCurrentTopDuration;
    private ContentFxs _enemyContentFx;

    private float _enemyMaxHealth;

    /// <summary>
    /// FSM string variable the step sound is read from. Start fetches it once, and UpdateFido
    /// rewrites its value.
    /// </summary>
    private HutongGames.PlayMaker.FsmString _stepSoundName;

    /// <summary>
    /// These counters and _gameDuration feed CalculateStats on a win. _gameDuration grows only
    /// during Running frames.
    /// </summary>
    private int _fidoObastacleHitCount;
    private int _fidoMissilePickupCount;
    private float _gameDuration;

    private void OnEnable()
    {
        _subscriptions = new Yarx.CompositeDisposable();

        // Swipes reach DoInputRemap through this subscription whatever _currentState is. Arrow
        // keys and space are read only inside UpdateFido.
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIGesture>(OnGUIGesture));
    }

    private void OnDisable()
    {
        _subscriptions.Dispose();
    }

    private void OnDestroy()
    {
        // Destroys the live route sections and the pooled section objects. Item2 is the
        // RunnerRoute component and Item1 its GameObject.
        SoundController.I.UnloadRunnerSounds();

        foreach (var item in _currentRoute)
        {
            Destroy(item.Item2);
            Destroy(item.Item1);
        }
        _currentRoute.Clear();

        foreach (var kvp0 in _cacheSections)
        {
            foreach (var item0 in kvp0.Value)
            {
                Destroy(item0);
            }
            kvp0.Value.Clear();
        }

        _cacheSections.Clear();

        Destroy(_helper);
    }

    void Start()
    {
        // The order below matters. The pools must exist before AddSectionToTheRoute pulls sections
        // from them, and _helper must exist before SetStartTransform uses it.
        I = this;

        _introPhrases.Clear();
        _introPhrases.Add(new Tuple<string, bool>(ModelGame.I.ServerData.GetPhrase("RunnerIntroPhrase1"), false));
        _introPhrases.Add(new Tuple<string, bool>(ModelGame.I.ServerData.GetPhrase("RunnerIntroPhrase2"), false));
        _introPhrases.Add(new Tuple<string, bool>(ModelGame.I.ServerData.GetPhrase("RunnerIntroPhrase3"), false));

        CreateCache();
        _helper = new GameObject("RunnerHelper");

        while (_currentRoute.Count < MIN_ROUTE_SECTIONS_COUNT)
        {
            AddSectionToTheRoute();
        }

        // Both units start on section index 1, so section 0 is behind them for the camera and
        // section 2 lies ahead.
        Fido.CurrentRouteSection = _currentRoute[1].Item2;
        if (FidoStartSpeed > FidoMaxSpeed)
        {
            FidoStartSpeed = FidoMaxSpeed;
        }
        _fidoCurrentSpeed = FidoStartSpeed;

        _stepSoundName = Fido.Fsm.Fsm.GetFsmString("RunStepSoundName");

        // If Fido has no BoxCollider, one is added together with a Rigidbody without gravity.
        // Unity raises trigger events only when one of the two colliders has a Rigidbody.
        _fidoCollider = Fido.GetComponentInChildren<BoxCollider>();
        if (_fidoCollider == null)
        {
            _fidoCollider = Fido.gameObject.AddComponent<BoxCollider>();
            _fidoCollider.size = new Vector3(.3f, 1f, 1f);
            Rigidbody rigidbody = Fido.gameObject.AddComponent<Rigidbody>();
            rigidbody.useGravity = false;
            rigidbody.WakeUp();
        }

        Enemy.CurrentRouteSection = _currentRoute[1].Item2;
        if (EnemyStartSpeed > EnemyMaxSpeed)
        {
            EnemyStartSpeed = EnemyMaxSpeed;
        }
        _enemyCurrentSpeed = EnemyStartSpeed;

        ResetDurations();

        FxManager.I.EnableCache = true;
        FxManager.I.EnableLight = true;

        // RunnerData overrides the inspector values. The start speeds are clamped again and
        // ResetDurations runs again so the new values take effect. SetStartPositions and
        // _enemyMaxHealth come after this block because they read the overridden fields.
        if (ModelGame.I != null && ModelGame.I.RunnerData != null)
        {
            EnemyAccel = ModelGame.I.RunnerData.EnemyAccel;
            EnemyFloorDuration = ModelGame.I.RunnerData.EnemyFloorDuration;
            EnemyFloorDurationMin = ModelGame.I.RunnerData.EnemyFloorDurationMin;
            EnemyHealth = ModelGame.I.RunnerData.EnemyHealth;
            EnemyMaxSpeed = ModelGame.I.RunnerData.EnemyMaxSpeed;
            EnemyStartSpeed = ModelGame.I.RunnerData.EnemyStartSpeed;
            EnemyTopDuration = ModelGame.I.RunnerData.EnemyTopDuration;
            EnemyTopDurationMin = ModelGame.I.RunnerData.EnemyTopDurationMin;
            EnemyStartDistance = ModelGame.I.RunnerData.EnemyStartDistance;
            EnemyObstacleHitMultiplier = ModelGame.I.RunnerData.EnemyObstacleHitMultiplier;

            FidoAccel = ModelGame.I.RunnerData.FidoAccel;
            FidoBulletDamage = ModelGame.I.RunnerData.FidoBulletDamage;
            FidoMaxSpeed = ModelGame.I.RunnerData.FidoMaxSpeed;
            FidoStartSpeed = ModelGame.I.RunnerData.FidoStartSpeed;
            FidoMissileDamage = ModelGame.I.RunnerData.FidoMissileDamage;
            RangeFiring = ModelGame.I.RunnerData.RangeFiring;
            RangeMin = ModelGame.I.RunnerData.RangeMin;
            FidoObstacleHitMultiplier = ModelGame.I.RunnerData.FidoObstacleHitMultiplier;

            MaxTime = ModelGame.I.RunnerData.MaxTime;
            DoubleObstacleProb = ModelGame.I.RunnerData.DoubleObstacleProb;
            MissileBonusPercent = ModelGame.I.RunnerData.MissileBonusPercent;
            MissileBonusProb = ModelGame.I.RunnerData.MissileBonusProb;

            if (FidoStartSpeed > FidoMaxSpeed)
            {
                FidoStartSpeed = FidoMaxSpeed;
            }
            _fidoCurrentSpeed = FidoStartSpeed;

            if (EnemyStartSpeed > EnemyMaxSpeed)
            {
                EnemyStartSpeed = EnemyMaxSpeed;
            }
            _enemyCurrentSpeed = EnemyStartSpeed;

            ResetDurations();
        }

        SetStartPositions();

        _enemyMaxHealth = EnemyHealth;

        SoundController.I.FillRunnerSoundList();
        MusicController.I.PlayRunnerTrack(true);

        if (GUIController.I != null)
        {
            GUIController.I.SceneLoaderHide();
            GUIController.I.Push(GUIType.Runner);
        }

        DustFx.SetActive(false);
    }

    private void OnGUIGesture(GUIGesture obj)
    {
        // Only horizontal swipes act. Up and down swipes are accepted and ignored.
        switch (obj.GestureType)
        {
            case GestureManager.GestureType.SwipeLeft:
                DoInputRemap(InputRemap.GoLeft);
                break;
            case GestureManager.GestureType.SwipeRight:
                DoInputRemap(InputRemap.GoRight);
                break;
            case GestureManager.GestureType.SwipeUp:
                break;
            case GestureManager.GestureType.SwipeDown:
                break;
        }
    }

    private void SetStartPositions()
    {
        // The enemy starts at the very end of section 1's spline. Fido starts EnemyStartDistance
        // earlier on it as a fraction of the path length: with path 40 and head start 30,
        // Fido.SplineT = 1 − 30/40 = 0.25. The enemy's Distance starts at the head start and
        // Fido's at 0, so the GUI shows the gap from the first frame.
        _maxDistance = EnemyMaxSpeed * MaxTime;

        float path = Enemy.GetUnitSpline().PathLength;
        EnemyStartDistance = Mathf.Clamp(EnemyStartDistance, 0f, path);

        Enemy.SplineT = 0.9999f;
        Enemy.Distance = EnemyStartDistance;

        Fido.SplineT = 1f - Mathf.Clamp(EnemyStartDistance, 0f, path) / path;
        Fido.Distance = 0f;

        // The three smoothness values are saved and raised to 10000 so one pass of the update
        // methods snaps Fido, the enemy and the camera onto their spline targets without easing.
        // The values are then restored.
        float monError1 = FidoSmoothness;
        float monError2 = EnemySmoothness;
        float monError3 = CameraSmoothness;
        FidoSmoothness = 10000f;
        EnemySmoothness = 10000f;
        CameraSmoothness = 10000f;

        Fido.transform.position = Fido.GetUnitSpline().InterpConstantSpeed(Fido.SplineT);
        Enemy.transform.position = Enemy.GetUnitSpline().InterpConstantSpeed(Enemy.SplineT);
        UpdateFido();
        UpdateCamera();
        UpdateEnemy();

        FidoSmoothness = monError1;
        EnemySmoothness = monError2;
        CameraSmoothness = monError3;
    }

    private void ResetHitsCounts()
    {
        _enemyHitsCount = 0;
        // Random.Range with int bounds excludes the upper bound, so the maximum is 2 to 5 hits.
        _enemyHitsMaxCount = Random.Range(2, 6);
    }

    /// <summary>
    /// Takes a pooled or new section, activates it, and joins its Joint1 to the previous section's
    /// Joint2; the first section sits at the origin. It then adds obstacles and missile bonuses
    /// unless the section is among the first SECTION_WITHOUT_OBSTACLES_COUNT. Obstacles and bonuses
    /// are parented to trajectory points and listed in the route's Obstacles and Bonuses, so
    /// UpdateFido can recycle them with the section.
    /// </summary>
    private void AddSectionToTheRoute()
    {
        GameObject sectionGameObject = GetRandomSection();
        sectionGameObject.SetActive(true);

        RunnerRoute sectionRunnerRoute = sectionGameObject.GetComponentInChildren<RunnerRoute>();
        if (sectionRunnerRoute != null)
        {
            if (_currentRoute.Count == 0)
            {
                SetStartTransform(sectionGameObject, sectionRunnerRoute, Vector3.zero, Quaternion.identity, _helper.transform);
            }
            else
            {
                Tuple<GameObject, RunnerRoute> prevSection = _currentRoute[_currentRoute.Count - 1];
                SetStartTransform(sectionGameObject, sectionRunnerRoute, prevSection.Item2.Joint2.position, prevSection.Item2.Joint2.rotation, _helper.transform);
            }
            _currentRoute.Add(new Tuple<GameObject, RunnerRoute>(sectionGameObject, sectionRunnerRoute));

            _totalSectionsCounter++;
            if (_totalSectionsCounter > SECTION_WITHOUT_OBSTACLES_COUNT)
            {
                if (TestObstacles)
                {
                    // Places a central-prefab obstacle on every point of all three trajectories.
                    // Each obstacle's PathType is set from the trajectory index: 0 Center, 1 Left,
                    // 2 Right.
                    for (int trajectoryIndex = 0; trajectoryIndex < 3; trajectoryIndex++)
                    {
                        Transform[] points = sectionRunnerRoute.Trajectories[trajectoryIndex];
                        for (int pointIndex = 0; pointIndex < points.Length; pointIndex++)
                        {
                            GameObject obstacle = GetRandomObstacle(PathType.Center);
                            obstacle.SetActive(true);

                            Transform point = points[pointIndex];
                            obstacle.transform.parent = point;
                            obstacle.transform.localPosition = Vector3.zero;
                            obstacle.transform.localRotation = Quaternion.identity;
                            obstacle.transform.localScale = Vector3.one;

                            RunnerObstacle runnerObstacle = obstacle.GetComponentInChildren<RunnerObstacle>();
                            runnerObstacle.PathType = trajectoryIndex == 0 ? PathType.Center : (trajectoryIndex == 1 ? PathType.Left : PathType.Right);
                            runnerObstacle.PointIndex = pointIndex;

                            sectionRunnerRoute.Obstacles.Add(obstacle);
                        }
                    }
                }
                else
                {
                    List<Tuple<PathType, Transform>> trajectoriesToPutObstacle = new List<Tuple<PathType, Transform>>();
                    Transform extraObstacleTrajectory = null;
                    List<int> pointsIndices = new List<int>();

                    // With N = FilteredTrajectory1.Count, Random.Range(3, N − 1) gives 3..N−2, so
                    // the count is 4..N−1. For N = 10 that is 4 to 9. Point indices run 1..N−1,
                    // which is N−1 distinct points, so the retry loop can find a free index for
                    // each obstacle. This needs N of at least 5: below that, Range returns its
                    // lower bound and the count exceeds the free points.
                    int obstaclesCount = UnityEngine.Random.Range(3, sectionRunnerRoute.FilteredTrajectory1.Count - 1) + 1;
                    int bonusObstacleCount = 0;

                    for (int obstacleIndex = 0; obstacleIndex < obstaclesCount; obstacleIndex++)
                    {
                        int pointIndex = 1;
                        do
                        {
                            // Point 0 is never chosen. The do-while redraws until the index is
                            // unused in this section, so no point gets two separate placement
                            // rounds.
                            pointIndex = 1 + UnityEngine.Random.Range(0, sectionRunnerRoute.FilteredTrajectory1.Count - 1);
                        }
                        while (pointsIndices.Contains(pointIndex));
                        pointsIndices.Add(pointIndex);

                        // Random.Range over floats includes both ends, so a roll of exactly 0
                        // would pass the ≤ test even when DoubleObstacleProb is 0. The explicit
                        // checks pin the results for probabilities 0 and 1.
                        int filledTrajectories = UnityEngine.Random.Range(0f, 1f) <= DoubleObstacleProb ? 2 : 1;
                        if (DoubleObstacleProb == 0f)
                        {
                            filledTrajectories = 1;
                        }
                        else if (DoubleObstacleProb == 1f)
                        {
                            filledTrajectories = 2;
                        }

                        // A bonus is only created next to a single obstacle, and at most
                        // MissileBonusMaxCountPerSection per section.
                        bool createBonusObstacle = UnityEngine.Random.Range(0f, 1f) <= MissileBonusProb && bonusObstacleCount < MissileBonusMaxCountPerSection && filledTrajectories == 1;

                        // The roll picks a lane: 0 Center, 1 Left, 2 Right. For one obstacle, the
                        // obstacle goes on that lane and a possible bonus on one of the other two,
                        // chosen by extraObstacleTrajectoryIndex. For two obstacles, they fill the
                        // other two lanes. For example, roll 1 with two obstacles puts them on
                        // Center and Right, leaving Left open.
                        int freeTrajectory = UnityEngine.Random.Range(0, 3);
                        int extraObstacleTrajectoryIndex = UnityEngine.Random.Range(0, 2);

                        switch (freeTrajectory)
                        {
                            case 0:

                                if (filledTrajectories == 1)
                                {
                                    trajectoriesToPutObstacle.Add(new Tuple<PathType, Transform>(PathType.Center, sectionRunnerRoute.FilteredTrajectory1[pointIndex]));

                                    if (createBonusObstacle)
                                    {
                                        if (extraObstacleTrajectoryIndex == 0)
                                        {
                                            extraObstacleTrajectory = sectionRunnerRoute.FilteredTrajectory2[pointIndex];
                                        }
                                        else
                                        {
                                            extraObstacleTrajectory = sectionRunnerRoute.FilteredTrajectory3[pointIndex];
                                        }
                                    }
                                }
                                else
                                {
                                    trajectoriesToPutObstacle.Add(new Tuple<PathType, Transform>(PathType.Left, sectionRunnerRoute.FilteredTrajectory2[pointIndex]));
                                    trajectoriesToPutObstacle.Add(new Tuple<PathType, Transform>(PathType.Right, sectionRunnerRoute.FilteredTrajectory3[pointIndex]));

                                    if (createBonusObstacle)
                                    {
                                        extraObstacleTrajectory = sectionRunnerRoute.FilteredTrajectory1[pointIndex];
                                    }
                                }
                                break;
                            case 1:

                                if (filledTrajectories == 1)
                                {
                                    trajectoriesToPutObstacle.Add(new Tuple<PathType, Transform>(PathType.Left, sectionRunnerRoute.FilteredTrajectory2[pointIndex]));

                                    if (createBonusObstacle)
                                    {
                                        if (extraObstacleTrajectoryIndex == 0)
                                        {
                                            extraObstacleTrajectory = sectionRunnerRoute.FilteredTrajectory1[pointIndex];
                                        }
                                        else
                                        {
                                            extraObstacleTrajectory = sectionRunnerRoute.FilteredTrajectory3[pointIndex];
                                        }
                                    }
                                }
                                else
                                {
                                    trajectoriesToPutObstacle.Add(new Tuple<PathType, Transform>(PathType.Center, sectionRunnerRoute.FilteredTrajectory1[pointIndex]));
                                    trajectoriesToPutObstacle.Add(new Tuple<PathType, Transform>(PathType.Right, sectionRunnerRoute.FilteredTrajectory3[pointIndex]));

                                    if (createBonusObstacle)
                                    {
                                        extraObstacleTrajectory = sectionRunnerRoute.FilteredTrajectory2[pointIndex];
                                    }
                                }
                                break;
                            case 2:

                                if (filledTrajectories == 1)
                                {
                                    trajectoriesToPutObstacle.Add(new Tuple<PathType, Transform>(PathType.Right, sectionRunnerRoute.FilteredTrajectory3[pointIndex]));

                                    if (createBonusObstacle)
                                    {
                                        if (extraObstacleTrajectoryIndex == 0)
                                        {
                                            extraObstacleTrajectory = sectionRunnerRoute.FilteredTrajectory1[pointIndex];
                                        }
                                        else
                                        {
                                            extraObstacleTrajectory = sectionRunnerRoute.FilteredTrajectory2[pointIndex];
                                        }
                                    }
                                }
                                else
                                {
                                    trajectoriesToPutObstacle.Add(new Tuple<PathType, Transform>(PathType.Left, sectionRunnerRoute.FilteredTrajectory2[pointIndex]));
                                    trajectoriesToPutObstacle.Add(new Tuple<PathType, Transform>(PathType.Center, sectionRunnerRoute.FilteredTrajectory1[pointIndex]));

                                    if (createBonusObstacle)
                                    {
                                        extraObstacleTrajectory = sectionRunnerRoute.FilteredTrajectory3[pointIndex];
                                    }
                                }
                                break;
                        }

                        for (int trajectoryIndex = 0; trajectoryIndex < trajectoriesToPutObstacle.Count; trajectoryIndex++)
                        {
                            Tuple<PathType, Transform> target = trajectoriesToPutObstacle[trajectoryIndex];
                            GameObject obstacle = GetRandomObstacle(target.Item1);
                            obstacle.SetActive(true);

                            Transform point = target.Item2;
                            obstacle.transform.parent = point;
                            obstacle.transform.localPosition = Vector3.zero;
                            obstacle.transform.localRotation = Quaternion.identity;
                            obstacle.transform.localScale = Vector3.one;

                            // PathType and PointIndex are stored so CheckObstacle can filter by
                            // lane and GetObstacleOnSamePoint can find the partner of a two-lane
                            // pair.
                            RunnerObstacle runnerObstacle = obstacle.GetComponentInChildren<RunnerObstacle>();
                            runnerObstacle.PathType = target.Item1;
                            runnerObstacle.PointIndex = pointIndex;

                            sectionRunnerRoute.Obstacles.Add(obstacle);
                        }

                        if (createBonusObstacle && extraObstacleTrajectory != null)
                        {
                            // Bonuses are instantiated fresh, not pooled. UpdateFido destroys them
                            // when their section is recycled, and OnBonusTriggerEnter destroys
                            // them on pickup.
                            GameObject obstacle = Utils.MakeGameObj(RocketBonusPrefab);
                            obstacle.transform.parent = extraObstacleTrajectory;
                            obstacle.transform.localPosition = Vector3.zero;
                            obstacle.transform.localRotation = Quaternion.identity;
                            obstacle.transform.localScale = Vector3.one;

                            RunnerBonus runnerBonus = obstacle.GetComponent<RunnerBonus>();
                            if (runnerBonus == null)
                            {
                                runnerBonus = obstacle.AddComponent<RunnerBonus>();
                            }

                            sectionRunnerRoute.Bonuses.Add(obstacle);

                            bonusObstacleCount++;
                        }

                        // The list is reused for every obstacle point, so it is emptied before the
                        // next iteration.
                        trajectoriesToPutObstacle.Clear();
                    }
                }
            }
        }
    }

    void Update()
    {
        // Nothing advances while the scene loader is visible, including _gameDuration and the
        // intro timer.
        if (GUIController.I != null && GUIController.I.SceneLoaderRoot.activeSelf)
        {
            return;
        }

        switch (_currentState)
        {
            case RunnerState.Intro:
                UpdateIntro();
                UpdateGUI();
                break;
            case RunnerState.Running:
                // In Running, the AI first picks the enemy's path for this frame, then the enemy
                // moves, then Fido. The camera follows last, so it uses Fido's new SplineT.
                _gameDuration += Time.deltaTime;

                if (EnableAI)
                {
                    UpdateAI();
                }
                UpdateEnemy();
                UpdateFido();
                UpdateCamera();
                UpdateGUI();
                break;
            case RunnerState.OutroWin:
                UpdateGUI();
                UpdateEnemy();
                UpdateOutroWin();
                break;
            case RunnerState.Win:
                UpdateEnemy();
                break;
            case RunnerState.OutroLose:
                UpdateEnemy();
                UpdateOutroLose();
                break;
        }
    }

    private void UpdateOutroLose()
    {
        _outroTimer += Time.deltaTime;
        // Places the camera 2.5 units behind Fido and 1 unit up, with that offset rotated about
        // the world Y axis by _outroTimer degrees, and keeps it aimed at Fido's upper body.
        RunnerCamera.transform.position = Fido.transform.position + Fido.transform.up - (Quaternion.Euler(0f, _outroTimer, 0f) * Fido.transform.forward * 2.5f);
        RunnerCamera.transform.LookAt(Fido.transform.position + Fido.transform.up * .5f);

        // After 1.5 s the lose screen is requested once. Checking CurrentGUI and NextGUI stops
        // Switch from being called again on later frames.
        if (_outroTimer > 1.5f && GUIController.I.CurrentGUI != GUIType.RunnerLose && GUIController.I.NextGUI != GUIType.RunnerLose)
        {
            GUIController.I.Switch(GUIType.RunnerLose);
        }
    }

    /// <summary>
    /// The stage's camera pose is applied before the timer advances. Stage 1 blends from the
    /// captured camera position to a point behind the enemy with t = _outroTimer / 2, and stage 2
    /// orbits like the lose outro. Past the last stage, the stage is clamped and the timer keeps
    /// growing, so the orbit continues while the win screen is requested once.
    /// </summary>
    private void UpdateOutroWin()
    {
        switch (_currentStage)
        {
            case 0:
                break;
            case 1:
                float t = _outroTimer / _outroWinStageDurations[1];
                RunnerCamera.transform.position = Vector3.Lerp(_transitionCameraStartPos, Enemy.transform.position + Enemy.transform.up - Enemy.transform.forward * 2.5f, t);
                RunnerCamera.transform.LookAt(Enemy.transform.position + Enemy.transform.up * .5f);
                break;
            case 2:
                RunnerCamera.transform.position = Enemy.transform.position + Enemy.transform.up - (Quaternion.Euler(0f, _outroTimer, 0f) * Enemy.transform.forward * 2.5f);
                RunnerCamera.transform.LookAt(Enemy.transform.position + Enemy.transform.up * .5f);
                break;
        }

        _outroTimer += Time.deltaTime;
        if (_outroTimer > _outroWinStageDurations[_currentStage])
        {
            _currentStage++;
            if (_currentStage > _outroWinStageDurations.Length - 1)
            {
                _currentStage = _outroWinStageDurations.Length - 1;
                if (GUIController.I.CurrentGUI != GUIType.RunnerWin && GUIController.I.NextGUI != GUIType.RunnerWin)
                {
                    GUIController.I.Switch(GUIType.RunnerWin);
                }
            }
            else
            {
                _outroTimer = 0;
            }
        }
    }

    private void UpdateIntro()
    {
        if (!_isStarted)
        {
            Enemy.Fsm.Fsm.Event("AnimateWin");
            Fido.Fsm.Fsm.Event("AnimateIdle");

            _transitionCameraStartPos = RunnerCamera.transform.position;
            _transitionCameraStartRot = RunnerCamera.transform.rotation;

            _isStarted = true;
        }

        // Phrase slots last 1.2 s and the intro lasts 1.2 × 4 = 4.8 s. phraseIndex = floor(timer /
        // 1.2) gives slot 0 for a camera move with no phrase, and slots 1 to 3 show phrases 1 to
        // 3. At 2.5 s the index is 2, so the second phrase appears once. localT is the 0..1
        // progress within the slot.
        _introTimer += Time.deltaTime;
        float phraseShowTimer = 1.2f;
        if (_introTimer < phraseShowTimer * (3 + 1))
        {
            int phraseIndex = 0;
            phraseIndex = (int)(_introTimer / phraseShowTimer);
            if (phraseIndex > 0 && phraseIndex <= _introPhrases.Count)
            {
                if (!_introPhrases[phraseIndex - 1].Item2)
                {
                    BattleMessageController.I.ShowText(_introPhrases[phraseIndex - 1].Item1);
                    _introPhrases[phraseIndex - 1] = new Tuple<string, bool>(_introPhrases[phraseIndex - 1].Item1, true);
                }
            }

            float localT = (_introTimer - phraseShowTimer * phraseIndex) / phraseShowTimer;
            switch (phraseIndex)
            {
                // Slot 0 moves the camera from its captured pose to 2.5 units in front of the
                // enemy and 1 unit up, looking back at it. Slot 2 returns the camera to the
                // captured pose. Slots 1 and 3 leave the camera where it is.
                case 0:
                    {
                        Vector3 cameraEndPos = Enemy.transform.position + Enemy.transform.forward * 2.5f + Enemy.transform.up;
                        Quaternion cameraEndRot = Quaternion.LookRotation(-Enemy.transform.forward, Enemy.transform.up);
                        RunnerCamera.transform.position = Vector3.Lerp(_transitionCameraStartPos, cameraEndPos, localT);
                        RunnerCamera.transform.LookAt(Enemy.transform.position + Enemy.transform.up);
                    }
                    break;
                case 2:
                    //TransistionCamera
                    {
                        Vector3 cameraEndPos = Enemy.transform.position + Enemy.transform.forward * 2.5f + Enemy.transform.up;
                        Quaternion cameraEndRot = Quaternion.LookRotation(-Enemy.transform.forward, Enemy.transform.up);

                        RunnerCamera.transform.position = Vector3.Lerp(cameraEndPos, _transitionCameraStartPos, localT);
                        RunnerCamera.transform.rotation = Quaternion.Slerp(RunnerCamera.transform.rotation, _transitionCameraStartRot, localT);
                    }
                    break;
            }
        }
        else
        {
            // Running starts here together with the looping speed and step sounds that Win and
            // Lose later stop by name. Dust is turned on.
            _currentState = RunnerState.Running;

            Enemy.Fsm.Fsm.Event("AnimateRun");
            Fido.Fsm.Fsm.Event("AnimateRun");

            SoundController.I.PlayRunnerSound(Camera.main.gameObject, new Vector3(), true, "mg_speed_loop");
            SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), true, "mg_spider_steps_loop");
            SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "dog_frag_shot_01");

            DustFx.SetActive(true);
        }
    }

    private void UpdateGUI()
    {
        // The GUI singletons may be absent, so the update is skipped until all of them exist. The
        // missile charge is shown as a fill fraction, for example 40 becomes 0.4.
        if (RunnerBottomLeftController.I == null || RunnerTopRightController.I == null || BattleMessageController.I == null || SoundController.I == null)
        {
            return;
        }

        RunnerBottomLeftController.I.SetDistances(Fido.Distance, Enemy.Distance, _maxDistance);
        RunnerTopRightController.I.SetEnemyHealth(EnemyHealth, _enemyMaxHealth);

        RunnerBottomLeftController.I.Progress.fillAmount = _currentMissilePercent / 100f;
    }

    /// <summary>
    /// Accelerates the enemy up to EnemyMaxSpeed, carries any SplineT overshoot into the next
    /// section, and eases toward the spline point. It adds the distance actually moved and orients
    /// the enemy along the spline. SplineT is not clamped here, so a value such as 1.02 becomes
    /// 0.02 on the next section.
    /// </summary>
    private void UpdateEnemy()
    {
        if (Enemy.CurrentRouteSection == null || Enemy.CurrentRouteSection.Splines == null)
        {
            return;
        }

        _enemyCurrentSpeed += EnemyAccel * Time.deltaTime;
        if (_enemyCurrentSpeed > EnemyMaxSpeed)
        {
            _enemyCurrentSpeed = EnemyMaxSpeed;
        }

        if (Enemy.SplineT >= 1)
        {
            int currentRouteSectionIndex = Utils.IndexOf(_currentRoute, t => t.Item2 == Enemy.CurrentRouteSection);
            currentRouteSectionIndex++;
            // The route reaches only one section beyond Fido's. An enemy that runs off the end of
            // the last section is hidden and the run is lost. The state checks keep Lose from
            // running twice.
            if (currentRouteSectionIndex > _currentRoute.Count - 1)
            {
                if (_currentState != RunnerState.OutroLose && _currentState != RunnerState.Lose)
                {
                    Enemy.gameObject.SetActive(false);
                    Lose(ModelGame.I.ServerData.GetPhrase("RunnerLoseText"));
                }
                return;
            }

            Enemy.SplineT -= 1;
            Enemy.CurrentRouteSection = _currentRoute[currentRouteSectionIndex].Item2;
        }

        CRSpline currentSpline = Enemy.GetUnitSpline();

        // Converts speed into a SplineT step: 0.25 units/s × 0.02 s on a 50-unit spline gives
        // 0.0001 per frame.
        float percentPerSecond = (_enemyCurrentSpeed * Time.deltaTime) / currentSpline.PathLength;
        Enemy.SplineT += percentPerSecond;

        Vector3 prevPosition = Enemy.transform.position;

        Enemy.transform.position = currentSpline.InterpConstantSpeed(Enemy.SplineT);
        Enemy.transform.position = Vector3.Lerp(prevPosition, Enemy.transform.position, Time.deltaTime * EnemySmoothness);

        // Distance adds the smoothed movement, not the raw spline advance, so the limit test
        // against _maxDistance uses the path the model actually covered.
        Enemy.Distance += Vector3.Distance(prevPosition, Enemy.transform.position);
        if (Enemy.Distance > _maxDistance && _currentState != RunnerState.OutroLose && _currentState != RunnerState.Lose)
        {
            Lose(ModelGame.I.ServerData.GetPhrase("RunnerLoseText2"));
        }

        // The spline's rotation supplies the roll around the tube. Its local Z angle is saved,
        // LookAt then turns the unit toward the spline velocity, and the saved roll is written
        // back. The result is eased from the previous frame's rotation.
        Quaternion prevRotation = Enemy.transform.rotation;
        Enemy.transform.rotation = currentSpline.GetRotation(Enemy.transform.position);
        float monError = Enemy.transform.localRotation.eulerAngles.z;
        Enemy.transform.LookAt(Enemy.transform.position + currentSpline.VelocityConstantSpeed(Enemy.SplineT));
        Enemy.transform.localRotation = Quaternion.Euler(new Vector3(Enemy.transform.localRotation.eulerAngles.x, Enemy.transform.localRotation.eulerAngles.y, monError));
        Enemy.transform.rotation = Quaternion.Slerp(prevRotation, Enemy.transform.rotation, Time.deltaTime * EnemySmoothness);
    }

    /// <summary>
    /// Ends the run without a win. It stores the failure text, switches to the lose outro, and
    /// stops Fido's running animation, the target marker, the dust and the looping sounds.
    /// </summary>
    private void Lose(string failText)
    {
        Stats = new RunnerStats(failText);
        _currentState = RunnerState.OutroLose;
        Fido.Fsm.Fsm.Event("AnimateIdle");

        RunnerTargetController.I.Enable(false);
        DustFx.SetActive(false);

        SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "dog_miss_01");
        SoundController.I.StopRunnerSound("mg_speed_loop");
        SoundController.I.StopRunnerSound("mg_spider_steps_loop");
    }

    /// <summary>
    /// Searches only the enemy's current section for another obstacle with the same PointIndex on a
    /// different lane, which is the partner of a two-lane pair. Returns null for a single obstacle.
    /// </summary>
    private RunnerObstacle GetObstacleOnSamePoint(RunnerObstacle obstacle)
    {
        foreach (var item in Enemy.CurrentRouteSection.Obstacles)
        {
            RunnerObstacle runnerObstacle = item.GetComponentInChildren<RunnerObstacle>();
            if (runnerObstacle != obstacle && runnerObstacle.PathType != obstacle.PathType && obstacle.PointIndex == runnerObstacle.PointIndex)
            {
                return runnerObstacle;
            }
        }

        return null;
    }

    /// <summary>
    /// Picks the enemy's path once per frame from its current path. On floor lanes, the checks run
    /// in order: dodge an obstacle ahead, jump to the top after the floor duration, or sidestep
    /// after enough bullet hits. The top and diagonal paths change only when SplineT has reached 1,
    /// so vertical moves happen at section ends; UpdateEnemy runs after this and moves on to the
    /// next section. _enemyTimer advances only here.
    /// </summary>
    private void UpdateAI()
    {
        switch (Enemy.CurrentPath)
        {
            case PathType.Center:
                RunnerObstacle centerObstacle = CheckObstacle(Enemy);
                if (centerObstacle != null)
                {
                    // If the center obstacle has a partner, the free lane is the one not taken by
                    // the partner. A Left partner sends the enemy Right, and any other partner
                    // sends it Left. A single obstacle gets a random side.
                    RunnerObstacle obstacle = GetObstacleOnSamePoint(centerObstacle);
                    if (obstacle != null)
                    {
                        if (obstacle.PathType == PathType.Left)
                        {
                            Enemy.CurrentPath = PathType.Right;
                            Enemy.Fsm.Fsm.Event("AnimateMoveRight");
                        }
                        else
                        {
                            Enemy.CurrentPath = PathType.Left;
                            Enemy.Fsm.Fsm.Event("AnimateMoveLeft");
                        }
                    }
                    else
                    {
                        int dir = Random.Range(0, 2);
                        if (dir == 0)
                        {
                            Enemy.CurrentPath = PathType.Right;
                            Enemy.Fsm.Fsm.Event("AnimateMoveRight");
                        }
                        else
                        {
                            Enemy.CurrentPath = PathType.Left;
                            Enemy.Fsm.Fsm.Event("AnimateMoveLeft");
                        }
                    }
                }
                else if (_enemyTimer > _enemyCurrentFloorDuration)
                {
                    int dir = Random.Range(0, 2);
                    if (dir == 0)
                    {
                        Enemy.CurrentPath = PathType.LeftUp;
                        Enemy.Fsm.Fsm.Event("AnimateJump");
                        SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "mg_spider_jump");
                    }
                    else
                    {
                        Enemy.CurrentPath = PathType.RightUp;
                        Enemy.Fsm.Fsm.Event("AnimateJump");
                        SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "mg_spider_jump");
                    }

                    ResetDurations();
                }
                else if (_enemyHitsCount >= _enemyHitsMaxCount)
                {
                    ResetHitsCounts();

                    int dir = Random.Range(0, 2);
                    if (dir == 0)
                    {
                        Enemy.CurrentPath = PathType.Right;
                        Enemy.Fsm.Fsm.Event("AnimateMoveRight");
                    }
                    else
                    {
                        Enemy.CurrentPath = PathType.Left;
                        Enemy.Fsm.Fsm.Event("AnimateMoveLeft");
                    }
                }
                break;
            case PathType.Left:
                RunnerObstacle leftObstacle = CheckObstacle(Enemy);
                if (leftObstacle != null)
                {
                    Enemy.CurrentPath = PathType.Center;
                    Enemy.Fsm.Fsm.Event("AnimateMoveRight");
                }
                else if (_enemyTimer > _enemyCurrentFloorDuration)
                {
                    Enemy.CurrentPath = PathType.LeftUp;
                    Enemy.Fsm.Fsm.Event("AnimateJump");
                    SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "mg_spider_jump");

                    ResetDurations();
                }
                else if (_enemyHitsCount >= _enemyHitsMaxCount)
                {
                    ResetHitsCounts();

                    Enemy.CurrentPath = PathType.Center;
                    Enemy.Fsm.Fsm.Event("AnimateMoveRight");
                }
                break;
            case PathType.Right:
                RunnerObstacle rightObstacle = CheckObstacle(Enemy);
                if (rightObstacle != null)
                {
                    Enemy.CurrentPath = PathType.Center;
                    Enemy.Fsm.Fsm.Event("AnimateMoveLeft");
                }
                else if (_enemyTimer > _enemyCurrentFloorDuration)
                {
                    Enemy.CurrentPath = PathType.RightUp;
                    Enemy.Fsm.Fsm.Event("AnimateJump");
                    SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "mg_spider_jump");

                    ResetDurations();
                }
                else if (_enemyHitsCount >= _enemyHitsMaxCount)
                {
                    ResetHitsCounts();

                    Enemy.CurrentPath = PathType.Center;
                    Enemy.Fsm.Fsm.Event("AnimateMoveLeft");
                }
                break;
            case PathType.Up:
                if (_enemyTimer > _enemyCurrentTopDuration && Enemy.SplineT >= 1)
                {
                    int dir = Random.Range(0, 2);
                    if (dir == 0)
                    {
                        Enemy.CurrentPath = PathType.LeftDown;
                    }
                    else
                    {
                        Enemy.CurrentPath = PathType.RightDown;
                    }
                    ResetDurations();
                }
                break;
            case PathType.LeftUp:
            case PathType.RightUp:
                // At the end of a climb the enemy goes to Up if top time is left. Otherwise it
                // picks Up, LeftDown or RightDown, one in three each. The timer is not reset when
                // it simply goes to Up, so top time keeps counting.
                if (Enemy.SplineT >= 1)
                {
                    if (_enemyTimer > _enemyCurrentTopDuration)
                    {
                        int dir = Random.Range(0, 3);
                        if (dir == 0)
                        {
                            Enemy.CurrentPath = PathType.Up;
                        }
                        else if (dir == 1)
                        {
                            Enemy.CurrentPath = PathType.LeftDown;
                        }
                        else
                        {
                            Enemy.CurrentPath = PathType.RightDown;
                        }
                        ResetDurations();
                    }
                    else
                    {
                        Enemy.CurrentPath = PathType.Up;
                    }
                }
                break;
            case PathType.LeftDown:
                // When leaving a descent, the floor duration is measured from the ResetDurations
                // call made on entering it. If that time is over, the enemy lands in Center or
                // Left or climbs again, one in three each. Otherwise it lands in Left.
                if (Enemy.SplineT >= 1)
                {
                    if (_enemyTimer > _enemyCurrentFloorDuration)
                    {
                        int dir = Random.Range(0, 3);
                        if (dir == 0)
                        {
                            Enemy.CurrentPath = PathType.Center;
                            Enemy.Fsm.Fsm.Event("AnimateJump");
                            SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "mg_spider_jump");
                        }
                        else if (dir == 1)
                        {
                            Enemy.CurrentPath = PathType.Left;
                            Enemy.Fsm.Fsm.Event("AnimateJump");
                            SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "mg_spider_jump");
                        }
                        else
                        {
                            Enemy.CurrentPath = PathType.LeftUp;
                        }
                        ResetDurations();
                    }
                    else
                    {
                        Enemy.CurrentPath = PathType.Left;
                        Enemy.Fsm.Fsm.Event("AnimateJump");
                        SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "mg_spider_jump");
                    }
                }
                break;
            case PathType.RightDown:
                if (Enemy.SplineT >= 1)
                {
                    if (_enemyTimer > _enemyCurrentFloorDuration)
                    {
                        int dir = Random.Range(0, 3);
                        if (dir == 0)
                        {
                            Enemy.CurrentPath = PathType.Center;
                            Enemy.Fsm.Fsm.Event("AnimateJump");
                            SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "mg_spider_jump");
                        }
                        else if (dir == 1)
                        {
                            Enemy.CurrentPath = PathType.Right;
                            Enemy.Fsm.Fsm.Event("AnimateJump");
                            SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "mg_spider_jump");
                        }
                        else
                        {
                            Enemy.CurrentPath = PathType.RightUp;
                        }
                        ResetDurations();
                    }
                    else
                    {
                        Enemy.CurrentPath = PathType.Right;
                        Enemy.Fsm.Fsm.Event("AnimateJump");
                        SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "mg_spider_jump");
                    }
                }
                break;
        }

        _enemyTimer += Time.deltaTime;
    }

    /// <summary>
    /// Returns the nearest obstacle in the unit's current section that is on the unit's lane and in
    /// front of it (positive local Z). It must also be within EnemyObstacleWarningRange in
    /// straight-line distance. Returns null if none qualifies. Obstacles in the next section are
    /// not considered.
    /// </summary>
    private RunnerObstacle CheckObstacle(RunnerUnitController unit)
    {
        float minDistance = float.MaxValue;
        RunnerObstacle obstacle = null;

        foreach (var item in unit.CurrentRouteSection.Obstacles)
        {
            RunnerObstacle runnerObstacle = item.GetComponentInChildren<RunnerObstacle>();
            if (runnerObstacle.PathType == unit.CurrentPath)
            {
                Vector3 relative = unit.transform.InverseTransformPoint(runnerObstacle.transform.position);
                if (relative.z > 0)
                {
                    float distance = Vector3.Distance(unit.transform.position, runnerObstacle.transform.position);
                    if (distance <= EnemyObstacleWarningRange)
                    {
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            obstacle = runnerObstacle;
                        }
                    }
                }
            }
        }

        return obstacle;
    }

    /// <summary>
    /// With TestAI all durations become 0, so every AI duration check passes on the next frame.
    /// Otherwise the floor and top durations are drawn from their inclusive float ranges, for
    /// example 5..10 s on the floor, and the timer restarts.
    /// </summary>
    private void ResetDurations()
    {
        if (TestAI)
        {
            _enemyTimer = 0f;
            _enemyCurrentFloorDuration = 0f;
            _enemyCurrentTopDuration = 0f;
            return;
        }

        _enemyTimer = 0f;
        _enemyCurrentFloorDuration = Random.Range(EnemyFloorDurationMin, EnemyFloorDuration);
        _enemyCurrentTopDuration = Random.Range(EnemyTopDurationMin, EnemyTopDuration);
    }

    internal RunnerRoute GetNextSection(RunnerRoute section)
    {
        int currentSectionIndex = Utils.IndexOf(_currentRoute, t => t.Item2 == section);
        currentSectionIndex++;

        // Returns null when the given section is the last one in the route.
        if (currentSectionIndex > _currentRoute.Count - 1)
        {
            return null;
        }

        return _currentRoute[currentSectionIndex].Item2;
    }

    private void UpdateFido()
    {
        if (Fido.CurrentRouteSection == null || Fido.CurrentRouteSection.Splines == null)
        {
            return;
        }

        _fidoTimer += Time.deltaTime;
        _fidoLastDamageTimer += Time.deltaTime;
        // Finishing a section wraps SplineT back and recycles the oldest section (index 0) with
        // its obstacles into the pools. Its bonuses are destroyed; pickups may already have
        // destroyed some, and Unity's == treats destroyed objects as null. A new section is
        // appended. After RemoveAt(0) the old index 2 becomes index 1, so Fido moves onto the next
        // section and the one he just left becomes index 0.
        if (Fido.SplineT >= 1)
        {
            Fido.SplineT -= 1;
            int currentRouteSectionIndex = Utils.IndexOf(_currentRoute, t => t.Item2 == Fido.CurrentRouteSection);
            Tuple<GameObject, RunnerRoute> firstSection = _currentRoute[0];
            _currentRoute.RemoveAt(0);
            foreach (GameObject obstacle in firstSection.Item2.Obstacles)
            {
                PushToCache(obstacle, obstacle.GetComponentInChildren<RunnerObstacle>());
            }
            firstSection.Item2.Obstacles.Clear();
            foreach (GameObject bonus in firstSection.Item2.Bonuses)
            {
                if (bonus != null)
                {
                    Destroy(bonus);
                }
            }
            firstSection.Item2.Bonuses.Clear();
            PushToCache(firstSection.Item1, firstSection.Item2);
            AddSectionToTheRoute();

            Fido.CurrentRouteSection = _currentRoute[1].Item2;
        }

        switch (_fidoCurrentState)
        {
            case FidoState.Run:
                // Inside firing range there are three cases. Closer than RangeMin, Fido drops to
                // 90% of the enemy's speed to fall back. Slower than the enemy, Fido accelerates.
                // Otherwise the speed blends from the enemy's speed at RangeMin to FidoMaxSpeed at
                // RangeFiring. With the defaults, range 10.5 gives t = 0.5, halfway between 0.25
                // and 0.3, so 0.275.
                if (RangeCurrent < RangeFiring)
                {
                    if (RangeCurrent < RangeMin)
                    {
                        _fidoCurrentSpeed = _enemyCurrentSpeed * .9f;
                    }
                    else
                    {
                        if (_fidoCurrentSpeed < _enemyCurrentSpeed)
                        {
                            _fidoCurrentSpeed += FidoAccel * Time.deltaTime;
                        }
                        else
                        {
                            float t = ((RangeCurrent - RangeMin) / (RangeFiring - RangeMin));
                            _fidoCurrentSpeed = Mathf.Lerp(FidoMaxSpeed, _enemyCurrentSpeed, 1f - t);
                        }
                    }

                    // Shots need the delay to have passed and both units on the same path. The
                    // shot timer advances only inside firing range.
                    if (_fidoShotTimer > _fidoShotDelay && Enemy.CurrentPath == Fido.CurrentPath)
                    {
                        Shot();
                        _fidoShotTimer = 0;
                    }
                    _fidoShotTimer += Time.deltaTime;
                }
                else
                {
                    _fidoCurrentSpeed += FidoAccel * Time.deltaTime;
                }

                // The final clamp also caps the fall-back and blend results at FidoMaxSpeed and
                // keeps the speed from going negative.
                _fidoCurrentSpeed = Mathf.Clamp(_fidoCurrentSpeed, 0f, FidoMaxSpeed);
                break;
            case FidoState.Crash:
                // While crashed, the speed is left as the obstacle hit set it. After
                // _fidoCrashDuration Fido returns to Run and resumes the speed rules.
                if (_fidoTimer > _fidoCrashDuration)
                {
                    _fidoCurrentState = FidoState.Run;
                    _fidoLastDamageTimer = 0f;
                }
                break;
        }

        CRSpline currentSpline = Fido.GetUnitSpline();

        float percentPerSecond = (_fidoCurrentSpeed * Time.deltaTime) / currentSpline.PathLength;
        Fido.SplineT += percentPerSecond;
        // Unlike the enemy, Fido's SplineT is clamped, so an overshoot is dropped and the next
        // frame wraps from exactly 1 to 0.
        Fido.SplineT = Mathf.Clamp01(Fido.SplineT);

        Vector3 prevPosition = Fido.transform.position;

        Fido.transform.position = currentSpline.InterpConstantSpeed(Fido.SplineT);
        Fido.transform.position = Vector3.Lerp(prevPosition, Fido.transform.position, Time.deltaTime * FidoSmoothness);
        Fido.Distance += Vector3.Distance(prevPosition, Fido.transform.position);

        Quaternion prevRotation = Fido.transform.rotation;

        Fido.transform.rotation = currentSpline.GetRotation(Fido.transform.position);
        float monError = Fido.transform.localRotation.eulerAngles.z;
        Fido.transform.LookAt(Fido.transform.position + currentSpline.VelocityConstantSpeed(Fido.SplineT));
        Fido.transform.localRotation = Quaternion.Euler(new Vector3(Fido.transform.localRotation.eulerAngles.x, Fido.transform.localRotation.eulerAngles.y, monError));
        Fido.transform.rotation = Quaternion.Slerp(prevRotation, Fido.transform.rotation, Time.deltaTime * FidoSmoothness);

        RangeCurrent = Vector3.Distance(Fido.transform.position, Enemy.transform.position);

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            DoInputRemap(InputRemap.GoLeft);
        }

        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            DoInputRemap(InputRemap.GoRight);
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            DoInputRemap(InputRemap.Missile);
        }

        _stepSoundName.Value = _stepSounds[Random.Range(0, _stepSounds.Length)];
    }

    /// <summary>
    /// Moves Fido one floor lane per input and fires the missile when fully charged. Up and
    /// diagonal paths are never set for Fido here.
    /// </summary>
    internal void DoInputRemap(InputRemap input)
    {
        switch (input)
        {
            case InputRemap.GoLeft:
                // The Center check comes before the Right check, so one press moves one lane. With
                // the order reversed, Right would become Center and then immediately Left. GoRight
                // relies on the same ordering.
                if (Fido.CurrentPath == PathType.Center)
                {
                    Fido.CurrentPath = PathType.Left;
                    Fido.Fsm.Fsm.Event("AnimateMoveLeft");
                    SoundController.I.PlayRunnerSound(Fido.gameObject, new Vector3(), false, "mg_robodog_jump");
                }
                if (Fido.CurrentPath == PathType.Right)
                {
                    Fido.CurrentPath = PathType.Center;
                    Fido.Fsm.Fsm.Event("AnimateMoveLeft");
                    SoundController.I.PlayRunnerSound(Fido.gameObject, new Vector3(), false, "mg_robodog_jump");
                }
                break;
            case InputRemap.GoRight:
                if (Fido.CurrentPath == PathType.Center)
                {
                    Fido.CurrentPath = PathType.Right;
                    Fido.Fsm.Fsm.Event("AnimateMoveRight");
                    SoundController.I.PlayRunnerSound(Fido.gameObject, new Vector3(), false, "mg_robodog_jump");
                }
                if (Fido.CurrentPath == PathType.Left)
                {
                    Fido.CurrentPath = PathType.Center;
                    Fido.Fsm.Fsm.Event("AnimateMoveRight");
                    SoundController.I.PlayRunnerSound(Fido.gameObject, new Vector3(), false, "mg_robodog_jump");
                }
                break;
            case InputRemap.Missile:
                // Below full charge, the press only shows a not-ready message. A full charge is
                // spent in full, and the missile starts from Fido's pose, lane, section and
                // SplineT at 1.7 × FidoMaxSpeed, for example 0.3 × 1.7 = 0.51.
                if (_currentMissilePercent < 100)
                {
                    BattleMessageController.I.ShowText(ModelGame.I.ServerData.GetPhrase("RunnerMissileNotReady"), true);
                    return;
                }
                else
                {
                    RunnerBottomLeftController.I.AnimateMissileButton(false);
                    _currentMissilePercent = 0;
                    GameObject go = Utils.MakeGameObj(RocketPrefab);
                    RunnerMissile missile = go.GetComponentInChildren<RunnerMissile>();
                    if (missile == null)
                    {
                        missile = go.AddComponent<RunnerMissile>();
                    }
                    missile.transform.position = Fido.transform.position;
                    missile.transform.rotation = Fido.transform.rotation;
                    missile.TargetPoint = Enemy.transform;
                    missile.PathType = Fido.CurrentPath;
                    missile.SplineT = Fido.SplineT;
                    missile.Speed = FidoMaxSpeed * 1.7f;
                    missile.CurrentRoute = Fido.CurrentRouteSection;

                    SoundController.I.PlayRunnerSound(Fido.gameObject, new Vector3(), false, "mg_rocket_launch1");
                }
                break;
        }
    }

    /// <summary>
    /// The bullet targets a random hit point on the enemy and starts at the current fire bone, then
    /// the fire bone index flips for the next shot. HitTransformIndex is stored so ShowDamageFx
    /// later plays the impact effect at the same point.
    /// </summary>
    private void Shot()
    {
        RunnerBullet bullet = GetBullet();

        if (_enemyContentFx == null)
        {
            _enemyContentFx = Enemy.GetComponentInChildren<ContentFxs>();
        }
        int transformIndex = Random.Range(0, _enemyContentFx.HitTransforms.Length);
        bullet.TargetPoint = _enemyContentFx.HitTransforms[transformIndex];

        if (_fidoFireBones[_fidoFireBoneIndex] == null)
        {
            InitFireBones();
        }
        bullet.StartPoint = _fidoFireBones[_fidoFireBoneIndex];

        bullet.Duration = .2f;
        bullet.Timer = 0f;
        bullet.transform.position = bullet.StartPoint.position;
        bullet.transform.LookAt(bullet.TargetPoint);
        _fidoFireBoneIndex = 1 - _fidoFireBoneIndex;
        bullet.gameObject.SetActive(true);

        if (_enemyContentFx == null)
        {
            _enemyContentFx = Enemy.GetComponentInChildren<ContentFxs>();
        }

        bullet.HitTransformIndex = transformIndex;

        ShowShotFx();

        SoundController.I.PlayRunnerSound(Fido.gameObject, new Vector3(), false, _shotSounds[Random.Range(0, _shotSounds.Length)]);
    }

    private void ShowShotFx()
    {
        if (_fidoContentFx == null)
        {
            _fidoContentFx = Fido.GetComponentInChildren<ContentFxs>();
        }
        // Uses the muzzle effect entry with WeaponTypeE.None. If there is no such entry, no effect
        // is spawned.
        ContentFxs.ShootEffectEntry entry = _fidoContentFx.Shoots.FirstOrDefault(entry1 => entry1.Weapon == ContentFxs.WeaponTypeE.None);
        if (entry != null)
        {
            FxManager.I.NewFx(entry.Fx, null, _fidoFireBones[_fidoFireBoneIndex]);
        }
    }

    private void InitFireBones()
    {
        _fidoFireBones[0] = Utils.FindChildByName(Fido.transform, _wpnFireLeft);
        _fidoFireBones[1] = Utils.FindChildByName(Fido.transform, _wpnFireRight);
    }

    /// <summary>
    /// Reuses a pooled bullet if one exists. Otherwise it creates one, inactive and parked under
    /// the cache root. Shot positions and activates it either way.
    /// </summary>
    private RunnerBullet GetBullet()
    {
        if (_cacheBullets.Count > 0)
        {
            return _cacheBullets.Pop();
        }

        GameObject go = Utils.MakeGameObj(BulletPrefab);
        RunnerBullet bullet = go.GetComponent<RunnerBullet>();
        bullet.gameObject.SetActive(false);
        bullet.transform.parent = _cacheRoot.transform;
        return bullet;
    }

    private void UpdateCamera()
    {
        CameraOffset = Mathf.Clamp01(CameraOffset);
        // A negative t means the camera point lies in the section behind Fido, which is index 0.
        // Adding 1 maps it there: SplineT 0.1 with offset 0.3 gives t = −0.2, which becomes 0.8 on
        // the previous section. The Clamp01 on CameraOffset makes one wrap enough.
        float t = Fido.SplineT - CameraOffset;
        RunnerRoute currentRunnerRoute = Fido.CurrentRouteSection;

        if (t < 0)
        {
            currentRunnerRoute = _currentRoute[0].Item2;
            t += 1f;
        }

        CRSpline cameraSpline = currentRunnerRoute.CameraSpline;

        Vector3 prevPosition = RunnerCamera.transform.position;

        RunnerCamera.transform.position = cameraSpline.InterpConstantSpeed(t);
        RunnerCamera.transform.position = Vector3.Lerp(prevPosition, RunnerCamera.transform.position, Time.deltaTime * CameraSmoothness);

        Quaternion prevRotation = RunnerCamera.transform.rotation;

        RunnerCamera.transform.rotation = cameraSpline.GetRotation(RunnerCamera.transform.position);
        float monError = RunnerCamera.transform.localRotation.eulerAngles.z;
        RunnerCamera.transform.LookAt(RunnerCamera.transform.position + cameraSpline.VelocityConstantSpeed(t));
        RunnerCamera.transform.localRotation = Quaternion.Euler(new Vector3(RunnerCamera.transform.localRotation.eulerAngles.x, RunnerCamera.transform.localRotation.eulerAngles.y, monError));
        RunnerCamera.transform.rotation = Quaternion.Slerp(prevRotation, RunnerCamera.transform.rotation, Time.deltaTime * CameraSmoothness);
    }

    /// <summary>
    /// Pre-creates three instances of every tube prefab, ten bullets, and three of every obstacle
    /// prefab per lane. PrefabIndex and PathType are set before each PushToCache because the pools
    /// group instances by them.
    /// </summary>
    private void CreateCache()
    {
        _cacheRoot = new GameObject("CacheRoot");

        for (int i = 0; i < TubePrefabs.Length; i++)
        {
            for (int cacheIndex = 0; cacheIndex < 3; cacheIndex++)
            {
                GameObject go = Utils.MakeGameObj(TubePrefabs[i]);
                RunnerRoute runnerRoute = go.GetComponentInChildren<RunnerRoute>();
                runnerRoute.PrefabIndex = i;
                PushToCache(go, runnerRoute);
            }
        }

        for (int i = 0; i < 10; i++)
        {
            GameObject go = Utils.MakeGameObj(BulletPrefab);
            RunnerBullet bullet = go.GetComponent<RunnerBullet>();
            PushToCache(bullet);
        }

        CreateObstacleCache(PathType.Left);
        CreateObstacleCache(PathType.Center);
        CreateObstacleCache(PathType.Right);
    }

    private void CreateObstacleCache(PathType pathType)
    {
        GameObject[] obstaclePrefabs = CentralObstacles;
        switch (pathType)
        {
            case PathType.Center:
                obstaclePrefabs = CentralObstacles;
                break;
            case PathType.Left:
                obstaclePrefabs = LeftObstacles;
                break;
            case PathType.Right:
                obstaclePrefabs = RightObstacles;
                break;
        }
        for (int i = 0; i < obstaclePrefabs.Length; i++)
        {
            for (int cacheIndex = 0; cacheIndex < 3; cacheIndex++)
            {
                GameObject go = Utils.MakeGameObj(obstaclePrefabs[i]);
                RunnerObstacle runnerObstacle = go.GetComponentInChildren<RunnerObstacle>();
                runnerObstacle.PathType = pathType;
                runnerObstacle.PrefabIndex = i;
                PushToCache(go, runnerObstacle);
            }
        }
    }

    /// <summary>
    /// Lines up the section so its Joint1 lands on pos/rot. The section is reset to the origin,
    /// _helper is placed on Joint1, and the section is parented to _helper. Moving _helper to
    /// pos/rot then carries the section along. For example, with Joint1 at (0,0,−5) and pos at
    /// (0,0,50), the section root ends at (0,0,55). The section is then reparented to this
    /// controller and rr.Init() runs in the final pose.
    /// </summary>
    private void SetStartTransform(GameObject go, RunnerRoute rr, Vector3 pos, Quaternion rot, Transform helper)
    {
        go.transform.position = Vector3.zero;
        go.transform.rotation = Quaternion.identity;

        helper.position = rr.Joint1.position;
        helper.rotation = rr.Joint1.rotation;

        go.transform.parent = helper;

        helper.position = pos;
        helper.rotation = rot;
        go.transform.parent = transform;

        rr.Init();
    }
    
    private GameObject GetRandomObstacle(PathType pathType)
    {
        // Center, and any non-lane path type, uses the central pool. The first pool entry with the
        // chosen prefab index is popped if it is non-empty. Otherwise a new instance is made with
        // PrefabIndex set; callers set PathType themselves.
        Dictionary<RunnerObstacle, Stack<GameObject>> cache = _cacheCentralObstacles;
        GameObject[] prefabs = CentralObstacles;
        switch (pathType)
        {
            case PathType.Left:
                cache = _cacheLeftObstacles;
                prefabs = LeftObstacles;
                break;
            case PathType.Right:
                cache = _cacheRightObstacles;
                prefabs = RightObstacles;
                break;
        }

        int targetPrefabIndex = Random.Range(0, prefabs.Length);
        foreach (var kvp in cache)
        {
            if (kvp.Key.PrefabIndex == targetPrefabIndex)
            {
                if (kvp.Value.Count > 0)
                {
                    return kvp.Value.Pop();
                }
                else
                {
                    break;
                }
            }
        }

        GameObject go = Utils.MakeGameObj(prefabs[targetPrefabIndex]);
        RunnerObstacle runnerObstacle = go.GetComponentInChildren<RunnerObstacle>();
        runnerObstacle.PrefabIndex = targetPrefabIndex;
        return go;
    }

    private GameObject GetRandomSection()
    {
        // Picks a random tube prefab and reuses a pooled instance of it if available. Pooled
        // instances come back inactive, which is why AddSectionToTheRoute activates the result.
        int prefabIndex = Random.Range(0, TubePrefabs.Length);
        foreach (var kvp in _cacheSections)
        {
            if (kvp.Key.PrefabIndex == prefabIndex)
            {
                if (kvp.Value.Count > 0)
                {
                    return kvp.Value.Pop();
                }
                else
                {
                    break;
                }
            }
        }

        GameObject go = Utils.MakeGameObj(TubePrefabs[prefabIndex]);
        RunnerRoute runnerRoute = go.GetComponentInChildren<RunnerRoute>();
        runnerRoute.PrefabIndex = prefabIndex;
        return go;
    }

    /// <summary>
    /// Deactivates and parks the section, then pushes it onto the stack whose key has the same
    /// PrefabIndex. The first section of a prefab creates the stack and becomes its key.
    /// </summary>
    private void PushToCache(GameObject go, RunnerRoute runnerRoute)
    {
        go.SetActive(false);
        go.transform.parent = _cacheRoot.transform;

        foreach (var kvp in _cacheSections)
        {
            if (kvp.Key.PrefabIndex == runnerRoute.PrefabIndex)
            {
                kvp.Value.Push(go);
                return;
            }
        }

        Stack<GameObject> goStack = new Stack<GameObject>();
        goStack.Push(go);
        _cacheSections.Add(runnerRoute, goStack);
    }

    private void PushToCache(GameObject go, RunnerObstacle runnerObstacle)
    {
        go.SetActive(false);
        // Crash(false) clears the crashed state set by an obstacle hit before the obstacle can be
        // reused. The obstacle's PathType decides which lane pool it joins.
        runnerObstacle.Crash(false);
        go.transform.parent = _cacheRoot.transform;

        Dictionary<RunnerObstacle, Stack<GameObject>> cache = _cacheCentralObstacles;
        switch (runnerObstacle.PathType)
        {
            case PathType.Center:
                cache = _cacheCentralObstacles;
                break;
            case PathType.Left:
                cache = _cacheLeftObstacles;
                break;
            case PathType.Right:
                cache = _cacheRightObstacles;
                break;
        }

        foreach (var kvp in cache)
        {
            if (kvp.Key.PrefabIndex == runnerObstacle.PrefabIndex)
            {
                kvp.Value.Push(go);
                return;
            }
        }

        Stack<GameObject> goStack = new Stack<GameObject>();
        goStack.Push(go);
        cache.Add(runnerObstacle, goStack);
    }

    private void PushToCache(RunnerBullet bullet)
    {
        // The start and target references are cleared so a pooled bullet keeps no transforms from
        // its last shot.
        bullet.StartPoint = null;
        bullet.TargetPoint = null;
        bullet.gameObject.SetActive(false);
        bullet.transform.parent = _cacheRoot.transform;
        _cacheBullets.Push(bullet);
    }

    /// <summary>
    /// Win runs only once because it changes the state away from Running. The bullet goes back to
    /// the pool before ShowDamageFx runs; that still works because PushToCache leaves
    /// HitTransformIndex unchanged. Each hit counts toward the AI's sidestep threshold.
    /// </summary>
    internal void Damage(RunnerBullet runnerBullet)
    {
        EnemyHealth -= FidoBulletDamage;
        if (EnemyHealth <= 0 && _currentState == RunnerState.Running)
        {
            Win();
        }
        PushToCache(runnerBullet);

        ShowDamageFx(runnerBullet);

        SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "mg_spider_hit");

        _enemyHitsCount++;
    }

    private void Win()
    {
        // A dying enemy on the top or a diagonal path is put back on Center. Floor lanes are kept.
        switch (Enemy.CurrentPath)
        {
            case PathType.Up:
                Enemy.CurrentPath = PathType.Center;
                break;
            case PathType.Center:
                break;
            case PathType.Left:
                break;
            case PathType.Right:
                break;
            case PathType.LeftUp:
            case PathType.LeftDown:
            case PathType.RightUp:
            case PathType.RightDown:
                Enemy.CurrentPath = PathType.Center;
                break;
        }
        // Zeroing both the acceleration and the current speed stops the enemy, although
        // UpdateEnemy keeps running during the outro. The camera pose is captured for the outro's
        // stage 1 blend.
        EnemyAccel = 0;
        _enemyCurrentSpeed = 0;

        Enemy.Fsm.Fsm.Event("AnimateDeath");
        Fido.Fsm.Fsm.Event("AnimateWin");

        _currentState = RunnerState.OutroWin;

        CalculateStats();

        SoundController.I.StopRunnerSound("mg_speed_loop");
        SoundController.I.StopRunnerSound("mg_spider_steps_loop");
        RunnerTargetController.I.Enable(false);

        _transitionCameraStartPos = RunnerCamera.transform.position;
        _transitionCameraStartRot = RunnerCamera.transform.rotation;

        SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "dog_frag_shot_01");

        _currentStage = 0;

        DustFx.SetActive(false);
    }

    private void CalculateStats()
    {
        // The score is twice the average speed: 60 units over 40 s gives 1.5 × 2 = 3.
        // _gameDuration only grows in Running, which is the only state in which Win can be
        // triggered.
        float result = Fido.Distance / _gameDuration;
        result *= 2;
        Stats = new RunnerStats(_gameDuration, _fidoObastacleHitCount, _fidoMissilePickupCount, result);
    }

    internal void DamageMissile(RunnerMissile runnerMissile)
    {
        EnemyHealth -= FidoMissileDamage;
        if (EnemyHealth <= 0 && _currentState == RunnerState.Running)
        {
            Win();
        }

        // A missile knocks an enemy on an elevated path down to a floor lane: Up goes to Center,
        // the Left diagonals to Left, and the Right diagonals to Right. If this hit also triggered
        // Win, Win has already moved the enemy to Center, so no case matches. The target marker is
        // disabled because the charge is spent.
        switch (Enemy.CurrentPath)
        {
            case PathType.Up:
                Enemy.CurrentPath = PathType.Center;
                Enemy.Fsm.Fsm.Event("AnimateJump");
                SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "dog_frag_shot_01");
                break;
            case PathType.LeftUp:
                Enemy.CurrentPath = PathType.Left;
                Enemy.Fsm.Fsm.Event("AnimateJump");
                SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "dog_frag_shot_01");
                break;
            case PathType.LeftDown:
                Enemy.CurrentPath = PathType.Left;
                Enemy.Fsm.Fsm.Event("AnimateJump");
                SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "dog_frag_shot_01");
                break;
            case PathType.RightUp:
                Enemy.CurrentPath = PathType.Right;
                Enemy.Fsm.Fsm.Event("AnimateJump");
                SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "dog_frag_shot_01");
                break;
            case PathType.RightDown:
                Enemy.CurrentPath = PathType.Right;
                Enemy.Fsm.Fsm.Event("AnimateJump");
                SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "dog_frag_shot_01");
                break;
        }
        FxManager.I.NewFx(RocketExplosionFx, null, Enemy.transform);
        SoundController.I.PlayRunnerSound(Enemy.gameObject, new Vector3(), false, "mg_rocket_explode");

        RunnerTargetController.I.Enable(false);
    }

    private void ShowDamageFx(RunnerBullet runnerBullet)
    {
        if (_enemyContentFx == null)
        {
            _enemyContentFx = Enemy.GetComponentInChildren<ContentFxs>();
        }
        // Prefers the Energy damage effect and falls back to DefaultDamage. The effect plays at
        // the hit point the bullet was aimed at.
        ContentFxs.DamageEffectEntry entry = _enemyContentFx.Damages.FirstOrDefault(entry1 => entry1.DamageType == ContentFxs.DamageTypeE.Energy);
        if (entry == null)
        {
            entry = _enemyContentFx.DefaultDamage;
        }
        Transform point = _enemyContentFx.HitTransforms[runnerBullet.HitTransformIndex];
        FxManager.I.NewFx(entry.Fx, null, point);
    }

    internal void OnObstacleTriggerEnter(RunnerObstacle obstacle, Collider other)
    {
        if (TestObstaclesDisable)
        {
            return;
        }

        // A hit counts only for Fido's own collider and an obstacle on Fido's current lane. The
        // obstacle's centre must be ahead of Fido or at most 0.3 units behind it in Fido's local
        // space. A hit slows both units by their multipliers, for example Fido 0.3 to 0.15 and the
        // enemy 0.25 to 0.125, and puts Fido into Crash.
        if (other == _fidoCollider)
        {
            if (obstacle.PathType == Fido.CurrentPath)
            {
                Vector3 relative = Fido.transform.InverseTransformPoint(obstacle.transform.position);
                if (relative.z > -.3f)
                {
                    SoundController.I.PlayRunnerSound(Fido.gameObject, new Vector3(), false, "mg_robodog_hit_rock");

                    if (obstacle.DestroyFxPrefab != null)
                    {
                        FxManager.I.NewFx(obstacle.DestroyFxPrefab, null, Fido.transform);
                    }
                    else
                    {
                        FxManager.I.NewFx(RocketExplosionFx, null, Fido.transform);
                    }

                    _fidoCurrentSpeed *= FidoObstacleHitMultiplier;
                    _enemyCurrentSpeed *= EnemyObstacleHitMultiplier;
                    obstacle.Crash(true);
                    _fidoCurrentState = FidoState.Crash;
                    _fidoTimer = 0f;
                    Fido.Fsm.Fsm.Event("AnimateDamage");

                    _fidoObastacleHitCount++;
                }
            }
        }
    }

    internal void OnBonusTriggerEnter(RunnerBonus bonus, Collider other)
    {
        // The charge is clamped at 100, for example 80 + 20 = 100. The ready message, sound and
        // marker fire only on the pickup that reaches 100, because the previous value must have
        // been below 100. The pickup effect is moved to the bonus's position before the bonus is
        // destroyed.
        int previousValue = _currentMissilePercent;
        _currentMissilePercent += MissileBonusPercent;
        _currentMissilePercent = Mathf.Clamp(_currentMissilePercent, 0, 100);
        if (previousValue < 100 && _currentMissilePercent == 100)
        {
            BattleMessageController.I.ShowText(ModelGame.I.ServerData.GetPhrase("RunnerMissileReadyMessage"));
            SoundController.I.PlayRunnerSound(Fido.gameObject, new Vector3(), false, "mg2_ready");
            RunnerBottomLeftController.I.AnimateMissileButton(true);
            RunnerTargetController.I.Enable(true);
        }

        GameObject fx = FxManager.I.NewFx(RocketBonusPickupFxPrefab, null, Fido.transform);
        fx.transform.position = bonus.transform.position;
        Destroy(bonus.gameObject);
        SoundController.I.PlayRunnerSound(Fido.gameObject, new Vector3(), false, "mg_pickup_rocket");

        _fidoMissilePickupCount++;
    }
}
