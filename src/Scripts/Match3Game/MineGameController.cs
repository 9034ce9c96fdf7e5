/*
 * Runs a 6x6 match-three board driven by pointer input. Pressing starts a chain at the tile under
 * the pointer. Dragging extends the chain through same-coloured neighbours in all eight
 * directions, or steps back one tile. Releasing with at least three tiles drops them to the top of
 * their columns with new colours or a bonus. Settings such as duration, colour and resource
 * weights, and the bonus odds and cap come from the offer object in _data, whose type picks game
 * type One or Two. StartupGame builds an EggTimer and runs WaitThenStart; the timer's tick drives
 * the label and slider, and its completion runs an end coroutine that grants rewards and returns
 * to the previous screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Evolution.ClientServerCommon;
using Assets.Plugins.Evolution.Util;
using Evolution.Protocols.Game;
using ServerData;
using Assets.Plugins.GameModel;

public class MineGameController : MonoBehaviour
{
    public const string SND_FALL = "mg2_chips_fall";  
    public const string SND_POPUP_BONUS = "mg2_collected_popup";  
    public const string SND_POPUP_DIAMOND = "mg2_collected_valuable";
    public const string SND_GAME_END = "mg2_game_end";
    public const string SND_COLLECT_BONUS = "mg2_item_collect";
    public const string SND_COLLECT_DIAMOND = "mg2_item_collect_valueable";
    public const string SND_BONUS_FLY = "mg2_item_fly";
    public const string SND_EXPLOSION = "mg2_match3";
    public const string SND_GO = "mg2_ready";
    public const string SND_ARROW = "mg2_select_chain";
    public const string SND_FIRST_TILE = "mg2_select_first";

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null whenever no instance is alive.
    /// </summary>
    public static MineGameController I { get; private set; }

    public enum GameTypeE
    {
        Unknown,
        One,
        Two
    }

    /// <summary>
    /// Board units per tile edge. Idx(Vector2) uses it to turn a pointer position into a cell, and
    /// PlayParticleFx uses it to place effects at tile centres.
    /// </summary>
    public const int TILE_SIZE = 78;
    /// <summary>
    /// Squared radius used by Drawing: a tile is accepted only when the pointer is within 38 units
    /// of its centre (38*38 = 1444), just under the 39-unit half tile.
    /// </summary>
    private const int SQ_HALF = 1444;

    private const int WIDTH = 6;
    private const int HEIGHT = 6;
    private const int MIN_CHAIN = 3;
    /// <summary>
    /// Extra delay added in RestartGameCoro, and the pause before the end coroutines hand out
    /// rewards.
    /// </summary>
    private const float GRACE_PERIOD = 1.5f;
    private const float BEGIN_PAUSE = 0.5f;

    // Game text
    private const string BEFORE_START = "Match3GameMessageBeforeStart";
    private const string AFTER_END = "Match3GameTimeOut";
    private const string TIME_LEFT = "Match3GameTimeLeft";
    private const string COLLECTED = "LaunchBonusMarkerTakenLabel";

    private const float FADE_IN_OUT_TICK = 1f;

    private Yarx.CompositeDisposable _subscriptions;

    // Game gui features
    public MineGameGuiController GameGui;
    public MineGame2GuiController GameGui2;
    public BattleMessageController Messages;
    public UISlider TimeSlider;
    public UILabel TimerLabel;
    public UILabel CollectedLabel;
    public MineTileController[] TileVector;
    public GameObject[] Fx;
    public FakeTileController[] BonusFx;

    /// <summary>
    /// Zero-length placeholder with no callbacks, so Update can call Tick and read IsRunning before
    /// StartupGame replaces it with the real timer.
    /// </summary>
    private EggTimer _eggTimer = EggTimer.Create(0, null, null, null);
    private Transform _tr;
    /// <summary>
    /// Colour that the current chain must match. GrabFirstTile sets it and StopDrawing resets it to
    /// -1.
    /// </summary>
    private int _colorSelected;
    /// <summary>
    /// Number of bonus tiles on the board. CookBonus increments it and MakeItFall's collection step
    /// subtracts the collected ones. GenerateNewColorOrBonus reads it to force or block new
    /// bonuses.
    /// </summary>
    private int _bonusesAtBoard;
    /// <summary>
    /// Realtime stamp of the last input or deliberate bump; Update compares it against a 4 second
    /// idle limit to start the hint animation.
    /// </summary>
    private float _lastInputTime;
    /// <summary>
    /// Static, so the chosen offer survives between sessions; StartupGame looks one up only while
    /// this is null.
    /// </summary>
    internal static object _data;
    private float _lastTickTime;

    /// <summary>
    /// The player's chain in drag order. The last element is the tile arrows grow from, and the
    /// second-to-last is the tile that triggers backtracking.
    /// </summary>
    private readonly List<MineTileController> _chain = new List<MineTileController>(WIDTH * HEIGHT);
    /// <summary>
    /// Hint chain left behind by the last successful SearchForChains, replayed by
    /// TutorAnimationCoro.
    /// </summary>
    private readonly List<MineTileController> _fakeChain = new List<MineTileController>(8);

    /// <summary>
    /// Scratch lists that MakeItFall, GetNeighbors and the bonus check clear and refill on each
    /// use.
    /// </summary>
    private readonly List<MineTileController> _taken = new List<MineTileController>(6);
    private readonly List<MineTileController> _notTaken = new List<MineTileController>(6);
    private readonly List<MineTileController> _bonuses = new List<MineTileController>(6);
    private readonly List<MineTileController> _neighbours = new List<MineTileController>(8);

    private static readonly WaitForSeconds TickAtShowItem = new WaitForSeconds(0.8f);
    private static readonly WaitForSeconds Tick1 = new WaitForSeconds(1.0f);
    private static readonly WaitForSeconds Tick3 = new WaitForSeconds(3.0f);
    public static readonly WaitForSeconds TutorDelay = new WaitForSeconds(0.33333334f);

    /// <summary>
    /// Running per-resource counters, keyed by the ResourceVector entries plus
    /// MineGame2GuiController.Key. ResetBonusChan zeroes them, and OnEndGameCoro turns non-zero
    /// entries into warehouse resources.
    /// </summary>
    public static readonly Yarx.Subjects.UnityBehavior<Dictionary<System.Tuple<Item.TypeE>, int>> MineBonusChan =
    new Yarx.Subjects.UnityBehavior<Dictionary<System.Tuple<Item.TypeE>, int>>(new Dictionary<System.Tuple<Item.TypeE>, int>());

    /// <summary>
    /// ResetBonusChan clears this and OnEndGameCoro sends it with the Match3Result.
    /// </summary>
    public static readonly Dictionary<System.Tuple<Item.TypeE, int>, int> MinePickups =
    new Dictionary<System.Tuple<Item.TypeE, int>, int>();

    /// <summary>
    /// Resource keys that ResetBonusChan zeroes at each reset.
    /// </summary>
    public static readonly System.Tuple<Item.TypeE>[] ResourceVector =
    {
        System.Tuple.Create(Item.TypeE.Diamond),
        System.Tuple.Create(Item.TypeE.Gold),
        System.Tuple.Create(Item.TypeE.Metal),
        System.Tuple.Create(Item.TypeE.Mineral),
        System.Tuple.Create(Item.TypeE.Medal),
        System.Tuple.Create(Item.TypeE.Disc),
        System.Tuple.Create(Item.TypeE.Steklovit)
    };

    /// <summary>
    /// Set in StartupGame from the runtime type of _data. While it is Unknown, every settings
    /// getter below throws.
    /// </summary>
    public static GameTypeE GameType { get; private set; }

    public AnimationCurve FakeAnimAlpha = AnimationCurve.EaseInOut( 0, 1, 1, 0 );

    public AnimationCurve EntryScale = AnimationCurve.EaseInOut(0, 1, 1, 0);

    // index deltas 
    private static readonly int[][] DELTASXY = new[]
        {
            new[] { 1, 0 }, new[] { -1, 0 }, // right, left
            new[] { 0, -1 }, new[] { 0, 1 }, // up,  down
            new[] { 1, 1 }, new[] { 1, -1 }, // down right, up right   
            new[] { -1, -1 }, new[] { -1, 1 }, // up left, down left
        };

    /// <summary>
    /// Sorts rewards by ascending Count before handing them to the GUI. It fails with an on-screen
    /// error when there is no Match3Mine2 offer or fewer rewards than GameGui2 has energy labels.
    /// </summary>
    private void SetupAwards()
    {
        var match3Mine2 = _data as ServerData.SpecialOffers.Match3Mine2;

        if (match3Mine2 == null)
        {
            OnGameError("ERROR -- NO AWARDS");
            return;
        }

        // Ascending order means the smallest reward goes into the first entry.
        var rewards = match3Mine2.Rewards.OrderBy(rw => rw.Count).ToArray();

        if (rewards.Length < GameGui2.EnergyLabels.Length)
        {
            OnGameError("ERROR -- AWARDS: " + rewards.Length);
            return;
        }

        GameGui2.SetEntryes(rewards);
    }

    /// <summary>
    /// Each settings getter casts _data to the offer type matching GameType. If the cast fails it
    /// returns a neutral default (0 or an empty list) instead of throwing.
    /// </summary>
    private int GetDuration()
    {
        switch (GameType)
        {
            case GameTypeE.One:
                var m3m1 = _data as ServerData.SpecialOffers.Match3Mine;
                if (m3m1 != null) return m3m1.DurationSeconds;
                break;
            case GameTypeE.Two:
                var m3m2 = _data as ServerData.SpecialOffers.Match3Mine2;
                if (m3m2 != null) return m3m2.DurationSeconds;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();        
        }

        return 0;
    }

    /// <summary>
    /// The offer stores a percentage, so 25 becomes 0.25, which GenerateNewColorOrBonus compares
    /// with a uniform roll in [0, 1].
    /// </summary>
    private float GetProbability()
    {
        switch (GameType)
        {
                case GameTypeE.One:
                var m3m1 = _data as ServerData.SpecialOffers.Match3Mine;
                if (m3m1 != null) return m3m1.BonusSpawnProbability / 100f;
                break;
                case GameTypeE.Two:
                var m3m2 = _data as ServerData.SpecialOffers.Match3Mine2;
                if (m3m2 != null) return m3m2.BonusSpawnProbability / 100f;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }

        return 0f;
    }

    /// <summary>
    /// Cap checked by GenerateNewColorOrBonus: once _bonusesAtBoard reaches it, no new bonus
    /// spawns.
    /// </summary>
    private int GetBonusMaxCount()
    {
        switch (GameType)
        {
            case GameTypeE.One:
                var m3m1 = _data as ServerData.SpecialOffers.Match3Mine;
                if (m3m1 != null) return m3m1.BonusesMaxCount;
                break;
            case GameTypeE.Two:
                var m3m2 = _data as ServerData.SpecialOffers.Match3Mine2;
                if (m3m2 != null) return m3m2.BonusesMaxCount;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }

        return 0;
    }

    /// <summary>
    /// RandomColor returns a position in this sequence, so tile colour ids are indexes into the
    /// colour settings.
    /// </summary>
    private IEnumerable<ServerData.SpecialOffers.ColorData> GetColorSettings()
    {
        switch (GameType)
        {
            case GameTypeE.One:
                var m3m1 = _data as ServerData.SpecialOffers.Match3Mine;
                if (m3m1 != null) return m3m1.ColorsSettings;
                break;
            case GameTypeE.Two:
                var m3m2 = _data as ServerData.SpecialOffers.Match3Mine2;
                if (m3m2 != null) return m3m2.ColorsSettings;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }

        return new List<ServerData.SpecialOffers.ColorData>();
    }

    /// <summary>
    /// Returned as an IList because CookBonus indexes it with the position chosen by the weighted
    /// pick.
    /// </summary>
    private IList<ServerData.SpecialOffers.ResourceData> GetResourceSettings()
    {
        switch (GameType)
        {
            case GameTypeE.One:
                var m3m1 = _data as ServerData.SpecialOffers.Match3Mine;
                if (m3m1 != null) return m3m1.ResourcesSettings;
                break;
            case GameTypeE.Two:
                var m3m2 = _data as ServerData.SpecialOffers.Match3Mine2;
                if (m3m2 != null) return m3m2.ResourcesSettings;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }

        return new List<ServerData.SpecialOffers.ResourceData>();
    }

    /// <summary>
    /// Only a switch into the Match3Game screen starts a session.
    /// </summary>
    private void OnGuiSwitch(GUISwitch guiSwitch)
    {
        if (guiSwitch.Next != GUIType.Match3Game) return;

        StartupGame();
    }

    /// <summary>
    /// Caches the transform, publishes the singleton and zeroes the bonus counters before any
    /// session starts. It also adds a dedicated AudioSource with effects bypassed.
    /// </summary>
    private void Awake()
    {
        TimerLabel.text = ModelGame.I.ServerData.GetPhrase(TIME_LEFT);
        CollectedLabel.text = ModelGame.I.ServerData.GetPhrase(COLLECTED);

        _tr = transform;
        I = this;

        ResetBonusChan();

        SoundFxSource = gameObject.AddComponent<AudioSource>();
        SoundFxSource.playOnAwake = false;
        SoundFxSource.bypassEffects = true;
    }

    private void OnDestroy()
    {
        I = null;
    }

    /// <summary>
    /// Creates a fresh subscription set on each enable, which OnDisable disposes. It also clears
    /// any error state left from an earlier session.
    /// </summary>
    private void OnEnable()
    {
        _inError = false;
        _subscriptions = new Yarx.CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGuiSwitch));
        _subscriptions.Add(InputManager.Pinches.Subscribe<System.Tuple<InputManager.PinchPhase, float, float>>(OnPinch));

        System.GC.Collect();
        var fillSoundSuccess = SoundController.I != null && SoundController.I.FillMatch3SoundList();
    }


    /// <summary>
    /// Unloads effects and sounds and disposes the subscriptions made in OnEnable, so handlers stop
    /// firing while the board is hidden.
    /// </summary>
    private void OnDisable()
    {
        if (FxManager.I != null)
        {
            FxManager.I.Unload();
        }

        _subscriptions.Dispose();

        var unloadSoundSuccess = SoundController.I != null && SoundController.I.UnloadMatch3Sounds();
    }

    private void Start() { }

    private void BumpLastInputTime()
    {
        _lastInputTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// While the timer runs, 4 seconds without input starts the hint animation. When it is not
    /// running, the idle clock keeps being reset so no idle time builds up before play.
    /// </summary>
    private void Update()
    {
        _eggTimer.Tick();

        if (_eggTimer.IsRunning)
        {
            if (Time.realtimeSinceStartup - _lastInputTime> 4f)
            {
                // Resetting the clock here restarts the 4 second window, so the check doesn't fire
                // again on every following frame.
                BumpLastInputTime();

                if (!_inTutorial)
                {
                    // Started by name so that OnPress can stop it with StopCoroutine by the same
                    // name.
                    StartCoroutine("TutorAnimationCoro");
                }
            }
        }
        else
        {
            BumpLastInputTime();
        }
    }

    /// <summary>
    /// Releasing a pinch ends the current chain just as lifting the pointer does.
    /// </summary>
    private void OnPinch(System.Tuple<InputManager.PinchPhase, float, float> pinch)
    {
        if (pinch.Item1 == InputManager.PinchPhase.Up)
        {
            StopDrawing();
        }
    }

    #region =============== === === INPUT === === ===================================

    /// <summary>
    /// NGUI press callback. A press cancels the hint animation and hides its auras and arrows
    /// before starting a chain at the pointer. A release commits or drops the chain.
    /// </summary>
    private void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            StopCoroutine("TutorAnimationCoro");

            foreach (var tileController in _fakeChain)
            {
                tileController.Aura.enabled = false;
                tileController.Arrow.enabled = false;
            }

            _inTutorial = false;

            var pos = PositionAtBoard();
            StartDrawing(pos);
        }
        else
        {
            StopDrawing();
        }
    }

    /// <summary>
    /// NGUI drag callback. It is ignored while the component is disabled or its object is inactive.
    /// </summary>
    private void OnDrag(Vector2 delta)
    {
        if (!enabled || !NGUITools.GetActive(gameObject)) return;

        var pos = PositionAtBoard();
        Drawing(pos);
    }
    #endregion

    #region =============== === === GAME === === ======================================

    /// <summary>
    /// Startup sequence: wait 0.25 s, show the start message and sound, wait 0.5 s, then recolour
    /// and animate every tile into place and put one bonus in the top row. After about 0.78 s it
    /// starts the timer only if a chain of three exists; otherwise it reshuffles.
    /// </summary>
    private System.Collections.IEnumerator WaitThenStart()
    {
        yield return new WaitForSeconds(BEGIN_PAUSE/2);
        MessageBeforeStart();

        if (SoundController.I != null)
        {
            SoundController.I.PlayMatch3Sound(SND_GO);
        }

        yield return new WaitForSeconds(BEGIN_PAUSE);


        // first randomize colors
        for (var y = 0; y < HEIGHT; ++y)
        {
            for (var x = 0; x < WIDTH; ++x)
            {
                var cont = TileVector[Idx(x, y)];

                cont.Started = true;
                cont.X = x;
                cont.SetYAndAnimate(y, HEIGHT);
                cont.Color = RandomColor();
            }
        }

        _bonusesAtBoard = 0;
        // The integer Range excludes its maximum, so the first bonus lands in columns 1 to 4 and
        // never at an edge.
        var firstBonusX = UnityEngine.Random.Range(1, WIDTH - 1);
        CookBonus(TileVector[Idx(firstBonusX, 0)]);

        yield return new WaitForSeconds(0.7777778f);

        // IsAnyMoreMoves also leaves a hint chain in _fakeChain, which the idle animation uses.
        if (IsAnyMoreMoves())
        {
            _eggTimer.Start();
        }
        else
        {
            StartCoroutine(RestartGameCoro());
        }
    }

    /// <summary>
    /// The chain is dropped on every error, but the message coroutine runs only once while an error
    /// is already showing.
    /// </summary>
    private void OnGameError(string what)
    {
        StopDrawing();

        if (!_inError)
        {
            StartCoroutine(OnGameErrorCoro(what));
        }
    }

    /// <summary>
    /// Stops the timer and waits until LockInputTimer has passed plus the grace period. For
    /// example, with the lock 0.4 s ahead the wait is 1.9 s. It then runs the startup sequence
    /// again on a new board.
    /// </summary>
    private System.Collections.IEnumerator RestartGameCoro()
    {
        _eggTimer.Stop();
        yield return new WaitForSeconds(LockInputTimer - Time.realtimeSinceStartup + GRACE_PERIOD);
        StartCoroutine(WaitThenStart());
    }

    /// <summary>
    /// End flow for game type Two. It takes the reward items chosen by GameGui2 and adds each one
    /// to the warehouse once, with a popup 0.8 s apart. It then publishes the full result and
    /// returns after 1 s.
    /// </summary>
    private System.Collections.IEnumerator OnEndGame2Coro()
    {
        MessageAfterEnd();

        // see no tiles collection
        yield return new WaitForSeconds(GRACE_PERIOD);

        var result = GameGui2.GetRewardItems();
        var items = result.Item1;

        // show merged results, then call stats screen
        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i];

            ModelGame.I.Warehouse.AddItem(item, 1);

            GUIController.I.ShowItemPopup(item, 1, ModelGame.I.Warehouse.GetTotalCount(item));

            if (SoundController.I != null)
            {
                // The first three popups use the bonus sound and every later one the valuable
                // sound.
                var sndToPlay = i >= 3 ? SND_POPUP_DIAMOND : SND_POPUP_BONUS;
                SoundController.I.PlayMatch3Sound(sndToPlay);
            }

            yield return TickAtShowItem;
        }

        CommandsStreams.Main.OnNext(new Match3SecondResult(result.Item1, result.Item2, result.Item3));
        yield return Tick1;
        EndgameOutro();
    }

    /// <summary>
    /// End flow for game type One. Each non-zero counter is turned into warehouse resources, and a
    /// popup shows the total from ResChan for the same key. The counters and pickups are then
    /// published as a Match3Result.
    /// </summary>
    private System.Collections.IEnumerator OnEndGameCoro()
    {
        MessageAfterEnd();
        // see no tiles collection
        yield return new WaitForSeconds(GRACE_PERIOD);

        var resCounts = CommandsStreams.ResChan.CurrentValue;

        var dict  = MineBonusChan.CurrentValue;
        
        foreach (var kv in dict)
        {

            if (kv.Value == 0)
            {
                continue;
            }

            var res = ModelGame.I.Warehouse.AddResources(kv.Key.Item1, kv.Value);

            // A null item from AddResources skips the popup and sound for that key.
            if (res.Item1 == null) continue;

            var resCount = resCounts[kv.Key];

            GUIController.I.ShowItemPopup(res.Item1, res.Item2, resCount.Item1);

            if (SoundController.I != null)
            {
                var sndToPlay = res.Item1.Type != Item.TypeE.Diamond ? SND_POPUP_BONUS : SND_POPUP_DIAMOND;
                SoundController.I.PlayMatch3Sound(sndToPlay);
            }

            yield return TickAtShowItem;
        }

        CommandsStreams.Main.OnNext(new Match3Result(MineBonusChan.CurrentValue, MinePickups));


        yield return Tick1;
        EndgameOutro();
    }

    /// <summary>
    /// Clears the counters and recolours every tile in its home cell without animation, so the
    /// board is settled before the screen closes.
    /// </summary>
    private void EndgameOutro()
    {
        ResetBonusChan();
        for (var y = 0; y < HEIGHT; ++y)
        {
            for (var x = 0; x < WIDTH; ++x)
            {
                var cont = TileVector[Idx(x, y)];

                cont.Started = true;
                cont.X = x;
                cont.ForceY(y, HEIGHT);
                cont.Color = RandomColor();
            }
        }

        GUIController.I.Back();
    }

    /// <summary>
    /// _inError blocks a second error coroutine and suppresses the start and end messages. The
    /// error stays visible for 4.5 s before the screen closes.
    /// </summary>
    private System.Collections.IEnumerator OnGameErrorCoro(string what)
    {
        _inError = true;

        MessageError(what);

        yield return new WaitForSeconds(GRACE_PERIOD);
        yield return Tick3;

        _inError = false;

        GUIController.I.Back();
    }
    #endregion

    #region =============== === === DRAWABLE === === =======================================

    /// <summary>
    /// Ignores presses while the timer is stopped or input is still locked.
    /// </summary>
    private void StartDrawing(Vector2 pos)
    {
        if (!_eggTimer.IsRunning) return;

        if (LockInputTimer > Time.realtimeSinceStartup) return;

        Drawing(pos);
    }

    /// <summary>
    /// A bonus tile (colour 7, as set by CookBonus) cannot start a chain. Any other tile fixes the
    /// colour the rest of the chain must match.
    /// </summary>
    private void GrabFirstTile(int idx)
    {
        var tile = TileVector[idx];

        if (tile.Color == 7) return;

        tile.Taken = true;

        _colorSelected = tile.Color;
        _chain.Add(tile);

        if (SoundController.I == null) return;

        SoundController.I.PlayMatch3Sound(SND_FIRST_TILE);
    }

    /// <summary>
    /// Returns immediately when no sound controller exists.
    /// </summary>
    private System.Collections.IEnumerator MakeItFallSoundCoro()
    {
        // Check Audio Controller availability
        if (SoundController.I == null) yield break;

        // Play explosion sound
        SoundController.I.PlayMatch3Sound(SND_EXPLOSION);
    }


    /// <summary>
    /// A chain shorter than MIN_CHAIN is released. A longer one goes to MakeItFall, which reads the
    /// Taken flags, so the list is cleared only afterwards. With an empty chain this only resets
    /// state, which is why the pinch, multi-touch and timer-end paths can call it freely.
    /// </summary>
    private void StopDrawing()
    {
        if (_chain.Count < MIN_CHAIN)
        {
            foreach (var tileController in _chain)
            {
                tileController.Taken = false;
            }
        }
        else
        {
            MakeItFall();
        }

        foreach (var contTile in _chain)
        {
            contTile.HideArrow();
        }

        BumpLastInputTime();

        _colorSelected = -1;
        _chain.Clear();
    }

    /// <summary>
    /// Maps the pointer to a cell. The first touched cell starts the chain. Later cells must lie
    /// near the tile centre and within one step of the chain's end. Moving back onto the previous
    /// tile undoes the last step; otherwise an untaken tile of the chain colour is appended with an
    /// arrow.
    /// </summary>
    private void Drawing(Vector2 pos)
    {
        var index = Idx(pos);

        if (index < 0) return;

        BumpLastInputTime();

        var chainCount = _chain.Count;
        if (chainCount == 0)
        {
            // Repeats the StartDrawing checks because drag events reach this method directly.
            if (_eggTimer.IsRunning && LockInputTimer <= Time.realtimeSinceStartup)
            {
                GrabFirstTile(index);
            }

            return;
        }

        var x = GetX(index);
        var y = GetY(index);

        // Offset from the tile centre, using integer half size 39. For pos (100, 50) in cell (1,
        // 0): dx = 100 - 117 = -17 and dy = 50 - 39 = 11, so dsq = 410, which is below 1444 and
        // accepted.
        var dx = pos.x - (x * TILE_SIZE + TILE_SIZE / 2);
        var dy = pos.y - (y * TILE_SIZE + TILE_SIZE / 2);

        var dsq = dx * dx + dy * dy;

        // A pointer in a tile's corner region is ignored, so crossing a corner on a diagonal drag
        // doesn't pick up the side tiles.
        if (dsq >= SQ_HALF) return;

        var tile = TileVector[index];
        var last = _chain[chainCount - 1];

        if (last == tile) return;

        if (!Adjacent8(tile, last)) return;

        // Re-entering the second-to-last tile pops the end of the chain and removes the arrow that
        // pointed to it.
        if (chainCount >= 2 && _chain[chainCount - 2].X == x && _chain[chainCount - 2].Y == y)
        {
            _chain.RemoveAt(chainCount - 1);
            last.Taken = false;

            _chain[chainCount - 2].HideArrow();
        }
        else if (!tile.Taken && tile.Color == _colorSelected)
        {
            // The arrow is drawn from the current end before the new tile is appended, so it
            // points along the drag.
            _chain[chainCount - 1].ShowArrowTo(tile.X, tile.Y);
            _chain.Add(tile);
            tile.Taken = true;

            if (SoundController.I == null) return;

            //select sound
            SoundController.I.PlayMatch3Sound(SND_ARROW);
        }
    }

    /// <summary>
    /// True when the tiles differ by at most one in each axis. Drawing has already rejected the
    /// same tile.
    /// </summary>
    private static bool Adjacent8(MineTileController tile, MineTileController last)
    {
        var dx = Mathf.Abs(tile.X - last.X);
        var dy = Mathf.Abs(tile.Y - last.Y);

        return ((dx <= 1) && (dy <= 1));
    }

    /// <summary>
    /// Clears all Check flags once, then tries each tile as a seed from the last index to the
    /// first. Flags stay set between seeds, so tiles visited from an earlier seed are not walked
    /// again. The first success keeps its path in _fakeChain as the hint.
    /// </summary>
    private bool IsAnyMoreMoves()
    {
        var count = TileVector.Length;

        for (var i = 0; i < count; i++)
        {
            TileVector[i].Check = false;
        }

        for (var i = count - 1; i >= 0; i--)
        {
            if (SearchForChains(TileVector[i], MIN_CHAIN))
            {
                return true;
            }
        }

        _fakeChain.Clear();
        return false;
    }

    #region =============== === === BRANCHING FUNCTIONS === === ===========================

    /// <summary>
    /// Fills _neighbours with the in-bounds, same-coloured, unchecked cells around seed, in
    /// DELTASXY order.
    /// </summary>
    private void GetNeighbors(MineTileController seed)
    {
        var x = seed.X;
        var y = seed.Y;
        var col = seed.Color;

        _neighbours.Clear();

        for (var ineighbor = 0; ineighbor < DELTASXY.Length; ++ineighbor)
        {
            var delta = DELTASXY[ineighbor];

            var nx = delta[0] + x;
            if ((nx < 0) || (nx >= WIDTH)) continue;

            var ny = delta[1] + y;
            if ((ny < 0) || (ny >= HEIGHT)) continue;

            var neighborCell = TileVector[Idx(nx, ny)];

            if (!((neighborCell.Color == col) && (!neighborCell.Check)))
            {
                continue;
            }

            _neighbours.Add(neighborCell);
        }
    }

    /// <summary>
    /// Greedy walk that tries to prove a chain of length left exists from self. While exactly one
    /// fresh neighbour matches, it steps there and decrements left. When two or more match, it adds
    /// up to min(left - 1, 2) of them and reports success. For example, with left 3 and two
    /// matching neighbours, self plus both give three tiles.
    /// </summary>
    private bool SearchForChains(MineTileController self, int left)
    {
        _fakeChain.Clear();

        while (true)
        {
            _fakeChain.Add(self);

            // Reached once enough tiles have been stepped through, before the colour check, so a
            // path never needs one more neighbour.
            if (left <= 1) return true;

            // Bonus tiles never seed or extend a hint.
            if (self.Color == 7) return false;

            self.Check = true;
            GetNeighbors(self);
            if (_neighbours.Count == 1)
            {
                self = _neighbours[0];
                --left;
            }
            else
            {
                if (_neighbours.Count < 1) return false;

                // from 2 to 3 and up
                var numCanAdd = Mathf.Min(left - 1, 2);

                for (var i = 0; i < numCanAdd; i++)
                {
                    var neighbor = _neighbours[i];
                    _fakeChain.Add(neighbor);
                }

                // Two tiles can be added only when left is still 3, before any step has been
                // taken. The three tiles are then ordered by column for the hint arrows.
                if (numCanAdd >= 2)
                {
                    _fakeChain.Sort((lhs, rhs) => (lhs.X - rhs.X));
                }

                return true;
            }
        }
    }

    #endregion

    /// <summary>
    /// Each column is split into taken and untaken tiles. Taken tiles are reused as new tiles in
    /// rows 0 to count-1, and untaken ones keep their order below them. For example, with rows 2
    /// and 4 taken, those get rows 0 and 1, and rows 0, 1, 3 and 5 move to rows 2 to 5. TileVector
    /// is rewritten to match.
    /// </summary>
    private void MakeItFall(bool recursive = false)
    {
        var maxTakenCount = 0;

        for (var iLetter = 0; iLetter < WIDTH; ++iLetter)
        {
            _taken.Clear();
            _notTaken.Clear();
            for (var iIndex = 0; iIndex < HEIGHT; ++iIndex)
            {
                var idx = Idx(iLetter, iIndex);

                var tile = TileVector[idx];
                if (tile.Taken)
                {
                    _taken.Add(tile);
                }
                else
                {
                    _notTaken.Add(tile);
                }
            }

            var count = _taken.Count;
            if (count == 0) continue;

            maxTakenCount = Mathf.Max(maxTakenCount, count);

            for (var iNew = 0; iNew < count; ++iNew)
            {
                var movingTile = _taken[iNew];
                movingTile.SetYAndAnimate(iNew, count);

                // Runs after the new row is set, because only a tile now in row 0 can become a
                // bonus.
                GenerateNewColorOrBonus(movingTile);

                // Add to the board
                TileVector[Idx(movingTile)] = movingTile;
            }

            for (var iOld = 0; iOld < _notTaken.Count; ++iOld)
            {
                var movingTile = _notTaken[iOld];
                movingTile.SetYAndAnimate(iOld + count, count);

                // Add to the board
                TileVector[Idx(movingTile)] = movingTile;
            }
        }

        // The explosion sound plays for the player's chain, not for the follow-up pass that
        // collects bonuses.
        if (!recursive)
        {
            StartCoroutine(MakeItFallSoundCoro());
        }


        _bonuses.Clear();

        // Any bonus that has reached the bottom row is collected.
        for (var letter = 0; letter < WIDTH; ++letter)
        {
            var i = Idx(letter, HEIGHT - 1);
            var tile = TileVector[i];
            if (tile.Color == 7)
            {
                _bonuses.Add(tile);
            }
        }

        if (_bonuses.Count > 0)
        {
            // This tween's only use is its completion callback, delayed until LockInputTimer. The
            // callback then marks the bonuses taken, drops the board count and refalls them
            // through a recursive MakeItFall pass.
            Go.to(this, LockInputTimer - Time.realtimeSinceStartup,
                new TweenConfig()
                .onComplete(at =>
                                {

                                    foreach (var bonusTile in _bonuses)
                                    {
                                        bonusTile.Taken = true;
                                    }

                                    _bonusesAtBoard -= _bonuses.Count;

                                    MakeItFall(true);
                                })
                .identity());
        }
        else if (!IsAnyMoreMoves())
        {
            StartCoroutine(RestartGameCoro());
        }
    }
    #endregion

    #region =============== === === EVENTS === === ==========================================

    /// <summary>
    /// Fills the label and slider at timer creation and resets the tick-sound clock.
    /// </summary>
    private void OnEggCreate(float period)
    {
        UpdateTimerLabel(period);

        TimeSlider.sliderValue = 1f;
        _lastTickTime = 0f;
    }

    /// <summary>
    /// A second touch cancels the chain. During the last five rounded seconds it ticks at most once
    /// per real second and keeps bumping the input time, so the hint animation doesn't start.
    /// </summary>
    private void OnEggTick(float period, float left)
    {
        if (Input.touchCount > 1)
        {
            StopDrawing();
        }

        var i = Mathf.RoundToInt(left);
        if (i >= 0 && i <= 5)
        {
            BumpLastInputTime();

            if (Time.realtimeSinceStartup - _lastTickTime >= 1.0f)
            {
                if (SoundController.I != null)
                {
                    SoundController.I.PlayGUISound("tick8");
                }

                _lastTickTime = Time.realtimeSinceStartup;
            }
        }


        UpdateTimerLabel(i);

        // Fraction of time left, for example 15 of 60 seconds gives 0.25.
        TimeSlider.sliderValue = Mathf.Clamp01(left / period);
    }

    /// <summary>
    /// Chooses the end flow by game type after dropping any chain in progress.
    /// </summary>
    private void OnEggComplete()
    {
        StopDrawing();
        StartCoroutine(GameType == GameTypeE.One ? OnEndGameCoro() : OnEndGame2Coro());
    }

    /// <summary>
    /// Rounds to whole seconds, so 75.4 shows as 00:01:15.
    /// </summary>
    private void UpdateTimerLabel(float time)
    {
        System.TimeSpan ts = new System.TimeSpan(0, 0, time.RoundToInt());
        TimerLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);

    }
    #endregion

    #region =============== === === PARTICLES === === ========================================

    /// <summary>
    /// Fx is indexed by tile colour. The effect goes to the tile centre, with the board y axis
    /// flipped and z pulled forward. For x=2, y=1 the position is (195, -117, -25).
    /// </summary>
    public void PlayParticleFx(MineTileController.TileColor color, int x, int y)
    {
        var prefab = Fx[(int)color];

        var go = FxManager.I.NewFx(prefab, parent: _tr);
        var delta = new Vector3(TILE_SIZE / 2, -TILE_SIZE / 2, 0f);

        go.transform.localPosition = delta + new Vector3(x * TILE_SIZE, -y * TILE_SIZE, -25f);
    }

    /// <summary>
    /// BonusFx holds one fake tile per column, indexed by x.
    /// </summary>
    public void PlayBonusFx(MineTileController tile, int x)
    {
        var fake = BonusFx[x];
        fake.FakeThisTile(tile);
    }
    #endregion

    #region =============== === === UTLITY METHODS === === ==========================================

    /// <summary>
    /// Converts the last NGUI hit into board-local units with y negated, so rows grow downward as
    /// Idx expects.
    /// </summary>
    private Vector2 PositionAtBoard()
    {
        var local = _tr.InverseTransformPoint(UICamera.lastHit.point);

        return new Vector2(local.x.RoundToInt(), -local.y.RoundToInt());
    }

    private static int Idx(MineTileController tile)
    {
        return Idx(tile.X, tile.Y);
    }

    private static int Idx(int x, int y)
    {
        return y * WIDTH + x;
    }

    private static int GetX(int index)
    {
        return index % WIDTH;
    }

    private static int GetY(int index)
    {
        return index / WIDTH;
    }

    /// <summary>
    /// Floors the position to a cell and returns -1 outside the 6x6 grid. For example, (100, 50)
    /// gives cell (1, 0), index 1, and x = -1 or any x of 468 or more gives -1.
    /// </summary>
    private static int Idx(Vector2 pos)
    {
        var x = Mathf.Floor(pos.x / TILE_SIZE);
        var y = Mathf.Floor(pos.y / TILE_SIZE);

        if (x < 0 || y < 0 || x > WIDTH - 1 || y > HEIGHT - 1)
        {
            return -1;
        }

        return Idx((int)x, (int)y);
    }
    #endregion

    #region =============== === === COMMAND HUB === === ==========================================

    /// <summary>
    /// Uses the cached _data or the first Match3Mine offer, and fails with an error when neither
    /// exists. Game type One is chosen for a Match3Mine offer and type Two for anything else. It
    /// then shows the matching GUI, resets counters, builds the timer from the offer duration and
    /// starts the board.
    /// </summary>
    private void StartupGame()
    {
        _bonusesAtBoard = 0;

        if (_data == null)
        {
            _data = ModelGame.I.ServerData.SpecialOffers.Select(kv => kv.Value.Meta).
                FirstOrDefault(m => m is ServerData.SpecialOffers.Match3Mine);

        }

        if (_data == null)
        {
            OnGameError("SETTINGS");
            return;
        }

        GameType = _data is ServerData.SpecialOffers.Match3Mine ? GameTypeE.One : GameTypeE.Two;

        GameGui.gameObject.SetActive(GameType == GameTypeE.One);
        GameGui2.gameObject.SetActive(GameType == GameTypeE.Two);

        if (GameType == GameTypeE.Two)
        {
            SetupAwards();
        }

        ResetBonusChan();

        var duration = GetDuration();
        // The timer reports creation, ticks and completion through these callbacks.
        _eggTimer = EggTimer.Create(duration, OnEggCreate, OnEggTick, OnEggComplete);

        StartCoroutine(WaitThenStart());
    }
    #endregion

    #region =============== === === MESSAGING === === ============================================
    // Message showing Methods
    private void MessageBeforeStart()
    {
        // No start message while an error is on screen.
        if (_inError) return;

        Messages.ShowText(ModelGame.I.ServerData.GetPhrase(BEFORE_START));
        BattleMessageController.I.LabelMessage.color = Constants.ColorsValues[Constants.ColorsNames.Snow];
        BattleMessageController.I.LabelMessage.effectColor = Color.black;
    }

    private void MessageAfterEnd()
    {
        if (_inError) return;

        if (SoundController.I != null)
        {
            SoundController.I.PlayMatch3Sound(SND_GAME_END);
        }

        Messages.ShowText(ModelGame.I.ServerData.GetPhrase(AFTER_END));
        BattleMessageController.I.LabelMessage.color = Constants.ColorsValues[Constants.ColorsNames.Snow];
        BattleMessageController.I.LabelMessage.effectColor = Color.black;
    }

    private void MessageError(string what)
    {
        Messages.ShowText("[ERROR] -- " + what);
        BattleMessageController.I.LabelMessage.color = Constants.ColorsValues[Constants.ColorsNames.ButtonRedText];
        BattleMessageController.I.LabelMessage.effectColor = Color.black;
    }

    #endregion

    #region =============== === === RESOURCES & COLORS === === ===================================

    /// <summary>
    /// Zeroes the counters in the current dictionary in place, republishes it so subscribers see
    /// the reset, and clears the pickup tally.
    /// </summary>
    private static void ResetBonusChan()
    {
        var dict = MineBonusChan.CurrentValue;

        foreach (var tuple in ResourceVector)
        {
            dict[tuple] = 0;
        }

        dict[MineGame2GuiController.Key] = 0;

        MineBonusChan.OnNext(dict);  

        MinePickups.Clear();
    }

    /// <summary>
    /// Tiles below row 0 always get a plain colour. In row 0, the offer's odds apply, but they
    /// become 1 when no bonus is on board and -1 at the cap; a roll in [0, 1] can never be at or
    /// below -1. For example, with odds 0.2, one bonus on board and a cap of 3, the chance is 20%.
    /// </summary>
    private void GenerateNewColorOrBonus(MineTileController tile)
    {
        if (tile.Y > 0)
        {
            tile.Color = RandomColor();
            return;
        }

        var probability = GetProbability();
        var maxBonusCount = GetBonusMaxCount();

        if (_bonusesAtBoard < 1)
        {
            probability = 1f;
        }
        else if (_bonusesAtBoard >= maxBonusCount)
        {
            probability = -1f;
        }

        if (tile.Y == 0 && UnityEngine.Random.Range(0f, 1f) <= probability)
        {
            CookBonus(tile);
        }
        else
        {
            tile.Color = RandomColor();
        }
    }

    /// <summary>
    /// Picks a colour index by the configured weights. A negative result raises an error and falls
    /// back to colour 0.
    /// </summary>
    private int RandomColor()
    {
        var which = GetColorSettings().Select(cs => cs.Weight).WeightedSelection();

        if (which < 0)
        {
            OnGameError("NO RESOURCE TO SELECT");
            return 0;
        }

        return which;
    }

    /// <summary>
    /// Marks the tile as a bonus with colour 7 and picks a resource entry by weight. The tile takes
    /// that entry's count, and its key is the GUI key for type Two or the item type for type One.
    /// The colour is set before the pick, so a failed pick still leaves a colour-7 tile.
    /// </summary>
    private void CookBonus(MineTileController tile)
    {
        tile.Color = 7;

        var resources = GetResourceSettings();
        var roundNumber = resources.Select(rs => rs.Weight).WeightedSelection();
        if (roundNumber < 0)
        {
            OnGameError("NO RESOURCE TO SELECT");
            return;
        }
        var data = resources[roundNumber];

        tile.BonusCount = data.Count;
        tile.BonusType = GameType == GameTypeE.Two ? MineGame2GuiController.Key : System.Tuple.Create(data.Item.Type);

        _bonusesAtBoard++;
    }
    #endregion

    public AudioSource SoundFxSource;
    /// <summary>
    /// A realtimeSinceStartup timestamp. Chains can't start, and restarts and bonus collection
    /// wait, until it has passed.
    /// </summary>
    public static float LockInputTimer;

    private bool _inError;
    /// <summary>
    /// True while the hint animation runs. Update won't start a second one, and OnPress clears it.
    /// </summary>
    private bool _inTutorial;

    /// <summary>
    /// Lights the hint chain tile by tile, a third of a second apart, with an arrow from each tile
    /// to the next. It then clears every aura and arrow, waits 1 s and repeats until _inTutorial is
    /// cleared.
    /// </summary>
    private System.Collections.IEnumerator TutorAnimationCoro()
    {
        _inTutorial = true;

        while (_inTutorial)
        {

            for (var index = 0; index < _fakeChain.Count; index++)
            {
                var tileController = _fakeChain[index];
                tileController.Aura.enabled = true;

                if (index > 0)
                {
                    _fakeChain[index - 1].ShowArrowTo(tileController.X, tileController.Y);
                }

                yield return TutorDelay;
            }

            for (var index = 0; index < _fakeChain.Count; index++)
            {
                var tileController = _fakeChain[index];
                tileController.Aura.enabled = false;
                tileController.Arrow.enabled = false;
            }

            yield return Tick1;
        }
    }
}
