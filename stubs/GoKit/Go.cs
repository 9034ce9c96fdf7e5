// Stand-in for GoKit's Go (Prime31's GoKit tween library, not rebuilt): Go.to / Go.from start a tween
// on a target, Go.killAllTweensWithTarget stops them. A hidden "GoKit" MonoBehaviour runs the tweens in
// the Unity stand-in's frame loop: each Update moves their properties by Time.deltaTime.
using System.Collections.Generic;

using UnityEngine;

public class Go : MonoBehaviour
{
	static Go _instance;
	readonly List<Tween> _tweens = new List<Tween>();

	public static EaseType defaultEaseType = EaseType.Linear;

	static Go instance
	{
		get
		{
			if (_instance == null)
			{
				var go = new GameObject("GoKit");
				go.hideFlags = HideFlags.HideInHierarchy;
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<Go>();
			}
			return _instance;
		}
	}

	/// <summary>Tweens the target's properties from their values now to the config's.</summary>
	public static Tween to(object target, float duration, TweenConfig config)
	{
		var tween = new Tween(target, duration, config, false);
		instance._tweens.Add(tween);
		return tween;
	}

	/// <summary>Tweens the target's properties from the config's values back to their values now.</summary>
	public static Tween from(object target, float duration, TweenConfig config)
	{
		var tween = new Tween(target, duration, config, true);
		instance._tweens.Add(tween);
		return tween;
	}

	/// <summary>Stops every tween of the target where it is; their onComplete is not called.</summary>
	public static void killAllTweensWithTarget(object target)
	{
		if (_instance == null)
			return;
		foreach (var tween in _instance._tweens)
			if (Equals(tween.target, target))
				tween.destroy();
		_instance._tweens.RemoveAll(t => t.isDestroyed);
	}

	/// <summary>
	/// Every tween steps here by Time.deltaTime; GoKit can also run tweens in LateUpdate,
	/// FixedUpdate or unscaled time.
	/// </summary>
	void Update()
	{
		var deltaTime = Time.deltaTime;
		foreach (var tween in _tweens.ToArray())
			if (!tween.isDestroyed && tween.update(deltaTime))
				tween.destroy();
		_tweens.RemoveAll(t => t.isDestroyed);
	}
}
