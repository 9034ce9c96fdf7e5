// Stand-in for GoKit's built-in tween properties (Prime31's GoKit tween library, not rebuilt): a
// Transform's position, localPosition, scale and scale along a path, a float or Vector3 property of
// any target by name, and the no-op / per-tick action properties. A Go.from tween swaps start and end.
using System;
using System.Reflection;

using UnityEngine;

internal static class TweenTarget
{
	public static Transform TransformOf(object target)
	{
		var transform = target as Transform ?? (target as Component)?.transform ?? (target as GameObject)?.transform;
		if (transform == null)
			throw new ArgumentException("GoKit: the target of this tween property must be a Transform, not " + target);
		return transform;
	}

	/// <summary>A getter and setter for a public property or field of the target.</summary>
	public static void Accessors<T>(object target, string name, out Func<T> getter, out Action<T> setter)
	{
		var type = target.GetType();
		var property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (property != null && property.PropertyType == typeof(T))
		{
			getter = () => (T)property.GetValue(target, null);
			setter = v => property.SetValue(target, v, null);
			return;
		}
		var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (field != null && field.FieldType == typeof(T))
		{
			getter = () => (T)field.GetValue(target);
			setter = v => field.SetValue(target, v);
			return;
		}
		throw new ArgumentException("GoKit: " + type.Name + " has no " + typeof(T).Name + " property named " + name);
	}
}

internal abstract class Vector3ValueTweenProperty : AbstractTweenProperty
{
	readonly Vector3 _value;
	Vector3 _start, _end;

	protected Vector3ValueTweenProperty(Vector3 value, bool isRelative) : base(isRelative)
	{
		_value = value;
	}

	protected abstract Vector3 Get();
	protected abstract void Set(Vector3 value);

	public override void prepareForUse()
	{
		var now = Get();
		var other = _isRelative ? now + _value : _value;
		if (_ownerTween.isFrom)
		{
			_start = other;
			_end = now;
			Set(_start);
		}
		else
		{
			_start = now;
			_end = other;
		}
	}

	public override void tick(float totalElapsedTime)
	{
		Set(_start + (_end - _start) * easedShare(totalElapsedTime));
	}
}

internal sealed class PositionTweenProperty : Vector3ValueTweenProperty
{
	readonly bool _useLocal;
	Transform _target;

	public PositionTweenProperty(Vector3 endValue, bool isRelative, bool useLocalPosition) : base(endValue, isRelative)
	{
		_useLocal = useLocalPosition;
	}

	public override void init(Tween owner)
	{
		base.init(owner);
		_target = TweenTarget.TransformOf(owner.target);
	}

	protected override Vector3 Get() { return _useLocal ? _target.localPosition : _target.position; }

	protected override void Set(Vector3 value)
	{
		if (_useLocal)
			_target.localPosition = value;
		else
			_target.position = value;
	}
}

internal sealed class ScaleTweenProperty : Vector3ValueTweenProperty
{
	Transform _target;

	public ScaleTweenProperty(Vector3 endValue, bool isRelative) : base(endValue, isRelative) { }

	public override void init(Tween owner)
	{
		base.init(owner);
		_target = TweenTarget.TransformOf(owner.target);
	}

	protected override Vector3 Get() { return _target.localScale; }
	protected override void Set(Vector3 value) { _target.localScale = value; }
}

internal sealed class Vector3TweenProperty : Vector3ValueTweenProperty
{
	readonly string _propertyName;
	Func<Vector3> _getter;
	Action<Vector3> _setter;

	public Vector3TweenProperty(string propertyName, Vector3 endValue, bool isRelative) : base(endValue, isRelative)
	{
		_propertyName = propertyName;
	}

	public override void init(Tween owner)
	{
		base.init(owner);
		TweenTarget.Accessors(owner.target, _propertyName, out _getter, out _setter);
	}

	protected override Vector3 Get() { return _getter(); }
	protected override void Set(Vector3 value) { _setter(value); }
}

internal sealed class FloatTweenProperty : AbstractTweenProperty
{
	readonly string _propertyName;
	readonly float _value;
	Func<float> _getter;
	Action<float> _setter;
	float _start, _end;

	public FloatTweenProperty(string propertyName, float endValue, bool isRelative) : base(isRelative)
	{
		_propertyName = propertyName;
		_value = endValue;
	}

	public override void init(Tween owner)
	{
		base.init(owner);
		TweenTarget.Accessors(owner.target, _propertyName, out _getter, out _setter);
	}

	public override void prepareForUse()
	{
		var now = _getter();
		var other = _isRelative ? now + _value : _value;
		_start = _ownerTween.isFrom ? other : now;
		_end = _ownerTween.isFrom ? now : other;
		if (_ownerTween.isFrom)
			_setter(_start);
	}

	public override void tick(float totalElapsedTime)
	{
		_setter(_start + (_end - _start) * easedShare(totalElapsedTime));
	}
}

/// <summary>Moves a Transform's localScale along the path (backwards for Go.from).</summary>
internal sealed class ScalePathTweenProperty : AbstractTweenProperty
{
	readonly GoSpline _path;
	Transform _target;
	Vector3 _offset;

	public ScalePathTweenProperty(GoSpline path, bool isRelative) : base(isRelative)
	{
		_path = path;
	}

	public override void init(Tween owner)
	{
		base.init(owner);
		_target = TweenTarget.TransformOf(owner.target);
	}

	public override void prepareForUse()
	{
		_offset = _isRelative ? _target.localScale : Vector3.zero;
		tick(0f);
	}

	public override void tick(float totalElapsedTime)
	{
		var t = easedShare(totalElapsedTime);
		if (_ownerTween.isFrom)
			t = 1f - t;
		_target.localScale = _offset + _path.getPointOnPath(t);
	}
}

/// <summary>Calls an action on each tick, or does nothing (TweenConfig.identity).</summary>
internal sealed class ActionTweenProperty : AbstractTweenProperty
{
	readonly Action _action;

	public ActionTweenProperty(Action action) : base(false)
	{
		_action = action;
	}

	public override void prepareForUse() { }

	public override void tick(float totalElapsedTime)
	{
		if (_action != null)
			_action();
	}
}
