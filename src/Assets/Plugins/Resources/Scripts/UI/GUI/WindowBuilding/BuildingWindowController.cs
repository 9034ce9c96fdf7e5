/*
 * Builds the construction window for ModelGame.I.CurrentShownBuilding. Init runs on each GUISwitch
 * to BuildBase and shows one state: an unterraformed location, unfinished technologies, a missing
 * building or player level, ready to build with its price and time, or first-level construction
 * under way. Update keeps the timer and speed-up button of that last state current, and
 * OnButtonClick starts or completes the build. Resource changes redraw the price grid only while
 * this screen is current and no build call is running.
 */
using System.Collections.Generic;
using Assets.Plugins.GameModel;
using Evolution.GameModel;
using Evolution.Util;
using UnityEngine;

public class BuildingWindowController : MonoBehaviour
{
    public UILabel BuildingTitle;
    public UILabel BuildingDescription;
    public UISprite BuildingImage;
    private Yarx.CompositeDisposable _subscription;
    private ModelBuilding _model;

    public GameObject ReqGroup;
    public GameObject ResGroup;
    public GameObject TimerGroup;
    public GameObject WarningGroup;
    public UILabel WarningGroupLabel;

    public UILabel ReqLabel;
    public UISprite ReqSprite;
    public GameObject BuildingReq;
    public GameObject LevelReq;
    public UILabel LevelReqLabel;

    public UIGrid ResGrid;
    public UIButton BuildButton;
    public UISlicedSprite BuildButtonBackSprite;
    public UILabel BuildButtonLabel;

    public UISlider TimerSlider;
    public UILabel TimerLabel;

    private NpcController _npc;
    public UISprite ConstrcutBackSprite;
    public UILabel WinTitleLabel;

    public UISprite BgSprite;
    public UILabel BuildTimer;
    public GameObject CellItem;

    private void Start()
    {
        // On screens shorter than 768 UI units, the window is moved 26 units down.
        if (UICamera.ScreenHeight2D < 768)
            transform.localPosition = 26*Vector3.down;
    }

    private void OnEnable()
    {
        _subscription = new Yarx.CompositeDisposable();
        _subscription.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
        _subscription.Add(CommandsStreams.ResChan.Subscribe(OnResourceChange));
        // NPC portrait shown beside the window; Init sets it to the engineer.
        _npc = NpcController.Left;
        Utils.StretchScreenSprite(BgSprite);
    }

    private void OnResourceChange(System.Collections.Generic.Dictionary<System.Tuple<ServerData.Item.TypeE>, System.Tuple<int, int>> obj)
    {
        // Redraws the price only on this screen, and not while OnButtonClick is inside a build
        // call.
        if (GUIController.I.CurrentGUI == GUIType.BuildBase && !_doNotUpdate)
        {
            UpdateResGrid();
        }
    }

