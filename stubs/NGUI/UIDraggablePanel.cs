// Stands in for NGUI 2.x UIDraggablePanel, UIDragPanelContents and SpringPanel (Tasharen Entertainment's
// NGUI, not served by any registry) with the game's additions (Ping, DisableSpringDrag,
// onDragFinishedEx, and SpringPanel.Begin's threshold and instant arguments). Dragging the contents moves
// the panel's transform one way and its clip range the other, so the window stays put while the list
// scrolls; on release the panel springs back inside its bounds and keeps its momentum for a while.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
	public delegate void OnDragFinishedEx(Vector2 lastDelta);

	public Vector3 scale = Vector3.one;
	public float momentumAmount = 35f;
	public Vector2 relativePositionOnReset = Vector2.zero;
	public UIScrollBar horizontalScrollBar;
	public UIScrollBar verticalScrollBar;

	/// <summary>Called when a drag ends (the game's addition), with the last frame's drag in pixels.</summary>
	public OnDragFinishedEx onDragFinishedEx;

	UIPanel mPanel;
	Plane mPlane;
	Vector3 mLastPos;
	bool mPressed;
	Vector3 mMomentum = Vector3.zero;
	Vector2 mLastDelta;
	bool mIgnoreCallbacks;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	/// <summary>The bounds of the panel's widgets in the panel's space.</summary>
	internal Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	public Vector3 currentMomentum
	{
		get { return mMomentum; }
		set { mMomentum = value; }
	}

	public bool shouldMoveVertically
	{
		get
		{
			var p = panel;
			var size = bounds.size.y;
			if (p.clipping == UIDrawCall.Clipping.SoftClip) size += p.clipSoftness.y * 2f;
			return size > p.clipRange.w;
		}
	}

	void Awake()
	{
		if (horizontalScrollBar != null) horizontalScrollBar.onChange += OnHorizontalBar;
		if (verticalScrollBar != null) verticalScrollBar.onChange += OnVerticalBar;
	}

	void Start() { UpdateScrollbars(true); }

	void OnHorizontalBar(UIScrollBar sb)
	{
		if (mIgnoreCallbacks) return;
		var x = horizontalScrollBar != null ? horizontalScrollBar.scrollValue : 0f;
		var y = verticalScrollBar != null ? verticalScrollBar.scrollValue : 0f;
		SetDragAmount(x, y, false);
	}

	void OnVerticalBar(UIScrollBar sb) { OnHorizontalBar(sb); }

	/// <summary>Shows the contents at relativePositionOnReset (0..1 across the bounds on each axis).</summary>
	public void ResetPosition()
	{
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, false);
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, true);
	}

	void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		DisableSpring();
		var b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;
		var p = panel;
		var cr = p.clipRange;
		float hx = cr.z * 0.5f, hy = cr.w * 0.5f;
		float left = b.min.x + hx, right = b.max.x - hx, bottom = b.min.y + hy, top = b.max.y - hy;
		if (p.clipping == UIDrawCall.Clipping.SoftClip)
		{
			left -= p.clipSoftness.x; right += p.clipSoftness.x;
			bottom -= p.clipSoftness.y; top += p.clipSoftness.y;
		}
		var ox = Mathf.Lerp(left, right, x);
		var oy = Mathf.Lerp(top, bottom, y);
		if (!updateScrollbars)
		{
			var pos = transform.localPosition;
			if (scale.x != 0f) pos.x += cr.x - ox;
			if (scale.y != 0f) pos.y += cr.y - oy;
			transform.localPosition = pos;
		}
		cr.x = ox;
		cr.y = oy;
		p.clipRange = cr;
		if (updateScrollbars) UpdateScrollbars(false);
	}

	/// <summary>Moves the contents back inside the clip area: at once, or with a spring.</summary>
	public bool RestrictWithinBounds(bool instant)
	{
		var b = bounds;
		var constraint = panel.CalculateConstrainOffset(b.min, b.max);
		if (constraint.magnitude <= 0.001f) return false;
		if (!instant) SpringPanel.Begin(gameObject, transform.localPosition + constraint, 13f);
		else
		{
			MoveRelative(constraint);
			mMomentum = Vector3.zero;
		}
		return true;
	}

	public void DisableSpring()
	{
		var sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}

	/// <summary>Stops the drag in progress and its momentum (the game's addition).</summary>
	public void DisableSpringDrag()
	{
		mPressed = false;
		mMomentum = Vector3.zero;
	}

	/// <summary>Brings the panel up to date with its contents: scroll bars, and back inside its bounds (the game's addition).</summary>
	public void Ping()
	{
		UpdateScrollbars(true);
		if (!mPressed && panel.clipping != UIDrawCall.Clipping.None) RestrictWithinBounds(false);
	}

	internal void UpdateScrollbars(bool recalculateBounds)
	{
		var p = panel;
		if (p == null || (horizontalScrollBar == null && verticalScrollBar == null)) return;
		var b = bounds;
		var cr = p.clipRange;
		var soft = p.clipping == UIDrawCall.Clipping.SoftClip ? p.clipSoftness : Vector2.zero;
		mIgnoreCallbacks = true;
		if (horizontalScrollBar != null)
		{
			var viewMin = cr.x - cr.z * 0.5f + soft.x;
			var viewMax = cr.x + cr.z * 0.5f - soft.x;
			UpdateScrollbar(horizontalScrollBar, viewMin - b.min.x, b.max.x - viewMax, b.size.x, viewMax - viewMin, false);
		}
		if (verticalScrollBar != null)
		{
			var viewMin = cr.y - cr.w * 0.5f + soft.y;
			var viewMax = cr.y + cr.w * 0.5f - soft.y;
			UpdateScrollbar(verticalScrollBar, viewMin - b.min.y, b.max.y - viewMax, b.size.y, viewMax - viewMin, true);
		}
		mIgnoreCallbacks = false;
	}

	static void UpdateScrollbar(UIScrollBar sb, float contentMin, float contentMax, float contentSize, float viewSize, bool inverted)
	{
		if (contentSize <= 0f) return;
		if (viewSize < contentSize)
		{
			contentMin = Mathf.Clamp01(contentMin / contentSize);
			contentMax = Mathf.Clamp01(contentMax / contentSize);
		}
		else
		{
			contentMin = Mathf.Clamp01(-contentMin / contentSize);
			contentMax = Mathf.Clamp01(-contentMax / contentSize);
		}
		var contentPadding = contentMin + contentMax;
		sb.barSize = 1f - contentPadding;
		sb.scrollValue = inverted
			? (contentPadding > 0.001f ? 1f - contentMin / contentPadding : 0f)
			: (contentPadding > 0.001f ? contentMin / contentPadding : 1f);
	}

	void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		var cr = panel.clipRange;
		cr.x -= relative.x;
		cr.y -= relative.y;
		panel.clipRange = cr;
		UpdateScrollbars(false);
	}

	void MoveAbsolute(Vector3 absolute)
	{
		var a = transform.InverseTransformPoint(absolute);
		var b = transform.InverseTransformPoint(Vector3.zero);
		MoveRelative(a - b);
	}

	/// <summary>A touch on the contents went down or up (UIDragPanelContents passes it on).</summary>
	public void Press(bool pressed)
	{
		if (!enabled || !gameObject.activeInHierarchy) return;
		mPressed = pressed;
		if (pressed)
		{
			mMomentum = Vector3.zero;
			DisableSpring();
			mLastPos = UICamera.lastHit.point;
			mPlane = new Plane(transform.rotation * Vector3.back, mLastPos);
		}
		else
		{
			if (panel.clipping != UIDrawCall.Clipping.None) RestrictWithinBounds(false);
			if (onDragFinishedEx != null) onDragFinishedEx(mLastDelta);
		}
	}

	/// <summary>The touch on the contents moved: the contents follow it (scaled per axis by scale).</summary>
	public void Drag()
	{
		if (!enabled || !gameObject.activeInHierarchy || !mPressed || UICamera.currentCamera == null) return;
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
		mLastDelta = UICamera.currentTouch.delta;
		var ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
		float dist;
		if (!mPlane.Raycast(ray, out dist)) return;
		var currentPos = ray.GetPoint(dist);
		var offset = currentPos - mLastPos;
		mLastPos = currentPos;
		if (offset.x != 0f || offset.y != 0f)
		{
			offset = transform.InverseTransformDirection(offset);
			offset = Vector3.Scale(offset, scale);
			offset = transform.TransformDirection(offset);
		}
		mMomentum = Vector3.Lerp(mMomentum, mMomentum + offset * (0.01f * momentumAmount), 0.67f);
		MoveAbsolute(offset);
	}

	void LateUpdate()
	{
		if (mPressed) return;
		if (mMomentum.magnitude > 0.0001f)
		{
			var offset = NGUIMath.SpringDampen(ref mMomentum, 9f, Time.deltaTime);
			MoveAbsolute(offset);
			if (panel.clipping != UIDrawCall.Clipping.None) RestrictWithinBounds(false);
		}
		else mMomentum = Vector3.zero;
	}
}

