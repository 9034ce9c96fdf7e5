/*
 * Drives the panel for a missile-producing building. It listens for GUI switches, a bomb-created
 * location event and resource changes, reads the building the game model is showing, and picks one
 * of four widget layouts from that building's state. Init also subscribes to the building's state
 * stream, so later state changes redraw the view. Update refreshes the production or recharge
 * countdowns every frame. Button handlers pass straight through to the building model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.Plugins.GameModel.Constants;
using Evolution;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Locations;
using Evolution.Util;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Collections;

public class BuildingZrkController : MonoBehaviour
{
    public GameObject ResPrefab;
    public UIGrid PriceGrid;
    public ResourceCounterController PriceTime;
    public UISprite BgSprite;
    public UIButton BuyButton;
    public UISprite BuyButtonSprite;
    public UILabel BuyButtonLabel;
    public UILabel TimerTotalLabel;
    public GameObject ResGroup;
    public GameObject TimerGroup;
    public GameObject UseGroup;
    public UILabel TimerLabel;
    public UISlider Timer;
    public UILabel DontWaitLabel;

    /// <summary>
    /// Holds the stream subscriptions made in OnEnable; OnDisable disposes it and sets it to null.
    /// </summary>
    private CompositeDisposable _subscriptions;
    /// <summary>
    /// Holds the subscription to the shown building's state stream; each Init disposes it and
    /// builds it again.
    /// </summary>
    private CompositeDisposable _modelSubscriptions;

    /// <summary>
    /// Set by Init from the game model's current building. The explicit cast throws if that
    /// building is of another type, and a null value passes through.
    /// </summary>
    private ModelBuildingZrk _building;

    public GameObject RechargeRoot;
    public UILabel RechargeTitleLabel;
    public UILabel RechargeButtonLabel;
    public UILabel RechargeTimerTimeLabel;
    public UISlider RechargeTimerSlider;
    public GameObject CellPrefab;

    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIBeforeSwitch>(OnGUIBeforeSwitch));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationZrkEvent>(OnLocationZrkEvent));
        _subscriptions.Add(CommandsStreams.ResChan.Subscribe(OnResourceChange));
        Utils.StretchScreenSprite(BgSprite);
    }

    private void OnResourceChange(Dictionary<Tuple<Item.TypeE>, Tuple<int, int>> obj)
    {
        // Resource changes also arrive while other screens are open, so the panel only redraws
        // while it is the current GUI.
        if (GUIController.I.CurrentGUI == GUIType.BuildingZrk)
        {
            Init();
        }
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
        Utils.DisposeAndSetNull(ref _modelSubscriptions);
    }

    private void OnLocationZrkEvent(LocationZrkEvent msg)
    {
        if (msg.EventType == LocationZrkEvent.EventTypeE.BombCreated)
        {
            Init();
        }
    }

    private void OnGUISwitch(GUISwitch msg)
    {
        if (msg.Next == GUIType.BuildingZrk)
        {
            Init();
        }
    }

    private void OnGUIBeforeSwitch(GUIBeforeSwitch msg)
    {
        // Runs as this panel is left, so it depends on an earlier Init having set _building.
        if (msg.Current == GUIType.BuildingZrk)
            ModelGame.I.Dialogs.CheckBuildingCompleteDialog(_building.CurrentLevel.Building);
    }

    private void Init()
    {
        _building = (ModelBuildingZrk) ModelGame.I.CurrentShownBuilding;
        // Dropping the old subscription first stops a previously shown building's state changes
        // from redrawing this panel.
        Utils.DisposeAndSetNull(ref _modelSubscriptions);
        if (_building != null)
        {
            _modelSubscriptions = new CompositeDisposable();
            _modelSubscriptions.Add(_building.StateView.Subscribe(OnBuildingStateChange));
        }
        InitView();
    }

    private void OnBuildingStateChange(ModelBuildingZrk.StateE obj)
    {
        InitView();
    }

    private void InitView()
    {
        // The branches are checked in order. A ProduceMissle state whose timer is already done
        // falls through to the final branch, which shows the purchase layout again.
        if (_building.State == ModelBuildingZrk.StateE.WithMissle)
        {
            InitViewWithMissle();
        }
        else if (_building.State == ModelBuildingZrk.StateE.ProduceMissle && !_building.ProduceTimer.Done)
        {
            InitViewUnfinishedProduceMissle();
        }
        else if (_building.State == ModelBuildingZrk.StateE.Recharge)
        {
            InitViewRecharge();
        }
        else
        {
            NguiUtil.ShowWidgetsRecursively(RechargeRoot, false);

            NguiUtil.ShowWidgetsRecursively(ResGroup);
            NguiUtil.ShowWidgetsRecursively(TimerGroup, false);
            NguiUtil.ShowWidgetsRecursively(UseGroup, false);
            // Copies the server's rocket price into item and count pairs, then removes Time
            // entries because the time is shown separately in TimerTotalLabel. For example, two
            // resources plus a Time entry give two price cells.
            Tuple<Item, int>[] prices = Utils.ConvertAll(ModelGame.I.ServerData.Settings.RocketPrice, a => Tuple.Create(a.Item, a.Count));
            List<Tuple<Item, int>> withoutTime = new List<Tuple<Item, int>>(prices);
            withoutTime.RemoveAll(a => a.Item1.Type == Item.TypeE.Time);
            BuildingPolygonController.SetPrice(withoutTime, PriceGrid, CellPrefab, normColor:ColorsNames.Snow);
            TimerTotalLabel.text = ProduceTimeText;
        }
    }

    /// <summary>
    /// Formats the building's full production duration, not the time still left.
    /// </summary>
    private string ProduceTimeText
    {
        get { return Utils.GetHoursMinutesSecondText(_building.ProduceTime); }
        
    }

    private void InitViewRecharge()
    {
        NguiUtil.ShowWidgetsRecursively(RechargeRoot);
        NguiUtil.ShowWidgetsRecursively(ResGroup, false);
        NguiUtil.ShowWidgetsRecursively(TimerGroup, false);
        NguiUtil.ShowWidgetsRecursively(UseGroup, false);
        RechargeTitleLabel.text = ModelGame.I.ServerData.GetPhrase("ZrkRechargeTitle");
        UpdateRechargeTimeInfo();
    }
    /// <summary>
    /// Called from both InitViewRecharge and Update, so the button cost, countdown text and slider
    /// always show the same remaining time.
    /// </summary>
    private void UpdateRechargeTimeInfo()
    {
        TimeSpan timerTimeLeft = _building.RechargeTimer.TimeLeft;        
        RechargeButtonLabel.text = ModelGame.I.ServerData.GetPhrase("SearchDontWait") + ModelGame.I.GetTimeCostInTimeOrDiamondsText(timerTimeLeft);
        RechargeTimerTimeLabel.text = Utils.GetHoursMinutesSecondText(timerTimeLeft);        
        RechargeTimerSlider.sliderValue = _building.RechargeTimer.Progress01;
    }

    private void InitViewWithMissle()
    {
        NguiUtil.ShowWidgetsRecursively(RechargeRoot, false);
        NguiUtil.ShowWidgetsRecursively(ResGroup, false);
        NguiUtil.ShowWidgetsRecursively(TimerGroup, false);
        NguiUtil.ShowWidgetsRecursively(UseGroup);
    }

    private void InitViewUnfinishedProduceMissle()
    {
        NguiUtil.ShowWidgetsRecursively(RechargeRoot, false);
        NguiUtil.ShowWidgetsRecursively(ResGroup, false);
        NguiUtil.ShowWidgetsRecursively(TimerGroup);
        NguiUtil.ShowWidgetsRecursively(UseGroup, false);
        // These first values use the full production time. While the timer runs, Update replaces
        // them with the remaining time on the next frame.
        TimerLabel.text = ProduceTimeText;
        DontWaitLabel.text = ModelGame.I.ServerData.GetPhrase("SearchDontWait") + ModelGame.I.GetTimeCostInTimeOrDiamondsText(_building.ProduceTime);
    }
    
    private void BuyButtonClick(GameObject sender)
    {
        // The panel only closes through Back when StartProduce reports that production started.
        if (_building.StartProduce(sender.transform))
        {
            GUIController.I.Back(false);
        }
    }

    private void BuyTimeButtonClick(GameObject sender)
    {
        // Checking the timer first means a production that has already finished is never completed
        // a second time.
        if (!_building.ProduceTimer.Done)
        {
            _building.CompleteProduce();
        }
    }

    private void OnRechargeClick()
    {
        _building.BuyRechargeTime();
    }

    private void Update()
    {
        // Nothing has been bound before the first Init, so there is nothing to refresh yet.
        if (_building == null)
        {
            return;
        }

        // Only a running production timer is redrawn. Once the timer is done, the labels keep
        // their last values until a state change or an Init redraws the view.
        if (_building.State == ModelBuildingZrk.StateE.ProduceMissle)
        {
            if (!_building.ProduceTimer.Done)
            {
                TimeSpan timerTimeLeft = _building.ProduceTimer.TimeLeft;
                TimerLabel.text = Utils.GetHoursMinutesSecondText(timerTimeLeft);
                Timer.sliderValue = _building.ProduceTimer.Progress01;
                DontWaitLabel.text = ModelGame.I.ServerData.GetPhrase("SearchDontWait") + ModelGame.I.GetTimeCostInTimeOrDiamondsText(timerTimeLeft);
            }
        }
        else if (_building.State == ModelBuildingZrk.StateE.Recharge)
        {
            UpdateRechargeTimeInfo();
        }
    }
}
