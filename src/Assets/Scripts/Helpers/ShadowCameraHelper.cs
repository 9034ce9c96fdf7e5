/*
 * Forwards this camera's pre- and post-render callbacks to the shared ShadowsManager instance.
 */
using UnityEngine;

public class ShadowCameraHelper : MonoBehaviour
{
    void OnPreRender()
    {
        ShadowsManager.I.OnPreRender();
    }

    void OnPostRender()
    {
        ShadowsManager.I.OnPostRender();
    }
}
