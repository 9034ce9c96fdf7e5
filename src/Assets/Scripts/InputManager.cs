using System;
using UnityEngine;
using Yarx.Subjects;

/// <summary>
/// Приёмник жестов FingerGestures (объект "__inputManagerDontDelete", его создаёт KillemAll):
/// щипок (OnPinch) и касание (OnTouch) идут в поток Pinches как (фаза, x, y):
/// Begin - центр щипка от центра экрана (x вправо, y вниз), Change - во сколько раз изменилось
/// расстояние между пальцами с начала щипка, End - щипок закончен, Up - палец снят с экрана.
/// Провод одним пальцем от касания до снятия - возможный свайп (GestureManager).
/// </summary>
public class InputManager : MonoBehaviour
{
	public enum PinchPhase
	{
		Begin,
		Change,
		End,
		Up
	}

	internal static readonly UnitySubject<Tuple<PinchPhase, float, float>> Pinches = new UnitySubject<Tuple<PinchPhase, float, float>>();

	private float _startGap;
	private Vector2 _touchStart;
	private float _touchStartTime;
	private bool _multiTouch;

	private void OnPinch(PinchGesture gesture)
	{
		switch (gesture.Phase)
		{
			case ContinuousGesturePhase.Started:
				_startGap = gesture.Gap;
				Pinches.OnNext(Tuple.Create(PinchPhase.Begin, gesture.Position.x - Screen.width * 0.5f, Screen.height * 0.5f - gesture.Position.y));
				break;
			case ContinuousGesturePhase.Updated:
				Pinches.OnNext(Tuple.Create(PinchPhase.Change, _startGap > 0f ? gesture.Gap / _startGap : 1f, 0f));
				break;
			case ContinuousGesturePhase.Ended:
				Pinches.OnNext(Tuple.Create(PinchPhase.End, 0f, 0f));
				break;
		}
	}

	private void OnTouch(TouchGesture gesture)
	{
		switch (gesture.Phase)
		{
			case ContinuousGesturePhase.Started:
				_touchStart = gesture.Position;
				_touchStartTime = Time.realtimeSinceStartup;
				_multiTouch = gesture.FingerCount > 1;
				break;
			case ContinuousGesturePhase.Updated:
				_multiTouch |= gesture.FingerCount > 1;
				break;
			case ContinuousGesturePhase.Ended:
				Pinches.OnNext(Tuple.Create(PinchPhase.Up, gesture.Position.x, gesture.Position.y));
				if (!_multiTouch)
				{
					GestureManager.OnStroke(gesture.Position - _touchStart, Time.realtimeSinceStartup - _touchStartTime);
				}
				break;
		}
	}
}
