/*
 * Counter-scales the listed root transforms by 1/zoom so they keep their on-screen size while the
 * map zooms. It receives MapZoomClient's "Zoom" broadcast and reapplies the shared last zoom on
 * Start and OnEnable.
 */
using UnityEngine;

public class UnzoomClient : MonoBehaviour
{
    public Transform[] UnzoomRoots;

    static float _currentZoom = 1;

    public static float CurrentZoom
    {
        get { return _currentZoom; }
        set { _currentZoom = value; }
    }


    void Zoom(float zoom)
    {
        if (UnzoomRoots == null || UnzoomRoots.Length == 0) return;
        Vector3 scaleVec = (!Mathf.Approximately(zoom, 1)) ? new Vector3(1/zoom, 1/zoom, 1) : Vector3.one;
        foreach (Transform t in UnzoomRoots)
        {
            t.localScale = scaleVec;
        }
    }

    void Start()
    {
        Zoom(CurrentZoom);
    }

    void OnEnable()
    {
        Zoom(CurrentZoom);
    }
}