/// <summary>Passes the touches on a list item to the draggable panel it is in.</summary>
public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	void Start()
	{
		if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
	}

	void OnPress(bool pressed)
	{
		if (enabled && gameObject.activeInHierarchy && draggablePanel != null) draggablePanel.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (enabled && gameObject.activeInHierarchy && draggablePanel != null) draggablePanel.Drag();
	}
}

/// <summary>Moves a panel to a target position with a spring, its clip range the other way.</summary>
public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	float mThreshold;
	bool mIgnoreTimeScale;
	UIPanel mPanel;
	UIDraggablePanel mDrag;

	void Start()
	{
		mPanel = GetComponent<UIPanel>();
		mDrag = GetComponent<UIDraggablePanel>();
	}

	void Update()
	{
		if (mThreshold == 0f) mThreshold = (target - transform.localPosition).magnitude * 0.005f;
		var before = transform.localPosition;
		var after = NGUIMath.SpringLerp(before, target, strength, mIgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
		var finished = mThreshold >= (after - target).magnitude;
		if (finished) after = target;
		Move(after - before);
		if (finished) enabled = false;
	}

	void Move(Vector3 offset)
	{
		transform.localPosition += offset;
		if (mPanel == null) mPanel = GetComponent<UIPanel>();
		if (mPanel != null)
		{
			var cr = mPanel.clipRange;
			cr.x -= offset.x;
			cr.y -= offset.y;
			mPanel.clipRange = cr;
		}
		if (mDrag == null) mDrag = GetComponent<UIDraggablePanel>();
		if (mDrag != null) mDrag.UpdateScrollbars(false);
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		return Begin(go, pos, strength, false, 0f, false);
	}

	/// <summary>
	/// The game's form of Begin (the argument names are read from its callers): ignoreTimeScale (the spring
	/// runs on unscaled time), threshold (the distance at which the spring stops; 0 for NGUI's own, 0.5% of
	/// the way) and instant (jump to the target now).
	/// </summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength, bool ignoreTimeScale, float threshold = 0f, bool instant = false)
	{
		var sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.mThreshold = threshold;
		sp.mIgnoreTimeScale = ignoreTimeScale;
		if (instant)
		{
			sp.Move(pos - go.transform.localPosition);
			sp.enabled = false;
		}
		else sp.enabled = true;
		return sp;
	}
}
