/*
 * Holds a replacement shader reference and a private enabled flag.
 */
using Assets.Plugins.Common;
using UnityEngine;

public class ShaderReplacementController : MonoBehaviour
{
    private bool _enabled = false;

    public Shader ReplacementShader = null;
}
