/*
 * Turns a scroll bar into a two-state switch that settles at 0 or 1. Pressing the background picks
 * a side from where the touch lands, and releasing the thumb picks a side from how far it was
 * dragged. Both only set a target, which Update approaches at cScrollSpeed per second. The
 * background's own collider is disabled so that presses reach this object's handler instead.
 */
using UnityEngine;

public class UIScrollBarToggle : MonoBehaviour
{
	private const float cScrollSpeed = 5f;

	/// <summary>
	/// Scroll bar that's being controlled.
	/// </summary>

	public UIScrollBar ScrollBar;

	float _lastScrollPos;

	Camera mCam;

	/// <summary>
	/// -1 means the thumb is not pressed; otherwise it holds the value when the press began.
	/// </summary>
	float _startScroll = -1f;

	/// <summary>
	/// -1 means no target; otherwise it holds the value to move toward.
	/// </summary>
	float _scrollTo = -1f;

	public void Awake()
	{
		ScrollBar = GetComponent<UIScrollBar>();
		_lastScrollPos = ScrollBar.scrollValue;

		if (ScrollBar.foreground)
		{
			UIEventListener.Get(ScrollBar.foreground.gameObject).onPress += OnThumbPress;
		}

		if (ScrollBar.background && ScrollBar.background.collider)
		{
			ScrollBar.background.collider.enabled = false;
		}

		UIEventListener.Get(gameObject).onPress += OnBgPress;
	}

	private void Reposition (Vector2 screenPos)
	{
		Transform myTrans = transform;

		Vector3 localPos = new Vector3(0f, 0f, 0f);
		Plane plane = new Plane(myTrans.rotation * Vector3.back, myTrans.position);
		float dist;
		// mCam must be set before this runs, which OnBgPress does.
		Ray ray = mCam.ScreenPointToRay(screenPos);
		// When the ray misses the bar's plane, the value stays unchanged.
		if (!plane.Raycast(ray, out dist)) return;
		localPos = myTrans.InverseTransformPoint(ray.GetPoint(dist));
		
		var mColl = GetComponent<BoxCollider>();
		// Local x at or beyond half the collider width selects 1; anything less selects 0.
		if (localPos.x >= mColl.size.x / 2f)
		{
			ScrollTo(1f);
		}
		else
		{
			ScrollTo(0f);
		}
	}

	void Update()
	{
		if (_scrollTo != -1f)
		{
			float value = Mathf.Abs(_scrollTo - ScrollBar.scrollValue);

			if (value < 0.001f)
			{
				_scrollTo = -1f;
			}
			else
			{
				// The step is capped by speed, so at 60 fps it moves about 0.083 per frame and a
				// full run from 0 to 1 takes about 0.2 s; the target is dropped once within 0.001.
				value = Mathf.Min(value, cScrollSpeed * Time.deltaTime);
				ScrollBar.scrollValue += _scrollTo > ScrollBar.scrollValue ? value : -value;
			}
		}
		
		if (_startScroll == -1f)
		{
			_lastScrollPos = ScrollBar.scrollValue;
		}
	}

	public void ScrollTo(float value)
	{
		_scrollTo = value;
	}
	
	private void OnThumbPress(GameObject go, bool state)
	{
		if (state)
		{
			_startScroll = ScrollBar.scrollValue;
		}
		else if (!state)
		{
			// Moving more than 0.1 above the start turns it on: from 0.3, a release at 0.45 goes
			// to 1 and a release at 0.35 goes to 0.
			ScrollTo(_startScroll < (ScrollBar.scrollValue - 0.1f) ? 1f : 0f);
			_startScroll = -1f;
		}
	}

	private void OnBgPress(GameObject go, bool isPressed)
	{
		mCam = UICamera.currentCamera;
		Reposition(UICamera.lastTouchPosition);
	}
}
