/*
 * Runs the same adrenaline capture and blur as a component on its own camera, but leaves the
 * blurred result in PostBlurRT instead of drawing a final pass to the screen. Awake creates the
 * render textures and materials and opens the five-call window in which IsActive is true. Start
 * subscribes to camera state events, and OnDestroy disposes that subscription. In OnPostRender the
 * camera target switches to CameraRT when IsActive changes, and a frame whose predecessor was
 * active runs the adrenaline blit into the capture buffer and then the blur into PostBlurRT.
 */
using Yarx;
using System.IO;
using System;
using Assets.Plugins.Common;
using UnityEngine;

[RequireComponent(typeof (Camera))]
public class PostProcessor : MonoBehaviour
{
    private const int MAX_FIRST_FRAMES_COUNT = 5;
    private CompositeDisposable _subscriptions = null;
    private bool _isAdrenalineActive = false;

    private Camera _cam = null;
    private Material _adrenalineMaterial = null;
    private Material _blurMaterial = null;
    private bool _prevIsActive = false;
    /// <summary>
    /// Starts at the maximum so IsActive is not forced true before Awake resets it to zero.
    /// </summary>
    private int _firstFramesCount = MAX_FIRST_FRAMES_COUNT;

    [HideInInspector] public RenderTexture CameraRT = null;
    public RenderTexture AdrenalineEffectRT = null;
    public RenderTexture PostBlurRT = null;
    public Shader AdrenalineShader = null;
    public Shader BlurShader = null;
    public byte AdrenalineAlphaFlag = 0;
    public float AdrenalineEffectAmount = 0f;
    public Color AdrenalineCharacterColor = Color.black;

    public enum CaptureBufferSize
    {
        Size128 = 128,
        Size256 = 256,
        Size512 = 512,
        Size1024 = 1024,
    }

    public CaptureBufferSize CaptureBufferWidth = CaptureBufferSize.Size512;
    public CaptureBufferSize CaptureBufferHeight = CaptureBufferSize.Size256;
    [HideInInspector] internal bool UsePostProcess = true;

    public bool IsActive
    {
        get
        {
            if (_firstFramesCount < MAX_FIRST_FRAMES_COUNT)
                return true;
            return UsePostProcess && _isAdrenalineActive && BattleSlomoPostEffectController.I != null && BattleSlomoPostEffectController.I.Left.gameObject.activeSelf;
        }
    }

    public void Start()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<CameraStateChanged>(OnCameraStateChanged));
    }

    void OnDestroy()
    {
        _subscriptions.Dispose();
    }

    void Awake()
    {
        // RequireComponent guarantees a Camera on this object, so this cached reference is the
        // camera whose target is swapped in OnPostRender.
        _cam = camera;

        if (UsePostProcess)
        {
            // Screen-sized with a 24-bit depth buffer because the camera renders the scene
            // straight into it.
            CameraRT = new RenderTexture(Screen.width, Screen.height, 24);
            CameraRT.wrapMode = TextureWrapMode.Clamp;
            CameraRT.useMipMap = false;
            CameraRT.isPowerOfTwo = false;
            CameraRT.filterMode = FilterMode.Bilinear;
            CameraRT.Create();

            // The capture and blur buffers use the enum's power-of-two sizes, 512 by 256 by
            // default, and have no depth since they only receive blits.
            AdrenalineEffectRT = new RenderTexture((int)CaptureBufferWidth, (int)CaptureBufferHeight, 0);
            AdrenalineEffectRT.wrapMode = TextureWrapMode.Clamp;
            AdrenalineEffectRT.useMipMap = false;
            AdrenalineEffectRT.isPowerOfTwo = true;
            AdrenalineEffectRT.filterMode = FilterMode.Bilinear;
            AdrenalineEffectRT.Create();

            _adrenalineMaterial = new Material(AdrenalineShader);

            PostBlurRT = new RenderTexture(AdrenalineEffectRT.width, AdrenalineEffectRT.height, 0);
            PostBlurRT.wrapMode = TextureWrapMode.Clamp;
            PostBlurRT.useMipMap = false;
            PostBlurRT.isPowerOfTwo = true;
            PostBlurRT.filterMode = FilterMode.Bilinear;
            PostBlurRT.Create();

            _blurMaterial = new Material(BlurShader);
            _blurMaterial.SetTexture("_MainTex", AdrenalineEffectRT);
        }

        _firstFramesCount = 0;
    }

    public float BlurRadius = 1.5f;

    void OnPostRender()
    {
        // A target set here applies to the camera's next render, not the one just completed.
        if (_prevIsActive != IsActive)
        {
            if (IsActive)
                _cam.targetTexture = CameraRT;
            else
                _cam.targetTexture = null;
        }

        // Uses the previous frame's state because CameraRT holds a fresh image only if the camera
        // was already targeting it during this render.
        if (UsePostProcess && _prevIsActive)
        {
            // Example: timeScale 0.5 gives 0.5, and timeScale 2 gives -1, which clamps to 0.
            AdrenalineEffectAmount = 1f - Time.timeScale;
            AdrenalineEffectAmount = Mathf.Clamp01(AdrenalineEffectAmount);

            _adrenalineMaterial.SetColor("_ColorCharacter", AdrenalineCharacterColor);
            _adrenalineMaterial.SetFloat("_AlphaFlag", AdrenalineAlphaFlag / 255f);
            // Discarding tells Unity the old contents need not be preserved, since the blit
            // overwrites the whole buffer.
            AdrenalineEffectRT.DiscardContents();
            Graphics.Blit(CameraRT, AdrenalineEffectRT, _adrenalineMaterial, 0);
            
            _blurMaterial.SetFloat("_radius", BlurRadius);
            PostBlurRT.DiscardContents();
            // PostBlurRT is public and nothing here draws it, so the blurred image is left for
            // other code to read.
            Graphics.Blit(AdrenalineEffectRT, PostBlurRT, _blurMaterial, 0);
        }

        if (_firstFramesCount < MAX_FIRST_FRAMES_COUNT)
        {
            ++_firstFramesCount;
            // After the fifth call the camera renders to the screen again, and the adrenaline
            // checks alone decide IsActive.
            if (_firstFramesCount >= MAX_FIRST_FRAMES_COUNT)
                _cam.targetTexture = null;
        }

        _prevIsActive = IsActive;
    }

    private void OnCameraStateChanged(CameraStateChanged obj)
    {
        // True only for an event with a unit that has adrenaline available and the
        // BotOnNearDistance state, and false for every other event.
        _isAdrenalineActive = obj.Unit != null && obj.Unit.Model.IsAdrenalineAvailable
            && obj.State == CameraStateChanged.CameraState.BotOnNearDistance;
    }
}
