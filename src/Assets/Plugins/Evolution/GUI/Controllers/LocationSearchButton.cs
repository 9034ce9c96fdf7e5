/*
 * Drives one search-point button on the location map for a Mine. The background sprite shows
 * whether the point is opened, and the search or in-progress icon follows the mine's state. Init
 * must run before Update or UpdateState, since they read the mine and the icon children that Init
 * finds. While the mine is in progress, the label counts down and the slider empties. ShowAnim
 * plays a half-second scale-in, and state is refreshed after each switch to the Location screen.
 */
using Assets.Plugins.Evolution.Util;
using Assets.Plugins.GameModel;
using Evolution.Protocols;
using Evolution.Util;
using System;
using UnityEngine;
using Yarx;

/// <summary>
/// Controls a single build squad search screen item.
/// </summary>
internal class LocationSearchButton : MonoBehaviour
{
    internal LocationMapController Controller;
    private Transform _icoSearch;
    private Transform _icoInprogress;
    private Mine _point;

    private CompositeDisposable _subscriptions;

    #region Inspector

    public UISprite BackSprite;
    public UILabel SearchProgressLabel;
    public UISlider SearchProgressSlider;

    public AnimationCurve AnimationCurve;

    #endregion

    internal Mine Point
    {
        get { return _point; }
    }

    private void Start()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));
    }

    private void OnGUIAfterSwitch(GUIAfterSwitch msg)
    {
        if (msg.Next == GUIType.Location)
        {
            UpdateState();
        }
    }

    private void OnDestroy()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    internal void Init(Mine point)
    {
        _point = point;

        // Found by child name; the prefab must contain both, since UpdateState uses them without
        // checks.
        _icoSearch = Utils.FindChildByName(transform, "button_search");
        _icoInprogress = Utils.FindChildByName(transform, "button_inprogress");

        UpdateState();

        // Reset after UpdateState, so any scale-in requested before Init is cancelled.
        _showAnim = -1;
    }

    internal void UpdateState()
    {
        
        if (_point.IsOpened)
        {
            Utils.SetSprite(BackSprite, "search_search");
        }
        else
        {
            Utils.SetSprite(BackSprite, "search_target_orange");
        }

        // An empty mine hides both icons, whatever its state.
        if (_point.IsEmpty)
        {
            _icoInprogress.gameObject.ShowWidgetsRecursively(false);
            _icoSearch.gameObject.ShowWidgetsRecursively(false);
        }
        else if (_point.State == Mine.StateE.InProgress)
        {
            _icoInprogress.gameObject.ShowWidgetsRecursively(true);
            _icoSearch.gameObject.ShowWidgetsRecursively(false);
        }
        else
        {
            _icoInprogress.gameObject.ShowWidgetsRecursively(false);
            _icoSearch.gameObject.ShowWidgetsRecursively(true);
        }
    }

    #region UI callbacks

    private void ClickHandler(GameObject go)
    {
        Controller.ClickedOnSearchPoint(go, _point);
    }

    private void PressHandler(GameObject go)
    {
    }

    #endregion

    private float _showAnim = -1;

    private void Update()
    {
        if (_point.State == Mine.StateE.InProgress)
        {
            TimeSpan ls = _point.TimeLeft;
            SearchProgressLabel.text = string.Format("{0:00}:{1:00}:{2:00}", (int) ls.TotalHours, ls.Minutes, ls.Seconds);
            
            // Progress01 rising from 0 to 1 makes the slider fall from full to empty.
            SearchProgressSlider.sliderValue = 1 - _point.Progress01;
        }

        if (_showAnim >= 0)
        {
            // Time is normalised to the half-second length, so after 0.25 s the curve is read at
            // 0.5.
            float time = Mathf.Clamp(_showAnim/0.5f, 0, 1);
            transform.localScale = Vector3.one * AnimationCurve.Evaluate(time);

            if (time < 1)
            {
                _showAnim += Time.deltaTime;
            }
            else
            {
                // -1 marks that no animation is running; the final frame has already applied the
                // curve at time 1.
                _showAnim = -1;
            }
        }
    }

    public void ShowAnim()
    {
        _showAnim = 0;
    }
}
