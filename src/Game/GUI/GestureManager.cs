using Evolution.Protocols.BattleOut;
using UnityEngine;

/// <summary>
/// Распознаёт свайпы по экрану: быстрый провод пальцем дальше порога. Шлёт GUIGesture, а в бою
/// свайп вверх/вниз - смена позы (встать/сесть), влево/вправо - смена цели.
/// </summary>
public class GestureManager : MonoBehaviour
{
	public enum GestureType
	{
		None,
		SwipeLeft,
		SwipeRight,
		SwipeUp,
		SwipeDown
	}

	/// <summary>Доля высоты экрана, которую надо пройти пальцем</summary>
	public float MinSwipeScreenPart = 0.08f;

	/// <summary>Дольше этого провод - не свайп</summary>
	public float MaxSwipeTime = 0.5f;

	private bool _touching;
	private Vector2 _startPosition;
	private Vector2 _lastPosition;
	private float _startTime;

	protected virtual void Update()
	{
		Touch[] touches = Input.touches;
		if (touches.Length > 0)
		{
			if (!_touching)
			{
				_touching = true;
				_startPosition = touches[0].position;
				_startTime = Time.realtimeSinceStartup;
			}
			_lastPosition = touches[0].position;
			return;
		}
		if (!_touching)
		{
			return;
		}
		_touching = false;
		GestureType gesture = Recognize(_lastPosition - _startPosition, Time.realtimeSinceStartup - _startTime);
		if (gesture != GestureType.None)
		{
			OnGesture(gesture);
		}
	}

	private GestureType Recognize(Vector2 delta, float time)
	{
		float min = Screen.height * MinSwipeScreenPart;
		if (time > MaxSwipeTime || delta.magnitude < min)
		{
			return GestureType.None;
		}
		if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
		{
			return delta.x > 0f ? GestureType.SwipeRight : GestureType.SwipeLeft;
		}
		return delta.y > 0f ? GestureType.SwipeUp : GestureType.SwipeDown;
	}

	private void OnGesture(GestureType gesture)
	{
		CommandsStreams.Main.OnNext(new GUIGesture(gesture));
		if (ModelGame.I == null || ModelGame.I.BattleData == null)
		{
			return;
		}
		if (gesture == GestureType.SwipeUp || gesture == GestureType.SwipeDown)
		{
			CommandsStreams.Main.OnNext(new SwipeGestureToChangePose(gesture));
		}
		else
		{
			CommandsStreams.Main.OnNext(new SwipeGestureToChangeTarget(gesture));
		}
	}
}
