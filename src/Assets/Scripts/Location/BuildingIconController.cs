/*
 * Draws the floating label above one location building and keeps its status badges current. Init
 * binds a ModelBuilding and runs Invalidate, which sizes and places the label, picks the
 * background sprite and positions the badge groups. UpdateStateIcon then works out broken,
 * captured and mining flags and passes them to the warning, mine and unit badge updaters in that
 * order. While enabled, the component listens on CommandsStreams.Main and reacts to building
 * messages only when they carry its own building. Update refreshes the countdown and the badges
 * each frame while a timer is shown, and clicks open the building screen through
 * LocationMapController.
 */
using System;
using System.Linq;
using Assets.Plugins;
using UnityEngine;
using Assets.Plugins.Evolution.GUI.Location;
using Assets.Plugins.Evolution.Util;
using Assets.Plugins.TiledLocation;
using Evolution.Protocols.Locations;
using Evolution.GameModel;
using Evolution.GameModel.Technologies;
using Yarx;

public class BuildingIconController : MonoBehaviour
{
    private const string GUIPath = "GUI/Location/";
    /// <summary>
    /// The building this icon mirrors. It stays null until Init runs, and Invalidate, Update and
    /// the badge refresh in OnEnable all skip their work while it is null.
    /// </summary>
    private ModelBuilding _building;
    /// <summary>
    /// Box that unit icons and photos are stretched to fit. Awake sets it once.
    /// </summary>
    private Vector3 _unitIconBox;
    /// <summary>
    /// Event-stream subscriptions. They are rebuilt in every OnEnable and disposed in OnDisable, so
    /// a disabled icon ignores building events.
    /// </summary>
    CompositeDisposable _subscription;
    /// <summary>
    /// Embassy gift-flag subscription. Unlike _subscription, it lives from creation until OnDestroy
    /// and survives disable and enable.
    /// </summary>
    CompositeDisposable _embassySubscription;
    public Transform IconRoot;
    public Transform MarkerRoot;
    public UILabel Label;
    public UISlicedSprite BackSprite;
    public BoxCollider BoxCollider;
    public UISprite BuildIconSptite;
    public GameObject AchtungGroup;
    public UISprite WarningIcon;
    public Transform WarningIndicatorRoot;
    public UISlider WarningBar;
    public UILabel WarningLabel;
    public GameObject MineGroup;
    public Transform MineIndicator;
    public UIFilledSprite MineProgress;
    public UISprite MineProgressBg;
    public UISprite MineIcon;
    public Transform UnitRoot;
    public UISlider UnitProgress;
    public UISprite UnitIcon;
    public UILabel UnitTime;
    public UITexture Photo;
    public UISprite UnitFrame;
    public UISprite UnitArrow;
    public Transform UnitFrameRoot;
    public UIAtlas UnitAtlas;
    public UIAtlas ItemsAtlas;
    public UIAtlas LocAtlas;
    public UIAtlas IconAtlas;
    public Transform EmbassyGroup;
    public UILabel EmbassyLabel;

    /// <summary>
    /// Last seen validity of internet time. Starting at true means the first Update without valid
    /// time flips it and redraws the badges into their offline look.
    /// </summary>
    private bool _hasLiveTime = true;

    internal ModelBuilding Building
    {
        get { return _building; }
    }

    /// <summary>
    /// Renders at once, then hooks the embassy gift flag. Start also calls
    /// InitEmbassySubscriptions, and the null check there keeps a single subscription whichever
    /// call runs first.
    /// </summary>
    internal void Init(ModelBuilding building)
    {
        _building = building;
        Invalidate();
        InitEmbassySubscriptions();
    }

    #region MonoBehaviour
    void Awake()
    {
        _unitIconBox = new Vector3(90f, 70f, 1f);
    }

    void Start()
    {
        InitEmbassySubscriptions();
    }

    void InitEmbassySubscriptions()
    {
        var embassy = _building as ModelBuildingEmbassy;
        // Non-embassy buildings get no subscription, and a second call does nothing once the
        // subscription exists.
        if (_embassySubscription == null && embassy != null)
        {
            _embassySubscription = new CompositeDisposable();
            _embassySubscription.Add(embassy.IsShowGiftsIcon.Subscribe(OnEmbassyIsShowGiftsIcon));
        }
    }

