// Stand-in for GoKit's AbstractTween and Tween (Prime31's GoKit tween library, not rebuilt): waits its
// delay, prepares its properties, ticks them with the time gone by (eased) until its duration is
// over, then calls onComplete.
using System;
using System.Collections.Generic;

public abstract class AbstractTween
{
	public float duration { get; protected set; }
	public float delay { get; protected set; }
	public bool isDestroyed { get; private set; }

	internal void destroy()
	{
		isDestroyed = true;
	}
}

public class Tween : AbstractTween
{
	readonly List<AbstractTweenProperty> _properties;
	readonly Action<AbstractTween> _onComplete;
	float _elapsedDelay;
	float _elapsed;
	bool _didBegin;

	public object target { get; private set; }
	public bool isFrom { get; private set; }
	public EaseType easeType { get; private set; }
	internal Func<float, float, float, float, float> easeFunction { get; private set; }

	internal Tween(object target, float duration, TweenConfig config, bool isFrom)
	{
		this.target = target;
		this.duration = duration;
		this.isFrom = isFrom;
		delay = config.delay;
		easeType = config.easeType;
		easeFunction = Ease.Function(easeType);
		_onComplete = config.onCompleteHandler;
		_properties = new List<AbstractTweenProperty>(config.tweenProperties);
		foreach (var property in _properties)
			property.init(this);
	}

	/// <summary>Advances the tween; true once it is complete.</summary>
	internal bool update(float deltaTime)
	{
		if (_elapsedDelay < delay)
		{
			_elapsedDelay += deltaTime;
			if (_elapsedDelay < delay)
				return false;
			deltaTime = _elapsedDelay - delay;
		}
		if (!_didBegin)
		{
			_didBegin = true;
			foreach (var property in _properties)
				property.prepareForUse();
		}
		_elapsed = Math.Min(_elapsed + deltaTime, Math.Max(duration, 0f));
		foreach (var property in _properties)
			property.tick(_elapsed);
		if (_elapsed < duration)
			return false;
		if (_onComplete != null)
			_onComplete(this);
		return true;
	}
}
