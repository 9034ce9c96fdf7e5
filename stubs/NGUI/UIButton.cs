// Stands in for NGUI 2.x UIButton with its base UIButtonColor folded in (Tasharen Entertainment's NGUI,
// not served by any registry): tints its target widget on hover and press, greys it out when disabled.
// A button takes touches while it is enabled and its collider is (isEnabled); UIButtonMessage or
// UIEventListener on the same object call the game's handlers.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color hover = new Color(0.6f, 1f, 0.2f, 1f);
	public Color pressed = Color.grey;
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	Color mColor;
	bool mStarted;

	/// <summary>Whether the button takes touches: it is enabled and so is its collider.</summary>
	public bool isEnabled
	{
		get
		{
			var col = collider;
			return enabled && col != null && col.enabled;
		}
		set
		{
			var col = collider;
			if (col == null || col.enabled == value) return;
			col.enabled = value;
			UpdateColor(value, false);
		}
	}

	void Init()
	{
		mStarted = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		var widget = tweenTarget.GetComponent<UIWidget>();
		mColor = widget != null ? widget.color : Color.white;
	}

	void Start()
	{
		if (!mStarted) Init();
		if (!isEnabled) UpdateColor(false, true);
	}

	void OnHover(bool isOver)
	{
		if (!isEnabled) return;
		if (!mStarted) Init();
		TweenColor.Begin(tweenTarget, duration, isOver ? hover : mColor);
	}

	void OnPress(bool isPressed)
	{
		if (!isEnabled) return;
		if (!mStarted) Init();
		TweenColor.Begin(tweenTarget, duration, isPressed ? pressed : (UICamera.IsHighlighted(gameObject) ? hover : mColor));
	}

	void UpdateColor(bool shouldBeEnabled, bool immediate)
	{
		if (!mStarted) Init();
		var c = shouldBeEnabled ? mColor : disabledColor;
		var tc = TweenColor.Begin(tweenTarget, immediate ? 0f : 0.15f, c);
		if (immediate) tc.enabled = false;
	}
}
