/*
 * Drives a tutorial hand that travels 400 units in the direction given by Direction, waits, and
 * then jumps back to its start. Start, OnEnable and the waiting branch of Update place the hand at
 * the same start point for each swipe type. Setup reruns that placement after a caller changes
 * Direction. Update alternates between a moving phase, which ends at the far edge, and a waiting
 * phase timed with unscaled real time.
 */
using UnityEngine;

public class SweepeHandController : MonoBehaviour
{
    public AnimationCurve Animation;
    private float _waitStartTime;
    public float WaitPause = 0.5f;
    /// <summary>
    /// True while travelling, false while holding at the end for WaitPause seconds.
    /// </summary>
    private bool _isMove = true;

    public float Speed = 8;

    public GestureManager.GestureType Direction = GestureManager.GestureType.SwipeDown;

    private Transform _me;

    void Start()
    {
        _me = gameObject.transform;

        if (Direction == GestureManager.GestureType.SwipeDown)
        {
            // Down starts at y = 200 and Up at y = -200, so each travels toward the opposite edge;
            // horizontal swipes likewise start on the side opposite to where they end.
            _me.localPosition = new Vector3(50, 200, _me.localPosition.z);
        }
        else if (Direction == GestureManager.GestureType.SwipeUp)
        {
            _me.localPosition = new Vector3(50, -200, _me.localPosition.z);
        }
        else if (Direction == GestureManager.GestureType.SwipeLeft)
        {
            _me.localPosition = new Vector3(200, 0, _me.localPosition.z);
        }
        else if (Direction == GestureManager.GestureType.SwipeRight)
        {
            _me.localPosition = new Vector3(-200, 0, _me.localPosition.z);
        }
    }

    public void Setup()
    {
        OnEnable();
    }

    void OnEnable()
    {
        // On the first activation OnEnable runs before Start, so Start is called here to cache the
        // transform before it is used.
        if (_me == null)
        {
            Start();
        }
        if (Direction == GestureManager.GestureType.SwipeDown)
        {
            _me.localPosition = new Vector3(50, 200, _me.localPosition.z);
        }
        else if (Direction == GestureManager.GestureType.SwipeUp)
        {
            _me.localPosition = new Vector3(50, -200, _me.localPosition.z);
        }
        else if (Direction == GestureManager.GestureType.SwipeRight)
        {
            _me.localPosition = new Vector3(-200, 0, _me.localPosition.z);
        }
        else if (Direction == GestureManager.GestureType.SwipeLeft)
        { 
            _me.localPosition = new Vector3(200, 0, _me.localPosition.z);
        }
    }

    void Update()
    {
        if (_isMove)
        {
            bool vDown = Direction == GestureManager.GestureType.SwipeDown;
            bool hLeft = Direction == GestureManager.GestureType.SwipeLeft;
            // The step is taken per frame without deltaTime, and the curve is sampled at absolute
            // real time. For example, Speed 8 with a curve value of 1 moves 8 units a frame and
            // crosses the 400-unit span in 50 frames. Down and Left negate the step.
            float move = Speed * Animation.Evaluate(Time.realtimeSinceStartup) * ((vDown || hLeft) ? -1 : 1);
            if (Direction == GestureManager.GestureType.SwipeDown || Direction == GestureManager.GestureType.SwipeUp)
            {
                _me.localPosition = new Vector3(50, _me.localPosition.y + move, _me.localPosition.z);
                if (Direction == GestureManager.GestureType.SwipeDown)
                {
                    if (_me.localPosition.y <= -200)
                    {
                        _isMove = false;
                        _waitStartTime = Time.realtimeSinceStartup;
                    }
                }
                else if (_me.localPosition.y >= 200)
                {
                    _isMove = false;
                    _waitStartTime = Time.realtimeSinceStartup;
                }
            }

            //horizontal
           if (Direction == GestureManager.GestureType.SwipeRight || Direction == GestureManager.GestureType.SwipeLeft)
            {
                // Horizontal swipes pin y at 0, while vertical ones pin x at 50.
                _me.localPosition = new Vector3(_me.localPosition.x + move, 0, _me.localPosition.z);
                if (Direction == GestureManager.GestureType.SwipeRight)
                {
                    if (_me.localPosition.x >= 200)
                    {
                        _isMove = false;
                        _waitStartTime = Time.realtimeSinceStartup;
                    }
                }
                else if (_me.localPosition.x <= -200)
                {
                    _isMove = false;
                    _waitStartTime = Time.realtimeSinceStartup;
                }
            }
        }
        else if (Time.realtimeSinceStartup - _waitStartTime >= WaitPause)
        {
            // After WaitPause seconds of real time the hand snaps back to its start point and the
            // next pass begins.
            _isMove = true;
            if (Direction == GestureManager.GestureType.SwipeDown)
            {
                _me.localPosition = new Vector3(50, 200, _me.localPosition.z);
            }
            else if (Direction == GestureManager.GestureType.SwipeUp)
            {
                _me.localPosition = new Vector3(50, -200, _me.localPosition.z);
            }
            else if (Direction == GestureManager.GestureType.SwipeRight)
            {
                _me.localPosition = new Vector3(-200, 0, _me.localPosition.z);
            }
            else if (Direction == GestureManager.GestureType.SwipeLeft)
            {
                _me.localPosition = new Vector3(200, 0, _me.localPosition.z);
            }


        }
    }
}
