using UnityEngine;
using Evolution;

public class WindowExit: MonoBehaviour {
	
	/**	Стандартный диалог выхода из боя.
	 */
    private void OnCloseClick()
    {
        GUIController.I.CloseCurrentGUI();
    }
}
