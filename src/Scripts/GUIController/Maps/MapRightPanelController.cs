/*
 * Drives the map's right panel, which shows the current map's title and its terraforming progress
 * as a slider and a percentage. Subscriptions are created in Start and released in OnDestroy, so
 * the panel keeps reacting while disabled. Start also primes the view with the current map. A map
 * change, or a switch to the main map, calls AnimateStatus, which tweens MapProgress over one
 * second and re-fits the title background shortly after.
 */
using System;

using Evolution.GameModel;

using static Evolution.GameModel.ModelMap;
using static Evolution.GameModel.ModelLocation;

using Evolution.Protocols.Game;

using Assets.Plugins.Evolution.Util;

using UnityEngine;
using Debug = UnityEngine.Debug;

public class MapRightPanelController : MonoBehaviour
{
    public UISlider Indicator;
    public UILabel IndicatorValue;

    public UILabel MapName;
    public UISlicedSprite TextBg;

    public UISprite Strongbox;

    private Yarx.CompositeDisposable _subscriptions;

    private float _mapProgress = 0.0f;

    /// <summary>
    /// The setter updates both views; for example, 0.456 shows "46%" and sets the slider to 0.456.
    /// </summary>
    public float MapProgress
    {
        get
        {
            return _mapProgress;
        }
        set
        {
            _mapProgress = value;

            IndicatorValue.text = string.Format("{0}%", Mathf.RoundToInt(_mapProgress * 100.0f).ToString());
            Indicator.sliderValue = _mapProgress;
        }
    }

    private void TuneLableBg()
    {
        // The title width in pixels is its relative size times its scale; the background gets 32
        // extra.
        var tw = MapName.relativeSize.x * MapName.transform.localScale.x;

        TextBg.transform.localScale = new Vector3(tw.RoundToInt() + 32, TextBg.transform.localScale.y, 1);
        TextBg.MakePixelPerfect();
    }

    #region MonoBehaviour

    private void OnEnable ()
    {
        TuneLableBg();
    }

    private void Start ()
    {
        _subscriptions = new Yarx.CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<CurrentPlaceChanged>(OnCurrentMapChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));

        OnCurrentMapChanged(new CurrentPlaceChanged(ModelGame.I.CurrentMap));
    }

    private void OnGUIAfterSwitch (GUIAfterSwitch guiAfterSwitch)
    {
        if (guiAfterSwitch.Next == GUIType.MainMap)
        {
            var map = ModelGame.I.CurrentMap;
            AnimateStatus(map);
        }
    }

    private void OnDestroy()
    {
        _subscriptions.Dispose();
    }

    #endregion MonoBehaviour

    #region Subscriptions

    private void OnCurrentMapChanged(CurrentPlaceChanged msg)
    {
        if (msg.NewMap == null)
        {
            return;
        }

        MapName.text = msg.NewMap.Data.Title;
        AnimateStatus(msg.NewMap);
    }

    private void AnimateStatus(ModelMap map)
    {
        // The strongbox is hidden once the status reaches 1.
        var invalidShow = map.GetTerraStatus() >= 1.0f;
        Strongbox.enabled = !invalidShow;

        var status = map.GetTerraStatus();

        // Kills earlier tweens on this panel so that repeated calls do not fight over MapProgress.
        Go.killAllTweensWithTarget(this);
        // An empty 0.06 s tween, used only to run TuneLableBg after a short delay following the
        // title change.
        Go.to(this, 0.06f, new TweenConfig().setOnCompleteHandler((at) =>
        {
            TuneLableBg();
            })); 
        // Tweens MapProgress by its property name to the absolute status value; the setter updates
        // the label and slider on each step.
        Go.to(this, 1.0f, new TweenConfig().floatProp("MapProgress", status, false));
    }

    private void ClickHandler(GameObject button)
    {
        var map = ModelGame.I.CurrentMap;
        var invalidShow = map.GetTerraStatus() >= 1.0f;

        // Pushes the WholeSectorTerraformed screen only while the status is below 1.
        if (!invalidShow)
        {
            GUIController.I.Push(GUIType.WholeSectorTerraformed);
        }
    }

    #endregion Subscriptions

}
