/*
 * Drives the bottom panel of the resource storage screen: capacity bars for the first three stored
 * resources and the upgrade or speed-up button. Init reads ModelGame.I.CurrentShownBuilding. It
 * runs on a switch to this screen, on resource changes while this screen is current, on building
 * events for the same model, and after a successful early completion. While the building is in
 * progress, Update refreshes the progress slider, the timer and the speed-up price each frame. The
 * button starts a build, or finishes a running one early and then refreshes both this panel and
 * TopPanel.
 */
using System.Collections.Generic;
using Assets.Plugins;
using Assets.Plugins.GameModel;
using static Assets.Plugins.GameModel.Constants;
using Evolution.GameModel;
using Evolution.Protocols.Locations;
using Evolution.Util;
using ServerData;
using UnityEngine;
using Yarx;
using System;

public class BuildingResourceStorageBottomPanelController : MonoBehaviour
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

    private CompositeDisposable _subscription;
    private ModelBuildingResourceStorage _model;

    public BuildingResourceStorageTopPanelController TopPanel;
    public UILabel Res1Label;
    public UITiledSprite Res1BackSprite;
    public UITiledSprite Res1CurrentSprite;
    public UITiledSprite Res1NextSprite;
    public UILabel Res1ResIcoLabel;
    public UILabel Res2Label;
    public UITiledSprite Res2BackSprite;
    public UITiledSprite Res2CurrentSprite;
    public UITiledSprite Res2NextSprite;
    public UILabel Res2ResIcoLabel;
    public UILabel Res3Label;
    public UITiledSprite Res3BackSprite;
    public UITiledSprite Res3CurrentSprite;
    public UITiledSprite Res3NextSprite;
    public UILabel Res3ResIcoLabel;
    public UILabel UpTimer;

    public GameObject CellPrefab;

    private void OnEnable()
    {
        _subscription = new CompositeDisposable();
        _subscription.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
        _subscription.Add(CommandsStreams.Main.Subscribe<GUIBeforeSwitch>(OnGUIBeforeSwitch));
        _subscription.Add(CommandsStreams.Main.Subscribe<LocationBuildingEvent>(OnLocationBuildingEvent));
        // Any resource amount change re-runs Init, but only while this screen is the current GUI.
        _subscription.Add(CommandsStreams.ResChan.Subscribe(OnResourceChange));
    }

    private void OnResourceChange(Dictionary<Tuple<ServerData.Item.TypeE>, Tuple<int, int>> obj)
    {
        if (GUIController.I.CurrentGUI == GUIType.BuildingResourceStorage)
        {
            Init();
        }
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscription);
    }

    private void OnGUISwitch(GUISwitch msg)
    {
        if (msg.Next == GUIType.BuildingResourceStorage)
        {
            Init();
        }
    }

    private void OnGUIBeforeSwitch(GUIBeforeSwitch msg)
    {
        if (msg.Current == GUIType.BuildingResourceStorage)
        {
            // Leaving this screen asks the dialogs model to check whether to show a build-complete
            // dialog for the building.
            ModelGame.I.Dialogs.CheckBuildingCompleteDialog(_model.CurrentLevel.Building);
        }
    }

    private void OnLocationBuildingEvent(LocationBuildingEvent msg)
    {
        // Refreshes only for events about the model shown here, and makes that building the
        // current shown one first.
        if (msg.Building.Equals(_model))
        {
            ModelGame.I.CurrentShownBuilding = msg.Building;
            Init();
            TopPanel.Init();
        }
    }

    /// <summary>
    /// Bar widths are fractions of the background sprite's x scale; for example, a background of
    /// 300, a maximum of 10000, a current capacity of 2500 and a next capacity of 4000 give bars of
    /// 75 and 120 and the label "2500" followed by a green "+1500". With no next level, the next
    /// bar has zero width and no suffix is shown.
    /// </summary>
    void SetData(ServerData.Building.ResourceStorage.StorageResource res, ServerData.Building.ResourceStorage.StorageResource nextRes,
        UILabel countLabel, UILabel icoLabel, UISprite currentSprite, UISprite nextSprite, UISprite backSprite)
    {
        icoLabel.text = ResourceCounterController.GetItemIcon(res.Resource);
        var maxCapacity = _model.GetMaxCapacityForResource(res);
        var backScale = backSprite.transform.localScale.x;
        float current = res.Capacity;
        var cs = backScale*(current/maxCapacity);
        currentSprite.transform.localScale = new Vector3(cs, currentSprite.transform.localScale.y, currentSprite.transform.localScale.z);
        float next = 0;
        float ns = 0;
        if (nextRes != null)
        {
            next = nextRes.Capacity;
            ns = backScale*(next/maxCapacity);
        }
        nextSprite.transform.localScale = new Vector3(ns, nextSprite.transform.localScale.y, nextSprite.transform.localScale.z);
        countLabel.text = string.Concat(current, next > 0 ? string.Concat(Constants.GreenTextColorString,"+",next - current, "[-]") : string.Empty);
    }

    private void Init()
    {
        _model = (ModelBuildingResourceStorage)ModelGame.I.CurrentShownBuilding;
        // With fewer than three resources, the panel logs an error and is left unchanged, because
        // the three indexed slots below would not exist.
        if (_model.Meta.Resources.Count < 3)
        {
            Debug.LogError("Incorrect admin data! \n" + "Not enough resources added for level " + _model.CurrentLevel.Building.Level + "! \n" + "Need 4 resources, instead " + _model.Meta.Resources.Count);
            return;
        }
        ServerData.Building.ResourceStorage.StorageResource nextRes = null;
        // Each next-level capacity is taken from the same resource index in the next level's
        // metadata.
        if (_model.NextLevel != null)
            nextRes = ((ServerData.Building.ResourceStorage)_model.NextLevel.Building.Meta).Resources[0];
        SetData(_model.Meta.Resources[0], nextRes, Res1Label, Res1ResIcoLabel, Res1CurrentSprite, Res1NextSprite, Res1BackSprite);
        nextRes = null;
        if (_model.NextLevel != null)
            nextRes = ((ServerData.Building.ResourceStorage)_model.NextLevel.Building.Meta).Resources[1];
        SetData(_model.Meta.Resources[1], nextRes, Res2Label, Res2ResIcoLabel, Res2CurrentSprite, Res2NextSprite, Res2BackSprite);
        nextRes = null;
        if (_model.NextLevel != null)
            nextRes = ((ServerData.Building.ResourceStorage)_model.NextLevel.Building.Meta).Resources[2];
        SetData(_model.Meta.Resources[2], nextRes, Res3Label, Res3ResIcoLabel, Res3CurrentSprite, Res3NextSprite, Res3BackSprite);

        // There are three states: construction in progress, with a speed-up button; upgrade
        // available, showing cost or a level requirement; and maximum level, where the upgrade
        // group is hidden.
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
            // The button text joins the phrase with the time-or-diamonds cost for the remaining
            // build time; Update keeps it current.
            ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("SearchDontWait") + ModelGame.I.GetTimeCostInTimeOrDiamondsText(_model.BuildTimer.TimeLeft);
            UpTimer.enabled = false;
        }
        else if (_model.NextLevel != null)
        {
            NguiUtil.ShowWidgetsRecursively(MaxLevelReachedGroup, false);
            NguiUtil.ShowWidgetsRecursively(UpgradeTimerGroup, true);
            NguiUtil.ShowWidgetsRecursively(TimerGroup, false);
            var canDoUpgrade = true;
            // If the next level needs a higher player level than the current one, the cost group
            // is replaced by the required level and the button is greyed and disabled.
            if (_model.NextLevel.Building.PlayerLevel > (int)ModelGame.I.Player.Level.CurrentValue)
            {
                canDoUpgrade = false;
                NguiUtil.ShowWidgetsRecursively(UpgradeGroup, false);
                Utils.FindChildByName(LevelReqGroup.transform, "Label").GetComponent<UILabel>().text = _model.NextLevel.Building.PlayerLevel.ToString();
                NguiUtil.ShowWidgetsRecursively(LevelReqGroup, true);
                UpTimer.enabled = false;
            }
            else
            {
                NguiUtil.ShowWidgetsRecursively(LevelReqGroup, false);
                NguiUtil.ShowWidgetsRecursively(UpgradeGroup, true);
                // Fills CostGrid with one cell per price item, using CellPrefab.
                BuildingPolygonController.SetPrice(_model.BuildPrice, CostGrid, CellPrefab, null, true, ColorsNames.Snow);
                UpTimer.enabled = true;
                var tts = _model.TotalBuildTimeSpan;
                UpTimer.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)tts.TotalHours, tts.Minutes, tts.Seconds);
            }
            if (canDoUpgrade)
            {
                Button.isEnabled = true;
                ButtonLabel.NamedColor = (int)ColorsNames.ButtonGreenText;
                Utils.SetSprite(ButtonBack, "button_green");
            }
            else
            {
                Button.isEnabled = false;
                ButtonLabel.NamedColor = (int)ColorsNames.ButtonGrayText;
                Utils.SetSprite(ButtonBack, "button_gray");
            }
            ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("BuildImprove");
        }
        else
        {
            NguiUtil.ShowWidgetsRecursively(MaxLevelReachedGroup, true);
            NguiUtil.ShowWidgetsRecursively(UpgradeTimerGroup, false);
        }

        // Button width is the printed text width times the label's x scale plus 80; for example,
        // 200 × 0.5 + 80 = 180.
        ButtonBack.transform.localScale = new Vector3(
            ButtonLabel.font.CalculatePrintedSize(ButtonLabel.text, true, UIFont.SymbolStyle.Colored).x * ButtonLabel.transform.localScale.x + 80,
            ButtonBack.transform.localScale.y,
            ButtonBack.transform.localScale.z
            );
    }

    private void OnButtonClick(GameObject sender)
    {
        // Outside a build, the click starts one. During a build, it tries to complete it early; on
        // success, it broadcasts the building change and refreshes both panels.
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

    void Update()
    {
        if (_model != null && _model.IsBuildProcess)
        {
            TimerLabel.text = string.Empty;
            ProgressSlider.sliderValue = _model.BuildTimer.Progress01;
            int h, m, s;
            // Splits the time remaining on the build timer into hours, minutes and seconds for the
            // BuildTime phrase.
            Assets.Plugins.TimeEvents.Main.GetTimeToEnd(_model.BuildTimer, out h, out m, out s);
            TimerLabel.text = string.Format(ModelGame.I.ServerData.GetPhrase("BuildTime"), h, m, s);
            ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("SearchDontWait") + ModelGame.I.GetTimeCostInTimeOrDiamondsText(_model.BuildTimer.TimeLeft);
        }
    }

    private void OnLevelReqClick()
    {
        GUIController.I.ShowMessageBox("LevelRequired", "Close", null, false, GUIController.CalculateScreenPoint(LevelReqGroup));
    }
}
