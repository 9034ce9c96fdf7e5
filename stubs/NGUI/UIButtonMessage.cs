// Stands in for NGUI 2.x UIButtonMessage (Tasharen Entertainment's NGUI, not served by any registry): on
// its trigger it sends functionName, with this object as the argument, to the target (itself if none).
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease }

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren;

	void OnHover(bool isOver)
	{
		if (enabled && ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))) Send();
	}

	void OnPress(bool isPressed)
	{
		if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))) Send();
	}

	void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick) Send();
	}

	void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		if (target == null) target = gameObject;
		if (includeChildren)
		{
			foreach (var t in target.GetComponentsInChildren<Transform>(true))
				t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
		else target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
