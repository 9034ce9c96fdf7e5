// Stands in for NGUI 2.x UIEventListener (Tasharen Entertainment's NGUI, not served by any registry): a
// component that passes the events UICamera sends its object on to delegates.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	public BoolDelegate onPress;
	public VectorDelegate onDrag;

	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }

	/// <summary>The listener of the object, added if it has none.</summary>
	public static UIEventListener Get(GameObject go)
	{
		var listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}
