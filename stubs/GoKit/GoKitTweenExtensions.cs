// Stand-in for GoKit's GoKitTweenExtensions (Prime31's GoKit tween library, not rebuilt): the shortcut
// that tweens a Transform's scale, as Go.to with a scale property.
using UnityEngine;

public static class GoKitTweenExtensions
{
	public static Tween scaleTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
	{
		return Go.to(self, duration, new TweenConfig().scale(endValue, isRelative));
	}
}
