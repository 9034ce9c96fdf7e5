/*
 * Drives one face-down card: a four-value state decides whether its collider takes input, and
 * flips are drawn by squeezing and restoring the transform's x/y scale with the controller's
 * curves, switching the icon at the midpoint. SetCell resets a card to Hidden at a position, Show
 * and Hide move it between Hidden and Showed, OpenForever and ToHell move it to states that Show
 * and Hide then ignore. Overlay sprites are applied through a coroutine started by name, so Clear
 * can cancel one that has not yet run.
 */
using System.Collections;
using UnityEngine;
using Yarx;
using Object = UnityEngine.Object;

public class PairGameButton : MonoBehaviour
{
	/// <summary>
	/// Must equal the SetOverlayCoro method name, because StartCoroutine and StopCoroutine with a
	/// string look the coroutine up by that name.
	/// </summary>
	private const string OVERLAY_CORO = "SetOverlayCoro";
	private CompositeDisposable _subscriptions;
	public UISprite Overlay;
	public UISprite Icon;
	public UISprite Bg;
	private StateE _state;

	public enum StateE
	{
		Showed, 
		Hidden, 
		Inactive, 
		Open
	}

	public StateE State
	{
		get
		{
			return _state;
		}
		set
		{
			_state = value;
			// Only Hidden and Showed keep the collider on, so Open and Inactive cards stop taking
			// collider-based input.
			bool enabled = _state == StateE.Hidden || _state == StateE.Showed;
			GetComponent<Collider>().enabled = enabled;
		}
	}

	public string Id { get; private set; }

	private void Awake()
	{
	}

	private void OnEnable()
	{
		// A new container is made on each enable because OnDisable disposes the previous one.
		_subscriptions = new CompositeDisposable();
		Overlay.alpha = 1f;
		// Restores full scale in case the object was disabled in the middle of a flip.
		RootScale(1f);
	}

	private void OnDisable()
	{
		_subscriptions.Dispose();
	}

	public void SetCell(Vector3 pos, string id)
	{
		ShowOrHideIcon(false);
		Overlay.enabled = false;
		Bg.enabled = true;
		base.transform.localPosition = pos;
		State = StateE.Hidden;
		Id = id;
	}

	public void Show()
	{
		if (State != StateE.Open && State != StateE.Inactive)
		{
			// From Showed the card is already face-up, so only the state is set again and no
			// animation starts.
			if (State == StateE.Hidden)
			{
				StartCoroutine(OpenCoro());
			}
			State = StateE.Showed;
		}
	}

	public void Hide()
	{
		if (State != StateE.Open && State != StateE.Inactive)
		{
			// The old state is read before the setter runs, so the close animation plays only on a
			// Showed to Hidden change.
			StateE state = State;
			State = StateE.Hidden;
			if (state == StateE.Showed)
			{
				StartCoroutine(CloseCoro());
			}
		}
	}

	public void OpenForever()
	{
		StateE state = State;
		State = StateE.Open;
		if (state == StateE.Hidden)
		{
			StartCoroutine(OpenCoro());
		}
	}

	public void SetOverlay(string sprite)
	{
		StartCoroutine(OVERLAY_CORO, sprite);
	}

	private IEnumerator SetOverlayCoro(string sprite)
	{
		// The sprite is applied only after yielding PairGameController.Tick2.
		yield return PairGameController.Tick2;
		Overlay.enabled = true;
		Overlay.spriteName = sprite;
	}

	private IEnumerator OpenCoro()
	{
		float start = PairGameController.GetTime();
		// Each phase lasts 0.3 s and the curve input is elapsed time divided by 0.3, so at 0.15 s
		// it is 0.5; the loop can exit before the input reaches 1, hence the final RootScale(1f).
		while (PairGameController.GetTime() < start + 0.3f)
		{
			float d = PairGameController.OUT_CURVE.Evaluate((PairGameController.GetTime() - start) / 0.3f);
			RootScale(d);
			yield return null;
		}
		ShowOrHideIcon(true);
		start = PairGameController.GetTime();
		while (PairGameController.GetTime() < start + 0.3f)
		{
			float d = PairGameController.IN_CURVE.Evaluate((PairGameController.GetTime() - start) / 0.3f);
			RootScale(d);
			yield return null;
		}
		RootScale(1f);
	}

	public void FlashOverlay()
	{
		StartCoroutine(FlashOverlayCoro());
	}

	private IEnumerator FlashOverlayCoro()
	{
		float start = PairGameController.GetTime();
		while (PairGameController.GetTime() < start + 0.3f)
		{
			float d = PairGameController.OUT_CURVE.Evaluate((PairGameController.GetTime() - start) / 0.3f);
			Overlay.alpha = d;
			yield return null;
		}
		// Alpha is set to 0 between phases, then driven by IN_CURVE_LEAN and finally forced to 1.
		Overlay.alpha = 0f;
		start = PairGameController.GetTime();
		while (PairGameController.GetTime() < start + 0.3f)
		{
			float d = PairGameController.IN_CURVE_LEAN.Evaluate((PairGameController.GetTime() - start) / 0.3f);
			Overlay.alpha = d;
			yield return null;
		}
		Overlay.alpha = 1f;
	}

	private IEnumerator CloseCoro()
	{
		float start = PairGameController.GetTime();
		while (PairGameController.GetTime() < start + 0.3f)
		{
			float d = PairGameController.OUT_CURVE.Evaluate((PairGameController.GetTime() - start) / 0.3f);
			RootScale(d);
			yield return null;
		}
		ShowOrHideIcon(false);
		start = PairGameController.GetTime();
		while (PairGameController.GetTime() < start + 0.3f)
		{
			float d = PairGameController.IN_CURVE_LEAN.Evaluate((PairGameController.GetTime() - start) / 0.3f);
			RootScale(d);
			yield return null;
		}
		RootScale(1f);
	}

	public void ToHell()
	{
		State = StateE.Inactive;
		ShowOrHideIcon(false);
		Overlay.enabled = false;
		Bg.enabled = false;
		// Moves the card far outside the visible area, with the collider already off through the
		// Inactive state.
		base.transform.localPosition = new Vector3(-2000f, 2000f);
	}

	public void Clear()
	{
		// Stops a pending SetOverlayCoro, so an overlay queued but not yet applied never appears.
		StopCoroutine(OVERLAY_CORO);
		Overlay.enabled = false;
	}

	private void RootScale(float d)
	{
		// Only x and y change; z stays 1.
		base.transform.localScale = new Vector3(d, d, 1f);
	}

	private void ShowOrHideIcon(bool show)
	{
		Icon.enabled = show;
	}
}
