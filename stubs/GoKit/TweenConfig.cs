// Stand-in for GoKit's TweenConfig (Prime31's GoKit tween library, not rebuilt): the properties a tween
// moves, its delay, ease and onComplete handler, set by chained calls.
using System;
using System.Collections.Generic;

using UnityEngine;

public class TweenConfig
{
	readonly List<AbstractTweenProperty> _tweenProperties = new List<AbstractTweenProperty>();

	public Action<AbstractTween> onCompleteHandler;
	public float delay;
	public EaseType easeType = Go.defaultEaseType;

	public List<AbstractTweenProperty> tweenProperties { get { return _tweenProperties; } }

	public TweenConfig addTweenProperty(AbstractTweenProperty tweenProp)
	{
		_tweenProperties.Add(tweenProp);
		return this;
	}

	public TweenConfig position(Vector3 endValue, bool isRelative = false)
	{
		return addTweenProperty(new PositionTweenProperty(endValue, isRelative, false));
	}

	public TweenConfig localPosition(Vector3 endValue, bool isRelative = false)
	{
		return addTweenProperty(new PositionTweenProperty(endValue, isRelative, true));
	}

	public TweenConfig scale(float endValue, bool isRelative = false)
	{
		return addTweenProperty(new ScaleTweenProperty(new Vector3(endValue, endValue, endValue), isRelative));
	}

	public TweenConfig scale(Vector3 endValue, bool isRelative = false)
	{
		return addTweenProperty(new ScaleTweenProperty(endValue, isRelative));
	}

	public TweenConfig scalePath(GoSpline path, bool isRelative = false)
	{
		return addTweenProperty(new ScalePathTweenProperty(path, isRelative));
	}

	public TweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
	{
		return addTweenProperty(new FloatTweenProperty(propertyName, endValue, isRelative));
	}

	public TweenConfig vector3Prop(string propertyName, Vector3 endValue, bool isRelative = false)
	{
		return addTweenProperty(new Vector3TweenProperty(propertyName, endValue, isRelative));
	}

	/// <summary>A property that changes nothing: the tween only waits its time and calls onComplete.</summary>
	public TweenConfig identity()
	{
		return addTweenProperty(new ActionTweenProperty(null));
	}

	/// <summary>Calls the action on each tick of the tween.</summary>
	public TweenConfig action(Action action)
	{
		return addTweenProperty(new ActionTweenProperty(action));
	}

	public TweenConfig setDelay(float seconds)
	{
		delay = seconds;
		return this;
	}

	public TweenConfig setEaseType(EaseType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	public TweenConfig onComplete(Action<AbstractTween> onComplete)
	{
		onCompleteHandler = onComplete;
		return this;
	}

	public TweenConfig setOnCompleteHandler(Action<AbstractTween> onComplete)
	{
		return this.onComplete(onComplete);
	}
}
