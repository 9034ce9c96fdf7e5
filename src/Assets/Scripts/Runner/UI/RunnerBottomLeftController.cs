/*
 * Drives the bottom-left runner HUD. While alive it is reachable through the static I. It sizes
 * the route bar to the screen and places the Fido and enemy markers along it by distance. It also
 * pulses the missile button on request and turns a missile button click into a controller input
 * remap.
 */
using UnityEngine;

public class RunnerBottomLeftController : MonoBehaviour {
	#region Fields

	private bool _isMissileButtonAnimated;

	public UIFilledSprite Progress;
	public AnimationCurve MissileButtonAnim;
	public Transform RoutebarRoot;
	public UISlicedSprite RoutebarBg;
	public UISprite EnemyPoint;
	public UISprite FidoPoint;

	#endregion

	#region Properties

	public static RunnerBottomLeftController I { get; private set; }

	#endregion

	#region Methods

	private void Start() {
		I = this;

		Progress.fillAmount = 0f;

		// Bar width follows screen width less a fixed 206-unit margin, and SetDistances scales
		// marker positions by this width.
		var width = UICamera.ScreenWidth2D - 206;
		RoutebarBg.transform.localScale = new Vector3(width, RoutebarBg.transform.localScale.y, 0);
	}

	private void OnDestroy() {
		I = null;
	}

	private void Update() {
		// When play is paused (time scale zero) or the animation is off, the button returns to
		// unit scale.
		if (_isMissileButtonAnimated && Time.timeScale > 0.0f) {
			var scale = MissileButtonAnim.Evaluate(Time.realtimeSinceStartup);
			Progress.transform.parent.localScale = new Vector3(scale, scale, 0f);
		} else {
			Progress.transform.parent.localScale = Vector3.one;
		}
	}

	private void ClickHandler(GameObject button) {
		// Buttons are told apart by GameObject name, and any name other than ButtonMissile is
		// ignored.
		switch (button.name) {
			case "ButtonMissile":
				RunnerController.I.DoInputRemap(RunnerController.InputRemap.Missile);
				break;
		}
	}
	
	public void AnimateMissileButton(bool enable) {
		_isMissileButtonAnimated = enable;
	}

	public void SetDistances(float distFido, float distEnemy, float distMax) {
		// Each distance becomes a fraction of distMax clamped to the bar, so distFido 50 with
		// distMax 200 puts Fido a quarter of the way along.
		var distProportion = distFido / distMax;
		distProportion = Mathf.Clamp01(distProportion);
		FidoPoint.transform.localPosition = new Vector3(RoutebarBg.transform.localScale.x * distProportion, 0, 0);
		
		distProportion = distEnemy / distMax;
		distProportion = Mathf.Clamp01(distProportion);
		EnemyPoint.transform.localPosition = new Vector3(RoutebarBg.transform.localScale.x * distProportion, 0, 0);
	}
	#endregion
}
