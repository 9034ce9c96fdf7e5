/*
 * Clicking calls GUIController.Back to leave the current GUI screen.
 */
using UnityEngine;

public class SwitchToPrevGUIButton: MonoBehaviour {
    private void OnClick() {
        GUIController.I.Back();
    }
}
