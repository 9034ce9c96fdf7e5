// Stands in for NGUI 2.x UIAnchor (Tasharen Entertainment's NGUI, not served by any registry) with the
// game's DepthConstant: keeps its object at a side or corner of the UI camera's view, depthOffset in front.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	/// <summary>How deep the game puts a window when it is shown (the game's addition to NGUI).</summary>
	public enum DepthConstant { Top, Middle, Bottom }

	public Camera uiCamera;
	public Side side = Side.Center;
	public float depthOffset;
	public DepthConstant depthConstant = DepthConstant.Middle;

	void Start()
	{
		if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		Update();
	}

	void Update()
	{
		if (uiCamera == null) return;
		var rect = uiCamera.pixelRect;
		float cx = (rect.xMin + rect.xMax) * 0.5f, cy = (rect.yMin + rect.yMax) * 0.5f;
		var v = new Vector3(cx, cy, depthOffset);
		if (side != Side.Center)
		{
			if (side == Side.Right || side == Side.TopRight || side == Side.BottomRight) v.x = rect.xMax;
			else if (side == Side.Left || side == Side.TopLeft || side == Side.BottomLeft) v.x = rect.xMin;
			if (side == Side.Top || side == Side.TopRight || side == Side.TopLeft) v.y = rect.yMax;
			else if (side == Side.Bottom || side == Side.BottomRight || side == Side.BottomLeft) v.y = rect.yMin;
		}
		v = uiCamera.ScreenToWorldPoint(v);
		if (transform.position != v) transform.position = v;
	}
}
