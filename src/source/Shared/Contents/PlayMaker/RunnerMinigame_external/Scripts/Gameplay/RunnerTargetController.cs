using UnityEngine;

public class RunnerTargetController : MonoBehaviour
{
	private enum TargetState
	{
		Default = 0,
		Intro = 1,
		Outro = 2,
		Hidden = 3
	}

	/// <summary>
	/// Starting as Hidden means the first Enable(true) activates Target and plays the intro.
	/// </summary>
	private TargetState _currentState = TargetState.Hidden;

	private float _transitionTimer;

	public GameObject Target;

	public float TransitionDuration = 0.5f;

	public Transform Enemy;

	public Vector3 Offset;

	public float PerspectiveScale;

	public static RunnerTargetController I { get; private set; }

	private void Start()
	{
		I = this;
		Target.SetActive(false);
		_currentState = TargetState.Hidden;
	}

	private void OnDestroy()
	{
		I = null;
	}

	private void Update()
	{
		base.transform.position = Enemy.TransformPoint(Offset);
		Target.transform.LookAt(Camera.main.transform);
		// The camera distance multiplied by PerspectiveScale gives the size that keeps the
		// marker's apparent size constant.
		float magnitude = (Target.transform.position - Camera.main.transform.position).magnitude;
		switch (_currentState)
		{
		case TargetState.Intro:
		{
			_transitionTimer += Time.deltaTime;
			if (_transitionTimer < TransitionDuration)
			{
				// The multiplier falls from 21 to 1 over the intro; at half the duration it is 11.
				float num = 1f - _transitionTimer / TransitionDuration;
				Target.transform.localScale = new Vector3(magnitude, magnitude, magnitude) * PerspectiveScale * (num * 20f + 1f);
			}
			else
			{
				_currentState = TargetState.Default;
			}
			break;
		}
		case TargetState.Outro:
		{
			_transitionTimer += Time.deltaTime;
			if (_transitionTimer < TransitionDuration)
			{
				// The multiplier grows from 1 to 21, after which the marker is deactivated.
				float num = _transitionTimer / TransitionDuration;
				Target.transform.localScale = new Vector3(magnitude, magnitude, magnitude) * PerspectiveScale * (num * 20f + 1f);
				break;
			}
			_currentState = TargetState.Hidden;
			Target.SetActive(false);
			break;
		}
		case TargetState.Default:
			Target.transform.localScale = new Vector3(magnitude, magnitude, magnitude) * PerspectiveScale;
			break;
		}
	}

	/// <summary>
	/// Repeating a request for the current direction does nothing.
	/// </summary>
	public void Enable(bool enable)
	{
		switch (_currentState)
		{
		case TargetState.Default:
			if (!enable)
			{
				_currentState = TargetState.Outro;
				_transitionTimer = 0f;
			}
			break;
		case TargetState.Intro:
			if (!enable)
			{
				_currentState = TargetState.Outro;
				// Mirroring the timer lets the reversal continue from the current size. For
				// example, an intro at 0.1 of 0.5 seconds has multiplier 17, and an outro at 0.4
				// of 0.5 seconds also gives 17.
				_transitionTimer = TransitionDuration - _transitionTimer;
			}
			break;
		case TargetState.Outro:
			if (enable)
			{
				_currentState = TargetState.Intro;
				_transitionTimer = TransitionDuration - _transitionTimer;
			}
			break;
		case TargetState.Hidden:
			if (enable)
			{
				Target.SetActive(true);
				_currentState = TargetState.Intro;
				_transitionTimer = 0f;
			}
			break;
		}
	}
}
