// Stands in for NGUI 2.x NGUITools and NGUIMath (Tasharen Entertainment's NGUI, not served by any
// registry): the helpers the game calls, working on the Unity stand-in's objects, and the layout math
// (widget bounds, springs) that the panels, grids and scroll bars of this stand-in share.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class NGUITools
{
	static float mGlobalVolume = 1f;
	static bool mLoaded;

	/// <summary>The volume of NGUI's interface sounds, kept in the player's settings as NGUI keeps it.</summary>
	public static float soundVolume
	{
		get
		{
			if (!mLoaded) { mLoaded = true; mGlobalVolume = PlayerPrefs.GetFloat("Sound", 1f); }
			return mGlobalVolume;
		}
		set
		{
			if (mGlobalVolume == value) return;
			mLoaded = true;
			mGlobalVolume = value;
			PlayerPrefs.SetFloat("Sound", value);
		}
	}

	public static bool GetActive(GameObject go) { return go && go.activeInHierarchy; }

	public static void SetActive(GameObject go, bool state) { if (go) go.SetActive(state); }

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (var t = go.transform; t != null; t = t.parent)
		{
			var comp = t.gameObject.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	/// <summary>The first active camera that draws the given layer.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		var layerMask = 1 << layer;
		return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => (c.cullingMask & layerMask) != 0);
	}

	/// <summary>Gives the object a box collider that covers its widgets (what NGUI's raycasts hit).</summary>
	public static BoxCollider AddWidgetCollider(GameObject go)
	{
		if (go == null) return null;
		var box = go.GetComponent<BoxCollider>() ?? go.AddComponent<BoxCollider>();
		var b = NGUIMath.CalculateRelativeWidgetBounds(go.transform, go.transform);
		box.isTrigger = true;
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0f);
		return box;
	}

	/// <summary>Text as NGUI prints it with encoding on: without the [RRGGBB] and [-] colour marks.</summary>
	public static string StripSymbols(string text)
	{
		return text == null ? null : Regex.Replace(text, @"\[(?:[0-9A-Fa-f]{6}|-)\]", "");
	}
}

public static class NGUIMath
{
	/// <summary>A pixel rectangle of a texture as texture coordinates (NGUI's Y axis runs downwards).</summary>
	public static Rect ConvertToTexCoords(Rect rect, int width, int height)
	{
		var final = rect;
		if (width != 0f && height != 0f)
		{
			final.xMin = rect.xMin / width;
			final.xMax = rect.xMax / width;
			final.yMin = 1f - rect.yMax / height;
			final.yMax = 1f - rect.yMin / height;
		}
		return final;
	}

	/// <summary>The bounds of the widgets under child, in root's local space.</summary>
	internal static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
	{
		var widgets = child.GetComponentsInChildren<UIWidget>().Where(w => w.enabled).ToArray();
		if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
		var first = true;
		var b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (var w in widgets)
		{
			var size = w.relativeSize;
			var offset = w.pivotOffset;
			float x0 = offset.x * size.x, x1 = (offset.x + 1f) * size.x;
			float y0 = (offset.y - 1f) * size.y, y1 = offset.y * size.y;
			foreach (var corner in new[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) })
			{
				var v = root.InverseTransformPoint(w.transform.TransformPoint(corner));
				if (first) { b = new Bounds(v, Vector3.zero); first = false; }
				else b.Encapsulate(v);
			}
		}
		return b;
	}

	/// <summary>The offset that moves the rectangle (minRect, maxRect) inside the area (minArea, maxArea).</summary>
	internal static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
	{
		var offset = Vector2.zero;
		float contentX = maxRect.x - minRect.x, contentY = maxRect.y - minRect.y;
		float areaX = maxArea.x - minArea.x, areaY = maxArea.y - minArea.y;
		if (contentX > areaX) { var diff = contentX - areaX; minArea.x -= diff; maxArea.x += diff; }
		if (contentY > areaY) { var diff = contentY - areaY; minArea.y -= diff; maxArea.y += diff; }
		if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
		if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
		if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
		if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;
		return offset;
	}

	/// <summary>How far a spring of the given strength closes the distance in deltaTime (NGUI's millisecond steps).</summary>
	internal static float SpringLerp(float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		var ms = Mathf.RoundToInt(deltaTime * 1000f);
		deltaTime = 0.001f * strength;
		var cumulative = 0f;
		for (var i = 0; i < ms; ++i) cumulative = Mathf.Lerp(cumulative, 1f, deltaTime);
		return cumulative;
	}

	internal static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
	}

	/// <summary>Slows the velocity down and returns the distance it covers in deltaTime.</summary>
	internal static Vector3 SpringDampen(ref Vector3 velocity, float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		var dampeningFactor = 1f - strength * 0.001f;
		var ms = Mathf.RoundToInt(deltaTime * 1000f);
		var totalDampening = Mathf.Pow(dampeningFactor, ms);
		var vTotal = velocity * ((totalDampening - 1f) / Mathf.Log(dampeningFactor));
		velocity = velocity * totalDampening;
		return vTotal * 0.06f;
	}
}
