/*
 * Each frame sets the sibling Light's intensity from the Animation curve at the elapsed time,
 * advancing time only while the curve has keys.
 */
using UnityEngine;

public class MachinegunShot : MonoBehaviour
{
	private Light _light;

	private float _time;

	public AnimationCurve Animation;

	private void Start()
	{
		_light = GetComponent<Light>();
	}

	private void Update()
	{
		if (Animation != null && Animation.length != 0)
		{
			_light.intensity = Animation.Evaluate(_time);
			_time += Time.deltaTime;
		}
	}
}
