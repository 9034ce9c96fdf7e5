using System;
using Assets.Plugins.Common;

/// <summary>Invariant checks: a broken one throws with its text and the values given.</summary>
public static class Invs
{
	public static void Inv(this bool condition, string text, params object[] values)
	{
		if (!condition) throw new InvalidOperationException("Invariant failed: " + text + " " + Utils.ParamsToString(values));
	}

	/// <summary>The text first among the values (the decompiled form of the call above).</summary>
	public static void Inv(bool condition, params object[] values)
	{
		if (!condition) throw new InvalidOperationException("Invariant failed: " + Utils.ParamsToString(values));
	}

	public static T NotNull<T>(T value, string text, params object[] values) where T : class
	{
		Inv(value != null, text + " != null", values);
		return value;
	}
}
