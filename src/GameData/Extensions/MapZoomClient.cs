/*
 * Handles pinch-zoom and camera moves on the location map, with the map scale on this transform,
 * the drag panel's position, and a UIPanel clip range kept centred on the visible area. Init
 * subscribes to pinch input and GUI switch commands. Pinch steps scale the map around the pinch
 * point through SetZoom, and a pinch end starts a tween that eases the scale back into the stable
 * range. Every scale change ends in ShoutZoom, which clears the pinch lock, publishes the zoom to
 * UnzoomClient and broadcasts a "Zoom" message. Camera moves requested while unfocused are stored
 * and replayed by ApplyFocus when the location GUI returns.
 */
using System;
using Assets.Plugins.Common;
using Assets.Plugins.TiledLocation;
using static Assets.Plugins.TiledLocation.MaskSpaceModel;
using Evolution.GameModel;
using Yarx;
using UnityEngine;

public class MapZoomClient : MonoBehaviour
{
    /// <summary>
    /// Hard limits applied by SetZoom. A pinch may overshoot the stable range up to these limits,
    /// and a pinch end then tweens back into [_minStableScale, maxStableScale].
    /// </summary>
    private const float minScale = 0.4f;
    private const float maxScale = 1.2f;
    private const float maxStableScale = 1;
    private GUIType _current;


    /// <summary>
    /// True while the location GUI is active; when false, MoveTo stores its target in _moveTarget
    /// instead of moving.
    /// </summary>
    private bool _focused;


    public UIDraggablePanel Panel;
    public UIPanel UIPanel;

    private TweenConfig _onScaleHalf;

    private TweenConfig _onScaleOne;

    private TweenConfig _onUnzoomComplete;

    /// <summary>
    /// Set when a pinch ends and cleared by ShoutZoom when the snap-back tween completes, so
    /// pinches are ignored while the map eases back.
    /// </summary>
    private bool _locked;
    private CompositeDisposable _subscriptions;

    private bool _handlePinches = true;
    /// <summary>
    /// Deferred MoveTo target; -1 in both components means no target is pending.
    /// </summary>
    private Vector2 _moveTarget = -Vector2.one;
    /// <summary>
    /// PersistId of the last focused location, or -1 for none. ApplyFocus compares against it to
    /// detect a change, and Reset makes the next focus count as a change.
    /// </summary>
    private int _locationdId = -1;

    /// <summary>
    /// Pinch Change multiplies the gesture factor by this begin scale; ZoomTweenProperty reuses the
    /// pivot below so the snap-back keeps the same point in place.
    /// </summary>
    private float _scaleAtBegin = 1f;
    private Vector3 _scalePivotScreen = Vector3.zero;


    /// <summary>
    /// Replaced in Init by 0.5 on screens up to 1024 wide and 0.6 on wider ones.
    /// </summary>
    private float _minStableScale = 0.5f;
    public LocationMapController Owner { get; private set; }


