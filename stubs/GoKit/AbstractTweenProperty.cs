// Stand-in for GoKit's AbstractTweenProperty (Prime31's GoKit tween library, not rebuilt): one value a
// tween moves. prepareForUse reads the start when the tween begins; tick sets the value for the time
// gone by, through the tween's ease function (time, start, change, duration).
using System;

public abstract class AbstractTweenProperty
{
	protected bool _isRelative;
	protected Tween _ownerTween;
	protected Func<float, float, float, float, float> _easeFunction;

	public AbstractTweenProperty(bool isRelative = false)
	{
		_isRelative = isRelative;
	}

	public virtual void init(Tween owner)
	{
		_ownerTween = owner;
		_easeFunction = owner.easeFunction;
	}

	public abstract void prepareForUse();

	public abstract void tick(float totalElapsedTime);

	/// <summary>The eased share (0..1) of the tween done after this time.</summary>
	protected float easedShare(float totalElapsedTime)
	{
		if (_ownerTween.duration <= 0f)
			return 1f;
		return _easeFunction(totalElapsedTime, 0f, 1f, _ownerTween.duration);
	}
}
