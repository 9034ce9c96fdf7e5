/*
 * A singleton MonoBehaviour that runs the globe screen's HUD. It reads globe input (press, drag,
 * click) to rotate GlobeController, select markers and activate them. For the selected marker it
 * shows one info panel: a location, the PVP radar, the force-out PVP block, a PVP opponent or an
 * instance. OnEnable lays out the shop switcher, subscribes to model and PVP event streams, and
 * rebuilds the selection; each event refreshes only the affected marker. Navigation requested
 * while the screen is disabled waits in the _goto fields until the next OnEnable. Update drives
 * the target spin, the mini-map pan, the reward-indicator pulse, the switcher slide and the
 * force-out cooldown text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Common;
using Assets.Plugins.GameModel.PVP;
using Evolution;
using Evolution.Client;
using static Evolution.Client.PlayerProxy;
using Evolution.GameModel;
using Evolution.GameModel.LocationExplorer;
using static Evolution.GameModel.ModelGlobe;
using Evolution.Protocols;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using Evolution.Protocols.PVP;
using Evolution.Util;
using JetBrains.Annotations;
using UnityEngine;
using Yarx;
using Constants = Assets.Plugins.GameModel.Constants;
using Random = UnityEngine.Random;
using Assets.Scripts.GUI;

/// <summary>
/// The public widget fields are serialized by Unity and never assigned in this class, so every
/// method assumes they are set.
/// </summary>
public class GlobeUIController : MonoBehaviour
{
    public Transform Evolution2;

    public Transform AttackButton;

    public Transform BossDistRoot;

    public PhraseLabel DescLabel;

    public PhraseLabel DistLabel;

    public UILabel DistValue;

    public Transform EnemyRoot;

    public UIFont Font24;

    public UIFont Font32;

    public GameObject GeoState;

    public UIAtlas GlobeAtlas;

    public GameObject GlobeStar;

    public GameObject GlobeTurret;

    /// <summary>
    /// Multiplies the raw drag delta in OnGlobeDrag before it is added to the front point's geo
    /// coordinates, so larger values spin the globe faster per pixel.
    /// </summary>
    public float GlobeDragSensitivity = 1f;

    /// <summary>
    /// X offset of the point that the projection plane in AdjustGlobe passes through.
    /// </summary>
    public float GlobeFrontZoom = 0.3f;

    /// <summary>
    /// Extra frame units past the info frame's right edge. AdjustGlobe casts its second ray there,
    /// and that hit caps how near the sphere's centre may come.
    /// </summary>
    public float GlobeLeftSpace = 50f;

    /// <summary>
    /// Converted with FrameToScreen and subtracted from half the screen height to give the screen
    /// row of AdjustGlobe's rays.
    /// </summary>
    public float GlobeTopSpace = 20f;

    /// <summary>
    /// Evaluated against the accumulated pulse time; the result is the lerp factor in
    /// AnimateIndicatorIcon.
    /// </summary>
    public AnimationCurve IndicatorIconAnimCurve;

    /// <summary>
    /// Scale multiplier reached when the curve outputs 1. For example, 1.5 grows the indicator to
    /// one and a half times its Awake scale.
    /// </summary>
    public float IndicatorIconAnimMagnitude = 1.5f;

    public UISprite InfoFog;

    public UISlicedSprite InfoFrame;

    public UISprite InfoImage;

    public UILabel InfoLabel;

    public UIPanel InfoPanel;

    public UIGrid InstanceDiffGrid;

    public UILabel InstanceDist;

    public UILabel InstancePercent;

    public Transform InstanceRoot;

    public UISlider InstanceSlider;

    public UIAtlas LocAtlas;

    public UIGrid LocationCenterGrid;

    public Transform LocationCenterRoot;

    public PhraseLabel LocationDesc;

    public Transform LocationIndicator;

    public UIFilledSprite LocationIndicatorBar;

    public UISprite LocationIndicatorIcon;

    public Transform LocationRoot;

    public Transform MiniMap;

    public UISprite MiniMapAimPVP;

    public UISprite MiniMapFrame;

    public UISprite MiniMapLeft;

    public Transform OpponentContent;

    public UISprite OpponentCountry;

    public Transform OpponentLoader;

    public Transform ForceOutPVP;

    public Transform ForceOutPVPLoader;
    public Transform ForceOutPVPAttack;
    public Transform ForceOutPVPContent;
    public Transform ForceOutPVPGotoRating;
    public Transform ForceOutPVPRules;
    public UILabel ForceOutTopTitleLabel;
    public UILabel ForceOutGoToRatingLabel;
    public UILabel ForceOutPlaceLabel;
    public UILabel ForceOutPlaceNumberLabel;
    public UILabel ForceOutNextOpponentLabel;
    public UILabel ForceOutNextOpponentNameLabel;
    public UILabel ForceOutRulesLabel;
    public UILabel ForceOutRulesTextLabel;
    public UILabel ForceOutAttackLabel;
    public UISprite ForceOutAttackFlagSprite;
    public UISprite ForceOutAttackLookSprite;
    public UILabel ForceOutFirstLabel;
    public Transform ForceOutCooldownAttack;

    public UILabel ForceOutCooldownAttackButtonLabel;
    public UILabel ForceOutCooldownAttackTimeLabel;
    public UISprite OpponentGiveBonus;

    public Transform OpponentRoot;

    public UILabel OpponentTitle;

    public PVPCellItem PVPBonusCell;

    public PhraseLabel PVPBonusLabel;

    public UISprite PlayButton;

    public UISlider Progress;

    public UILabel ProgressValue;

    public PVPGlobeRadar Radar;

    public UISprite RankIco;

    public UILabel RankLabel;

    public UIGrid StarGrid;

    public UIGrid StateGrid;

    public BoxCollider SwitcherBox;

    public UILabel SwitcherName;

    public UISprite SwitcherPanelSprite;

    public Transform SwitcherRoot;

    public UISprite SwitcherSprite;

    public UISprite Target;

    /// <summary>
    /// Distance in this transform's local units within which a marker or tap counts as inside the
    /// Target ring.
    /// </summary>
    public float TargetRadius = 90f;

    public UISprite TurretBrowse;

    public UILabel TurretChance;

    public UILabel TurretChanceLabel;

    public Transform TurretChild;

    public UIGrid TurretGrid;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy. The static Show and GotoInstance check it for null
    /// before using the instance.
    /// </summary>
    public static GlobeUIController I { get; private set; }

    /// <summary>
    /// SetInfoImage searches these atlases for the one that holds the requested sprite name.
    /// </summary>
    public UIAtlas[] InfoImageAtlases;

    public void OnEvolution2More()
    {
        Application.OpenURL(ModelGame.I.ServerData.Settings.Evolution2Url);
    }

    /// <summary>
    /// Two widgets created in Awake under LocationCenterGrid. Slot 0 shows the base building and
    /// slot 1 shows resource mining when that is a different object.
    /// </summary>
    private readonly GeoStateController[] _geoStateCenter = new GeoStateController[2];

    /// <summary>
    /// Seconds left before Update snaps the selection after a drag ends with no marker in the
    /// target. Zero means no countdown is running.
    /// </summary>
    private float _dragNearTime;

    private bool _dragStarted;

    /// <summary>
    /// Pixels of the first drag delta that are discarded, taken from NGUI's mouse or touch
    /// threshold at press time.
    /// </summary>
    private float _dragThreshold;

    /// <summary>
    /// Pending navigation target. DoGotoGeoPoint consumes it once the screen is initialised, then
    /// clears it.
    /// </summary>
    private Evolution.GameModel.ModelGlobe.GeoPoint _gotoGeoPoint;

    /// <summary>
    /// Used both as the rotation duration toward the pending point and as the delay before
    /// travelling there.
    /// </summary>
    private float _gotoGeoPointTime = 1f;

    /// <summary>
    /// When null, the pending goto only rotates to the point. When set, DoGoto also travels into
    /// that zone.
    /// </summary>
    private string _gotoZoneName;

    /// <summary>
    /// True between OnEnable and OnDisable. While false, GotoGeoPoint only stores its request.
    /// </summary>
    private bool _init;

    /// <summary>
    /// -1 means the reward-indicator pulse is stopped. Otherwise it holds the seconds since the
    /// pulse started.
    /// </summary>
    private float _indicatorIconAnim = -1f;

    /// <summary>
    /// Captured in Awake, before any pulse has scaled the indicator, and used as the base scale for
    /// the pulse.
    /// </summary>
    private Vector3 _indicatorStartScale = Vector3.one;

    /// <summary>
    /// Either empty or three local positions that MiniMapAnim moves InfoImage between in a loop.
    /// SetInfoImage rebuilds it.
    /// </summary>
    private Vector2[] _miniMapTargets = new Vector2[0];

    /// <summary>
    /// Pairs UICamera input lock and unlock. It is disposed in OnDisable together with the
    /// opponents-request lock.
    /// </summary>
    [NotNull]
    private readonly LockUnlockPair _viewerInputLock = new LockUnlockPair(() => UICamera.LockInput(), () => UICamera.UnlockInput());

    /// <summary>
    /// Set on press only when the touch hits the sphere. Drag and click handlers ignore input while
    /// it is false.
    /// </summary>
    private bool _spherePressed;

    private bool _startTargetAnim;

    private CompositeDisposable _subscriptions;

    /// <summary>
    /// -1 means the switcher is at rest. Otherwise it holds the seconds elapsed in the current
    /// slide.
    /// </summary>
    private float _switcherTime = -1f;

    /// <summary>
    /// Target state of the switcher slide. OnEnable forces it to true without animating.
    /// </summary>
    private bool _switcherShow;

    /// <summary>
    /// Holds only the force-out next-fight subscription. It is replaced every time the force-out
    /// panel is rebuilt, so handlers do not stack.
    /// </summary>
    [CanBeNull] private CompositeDisposable _forceOutSubscriptions;

    /// <summary>
    /// Delay in seconds that OnGlobePress arms after a drag ending with no marker in the target.
    /// </summary>
    public float cDragNearTime = 2f;

    /// <summary>
    /// Duration in seconds of a full switcher slide.
    /// </summary>
    public float cSwitcherTime = 0.2f;

    /// <summary>
    /// Locked when an OpponentsRequest message arrives and unlocked on OpponentsResponse, so the UI
    /// is frozen while the radar loads.
    /// </summary>
    private readonly LockUnlockPair _opponentsRequestInputLock = new LockUnlockPair(() => UICamera.LockInput(), () => UICamera.UnlockInput());

    /// <summary>
    /// Marks an outstanding attack request so only the matching response unlocks input. _attacking2
    /// does the same for user-data requests.
    /// </summary>
    private bool _attacking1;
    private bool _attacking2;

    /// <summary>
    /// Sets the singleton first so static helpers can find it, then builds the two centre-state
    /// widgets.
    /// </summary>
    private void Awake()
    {
        I = this;
        for (int i = 0; i < _geoStateCenter.Length; ++i)
        {
            _geoStateCenter[i] = Utils.MakeGameObj(GeoState, LocationCenterGrid.transform).GetComponent<GeoStateController>();
        }
        // The scale is read here, before any pulse runs, so AnimateIndicatorIcon always lerps from
        // the authored size.
        _indicatorStartScale = LocationIndicator.transform.localScale;

    }

    private void OnDestroy()
    {
        I = null;
    }

    /// <summary>
    /// Every enable resets gesture state, re-lays out the switcher, rebuilds the selection, applies
    /// any pending goto and resubscribes to the event streams.
    /// </summary>
    private void OnEnable()
    {
        _dragStarted = false;
        StartTargetAnim(true);
        _switcherShow = true;
        _switcherTime = -1f;
        // The text is set before measuring, because the layout below depends on TextWidth.
        SwitcherName.text = ModelGame.I.ServerData.GetPhrase("InstanceShop");
        // Panel width is the label's distance from the origin plus its text width, less 10. For
        // example, a label at x -40 with width 120 gives 150, and the icon sits at x -150.
        float num = Mathf.Abs(SwitcherName.transform.localPosition.x) + SwitcherName.TextWidth - 10f;
        Vector3 localPosition = SwitcherSprite.transform.localPosition;
        localPosition.x = -num;
        SwitcherSprite.transform.localPosition = localPosition;
        Vector3 localScale = SwitcherPanelSprite.transform.localScale;
        // The panel's scale adds the icon width plus a 10-unit gap only when the icon is shown.
        localScale.x = num + (!SwitcherSprite.enabled ? 0f : (SwitcherSprite.transform.localScale.x + 10f));
        SwitcherPanelSprite.transform.localScale = localScale;
        // The box collider copies the panel size and is centred at -width/2, because the panel
        // extends leftward from the root.
        SwitcherBox.size = localScale;
        localPosition = new Vector3(-localScale.x / 2f, 0f, 0f);
        SwitcherBox.center = localPosition;
        Radar.Init(this);
        // Runs Invalidate before _init becomes true so the first selection is rebuilt before any
        // pending goto rotates elsewhere.
        Invalidate();
        _init = true;
        // Applies a goto stored while the screen was disabled, for example one requested by Show
        // before the globe became active.
        if (_init) DoGotoGeoPoint();
        InitForceOutPVPTexts();

        // A fresh CompositeDisposable each enable; OnDisable disposes it, so handlers never
        // outlive the visible screen.
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Client.Subscribe<ModelPVPResponse>(OnModelPVPResponse));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationBuildingEvent>(OnLocationBuildingEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationSabotageEvent>(OnLocationSabotageEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationProduceResource>(OnLocationProduceResource));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationAnomalyEvent>(OnLocationAnomalyEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<DominionEvent>(OnDominionEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<OverlordEvent>(OnOverlordEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<TraderEvent>(OnTraderEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<PlayerEvent>(OnPlayerEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ModelInstancesEvent>(OnModelInstancesEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ModelGlobeEvent>(OnModelGlobeEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));

        // Asks the server for opponents only when PVP is available and none are cached, so
        // re-opening the globe does not repeat the request.
        if (ModelGame.I.Client.PVP.IsAvailable && ModelGame.I.Client.PVP.Opponents.Count == 0)
        {
            ModelGame.I.Client.PVP.GetOpponents();
        }
    }

    /// <summary>
    /// Clears _init so later GotoGeoPoint calls are stored, and tears down subscriptions, both lock
    /// pairs and the radar.
    /// </summary>
    private void OnDisable()
    {
        _init = false;
        if (WorldController.I != null)
        {
            WorldController.I.GlobeVisible = false;
        }
        Utils.DisposeAndSetNull(ref _subscriptions);
        Utils.DisposeAndSetNull(ref _forceOutSubscriptions);
        _viewerInputLock.Dispose();
        _opponentsRequestInputLock.Dispose();
        Radar.Release();
        // Press and drag flags are reset so a gesture cut short by hiding does not carry over into
        // the next enable.
        _spherePressed = false;
        _dragStarted = false;
    }

    private void Update()
    {
        // The decrement happens only while the countdown is positive. The frame it reaches zero,
        // the selection snaps once and the countdown is cleared.
        if (_dragNearTime > 0f && ((_dragNearTime -= Time.deltaTime) <= 0f))
        {
            _dragNearTime = 0f;
            // Re-selects the current marker, or the one nearest the front when nothing is
            // selected, with a 0.2 s rotation so the globe settles on it.
            SelectGeoPoint((!(Globe.SelectedGeoPoint != null)) ? Globe.GetNearestGeoPoint(false) : Globe.SelectedGeoPoint, false, false, 0.2f);
        }
        if (_startTargetAnim)
        {
            // The target ring turns once every 15 seconds.
            TargetAnimate(Mathf.Repeat(Time.time, 15f) / 15f);
        }
        // Fog and image pan complete a cycle every 20 seconds (0.05 per second). The PVP image
        // spin completes one every 100 seconds.
        MiniMapAnim((Time.time * 0.05f) % 1f, (Time.time * 0.05f) % 1f, (Time.time * 0.01f) % 1f);
        if (_indicatorIconAnim >= 0f)
        {
            // Elapsed time grows every frame while the pulse runs; the curve's shape and wrap mode
            // decide how the scale repeats.
            AnimateIndicatorIcon(IndicatorIconAnimCurve.Evaluate(_indicatorIconAnim += Time.deltaTime));
        }

        // Slides SwitcherRoot between 0 (shown) and the panel width (hidden). For example, with
        // width 200 and cSwitcherTime 0.2, showing at 0.1 s puts x at 100.
        if (_switcherTime > -1f)
        {
            _switcherTime += Time.deltaTime;
            float num = Mathf.Clamp(_switcherTime / cSwitcherTime, 0f, 1f);
            float x = SwitcherPanelSprite.transform.localScale.x;
            Vector3 localPosition = SwitcherRoot.transform.localPosition;
            localPosition.x = Mathf.Lerp(!_switcherShow ? 0 : x, !_switcherShow ? x : 0, num);
            SwitcherRoot.transform.localPosition = localPosition;
            // The slide stops at the end so the root is not moved again until ShowSwitcher starts
            // another slide.
            if (num >= 1f)
            {
                _switcherTime = -1f;
            }
        }

        // While the cooldown block is visible, its text refreshes every frame. Once the timer is
        // gone or force-out becomes unavailable, Invalidate rebuilds the panel, which hides the
        // block.
        if (ForceOutCooldownAttack.active)
        {
            var forceOutPVP = ModelGame.I.Client.ForceOutPVP;
            if (forceOutPVP.IsAvailable.CurrentValue && forceOutPVP.AttackCooldownTimer != null)
            {
                var hours = forceOutPVP.AttackCooldownTimer.TimeLeft;
                // Hours come from TotalHours cast to int, so a 30-hour wait shows 30 rather than
                // wrapping at 24. Minutes and seconds are the remaining components.
                var timerV = Utils.F(ModelGame.I.ServerData.GetPhrase("BuildTime"), (int)hours.TotalHours, hours.Minutes, hours.Seconds);
                var timerC = Constants.MakeSymbol(timerV, Constants.ColorsNames.Snow);
                ForceOutCooldownAttackTimeLabel.text = Utils.F(ModelGame.I.ServerData.GetPhrase("PVPRadarInProcess"), timerC);
                ForceOutCooldownAttackButtonLabel.text = Utils.F(ModelGame.I.ServerData.GetPhrase("SearchAcceleratePVP"),
                    ModelGame.I.GetTimeCostInTimeOrDiamondsText(hours));
            }
            else
            {
                Invalidate();
            }
        }
    }

    // ================ INVALIDATION ================

    private void Invalidate()
    {
        Globe.Invalidate();
        AdjustGlobe();
        // Fallback order: current selection, then the marker of the player's current location,
        // then the model's first geo point. With no geo points the selection stays null and no
        // panel is rebuilt.
        GeoPointBase geoPointBase = (!(Globe.SelectedGeoPoint != null)) ? null : Globe.SelectedGeoPoint;
        if (geoPointBase == null)
        {
            geoPointBase = Globe.GetGeoPoint(ModelGame.I.CurrentLocation);
        }
        if (geoPointBase == null && Model.GeoPoints.Count > 0)
        {
            geoPointBase = Globe.GetGeoPoint(Model.GeoPoints[0]);
        }
        // Instances get a slower 1 s rotation; every other marker uses 0.2 s.
        if (geoPointBase is GeoInstancePoint)
        {
            SelectGeoPoint(geoPointBase, true, true, 1f);
        }
        else
        {
            SelectGeoPoint(geoPointBase, true, true, 0.2f);
        }
    }

    /// <summary>
    /// The globe is marked visible only after the GUI switch finishes. OnDisable clears the flag
    /// again.
    /// </summary>
    private void OnGUIAfterSwitch([NotNull] GUIAfterSwitch msg)
    {
        WorldController.I.GlobeVisible = true;
    }

    // ================ INVALIDATION ================

    // ================ CALCULATION ================

    private Vector2 ScreenToLocal(Vector2 pos)
    {
        pos.x *= UICamera.Scale;
        pos.y *= UICamera.Scale;
        Vector2 halfScreenSize2D = UICamera.HalfScreenSize2D;
        return pos - halfScreenSize2D;
    }

    /// <summary>
    /// Inverse of ScreenToLocal: adds the half size back, then divides by the UI scale.
    /// </summary>
    private Vector2 LocalToScreen(Vector2 pos)
    {
        Vector2 halfScreenSize2D = UICamera.HalfScreenSize2D;
        pos += halfScreenSize2D;
        pos.x /= UICamera.Scale;
        pos.y /= UICamera.Scale;
        return pos;
    }

    /// <summary>
    /// Divides only by the UI scale, with no centring, so it suits widths and offsets rather than
    /// positions.
    /// </summary>
    private Vector2 FrameToScreen(Vector2 pos)
    {
        pos.x /= UICamera.Scale;
        pos.y /= UICamera.Scale;
        return pos;
    }

    private Vector2 WorldToLocal(Vector3 point)
    {
        return transform.worldToLocalMatrix.MultiplyPoint(point);
    }

    /// <summary>
    /// Projects a globe-space point through the globe camera, then into the same local space as
    /// Target.
    /// </summary>
    private Vector2 GlobeToLocal(Vector3 pos)
    {
        return ScreenToLocal((Vector2)Globe.MyCamera.WorldToScreenPoint(pos));
    }

    /// <summary>
    /// Compares against Target's local position, which AdjustGlobe places over the globe's front
    /// point.
    /// </summary>
    private bool TestPointInTarget(Vector2 pos)
    {
        return Vector2.Distance(pos, Target.transform.localPosition) < TargetRadius;
    }

    private bool TestPointInTarget(GeoPointBase geoPoint)
    {
        return TestPointInTarget(GlobeToLocal(geoPoint.transform.position));
    }

    /// <summary>
    /// Uses the last point NGUI's raycast hit, brought into this transform's space, to test where
    /// the tap landed.
    /// </summary>
    private bool TestLastHitInTarget()
    {
        return TestPointInTarget(WorldToLocal(UICamera.lastHit.point));
    }

    // ================ CALCULATION ================


    private void TargetAnimate(float alpha)
    {
        Target.transform.localRotation = Quaternion.Euler(0f, 0f, 360f * alpha);
    }

    /// <summary>
    /// Does nothing when the state is unchanged. Stopping also resets the ring to its upright pose.
    /// </summary>
    private void StartTargetAnim(bool value)
    {
        if (_startTargetAnim == value)
        {
            return;
        }
        _startTargetAnim = value;
        if (!_startTargetAnim)
        {
            TargetAnimate(0f);
        }
    }

    /// <summary>
    /// alpha1 scrolls the fog, alpha2 drives the image pan and alpha3 drives the PVP spin; each is
    /// expected in 0..1.
    /// </summary>
    private void MiniMapAnim(float alpha1, float alpha2, float alpha3)
    {
        Vector3 localPosition = InfoFog.transform.localPosition;
        // Shifts the fog left by up to one sprite inner width, so the pattern repeats seamlessly
        // as alpha1 wraps.
        localPosition.x = -alpha1 * InfoFog.sprite.inner.width;
        InfoFog.transform.localPosition = localPosition;
        // Unity's bool conversion treats a missing or destroyed opponent component as false, so
        // only real PVP opponents spin the image.
        if (Globe.SelectedGeoPoint != null && (bool)Globe.SelectedGeoPoint.GetPVPOpponent())
        {
            InfoImage.transform.localRotation = Quaternion.AngleAxis(360f * alpha3, new Vector3(0f, 0f, 1f));
        }
        else if (_miniMapTargets.Length > 0)
        {
            int length = _miniMapTargets.Length;
            // Picks the segment for alpha2. For example, with 3 targets and alpha2 0.5, the index
            // is 1, the move is from targets[0] to targets[1], and t = (0.5 % 0.333) * 3 = 0.5.
            int index = Mathf.Clamp(Mathf.FloorToInt(alpha2 * length), 0, length - 1);
            // Segment 0 starts from the last target, so the path is a closed loop.
            Vector2 from = index <= 0 ? _miniMapTargets[length - 1] : _miniMapTargets[index - 1];
            Vector2 to = _miniMapTargets[index];
            float t = alpha2 % (1f / length) * length;
            InfoImage.transform.localPosition = Vector2.Lerp(from, to, t);
        }
        else
        {
            InfoImage.transform.localPosition = Vector3.zero;
        }
    }

    // ================ UI LOGIC ================

    private void UpdateDiffLevel(UIGrid grid, int level)
    {
        string text = "star_green";
        if (level >= 7)
        {
            text = "star_red";
        }
        else if (level >= 4)
        {
            text = "star_orange";
        }
        int num = Mathf.Clamp(level, 1, 7);
        int num2 = 7;
        for (int i = 0; i < num2; i++)
        {
            // Existing child widgets are reused by index, and only missing ones are instantiated
            // from GlobeStar.
            Transform transform = (i >= grid.transform.childCount) ? null : grid.transform.GetChild(i);
            if (transform == null)
            {
                transform = Utils.MakeGameObj(GlobeStar, grid.transform).transform;
            }
            UISprite component = transform.GetComponent<UISprite>();
            Utils.SetSprite(component, (num > i) ? text : "star_empty");
        }
        // Children past the seventh are destroyed, so the grid never shows stale stars.
        int childCount = grid.transform.childCount;
        if (num2 < childCount)
        {
            for (int j = num2; j < childCount; j++)
            {
                Destroy(grid.transform.GetChild(j).gameObject);
            }
        }
        grid.Reposition();
    }

    /// <summary>
    /// Static, with the grid and prefab passed in, so it reads no instance state. Turret ids with
    /// no known building are skipped without using a slot, so the number of icons can be lower than
    /// the turret count.
    /// </summary>
    public static void UpdateTurrets(UIGrid grid, TurretsData turrets, GameObject globeTurret)
    {
        int num = 0;
        for (int i = 0; i < turrets.Turrets.Count; i++)
        {
            ModelGame.I.ServerData.Buildings.TryGetValue(turrets.Turrets[i].Item1, out ServerData.Building building);
            // Assumes a found building's Meta is a Turel; the cast would throw for any other meta
            // type.
            ServerData.Unit unit = (building != null) ? ((ServerData.Building.Turel)building.Meta).Unit : null;
            if (unit != null)
            {
                Transform transform = (num >= grid.transform.childCount) ? null : grid.transform.GetChild(num);
                if (transform == null)
                {
                    transform = Utils.MakeGameObj(globeTurret, grid.transform).transform;
                }
                UISprite component = transform.GetComponent<UISprite>();
                Utils.SetSprite(component, ServerDataExtensions.GetIconNameFromGarbage(unit.Preview, string.Empty));
                // Each icon is stretched into an 80×60 box regardless of its source size.
                Utils.StretchSprite(component, new Vector2(80f, 60f));
                num++;
            }
        }
        // num counts the icons actually drawn, so surplus children left from a previous opponent
        // are removed.
        int childCount = grid.transform.childCount;
        if (num < childCount)
        {
            for (int j = num; j < childCount; j++)
            {
                Destroy(grid.transform.GetChild(j).gameObject);
            }
        }
        grid.Reposition();
    }

    /// <summary>
    /// Reuses the StateGrid child at this index, or instantiates a GeoState prefab when the grid
    /// has fewer children.
    /// </summary>
    private GeoStateController NewGeoState(int index)
    {
        Transform transform = (index >= StateGrid.transform.childCount) ? null : StateGrid.transform.GetChild(index);
        if (transform == null)
        {
            transform = Utils.MakeGameObj(GeoState, StateGrid.transform).transform;
        }
        GeoStateController component = transform.GetComponent<GeoStateController>();
        return component;
    }

    /// <summary>
    /// Resource mining wins over the plain building. Either one is shown only when the marker is
    /// available and the explorer has opened that zone coordinate; otherwise the empty-build
    /// placeholder is used.
    /// </summary>
    private void UpdateStateBuilding(
        [NotNull] GeoStateController state1,
        bool stateAv,
        ModelResMining resMining,
        ModelBuilding building,
        [NotNull] LocationExplorer explorer)
    {
        if (stateAv && resMining != null && explorer.IsPointAvailable(resMining.Model.ZoneCoord))
        {
            state1.Init(resMining.Model, null, null, string.Empty);
        }
        else if (stateAv && building != null && explorer.IsPointAvailable(building.ZoneCoord))
        {
            state1.Init(building, null, null, string.Empty);
        }
        else
        {
            state1.Init(null, null, null, "state_build_empty");
        }
    }

    /// <summary>
    /// Shows the base and, if it is a different object, its resource-mining model. ReferenceEquals
    /// prevents the same model from appearing in both slots.
    /// </summary>
    private void UpdateGeoStateCenter(ModelBuildingBase buildingBase, ModelResMining resMining)
    {
        int num = 0;
        if (buildingBase != null)
        {
            _geoStateCenter[0].gameObject.SetActive(true);
            _geoStateCenter[0].Init(buildingBase, null, null, string.Empty);
            num++;
        }
        else
        {
            _geoStateCenter[0].gameObject.SetActive(false);
        }

        if (resMining != null && ReferenceEquals(resMining.Model, buildingBase) == false)
        {
            _geoStateCenter[1].gameObject.SetActive(true);
            _geoStateCenter[1].Init(resMining.Model, null, null, string.Empty);
            num++;
        }
        else
        {
            _geoStateCenter[1].gameObject.SetActive(false);
        }
        LocationCenterGrid.Reposition();
        Vector3 localPosition = LocationCenterGrid.transform.localPosition;
        // Keeps the visible widgets centred: x = (1 - count) * cellWidth / 2. With cellWidth 100
        // that gives -50 for two widgets, 0 for one and +50 for none.
        localPosition.x = (-num + 1f) * LocationCenterGrid.cellWidth / 2f;
        LocationCenterGrid.transform.localPosition = localPosition;
    }

    /// <summary>
    /// Fills the three slots: build, break (an available game point) and search (the other kind of
    /// game point). Terraformed locations hide slots 0 and 2 and reuse slot 1 for the building.
    /// </summary>
    private void UpdateGeoState([NotNull] GeoPointController geoPoint, ModelResMining resMining)
    {
        ModelLocation location = geoPoint.GeoPoint.Location;
        LocationExplorer explorer = location.Explorer;
        bool stateAv = geoPoint.State != GeoPointController.StateE.NotAvailable;
        bool flag = geoPoint.State == GeoPointController.StateE.Terraformed;
        int num = 3;
        GeoStateController state = NewGeoState(0);
        GeoStateController state2 = NewGeoState(1);
        GeoStateController state3 = NewGeoState(2);
        // Only the location's first building is considered.
        ModelBuilding modelBuilding = (location.Builder.Buildings.Count <= 0) ? null : location.Builder.Buildings[0];
        UpdateStateBuilding(state, stateAv, resMining, modelBuilding, explorer);
        state.gameObject.SetActive(!flag);
        Evolution.GameModel.LocationExplorer.GamePoint availableGamePoint = location.Explorer.GetAvailableGamePoint(true, false);
        if (flag)
        {
            UpdateStateBuilding(state2, stateAv, resMining, modelBuilding, explorer);
        }
        else if (stateAv && availableGamePoint != null && explorer.IsPointAvailable(availableGamePoint.Coord))
        {
            state2.Init(null, null, availableGamePoint, string.Empty);
        }
        else
        {
            state2.Init(null, null, null, "state_break_empty");
        }
        availableGamePoint = location.Explorer.GetAvailableGamePoint(false, true);
        if (stateAv && availableGamePoint != null && explorer.IsPointAvailable(availableGamePoint.Coord))
        {
            state3.Init(null, null, availableGamePoint, string.Empty);
        }
        else
        {
            state3.Init(null, null, null, "state_search_empty");
        }
        state3.gameObject.SetActive(!flag);
        // The grid is trimmed to exactly three children, so widgets left by other layouts are
        // dropped.
        int childCount = StateGrid.transform.childCount;
        if (num < childCount)
        {
            for (int i = num; i < childCount; i++)
            {
                Destroy(StateGrid.transform.GetChild(i).gameObject);
            }
        }
        StateGrid.Reposition();
    }

    /// <summary>
    /// Progress is killed units divided by unit-group count. For example, 3 of 4 gives 0.75 and
    /// shows "75%". A location with no groups shows 100%.
    /// </summary>
    private void UpdateProgress([NotNull] GeoPointController geoPoint)
    {
        ModelLocation location = geoPoint.GeoPoint.Location;
        float num = 0f;
        int num2 = 0;
        if (location.UnitGroups.Count > 0)
        {
            num += (float)location.GetUnitKilledCount() / (float)location.UnitGroups.Count;
            num2++;
        }
        // num2 is at most 1, so the division leaves the single ratio unchanged. The zero case maps
        // to full progress.
        num = ((num2 <= 0) ? 1f : (num / num2));
        Progress.sliderValue = num;
        ProgressValue.text = $"{(int)Mathf.Clamp(Mathf.RoundToInt(Progress.sliderValue * 100f), 0, 100)}%";
    }

    /// <summary>
    /// The colour picks both the ring sprite and the frame background. Gold1 gets the orange ring
    /// on a gold frame; any colour not handled explicitly falls back to green.
    /// </summary>
    private void SetTarget(Constants.ColorsNames color, bool isBlackLegion = false)
    {
        InfoFrame.atlas = LocAtlas;
        switch (color)
        {
            case Constants.ColorsNames.ButtonOrangeText:
                Utils.SetSprite(Target, "target_o");
                InfoFrame.spriteName = "PopupBackOrange";
                break;
            case Constants.ColorsNames.ButtonRedText:
                Utils.SetSprite(Target, "target_r");
                InfoFrame.spriteName = "PopupBackRed";
                break;
            default:
                if (color == Constants.ColorsNames.Gold1)
                {
                    Utils.SetSprite(Target, "target_o");
                    InfoFrame.spriteName = "PopupBackGold";
                }
                else
                {
                    Utils.SetSprite(Target, "target_g");
                    InfoFrame.spriteName = "PopupBackGreen";
                }
                break;
        }
        // The scale is reset on every call so the ring size does not depend on the previous
        // selection.
        Target.transform.localScale = new Vector3(150f, 150f, 1f);
        // Black legion replaces only the frame, switching atlas and sprite; the ring colour chosen
        // above stays.
        if (isBlackLegion)
        {
            InfoFrame.atlas = GlobeAtlas;
            InfoFrame.spriteName = "blackLegion";
        }
    }

    /// <summary>
    /// Swaps InfoImage to the atlas that holds the lower-cased sprite name, keeping the current
    /// atlas when none matches. It then positions the image and rebuilds the pan targets for
    /// MiniMapAnim.
    /// </summary>
    private void SetInfoImage([NotNull] string spriteName, bool centered, bool digFrame, bool pvp = false)
    {
        spriteName = spriteName.ToLower();
        UIAtlas atlasWithSprite = InfoImageAtlases.GetAtlasWithSprite(spriteName);
        if (atlasWithSprite != null)
        {
            InfoImage.atlas = atlasWithSprite;
        }
        Utils.SetSprite(InfoImage, spriteName);
        Vector3 localScale = InfoImage.transform.localScale;
        Vector4 clipRange = InfoPanel.clipRange;
        // Enlarges the image by 25% when the clip area is wider than the image by more than e
        // units, so a small picture is less likely to leave gaps in the window.
        if (clipRange.z - localScale.x > Math.E)
        {
            localScale *= 1.25f;
            InfoImage.transform.localScale = localScale;
        }
        if (centered)
        {
            InfoImage.pivot = UIWidget.Pivot.Center;
            InfoImage.transform.localPosition = new Vector2(InfoPanel.clipRange.x, InfoPanel.clipRange.y);
        }
        else
        {
            InfoImage.pivot = UIWidget.Pivot.TopLeft;
            InfoImage.transform.localPosition = Vector3.zero;
        }
        // Clears any spin MiniMapAnim applied while a PVP opponent was selected.
        InfoImage.transform.localRotation = Quaternion.identity;
        localScale = InfoImage.transform.localScale;
        clipRange = InfoPanel.clipRange;
        // vector is how far the image overhangs the clip area. For example, a 300×200 image in a
        // 200×150 clip gives (100,50) and targets (-100,50), (0,25) and (-50,0).
        Vector2 vector = new Vector2(localScale.x, localScale.y) - new Vector2(clipRange.z, clipRange.w);
        // An overhang with squared length of 8 or less yields no targets, so MiniMapAnim keeps the
        // image at the origin instead of panning.
        _miniMapTargets = !(vector.sqrMagnitude > 8f) ? new Vector2[0] : new[]
        {
            new Vector2(-vector.x, vector.y),
            new Vector2(0f, vector.y / 2f),
            new Vector2(-vector.x / 2f, 0f)
        };
        MiniMapAimPVP.enabled = pvp;
        // digFrame picks the plain frame; otherwise the cross frame is used.
        Utils.SetSprite(MiniMapFrame, !digFrame ? "mini_map_frame_cross" : "mini_map_frame");
    }

    /// <summary>
    /// An empty name hides the fog. Any other name is applied and stretched to twice the sprite's
    /// outer width, which leaves room for MiniMapAnim's leftward scroll.
    /// </summary>
    private void SetFog(string fog)
    {
        if (fog != string.Empty)
        {
            Utils.SetSprite(InfoFog, fog);
            InfoFog.transform.localScale = new Vector3(InfoFog.sprite.outer.width * 2f, InfoFog.transform.localScale.y, 1f);
        }
        InfoFog.enabled = fog != string.Empty;
    }

    /// <summary>
    /// An empty name hides the left mini-map picture; any other name shows it.
    /// </summary>
    private void SetLeftInfo(string pic)
    {
        MiniMapLeft.enabled = pic != string.Empty;
        if (pic != string.Empty)
        {
            Utils.SetSprite(MiniMapLeft, pic);
        }
    }

    /// <summary>
    /// Lerps from the Awake scale at alpha 0 to IndicatorIconAnimMagnitude times it at alpha 1.
    /// </summary>
    private void AnimateIndicatorIcon(float alpha)
    {
        LocationIndicator.localScale = Vector3.Lerp(_indicatorStartScale, _indicatorStartScale * IndicatorIconAnimMagnitude, alpha);
    }

    /// <summary>
    /// Returns early when already in the requested state, so repeated refreshes do not restart the
    /// pulse. Stopping also restores the base scale.
    /// </summary>
    private void StartIndicatorIconAnim(bool start)
    {
        var currentStart = _indicatorIconAnim > -1f;
        if (start == currentStart)
        {
            return;
        }
        _indicatorIconAnim = !start ? -1 : 0;
        if (!start)
        {
            AnimateIndicatorIcon(0f);
        }
    }

    /// <summary>
    /// Builds the location panel for a marker. It hides the other panels first, then chooses each
    /// widget's content from the location's flags and the marker state.
    /// </summary>
    private void UpdateGeoPoint([NotNull] GeoPointController geoPoint)
    {
        Radar.gameObject.SetActive(false);
        OpponentRoot.gameObject.SetActive(false);
        InstanceRoot.gameObject.SetActive(false);
        ForceOutPVP.gameObject.SetActive(false);
        Evolution2.gameObject.SetActive(false);
        // A marker with no model point shows only the Evolution2 promo, with every location widget
        // hidden.
        if (geoPoint.GeoPoint == null)
        {
            SetTarget(Constants.ColorsNames.ButtonGreenText);
            Evolution2.gameObject.SetActive(true);
            MiniMap.gameObject.SetActive(false);
            LocationRoot.gameObject.SetActive(false);
            EnableInfoLabel(false);
            LocationDesc.enabled = false;
            EnemyRoot.gameObject.SetActive(false);
            SetLeftInfo(string.Empty);
            SetFog(string.Empty);
            InfoLabel.text = string.Empty;
            LocationDesc.enabled = false;
            StateGrid.gameObject.SetActive(false);
            LocationCenterRoot.gameObject.SetActive(false);
            DescLabel.gameObject.SetActive(false);
            PlayButton.gameObject.SetActive(false);
            LocationIndicator.gameObject.SetActive(false);
            return;
        }

        // GetSabotageModel is called twice: once for the null check and once to read Captured.
        bool isCaptured = geoPoint.GeoPoint.Location.Builder.GetSabotageModel() != null && geoPoint.GeoPoint.Location.Builder.GetSabotageModel().Captured;
        bool isDominionCaptured = geoPoint.GeoPoint.Location.Dominion.IsCaptured;
        bool isOverlordStartMission = geoPoint.GeoPoint.Location.Overlord.IsStartMission;
        bool isSuperboss = geoPoint.GeoPoint.Location.IsSuperboss;
        ModelBuildingBase modelBuildingBase = geoPoint.GeoPoint.Location.Builder.GetBase(true);
        ModelResMining resMining = geoPoint.GeoPoint.Location.Builder.GetResMiningModel();
        // flag marks a terraformed location that has a base. It selects the centre-state layout
        // and the green play button, and it removes the fog.
        bool flag = geoPoint.State == GeoPointController.StateE.Terraformed && modelBuildingBase != null;
        bool haveAnomaly = geoPoint.GeoPoint.Location.AnomalyGenerator.AnomalyList.Count > 0;
        bool isTraderStartMission = geoPoint.GeoPoint.Location.Trader.IsStartMission;
        bool isBlackLegionUpdate = geoPoint.GeoPoint.BlackLegionUpdate;
        var isMeeting = geoPoint.GeoPoint.IsMeetingLocation;
        bool isBlackLegionOrMeeting = isBlackLegionUpdate || isMeeting;

        // Clean, Available and NotAvailable use the orange ring, Warning the red one, and every
        // other state the green one.
        switch (geoPoint.State)
        {
            case GeoPointController.StateE.Clean:
            case GeoPointController.StateE.Available:
            case GeoPointController.StateE.NotAvailable:
                SetTarget(Constants.ColorsNames.ButtonOrangeText, isBlackLegionUpdate || isMeeting);
                break;
            case GeoPointController.StateE.Warning:
                SetTarget(Constants.ColorsNames.ButtonRedText, isBlackLegionUpdate || isMeeting);
                break;
            default:
                SetTarget(Constants.ColorsNames.ButtonGreenText, isBlackLegionUpdate || isMeeting);
                break;
        }

        MiniMap.gameObject.SetActive(!isBlackLegionOrMeeting);
        LocationRoot.gameObject.SetActive(!isBlackLegionOrMeeting);
        SetLeftInfo(string.Empty);

        // Only one mini-map picture is chosen, in this priority: meeting (none), dominion,
        // overlord, sabotage capture, trader, superboss, anomaly, then the location's own map
        // image.
        if (isMeeting)
        {

        }
        else if (isDominionCaptured)
        {
            MiniMapLeft.enabled = true;
            SetInfoImage("dominator", false, true);
            SetLeftInfo("dominator_left_sputnik");
        }
        else if (isOverlordStartMission)
        {
            MiniMapLeft.enabled = true;
            SetInfoImage("xi_sputnik", false, true);
            SetLeftInfo("xi_left_sputnik");
        }
        else if (isCaptured)
        {
            MiniMapLeft.enabled = true;
            SetInfoImage("vipers", false, true);
            SetLeftInfo("vipers_left_sputnik");
        }
        else if (isTraderStartMission)
        {
            MiniMapLeft.enabled = true;
            SetInfoImage("trader", false, true);
            SetLeftInfo("trader_left_sputnik");
        }
        else if (isSuperboss)
        {
            SetInfoImage("final_sputnik", false, false);
        }
        else if (haveAnomaly)
        {
            MiniMapLeft.enabled = true;
            SetInfoImage("anomaly", false, true);
            SetLeftInfo("anomaly_left_sputnik");
        }
        else
        {
            SetInfoImage(geoPoint.GeoPoint.Location.MapImage, false, false);
        }

        // Based locations, the superboss and meetings have no fog. Otherwise NotAvailable uses
        // "clouds2" and other states use "clouds".
        if (flag || isSuperboss || isMeeting)
        {
            SetFog(string.Empty);
        }
        else
        {
            SetFog((geoPoint.State != GeoPointController.StateE.NotAvailable) ? "clouds" : "clouds2");
        }

        if (isBlackLegionOrMeeting)
        {
            InfoLabel.text = string.Empty;
        }
        else if (isSuperboss)
        {
            InfoLabel.SetNamedColor(Constants.ColorsNames.ButtonRedText);
            InfoLabel.text = ModelGame.I.ServerData.GetPhrase("GeoLocationSuperBossTitle");
        }
        else if (geoPoint.State == GeoPointController.StateE.NotAvailable)
        {
            InfoLabel.SetNamedColor(Constants.ColorsNames.ButtonOrangeText);
            InfoLabel.text = ModelGame.I.ServerData.GetPhrase("GeoLocationNotAvailableTitle");
        }
        else
        {
            switch (geoPoint.State)
            {
                case GeoPointController.StateE.Warning:
                    InfoLabel.SetNamedColor(Constants.ColorsNames.ButtonRedText);
                    break;
                case GeoPointController.StateE.Terraformed:
                    InfoLabel.SetNamedColor(Constants.ColorsNames.ButtonGreenText);
                    break;
                default:
                    InfoLabel.SetNamedColor(Constants.ColorsNames.ButtonOrangeText);
                    break;
            }
            InfoLabel.text = geoPoint.GeoPoint.Location.Title;
        }
        // In force-out mode the title label stays hidden even though its text was set above.
        EnableInfoLabel(!IsForceOutPVPPointMode);
        InfoLabel.font = Font32;
        InfoLabel.MakePixelPerfect();

        UpdateDiffLevel(StarGrid, geoPoint.GeoPoint.Location.Difficulty);
        UpdateProgress(geoPoint);
        // The enemy block appears only for locations in the Available state.
        EnemyRoot.gameObject.SetActive(geoPoint.State == GeoPointController.StateE.Available);

        // The activity line appears only for cleared or terraformed locations without a base and
        // outside meetings. Trader outranks anomaly, and both outrank the neutral text.
        if ((geoPoint.State == GeoPointController.StateE.Terraformed || geoPoint.State == GeoPointController.StateE.Clean) && !flag && !isMeeting)
        {
            LocationDesc.enabled = true;
            if (isTraderStartMission)
            {
                LocationDesc.SetNamedColor((geoPoint.State != GeoPointController.StateE.Terraformed ? Constants.ColorsNames.ButtonOrangeText : Constants.ColorsNames.ButtonGreenText));
                LocationDesc.SetPhrase("TraderDetected");
            }
            else if (haveAnomaly)
            {
                LocationDesc.SetNamedColor((geoPoint.State != GeoPointController.StateE.Terraformed ? Constants.ColorsNames.ButtonOrangeText : Constants.ColorsNames.ButtonGreenText));
                LocationDesc.SetPhrase("AnomalyDetected");
            }
            else
            {
                LocationDesc.SetNamedColor(Constants.ColorsNames.Bisque1);
                LocationDesc.SetPhrase("ActivityNotDetected");
            }
        }
        else
        {
            LocationDesc.enabled = false;
        }

        // Three layouts: the centre widgets for based locations, the three-slot grid for
        // Terraformed, Clean or Available, and nothing otherwise.
        if (flag)
        {
            StateGrid.gameObject.SetActive(false);
            LocationCenterRoot.gameObject.SetActive(true);
            UpdateGeoStateCenter(modelBuildingBase, resMining);
        }
        else if (geoPoint.State == GeoPointController.StateE.Terraformed || geoPoint.State == GeoPointController.StateE.Clean || geoPoint.State == GeoPointController.StateE.Available)
        {
            UpdateGeoState(geoPoint, resMining);
            StateGrid.gameObject.SetActive(true);
            LocationCenterRoot.gameObject.SetActive(false);
        }
        else
        {
            StateGrid.gameObject.SetActive(false);
            LocationCenterRoot.gameObject.SetActive(false);
        }

      // The label is visible only for NotAvailable, Warning or black legion/meeting. The chain
      // below still sets its text for captured and superboss cases even when it stays hidden.
      DescLabel.gameObject.SetActive(geoPoint.State == GeoPointController.StateE.NotAvailable || geoPoint.State == GeoPointController.StateE.Warning || isBlackLegionOrMeeting);
      if (isBlackLegionUpdate || isMeeting)
      {
          DescLabel.text = ModelGame.I.ServerData.GetPhrase("BlackLegionUpdate");
          DescLabel.font = Font32;
          DescLabel.SetNamedColor(Constants.ColorsNames.Snow);
          DescLabel.MakePixelPerfect();
      }
      else if (isDominionCaptured)
      {
          DescLabel.SetNamedColor(Constants.ColorsNames.ButtonRedText);
          DescLabel.font = Font32;
          DescLabel.SetPhrase("GeoLocationCaptured");
          DescLabel.MakePixelPerfect();
      }
      else if (isOverlordStartMission)
      {
          DescLabel.SetNamedColor(Constants.ColorsNames.ButtonRedText);
          DescLabel.font = Font32;
          DescLabel.SetPhrase("GeoLocationCaptured");
          DescLabel.MakePixelPerfect();
      }
      else if (isCaptured)
      {
          DescLabel.SetNamedColor(Constants.ColorsNames.ButtonRedText);
          DescLabel.font = Font32;
          DescLabel.SetPhrase("GeoLocationCaptured");
          DescLabel.MakePixelPerfect();
      }
      else if (isSuperboss)
      {
          DescLabel.SetNamedColor(Constants.ColorsNames.ButtonRedText);
          DescLabel.font = Font24;
          DescLabel.SetPhrase("GeoLocationSuperBoss");
          DescLabel.MakePixelPerfect();
      }
      else if (geoPoint.State == GeoPointController.StateE.NotAvailable)
      {
          DescLabel.SetNamedColor(Constants.ColorsNames.ButtonOrangeText);
          DescLabel.font = Font24;
          DescLabel.SetPhrase("GeoLocationNotAvailable");
          DescLabel.MakePixelPerfect();
      }

      // The play button shows for the superboss or a based location, and is green only in the
      // based case.
      PlayButton.gameObject.SetActive(geoPoint.GeoPoint.Location.IsSuperboss || flag);
        Utils.SetSprite(PlayButton, !flag ? "play_button_red" : "play_button_green");
        ModelLocationProgress progress = geoPoint.GeoPoint.Location.Progress;
        ModelLocationProgress.Reward activeReward = progress.GetActiveReward();
        // The reward indicator needs an active reward and an available marker, and it pulses only
        // once that reward is completed.
        if (activeReward != null && geoPoint.State != GeoPointController.StateE.NotAvailable)
        {
            LocationIndicator.gameObject.SetActive(true);
            BuildingIconController.SetRadialIndicator(LocationIndicatorIcon, LocationIndicatorBar, null, null, activeReward.Data.Item, false,
                activeReward.UnitsKilled, activeReward.UnitsTotal, 24f);
            LocationIndicator.gameObject.SetActive(true);
            StartIndicatorIconAnim(activeReward.IsCompleted);
        }
        else
        {
            LocationIndicator.gameObject.SetActive(false);
        }
    }

    [NotNull]
    public GameClient Client => ModelGame.I.Client;

    /// <summary>
    /// Shows the PVP radar panel. It is used both for the PVP point and for geo points in ordeal
    /// state.
    /// </summary>
    private void UpdatePVPPoint([NotNull] GeoPointBase pvpPoint)
    {
        OpponentRoot.gameObject.SetActive(false);
        LocationRoot.gameObject.SetActive(false);
        MiniMap.gameObject.SetActive(false);
        PlayButton.gameObject.SetActive(false);
        DescLabel.gameObject.SetActive(false);
        LocationIndicator.gameObject.SetActive(false);
        InstanceRoot.gameObject.SetActive(false);
        ForceOutPVP.gameObject.SetActive(false);
        Evolution2.gameObject.SetActive(false);
        Radar.gameObject.SetActive(true);
        Radar.Invalidate();
        Radar.ShowLoader(Client.PVP.OpponentsLoading);
        SetTarget(Constants.ColorsNames.ButtonGreenText);
        // While opponents load and PVP is available, the title shows the scan-in-progress phrase.
        // An ordeal point keeps its location title; otherwise the radar title is shown.
        if (Client.PVP.OpponentsLoading && Client.PVP.IsAvailable)
        {
            InfoLabel.text = ModelGame.I.ServerData.GetPhrase("PVPRadarInProcessTitle");
        }
        else if (pvpPoint.IsGeoPoint && pvpPoint.GetGeoPoint().OrdealState)
        {
            InfoLabel.text = pvpPoint.GetGeoPoint().GeoPoint.Location.Title;
        }
        else
        {
            InfoLabel.text = ModelGame.I.ServerData.GetPhrase("PVPRadarTitle2");
        }
        EnableInfoLabel(true);
        InfoLabel.SetNamedColor(Constants.ColorsNames.ButtonGreenText);
        InfoLabel.font = Font32;
        InfoLabel.MakePixelPerfect();
    }

    private void EnableInfoLabel(bool enable)
    {
        InfoLabel.enabled = enable;
    }

    private void OnGoToForceOutRatingClick()
    {
        WindowForceOutPVPRating.Show();
    }

    /// <summary>
    /// Rebuilds only when the purchase succeeds, so the cooldown block gives way to the normal
    /// attack layout.
    /// </summary>
    private void OnForceOutCooldownClick()
    {
        if (ModelGame.I.Client.ForceOutPVP.BuyAttackCooldownTimer())
            Invalidate();
    }
    private void OnForceOutAttackClick()
    {
        ModelGame.I.Client.ForceOutPVP.StartFight();
    }

    /// <summary>
    /// Sets the fixed captions once per enable. The place, opponent and rules values stay blank
    /// until the next-fight data arrives.
    /// </summary>
    private void InitForceOutPVPTexts()
    {
        ForceOutFirstLabel.text = ModelGame.I.ServerData.GetPhrase("ForceOutPVPWindowFirstPlace");
        ForceOutTopTitleLabel.text = ModelGame.I.ServerData.GetPhrase("ForceOutPVPWindowTitle");
        ForceOutGoToRatingLabel.text = ModelGame.I.ServerData.GetPhrase("PVPScanStart");
        ForceOutPlaceLabel.text = ModelGame.I.ServerData.GetPhrase("ForceOutPVPWindowPlace");
        ForceOutPlaceNumberLabel.text = "0";

        ForceOutNextOpponentLabel.text = ModelGame.I.ServerData.GetPhrase("ForceOutPVPWindowNext");
        ForceOutNextOpponentNameLabel.text = string.Empty;

        ForceOutRulesLabel.text = ModelGame.I.ServerData.GetPhrase("ForceOutPVPWindowRules");
        ForceOutRulesTextLabel.text = string.Empty;
    }

    /// <summary>
    /// Shows the force-out block in its loading state, then asks the model for next-fight data.
    /// </summary>
    private void UpdateForceOutPVPPoint([NotNull] GeoPointBase pvpPoint)
    {
        OpponentRoot.gameObject.SetActive(false);
        LocationRoot.gameObject.SetActive(false);
        MiniMap.gameObject.SetActive(false);
        PlayButton.gameObject.SetActive(false);
        DescLabel.gameObject.SetActive(false);
        LocationIndicator.gameObject.SetActive(false);
        InstanceRoot.gameObject.SetActive(false);
        MiniMap.gameObject.SetActive(false);
        Radar.gameObject.SetActive(false);
        Evolution2.gameObject.SetActive(false);

        EnableInfoLabel(false);
        ForceOutPlaceNumberLabel.text = string.Empty;
        ForceOutNextOpponentNameLabel.text = string.Empty;
        ForceOutPVP.gameObject.SetActive(true);
        ForceOutCooldownAttack.gameObject.SetActive(false);

        ShowForceOutPVPRatingLoading(true);
        UpdateForceOutRulesTextLabel();
        
            // The old subscription is disposed before a new one is added, and the subscription is
            // in place before UpdateNextFightData runs, so the state change triggered by the
            // request reaches the handler.
            var forceOutPVP = ModelGame.I.Client.ForceOutPVP;
            forceOutPVP.PrepareForView();
            Utils.DisposeAndSetNull(ref _forceOutSubscriptions);
            _forceOutSubscriptions = new CompositeDisposable();
            _forceOutSubscriptions.Add(forceOutPVP.UpdateNextFightDataState.Subscribe(OnForceOutPVPUpdateNextFightDataState));
            forceOutPVP.UpdateNextFightData();
    }

    private void UpdateForceOutRulesTextLabel()
    {
        var forceOutPVP = ModelGame.I.Client.ForceOutPVP;
        if (forceOutPVP.NextFightBonus == null)
            ForceOutRulesTextLabel.text = string.Empty;
        else
            ForceOutRulesTextLabel.text = forceOutPVP.NextFightBonus.Title;
    }

    /// <summary>
    /// Success fills in place, opponent, flag and rules, then leaves loading mode. Fail shows a
    /// connection error and leaves the loader up. Other states are ignored.
    /// </summary>
    private void OnForceOutPVPUpdateNextFightDataState(UpdateStateE state)
    {
        var forceOutPVP = ModelGame.I.Client.ForceOutPVP;
        switch (state)
        {
            case UpdateStateE.Success:
            {

                var nextEnemyData = forceOutPVP.EnemyData.CurrentValue;
                // A player without a place gets the model's N/A string instead of a number.
                ForceOutPlaceNumberLabel.text = forceOutPVP.IsHasPlace ? forceOutPVP.Place.ToString() : ModelForceOutPVP.NAPlaceString();
                AssignNameAndLevel(ForceOutNextOpponentNameLabel, "{0} [{1}]", nextEnemyData.EnemyName, nextEnemyData.EnemyLevel, 190);

                //need title recalc
                float placeLabel = ForceOutPlaceLabel.relativeSize.x * ForceOutPlaceLabel.transform.localScale.x;
                // Centres caption and number together. For example, widths 80 and 20 with a 10
                // margin total 110, so the caption sits at -55 and the number at 35.
                float placeNumberLabel = ForceOutPlaceNumberLabel.relativeSize.x * ForceOutPlaceNumberLabel.transform.localScale.x;
                float margin = 10;
                float allWith = placeLabel + margin + placeNumberLabel;
                ForceOutPlaceLabel.transform.localPosition = new Vector3(-allWith / 2f, ForceOutPlaceLabel.transform.localPosition.y, ForceOutPlaceLabel.transform.localPosition.z);
                ForceOutPlaceNumberLabel.transform.localPosition = new Vector3(ForceOutPlaceLabel.transform.localPosition.x + placeLabel + margin, ForceOutPlaceNumberLabel.transform.localPosition.y, ForceOutPlaceNumberLabel.transform.localPosition.z);

                // Flags
                PVPRaitingEntry.SetCountry(ForceOutAttackFlagSprite, nextEnemyData.EnemyCountry, nextEnemyData.EnemyUid, nextEnemyData.EnemyFlag);

                // FightBonusData
                UpdateForceOutRulesTextLabel();
                ShowForceOutPVPRatingLoading(false);
            }
                break;
            case UpdateStateE.Fail:
                GUIController.I.ShowMessageBox("PVPConnectionError", "Close", () => {}, modal: true, cancelBtn: false);
                break;
        }
    }

    private bool IsForceOutPVPPointMode
    {
        get
        {
            // True only when the selected marker is the force-out PVP point.
            var geoPointBase = Globe.SelectedGeoPoint;
            return geoPointBase != null && geoPointBase.IsForceOutPVPPoint;
        }
    }

    /// <summary>
    /// The browse icon opens the current force-out enemy's data, not the selected marker's, and
    /// only once opponents are explored.
    /// </summary>
    private void OnBrowseOpponent([NotNull] GameObject sender)
    {
        if (Client.PVP.IsOpponentsExplored)
        {
            ModelGame.I.Client.PVP.GetUserData(ModelGame.I.Client.ForceOutPVP.EnemyData.CurrentValue.EnemyUid, null);
        }
        else
        {
            GUIController.I.ShowMessageBox("PVPExploreUnavailable", "OK", () => { }, false, GUIController.CalculateScreenPoint(sender));
        }
    }

    /// <summary>
    /// true shows only the loader and title. false shows the content and then picks one of three
    /// layouts: cooldown, first place or normal attack.
    /// </summary>
    private void ShowForceOutPVPRatingLoading(bool value)
    {

        var forceOutPVP = ModelGame.I.Client.ForceOutPVP;
        ForceOutPVPLoader.gameObject.SetActive(value);
        if (value)
        {
            ForceOutPVPAttack.gameObject.SetActive(false);
            ForceOutPVPGotoRating.gameObject.SetActive(false);
        }
        else
        {
            ForceOutPVPAttack.gameObject.SetActive(true);
            ForceOutPVPGotoRating.gameObject.SetActive(true);            
        }

        ForceOutTopTitleLabel.enabled = true;
        ForceOutPlaceLabel.enabled = !value;
        ForceOutPlaceNumberLabel.enabled = !value;
        ForceOutNextOpponentLabel.enabled = !value;
        ForceOutNextOpponentNameLabel.enabled = !value;
        ForceOutRulesLabel.enabled = !value;
        ForceOutRulesTextLabel.enabled = !value;
        ForceOutAttackFlagSprite.enabled = !value;
        ForceOutAttackLookSprite.enabled = !value;
        ForceOutFirstLabel.enabled = !value;

        if (!value) //Set "Enabled" mode
        {
            //cooldown attack
            if (forceOutPVP.AttackCooldownTimer != null && forceOutPVP.Place != 1)
            {
                // Cooldown layout, used when a timer exists and the player is not first: the
                // attack button is replaced by the cooldown block while the opponent's flag stays
                // visible.
                ForceOutPVPAttack.gameObject.SetActive(false);
                ForceOutAttackFlagSprite.enabled = true;
                ForceOutAttackLookSprite.enabled = true;
                ForceOutRulesLabel.enabled = false;
                ForceOutRulesTextLabel.enabled = false;
                ForceOutFirstLabel.enabled = false;
                ForceOutCooldownAttack.gameObject.SetActive(true);
            }
                //first place, it can be no opponent, check it
            else if (forceOutPVP.Place == 1)
            {
                // First place can have no opponent, so the attack button, opponent and rules are
                // all hidden and only the first-place caption shows.
                ForceOutPVPAttack.gameObject.SetActive(false);
                ForceOutAttackFlagSprite.enabled = false;
                ForceOutAttackLookSprite.enabled = false;
                ForceOutRulesLabel.enabled = false;
                ForceOutRulesTextLabel.enabled = false;
                ForceOutNextOpponentLabel.enabled = false;
                ForceOutNextOpponentNameLabel.enabled = false;
                ForceOutFirstLabel.enabled = true;
            }
            else
            {
                // Normal layout: the attack button and the opponent's flag show.
                ForceOutAttackFlagSprite.enabled = true;
                ForceOutAttackLookSprite.enabled = true;
                ForceOutFirstLabel.enabled = false;
            }
        }
    }

    /// <summary>
    /// Grows the name one character at a time until the formatted text is wider than nameBorder,
    /// then cuts it there with "..". The last character is never checked, so a full name is never
    /// shortened even if too wide.
    /// </summary>
    private static void AssignNameAndLevel([NotNull] UILabel label, string nickNamePhrase, string name, int level, float nameBorder)
    {
        label.text = Utils.F(nickNamePhrase, string.Empty, level);
        for (int i = 0; i < name.Length; i++)
        {
            label.text = Utils.F(nickNamePhrase, name.Substring(0, i + 1), level);
            if (i + 1 < name.Length && label.TextWidth > nameBorder)
            {
                // For example, with "Alexander" and border 100, if "Alex" first measures 105, the
                // label becomes "Alex.." followed by the level.
                label.text = Utils.F(nickNamePhrase, name.Substring(0, i + 1) + "..", level);
                break;
            }
        }
    }

    /// <summary>
    /// Builds the opponent panel. The mini-map shows only before opponents are explored, and the
    /// turret list only after.
    /// </summary>
    private void UpdatePVPOpponent([NotNull] PVPOpponentPoint pvpOpponent)
    {
        LocationRoot.gameObject.SetActive(false);
        MiniMap.gameObject.SetActive(!ModelGame.I.Client.PVP.IsOpponentsExplored);
        PlayButton.gameObject.SetActive(false);
        DescLabel.gameObject.SetActive(false);
        Radar.gameObject.SetActive(false);
        OpponentRoot.gameObject.SetActive(true);
        LocationIndicator.gameObject.SetActive(false);
        InstanceRoot.gameObject.SetActive(false);
        ForceOutPVP.gameObject.SetActive(false);
        Evolution2.gameObject.SetActive(false);

        OpponentPVP entry = pvpOpponent.Entry;
        SetLeftInfo(string.Empty);
        const int numOfTextures = 1;
        // Unity's integer Random.Range excludes the max and returns min when min equals max. With
        // one texture both this and the swap below give 1; with more textures the swap avoids
        // repeating the shown picture.
        var rndTexture = Random.Range(1, numOfTextures);
        var oldTextureNum = "pvp_sputnik" + rndTexture;
        if (InfoImage.spriteName == oldTextureNum)
        {
            rndTexture = rndTexture == 1 ? numOfTextures : rndTexture-1;
        }

        SetInfoImage("pvp_sputnik" + rndTexture, centered: true, digFrame: false, pvp: true);
        SetTarget(Constants.ColorsNames.ButtonRedText);
        SetFog(entry.Coord.IsReachable ? "clouds" : "clouds2");
        EnableInfoLabel(false);
        string name = entry.Nickname;
        float nameBorder = 170f;
        AssignNameAndLevel(OpponentTitle, ModelGame.I.ServerData.GetPhrase("NicknamePVP"), name, entry.Level, nameBorder);
        OpponentTitle.SetNamedColor(Constants.ColorsNames.ButtonRedText);
        Vector3 localPosition = TurretBrowse.transform.localPosition;
        {
            // The title is placed left of the browse icon by the icon's width plus 5, and the flag
            // left of the title by the title's text width plus 10.
            localPosition.x -= TurretBrowse.transform.localScale.x + 5f;
            OpponentTitle.transform.localPosition = localPosition;
            PVPRaitingEntry.SetCountry(OpponentCountry, pvpOpponent.Entry.Country, pvpOpponent.Entry.Id, pvpOpponent.Entry.FlagId);
            localPosition = OpponentTitle.transform.localPosition;
            localPosition.x -= OpponentTitle.TextWidth + 10f;
            OpponentCountry.transform.localPosition = localPosition;

            {
                RankIco.enabled = true;
                RankLabel.text = entry.Rating.ToString();
            }
        }

        // The distance text is shown in the reachable or unreachable style, then placed 10 units
        // right of its caption.
        Constants.SetLabelText(DistValue, Utils.F(ModelGame.I.ServerData.GetPhrase("DistanceValuePVP"), pvpOpponent.Entry.Coord.Dist),
            pvpOpponent.Entry.Coord.IsReachable, Constants.ColorsNames.Snow);
        localPosition = DistValue.transform.localPosition;
        localPosition.x = DistLabel.transform.localPosition.x + DistLabel.TextWidth + 10f;
        DistValue.transform.localPosition = localPosition;
        // Opponents that give a bonus, while force-out PVP is available, show the bonus flag
        // instead of the reward cell.
        if (entry.GiveBonus && ModelGame.I.Client.ForceOutPVP.IsAvailable.CurrentValue)
        {
            PVPBonusCell.gameObject.SetActive(false);
            PVPBonusLabel.gameObject.SetActive(false);
            OpponentGiveBonus.gameObject.SetActive(true);

        }
        else
        {
            PVPBonusLabel.gameObject.SetActive(true);
            PVPBonusCell.gameObject.SetActive(true);
            OpponentGiveBonus.gameObject.SetActive(false);
            PVPBonusCell.SetResItem(entry.Reward.Item1, entry.Reward.Item2, Constants.ColorsNames.Snow);
            localPosition = PVPBonusCell.transform.localPosition;
            Vector3 vector2 = PVPBonusLabel.transform.localPosition;
            localPosition.x = vector2.x + PVPBonusLabel.TextWidth + 10f;
            PVPBonusCell.transform.localPosition = localPosition;
        }
        ShowAttackLoading(Client.PVP.AttackLoading);
        TurretChild.gameObject.SetActive(ModelGame.I.Client.PVP.IsOpponentsExplored);
        UpdateTurrets(TurretGrid, pvpOpponent.Entry.Turrets, GlobeTurret);
        // The detection chance depends on the opponent's turret count, radar and shield time. The
        // value is then placed 15 units right of its caption.
        TurretChance.text = Utils.F("{0}%", Client.PVP.GetTurretsChance(pvpOpponent.Entry.Turrets.Turrets.Count, pvpOpponent.Entry.Radar, pvpOpponent.Entry.ShieldTime));
        TurretChanceLabel.text = ModelGame.I.ServerData.GetPhrase("ChanceDetection");
        {
            localPosition = TurretChance.transform.localPosition;
            localPosition.x = TurretChanceLabel.transform.localPosition.x + 15f + TurretChanceLabel.TextWidth;
            TurretChance.transform.localPosition = localPosition;
        }
    }

    private void OnBonusFlagClick()
    {
        GUIController.I.ShowSimpleMessage("BonusFightFlagsMessage");
    }

    /// <summary>
    /// Builds the gold instance panel with the mini-map always shown. Unreachable instances get the
    /// "clouds2" fog; reachable ones get none.
    /// </summary>
    private void UpdateGeoInstance([NotNull] GeoInstancePoint geoInstance)
    {
        LocationRoot.gameObject.SetActive(false);
        MiniMap.gameObject.SetActive(true);
        PlayButton.gameObject.SetActive(false);
        DescLabel.gameObject.SetActive(false);
        Radar.gameObject.SetActive(false);
        OpponentRoot.gameObject.SetActive(false);
        LocationIndicator.gameObject.SetActive(false);
        InstanceRoot.gameObject.SetActive(true);
        ForceOutPVP.gameObject.SetActive(false);
        Evolution2.gameObject.SetActive(false);
        GeoInstance entry = geoInstance.Entry;
        SetLeftInfo(string.Empty);
        SetInfoImage(geoInstance.Entry.Instance.Data.Picture, false, false);
        SetTarget(Constants.ColorsNames.Gold1);
        SetFog((!entry.IsReachable) ? "clouds2" : string.Empty);
        EnableInfoLabel(true);
        InfoLabel.text = entry.Instance.Data.Title;
        InfoLabel.SetNamedColor(Constants.ColorsNames.Gold1);
        InfoLabel.font = Font24;
        InfoLabel.MakePixelPerfect();
        Constants.SetLabelText(InstanceDist, Utils.F(ModelGame.I.ServerData.GetPhrase("DistanceValuePVP"), entry.Dist),
            entry.IsReachable, Constants.ColorsNames.Bisque1);
        Vector3 localPosition = InstanceDist.transform.localPosition;
        localPosition.x = DistLabel.transform.localPosition.x + DistLabel.TextWidth + 10f;
        InstanceDist.transform.localPosition = localPosition;
        UpdateDiffLevel(InstanceDiffGrid, entry.Instance.Data.DiffLevel);
        int totalMissionCount = entry.Instance.TotalMissionCount;
        // Integer division rounds down. For example, 3 of 8 missions gives 37% and a slider at
        // 0.37. An instance with no missions counts as 100%.
        int num = (totalMissionCount <= 0) ? 100 : (100 * entry.Instance.CompletedMissionCount / totalMissionCount);
        InstancePercent.text = Utils.F("{0}%", num);
        InstanceSlider.sliderValue = num / 100f;
    }

    /// <summary>
    /// While loading, the loader replaces the opponent content and the attack button is disabled.
    /// </summary>
    private void ShowAttackLoading(bool value)
    {
        OpponentLoader.gameObject.SetActive(value);
        AttackButton.SetButtonEnabled(Constants.ColorsNames.ButtonRedText, !value);
        OpponentContent.gameObject.SetActive(!value);
    }

    /// <summary>
    /// Refuses to attack when the game reports cheating, and shows a message instead of attacking
    /// when the opponent cannot be reached.
    /// </summary>
    private void AttackOpponent([NotNull] PVPOpponentPoint opponent)
    {
        if (!ModelGame.I.IsAllowBattleIfNotCheater())
        {
            return;
        }
        if (!opponent.Entry.Coord.IsReachable)
        {
            GUIController.I.ShowMessageBox("OpponentNotReachable", "OK", delegate
            {
            }, false, GUIController.CalculateScreenPoint(Globe.MyCamera, opponent.gameObject));
            return;
        }
        Client.PVP.AttackOpponent(opponent.Entry.Id, -1, false, true);
    }

    /// <summary>
    /// A based location plays the terraform video; otherwise the superboss plays the intro. Other
    /// locations do nothing.
    /// </summary>
    private void OnPlayButtonClick()
    {
        UnityEngine.Debug.Log($"OnPlayButtonClick");
        Evolution.GameModel.ModelGlobe.GeoPoint gp = Globe.SelectedGeoPoint != null && Globe.SelectedGeoPoint.GetGeoPoint() != null ? Globe.SelectedGeoPoint.GetGeoPoint().GeoPoint : null;
        if (gp == null) return;

        if (gp.Location.Builder.GetBase(true) != null)
        {
            ModelGame.I.PlayVideo("terraform2", null);
        }
        else if (gp.Location.IsSuperboss)
        {
            ModelGame.I.PlayVideo("intro", null);
        }
    }

    private void OnAttackClick()
    {
        if (Globe.SelectedGeoPoint != null)
        {
            AttackOpponent(Globe.SelectedGeoPoint.GetPVPOpponent());
        }
    }

    /// <summary>
    /// Rotates to the superboss marker, if the model has one, with the 0.2 s default duration.
    /// </summary>
    private void OnBossButtonClick()
    {
        if (Model.GeoPointSuperBoss != null)
        {
            SelectGeoPoint(Model.GeoPointSuperBoss, false, 0.2f);
        }
    }

    private void OnSwitchClick([NotNull] GameObject sender)
    {
        ShopController.ShowInstance(false);
    }

    /// <summary>
    /// Assumes the selected marker is an instance; the Entry lookup has no null check.
    /// </summary>
    private void OnInstanceButtonClick([NotNull] GameObject sender)
    {
        GeoInstance entry = Globe.SelectedGeoPoint.GetGeoInstance().Entry;
        if (entry.IsReachable)
        {
            global::InstanceWindow.Show(entry.Instance, entry.IsReachable);
        }
        else
        {
            GUIController.I.ShowMessageBox("InstanceNotReachable", "OK", () => {}, false, GUIController.CalculateScreenPoint(sender));
        }
    }

    /// <summary>
    /// Waits the given time, marks the point visited and clears any input lock before handing off
    /// to ModelGame.GoTo.
    /// </summary>
    private IEnumerator DoGoto(Evolution.GameModel.ModelGlobe.GeoPoint geoPoint, string zoneName, float time)
    {
        yield return new WaitForSeconds(time);
        geoPoint.Visit();
        UICamera.ResetInputLock();
        ModelGame.I.GoTo(geoPoint.Location, zoneName);
    }

    private void StartGoto(Evolution.GameModel.ModelGlobe.GeoPoint geoPoint, string zoneName, float time)
    {
        StartCoroutine(DoGoto(geoPoint, zoneName, time));
    }

    /// <summary>
    /// Ignored when already heading to that state. instant sets the time to cSwitcherTime so the
    /// next Update lands at the end position.
    /// </summary>
    private void ShowSwitcher(bool show, bool instant)
    {
        if (_switcherShow == show)
        {
            return;
        }
        _switcherShow = show;
        // Reversing mid-slide restarts from the mirrored time so the position does not jump. For
        // example, with 0.2 s, reversing at 0.05 s resumes at 0.15 s, 75% along the new direction,
        // the same spot.
        _switcherTime = !instant ? ((!(_switcherTime <= -1f)) ? (cSwitcherTime - _switcherTime) : 0f) : cSwitcherTime;
    }

    /// <summary>
    /// Chooses the panel for the selected marker. With no selection it falls back to Invalidate,
    /// which does not loop back here because a null selection is never rebuilt.
    /// </summary>
    private void InvalidateSelGeoPoint(bool instant = false)
    {
        GeoPointBase selectedGeoPoint = Globe.SelectedGeoPoint;
        if (selectedGeoPoint == null)
        {
            Invalidate();
            return;
        }

        if (selectedGeoPoint.IsGeoPoint)
        {
            // Geo points in ordeal state show the PVP radar panel instead of the location panel.
            if (selectedGeoPoint.GetGeoPoint().OrdealState)
            {
                UpdatePVPPoint(selectedGeoPoint);
            }
            else
            {
                UpdateGeoPoint(selectedGeoPoint.GetGeoPoint());
            }
        }
        else if (selectedGeoPoint.IsPVPPoint)
        {
            UpdatePVPPoint(selectedGeoPoint);
        }
        else if (selectedGeoPoint.IsForceOutPVPPoint)
        {
            UpdateForceOutPVPPoint(selectedGeoPoint);
        }
        else if (selectedGeoPoint.IsPVPOpponent)
        {
            UpdatePVPOpponent(selectedGeoPoint.GetPVPOpponent());
        }
        else if (selectedGeoPoint.IsGeoInstance)
        {
            UpdateGeoInstance(selectedGeoPoint.GetGeoInstance());
        }
        BossDistRoot.gameObject.SetActive(false);
        // The instance-shop switcher slides in only while an instance is selected.
        ShowSwitcher(selectedGeoPoint.GetGeoInstance() != null, instant);
    }

    /// <summary>
    /// Always refreshes the marker itself, but rebuilds the panel only when that marker is the
    /// current selection.
    /// </summary>
    private void InvalidateGeoPoint([CanBeNull] GeoPointBase geoPoint)
    {
        if (geoPoint == null)
        {
            return;
        }
        Globe.InvalidateGeoPointBase(geoPoint);
        if (geoPoint == Globe.SelectedGeoPoint)
        {
            InvalidateSelGeoPoint();
        }
    }

    private void InvalidateGeoPoint(Evolution.GameModel.ModelGlobe.GeoPoint geoPoint)
    {
        InvalidateGeoPoint(Globe.GetGeoPoint(geoPoint));
    }

    /// <summary>
    /// rebuild is computed before Globe.SelectGeoPoint changes the selection; computed afterwards,
    /// the comparison would always be equal. Null markers are never rebuilt.
    /// </summary>
    private void SelectGeoPoint(GeoPointBase geoPoint, bool instant = false, bool forceRefresh = false, float rotDuration = 0.2f)
    {
        bool rebuild = Globe.SelectedGeoPoint != geoPoint || forceRefresh;
        Globe.SelectGeoPoint(geoPoint, instant, rotDuration);
        if (geoPoint && rebuild)
        {
            InvalidateSelGeoPoint(instant);
        }
    }

    /// <summary>
    /// Looks up the controller for a model point and does nothing when the globe has none.
    /// </summary>
    private void SelectGeoPoint(Evolution.GameModel.ModelGlobe.GeoPoint geoPoint, bool instant = false, float rotDuration = 0.2f)
    {
        GeoPointController geoPointController = Globe.GetGeoPoint(geoPoint);
        if ((bool)geoPointController)
        {
            SelectGeoPoint(geoPointController, instant, false, rotDuration);
        }
    }

    /// <summary>
    /// A pending goto takes priority over returning to the last PVP opponent. The last opponent is
    /// reset right after lookup, so it is focused only once.
    /// </summary>
    private void DoGotoGeoPoint()
    {
        if (_gotoGeoPoint != null)
        {
            SelectGeoPoint(_gotoGeoPoint, false, _gotoGeoPointTime);
            if (_gotoZoneName != null)
            {
                StartGoto(_gotoGeoPoint, _gotoZoneName, _gotoGeoPointTime);
            }
        }
        else if (Client.PVP.LastPVPOpponent != null)
        {
            PVPOpponentPoint pVPPoint = Globe.GetPVPPoint(Client.PVP.LastPVPOpponent);
            Client.PVP.ResetLastPVPOpponent();
            if (pVPPoint != null)
            {
                SelectGeoPoint(pVPPoint, true);
            }
        }
        // Both pending fields are cleared in every branch, so a request is applied at most once.
        _gotoGeoPoint = null;
        _gotoZoneName = null;
    }

    /// <summary>
    /// Applies the request immediately when the screen is initialised; otherwise it waits for the
    /// next OnEnable.
    /// </summary>
    public void GotoGeoPoint(Evolution.GameModel.ModelGlobe.GeoPoint geoPoint, float time = 1f, string zoneName = null)
    {
        _gotoGeoPoint = geoPoint;
        _gotoGeoPointTime = time;
        _gotoZoneName = zoneName;
        if (_init)
        {
            DoGotoGeoPoint();
        }
    }

    /// <summary>
    /// Locations with no globe point are ignored.
    /// </summary>
    internal void GotoGeoPoint(ModelLocation location, float time = 1f, string zoneName = null)
    {
        Evolution.GameModel.ModelGlobe.GeoPoint geoPoint = Model.GetGeoPoint(location);
        if (geoPoint != null)
        {
            GotoGeoPoint(geoPoint, time, zoneName);
        }
    }

    public GlobeController Globe => WorldController.I.Globe;

    public ModelGlobe Model => ModelGame.I.Globe;

    /// <summary>
    /// Places the globe so it fills the space right of the info frame. It casts camera rays at one
    /// screen row onto a plane facing the camera and finds the sphere's centre and front yaw. If
    /// any ray misses the plane, it returns early and keeps the previous placement.
    /// </summary>
    private void AdjustGlobe()
    {
        Plane plane = new Plane(Globe.MyCamera.transform.forward, new Vector3(-GlobeFrontZoom, 0f, 0f));
        // x is the screen column of the frame's right edge, and x2 is that edge plus
        // GlobeLeftSpace.
        float x = FrameToScreen(InfoFrame.transform.localPosition + InfoFrame.transform.localScale).x;
        float x2 = FrameToScreen(InfoFrame.transform.localPosition + InfoFrame.transform.localScale + new Vector3(GlobeLeftSpace, 0f, 0f)).x;
        int width = Screen.width;
        float y = Screen.height / 2f - FrameToScreen(new Vector3(GlobeTopSpace, 0f, 0f)).x;
        Ray ray = Globe.MyCamera.ScreenPointToRay(new Vector3(x, y));
        if (!plane.Raycast(ray, out var enter))
        {
            return;
        }
        Vector3 point = ray.origin + ray.direction * enter;
        ray = Globe.MyCamera.ScreenPointToRay(new Vector3(x2, y));
        if (!plane.Raycast(ray, out enter))
        {
            return;
        }
        Vector3 vector = ray.origin + ray.direction * enter;
        ray = Globe.MyCamera.ScreenPointToRay(new Vector3(width, y));
        if (!plane.Raycast(ray, out enter))
        {
            return;
        }
        Vector3 point2 = ray.origin + ray.direction * enter;
        ray = Globe.MyCamera.ScreenPointToRay(new Vector3(width, y));
        Vector3 point3 = point2;
        if (Globe.RayCastSphere(ray, out enter))
        {
            point3 = ray.origin + ray.direction * enter;
        }
        // The centre is midway between the frame edge and the screen's right edge. Its depth is
        // capped at one radius behind the x2 hit, so the sphere does not come closer than that
        // point.
        Vector3 position = (point + point2) / 2f;
        position.z = Mathf.Min(position.z, vector.z - Globe.Sphere.radius);
        Globe.SphereRoot.transform.position = position;
        // num is how far the sphere hit at the screen's right edge lies in front of the sphere's
        // front. The yaw is asin(num / 2r) converted to degrees with 180/π, clamped so the asin
        // stays defined.
        float num = Mathf.Max(-(position.z - Globe.Sphere.radius - point3.z), 0f);
        float f = Mathf.Asin(Mathf.Clamp(0.5f * num / Globe.Sphere.radius, 0f, 1f)) * 57.29578f;
        Quaternion rotation = Quaternion.Euler(0f, f, 0f);
        Globe.FrontViewVector = rotation * GlobeController.cFrontVector;
        // The Target ring is moved over the rotated front point, so target tests match what is
        // drawn.
        Vector2 vector2 = GlobeToLocal(position + Globe.FrontViewVector * Globe.Sphere.radius);
        Target.transform.localPosition = new Vector3(vector2.x, vector2.y, Target.transform.localPosition.z);
    }

    /// <summary>
    /// Ignored while input is disabled, with no selection, or for NotAvailable locations. A
    /// location opens its progress window only if it has rewards; an opponent opens user data once
    /// opponents are explored.
    /// </summary>
    private void OnTitleClick([NotNull] GameObject sender)
    {
        if (UICamera.disableInput)
        {
            return;
        }
        if (Globe.SelectedGeoPoint == null)
        {
            return;
        }
        GeoPointController geoPoint = Globe.SelectedGeoPoint.GetGeoPoint();
        if (geoPoint != null && geoPoint.State == GeoPointController.StateE.NotAvailable)
        {
            return;
        }
        PVPOpponentPoint pVPOpponent = Globe.SelectedGeoPoint.GetPVPOpponent();
        if (geoPoint)
        {
            if (geoPoint.GeoPoint != null && geoPoint.GeoPoint.Location != null && geoPoint.GeoPoint.Location.Progress.Rewards.Count > 0)
            {
                LocationProgress.Show(geoPoint.GeoPoint.Location);
            }
        }
        else if ((bool)pVPOpponent)
        {
            if (Client.PVP.IsOpponentsExplored)
            {
                Client.PVP.GetUserData(pVPOpponent.Entry.Id, null);
            }
            else
            {
                GUIController.I.ShowMessageBox("PVPExploreUnavailable", "OK", delegate
                {
                }, false, GUIController.CalculateScreenPoint(sender));
            }
        }

    }

    /// <summary>
    /// Ignored right after a drag, while the globe rotates, or when the press did not start on the
    /// sphere. If the selected marker and the tap are both inside the ring and the marker faces the
    /// camera, the marker is activated; otherwise the tapped marker is selected.
    /// </summary>
    internal void OnGlobeClick()
    {
        if (UICamera.disableInput) return;
        if (_dragStarted || Globe.IsRotating || !_spherePressed)
        {
            return;
        }
        GeoPointBase selectedGeoPoint = Globe.SelectedGeoPoint;
        if (selectedGeoPoint != null && TestPointInTarget(selectedGeoPoint) && TestLastHitInTarget() && !Globe.TestBackPoint(selectedGeoPoint))
        {
            GeoPointController geoPoint = selectedGeoPoint.GetGeoPoint();
            PVPOpponentPoint pVPOpponent = selectedGeoPoint.GetPVPOpponent();
            GeoInstancePoint geoInstance = selectedGeoPoint.GetGeoInstance();
            if (geoPoint)
            {

                if (geoPoint.GeoPoint != null)
                {
                    Evolution.GameModel.ModelGlobe.GeoPoint.StateE state = geoPoint.GeoPoint.GetState();
                    if (geoPoint.GeoPoint.BlackLegionUpdate)
                    {
                        SoundController.I.PlayButtonSound(SoundController.ButtonSound.ResourceNotEnough);
                        GUIController.I.ShowMessageBox("GeoPointBlackLegion", "OK", delegate
                        {
                        }, false, GUIController.CalculateScreenPoint(Globe.MyCamera, geoPoint.gameObject));
                    }
                    else
                    {
                        // Unless the model has opened all geo points, NotAvailable and Hidden
                        // locations do not travel. An ordeal point opens its ordeal window; any
                        // other shows the not-available message.
                        if (!Model.OpenedAllGeoPoints && (state == Evolution.GameModel.ModelGlobe.GeoPoint.StateE.NotAvailable || state == Evolution.GameModel.ModelGlobe.GeoPoint.StateE.Hidden))
                        {
                            if (state == Evolution.GameModel.ModelGlobe.GeoPoint.StateE.NotAvailable && geoPoint.OrdealState)
                            {
                                SoundController.I.PlayButtonSound(SoundController.ButtonSound.Default);
                                OrdealWindow.Show(geoPoint.GeoPoint.GetOrdeal(), false, false, true);
                            }
                            else
                            {
                                SoundController.I.PlayButtonSound(SoundController.ButtonSound.ResourceNotEnough);
                                GUIController.I.ShowMessageBox("GeoPointNotAvailable", "OK", delegate
                                {
                                }, false, GUIController.CalculateScreenPoint(Globe.MyCamera, geoPoint.gameObject));
                            }
                        }
                        else
                        {
                            if (geoPoint.GeoPoint.IsMeetingLocation)
                            {
                                // A meeting location can be entered only when the current
                                // helicopter's id matches the configured meeting helicopter.
                                if (ModelGame.I.Airoport != null && ModelGame.I.Airoport.CurrentHelicopter != null && ModelGame.I.ServerData.Settings.MeetingHelicopter !=null && ModelGame.I.ServerData.Settings.MeetingHelicopter.Id == ModelGame.I.Airoport.CurrentHelicopter.Data.Id)
                                {
                                    SoundController.I.PlayButtonSound(SoundController.ButtonSound.Default);
                                    StartGoto(geoPoint.GeoPoint, null, 0f);
                                }
                                else
                                {
                                    SoundController.I.PlayButtonSound(SoundController.ButtonSound.Default);
                                    GUIController.I.ShowMessageBox("InstanceNotReachable", "OK", delegate
                                    {
                                    }, false, GUIController.CalculateScreenPoint(Globe.MyCamera, geoPoint.gameObject));

                                }
                            }
                            else
                            {
                                SoundController.I.PlayButtonSound(SoundController.ButtonSound.Default);
                                // Travels with zero delay; DoGoto still yields once before moving.
                                StartGoto(geoPoint.GeoPoint, null, 0f);
                            }
                        }
                    }
                }
            }
            else if (pVPOpponent != null)
            {
                SoundController.I.PlayButtonSound(SoundController.ButtonSound.Default);
                AttackOpponent(pVPOpponent);
            }
            else if (geoInstance != null)
            {
                GeoInstance entry = geoInstance.Entry;
                if (entry.IsReachable)
                {
                    SoundController.I.PlayButtonSound(SoundController.ButtonSound.Default);
                    global::InstanceWindow.Show(entry.Instance, entry.IsReachable);
                }
                else
                {
                    SoundController.I.PlayButtonSound(SoundController.ButtonSound.ResourceNotEnough);
                    GUIController.I.ShowMessageBox("InstanceNotReachable", "OK", delegate
                    {
                    }, false, GUIController.CalculateScreenPoint(Globe.MyCamera, geoInstance.gameObject));
                }
            }
            else if (selectedGeoPoint.IsForceOutPVPPoint)
            {
                var forceOut = ModelGame.I.Client.ForceOutPVP;
                // Force-out requires valid internet time. Without it a connection error shows, and
                // the rating window opens only when force-out is available.
                if (!ModelGame.I.InternetTime.IsValidDate)
                {
                    GUIController.I.ShowMessageBox("PVPConnectionError", "Close", () => { }, modal: true, cancelBtn: false);
                    return;
                }

                if (forceOut.IsAvailable.CurrentValue)
                {
                    WindowForceOutPVPRating.Show();
                }
            }
        }
        else
        {
            // Picks the marker under the touch and selects it only when it is on the camera-facing
            // side.
            GeoPointBase geoPointBase = Globe.PickGeoPoint(UICamera.currentTouch.pos, out _);
            if ((bool)geoPointBase && !Globe.TestBackPoint(geoPointBase))
            {
                SoundController.I.PlayButtonSound(SoundController.ButtonSound.Default);
                SelectGeoPoint(geoPointBase, false, false, 0.2f);
            }
        }
    }

    /// <summary>
    /// Rotates the globe by moving the front point in geo coordinates. It first removes the NGUI
    /// drag threshold from the initial delta, so the globe does not jump by the slack already
    /// consumed.
    /// </summary>
    internal void OnGlobeDrag(Vector2 delta)
    {
        if (UICamera.disableInput)
        {
            return;
        }
        if (!_spherePressed)
        {
            return;
        }
        if (!_dragStarted)
        {
            // For example, threshold 4 and delta (10,-2) become (6,0).
            Vector2 vector = new Vector2(Mathf.Max(Mathf.Abs(delta.x) - _dragThreshold, 0f), Mathf.Max(Mathf.Abs(delta.y) - _dragThreshold, 0f));
            delta.x = ((!(delta.x > 0f)) ? (0f - vector.x) : vector.x);
            delta.y = ((!(delta.y > 0f)) ? (0f - vector.y) : vector.y);
        }
        _dragStarted = true;
        // After a drag starts, NGUI decides whether the release still counts as a click from the
        // drag distance.
        UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

        Vector2 cp = Globe.VPToGeo(Globe.FrontRotationToVP())
         + new Vector2(-delta.x, delta.y) * GlobeDragSensitivity;
        Vector3 vector3 = Globe.GeoToVP(cp);
        Vector3 vector4 = Vector3.Normalize(vector3);
        // The angle from the up axis is clamped to 10..170 degrees so the view never reaches a
        // pole.
        float num = Mathf.Clamp(Mathf.Abs(Vector3.Angle(vector4, GlobeController.cUpVector)), 10f, 170f);
        // When clamped, the front point is rebuilt at exactly that angle around the axis
        // perpendicular to up and the drag direction, then scaled back to the sphere radius.
        if (Math.Abs(num - 10f) < 0.01f || Math.Abs(num - 170f) < 0.01f)
        {
            Vector3 axis = Vector3.Cross(GlobeController.cUpVector, vector4);
            vector4 = Quaternion.AngleAxis(num, axis) * GlobeController.cUpVector;
            vector3 = vector4 * Globe.Sphere.radius;
        }

        Quaternion rotation = Globe.VPToFrontRotation(vector3);
        Globe.SetRotation(rotation, true, 0.2f);

    }

    /// <summary>
    /// Multi-touch presses are ignored. A press during the snap countdown counts as a continuing
    /// drag and cancels the countdown.
    /// </summary>
    internal void OnGlobePress(bool isDown)
    {
        if (UICamera.disableInput) return;

        if (Input.touchCount > 1)
        {
            return;
        }

        _dragStarted |= _dragNearTime > 0f;
        _dragNearTime = 0f;

        if (isDown)
        {
            _spherePressed = Globe.PickSphere(UICamera.currentTouch.pos);
            // The stored threshold is NGUI's touch or mouse threshold minus 1, but never below 0.
            _dragThreshold = !UICamera.current.useTouch ? Mathf.Max(UICamera.current.mouseDragThreshold - 1f, 0f) : Mathf.Max(UICamera.current.touchDragThreshold - 1f, 0f);
        }
        else if (_dragStarted)
        {
            _dragStarted = false;
            // On release after a drag, the nearest front marker is selected only if it lies inside
            // the ring. Otherwise the cDragNearTime countdown starts, and Update snaps when it
            // ends.
            GeoPointBase nearestGeoPoint = Globe.GetNearestGeoPoint(true);
            if ((bool)nearestGeoPoint && TestPointInTarget(nearestGeoPoint))
            {
                SelectGeoPoint(nearestGeoPoint, false, false, 0.2f);
            }
            else
            {
                _dragNearTime = cDragNearTime;
            }
        }
    }

    /// <summary>
    /// Turns PVP request/response pairs into loaders and input locks. The _attacking flags keep
    /// each lock and unlock balanced, and unexpected pairs only log a warning.
    /// </summary>
    private void OnModelPVPResponse([NotNull] ModelPVPResponse msg)
    {
        switch (msg.EventType)
        {
            case ModelPVPResponse.EventTypeE.OpponentsRequest:
                Radar.ShowLoader(true);
                _opponentsRequestInputLock.Lock();
                break;
            case ModelPVPResponse.EventTypeE.OpponentsResponse:
                _opponentsRequestInputLock.Unlock();
                Radar.ShowLoader(false);
                Globe.Invalidate();
                InvalidateSelGeoPoint();
                break;
      
            case ModelPVPResponse.EventTypeE.AttackOpponentRequest:
                if (!_attacking1)
                {
                    _attacking1 = true;
                    ShowAttackLoading(true);
                    UICamera.LockInput();
                }
                else
                    Utils.LogWarning("AttackOpponentRequest when already attacking");
                break;
            case ModelPVPResponse.EventTypeE.AttackOpponentResponse:
                if (_attacking1)
                {
                    _attacking1 = false;
                    ShowAttackLoading(false);
                    UICamera.UnlockInput();
                }
                else
                    Utils.LogWarning("AttackOpponentResponse when not attacking");
                break;
            case ModelPVPResponse.EventTypeE.UserDataRequest:
                if (!_attacking2)
                {
                    _attacking2 = true;
                    ShowAttackLoading(true);
                    UICamera.LockInput();
                }
                else
                    Utils.LogWarning("UserDataRequest when already attacking");
                break;
            case ModelPVPResponse.EventTypeE.UserDataResponse:
                if (_attacking2)
                {
                    _attacking2 = false;
                    ShowAttackLoading(false);
                    UICamera.UnlockInput();
                    if (msg.Success)
                    {
                        string country = msg.UserCountry;
                        if (ModelGame.I.AuthServer.IsUid(msg.UserId))
                        {
                            // For ids that AuthServer.IsUid recognises, the viewer gets the
                            // configured proxy name, flag -1 and an empty country.
                            msg.UserData.Name = ModelGame.I.ServerData.SettingsPvpRating.ProxyOpponentName;
                            msg.UserData.FlagId = -1;
                            country = string.Empty;
                        }
                        Client.PVP.StartPVPInfoViewer(msg.UserData, msg.UserId, country);
                    }
                }
                else
                {
                    // A user-data response with no recorded request still hides the loader and
                    // unlocks input, then opens the viewer on success.
                    ShowAttackLoading(false);
                    UICamera.UnlockInput();
                    if (msg.Success)
                    {
                        Client.PVP.StartPVPInfoViewer(msg.UserData, msg.UserId, msg.UserCountry);
                    }
                }
                break;
            case ModelPVPResponse.EventTypeE.ConnectionChanged:
                Globe.Invalidate();
                InvalidateSelGeoPoint();
                break;
        }
        // Any message with Success false shows the connection error, except PlayerProxyPost.
        if (!msg.Success && msg.EventType != ModelPVPResponse.EventTypeE.PlayerProxyPost)
        {
            GUIController.I.ShowMessageBox("PVPConnectionError", "Close", () => { }, modal: true, cancelBtn: false);
        }
    }


    /// <summary>
    /// Each model event refreshes only the marker of the affected location. A location with no
    /// marker is skipped because InvalidateGeoPoint returns on null.
    /// </summary>
    private void OnLocationBuildingEvent([NotNull] LocationBuildingEvent msg)
    {
        InvalidateGeoPoint(Globe.GetGeoPoint(msg.Building.Location));
    }

    private void OnLocationSabotageEvent([NotNull] LocationSabotageEvent msg)
    {
        InvalidateGeoPoint(Globe.GetGeoPoint(msg.Building.Location));
    }

    private void OnLocationProduceResource([NotNull] LocationProduceResource msg)
    {
        InvalidateGeoPoint(Globe.GetGeoPoint(msg.Building.Location));
    }

    private void OnLocationAnomalyEvent([NotNull] LocationAnomalyEvent msg)
    {
        InvalidateGeoPoint(Globe.GetGeoPoint(msg.Location));
    }

    private void OnDominionEvent([NotNull] DominionEvent msg)
    {
        InvalidateGeoPoint(Globe.GetGeoPoint(msg.Model.Location));
    }

    private void OnOverlordEvent([NotNull] OverlordEvent msg)
    {
        InvalidateGeoPoint(Globe.GetGeoPoint(msg.Model.Location));
    }

    private void OnTraderEvent([NotNull] TraderEvent msg)
    {
        InvalidateGeoPoint(Globe.GetGeoPoint(msg.Model.Location));
    }

    /// <summary>
    /// Completing the force-out point rebuilds all markers but does not rebuild the open panel.
    /// </summary>
    private void OnPlayerEvent([NotNull] PlayerEvent msg)
    {
        if (msg.EventType == PlayerEvent.EventTypeE.ForceOutPVPPointComplete)
        {
            Globe.Invalidate();
        }
    }

    private void OnModelInstancesEvent([NotNull] ModelInstancesEvent msg)
    {
        InvalidateGeoPoint(Globe.GetGeoPoint(msg.Instance));
    }

    /// <summary>
    /// Only the Invalidate event type is handled; other globe events are ignored here.
    /// </summary>
    private void OnModelGlobeEvent([NotNull] ModelGlobeEvent msg)
    {
        switch (msg.EventType)
        {
            case ModelGlobeEvent.EventTypeE.Invalidate:
                Invalidate();
                break;
        }
    }

    /// <summary>
    /// Switches to the globe, then requests the goto. With no instance the request is dropped; a
    /// disabled instance stores it until OnEnable.
    /// </summary>
    internal static void Show([NotNull] ModelLocation location, string zoneName)
    {
        GameController.I.SwitchToGlobe();
        if (I != null)
        {
            I.GotoGeoPoint(location, 1f, zoneName);
        }
    }

    public static void Hide()
    {
        GameController.I.SwitchToLocation();
    }

    /// <summary>
    /// Selects the instance marker directly on GlobeController with a 1 s rotation. This bypasses
    /// SelectGeoPoint here, so this call does not rebuild the info panel.
    /// </summary>
    internal static void GotoInstance([NotNull] Evolution.GameModel.Instances.Instance instance)
    {
        GameController.I.SwitchToGlobe();
        GUIController.I.Back();
        if (I != null)
        {
            GeoInstancePoint geoPoint = I.Globe.GetGeoPoint(instance);
            I.Globe.SelectGeoPoint(geoPoint, false, 1f);
        }
    }
}
