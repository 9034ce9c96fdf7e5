/*
 * Shows one location as a clickable marker on the map and keeps it in step with the game model.
 * Init stores the location and calls RefreshIcon, or leaves a flag so OnEnable refreshes later
 * when the object is inactive. Sabotage and resource-production events for the same location also
 * call RefreshIcon. RefreshIcon picks one LocationState, then SetView sets the frame, icon, label,
 * boss counters and mining bars, and SetIndicators sets the side indicators and may widen the
 * collider. The chosen state is kept in _state, which OnClick reads to show a notice before it
 * moves the camera and travels to the location.
 */
using System;
using System.Linq;
using System.Collections;


using Assets.Plugins.Evolution.GUI.Location;

using UnityEngine;

using Evolution.GameModel;
using static Evolution.GameModel.ModelMap;
using static Evolution.GameModel.ModelLocation;

using Evolution.Util;
using Assets.Plugins.Evolution.Util;
using ServerData;

using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;

public class MapLocationPoint : MonoBehaviour
{
    /// <summary>
    /// Exposes the inherited collider as a BoxCollider. The cast throws if the attached collider is
    /// of another type. SetFrame and SetIndicators resize the collider through this property.
    /// </summary>
    new BoxCollider collider { get { return (BoxCollider)base.collider; } }
    /// <summary>
    /// One counter sprite per regular boss on the map. SetLocks enables the first max of them and
    /// gives the first dead of those the second BossCount sprite.
    /// </summary>
    public UISprite[] BossCounter;
    /// <summary>
    /// SetIndicators addresses these slots by index 0 to 3, each with the matching IndicatorNames
    /// entry, so the array needs at least four elements.
    /// </summary>
    public UISprite[] Indicators;

    public UISprite BossIco;
    public UISprite StatusIco;

    public UISprite Frame;
    public UISprite FramePointer;

    public UILabel Label;
    public UISlicedSprite LabelBg;

    public UISlider Bar1;
    public UISlider Bar2;

    public UISprite ResourceIcon;

    /// <summary>
    /// Base sprite name of this location's boss. RefreshIcon overwrites it from the boss bot's
    /// preview, and SetIco appends "_sepia" for the greyed variant. It keeps its previous value
    /// when no boss is found.
    /// </summary>
    private string _bossIcon = "not_found";

    /// <summary>
    /// Last state computed by RefreshIcon; OnClick uses it to decide whether to show a notice.
    /// </summary>
    private LocationState _state;

    /// <summary>
    /// Set when Init runs while the component or object is inactive, so that OnEnable performs the
    /// skipped refresh once.
    /// </summary>
    private bool _locationChanged;

    /// <summary>
    /// Index 0 marks a boss not counted as dead and index 1 a dead one (see SetLocks).
    /// </summary>
    private static readonly string[] BossCount = 
    {
        "ico_boss_red", 
        "ico_boss_green"
    };

    private static readonly string[] IndicatorNames = 
    {
        "indicator_altsearch",
        "indicator_anomaly",
        "indicator_search",
        "indicator_construct"
    };

    /// <summary>
    /// Step count given to both mining bars. SetView also keeps the bar value at one fifteenth or
    /// more, so at least one step is filled.
    /// </summary>
    private const int NumberOfSteps = 15;

    private string DebugTitle
    {
        get 
        {
            if (Location != null)
            {
                return Location.Title;
            }
            return "null";
        }
    }

    private Yarx.CompositeDisposable _subscriptions;

    internal ModelLocation Location { get; private set; }
    internal ModelBuilding Building { get; set; }

    #region Subscriptions

    /// <summary>
    /// Subscribes only while enabled, so a hidden marker ignores location events. Any refresh that
    /// Init deferred while the marker was inactive is applied here.
    /// </summary>
    private void OnEnable()
    {
        _subscriptions = new Yarx.CompositeDisposable();

        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationSabotageEvent>(OnLocationSabotageEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationProduceResource>(OnLocationProduceResource));

        if (_locationChanged)
        {
            _locationChanged = false;
            RefreshIcon();
        }
    }

