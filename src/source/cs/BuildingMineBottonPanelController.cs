/*
 * Drives the bottom panel of a mine screen for ordinary, magmatit and kristalit mines. The
 * building is read afresh from LocationMapController on every access. The three typed properties
 * return a value only when the building type matches, so one branch at most acts in Init,
 * OnButtonClick and Update. Init draws capacity and income bars scaled against the building's
 * maxima and previews the next level. It then switches the panel between four states: build in
 * progress, upgrade available, player level too low, and max level reached. Update refreshes the
 * countdown every frame, the button starts or finishes an upgrade, and building or resource events
 * redraw the panel.
 */
using Assets.Plugins;
using Assets.Plugins.GameModel;
using Evolution.GameModel;
using Evolution.Protocols.Locations;
using Yarx;
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingMineBottonPanelController : MonoBehaviour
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

    public UILabel LevelReqLevelLabel;
    public UISlider ProgressSlider;
    public UILabel TimerLabel;
    public UILabel UpTimer;
    private CompositeDisposable _subscription;

    public BuildingMineTopPanelController TopPanel;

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
    public GameObject CellPrefab;

    /// <summary>
    /// Текущее выбранное здание.
    /// </summary>
    internal ModelBuilding CurBuilding { get { return LocationMapController.LastBuilding; } }

    /// <summary>
    /// The BuildingType check comes before the cast, so this is null for any other building type.
    /// </summary>
    internal ModelBuildingMine BuildingMine
    {
        get { return CurBuilding.BuildingType != BuildingType.Mine ? null : CurBuilding as ModelBuildingMine; }
    }

    internal ModelBuildingMineMagmatit BuildingMagmatit
    {
        get { return CurBuilding.BuildingType != BuildingType.MineMagmatit ? null : CurBuilding as ModelBuildingMineMagmatit; }
    }

    internal ModelBuildingMineKristalit BuildingKristalit
    {
        get { return CurBuilding.BuildingType != BuildingType.MineKristalit ? null : CurBuilding as ModelBuildingMineKristalit; }
    }

    private void OnEnable()
    {
        Init();
        ModelGame.I.Dialogs.CheckBuildingCompleteDialog(CurBuilding.CurrentLevel.Building);

        // Held only while the panel is enabled; OnDisable disposes the subscriptions.
        _subscription = new CompositeDisposable
        {
            CommandsStreams.Main.Subscribe<LocationBuildingEvent>(OnLocationBuildingEvent),
            CommandsStreams.ResChan.Subscribe(OnResourceChange)
        };
    }

    private void OnResourceChange(Dictionary<System.Tuple<ServerData.Item.TypeE>, System.Tuple<int, int>> obj)
    {
        // Resource changes redraw the panel only while the mine screen is the current GUI.
        if (GUIController.I.CurrentGUI == GUIType.BuildingMine) Init();
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscription);
    }

    private void OnLocationBuildingEvent(LocationBuildingEvent msg)
    {
        // Only events for the shown building redraw it, together with the top panel.
        if (msg.Building.Equals(CurBuilding))
        {
            Init();
            TopPanel.Init();
        }
    }

    private void Init()
    {
        int capacity;
        int income;
        // These maxima are the denominators for every bar scale below.
        CurBuilding.GetMaxCapacityAndMaxIncomePerHour(out capacity, out income);

        var res = CurBuilding.GeneratedResource;
        // One resource icon feeds both labels, and a building with no generated resource throws an
        // exception naming its PersistId.
        if (CurBuilding != null)
        {
            if (res == null) throw new Exception("BuildingMineBottonPanelController GeneratedResource is null " + CurBuilding.PersistId);
            var icon = ResourceCounterController.GetItemIcon(res);
            CapacityResIcoLabel.text = icon;
            IncomeResIcoLabel.text = icon;
        }
        // The back sprite's width is the full bar, and each filled bar is that width times value
        // over maximum; e.g. back width 200, capacity 500 and maximum 1000 give 100.
        var iBcks = IncomeBackSprite.transform.localScale.x;
        var cBcks = CapacityBackSprite.transform.localScale.x;
        float cap = CurBuilding.Capacity;
        float inc = CurBuilding.IncomeResourcePerHour;
        var iCurScale = iBcks * (inc / income);
        var cCurScale = cBcks * (cap / capacity);

        CapacityCurrentSprite.transform.localScale = new Vector3(cCurScale, CapacityCurrentSprite.transform.localScale.y, CapacityCurrentSprite.transform.localScale.z);
        IncomeCurrentSprite.transform.localScale = new Vector3(iCurScale, IncomeCurrentSprite.transform.localScale.y, IncomeCurrentSprite.transform.localScale.z);

        // These stay 0 when there is no next level, so the next-level bars collapse to zero width
        // and the labels show no "+" part.
        float nextInc = 0;
        float nextCap = 0;
        float iNextScale = 0;
        float cNextScale = 0;

        if (BuildingMine != null && BuildingMine.ExtNextLevel != null)
        {
            nextInc = BuildingMine.ExtNextLevel.IncomeResourcePerHour;
            iNextScale = iBcks * (nextInc / income);

            nextCap = BuildingMine.ExtNextLevel.Capacity;
            cNextScale = cBcks * (nextCap / capacity);
        }

        if (BuildingMagmatit != null && BuildingMagmatit.ExtNextLevel != null)
        {
            nextInc = BuildingMagmatit.ExtNextLevel.IncomeResourcePerHour;
            iNextScale = iBcks * (nextInc / income);

            nextCap = BuildingMagmatit.ExtNextLevel.Capacity;
            cNextScale = cBcks * (nextCap / capacity);
        }

        if (BuildingKristalit != null && BuildingKristalit.ExtNextLevel != null)
        {
            nextInc = BuildingKristalit.ExtNextLevel.IncomeResourcePerHour;
            iNextScale = iBcks * (nextInc / income);

            nextCap = BuildingKristalit.ExtNextLevel.Capacity;
            cNextScale = cBcks * (nextCap / capacity);
        }

        CapacityNextSprite.transform.localScale = new Vector3(cNextScale, CapacityNextSprite.transform.localScale.y, CapacityNextSprite.transform.localScale.z);
        IncomeNextSprite.transform.localScale = new Vector3(iNextScale, IncomeNextSprite.transform.localScale.y, IncomeNextSprite.transform.localScale.z);

        // With current 500 and next 800 this shows "500" followed by a green "+300"; "[-]" ends
        // the NGUI colour tag.
        CapacityLabel.text = cap + (nextCap > 0 ? Constants.GreenTextColorString + "+" + (nextCap - cap) + "[-]" : string.Empty);
        IncomeLabel.text = inc + (nextInc > 0 ? Constants.GreenTextColorString + "+" + (nextInc - inc) + "[-]" : string.Empty);

        // Hidden by default and shown only in the upgrade-available branch, which fills in the
        // total build time.
        UpTimer.enabled = false;

        if (BuildingMine != null)
        {
            // While building, the timer group is shown and the green button offers to finish now,
            // its label giving the phrase plus the cost for the time left.
            if (BuildingMine.IsBuildProcess)
            {
                MaxLevelReachedGroup.gameObject.SetActive(false);
                UpgradeTimerGroup.gameObject.SetActive(true);

                UpgradeGroup.gameObject.SetActive(false);
                LevelReqGroup.gameObject.SetActive(false);
                TimerGroup.gameObject.SetActive(true);
                Button.isEnabled = true;
                ButtonLabel.color = Constants.GreenTextColorRGBA;
                Utils.SetSprite(ButtonBack, "button_green");
                ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("SearchDontWait") + ModelGame.I.GetTimeCostInTimeOrDiamondsText(BuildingMine.BuildTimer.TimeLeft);

            }
            else if (BuildingMine.NextLevel != null)
            {
                MaxLevelReachedGroup.gameObject.SetActive(false);
                UpgradeTimerGroup.gameObject.SetActive(true);
                TimerGroup.gameObject.SetActive(false);
                UpgradeGroup.gameObject.SetActive(true);
                var playerLvlEnough = true;
                // If the next level needs a higher player level, the price is hidden, the required
                // level is shown and the button is grayed out and disabled.
                if (BuildingMine.NextLevel.Building.PlayerLevel > ModelGame.I.Player.Level.CurrentValue)
                {
                    playerLvlEnough = false;
                    UpgradeGroup.gameObject.SetActive(false);
                    LevelReqLevelLabel.text = BuildingMine.NextLevel.Building.PlayerLevel.ToString();
                    LevelReqGroup.gameObject.SetActive(true);
                }
                else
                {
                    LevelReqGroup.gameObject.SetActive(false);
                    UpgradeGroup.gameObject.SetActive(true);

                    // Fills the cost grid with one cell per price item from CellPrefab.
                    BuildingPolygonController.SetPrice(BuildingMine.BuildPrice, CostGrid, CellPrefab, null, true, Constants.ColorsNames.Snow);

                    var timespan = BuildingMine.TotalBuildTimeSpan;
                    // Uses total hours rather than Hours so durations over a day don't wrap; e.g.
                    // 26 h 5 min 3 s shows "26:05:03".
                    UpTimer.text = "{0:D2}:{1:D2}:{2:D2}".F((int)timespan.TotalHours, timespan.Minutes, timespan.Seconds);
                    UpTimer.enabled = true;
                }

                if (playerLvlEnough)
                {
                    Button.isEnabled = true;
                    ButtonLabel.color = Constants.GreenTextColorRGBA;
                    Utils.SetSprite(ButtonBack, "button_green");
                }
                else
                {
                    Button.isEnabled = false;
                    ButtonLabel.color = Constants.GrayTextColorRGBA;
                    Utils.SetSprite(ButtonBack, "button_gray");
                }

                ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("BuildImprove");
            }
            else
            {
                // No next level means max level, so the whole upgrade and timer area is replaced
                // by the max-level group.
                MaxLevelReachedGroup.gameObject.SetActive(true);
                UpgradeTimerGroup.gameObject.SetActive(false);
            }
        }
        // Same four states for a kristalit mine.
        if (BuildingKristalit != null)
        {
            if (BuildingKristalit.IsBuildProcess)
            {
                MaxLevelReachedGroup.gameObject.SetActive(false);
                UpgradeTimerGroup.gameObject.SetActive(true);

                UpgradeGroup.gameObject.SetActive(false);
                LevelReqGroup.gameObject.SetActive(false);
                TimerGroup.gameObject.SetActive(true);
                Button.isEnabled = true;
                ButtonLabel.color = Constants.GreenTextColorRGBA;
                Utils.SetSprite(ButtonBack, "button_green");
                ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("SearchDontWait") + ModelGame.I.GetTimeCostInTimeOrDiamondsText(BuildingKristalit.BuildTimer.TimeLeft);
            }
            else if (BuildingKristalit.NextLevel != null)
            {
                MaxLevelReachedGroup.gameObject.SetActive(false);
                UpgradeTimerGroup.gameObject.SetActive(true);
                TimerGroup.gameObject.SetActive(false);
                UpgradeGroup.gameObject.SetActive(true);
                var playerLvlEnough = true;
                if (BuildingKristalit.NextLevel.Building.PlayerLevel > ModelGame.I.Player.Level.CurrentValue)
                {
                    playerLvlEnough = false;
                    UpgradeGroup.gameObject.SetActive(false);
                    LevelReqLevelLabel.text = BuildingKristalit.NextLevel.Building.PlayerLevel.ToString();
                    LevelReqGroup.gameObject.SetActive(true);
                }
                else
                {
                    LevelReqGroup.gameObject.SetActive(false);
                    UpgradeGroup.gameObject.SetActive(true);

                    BuildingPolygonController.SetPrice(BuildingKristalit.BuildPrice, CostGrid, CellPrefab, null, true, Constants.ColorsNames.Snow);

                    var timespan = BuildingKristalit.TotalBuildTimeSpan;
                    UpTimer.text = "{0:D2}:{1:D2}:{2:D2}".F((int)timespan.TotalHours, timespan.Minutes, timespan.Seconds);
                    UpTimer.enabled = true;
                }

                if (playerLvlEnough)
                {
                    Button.isEnabled = true;
                    ButtonLabel.color = Constants.GreenTextColorRGBA;
                    Utils.SetSprite(ButtonBack, "button_green");
                }
                else
                {
                    Button.isEnabled = false;
                    ButtonLabel.color = Constants.GrayTextColorRGBA;
                    Utils.SetSprite(ButtonBack, "button_gray");
                }

                ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("BuildImprove");
            }
            else
            {
                MaxLevelReachedGroup.gameObject.SetActive(true);
                UpgradeTimerGroup.gameObject.SetActive(false);
            }
        }
        // Same four states for a magmatit mine.
        if (BuildingMagmatit != null)
        {
            if (BuildingMagmatit.IsBuildProcess)
            {
                MaxLevelReachedGroup.gameObject.SetActive(false);
                UpgradeTimerGroup.gameObject.SetActive(true);

                UpgradeGroup.gameObject.SetActive(false);
                LevelReqGroup.gameObject.SetActive(false);
                TimerGroup.gameObject.SetActive(true);
                Button.isEnabled = true;
                ButtonLabel.color = Constants.GreenTextColorRGBA;
                Utils.SetSprite(ButtonBack, "button_green");
                ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("SearchDontWait") + ModelGame.I.GetTimeCostInTimeOrDiamondsText(BuildingMagmatit.BuildTimer.TimeLeft);
            }
            else if (BuildingMagmatit.NextLevel != null)
            {
                MaxLevelReachedGroup.gameObject.SetActive(false);
                UpgradeTimerGroup.gameObject.SetActive(true);
                TimerGroup.gameObject.SetActive(false);
                UpgradeGroup.gameObject.SetActive(true);
                var playerLvlEnough = true;
                if (BuildingMagmatit.NextLevel.Building.PlayerLevel > ModelGame.I.Player.Level.CurrentValue)
                {
                    playerLvlEnough = false;
                    UpgradeGroup.gameObject.SetActive(false);
                    LevelReqLevelLabel.text = BuildingMagmatit.NextLevel.Building.PlayerLevel.ToString();
                    LevelReqGroup.gameObject.SetActive(true);
                }
                else
                {
                    LevelReqGroup.gameObject.SetActive(false);
                    UpgradeGroup.gameObject.SetActive(true);

                    BuildingPolygonController.SetPrice(BuildingMagmatit.BuildPrice, CostGrid, CellPrefab, null, true, Constants.ColorsNames.Snow);

                    var timespan = BuildingMagmatit.TotalBuildTimeSpan;
                    UpTimer.text = "{0:D2}:{1:D2}:{2:D2}".F((int)timespan.TotalHours, timespan.Minutes, timespan.Seconds);
                    UpTimer.enabled = true;
                }

                if (playerLvlEnough)
                {
                    Button.isEnabled = true;
                    ButtonLabel.color = Constants.GreenTextColorRGBA;
                    Utils.SetSprite(ButtonBack, "button_green");
                }
                else
                {
                    Button.isEnabled = false;
                    ButtonLabel.color = Constants.GrayTextColorRGBA;
                    Utils.SetSprite(ButtonBack, "button_gray");
                }

                ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("BuildImprove");
            }
            else
            {
                MaxLevelReachedGroup.gameObject.SetActive(true);
                UpgradeTimerGroup.gameObject.SetActive(false);
            }
        }


        // Stretches the button background to the label's printed width in world units plus 80;
        // e.g. a printed width of 10 at label scale 20 gives 280.
        ButtonBack.transform.localScale =
            new Vector3(
                ButtonLabel.font.CalculatePrintedSize(ButtonLabel.text, true, UIFont.SymbolStyle.Colored).x *
                ButtonLabel.transform.localScale.x + 80, ButtonBack.transform.localScale.y, ButtonBack.transform.localScale.z);
    }

    /// <summary>
    /// When idle, StartBuild receives the button's object; while building, CompleteBuild runs and,
    /// if it returns true, the change is published and both panels are redrawn.
    /// </summary>
    private void OnButtonClick(GameObject sender)
    {
        if (BuildingMine != null)
        {
            if (!BuildingMine.IsBuildProcess)
            {
                BuildingMine.StartBuild(Button.gameObject);
            }
            else
            {
                if (BuildingMine.CompleteBuild(sender.transform))
                {
                    CommandsStreams.Main.OnNext(new LocationCurrentBuildingChange { Building = BuildingMine });
                    Init();
                    TopPanel.Init();
                }
            }
        }
        if (BuildingKristalit != null)
        {
            if (!BuildingKristalit.IsBuildProcess)
            {
                BuildingKristalit.StartBuild(Button.gameObject);
            }
            else
            {
                if (BuildingKristalit.CompleteBuild(sender.transform))
                {
                    CommandsStreams.Main.OnNext(new LocationCurrentBuildingChange { Building = BuildingKristalit });
                    Init();
                    TopPanel.Init();
                }
            }
        }
        if (BuildingMagmatit != null)
        {
            if (!BuildingMagmatit.IsBuildProcess)
            {
                BuildingMagmatit.StartBuild(Button.gameObject);
            }
            else
            {
                if (BuildingMagmatit.CompleteBuild(sender.transform))
                {
                    CommandsStreams.Main.OnNext(new LocationCurrentBuildingChange { Building = BuildingMagmatit });
                    Init();
                    TopPanel.Init();
                }
            }
        }

    }

    /// <summary>
    /// Runs every frame during a build: the slider shows progress from 0 to 1, the timer label
    /// shows hours, minutes and seconds to the end, and the button text follows the falling finish
    /// cost.
    /// </summary>
    void Update()
    {
        if (BuildingMine != null && BuildingMine.IsBuildProcess)
        {
            TimerLabel.text = string.Empty;
            ProgressSlider.sliderValue = BuildingMine.BuildTimer.Progress01;
            int h, m, s;
            TimeEvents.Main.GetTimeToEnd(BuildingMine.BuildTimer, out h, out m, out s);
            TimerLabel.text = string.Format(ModelGame.I.ServerData.GetPhrase("BuildTime"), h, m, s);
            ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("SearchDontWait") + ModelGame.I.GetTimeCostInTimeOrDiamondsText(BuildingMine.BuildTimer.TimeLeft);
        }
        if (BuildingKristalit != null && BuildingKristalit.IsBuildProcess)
        {
            TimerLabel.text = string.Empty;
            ProgressSlider.sliderValue = BuildingKristalit.BuildTimer.Progress01;
            int h, m, s;
            TimeEvents.Main.GetTimeToEnd(BuildingKristalit.BuildTimer, out h, out m, out s);
            TimerLabel.text = string.Format(ModelGame.I.ServerData.GetPhrase("BuildTime"), h, m, s);
            ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("SearchDontWait") + ModelGame.I.GetTimeCostInTimeOrDiamondsText(BuildingKristalit.BuildTimer.TimeLeft);
        }
        if (BuildingMagmatit != null && BuildingMagmatit.IsBuildProcess)
        {
            TimerLabel.text = string.Empty;
            ProgressSlider.sliderValue = BuildingMagmatit.BuildTimer.Progress01;
            int h, m, s;
            TimeEvents.Main.GetTimeToEnd(BuildingMagmatit.BuildTimer, out h, out m, out s);
            TimerLabel.text = string.Format(ModelGame.I.ServerData.GetPhrase("BuildTime"), h, m, s);
            ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("SearchDontWait") + ModelGame.I.GetTimeCostInTimeOrDiamondsText(BuildingMagmatit.BuildTimer.TimeLeft);
        }
    }

    /// <summary>
    /// Each info click opens a message box anchored at the screen position of the label or group
    /// that was clicked.
    /// </summary>
    private void OnCapacityClick()
    {
        GUIController.I.ShowMessageBox("CapacityDescriptionText", "Close", null, false, GUIController.CalculateScreenPoint(CapacityLabel.gameObject));
    }

    private void OnIncomeClick()
    {
        GUIController.I.ShowMessageBox("IncomeDescriptionText", "Close", null, false, GUIController.CalculateScreenPoint(IncomeLabel.gameObject));
    }


    private void OnLevelReqClick()
    {
        GUIController.I.ShowMessageBox("LevelRequired", "Close", null, false, GUIController.CalculateScreenPoint(LevelReqGroup.gameObject));
    }
}
