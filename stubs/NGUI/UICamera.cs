// Stands in for NGUI 2.x UICamera (Tasharen Entertainment's NGUI, not served by any registry) with the
// game's additions to it (Scale and the screen sizes in UI units, LockInput/UnlockInput/ResetInputLock,
// disableInput). NGUI raycasts the mouse into colliders; here the host is the mouse: it points at an
// object (HostPointed: its enabled collider is what the raycast would hit), moves (HostOffset), presses
// and releases (HostDown). The event camera's Update reads that as NGUI reads the mouse and sends NGUI's
// messages to the touched object: OnHover, OnPress, OnSelect, OnDrag, OnClick, and OnInput to the
// selected object; each also to genericEventHandler. The host's pointer is also the device's one finger:
// while it is down it is the one touch of Input.touches (what FingerGestures reads).
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification { None, Always, BasedOnDelta }

	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public ClickNotification clickNotification = ClickNotification.Always;
		public bool dragStarted;
	}

	public bool useTouch = true;
	public LayerMask eventReceiverMask = -1;
	public float mouseDragThreshold = 4f;
	public float mouseClickThreshold = 10f;
	public float touchDragThreshold = 40f;

	/// <summary>Gets a copy of every event sent to any object.</summary>
	public static GameObject genericEventHandler;
	public static Vector2 lastTouchPosition = Vector2.zero;
	public static RaycastHit lastHit;
	/// <summary>The camera that is sending the current event.</summary>
	public static UICamera current;
	public static Camera currentCamera;
	public static int currentTouchID = -1;
	public static MouseOrTouch currentTouch;

	/// <summary>The object under the host's pointer (stand-in for the raycast that finds the touched collider).</summary>
	public static GameObject HostPointed;
	/// <summary>How far, in screen pixels, the host's pointer is from the centre of HostPointed's collider.</summary>
	public static Vector2 HostOffset;
	/// <summary>Whether the host holds the pointer's button down.</summary>
	public static bool HostDown;

	static readonly List<UICamera> mList = new List<UICamera>();
	static readonly MouseOrTouch mMouse = new MouseOrTouch();
	static GameObject mHover;
	static GameObject mSel;
	static bool mWasDown;
	static bool mDisabled;
	static int mLocks;

	/// <summary>The UICamera that handles the pointer: the enabled one with the deepest camera.</summary>
	public static UICamera eventHandler
	{
		get
		{
			mList.RemoveAll(c => c == null);
			UICamera best = null;
			foreach (var c in mList)
				if (c.enabled && c.gameObject.activeInHierarchy && (best == null || Depth(c) > Depth(best))) best = c;
			return best;
		}
	}

	static float Depth(UICamera c) { return c.camera != null ? c.camera.depth : 0f; }

	// ---- the game's additions: sizes in UI units and input locking ----

	/// <summary>UI units per screen pixel: the UIRoot's active height over the screen's height.</summary>
	public static float Scale
	{
		get
		{
			var handler = eventHandler;
			var root = handler != null ? NGUITools.FindInParents<UIRoot>(handler.gameObject) : null;
			if (root == null) root = FindObjectOfType<UIRoot>();
			return root != null ? (float)UIRoot.activeHeight / Screen.height : 1f;
		}
	}
	public static int ScreenWidth2D { get { return Mathf.RoundToInt(Screen.width * Scale); } }
	public static int ScreenHeight2D { get { return Mathf.RoundToInt(Screen.height * Scale); } }
	public static Vector2 ScreenSize2D { get { return new Vector2(ScreenWidth2D, ScreenHeight2D); } }
	public static float HalfScreenWidth2D { get { return ScreenWidth2D * 0.5f; } }
	public static float HalfScreenHeight2D { get { return ScreenHeight2D * 0.5f; } }
	public static Vector2 HalfScreenSize2D { get { return ScreenSize2D * 0.5f; } }
	public static Vector3 HalfScreenSize3D { get { return new Vector3(HalfScreenWidth2D, HalfScreenHeight2D, 0f); } }

	/// <summary>No event is sent while this is set or while a lock is held.</summary>
	public static bool disableInput
	{
		get { return mDisabled || mLocks > 0; }
		set { mDisabled = value; }
	}
	public static void LockInput() { mLocks++; }
	public static void UnlockInput() { if (mLocks > 0) mLocks--; }
	public static void ResetInputLock() { mLocks = 0; }

	// ---- selection ----

	/// <summary>The object that receives typed text; changing it sends OnSelect(false) and OnSelect(true).</summary>
	public static GameObject selectedObject
	{
		get { return mSel; }
		set
		{
			if (mSel == value) return;
			if (mSel != null) Notify(mSel, "OnSelect", false);
			mSel = value;
			if (mSel != null) Notify(mSel, "OnSelect", true);
		}
	}

	internal static bool IsHighlighted(GameObject go) { return mHover != null && mHover == go; }

	static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null) return;
		go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		if (genericEventHandler != null && genericEventHandler != go)
			genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	// ---- the frame ----

	void OnEnable() { if (!mList.Contains(this)) mList.Add(this); }
	void OnDisable() { mList.Remove(this); }

	void Update()
	{
		if (eventHandler != this) return;
		var down = HostDown;
		if (disableInput)
		{
			mWasDown = down;
			return;
		}
		var col = HostPointed != null && HostPointed.activeInHierarchy ? HostPointed.GetComponent<Collider>() : null;
		var hitCamera = HitCamera(col);
		current = hitCamera ?? this;
		currentCamera = current.camera;
		ProcessMouse(hitCamera != null ? HostPointed : null, col, down && !mWasDown, !down && mWasDown);
		Input.touches = down && hitCamera != null ? new[] { new Touch { position = mMouse.pos, phase = mWasDown ? TouchPhase.Moved : TouchPhase.Began } } : new Touch[0];
		mWasDown = down;
		var input = Input.inputString;
		if (mSel != null && !string.IsNullOrEmpty(input)) Notify(mSel, "OnInput", input);
		current = null;
	}

	void ProcessMouse(GameObject target, Collider col, bool pressed, bool unpressed)
	{
		currentTouchID = -1;
		currentTouch = mMouse;
		if (target != null)
		{
			var box = col as BoxCollider;
			var point = box != null ? target.transform.TransformPoint(box.center) : target.transform.position;
			var screen = currentCamera != null ? (Vector2)currentCamera.WorldToScreenPoint(point) : Vector2.zero;
			var pos = screen + HostOffset;
			// the raycast hits where the pointer is: the moved pointer's point in the world
			if (currentCamera != null && HostOffset != Vector2.zero)
				point += currentCamera.ScreenToWorldPoint(new Vector3(pos.x, pos.y, 0f)) - currentCamera.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0f));
			var hit = new RaycastHit();
			hit.point = point;
			hit.collider = col;
			lastHit = hit;
			mMouse.delta = pressed ? Vector2.zero : pos - mMouse.pos;
			mMouse.pos = pos;
		}
		else mMouse.delta = Vector2.zero;
		lastTouchPosition = mMouse.pos;
		mMouse.current = target;

		if ((!HostDown || pressed) && mHover != target)
		{
			if (mHover != null) Notify(mHover, "OnHover", false);
			mHover = target;
			if (mHover != null) Notify(mHover, "OnHover", true);
		}
		ProcessTouch(pressed, unpressed);
	}

	/// <summary>
	/// The camera whose raycast would hit the collider (NGUI tries the cameras deepest first): the collider is
	/// enabled and on a layer the camera draws and takes events from.
	/// </summary>
	static UICamera HitCamera(Collider col)
	{
		if (col == null || !col.enabled) return null;
		mList.RemoveAll(c => c == null);
		UICamera best = null;
		foreach (var c in mList)
		{
			if (!c.enabled || !c.gameObject.activeInHierarchy) continue;
			var mask = c.eventReceiverMask & (c.camera != null ? c.camera.cullingMask : -1);
			if ((mask & (1 << col.gameObject.layer)) != 0 && (best == null || Depth(c) > Depth(best))) best = c;
		}
		return best;
	}

	/// <summary>NGUI's press, drag and release logic for the current touch.</summary>
	void ProcessTouch(bool pressed, bool unpressed)
	{
		var t = currentTouch;
		if (pressed)
		{
			if (t.pressed != null) Notify(t.pressed, "OnPress", false);
			t.pressed = t.current;
			t.dragged = t.current;
			t.clickNotification = ClickNotification.Always;
			t.totalDelta = Vector2.zero;
			t.dragStarted = false;
			Notify(t.pressed, "OnPress", true);
			selectedObject = t.pressed;
		}
		else if (t.pressed != null && t.delta.magnitude != 0f)
		{
			t.totalDelta += t.delta;
			var mag = t.totalDelta.magnitude;
			var delta = t.delta;
			if (!t.dragStarted && mouseDragThreshold < mag)
			{
				t.dragStarted = true;
				delta = t.totalDelta;
			}
			if (t.dragStarted)
			{
				var isDisabled = t.clickNotification == ClickNotification.None;
				Notify(t.dragged, "OnDrag", delta);
				if (isDisabled) t.clickNotification = ClickNotification.None;
				else if (t.clickNotification == ClickNotification.BasedOnDelta && mouseClickThreshold < mag) t.clickNotification = ClickNotification.None;
			}
		}

		if (unpressed)
		{
			if (t.pressed != null)
			{
				Notify(t.pressed, "OnPress", false);
				if (t.pressed == mHover) Notify(t.pressed, "OnHover", true);
				if (t.dragged == t.current || (t.clickNotification != ClickNotification.None && t.totalDelta.magnitude < mouseDragThreshold))
				{
					selectedObject = t.pressed;
					if (t.clickNotification != ClickNotification.None) Notify(t.pressed, "OnClick", null);
				}
			}
			t.dragStarted = false;
			t.pressed = null;
			t.dragged = null;
		}
	}
}
