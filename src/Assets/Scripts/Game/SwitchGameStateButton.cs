/*
 * Holds an event name; the OnClick handler has an empty body.
 */
using UnityEngine;

public class SwitchGameStateButton : MonoBehaviour {
    public string eventName;

    private void OnClick() {
    }
}
