// Stands in for NGUI 2.x UIScrollBar (Tasharen Entertainment's NGUI, not served by any registry): a thumb
// (foreground) that slides along a background; scrollValue (0..1) says where, barSize how much of the
// background the thumb covers. Pressing the background jumps there, dragging the thumb moves it.
using UnityEngine;

public class UIScrollBar : MonoBehaviour
{
	public enum Direction { Horizontal, Vertical }

	public delegate void OnScrollBarChange(UIScrollBar sb);

	[SerializeField] UISprite mBG;
	[SerializeField] UISprite mFG;
	[SerializeField] Direction mDir = Direction.Horizontal;
	[SerializeField] bool mInverted;
	[SerializeField] float mScroll;
	[SerializeField] float mSize = 1f;

	public OnScrollBarChange onChange;

	Vector2 mScreenPos;

	public UISprite background
	{
		get { return mBG; }
		set { if (mBG != value) { mBG = value; ForceUpdate(); } }
	}

	public UISprite foreground
	{
		get { return mFG; }
		set { if (mFG != value) { mFG = value; ForceUpdate(); } }
	}

	public float scrollValue
	{
		get { return mScroll; }
		set
		{
			var val = Mathf.Clamp01(value);
			if (mScroll == val) return;
			mScroll = val;
			ForceUpdate();
			if (onChange != null) onChange(this);
		}
	}

	public float barSize
	{
		get { return mSize; }
		set
		{
			var val = Mathf.Clamp01(value);
			if (mSize == val) return;
			mSize = val;
			ForceUpdate();
			if (onChange != null) onChange(this);
		}
	}

	void Start()
	{
		if (mBG != null && mBG.collider != null && mBG.collider.enabled)
		{
			var listener = UIEventListener.Get(mBG.gameObject);
			listener.onPress += OnPressBackground;
			listener.onDrag += OnDragBackground;
		}
		if (mFG != null && mFG.collider != null && mFG.collider.enabled)
		{
			var listener = UIEventListener.Get(mFG.gameObject);
			listener.onPress += OnPressForeground;
			listener.onDrag += OnDragForeground;
		}
		ForceUpdate();
	}

	/// <summary>Lays the thumb out on the background for the current value and size.</summary>
	public void ForceUpdate()
	{
		if (mBG == null || mFG == null) return;
		var bgScale = mBG.transform.localScale;
		var val = mInverted ? 1f - mScroll : mScroll;
		mBG.transform.localPosition = Vector3.zero;
		if (mDir == Direction.Horizontal)
		{
			var fgWidth = bgScale.x * mSize;
			mFG.pivot = UIWidget.Pivot.Left;
			mBG.pivot = UIWidget.Pivot.Left;
			mFG.transform.localPosition = new Vector3((bgScale.x - fgWidth) * val, 0f, mFG.transform.localPosition.z);
			mFG.transform.localScale = new Vector3(fgWidth, bgScale.y, 1f);
		}
		else
		{
			var fgHeight = bgScale.y * mSize;
			mFG.pivot = UIWidget.Pivot.Top;
			mBG.pivot = UIWidget.Pivot.Top;
			mFG.transform.localPosition = new Vector3(0f, -(bgScale.y - fgHeight) * val, mFG.transform.localPosition.z);
			mFG.transform.localScale = new Vector3(bgScale.x, fgHeight, 1f);
		}
	}

	void OnPressBackground(GameObject go, bool isPressed) { Reposition(UICamera.lastTouchPosition); }

	void OnDragBackground(GameObject go, Vector2 delta) { Reposition(UICamera.lastTouchPosition); }

	void OnPressForeground(GameObject go, bool isPressed)
	{
		if (isPressed && UICamera.currentCamera != null)
			mScreenPos = UICamera.currentCamera.WorldToScreenPoint(mFG.transform.TransformPoint(new Vector3(mDir == Direction.Horizontal ? 0.5f : 0f, mDir == Direction.Horizontal ? 0f : -0.5f, 0f)));
	}

	void OnDragForeground(GameObject go, Vector2 delta) { Reposition(mScreenPos + UICamera.currentTouch.totalDelta); }

	/// <summary>Puts the thumb's centre under the given screen point.</summary>
	void Reposition(Vector2 screenPos)
	{
		var cam = UICamera.currentCamera;
		if (cam == null || mBG == null || mFG == null) return;
		var plane = new Plane(transform.rotation * Vector3.back, transform.position);
		var ray = cam.ScreenPointToRay(screenPos);
		float dist;
		if (!plane.Raycast(ray, out dist)) return;
		var localPos = transform.InverseTransformPoint(ray.GetPoint(dist));
		var bgScale = mBG.transform.localScale;
		float val;
		if (mDir == Direction.Horizontal)
		{
			var room = bgScale.x * (1f - mSize);
			if (room <= 0f) return;
			val = (localPos.x - bgScale.x * mSize * 0.5f) / room;
		}
		else
		{
			var room = bgScale.y * (1f - mSize);
			if (room <= 0f) return;
			val = (-localPos.y - bgScale.y * mSize * 0.5f) / room;
		}
		scrollValue = mInverted ? 1f - val : val;
	}
}
