using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Переход между экранами GUI: якоря уходящего экрана (CurrentInstances) и приходящего (NextInstances),
/// у каждого - позиция, куда он уезжает или откуда приезжает (Item1), и его исходная позиция (Item2).
/// Объект Unity: FSM хранит его в FsmObject между действиями перехода.
/// </summary>
internal class TransitionData : UnityEngine.Object
{
	/// <summary>
	/// Filled and read by the transition's FSM actions; being a dictionary, it holds each anchor at
	/// most once.
	/// </summary>
	internal readonly Dictionary<UIAnchor, Tuple<Vector3, Vector3>> CurrentInstances = new Dictionary<UIAnchor, Tuple<Vector3, Vector3>>();
	internal readonly Dictionary<UIAnchor, Tuple<Vector3, Vector3>> NextInstances = new Dictionary<UIAnchor, Tuple<Vector3, Vector3>>();
}
