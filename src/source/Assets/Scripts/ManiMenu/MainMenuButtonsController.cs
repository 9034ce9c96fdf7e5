/*
 * Handles the new-game button by telling GameController to switch to the location.
 */
using UnityEngine;

public class MainMenuButtonsController : MonoBehaviour
{
    void NewGameButtonOnClick()
    {
        GameController.I.SwitchToLocation();
    }
}
