/*
 * Holds inspector references to the 3D location and scene cameras, roots and light, which
 * WorldController reads.
 */
using UnityEngine;

public class World3dController : MonoBehaviour
{
    public Camera Location3dCamera;
    public Transform Location3dRoot;
    public Transform Scene3d;
    public Camera Scene3dCamera;
    public Transform Scene3dRoot;
    public Light Scene3dLight;
}