    private void OnGUISwitch(GUISwitch msg)
    {
        if (msg.Next == GUIType.BuildBase)
            Init();
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscription);
    }

    private void UpdateResGrid()
    {
        BuildingPolygonController.SetPrice(_model.BuildPrice, ResGrid, CellItem, null, true);
    }

    private void Init()
    {
        _model = ModelGame.I.CurrentShownBuilding;
        Utils.SetSprite(BuildingImage, _model.IconName);
        BuildingTitle.text = _model.Title;
        ConstrcutBackSprite.enabled = false;
        BuildButtonLabel.text = ModelGame.I.ServerData.GetPhrase("CtorBuild");
        WinTitleLabel.enabled = true;
        // Picks the first server NPC whose Image is "Engineer".
        _npc.Init(Utils.FirstOrDefaultValue<int, ServerData.Npc>(ModelGame.I.ServerData.Npcs, v => v.Image=="Engineer"));
        // On an unterraformed location, only the warning shows and the button is grayed and
        // disabled. Returning here skips every later state.
        if (!ModelGame.I.CurrentLocation.IsTerraformed)
        {
            NguiUtil.ShowWidgetsRecursively(BuildingDescription.gameObject, false);
            Utils.SetSprite(BuildButtonBackSprite, "button_gray");
            BuildButtonLabel.color = Constants.GrayTextColorRGBA;
            NguiUtil.ShowWidgetsRecursively(TimerGroup, false);
            NguiUtil.ShowWidgetsRecursively(ResGroup, false);
            NguiUtil.ShowWidgetsRecursively(ReqGroup, false);
            BuildButton.isEnabled = false;
            BuildTimer.enabled = false;
            NguiUtil.ShowWidgetsRecursively(WarningGroup, true);
            WarningGroupLabel.text = ModelGame.I.ServerData.GetPhrase("NeedTerraform");
            return;
        }
        // Incomplete technology discoveries tied to this building block construction. The warning
        // lists the titles of their owners that pass CheckAvailable(true), each followed by a
        // space. The list can therefore be empty while the block still applies.
        var busyTurels = ModelGame.I.TechTree.GetBuildingDiscoveryList(_model.PersistId,
            Evolution.GameModel.Technologies.SelectionType.OnlyIncompleted);
        if (busyTurels != null && busyTurels.Count > 0)
        {
            var allTurelsDebug = "";
            foreach (var t in busyTurels)
            {
                if (t.Owner.CheckAvailable(true))
                {
                    allTurelsDebug += t.Owner.Title + " ";
                }
            }
            NguiUtil.ShowWidgetsRecursively(BuildingDescription.gameObject, false);
            Utils.SetSprite(BuildButtonBackSprite, "button_gray");
            BuildTimer.enabled = false;
            BuildButtonLabel.color = Constants.GrayTextColorRGBA;
            NguiUtil.ShowWidgetsRecursively(TimerGroup, false);
            NguiUtil.ShowWidgetsRecursively(ResGroup, false);
            NguiUtil.ShowWidgetsRecursively(ReqGroup, false);
            BuildButton.isEnabled = false;
            WarningGroupLabel.text = Utils.F(ModelGame.I.ServerData.GetPhrase("BuildingTechRequired"), allTurelsDebug);
            NguiUtil.ShowWidgetsRecursively(WarningGroup, true);
            return;
        }

        NguiUtil.ShowWidgetsRecursively(BuildingDescription.gameObject, true);
        BuildingDescription.text = _model.Description;
        // The building is neither built nor under construction, so either its requirements or its
        // price are shown.
        if (!_model.IsBuildProcess && _model.CurrentLevel == null)
        {
            // A closed building, or a required level above the player's level, shows the
            // requirements with the button disabled.
            if (!_model.IsOpen || _model.PlayerLevel > (int) ModelGame.I.Player.Level.CurrentValue)
            {
                NguiUtil.ShowWidgetsRecursively(ReqGroup, true);
                NguiUtil.ShowWidgetsRecursively(ResGroup, false);
                NguiUtil.ShowWidgetsRecursively(TimerGroup, false);
                NguiUtil.ShowWidgetsRecursively(WarningGroup, false);
                Utils.SetSprite(BuildButtonBackSprite, "button_gray");
                BuildButton.isEnabled = false;
                BuildTimer.enabled = false;
                BuildButtonLabel.color = Constants.GrayTextColorRGBA;
                // The level is met, so the block is a missing building. Its title is shown, and
                // the sprite behind it is sized to the label's printed width plus 60.
                if (_model.PlayerLevel <= (int) ModelGame.I.Player.Level.CurrentValue)
                {
                    NguiUtil.ShowWidgetsRecursively(LevelReq, false);
                    NguiUtil.ShowWidgetsRecursively(BuildingReq, true);
                    ReqLabel.text = _model.NeededBuildingTitle ?? string.Empty;
                    float width =
                        ReqLabel.font.CalculatePrintedSize(ReqLabel.text, true,UIFont.SymbolStyle.Colored).x*
                        ReqLabel.transform.localScale.x;
                    ReqSprite.transform.localScale = new Vector3(width + 60,
                        ReqSprite.transform.localScale.y,
                        ReqSprite.transform.localScale.z);
                        //need to use Colored because it support SymbolStyle.Emoji
                        //And it's allow show ; see in NGUIText.cs method PrintExactCharacterPositions
                        //In this case we count width without changes
                }
                else
                {
                    // The level is too low, so the required level number is shown instead.
                    NguiUtil.ShowWidgetsRecursively(LevelReq, true);
                    NguiUtil.ShowWidgetsRecursively(BuildingReq, false);
                    LevelReqLabel.text = _model.PlayerLevel.ToString();
                }
            }
            else
            {
                // An open building with the level met shows the price grid and total build time,
                // with a green enabled button.
                NguiUtil.ShowWidgetsRecursively(ReqGroup, false);
                NguiUtil.ShowWidgetsRecursively(ResGroup, true);
                NguiUtil.ShowWidgetsRecursively(TimerGroup, false);
                NguiUtil.ShowWidgetsRecursively(WarningGroup, false);
                BuildButton.isEnabled = true;
                if (BuildButton.isEnabled)
                {
                    Utils.SetSprite(BuildButtonBackSprite,"button_green");
                    BuildButtonLabel.color = Constants.GreenTextColorRGBA;
                    BuildButton.isEnabled = true;
                    BuildTimer.enabled = true;
                }
                else
                {
                    Utils.SetSprite(BuildButtonBackSprite, "button_gray");
                    BuildButtonLabel.color = Constants.GrayTextColorRGBA;
                    BuildButton.isEnabled = false;
                    BuildTimer.enabled = false;
                }
                var span = _model.TotalBuildTimeSpan;
                BuildTimer.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int) span.TotalHours, span.Minutes, span.Seconds);
                // Draws the price cells from BuildPrice into ResGrid.
                UpdateResGrid();
            }
        }
        // A first-level build in progress overrides the states above. It shows the construction
        // background and timer group, and the green button now completes the build.
        if (_model.IsFirstLevelBuild)
        {
            WinTitleLabel.enabled = false;
            ConstrcutBackSprite.enabled = true;
            NguiUtil.ShowWidgetsRecursively(WarningGroup, false);
            NguiUtil.ShowWidgetsRecursively(TimerGroup, true);
            NguiUtil.ShowWidgetsRecursively(ResGroup, false);
            NguiUtil.ShowWidgetsRecursively(ReqGroup, false);
            BuildButton.isEnabled = true;
            Utils.SetSprite(BuildButtonBackSprite, "button_green");
            BuildButtonLabel.color = Constants.GreenTextColorRGBA;
            BuildButton.isEnabled = true;
            BuildTimer.enabled = false;
        }
    }

    /// <summary>
    /// True only during the build calls in OnButtonClick, so resource changes they raise
    /// synchronously do not redraw the grid mid-call.
    /// </summary>
    private bool _doNotUpdate = false;
    private void OnButtonClick(GameObject sender)
    {
        // During first-level construction, the button finishes the build now. On an unbuilt open
        // building it starts the build, and if StartBuild returns true it leaves the screen with
        // Back(false).
        if (_model.IsFirstLevelBuild)
        {
            _doNotUpdate = true;
            _model.CompleteBuild(sender.transform);
            _doNotUpdate = false;
        }
        else if (_model.CurrentLevel == null && _model.IsOpen)
        {
            _doNotUpdate = true;
            if (_model.StartBuild(BuildButton.gameObject))
                GUIController.I.Back(false);
            _doNotUpdate = false;
        }
    }

    private void Update()
    {
        // Each frame during first-level construction, this updates the progress bar, the remaining
        // h:m:s and the button text. The text is the "SearchDontWait" phrase plus the cost in time
        // or diamonds for the time left.
        if (_model != null && _model.IsFirstLevelBuild)
        {
            TimerSlider.sliderValue = _model.BuildTimer.Progress01;
            int h, m, s;
            Assets.Plugins.TimeEvents.Main.GetTimeToEnd(_model.BuildTimer, out h, out m, out s);
            TimerLabel.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", h, m, s);
            BuildButtonLabel.text = ModelGame.I.ServerData.GetPhrase("SearchDontWait") + ModelGame.I.GetTimeCostInTimeOrDiamondsText(_model.BuildTimer.TimeLeft);
            float width =
                        BuildButtonLabel.font.CalculatePrintedSize(BuildButtonLabel.text,true, UIFont.SymbolStyle.Colored).x*
                        BuildButtonLabel.transform.localScale.x;
                        //need to use Colored because it support SymbolStyle.Emoji
                        //And it's allow show ; see in NGUIText.cs method PrintExactCharacterPositions
                        //In this case we count width without changes
            BuildButtonBackSprite.transform.localScale = new Vector3(width + 80,
                        BuildButtonBackSprite.transform.localScale.y,
                        BuildButtonBackSprite.transform.localScale.z);
        }
    }

    private void ReqButtonOnClick()
    {
        // Shows the required building next. If it IsNone, BuildBase is pushed and its GUISwitch
        // runs Init for it; otherwise its building screen opens.
        ModelGame.I.CurrentShownBuilding = _model.NeededBuilding;
        if (ModelGame.I.CurrentShownBuilding.IsNone)
            GUIController.I.Push(GUIType.BuildBase);
        else
        {
            var b = ModelGame.I.CurrentShownBuilding;
            LocationMapController.PushBuildingScreen(b, false);
        }
    }

    private void OnLevelReqClick()
    {
        // Shows the "LevelRequired" message box at the level label's screen point.
        GUIController.I.ShowMessageBox("LevelRequired", "Close", null, false, GUIController.CalculateScreenPoint(LevelReqLabel.gameObject));
    }
}
