// Stands in for NGUI 2.x UISlider (Tasharen Entertainment's NGUI, not served by any registry): a bar whose
// foreground is scaled (or, for a UIFilledSprite, filled) to sliderValue, with numberOfSteps steps; a
// change is sent as functionName to eventReceiver.
using UnityEngine;

public class UISlider : MonoBehaviour
{
	public enum Direction { Horizontal, Vertical }

	public Transform foreground;
	public Direction direction = Direction.Horizontal;
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	public int numberOfSteps;
	public Vector2 fullSize = Vector2.zero;
	[SerializeField] float rawValue = 1f;

	bool mInitDone;

	public float sliderValue
	{
		get
		{
			var val = rawValue;
			if (numberOfSteps > 1) val = Mathf.Round(val * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return val;
		}
		set { Set(value, false); }
	}

	void Init()
	{
		mInitDone = true;
		if (foreground != null && fullSize == Vector2.zero) fullSize = foreground.localScale;
	}

	void Start()
	{
		if (!mInitDone) Init();
		Set(rawValue, true);
	}

	void Set(float input, bool force)
	{
		if (!mInitDone) Init();
		var val = Mathf.Clamp01(input);
		if (val < 0.001f) val = 0f;
		var prevStep = sliderValue;
		rawValue = val;
		var nextStep = sliderValue;
		if (!force && prevStep == nextStep) return;
		if (foreground != null)
		{
			var filled = foreground.GetComponent<UIFilledSprite>();
			if (filled != null) filled.fillAmount = nextStep;
			else
			{
				Vector3 scale = fullSize;
				if (direction == Direction.Horizontal) scale.x *= nextStep;
				else scale.y *= nextStep;
				scale.z = foreground.localScale.z;
				foreground.localScale = scale;
				var widget = foreground.GetComponent<UIWidget>();
				if (widget != null) widget.enabled = val > 0.001f;
			}
		}
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, nextStep, SendMessageOptions.DontRequireReceiver);
	}
}
