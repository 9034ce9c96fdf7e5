/*
 * Makes an icon fall, spin and fade out, then destroys it. If Delay is positive, the widgets stay
 * hidden until that much real time has passed since Start. After that, each frame raises the
 * falling speed by Acceleration, turns the icon one full rotation per second, and lowers the alpha
 * of every child widget linearly over Duration.
 */
using UnityEngine;

public class ResourceIconAnimator : MonoBehaviour
{
    private UIWidget[] _widgets;
	private float _timer;
	private float _speed;
	private float _rotation;
	
	public float Duration = 0.6f;
	public float Acceleration = 1000.0f;
	public float Delay;
    private float _startTime;
    void Start()
	{
        _widgets = GetComponentsInChildren<UIWidget>();
	    _startTime = Time.realtimeSinceStartup;
	    if (Delay > 0)
	    {
            Evolution.Util.NguiUtil.ShowWidgetsRecursively(gameObject, false);
	    }
	}

	// Update is called once per frame
	void Update()
	{
        if (Delay > 0)
        {
            if (Time.realtimeSinceStartup - _startTime > Delay)
            {
                // Zeroing Delay makes the widgets appear once, and falling starts on the next
                // frame.
                Delay = 0;
                Evolution.Util.NguiUtil.ShowWidgetsRecursively(gameObject, true);
            }
            return;
        }
		// Speed grows linearly, so the fall accelerates: with Acceleration 1000, the speed is
		// about 500 units per second after half a second.
		_speed += Acceleration * Time.deltaTime;
		
		Vector3 position = gameObject.transform.localPosition;
		position.y -= _speed * Time.deltaTime;
		gameObject.transform.localPosition = position;
		
		_rotation += 360f * Time.deltaTime;
		gameObject.transform.localRotation = Quaternion.Euler(0, 0, _rotation);
		
	    foreach (var widget in _widgets) {
	        widget.alpha = 1 - _timer/Duration;
	    }
		
		_timer += Time.deltaTime;
		if (_timer > Duration)
		{
			Destroy(gameObject);
		}
	}
}
