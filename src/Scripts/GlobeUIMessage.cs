/*
 * Forwards the click, drag and press messages that this object receives, unchanged, to the
 * GlobeUIController held in Globe.
 */
using UnityEngine;

// Help send events to the parent
public class GlobeUIMessage : MonoBehaviour
{
    public GlobeUIController Globe;

    void OnClick()
    {
        Globe.OnGlobeClick();
    }

    void OnDrag(Vector2 delta)
    {
        Globe.OnGlobeDrag(delta);
    }

    void OnPress(bool isDown)
    {
        Globe.OnGlobePress(isDown);
    }

}