    void OnEnable()
    {
        _subscription = new CompositeDisposable();
        // Twelve subscriptions are made here. GUISwitch is the only one not filtered by building
        // inside its handler.
        _subscription.Add(CommandsStreams.Main.Subscribe<LocationBuildingEvent>(OnBuildingChange));
        _subscription.Add(CommandsStreams.Main.Subscribe<LocationProduceResource>(OnLocationProduceResource));
        _subscription.Add(CommandsStreams.Main.Subscribe<LocationSabotageEvent>(OnLocationSabotageEvent));
        _subscription.Add(CommandsStreams.Main.Subscribe<MineCollectResources>(OnMineCollectResources));
        _subscription.Add(CommandsStreams.Main.Subscribe<BuildingPolygonEvent>(OnBuildingPolygonEvent));
        _subscription.Add(CommandsStreams.Main.Subscribe<BuildingWorkshopEvent>(OnBuildingWorkshopEvent));
        _subscription.Add(CommandsStreams.Main.Subscribe<BuildingLaboratoryEvent>(OnBuildingLaboratoryEvent));
        _subscription.Add(CommandsStreams.Main.Subscribe<BuildingFactoryEvent>(OnBuildingFactoryEvent));
        _subscription.Add(CommandsStreams.Main.Subscribe<LocationZrkEvent>(OnLocationZrkEvent));
        _subscription.Add(CommandsStreams.Main.Subscribe<BuildingSupplyEvent>(OnBuildingSupplyEvent));
        _subscription.Add(CommandsStreams.Main.Subscribe<BuildingRadarEvent>(OnBuildingRadarEvent));
        _subscription.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));

        // With no building bound yet, the embassy group is simply hidden. With one, the group
        // stays visible only for an embassy in Normal state, and the badges are refreshed from the
        // current model.
        if (_building != null)
        {
            if (_building.BuildingType != BuildingType.Embassy || _building.State != ModelBuilding.StateE.Normal)
            {
                EmbassyGroup.gameObject.SetActiveRecursively(false);
            }

            UpdateStateIcon();
        }
        else
        {
            EmbassyGroup.gameObject.SetActiveRecursively(false);
        }

        // The embassy caption is reloaded from the server phrases on every enable.
        EmbassyLabel.text = ModelGame.I.ServerData.GetPhrase("EmbassyIconLabel");
    }

    void OnGUISwitch(GUISwitch msg)
    {
        // Only a switch from the globe back to the location re-runs Invalidate, which recomputes
        // title, size and map position. Other GUI switches are ignored.
        if (msg.Next == GUIType.Location && msg.Current == GUIType.Globe)
        {
            Invalidate();
        }
    }

    void UpdateEmbassyIsShowGiftsIcon()
    {
        if (EmbassyGroup != null)
        {
            var embassy = _building as ModelBuildingEmbassy;
            // The gift badge needs all three conditions: the building is an embassy, it is in
            // Normal state, and its IsShowGiftsIcon flag is currently true. Otherwise the whole
            // group is hidden.
            bool isShowGiftsIcon = embassy != null &&
                                   embassy.State == ModelBuilding.StateE.Normal &&
                                   embassy.IsShowGiftsIcon.CurrentValue;

            EmbassyGroup.gameObject.SetActiveRecursively(isShowGiftsIcon);

            if (isShowGiftsIcon)
            {
                NewsInProfile newsInProfile = EmbassyGroup.GetComponentInChildren<NewsInProfile>();
                if (newsInProfile != null) newsInProfile.StartAnim(true);
            }
        }
    }

    /// <summary>
    /// The pushed value is ignored. UpdateEmbassyIsShowGiftsIcon rereads the flag together with the
    /// building state.
    /// </summary>
    void OnEmbassyIsShowGiftsIcon(bool isShowGiftsIcon)
    {
        UpdateEmbassyIsShowGiftsIcon();
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscription);
    }

    void OnDestroy()
    {
        // OnDisable has normally released _subscription already; the embassy subscription is
        // released only here.
        Utils.DisposeAndSetNull(ref _embassySubscription);
        Utils.DisposeAndSetNull(ref _subscription);
    }

    #endregion

    void Invalidate()
    {
        if (null == _building) return;
        
        Label.text = _building.Title;
        // Label width in local units is the printed text width times the label's x scale, floored
        // at 110, and the background is 20 wider. Example: a printed width of 80 at scale 1
        // becomes 110, giving a background 130 wide. The icon's x is then screenPos.x - 65,
        // shifted left by half the background width and rounded to whole units.
        float size = Label.font.CalculatePrintedSize(Label.text, true, UIFont.SymbolStyle.Colored).x * Label.transform.localScale.x;
        if (size < 110f) size = 110f;
        BackSprite.transform.localScale = new Vector3(size + 20f, BackSprite.transform.localScale.y, BackSprite.transform.localScale.z);
        // The click collider copies the background's scale, so the clickable area grows with the
        // title.
        BoxCollider.size = BackSprite.transform.localScale;
        BoxCollider.center = new Vector3(0f, BoxCollider.center.y, BoxCollider.center.z);
        Vector2 screenPos = LocationMapController.I.GetBuildingPos(MaskSpaceModel.Location, _building);
        transform.localPosition = MathUtil.RoundToInt(new Vector3(screenPos.x - BackSprite.transform.localScale.x / 2f, screenPos.y, 0));

        //цвета фонов
        Utils.SetSprite(BackSprite, "building_label_green");
        if (_building.BuildingType != BuildingType.InDevelopment && _building.CanBeConstructed(false))
        {
            if (_building.NeededBuilding != null ||
                !ModelGame.I.CurrentLocation.IsTerraformed ||
                _building.PlayerLevel > ModelGame.I.Player.Level.CurrentValue)
            {
                Utils.SetSprite(BackSprite, "building_label_olive");
            }
            else
                if (!_building.IsBuildProcess) Utils.SetSprite(BackSprite, "building_label_green");
        }
        if (_building.BuildingType == BuildingType.InDevelopment)
        {
            Utils.SetSprite(BackSprite, "building_label_olive");
        }

        // During a build the build icon is shown, and Update keeps rewriting the label as a
        // countdown laid out by AdjustStateIcon. Otherwise the label is moved back to x = 0.
        if (_building.IsBuildProcess)
        {
            BuildIconSptite.enabled = true;
            Utils.SetSprite(BuildIconSptite, "BuildIcon");
            Utils.SetSprite(BackSprite, "building_label_olive");
        }
        else
        {
            BuildIconSptite.enabled = false;
            Label.transform.localPosition = new Vector3(0f, Label.transform.localPosition.y, Label.transform.localPosition.z);
        }

        // Turel and Radar show their marker only while in the build process. Every other type
        // always keeps its marker.
        if (_building.BuildingType == BuildingType.Turel || _building.BuildingType == BuildingType.Radar)
        {
            if (_building.State != ModelBuilding.StateE.InBuildProcess)
                MarkerRoot.gameObject.SetActive(false);
            else
                MarkerRoot.gameObject.SetActive(true);
        }
        else
            MarkerRoot.gameObject.SetActive(true);

        UpdateStateIcon();

        // Per-type shift applied to the mine, unit and warning groups alike. Types not listed,
        // Embassy included, keep zero, and the Embassy case refreshes the gift badge instead.
        Vector3 halfIconsOffset = Vector3.zero;
        switch (_building.BuildingType)
        {
            case BuildingType.Supply:
                halfIconsOffset = new Vector3(35, 0, 0);
                break;
            case BuildingType.Laboratory:
                halfIconsOffset = new Vector3(-28, 63, 0);
                break;
            case BuildingType.MineMagmatit:
                halfIconsOffset = new Vector3(0, 43, 0);
                break;
            case BuildingType.Factory:
                halfIconsOffset = new Vector3(-50, 22, 0);
                break;
            case BuildingType.Radar:
                halfIconsOffset = new Vector3(-111, 161, 0);
                break;
            case BuildingType.Embassy:
                UpdateEmbassyIsShowGiftsIcon();
                break;
            case BuildingType.AnalyticalCenter:
                halfIconsOffset = new Vector3(-28, 63, 0);
                break;
        }

        MineGroup.transform.localPosition = halfIconsOffset;
        UnitRoot.transform.localPosition = halfIconsOffset;
        AchtungGroup.transform.localPosition = halfIconsOffset;
    }

    void AdjustStateIcon()
    {
        // Lays out the countdown with the build icon on its left. Width is the printed text width,
        // raised to at least 125 plus the build icon's x scale. Example: with an icon scale of 30
        // and text width 100, size becomes 155. spriteX is then -77.5 + 10 = -67.5, and the label
        // x is -67.5 + 30 + 50 + 5 = 17.5. Unlike Invalidate, it adds no 20 margin and does not
        // move the whole icon.
        float size = Label.font.CalculatePrintedSize(Label.text, true, UIFont.SymbolStyle.Colored).x * Label.transform.localScale.x;
        float textSize = size;
        if (size < 125f + BuildIconSptite.transform.localScale.x)
            size = 125f + BuildIconSptite.transform.localScale.x;
        BackSprite.transform.localScale = new Vector3(size, BackSprite.transform.localScale.y, BackSprite.transform.localScale.z);

        float spriteX = -size * 0.5f + 10;
        BuildIconSptite.transform.localPosition = new Vector3(spriteX, BuildIconSptite.transform.localPosition.y, BuildIconSptite.transform.localPosition.z);
        Label.transform.localPosition = new Vector3(spriteX + BuildIconSptite.transform.localScale.x + textSize * 0.5f + 5, Label.transform.localPosition.y, Label.transform.localPosition.z);
        BoxCollider.size = BackSprite.transform.localScale;
    }

    void Update()
    {
        if (null == _building) return;

        // While building, the label shows the countdown instead of the title. Invalidate is what
        // puts the title back.
        if (_building.IsBuildProcess)
        {
            // Remaining build seconds become hh:mm:ss using total hours, so a countdown longer
            // than a day keeps counting hours: 90061 s gives 25:01:01.
            TimeSpan timer = new TimeSpan(0, 0, Assets.Plugins.TimeEvents.Main.TimeToEndInSec(_building.BuildTimer));
            Label.text = ((int)timer.TotalHours).ToString("D2") + ":" + timer.Minutes.ToString("D2") + ":" + timer.Seconds.ToString("D2");
            // Layout is redone every frame because the countdown text, and so its width, changes.
            AdjustStateIcon();
        }

        // Badges are redrawn when internet-time validity changes. Otherwise they are redrawn every
        // frame while the unit badge is showing or the building is under repair, since those
        // badges show running timers.
        bool hasLiveTime = ModelGame.I.InternetTime != null && ModelGame.I.InternetTime.IsValidDate;
        if (_hasLiveTime != hasLiveTime)
        {
            _hasLiveTime = hasLiveTime;
            UpdateStateIcon();
        }
        else if (UnitRoot.gameObject.activeSelf)
        {
            UpdateStateIcon();
        }
        else if(_building.IsRepairState)
        {
            UpdateStateIcon();
        }
    }

    void UpdateWarningIcon(bool brocken, bool captured, bool resMine)
    {
        // Captured takes precedence over broken, and the group is hidden when neither holds. Only
        // a broken building under repair shows the bar and countdown. The bar is 1 minus repair
        // progress: a RepairTimer.Progress01 of 0.25 shows 0.75.
        AchtungGroup.gameObject.SetActive(captured || brocken);
        if (captured)
        {
            Utils.SetSprite(WarningIcon, "sabotagePic");
            WarningIndicatorRoot.gameObject.SetActive(false);
        }
        else if (brocken)
        {
            Utils.SetSprite(WarningIcon, "brocken");
            WarningIndicatorRoot.gameObject.SetActive(_building.IsRepairState);
            if (_building.IsRepairState)
            {
                WarningBar.sliderValue = 1f - _building.RepairTimer.Progress01;
                TimeSpan intervalTimer = _building.RepairTimer.TimeLeft;
                WarningLabel.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)intervalTimer.TotalHours, intervalTimer.Minutes, intervalTimer.Seconds);
            }
        }
    }

    void UpdateMineIcon(bool brocken, bool captured, bool resMine)
    {
        // The group is visible only for a mining building that is neither broken nor captured,
        // though its contents are still updated while hidden. Without valid internet time, an
        // offline sprite from LocAtlas replaces the indicator. With at least one unit mined, the
        // radial indicator shows the amount against capacity; below one unit, the icon is hidden.
        MineGroup.gameObject.SetActive(!brocken && !captured && resMine);
        if (resMine)
        {
            var hasResources = _building.ResMining.ResAmount >= 1f;
            if (!_hasLiveTime)
            {
                MineIndicator.gameObject.SetActive(false);
                MineIcon.enabled = true;
                MineIcon.atlas = LocAtlas;
                Utils.SetSprite(MineIcon, "netStateOff");
            }
            else if (hasResources)
            {
                MineIcon.enabled = true;
                MineIcon.atlas = IconAtlas;
                MineIndicator.gameObject.SetActive(true);
                // MineProgress is passed both as the fill and as the foreground, so the limit
                // colour lands on the filled sprite itself.
                SetRadialIndicator(MineIcon, MineProgress, MineProgress, MineProgressBg, _building.ResMining.ResItem, true, _building.ResMining.ResAmount, _building.ResMining.ResCapacity);
            }
            else
            {
                MineIndicator.gameObject.SetActive(false);
                MineIcon.enabled = false;                
            }
        }
    }

    private void SetUnitIcon(UIAtlas iconAtlas, string icon, float part, string iconLabel, Texture2D photo = null, bool frameOrange = false)
    {
        // An empty icon name hides UnitIcon instead of setting a sprite, which lets callers fill
        // it themselves afterwards. A null photo hides the Photo texture. The orange frame and
        // arrow are used only when frameOrange is set; otherwise they are green.
        UnitRoot.gameObject.SetActive(true);
        UnitIcon.enabled = icon != string.Empty;
        if (icon != string.Empty)
        {
            UnitIcon.atlas = iconAtlas;
            Utils.SetSprite(UnitIcon, icon);
        }
        Photo.enabled = photo != null;
        if (photo != null)
        {
            Photo.mainTexture = photo;
            Utils.StretchTexture(Photo, _unitIconBox, false, true);
        }
        Utils.StretchSprite(UnitIcon, _unitIconBox);

        UnitTime.text = iconLabel;
        UnitProgress.sliderValue = part;

        if (frameOrange)
        {
            Utils.SetSprite(UnitFrame, "frame_orange");
            Utils.SetSprite(UnitArrow, "arrow_orange");
        }
        else
        {
            Utils.SetSprite(UnitFrame, "frame_green");
            Utils.SetSprite(UnitArrow, "arrow_green");
        }
    }

    void UpdateUnitIcon(bool brocken, bool captured, bool resMine)
    {
        // Drawn only for a Normal building that is not broken, captured or mining. Every branch
        // that shows something returns early, and any case that falls out of the switch reaches
        // the last line and hides UnitRoot.
        if (!brocken && !captured && !resMine && _building.IsNormal)
        {
            // Zrk without valid internet time, and a Radar that cannot interact with the user,
            // both show the offline sprite with the frame hidden. The general branch below
            // re-enables the frame.
            if (!_hasLiveTime && _building.BuildingType == BuildingType.Zrk)
            {
                UnitRoot.gameObject.SetActive(true);
                UnitFrameRoot.gameObject.SetActive(false);
                UnitIcon.atlas = LocAtlas;
                Utils.SetSprite(UnitIcon, "netStateOff");
                return;
            }
            else
            if (_building.BuildingType == BuildingType.Radar && !((ModelBuildingRadar)_building).IsCanInteractWithUser)
            {
                UnitRoot.gameObject.SetActive(true);
                UnitFrameRoot.gameObject.SetActive(false);
                UnitIcon.atlas = LocAtlas;
                Utils.SetSprite(UnitIcon, "netStateOff");
                return;
            }
            else
            {
                UnitFrameRoot.gameObject.SetActive(true);
                switch (_building.BuildingType)
                {
                    case BuildingType.Polygon:
                        ModelBuildingPolygon polygon = _building as ModelBuildingPolygon;
                        if (polygon.TrainUnit != null)
                        {
                            // The slider shows the remaining part, 1 minus Progress01. The label
                            // is the hh:mm:ss time left, then the ProductReady phrase once
                            // training is done. Workshop, Laboratory, AnalyticalCenter, Factory,
                            // Supply and Zrk repeat this pattern.
                            TimeSpan intervalTimer = polygon.Timer.TimeLeft;
                            SetUnitIcon(UnitAtlas,
                                        polygon.TrainUnit.Picture,
                                        1f - polygon.Timer.Progress01,
                                        !polygon.TrainDone ?
                                        Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)intervalTimer.TotalHours, intervalTimer.Minutes, intervalTimer.Seconds) :
                                        ModelGame.I.ServerData.GetPhrase("ProductReady"));
                            return;
                        }
                        break;
                    case BuildingType.Workshop:
                        ModelBuildingWorkshop workshop = _building as ModelBuildingWorkshop;
                        if (workshop.CurProduct != null)
                        {
                            TimeSpan intervalTimer = workshop.Timer.TimeLeft;
                            SetUnitIcon(ItemsAtlas,
                                        workshop.CurProduct.WorkshopItem.Item.Picture.GetIconNameFromGarbage(),
                                        1f - workshop.Timer.Progress01,
                                        !workshop.ProduceDone ?
                                        Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)intervalTimer.TotalHours, intervalTimer.Minutes, intervalTimer.Seconds) :
                                        ModelGame.I.ServerData.GetPhrase("ProductReady"));
                            return;
                        }
                        break;
                    case BuildingType.Laboratory:
                        ModelBuildingLaboratory laborator = _building as ModelBuildingLaboratory;
                        var curTech = laborator.CurTech;
                        if (curTech != null)
                        {
                            TimeSpan intervalTimer = laborator.Timer.TimeLeft;
                            // The empty icon makes SetUnitIcon hide UnitIcon. It is re-enabled
                            // here and filled through GameController.SetItemSprite instead of an
                            // atlas passed in, then stretched to the icon box.
                            SetUnitIcon(null, string.Empty,
                                        1f - laborator.Timer.Progress01,
                                        !laborator.TechDone ?
                                        Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)intervalTimer.TotalHours, intervalTimer.Minutes, intervalTimer.Seconds) :
                                        ModelGame.I.ServerData.GetPhrase("ProductReady"));
                            UnitIcon.enabled = true;
                            GameController.SetItemSprite(UnitIcon, curTech.Picture.GetIconNameFromGarbage());
                            Utils.StretchSprite(UnitIcon, _unitIconBox, false, true);
                            return;
                        }
                        break;
                    case BuildingType.AnalyticalCenter:
                        ModelBuildingAnalyticalCenter analyticalCenter = _building as ModelBuildingAnalyticalCenter;
                        var curTechAC = analyticalCenter.CurTech;
                        // The NewsInProfile animation on UnitRoot is switched on for an available
                        // tech and off while research runs.
                        var newsInProfile = UnitRoot.GetComponent<NewsInProfile>();
                        if (curTechAC != null)
                        {
                            TimeSpan intervalTimer = analyticalCenter.Timer.TimeLeft;
                            SetUnitIcon(null, string.Empty,
                                        1f - analyticalCenter.Timer.Progress01,
                                        !analyticalCenter.TechDone ?
                                        Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)intervalTimer.TotalHours, intervalTimer.Minutes, intervalTimer.Seconds) :
                                        ModelGame.I.ServerData.GetPhrase("ProductReady"));
                            UnitIcon.enabled = true;
                            GameController.SetItemSprite(UnitIcon, curTechAC.AnalyticalCenterBotPicture.GetIconNameFromGarbage());
                            Utils.StretchSprite(UnitIcon, _unitIconBox, false, true);
                            newsInProfile.enabled = false;
                            newsInProfile.StartAnim(false);
                            return;
                        }
                        {
                            // With no research running, the first tech is advertised with empty
                            // progress if it has all conditions met, is not completed, can be
                            // learned and is unlocked for the GUI. If none qualifies, the badge is
                            // hidden.
                            var availableTech = analyticalCenter.AvailableTechsForGUI.FirstOrDefault(t => t.IsAllConditionsCompleted && !t.Completed && t.IsCanBeLearned && t.UnlockedForGui);
                            if (availableTech != null)
                            {
                                SetUnitIcon(null, string.Empty,
                                            0f,
                                            ModelGame.I.ServerData.GetPhrase("AnalyticalCenterNewTechAvailable"));
                                UnitIcon.enabled = true;
                                GameController.SetItemSprite(UnitIcon, availableTech.AnalyticalCenterBotPicture.GetIconNameFromGarbage());
                                Utils.StretchSprite(UnitIcon, _unitIconBox, false, true);
                                newsInProfile.enabled = true;
                                newsInProfile.StartAnim(true);
                                return;
                            }
                        }
                        break;
                    case BuildingType.Factory:
                        ModelBuildingFactory factory = _building as ModelBuildingFactory;
                        var curProduct = factory.CurProduct;
                        if (curProduct != null)
                        {
                            TimeSpan intervalTimer = factory.Timer.TimeLeft;
                            SetUnitIcon(ItemsAtlas,
                                        factory.CurProduct.Item.Picture.GetIconNameFromGarbage(),
                                        1f - factory.Timer.Progress01,
                                        !factory.ProductDone ?
                                        Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)intervalTimer.TotalHours, intervalTimer.Minutes, intervalTimer.Seconds) :
                                        ModelGame.I.ServerData.GetPhrase("ProductReady"));
                            return;
                        }
                        break;

                    case BuildingType.Supply:
                        ModelBuildingSupply supply = _building as ModelBuildingSupply;
                        var curProductS = supply.CurProduct;
                        if (curProductS != null)
                        {
                            TimeSpan intervalTimer = supply.Timer.TimeLeft;
                            // The icon is the result item at CurProductIndex of the current supply
                            // product.
                            SetUnitIcon(ItemsAtlas,
                                        supply.CurProduct.Data.ItemsRes[supply.CurProductIndex].Item.Picture.GetIconNameFromGarbage(),
                                        1f - supply.Timer.Progress01,
                                        !supply.ProductDone ?
                                        Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)intervalTimer.TotalHours, intervalTimer.Minutes, intervalTimer.Seconds) :
                                        ModelGame.I.ServerData.GetPhrase("ProductReady"));
                            return;
                        }
                        break;

                    case BuildingType.Radar:
                        ModelBuildingRadar radar = _building as ModelBuildingRadar;
                        TimeSpan timeLeft = radar.TimeLeft;
                        // Radar always returns here, so a Normal radar never hides UnitRoot. It
                        // shows a green shield with the time left while the shield is on;
                        // otherwise it shows an orange frame with the RadarNotActive phrase. Both
                        // use zero progress.
                        if (radar.IsCanInteractWithUser)
                        {
                            if (radar.IsShieldEnabled)
                                SetUnitIcon(LocAtlas, "shieldGreen", 0f,
                                            Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds));
                            else
                                SetUnitIcon(LocAtlas, "shieldOrange", 0f,
                                            ModelGame.I.ServerData.GetPhrase("RadarNotActive"), null, true);
                        }
                        return;

                    case BuildingType.Zrk:
                        ModelBuildingZrk zrk = _building as ModelBuildingZrk;
                        // Only missile production shows a badge. Other Zrk states fall through and
                        // hide it.
                        if (zrk.State == ModelBuildingZrk.StateE.ProduceMissle)
                        {
                            TimeSpan timeLeft3 = zrk.ProduceTimer.TimeLeft;
                            SetUnitIcon(LocAtlas, "ico_nuke",
                                        1f - zrk.ProduceTimer.Progress01,
                                        !zrk.ProductDone ?
                                        Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)timeLeft3.TotalHours, timeLeft3.Minutes, timeLeft3.Seconds) :
                                        ModelGame.I.ServerData.GetPhrase("ProductReady"));
                            return;
                        }
                        break;
                }
            }
        }
        UnitRoot.gameObject.SetActive(false);
    }

    void UpdateStateIcon()
    {
        // The flags are computed once and shared, so the three badges agree. A building with
        // ResMining set counts as a mine even when nothing is mined.
        bool brocken = _building.IsBroken;
        bool captured = _building.Sabotage != null && _building.Sabotage.Captured;
        bool resMine = _building.ResMining != null;

        UpdateWarningIcon(brocken, captured, resMine);
        UpdateMineIcon(brocken, captured, resMine);
        UpdateUnitIcon(brocken, captured, resMine);
    }

    private void OnEmbassyIconClick(GameObject sender)
    {
        // Casts the bound building to an embassy. The building screen opens before the gift click
        // is reported.
        ModelBuildingEmbassy embassy = (ModelBuildingEmbassy)_building;
        LocationMapController.ShowBuildingScreen(_building, sender);
        embassy.GiftsIconClicked();
    }

    private void OnMineIconClick(GameObject sender)
    {
        LocationMapController.ShowBuildingScreen(_building, sender);
    }

    private void OnUnitClick(GameObject sender)
    {
        LocationMapController.ShowBuildingScreen(_building, sender);
    }

    private void OnBuildingMarkerClick(GameObject gameObj)
    {
        if (!LocationMapController.I.TestLastHitPoint()) return;       // если на другой коллайдер попали, не наш.

        if (_building != null)
        {
            LocationMapController.ShowBuildingScreen(_building, gameObj);
        }
    }

    void OnBuildingChange(LocationBuildingEvent msg)
    {
        // A general building change re-runs the full Invalidate: title, size, position and colour.
        // The typed events below refresh only the badges. Every handler compares buildings by
        // reference and ignores messages for other buildings.
        if (msg.Building == _building)
        {
            Invalidate();
        }
    }

    void OnLocationProduceResource(LocationProduceResource msg)
    {
        if (msg.Building != _building) return;
        UpdateStateIcon();
    }

    void OnLocationSabotageEvent(LocationSabotageEvent msg)
    {
        if (msg.Building != _building) return;
        UpdateStateIcon();
    }

    void OnMineCollectResources(MineCollectResources msg)
    {
        if (msg.Building != _building) return;
        UpdateStateIcon();
        // After redrawing, a drop animation for the collected item starts at the icon root's
        // position in the parent's space and carries msg.Amount. No animation plays when the mine
        // has no item.
        if (_building.ResMining.ResItem != null)
            LocationDropAnim.Make(transform.parent, transform.localPosition + IconRoot.transform.localPosition, _building.ResMining.ResItem, msg.Amount);
    }

    void OnBuildingPolygonEvent(BuildingPolygonEvent msg)
    {
        if (msg.Model != _building) return;
        UpdateStateIcon();
    }

    void OnBuildingWorkshopEvent(BuildingWorkshopEvent msg)
    {
        if (msg.Model != _building) return;
        UpdateStateIcon();
    }

    void OnBuildingLaboratoryEvent(BuildingLaboratoryEvent msg)
    {
        if (msg.Model != _building) return;
        UpdateStateIcon();
    }

    void OnBuildingFactoryEvent(BuildingFactoryEvent msg)
    {
        if (msg.Model != _building) return;
        UpdateStateIcon();
    }

    void OnLocationZrkEvent(LocationZrkEvent msg)
    {
        if (msg.Building != _building) return;
        UpdateStateIcon();
    }

    void OnBuildingSupplyEvent(BuildingSupplyEvent msg)
    {
        if (msg.Model != _building) return;
        UpdateStateIcon();
    }

    void OnBuildingRadarEvent(BuildingRadarEvent msg)
    {
        if (msg.Model != _building) return;
        UpdateStateIcon();
    }

    /// <summary>
    /// Выставляет прогресс-бар ресурса.
    /// </summary>
    /// <param name="item">То, что добывается; может быть null</param>
    /// <param name="amount">Количество, которое уже добыто</param>
    /// <param name="maxAmount">Общий размер буфера</param>
    /// <param name="numStrike">Количество штрихов, на которые разбивается прогресс-бар</param>
    public static void SetRadialIndicator(UISprite mineIcon, UIFilledSprite mineProgress, UISprite mineProgressFg, UISprite mineProgressBg,
        ServerData.Item item, bool hasLimit, float amount, float maxAmount, float numStrike = 36f)
    {
        // Capacity is raised to at least 1, so the division never hits zero. Fill is quantized to
        // numStrike steps, but any amount of 1 or more shows at least one step. Example with 36
        // steps and capacity 100: amount 2 gives floor(0.72) = 0, raised to 1, so the fill is
        // 1/36. Amount 50 gives 18/36 = 0.5, and amount 0.5 gives 0.
        maxAmount = Mathf.Max(maxAmount, 1f);
        if (item != null)
        {
            Utils.SetSprite(mineIcon, item.Type.TypeToIcoName_64x68());
            if (hasLimit)
            {
                // When the warehouse limit for this item is reached, the foreground and background
                // switch to red sprites. With hasLimit false or a null item, they keep their
                // current sprites.
                bool hasLimitReached = ModelGame.I.Warehouse.LimitReached(item);
                mineProgressFg.spriteName = hasLimitReached ? "indicator_fg_red" : "indicator_fg";
                mineProgressBg.spriteName = hasLimitReached ? "indicator_bg_red" : "indicator_bg";
            }
        }
        else
        {
            // A null item clears the icon sprite, but the fill below is still computed.
            mineIcon.spriteName = string.Empty;
        }
        mineProgress.fillAmount = Mathf.Max(Mathf.Floor(amount / maxAmount * numStrike), amount >= 1f ? 1f : 0f) / numStrike;
    }
}
