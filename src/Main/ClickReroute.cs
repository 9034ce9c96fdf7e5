/*
 * Forwards OnClick and OnPress on this object to other transforms. Clicks go out as a ClickHandler
 * message carrying this GameObject, and presses as a PressHandler message carrying a PressResult.
 * Null receiver arrays and entries are skipped.
 */
using UnityEngine;
using Yarx;

public class ClickReroute : MonoBehaviour {

    CompositeDisposable _subscriptions;

	public Transform[] ClickReceiver;
    public Transform[] PressReceiver;

    /// <summary>
    /// Tells a press receiver both the press state and which object sent it.
    /// </summary>
    public class PressResult {
        public PressResult(bool isPressed, GameObject gameObject) {
            IsPressed = isPressed;
            GameObject = gameObject;
        }
        public bool IsPressed { get; private set; }
        public GameObject GameObject { get; private set; }
    }

	void OnClick() {
		if (ClickReceiver == null) {
			return;
		}
		foreach (var click in ClickReceiver) {
			if (click == null) {
				continue;
			}
			click.SendMessage("ClickHandler", gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}

    void OnPress(bool isPressed) {
        if (PressReceiver == null) {
            return;
        }
		foreach (var press in PressReceiver) {
			if (press == null) {
				continue;
			} 
			// RequireReceiver makes Unity log an error for a receiver without PressHandler, unlike
			// clicks.
			press.SendMessage("PressHandler", new PressResult(isPressed, gameObject), SendMessageOptions.RequireReceiver);
		}
    }

	void Awake() {
	}

	/// <summary>
	/// A fresh container on each enable, disposed on disable.
	/// </summary>
	void OnEnable() {
        _subscriptions = new CompositeDisposable();
	}

	void OnDisable() {
        _subscriptions.Dispose();
    }



    void Start() {
			
	}

}
