/*
 * Drives the lower panel of the main base building screen. While enabled, it listens on the
 * command streams and re-runs Init when that screen becomes current, when resources change while
 * it is showing, or when a building event targets the cached model. Init fetches the main building
 * again, scales the income and capacity bars against the model's maxima, and picks one of three
 * layouts: build in progress, next level (available or locked by player level), or maximum level.
 * Update then refreshes the progress slider and countdown every frame during construction. The
 * button starts a build or tries to finish the running one early.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evolution;
using Evolution.GameModel;
using ServerData;
using Evolution.Util;
using Yarx;
using Yarx.Collections;
using Assets.Plugins.GameModel;
using Evolution.Protocols.Locations;

public class BuildingBaseBottonPanelController : MonoBehaviour
{
    public UIGrid CostGrid;

    public UIButton Button;
    public UILabel ButtonLabel;
    public UISprite ButtonBack;

    public GameObject UpgradeTimerGroup;
    public GameObject MaxLevelReachedGroup;
    public GameObject UpgradeGroup;
    public GameObject TimerGroup;
    public GameObject LevelReqGroup;

    public UISlider ProgressSlider;
    public UILabel TimerLabel;
    /// <summary>
    /// Holds every stream subscription made in OnEnable; OnDisable disposes them and nulls the
    /// field, so each enable starts a fresh set and no handler fires while the panel is disabled.
    /// </summary>
    CompositeDisposable _subscription;

    /// <summary>
    /// Assigned only in Init, so it stays null until the first refresh; Update skips its work while
    /// it is null.
    /// </summary>
    private ModelBuildingBase _model;

    public BuildingBaseTopPanelController TopPanel;

    public UILabel IncomeLabel;
    public UITiledSprite IncomeBackSprite;
    public UITiledSprite IncomeCurrentSprite;
    public UITiledSprite IncomeNextSprite;
    public UILabel IncomeResIcoLabel;

    public UILabel CapacityLabel;
    public UITiledSprite CapacityBackSprite;
    public UITiledSprite CapacityCurrentSprite;
    public UITiledSprite CapacityNextSprite;
    public UILabel CapacityResIcoLabel;
    public UILabel UpTimer;
    public GameObject CellPrefab;

    void OnEnable()
    {
        _subscription = new CompositeDisposable();
        _subscription.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
        _subscription.Add(CommandsStreams.Main.Subscribe<GUIBeforeSwitch>(OnGUIBeforeSwitch));
        _subscription.Add(CommandsStreams.Main.Subscribe<LocationBuildingEvent>(OnLocationBuildingEvent));
        _subscription.Add(CommandsStreams.ResChan.Subscribe(OnResourceChange));
    }

    /// <summary>
    /// Resource updates only cause a rebuild while the building base screen is current.
    /// </summary>
    private void OnResourceChange(Dictionary<Tuple<Item.TypeE>, Tuple<int, int>> obj)
    {
        if (GUIController.I.CurrentGUI == GUIType.BuildingBase)
        {
            Init();
        }
    }

    void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscription);
    }


    private void OnGUISwitch(GUISwitch msg)
    {
        if (msg.Next == GUIType.BuildingBase)
        {
            Init();
        }
    }

    void OnGUIBeforeSwitch(GUIBeforeSwitch msg)
    {
        if (msg.Current == GUIType.BuildingBase)
        {
            // Leaving the building base screen runs the completion-dialog check for the cached
            // model's building.
            ModelGame.I.Dialogs.CheckBuildingCompleteDialog(_model.CurrentLevel.Building);
        }
    }

    private void OnLocationBuildingEvent(LocationBuildingEvent msg)
    {
        // Only events for the building shown here refresh the panels; that building also becomes
        // the game's currently shown building before both panels re-run Init.
        if (msg.Building.Equals(_model))
        {
            ModelGame.I.CurrentShownBuilding = msg.Building;

            Init();

            TopPanel.Init();
        }
    }

    private void Init()
    {
        // Fetched again on every call, so each refresh works on whatever GetBuilding returns at
        // that moment.
        _model = (ModelBuildingBase)ModelGame.I.GetBuilding(BuildingType.Main, false);

        CapacityResIcoLabel.text = ResourceCounterController.GetItemIcon(_model.GeneratedResource);
        IncomeResIcoLabel.text = CapacityResIcoLabel.text;

        int capacityMaxValue = 0;
        int incomeMaxValue = 0;

        _model.GetMaxCapacityAndMaxIncomePerHour(out capacityMaxValue, out incomeMaxValue);

        // The back sprites' x scale is the full bar width, and each fill is that width times value
        // over maximum; for example, a width of 200 with income 50 of a maximum of 100 gives a
        // current bar of 100.
        float maxIncomeBackX = IncomeBackSprite.transform.localScale.x;
        float maxCapacityBackX = CapacityBackSprite.transform.localScale.x;

        float incomeCurrent = _model.ExtCurrentLevel.IncomeResourcePerHour;
        float incomeCurrentX = maxIncomeBackX * incomeCurrent / incomeMaxValue;

        float capacityCurrent = _model.ExtCurrentLevel.Capacity;
        float capacityCurrentX = maxCapacityBackX * capacityCurrent / capacityMaxValue;

        float incomeNext = 0;
        float capacityNext = 0;
        // At the last level there is no next level, so the next-level bars keep their old scale
        // and incomeNext and capacityNext stay 0, which drops the green suffix below.
        if (_model.ExtNextLevel != null)
        {
            incomeNext = _model.ExtNextLevel.IncomeResourcePerHour;
            float incomeNextX = maxIncomeBackX * incomeNext / incomeMaxValue;

            capacityNext = _model.ExtNextLevel.Capacity;
            float capacityNextX = maxCapacityBackX * capacityNext / capacityMaxValue;

            CapacityNextSprite.transform.localScale = new Vector3(capacityNextX, CapacityNextSprite.transform.localScale.y, CapacityNextSprite.transform.localScale.z);
            IncomeNextSprite.transform.localScale = new Vector3(incomeNextX, IncomeNextSprite.transform.localScale.y, IncomeNextSprite.transform.localScale.z);
        }

        CapacityCurrentSprite.transform.localScale = new Vector3(capacityCurrentX, CapacityCurrentSprite.transform.localScale.y, CapacityCurrentSprite.transform.localScale.z);
        IncomeCurrentSprite.transform.localScale = new Vector3(incomeCurrentX, IncomeCurrentSprite.transform.localScale.y, IncomeCurrentSprite.transform.localScale.z);

        // Capacity 500 with a next level of 800 shows "500" followed by a green "+300"; "[-]"
        // closes the NGUI color tag opened by the color string.
        CapacityLabel.text = capacityCurrent + (capacityNext > 0 ? Constants.GreenTextColorString + "+" + (capacityNext - capacityCurrent) + "[-]" : string.Empty);
        IncomeLabel.text = incomeCurrent + (incomeNext > 0 ? Constants.GreenTextColorString + "+" + (incomeNext - incomeCurrent) + "[-]" : string.Empty);

        // During construction the timer group and the speed-up button are shown; the cost,
        // level-requirement and max-level groups are hidden.
        if (_model.IsBuildProcess)
        {
            NguiUtil.ShowWidgetsRecursively(MaxLevelReachedGroup, false);
            NguiUtil.ShowWidgetsRecursively(UpgradeTimerGroup, true);
            NguiUtil.ShowWidgetsRecursively(UpgradeGroup, false);
            NguiUtil.ShowWidgetsRecursively(LevelReqGroup, false);
            NguiUtil.ShowWidgetsRecursively(TimerGroup, true);

            Button.isEnabled = true;
            ButtonLabel.color = Constants.GreenTextColorRGBA;
            Utils.SetSprite(ButtonBack, "button_green");

            // Appends the cost of finishing the remaining time to the phrase; Update rewrites this
            // label every frame while the build runs.
            ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("SearchDontWait")
                + ModelGame.I.GetTimeCostInTimeOrDiamondsText(_model.BuildTimer.TimeLeft);
        }
        else if (_model.NextLevel != null)
        {
            NguiUtil.ShowWidgetsRecursively(MaxLevelReachedGroup, false);
            NguiUtil.ShowWidgetsRecursively(UpgradeTimerGroup, true);
            NguiUtil.ShowWidgetsRecursively(TimerGroup, false);
            bool isButtonEnabled = true;
            // When the next level needs a higher player level than the player has, the cost is
            // hidden, the required level goes into the LevelReqGroup child named "Label", and the
            // button is greyed out.
            if (_model.NextLevel.Building.PlayerLevel > (int)ModelGame.I.Player.Level.CurrentValue)
            {
                isButtonEnabled = false;
                NguiUtil.ShowWidgetsRecursively(UpgradeGroup, false);
                Utils.FindChildByName(LevelReqGroup.transform, "Label").GetComponent<UILabel>().text = _model.NextLevel.Building.PlayerLevel.ToString();
                NguiUtil.ShowWidgetsRecursively(LevelReqGroup, true);
                UpTimer.enabled = false;

            }

            else
            {
                NguiUtil.ShowWidgetsRecursively(LevelReqGroup, false);
                NguiUtil.ShowWidgetsRecursively(UpgradeGroup, true);

                BuildingPolygonController.SetPrice(_model.BuildPrice, CostGrid, CellPrefab, null, true, Constants.ColorsNames.Snow);
                TimeSpan tSpan = _model.TotalBuildTimeSpan;

                // Uses TotalHours rather than Hours, so builds longer than a day stay readable: 26
                // h 5 min 3 s prints "26:05:03".
                UpTimer.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)tSpan.TotalHours, tSpan.Minutes, tSpan.Seconds);

                UpTimer.enabled = true;
            }

            if (isButtonEnabled)
            {
                Button.isEnabled = true;
                ButtonLabel.NamedColor = (int)Constants.ColorsNames.ButtonGreenText;
                Utils.SetSprite(ButtonBack, "button_green");
            }
            else
            {
                Button.isEnabled = false;
                ButtonLabel.NamedColor = (int)Constants.ColorsNames.ButtonGrayText;
                Utils.SetSprite(ButtonBack, "button_gray");
            }

            ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("BuildImprove");
        }
        else
        {
            // At max level the button's state, color and text are left as they were.
            NguiUtil.ShowWidgetsRecursively(MaxLevelReachedGroup, true);
            NguiUtil.ShowWidgetsRecursively(UpgradeTimerGroup, false);
        }

        // Stretches the button background to the label: the printed text width times the label's x
        // scale, plus 40 units of padding.
        ButtonBack.transform.localScale =
            new Vector3(ButtonLabel.font.CalculatePrintedSize(ButtonLabel.text, true, UIFont.SymbolStyle.Colored).x * ButtonLabel.transform.localScale.x + 40, ButtonBack.transform.localScale.y, ButtonBack.transform.localScale.z);
    }

    /// <summary>
    /// With no build running, a click starts one. During a build it asks the model to complete
    /// early, and only on success does it announce the building change and refresh both panels.
    /// </summary>
    void OnButtonClick(GameObject sender)
    {
        if (!_model.IsBuildProcess)
        {
            _model.StartBuild(Button.gameObject);
        }
        else
        {
            if (_model.CompleteBuild(sender.transform))
            {
                CommandsStreams.Main.OnNext(new LocationCurrentBuildingChange { Building = _model });

                Init();

                TopPanel.Init();
            }
        }
    }

    /// <summary>
    /// Per-frame work happens only while a build runs: the slider follows the timer's 0–1 progress,
    /// and the time left is split into minutes, seconds and hundredths for the "BuildTime" phrase
    /// format.
    /// </summary>
    void Update()
    {
        if (_model != null)
        {
            if (_model.IsBuildProcess)
            {
                TimerLabel.text = string.Empty;

                ProgressSlider.sliderValue = _model.BuildTimer.Progress01;

                int min, sec, hundredths;

                Assets.Plugins.TimeEvents.Main.GetTimeToEnd(_model.BuildTimer, out min, out sec, out hundredths);

                TimerLabel.text = string.Format(ModelGame.I.ServerData.GetPhrase("BuildTime"), min, sec, hundredths);
                ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("SearchDontWait")
                    + ModelGame.I.GetTimeCostInTimeOrDiamondsText(_model.BuildTimer.TimeLeft);
            }
        }
    }

    /// <summary>
    /// Each of the three click handlers opens a message box keyed by a phrase, anchored at the
    /// screen point of the tapped widget.
    /// </summary>
    void OnCapacityClick()
    {
        GUIController.I.ShowMessageBox("CapacityDescriptionText", "Close", null, false, GUIController.CalculateScreenPoint(CapacityLabel.gameObject));
    }

    void OnIncomeClick()
    {
        GUIController.I.ShowMessageBox("IncomeDescriptionText", "Close", null, false, GUIController.CalculateScreenPoint(IncomeLabel.gameObject));
    }

    void OnLevelReqClick()
    {
        GUIController.I.ShowMessageBox("LevelRequired", "Close", null, false, GUIController.CalculateScreenPoint(LevelReqGroup.gameObject));
    }
}
