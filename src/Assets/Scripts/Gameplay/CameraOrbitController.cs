/*
 * Orbits the shared camera around Target using a yaw, pitch and distance that one-finger drags,
 * the mouse scroll wheel and pinch events change. Each Update wraps and clamps these values,
 * places the camera on the orbit and aims it at Target. It then runs a small state machine: a
 * drag, scroll or pinch records the current pose, and after 1.5 idle seconds the pose eases back
 * to the defaults over 0.5 seconds. A content-loaded command snaps the camera straight to the
 * default pose.
 */
using UnityEngine;
using Yarx;
using System;

public class CameraOrbitController : MonoBehaviour
{
    private const float DEFAULT_DISTANCE = 5;
    private const float DEFAULT_X_ROT = 180;
    private const float DEFAULT_Y_ROT = 20;

    public Transform Target;
    public float XSpeed = 10f;
    public float YSpeed = 10f;
    public float PinchSpeed = 10f;
    public float MinDistance = 3.3f;
    public float MaxDistance = 100f;
    public float Smoothness = 0.9f;

    /// <summary>
    /// Created anew on every enable and disposed on disable, so the command and pinch handlers run
    /// only while the component is enabled.
    /// </summary>
    private CompositeDisposable _subscriptions;
    private float _xRotation = 180f;
    private float _yRotation = 20f;
    private float _distance = 5f;
    /// <summary>
    /// Drag and Pinch last only until the next Update, which turns them into WaitAfterDrag; they
    /// just mark that input happened.
    /// </summary>
    private CameraOrbitState _currentState;

    private Touch _touch;
    private Vector3 _mousePos;
    private float _lastDist;
    private float _curDist;

    /// <summary>
    /// Pose captured when input stops; TransitionToDefault lerps from these values back to the
    /// DEFAULT_ constants.
    /// </summary>
    private float _startDistance;
    private float _startXRot;
    private float _startYRot;
    private float _startScale = 1f;

    /// <summary>
    /// Seconds spent in the current timed state; reset to 0 on each Drag or Pinch and again on
    /// entering TransitionToDefault.
    /// </summary>
    private float _timer = -1;
    private float _waitAfterDragDuration = 1.5f;
    private float _transitionDuration = 0.5f;
    
    /// <summary>
    /// Set in Start and cleared in OnDestroy, so it is null before the first Start and after
    /// destruction.
    /// </summary>
    public static CameraOrbitController I { get; private set; }

