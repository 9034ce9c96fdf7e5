/*
 * Clicking pushes the GUI screen set in SwitchTo through GUIController.
 */
using UnityEngine;

public class SwitchGUIButton : MonoBehaviour
{
	public GUIType SwitchTo;

	private void OnClick()
	{
		GUIController.I.Push(SwitchTo);
	}
}