    private void OnDisable()
    {
        // Stops pending TuneLabelBg coroutines and releases the event subscriptions, so no handler
        // runs on a disabled marker.
        StopAllCoroutines();
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    #endregion Subscriptions

    /// <summary>
    /// Binds the marker to a location and can be called while the marker is inactive; in that case
    /// the view is refreshed on the next OnEnable instead.
    /// </summary>
    internal void Init(ModelLocation modelLocation)
    {
        Location = modelLocation;

        // activeSelf checks only this object, not its parents.
        if (enabled && gameObject.activeSelf)
        {
            RefreshIcon();
        }
        else
        {
            _locationChanged = true;
        }
    }

    /// <summary>
    /// Both event handlers ignore events for buildings on other locations. Each refresh recomputes
    /// the whole state rather than patching it.
    /// </summary>
    private void OnLocationSabotageEvent(LocationSabotageEvent msg)
    {
        if (msg.Building.Location != Location)
        {
            return;
        }
        RefreshIcon();
    }

    private void OnLocationProduceResource(LocationProduceResource msg)
    {
        if (msg.Building.Location != Location)
        {
            return;
        }
        RefreshIcon();
    }

    #region Refreshes

    /// <summary>
    /// Rebuilds the state from scratch. Building is cleared first so a building from the previous
    /// state is never kept for the camera move in OnClick.
    /// </summary>
    private void RefreshIcon()
    {
        Building = null;

        if (Location == null)
        {
            return;
        }

        var bosses = Location.Map.BossesInfo;
        var loc = Location;

        var modelSabotage = loc.Builder.GetSabotageModel();
        var modelMining = loc.Builder.GetResMiningModel();

        // Stays as the result when the player is below the level restriction or no boss group is
        // found.
        var state = LocationState.LevelRestricted;

        var bossesDead = 0;
        var totalBosses = 0;

        var stop = false;

        // The order of the checks sets the priority on terraformed locations: a captured sabotage
        // building first, then a mining building with enough stock, then a main base, then plain
        // terraformed.
        if (loc.IsTerraformed && modelSabotage != null && modelSabotage.Captured)
        {
            state = LocationState.Sabotage;
            Building = modelSabotage.Model;
        }
        else if (loc.IsTerraformed && modelMining != null && modelMining.ResItem != null && modelMining.ResFullness >= ModelGame.I.ServerData.Settings.MapResourcesIndicator / 100.0f && modelMining.ResAmount >= 1)
        {
            // Mining needs a resource item, at least one unit, and fullness at or above the server
            // setting read as a percent. For example, a setting of 30 gives a threshold of 0.3, so
            // a fullness of 0.25 falls through to the terraformed branches.
            state = LocationState.MineResource;
            Building = modelMining.Model;
        }
        else if (loc.IsTerraformed)
        {
            state = LocationState.Terraformed;
            // If a main building exists, the state becomes TerraformedMainBase and Building points
            // at that building.
            Building = loc.Builder.GetBuilding(BuildingType.Main);

            if (Building != null)
            {
                state = LocationState.TerraformedMainBase;
            }
        }
        else
        {
            // A location that is not terraformed needs a boss unit group. Without one, an error is
            // logged and the state stays LevelRestricted.
            var unitGroup = loc.UnitGroups.Find(x => x.IsBoss);
            if (unitGroup == null)
            {
                Debug.LogError("[FUCKUP] -- there is no boss @ location " + loc.ToString());
                stop = true;
            }

            if (!stop)
            {
                var bossInGroup = Utils.Find(unitGroup.UnitsGroup.GroupId.Bots, x => x.Type == UnitInGroup.TypeE.Boss);
                if (bossInGroup != null)
                {
                    // The boss icon is taken before the level check, so the LevelRestricted view
                    // also shows this boss, in its sepia form.
                    _bossIcon = bossInGroup.Bot.Preview.GetIconNameFromGarbage();
                }

                // Players below the location's level restriction keep LevelRestricted whatever the
                // boss status is.
                if (ModelGame.I.Player.Level.CurrentValue >= loc.LevelRestriction)
                {
                    var bossKilled = unitGroup.IsDead;

                    var megabossActive = loc.IsSuperboss;

                    if (bossKilled)
                    {
                        state = LocationState.BossKilled;
                    }
                    else if (megabossActive)
                    {
                        var allBosses = bosses.ToArray();

                        state = LocationState.MegaBossAlive;

                        // Counts the map's regular bosses, skipping superboss locations, and how
                        // many of them are dead. These counts drive the boss counters.
                        foreach (var boss in allBosses)
                        {
                            if (!boss.Location.IsSuperboss)
                            {
                                totalBosses++;
                                if (boss.IsDead)
                                {
                                    bossesDead++;
                                }
                            }
                        }

                        // Example: 3 regular bosses with 2 dead stays MegaBossAlive, with two of
                        // the three counters marked; with all 3 dead the state becomes
                        // MegaBossAliveAlone. A map with no regular bosses gives 0 == 0 and goes
                        // straight to MegaBossAliveAlone.
                        if (bossesDead == totalBosses)
                        {
                            state = LocationState.MegaBossAliveAlone;
                        }
                    }
                    else
                    {
                        state = LocationState.BossAlive;
                    }
                }
            }
        }

        // SetView runs before SetIndicators because SetIndicators may widen the collider that
        // SetFrame resets.
        SetView(state, loc, bossesDead, totalBosses);
        SetIndicators(state);

        _state = state;
    }

    #endregion Refreshes

    #region Views

    /// <summary>
    /// Visual states of the marker. SetView maps each one to a frame colour, an icon and a label,
    /// and any value without a case throws.
    /// </summary>
    private enum LocationState
    {
        LevelRestricted = 0,
        BossAlive = 10,
        BossKilled = 20,
        Terraformed = 30,
        TerraformedMainBase = 40,
        MegaBossAlive = 50,
        MegaBossAliveAlone = 60,
        Sabotage = 70,
        MineResource = 80,
    }

    /// <summary>
    /// Resets the mining bars and counters first so nothing from a previous state remains. For
    /// states other than the megaboss ones, dead and max arrive as 0, so SetLocks hides every
    /// counter.
    /// </summary>
    private void SetView(LocationState state, ModelLocation modelLocation, int dead, int max)
    {
        ShowOrHideMineBars(false);
        SetLocks(dead, max);

        switch (state)
        {
            case LocationState.MineResource:
                {
                    SetFrame("green");
                    SetLabel("none");
                    // The empty icon name hides both the boss and status icons; the resource icon
                    // is shown in their place.
                    SetIco(string.Empty);

                    var modelResMining = Location.Builder.GetResMiningModel();

                    Bar1.numberOfSteps = MapLocationPoint.NumberOfSteps;
                    Bar2.numberOfSteps = MapLocationPoint.NumberOfSteps;

                    ShowOrHideMineBars(true);

                    // Example: a fullness of 0.02 becomes 1/15 ≈ 0.067, so one of the fifteen
                    // steps is still filled. A fullness of 0.5 is kept as it is.
                    var val = Mathf.Max(modelResMining.ResFullness, 1 / 15.0f);
                    Bar1.sliderValue = Bar2.sliderValue = val;

                    var resIcoName = ItemTypeToIcons.TypeToIcoName_64x68(modelResMining.ResItem.Type);
                    ResourceIcon.spriteName = resIcoName;
                    break;
                }

            case LocationState.Sabotage:
                {
                    SetFrame("red");
                    SetIco("red");
                    SetLabel("none");
                }
                break;
            case LocationState.LevelRestricted:
                {
                    SetFrame("olive");
                    SetIco("boss_sepia");
                    SetLabel("level", modelLocation.LevelRestriction);
                }
                break;
            case LocationState.BossAlive:
                {
                    SetFrame("orange");
                    SetIco("boss");
                    SetLabel("none");
                }
                break;
            case LocationState.BossKilled:
                {
                    SetFrame("orange");
                    SetIco("exclamation");
                    SetLabel("none");
                }
                break;
            case LocationState.Terraformed:
                {
                    SetFrame("green");
                    SetIco("flag");
                    SetLabel("none");
                }
                break;
            case LocationState.TerraformedMainBase:
                {
                    SetFrame("green");
                    SetIco("base");
                    SetLabel("none");
                }
                break;


            // Both megaboss states use the big frame and icon. The boss is shown in colour, with
            // its counters hidden, only when every regular boss is dead. Otherwise it is shown in
            // sepia, with the counters visible.
            case LocationState.MegaBossAlive:
            case LocationState.MegaBossAliveAlone:

                {
                    var active = state == LocationState.MegaBossAliveAlone;

                    SetFrame(active ? "orange" : "olive", true);
                    SetIco(active ? "boss" : "boss_sepia", true);
                    SetLabel("boss");
                    if (active)
                    {
                        SetLocks(0, 0);
                    }
                }
                break;

            default:
                throw new ArgumentOutOfRangeException("state");
        }
    }

    /// <summary>
    /// Hiding also sets both bars to zero, so a later show starts only from the newly set value.
    /// </summary>
    private void ShowOrHideMineBars(bool show)
    {
        if (!show)
        {
            Bar1.sliderValue = 0;
            Bar2.sliderValue = 0;
        }

        Bar1.gameObject.ShowWidgetsRecursively(show);
        Bar2.gameObject.ShowWidgetsRecursively(show);

        ResourceIcon.enabled = show;
    }

    private void SetIndicators(LocationState state)
    {
        // Indicators appear only in these five states; megaboss, main base and level-restricted
        // markers hide all of them.
        var showIndicators =
            state == LocationState.MineResource ||
            state == LocationState.Sabotage ||
            state == LocationState.Terraformed ||
            state == LocationState.BossKilled ||
            state == LocationState.BossAlive;

        if (showIndicators)
        {
            // The search indicator is hidden while a boss is alive, and the build indicator
            // appears only on a plain terraformed location.
            var showSearch = Location.IsSearchPointAvailable && state != LocationState.BossAlive;
            var showAltSearch = Location.IsSearchPointClosed;
            var showBuild = Location.IsBuildingAvailable && state == LocationState.Terraformed;
            var showAnomaly = Location.IsAnomalyAvailable;

            Indicators[0].enabled = showAltSearch;
            Indicators[0].spriteName = IndicatorNames[0];

            Indicators[1].enabled = showAnomaly;
            Indicators[1].spriteName = IndicatorNames[1];

            Indicators[2].enabled = showSearch;
            Indicators[2].spriteName = IndicatorNames[2];

            Indicators[3].enabled = showBuild;
            Indicators[3].spriteName = IndicatorNames[3];

            // Any visible indicator widens the collider from 126 to 246 so the indicators are
            // clickable as part of the marker. The height of 96 matches SetFrame's small size. In
            // states without indicators, the collider keeps the size that SetFrame set.
            if (showAltSearch || showBuild || showSearch || showAnomaly)
            {
                collider.size = new Vector3(246, 96, 1);
            }
            else
            {
                collider.size = new Vector3(126, 96, 1);
            }
        }
        else
        {
            foreach (var indi in Indicators)
            {
                indi.enabled = false;
            }
        }
    }

    /// <summary>
    /// Waits one frame before measuring, so the measurement runs after the text was set in the same
    /// frame. The background is then sized to the label width plus 16. Example: a relativeSize.x of
    /// 3.5 with a scale of 20 gives 70, so the background width is 86.
    /// </summary>
    private IEnumerator TuneLabelBg()
    {
        yield return null;

        var w = Label.relativeSize.x * Label.transform.localScale.x;
        LabelBg.transform.localScale = new Vector3(w.RoundToInt() + 16, LabelBg.transform.localScale.y, 1);
        LabelBg.MakePixelPerfect();
    }

    /// <summary>
    /// Label names other than these three leave Label and LabelBg unchanged.
    /// </summary>
    private void SetLabel(string labelName, int levelRestriction = 0)
    {
        switch (labelName)
        {
            case "none":
                Label.enabled = false;
                LabelBg.enabled = false;
                break;
            case "boss":
                Label.enabled = true;
                Label.text = ModelGame.I.ServerData.GetPhrase("Boss");
                LabelBg.enabled = true;
                StartCoroutine(TuneLabelBg());
                break;
            case "level":
                Label.enabled = true;
                // The level label reads as the level number followed by the UI_LEVEL phrase.
                Label.text = string.Format("{0} {1}", levelRestriction, ModelGame.I.ServerData.GetPhrase("UI_LEVEL"));
                LabelBg.enabled = true;
                StartCoroutine(TuneLabelBg());
                break;
        }
    }

    /// <summary>
    /// A max of 0 hides every counter. Otherwise counter i is shown when i &lt; max and uses
    /// BossCount[1] when i &lt; dead. For example, dead 2 and max 3 show counters 0 and 1 with the
    /// second sprite and counter 2 with the first, and hide the rest.
    /// </summary>
    private void SetLocks(int dead, int max)
    {
        if (max == 0)
        {
            foreach (var lockSpr in BossCounter)
            {
                lockSpr.enabled = false;
            }
        }
        else
        {
            for (var i = 0; i < BossCounter.Length; ++i)
            {
                var lockSpr = BossCounter[i];
                lockSpr.spriteName = i >= dead ? BossCount[0] : BossCount[1];
                lockSpr.enabled = i < max;
            }
        }
    }

    /// <summary>
    /// "boss" and "boss_sepia" show the boss sprite built from _bossIcon, and the empty string
    /// hides both icons. Any other name shows the status sprite "ico_" plus that name.
    /// </summary>
    private void SetIco(string iconName, bool big = false)
    {
        switch (iconName)
        {
            case "boss_sepia":
            case "boss":
                BossIco.enabled = true;
                StatusIco.enabled = false;
                var prefix = iconName == "boss_sepia" ? "_sepia" : string.Empty;
                var newSpriteName = _bossIcon + prefix;
                BossIco.spriteName = newSpriteName;
                BossIco.color = Color.white;

                if (big)
                {
                    BossIco.MakePixelPerfect();
                }
                else
                {
                    // The small icon size is fixed here, overriding the 108 by 80 scale that
                    // SetFrame has just applied.
                    BossIco.transform.localScale = new Vector3(104, 78, 1);
                }
                break;
            case "":
                BossIco.enabled = false;
                StatusIco.enabled = false;
                break;
            default:
                BossIco.enabled = false;
                StatusIco.enabled = true;

                StatusIco.spriteName = D.Fmt("ico_{0}", iconName);
                StatusIco.MakePixelPerfect();
                break;
        }
    }

    /// <summary>
    /// Called before SetIco in every SetView case. It resets BossIco.spriteName to the plain boss
    /// icon, which SetIco may then replace with the sepia variant. Small frames use a 126 by 96
    /// collider centred 80 up, and big frames a 200 by 160 collider centred 108 up.
    /// </summary>
    private void SetFrame(string color, bool big = false)
    {
        BossIco.spriteName = _bossIcon;
        FramePointer.spriteName = D.Fmt("frame_pointer_{0}", color);
        FramePointer.MakePixelPerfect();

        if (!big)
        {
            Frame.spriteName = D.Fmt("frame_{0}", color);
            Frame.MakePixelPerfect();
            BossIco.transform.localScale = new Vector3(108, 80);

            collider.center = new Vector3(0.0f, 80.0f, 0.0f);
            collider.size = new Vector3(126, 96, 1);
        }
        else
        {
            Frame.spriteName = D.Fmt("frame_{0}_big", color);
            Frame.MakePixelPerfect();

            BossIco.MakePixelPerfect();
            collider.center = new Vector3(0.0f, 108, 0.0f);
            collider.size = new Vector3(200, 160, 1);
        }
    }

    #endregion Views

    /// <summary>
    /// Notices for MegaBossAlive and LevelRestricted are shown at the marker's screen point.
    /// Handling then continues to the availability check.
    /// </summary>
    private void OnClick()
    {
        if (_state == LocationState.MegaBossAlive)
        {
            var point = GUIController.CalculateScreenPoint(gameObject);
            GUIController.I.ShowMessageBox("MegaBossLocked", "Continue", () => {}, false, point);
        }
        else if (_state == LocationState.LevelRestricted)
        {
            var point = GUIController.CalculateScreenPoint(gameObject);
            GUIController.I.ShowMessageBox("LocationLevelRestricted", "Continue", () => {}, false, point);
        }

        // An unavailable location stops here, after any notice has been shown.
        if (!Location.IsAvailable)
        {
            return;
        }

        // Building is whatever RefreshIcon last chose (a sabotage, mining or main building). The
        // camera is moved to it before travelling.
        if (Building != null)
        {
            var buildingPos = LocationMapController.I.GetBuildingPos(Building);
            LocationMapController.I.MoveCamera(buildingPos, false);
        }

        // Travels to another location, or switches the view to this one if it is already the
        // current location.
        if (ModelGame.I.CurrentLocation != Location)
        {
            ModelGame.I.GoTo(Location);
        }
        else
        {
            GameController.I.SwitchToLocation();
        }
    }
}
