/*
 * Draws the final full-screen pass with a material built in Awake from FinalPassShader. Before
 * each render, it feeds the post processor's camera texture, blur texture and effect amount into
 * that material, then blits to the screen. The subscription set is disposed when the component is
 * destroyed.
 */
using Yarx;
using Assets.Plugins.Common;
using UnityEngine;

public class PostProcessorFinalBlit : MonoBehaviour
{
    private CompositeDisposable _subscriptions = null;

    public PostProcessor _postProcessor;
    private Material _finalPassMaterial = null;
    private bool _prevIsActive = false;

    public Shader FinalPassShader = null;

    void Awake()
    {
        _subscriptions = new CompositeDisposable();

        _finalPassMaterial = new Material(FinalPassShader);
    }

    void OnDestroy()
    {
        _subscriptions.Dispose();
    }

    void OnPreRender()
    {
        // The flag holds the processor's state from the previous render, so the blit starts and
        // stops one render after IsActive changes.
        if (_prevIsActive)
        {
            _finalPassMaterial.SetTexture("_MainTex", _postProcessor.CameraRT);
            _finalPassMaterial.SetTexture("_AdrenalineTex", _postProcessor.PostBlurRT);
            _finalPassMaterial.SetFloat("_AdrenalineEffectAmount", _postProcessor.AdrenalineEffectAmount);
            Graphics.Blit(_postProcessor.CameraRT, null, _finalPassMaterial, 0);
        }

        // The flag is saved after the blit so that it applies to the next render.
        if (_postProcessor != null)
            _prevIsActive = _postProcessor.IsActive;
    }
}
