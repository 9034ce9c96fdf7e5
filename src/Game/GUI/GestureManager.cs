using Evolution.Protocols.BattleOut;
using UnityEngine;

/// <summary>
/// Свайпы по экрану: быстрый провод пальцем дальше порога. Касания приходят в InputManager (от
/// FingerGestures), он отдаёт законченный провод сюда. Свайп идёт как GUIGesture, а в бою ещё и как
/// команда бою: вверх/вниз - смена позы (встать/сесть), влево/вправо - смена цели.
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
	internal const float MinSwipeScreenPart = 0.08f;

	/// <summary>Дольше этого провод - не свайп</summary>
	internal const float MaxSwipeTime = 0.5f;

	internal static GestureType Recognize(Vector2 delta, float time)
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

	/// <summary>
	/// Палец прошёл delta пикселей экрана за time секунд и поднят
	/// </summary>
	internal static void OnStroke(Vector2 delta, float time)
	{
		GestureType gesture = Recognize(delta, time);
		if (gesture == GestureType.None)
		{
			return;
		}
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
