/*
 * Sweeps two splash sprites across a button from one side to the other inside a soft-clipped
 * panel. Splash sizes the clip area to the button sprite's scale, works out the sweep's start and
 * end x and the sprites' heights, and resets the timer. Update then advances the timer; after an
 * optional Delay it shows the sprites and UpdateSplash moves them across over Duration. Once Delay
 * plus Duration has passed, the object is destroyed or the sprites are hidden. Make and ButtonMake
 * reuse an animator already under the button or instantiate a prefab, configure it, and can start
 * it at once.
 */
using UnityEngine;

public class ButtonSplashAnimator : MonoBehaviour {
	private bool _isStarted;
	/// <summary>
	/// True while a delayed splash waits with hidden sprites; Update clears it on the first frame
	/// past Delay so the sprites are shown only once.
	/// </summary>
	private bool _isDelayStarted;

	private float _startX;
	private float _finishX;

	private float _timer;

	public Transform ButtonSprite;
	public UISprite SplashUp;
	public UISprite SplashDown;
	public float Delay;
	public float Duration;

	public bool AutoStart;
	public bool AutoDestruct;

	void Start() {
		// The _isStarted check keeps a Splash call made before the first frame from being started
		// again.
		if (!_isStarted && AutoStart) {
			Splash();
		}
	}

	void SetVisible(bool value) {
		SplashUp.enabled = value;
		SplashDown.enabled = value;
	}

	void Update() {
		if (_isStarted) {
			if (Delay > 0f) {
				if (_timer >= Delay) {
					if (_isDelayStarted) {
						_isDelayStarted = false;
						SetVisible(true);
					}
					// The time is measured from the end of the delay, so the sweep begins at
					// _startX.
					UpdateSplash(_timer - Delay);
				}
			} else {
				UpdateSplash(_timer);
			}
			// The timer moves forward after the sprites are placed, so the first frame is drawn at
			// time zero.
			_timer += Time.deltaTime;
			// With Delay 0.5 and Duration 1, the splash ends on the first frame after the timer
			// passes 1.5.
			if (_timer > Duration + Delay) {
				if (AutoDestruct) {
					Destroy(gameObject);
				} else {
					_isStarted = false;
					SetVisible(false);
				}
			}
		}
	}

	void UpdateSplash(float time) {
		float value = time / Duration;
		// Clamping keeps the sprites at _finishX on the last frame, when time can run slightly
		// past Duration.
		value = Mathf.Clamp01(value);

		float posX = Mathf.Lerp(_startX, _finishX, value);

		Vector3 pos = SplashUp.transform.localPosition;
		pos.x = posX;
		SplashUp.transform.localPosition = pos;

		pos = SplashDown.transform.localPosition;
		pos.x = posX;
		SplashDown.transform.localPosition = pos;
	}

	public void Splash() {
		var mask = GetComponent<UIPanel>();
		mask.clipping = UIDrawCall.Clipping.SoftClip;
		var scale = ButtonSprite.transform.localScale;
		const float addScale = 2f;
		// The clip rectangle is centred on the panel, as wide as the button and 2 units taller.
		mask.clipRange = new Vector4(0f, 0f, scale.x, scale.y + addScale);
		mask.clipSoftness = new Vector2(40f, 1f);

		// With a button width of 200 and a splash width of 40: -(200 - 40) / 2 + 2 = -78, so the
		// sweep runs from -78 to 78 and stays 2 units inside each edge.
		_startX = -(ButtonSprite.transform.localScale.x - SplashUp.transform.localScale.x) / 2 + 2;
		_finishX = -_startX;

		Vector3 splashPos = SplashUp.transform.localPosition;
		{
			var s = ButtonSprite.transform.localScale;
			// With a button height of 60 and a splash height of 10, the upper splash sits at (60 -
			// 2 - 3 - 10) / 2 = 22.5.
			splashPos.y = (s.y - addScale - 3f - SplashUp.transform.localScale.y) / 2f;
		}
		SplashUp.transform.localPosition = splashPos;
		splashPos = SplashDown.transform.localPosition;
		{
			var s = ButtonSprite.transform.localScale;
			// With the same sizes, the lower splash sits at (-60 - 2 + 3 + 10) / 2 = -24.5.
			splashPos.y = (-s.y - addScale + 3f + SplashDown.transform.localScale.y) / 2f;
		}
		SplashDown.transform.localPosition = splashPos;

		// With a positive Delay the sprites stay hidden until Update reaches it.
		_isDelayStarted = Delay > 0f;
		SetVisible(!_isDelayStarted);
		_timer = 0f;
		_isStarted = true;
	}

	public static ButtonSplashAnimator Make(Transform button, Transform buttonSprite, bool splash = true, bool autoDestruct = true, float delay = 0, ButtonSplashAnimator prefab = null) {
		if (prefab == null) {
			prefab = GameController.I.ButtonSplashPrefab;
		}
		// An animator already on the button or its active children is reused, so repeated calls do
		// not stack splashes.
		ButtonSplashAnimator splasher = button.GetComponentInChildren<ButtonSplashAnimator>();
		if (splasher == null) {
			var inst = Utils.MakeGameObj(prefab.gameObject);
			inst.transform.parent = button;
			inst.transform.localPosition = new Vector3();
			inst.transform.localScale = Vector3.one;
			splasher =  inst.GetComponent<ButtonSplashAnimator>();
		}
		// AutoStart is turned off so that Start does not launch a second splash on a new instance.
		splasher.AutoStart = false;
		splasher.Delay = delay;
		splasher.ButtonSprite = buttonSprite;
		splasher.AutoDestruct = autoDestruct;
		if (splash) {
			splasher.Splash();
		}
		return splasher;
	}

	public static ButtonSplashAnimator ButtonMake(Transform button, bool splash, bool autoDestruct, float delay = 0, ButtonSplashAnimator prefab = null) {
		// The first UISprite found, inactive ones included, becomes the button sprite;
		// UISlicedSprite is the fallback, and null is returned when neither exists.
		var sprites = button.GetComponentsInChildren<UISprite>(true);
		Transform buttonSprite = null;
		if (sprites.Length > 0) {
			buttonSprite = sprites[0].transform;
		} else {
			var slicedSprites = button.GetComponentsInChildren<UISlicedSprite>(true);
			buttonSprite = slicedSprites.Length > 0 ? slicedSprites[0].transform : null;
		}
		if (buttonSprite == null) {
			return null;
		}
		return Make(button, buttonSprite, splash, autoDestruct, delay, prefab);
	}
}
