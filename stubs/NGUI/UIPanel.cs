// Stands in for NGUI 2.x UIPanel and UIDrawCall (Tasharen Entertainment's NGUI, not served by any
// registry): a panel groups the widgets under it and may clip them to its clip range (centre x, centre y,
// width, height in the panel's space). Nothing is drawn; the clip range is what scrolling lists move.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping { None, HardClip, AlphaClip, SoftClip }
}

public class UIPanel : MonoBehaviour
{
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = Vector4.zero;
	[SerializeField] Vector2 mClipSoftness = new Vector2(40f, 40f);

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	public Vector4 clipRange
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { mClipSoftness = value; }
	}

	public Transform cachedTransform { get { return transform; } }

	/// <summary>Rebuilds the panel's widgets.</summary>
	public void Refresh()
	{
		foreach (var w in GetComponentsInChildren<UIWidget>()) w.MarkAsChanged();
	}

	/// <summary>The offset that brings the rectangle (min, max) of the panel's space inside its clip area.</summary>
	internal Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		float offsetX = mClipRange.z * 0.5f, offsetY = mClipRange.w * 0.5f;
		var minArea = new Vector2(mClipRange.x - offsetX, mClipRange.y - offsetY);
		var maxArea = new Vector2(mClipRange.x + offsetX, mClipRange.y + offsetY);
		if (mClipping == UIDrawCall.Clipping.SoftClip)
		{
			minArea.x += mClipSoftness.x; minArea.y += mClipSoftness.y;
			maxArea.x -= mClipSoftness.x; maxArea.y -= mClipSoftness.y;
		}
		return NGUIMath.ConstrainRect(min, max, minArea, maxArea);
	}

	/// <summary>Whether a point in world space lies inside the clip area (always, for a panel that does not clip).</summary>
	public bool IsVisible(Vector3 worldPos)
	{
		if (mClipping == UIDrawCall.Clipping.None || mClipRange.z <= 0f || mClipRange.w <= 0f) return true;
		var p = transform.InverseTransformPoint(worldPos);
		return Mathf.Abs(p.x - mClipRange.x) <= mClipRange.z * 0.5f && Mathf.Abs(p.y - mClipRange.y) <= mClipRange.w * 0.5f;
	}
}
