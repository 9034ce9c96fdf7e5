// Stand-in for GoKit's EaseType and its ease functions (Prime31's GoKit tween library, not rebuilt):
// f(time, start, change, duration), the Penner equations.
using System;

public enum EaseType
{
	Linear,
	QuadIn,
	QuadOut
}

internal static class Ease
{
	public static Func<float, float, float, float, float> Function(EaseType easeType)
	{
		switch (easeType)
		{
			case EaseType.QuadIn:
				return (t, b, c, d) => c * (t /= d) * t + b;
			case EaseType.QuadOut:
				return (t, b, c, d) => -c * (t /= d) * (t - 2) + b;
			default:
				return (t, b, c, d) => c * t / d + b;
		}
	}
}
