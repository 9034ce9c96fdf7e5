// Stands in for NGUI 2.x UIForwardEvents (Tasharen Entertainment's NGUI, not served by any registry): the
// touch messages this object gets, passed on to the target, each where its flag is set.
using UnityEngine;

public class UIForwardEvents : MonoBehaviour
{
	public GameObject target;
	public bool onPress;
	public bool onDrag;

	void OnPress(bool isPressed)
	{
		if (onPress && target != null) target.SendMessage("OnPress", isPressed, SendMessageOptions.DontRequireReceiver);
	}

	void OnDrag(Vector2 delta)
	{
		if (onDrag && target != null) target.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
	}
}