    internal CameraOrbitState CurrentState
    {
        get { return _currentState; }
    }

    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<PlayerInfoViewerContentLoaded>(OnPlayerInfoViewerContentLoaded));
        _subscriptions.Add(
            InputManager.Pinches.Subscribe(OnPinches));
    }

    private void OnDisable()
    {
        _subscriptions.Dispose();
    }

    private void Start()
    {
        I = this;
    }

    private void OnDestroy()
    {
        I = null;
    }

    private void Update()
    {
        if (Input.touchCount == 1)
        {
            // The Pinch check blocks a drag only when a pinch event arrived after the previous
            // Update turned the state into WaitAfterDrag.
            if (Input.GetTouch(0).phase == TouchPhase.Moved && _currentState != CameraOrbitState.Pinch)
            {
                _touch = Input.GetTouch(0);
                // Pixel deltas become degrees: a 50-pixel horizontal move with XSpeed 10 adds 50 *
                // 10 * 0.02 = 10 degrees of yaw.
                _xRotation += _touch.deltaPosition.x * XSpeed * 0.02f;
                _yRotation -= _touch.deltaPosition.y * YSpeed * 0.02f;
                _currentState = CameraOrbitState.Drag;
            }
            
        }

        // Yaw is wrapped into 0..360, so 370 becomes 10, while pitch below is clamped to -10..80
        // rather than wrapped.
        while (_xRotation > 360)
        {
            _xRotation -= 360;
        }

        while (_xRotation < 0)
        {
            _xRotation += 360;
        }

        if (_yRotation > 80)
        {
            _yRotation = 80;
        }

        if (_yRotation < -10)
        {
            _yRotation = -10;
        }
        
        var scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll != 0)
        {
            // Scrolling up shortens the distance; storing it in _startDistance and marking Drag
            // restarts the idle wait from the new zoom.
            _distance -= scroll * PinchSpeed;
            _startDistance = _distance;
            _currentState = CameraOrbitState.Drag;
        }
        
        _mousePos = Input.mousePosition;

        if (_distance <= MinDistance)
        {
            _distance = MinDistance;
        }

        if (_distance >= MaxDistance)
        {
            _distance = MaxDistance;
        }
        
        
        var rotation = Quaternion.Euler(_yRotation, _xRotation, 0);
        // Each frame the camera moves 90% of the way (Smoothness 0.9) from its current rotation
        // toward the orbit rotation; a value of 1 would snap.
        rotation = Quaternion.Slerp(CameraController.I.SingleCamera.transform.rotation, rotation, Smoothness);
        // Places the camera _distance units behind Target along the rotated forward axis.
        var position = rotation * new Vector3(0.0f, 0.0f, -_distance) + Target.position;

        // Keeps the camera at least 0.05 above y = 0 even at low pitch.
        if (position.y < 0.05f)
        {
            position.y = 0.05f;
        }

        CameraController.I.SingleCamera.transform.position = position;
        // LookAt sets the final facing, and the next frame's Slerp starts from that facing.
        CameraController.I.SingleCamera.transform.LookAt(Target);


        switch (_currentState)
        {
            case CameraOrbitState.Default:
                break;
            case CameraOrbitState.WaitAfterDrag:
                // Counts up to _waitAfterDragDuration; any input during this wait sets Drag again,
                // which resets the timer and the captured pose.
                if (_timer <= _waitAfterDragDuration)
                {
                    _timer += Time.deltaTime;
                }
                else
                {
                    _timer = 0;
                    _currentState = CameraOrbitState.TransitionToDefault;
                }
                break;            
            case CameraOrbitState.TransitionToDefault:
                if (_timer <= _transitionDuration)
                {
                    _timer += Time.deltaTime;
                    // The timer is advanced before the lerp and Clamp01 caps the factor at 1, so
                    // the last step lands exactly on the defaults before the state becomes
                    // Default.
                    var lerpValue = Mathf.Clamp01(_timer / _transitionDuration);
                    _xRotation = Mathf.Lerp(_startXRot, DEFAULT_X_ROT, lerpValue);
                    _yRotation = Mathf.Lerp(_startYRot, DEFAULT_Y_ROT, lerpValue);
                    _distance = Mathf.Lerp(_startDistance, DEFAULT_DISTANCE, lerpValue);
                }
                else
                {
                    _currentState = CameraOrbitState.Default;
                }
                break;
            case CameraOrbitState.Drag:
            case CameraOrbitState.Pinch:
                // Captures the pose the later transition will start from and begins the idle wait.
                _timer = 0;
                _startDistance = _distance;
                _startXRot = _xRotation;
                _startYRot = _yRotation;
                _currentState = CameraOrbitState.WaitAfterDrag;
                break;
        }
    }

    private void OnPlayerInfoViewerContentLoaded(PlayerInfoViewerContentLoaded obj)
    {
        // Snaps to the default pose without the Slerp used in Update and cancels any pending wait
        // or transition.
        _distance = DEFAULT_DISTANCE;
        _xRotation = DEFAULT_X_ROT;
        _yRotation = DEFAULT_Y_ROT;

        _startDistance = _distance;
        _startXRot = _xRotation;
        _startYRot = _yRotation;

        _currentState = CameraOrbitState.Default;
        
        var rotation = Quaternion.Euler(_yRotation, _xRotation, 0);
        var position = rotation * new Vector3(0.0f, 0.0f, -_distance) + Target.position;

        if (position.y < 0.05f)
        {
            position.y = 0.05f;
        }

        CameraController.I.SingleCamera.transform.position = position;
        CameraController.I.SingleCamera.transform.LookAt(Target);
    }

    private void OnPinches(Tuple<InputManager.PinchPhase, float, float> obj)
    {
        switch (obj.Item1)
        {
            case InputManager.PinchPhase.Begin:
                _currentState = CameraOrbitState.Pinch;
                // The scale is relative to the default distance: at distance 10 it is 2.
                _startScale = _distance / DEFAULT_DISTANCE;
                break;
            case InputManager.PinchPhase.Change:
                _currentState = CameraOrbitState.Pinch;
                
                // Distance is inversely proportional to the pinch factor in Item2: with scale 2
                // and Item2 = 2 it becomes 2 * 0.5 * 5 = 5. A factor of 0 gives an infinite
                // distance, which the MaxDistance clamp caps.
                _distance = _startScale * (1f / Mathf.Clamp(obj.Item2, 0, obj.Item2)) * DEFAULT_DISTANCE;


                if (_distance <= MinDistance)
                {
                    _distance = MinDistance;
                }

                if (_distance >= MaxDistance)
                {
                    _distance = MaxDistance;
                }
                break;
            case InputManager.PinchPhase.End:
                break;
        }
    }

    internal enum CameraOrbitState
    {
        Default,
        WaitAfterDrag,
        TransitionToDefault,
        Drag,
        Pinch
    }
}
