using UnityEngine;

// A modal window that GUIController shows over the screens (message boxes and popups);
// StartPoint is the screen point it grows out of (the tapped button), none for the middle of the screen.
public class ModalControllerBase : MonoBehaviour
{
	public Vector3? StartPoint;

	/// <summary>What closing the box runs (the message boxes' Init takes it): GUIController's next box.</summary>
	protected ActionD _onClosed;

	private void OnOkClick(GameObject sender)
	{
		close();
	}

	/// <summary>Hides the box, then runs the action its Init was given, once.</summary>
	public void close()
	{
		GUIController.I.HideModal();
		// Taken and cleared before the call, so it runs once even if the action closes the box
		// again.
		var onClosed = _onClosed;
		_onClosed = null;
		if (onClosed != null)
			onClosed();
	}
}
