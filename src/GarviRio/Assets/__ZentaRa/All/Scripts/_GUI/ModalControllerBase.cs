using UnityEngine;

// A modal window that GUIController shows over the screens (message boxes and popups);
// StartPoint is the screen point it grows out of (the tapped button), none for the middle of the screen.
public class ModalControllerBase : MonoBehaviour
{
	public Vector3? StartPoint;
}