    public void Init(LocationMapController owner)
    {
        Owner = owner;
        int w = UICamera.ScreenWidth2D;
        int h = UICamera.ScreenHeight2D;
        // The clip area covers the screen with its centre at (w/2, -h/2), the same clip-centre
        // relation SetZoom and MoveTo use for a panel at the origin.
        UIPanel.clipRange = new Vector4(w/2, -h/2, w, h);

        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(InputManager.Pinches.Subscribe(OnPinches));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIBeforeSwitch>(OnGUIBeforeSwitch));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));
        // Pinch handling and dragging return when a spring move finishes, pairing with MoveTo
        // turning them off.
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISpringFinished>(x => { HandlePinches(true); }));

        _minStableScale = UICamera.ScreenWidth2D <= 1024 ? 0.5f : 0.6f;

        // ApplyFocus runs even when unfocused, so the first camera position is set up during Init.
        _focused = GameController.I.IsOnLocation;
        ApplyFocus();
    }

    private void OnDestroy()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
        Go.killAllTweensWithTarget(transform);
        // Resetting the shared zoom keeps UnzoomClient objects enabled later from taking this
        // map's scale.
        UnzoomClient.CurrentZoom = 1;
    }


    private void ApplyFocus()
    {
        // A change is a new location id, or losing the location after having one; on a change the
        // zoom returns to 1 and the panel position is reset.
        bool locationChanged = false;

        if (ModelGame.I.CurrentLocation != null)
        {
            locationChanged = !ModelGame.I.CurrentLocation.CompareId(_locationdId);
            _locationdId = ModelGame.I.CurrentLocation.PersistId;
        }
        else
        {
            locationChanged = !(_locationdId == -1);
            _locationdId = -1;
        }

        if (locationChanged)
        {
            ZoomToOne(false);
        }


        ModelBuilding center = Owner.Location.Builder.GetBase(true);

        // Camera target priority: a pending deferred target first, then, only on a location
        // change, the explorer's current coordinate, the start zone centre, and finally the base
        // building's zone.
        if (_moveTarget.x != -1 && _moveTarget.y != -1)
        {
            InstantMoveTo(_moveTarget, true);
            _moveTarget = -Vector2.one;
        }
        else if (locationChanged && Owner.Location.Explorer.CurrentExpCoord != null)
        {
            var receivingData = Owner.Location.Explorer.CurrentExpCoord;
            InstantMoveTo(Location.TileToViewport(receivingData), true);
        }
        else if (locationChanged && ModelGame.I.CurrentLocation.Explorer.StartZone != null)
        {
            var center2 = ModelGame.I.CurrentLocation.Explorer.StartZone.GetCenter();
            var result2 = Location.TileToViewport(center2);
            InstantMoveTo(result2, true);
        }
        else
        {
            if (locationChanged && center != null)
                InstantMoveTo(Location.TileToViewport(center.ZoneCoord), true);
        }

        // Broadcast without a ping so children match the current scale even when nothing changed.
        ShoutZoom(false);
    }


    /// <summary>
    /// Only gaining focus does work; losing it just makes MoveTo defer targets.
    /// </summary>
    private void SetFocus(bool value)
    {
        _focused = value;
        if (_focused)
        {
            ApplyFocus();
        }
    }

    private void HandlePinches(bool value)
    {
        // Pinching and panel dragging are switched together.
        _handlePinches = value;
        if (Panel != null)
        {
            Panel.enabled = value;
        }
    }

    /// <summary>
    /// Each config is built once and reused, so the target scale is _minStableScale as read at
    /// first use, which Init has already set. Completion calls ShoutZoom(true), unlocking pinches
    /// and pinging the panel.
    /// </summary>
    private TweenConfig OnScaleHalf
    {
        get
        {
            if (_onScaleHalf == null)
            {
                TweenConfig config = new TweenConfig();
                config.onCompleteHandler = _ => ShoutZoom(true);
                _onScaleHalf = config.addTweenProperty(new ZoomTweenProperty(this, _minStableScale));
            }
            return _onScaleHalf;
        }
    }

    private TweenConfig OnScaleOne
    {
        get
        {
            if (_onScaleOne == null)
            {
                TweenConfig config = new TweenConfig();
                config.onCompleteHandler = _ => ShoutZoom(true);
                _onScaleOne = config.addTweenProperty(new MapZoomClient.ZoomTweenProperty(this, maxStableScale));
            }
            return _onScaleOne;
        }
    }

    private TweenConfig OnUnzoomComplete
    {
        get
        {
            if (_onUnzoomComplete == null)
            {
                // Has no scale property: a short tween used only to fire ShoutZoom when a pinch
                // ends inside the stable range.
                TweenConfig config = new TweenConfig();
                config.onCompleteHandler = _ => ShoutZoom(true);
                _onUnzoomComplete = config.action(ShoutZoom);
            }
            return _onUnzoomComplete;
        }
    }

    private void OnGUIBeforeSwitch(GUIBeforeSwitch obj)
    {
        // Leaving the location GUI turns off input and focus; entering it refocuses at once, while
        // pinch input waits for GUIAfterSwitch.
        if (obj.Current == GUIType.Location && obj.Next != GUIType.Location)
        {
            HandlePinches(false);
            SetFocus(false);
        }

        else if (obj.Next == GUIType.Location)
        {
            SetFocus(true);
        }
    }

    private void OnGUIAfterSwitch(GUIAfterSwitch guiAfterSwitch)
    {
        if (guiAfterSwitch.Next == GUIType.Location)
        {
            HandlePinches(true);
        }
    }

    private void OnPinches(Tuple<InputManager.PinchPhase, float, float> triple)
    {
        // Pinches are ignored outside the location GUI, during a tutorial, while HandlePinches has
        // disabled them, or while a snap-back holds _locked.
        if (!_handlePinches || GUIController.I.CurrentGUI != GUIType.Location || TutorialsController.I.IsTutorNow ) return;
        if (_locked) return;

        switch (triple.Item1)
        {
            case InputManager.PinchPhase.Begin:
            {
                // Stopping tweens and the panel springs keeps them from fighting the gesture over
                // scale and position.
                Go.killAllTweensWithTarget(transform);
                Panel.DisableSpring();
                Panel.DisableSpringDrag();
                _scaleAtBegin = transform.localScale.x;
                // Converts the pinch point to the space SetZoom uses for its pivot: y flipped and
                // scaled by UICamera.Scale.
                _scalePivotScreen = new Vector3(triple.Item2, -triple.Item3, 0) * UICamera.Scale;
            }
                break;
            case InputManager.PinchPhase.Change:
            {
                // Item2 is relative to the gesture start: begin scale 0.8 with factor 1.25 gives
                // 1.0. SetZoom then clamps the result to [0.4, 1.2].
                SetZoom(triple.Item2 * _scaleAtBegin, false, true, _scalePivotScreen);
            }
                break;
            case InputManager.PinchPhase.End:

                Vector3 currentScale = transform.localScale;
                // Released at 1.15, the scale eases to 1 over 0.5 s. Released at 0.45 on a
                // 1024-wide screen, it eases to 0.5. Otherwise a 0.1 s empty tween only broadcasts
                // the zoom.
                if (currentScale.x > maxStableScale)
                {
                    Go.to(transform, 0.5f, OnScaleOne);
                }
                else if (transform.localScale.x < _minStableScale)
                {
                    Go.to(transform, 0.5f, OnScaleHalf);
                }
                else
                {
                    Go.to(transform, 0.1f, OnUnzoomComplete);
                }
                // Stays locked until the chosen tween's completion calls ShoutZoom.
                _locked = true;

                break;
            default:
                Utils.LogWarning("Unexcepted pinchPhase '{0}'", triple.Item1);
                break;
        }
    }

    public void ShoutZoom()
    {
        ShoutZoom(false);
    }

    public void ShoutZoom(bool ping)
    {
        // CurrentZoom lets UnzoomClient objects enabled later pick up the scale; BroadcastMessage
        // reaches Zoom methods on this object and its children without requiring any.
        float zoom = transform.localScale.x;
        UnzoomClient.CurrentZoom = zoom;
        gameObject.BroadcastMessage("Zoom", zoom, SendMessageOptions.DontRequireReceiver);
        _locked = false;
        if (ping)
        {
            Panel.Ping();
        }
    }

    public void MoveTo(Vector2 target, float strength = 8, bool immediately = false)
    {

        if (Panel == null || Panel.transform == null)
        {
            return;
        }

        // A later deferred target overwrites an earlier one; ApplyFocus performs it on the next
        // focus.
        if (!immediately && !_focused)
        {
            _moveTarget = target;
            return;
        }

        // The target is in unscaled map coordinates. The offset is scaled by zoom and clamped so
        // the scaled square map still covers the clip. With zoom 1, ViewportSize 2000 and clip
        // 1024x768, target (1500, -1000) gives x = -988, clamped to -976, and y = 616, which stays
        // within [0, 1232].
        Vector3 targetPos = new Vector3(target.x, target.y)*GetZoomK();
        Vector4 clip = UIPanel.clipRange;
        Vector2 panelPos = new Vector2(MaskSpaceModel.Location.ViewportSize, MaskSpaceModel.Location.ViewportSize)*GetZoomK();

        targetPos.x = Mathf.Clamp(-targetPos.x + clip.z/2, -panelPos.x + clip.z, 0);
        targetPos.y = Mathf.Clamp(-targetPos.y - clip.w/2, 0, panelPos.y - clip.w);
        targetPos.z = 0;


        // Input stays off until GUISpringFinished turns it back on.
        HandlePinches(false);
        SpringPanel.Begin(Panel.gameObject, targetPos, strength, true, 1.0f, false);
    }

    public void InstantMoveTo(Vector2 target, bool immediately = false)
    {
        // Strength 100 makes the spring settle almost at once, compared with the default 8.
        MoveTo(target, 100, immediately);
    }


    public void SetZoom(float value, bool ping, bool alignPivot, Vector3 screenPivot)
    {
        // The pivot is found in map-local coordinates before and after scaling; moving the panel
        // by their difference, scaled by zoom, keeps that map point under the same screen
        // position.
        Matrix4x4 oldMatrix = Utils.GetLocalMatrix(Panel.transform)*Utils.GetLocalMatrix(transform);
        Matrix4x4 inverseOld = oldMatrix.inverse;
        Vector3 pivotPanelOld = inverseOld.MultiplyPoint(screenPivot);

        value = Mathf.Clamp(value, minScale, maxScale);
        transform.localScale = new Vector3(value, value, 1);

        Matrix4x4 newMatrix = Utils.GetLocalMatrix(Panel.transform)*Utils.GetLocalMatrix(transform);
        Matrix4x4 inverseNew = newMatrix.inverse;

        if (alignPivot)
        {
            Vector3 pivotPanelNew = inverseNew.MultiplyPoint(screenPivot);

            Vector3 move = Panel.transform.localPosition + (pivotPanelNew - pivotPanelOld) * GetZoomK();

            move.z = 0;
            Panel.transform.localPosition = move;
            // The clip centre follows the panel: x = -pos.x + width/2 and y = -pos.y - height/2.
            Vector4 vClip = this.UIPanel.clipRange;
            vClip.x = -move.x + vClip.z/2;
            vClip.y = -move.y - vClip.w / 2;
            this.UIPanel.clipRange = vClip;

        }

        // Each pinch step and tween tick also clears _locked and broadcasts the new scale.
        ShoutZoom(ping);
    }


    public void SetZoom(float value, bool ping = true)
    {
        // Without pivot alignment only the scale changes; the panel position and clip range stay
        // as they were.
        SetZoom(value, ping, false, Vector3.zero);
    }

    public void ZoomToOne(bool ping = true)
    {
        SetZoom(1, ping);
        // Also returns the panel to its reset position after the scale jump.
        Panel.ResetPosition();
    }

    public float GetZoomK()
    {
        return transform.localScale.x;
    }

    public void Reset()
    {
        _locationdId = -1;
    }


    /// <summary>
    /// Returns the clip centre divided by zoom, giving unscaled map coordinates; the division is
    /// skipped at zoom 0.
    /// </summary>
    public Vector2 GetCamPos()
    {
        Vector2 result;

        var vClip = this.UIPanel.clipRange;
        result = new Vector2(vClip.x, this.UIPanel.clipRange.y);

        if (GetZoomK() != 0)
        {
            result = result/GetZoomK();
        }

        return result;
    }
    /// <summary>
    /// Animates the owner's zoom by calling SetZoom on every tick, pivoting around the last pinch
    /// point.
    /// </summary>
    public class ZoomTweenProperty : AbstractTweenProperty
    {
        private MapZoomClient _owner;
        private float _startScale;
        private float _endValue;

        public ZoomTweenProperty(MapZoomClient owner, float endValue)
            : base(false)
        {
            _owner = owner;
            _endValue = endValue;
        }

        public override void prepareForUse()
        {
            // Captured when the tween is prepared, so a cached config eases from whatever scale
            // the pinch left.
            _startScale = _owner.GetZoomK();
        }

        public override void tick(float totalElapsedTime)
        {
            // Eased 0..1 progress over the tween duration, interpolated between the start and end
            // scales.
            float percValue = _easeFunction(totalElapsedTime, 0, 1, _ownerTween.duration);
            float newValue = Mathf.Lerp(_startScale, _endValue, percValue);
            _owner.SetZoom(newValue, false, true, _owner._scalePivotScreen);
        }
    }
}
