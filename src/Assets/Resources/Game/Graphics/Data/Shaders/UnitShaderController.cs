/*
 * Drives the shader effects on one unit's character materials. Init gathers every child renderer
 * that has a material using a shader named in DefaultShaderMap, and resets those materials to the
 * default shader. Battle commands arriving on CommandsStreams.Main go to handlers that call
 * SwitchState. SwitchState picks a shader through SwitchShader, resets the transition timer and
 * toggles the captain buff on the UnitController. Each frame, Update animates material properties
 * for the current state and moves timed intro and outro states on to their next state. Init must
 * run before Update does any work, and before Dissolve, SwitchShader or the unchecked handlers are
 * called.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Evolution.GameModel;
using Evolution.Protocols.Battle;
using Assets.Plugins.Evolution.Protocols.Battle;

/// <summary>
/// Empty command that SwitchShader publishes on CommandsStreams.Main after it actually swaps
/// shaders. It carries no data, so subscribers learn only that some unit's shaders changed, not
/// which unit or which shader.
/// </summary>
public sealed class UnitShadersChanged : Evolution.Protocols.Command
{
    
}


public class UnitShaderController : MonoBehaviour
{

    #region Shader

    /// <summary>
    /// Names passed to Shader.Find. EVO_CHAR_FULL_TEST appears only in DefaultShaderMap, so
    /// materials using it are picked up and replaced, but that shader is never assigned here.
    /// </summary>
    public const string EVO_CHAR_DEFAULT = "Evo/CharacterDefault";
    public const string EVO_CHAR_OUTLINED = "Evo/CharacterOutlined";
    public const string EVO_CHAR_TRANSFORM_COLOR = "Evo/CharacterTransformColor";
    public const string EVO_CHAR_OUTLINED_TRANSFORM_COLOR = "Evo/CharacterOutlinedTransformColor";
    public const string EVO_CHAR_DISSOLVED = "Evo/CharacterDissolved";
    public const string EVO_CHAR_FULL_TEST = "Evo/CharacterShader";

    /// <summary>
    /// Last shader applied through SwitchShader, which skips the swap when asked for this same
    /// value. Init seeds it with Dissolved so that its first SwitchShader(Default) call is not
    /// skipped.
    /// </summary>
    private ShaderType _currentShaderType;
    /// <summary>
    /// Starts as Default, the first enum value. SwitchState writes it only after its switch, so
    /// each case can still read the state it is leaving.
    /// </summary>
    private InternalState _currentState;

    public enum ShaderType
    {
        Default,
        Outlined,
        TransformColor,
        OutlinedTransformColor,
        Dissolved,
    }

    private UnitController _unitController;

    /// <summary>
    /// Assigned in Init and written to every managed material as _ColorTransform whenever a colour
    /// transition runs.
    /// </summary>
    private Vector3 _sepia;

    //Цвета
    public Color ColorOutline = Color.red;
    public Color ColorSloMo = Color.blue;
    public Color ColorCaptainBuff = Color.black;

    //Наборы рендереров
    private List<Renderer> _renderers;

    /// <summary>
    /// Decides which renderers Init manages and which materials get their shader replaced.
    /// Materials with other shaders are left as they are, so one renderer can mix managed and
    /// unmanaged materials. Every shader SwitchShader assigns is in this list, so a material stays
    /// eligible after each swap.
    /// </summary>
    public static readonly List<string> DefaultShaderMap = new List<string>()
    {
        EVO_CHAR_FULL_TEST,
        EVO_CHAR_DEFAULT,
        EVO_CHAR_DISSOLVED,
        EVO_CHAR_OUTLINED,
        EVO_CHAR_TRANSFORM_COLOR,
        EVO_CHAR_OUTLINED_TRANSFORM_COLOR
    };

    /// <summary>
    /// Counts up to TransitionDuration in Update. SwitchState sets it to 0 when an intro or outro
    /// starts. OnEnable sets it to the full duration so that no transition is running at first.
    /// </summary>
    private float _transitionTimer;
    /// <summary>
    /// Divisor for the blend factor k in Update, so it must be above zero. With 0.7, a transition
    /// lasts about 0.7 seconds of Time.deltaTime.
    /// </summary>
    public float TransitionDuration = 0.7f;

    /// <summary>
    /// Флаг дистанции до контроллера
    /// </summary>
    private bool _needAlphaFlag = false;

    #endregion

    #region Base interfaces

    /// <summary>
    /// The intro and outro states blend over TransitionDuration, and Update then advances them:
    /// FreezeIntro goes to Freeze, and FreezeOutro goes to CaptainBuffIntro or Default.
    /// CaptainBuffIntro goes to CaptainBuff, and CaptainBuffOutro goes to Default. Default, Freeze
    /// and Dissolved write nothing per frame. Outline and CaptainBuff rewrite their values every
    /// frame.
    /// </summary>
    private enum InternalState
    {
        Default,
        FreezeIntro,
        Freeze,
        FreezeOutro,
        Outline,
        CaptainBuffIntro,
        CaptainBuff,
        CaptainBuffOutro,
        Dissolved
    }

    /// <summary>
    /// Set by OnGuardianModeEnabled and cleared only by OnUnitDie. While it is true, SwitchState
    /// refuses any target outside the freeze and captain-buff states. It also makes a finished
    /// FreezeOutro return to the buff instead of Default.
    /// </summary>
    private bool _isGuardianActivated = false;

    /// <summary>
    /// A new CompositeDisposable is made on every enable, because OnDisable disposes the old one.
    /// Disabling and then enabling the component again therefore resubscribes cleanly to all eight
    /// commands.
    /// </summary>
    void OnEnable()
    {
        _transitionTimer = TransitionDuration;
        _subscriptions = new Yarx.CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<UnitTimeChange>(OnUnitTimeChange));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<UnitOutline>(OnUnitOutline));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<MoveToDistance>(OnMoveToDistance));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<DistanceChanged>(OnDistanceChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GuardianModeEnabled>(OnGuardianModeEnabled));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<UnitDie>(OnUnitDie));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Summon>(OnSummon));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<BattleStyleChanged>(OnBattleStyleChanged));
        
    }

    void OnDisable()
    {
        _subscriptions.Dispose();
    }

    /// <summary>
    /// Does nothing until Init has filled _renderers. The alpha flag is rewritten every frame,
    /// whatever the state.
    /// </summary>
    void Update()
    {
        if (_renderers != null)
        {
            UpdateAlphaFlag();
            if (_transitionTimer < TransitionDuration)
            {
                _transitionTimer += Time.deltaTime;
            }
            // k runs from 0 up to about 1. The timer stops only after passing the duration, so k
            // can end slightly above 1. Example: with a duration of 0.7, 0.35 s after a reset k =
            // 0.5.
            float k = _transitionTimer / TransitionDuration;

            switch (_currentState)
            {
                case InternalState.Default:

                    break;
                // Reading Renderer.materials gives this renderer's own material instances. Edits
                // therefore touch only this unit, and the array is assigned back after editing.
                // Here _ColorTransformFactor rises from 0 to 1 under the slow-motion tint.
                case InternalState.FreezeIntro:
                    foreach (Renderer r in _renderers)
                    {
                        Material[] mtls = r.materials;

                        foreach (Material m in mtls)
                        {
                            if (m == null) continue;
                            m.SetColor("_Color", ColorSloMo);
                            m.SetVector("_ColorTransform", _sepia);
                            m.SetFloat("_ColorTransformFactor", k);
                        }
                        r.materials = mtls;
                    }

                    if (_transitionTimer >= TransitionDuration)
                    {
                        SwitchState(InternalState.Freeze);
                    }
                    break;
                // Writes nothing, because the values from the end of FreezeIntro stay on the
                // materials.
                case InternalState.Freeze:

                    break;
                case InternalState.FreezeOutro:
                    // Reversing k runs the same blend backwards, from 1 to 0. Once the blend is
                    // done, _Color goes back to white before the next state is chosen.
                    k = 1 - k;
                    foreach (Renderer r in _renderers)
                    {
                        Material[] mtls = r.materials;

                        foreach (Material m in mtls)
                        {
                            if (m == null) continue;
                            m.SetColor("_Color", ColorSloMo);
                            m.SetVector("_ColorTransform", _sepia);
                            m.SetFloat("_ColorTransformFactor", k);
                        }
                        r.materials = mtls;
                    }

                    if (_transitionTimer >= TransitionDuration)
                    {
                        foreach (Renderer r in _renderers)
                        {
                            Material[] mtls = r.materials;

                            foreach (Material m in mtls)
                            {
                                if (m == null) continue;
                                m.SetColor("_Color", Color.white);
                            }
                            r.materials = mtls;
                        }
                        // A guardian that was frozen returns to the buff. OnGuardianModeEnabled
                        // holds back its own switch during the freeze and leaves it to this
                        // branch.
                        if (_isGuardianActivated)
                        {
                            SwitchState(InternalState.CaptainBuffIntro);
                        }
                        else
                        {
                            SwitchState(InternalState.Default);
                        }
                    }
                    break;
                case InternalState.Outline:

                    foreach (Renderer r in _renderers)
                    {
                        Material[] mtls = r.materials;

                        foreach (Material m in mtls)
                        {
                            if (m == null) continue;
                            m.SetColor("_OutlineColor", ColorOutline);
                            // The outline width is scaled by the camera field of view over 45, and
                            // it is recomputed every frame so zooming takes effect. Example: with
                            // OutlineWidth 2 and a FOV of 60, _Outline = 2 × 60 / 45 ≈ 2.67.
                            m.SetFloat("_Outline", ModelGame.I.ServerData.Settings.OutlineWidth * CameraController.I.SingleCamera.fieldOfView / 45f);
                        }
                        r.materials = mtls;
                    }

                    break;
                case InternalState.CaptainBuffIntro:

                    // Same blend as FreezeIntro, but with the captain-buff tint and the FOV-scaled
                    // outline written as well.
                    foreach (Renderer r in _renderers)
                    {
                        Material[] mtls = r.materials;

                        foreach (Material m in mtls)
                        {
                            if (m == null) continue;
                            m.SetColor("_Color", ColorCaptainBuff);
                            m.SetVector("_ColorTransform", _sepia);
                            m.SetFloat("_ColorTransformFactor", k);
                            m.SetColor("_OutlineColor", ColorOutline);
                            m.SetFloat("_Outline", ModelGame.I.ServerData.Settings.OutlineWidth * CameraController.I.SingleCamera.fieldOfView / 45f);
                        }
                        r.materials = mtls;
                    }
                    if (_transitionTimer >= TransitionDuration)
                    {
                        SwitchState(InternalState.CaptainBuff);
                    }




                    break;
                case InternalState.CaptainBuff:

                    foreach (Renderer r in _renderers)
                    {
                        Material[] mtls = r.materials;

                        foreach (Material m in mtls)
                        {
                            if (m == null) continue;

                            m.SetColor("_Color", ColorCaptainBuff);
                            m.SetVector("_ColorTransform", _sepia);
                            // The factor is pinned at 1, so the full colour transform holds while
                            // the outline keeps following the camera FOV.
                            m.SetFloat("_ColorTransformFactor", 1);
                            m.SetColor("_OutlineColor", ColorOutline);
                            m.SetFloat("_Outline", ModelGame.I.ServerData.Settings.OutlineWidth * CameraController.I.SingleCamera.fieldOfView / 45f);

                        }
                        r.materials = mtls;
                    }




                    break;
                case InternalState.CaptainBuffOutro:

                    // Reverses the intro blend. At the end, _Color is reset to white and the unit
                    // goes to Default.
                    k = 1 - k;

                    foreach (Renderer r in _renderers)
                    {
                        Material[] mtls = r.materials;

                        foreach (Material m in mtls)
                        {
                            if (m == null) continue;

                            m.SetColor("_Color", ColorCaptainBuff);
                            m.SetVector("_ColorTransform", _sepia);
                            m.SetFloat("_ColorTransformFactor", k);
                            m.SetColor("_OutlineColor", ColorOutline);
                            m.SetFloat("_Outline", ModelGame.I.ServerData.Settings.OutlineWidth * CameraController.I.SingleCamera.fieldOfView / 45f);

                        }
                        r.materials = mtls;
                    }


                    if (_transitionTimer >= TransitionDuration)
                    {
                        foreach (Renderer r in _renderers)
                        {
                            Material[] mtls = r.materials;

                            foreach (Material m in mtls)
                            {
                                if (m == null) continue;
                                m.SetColor("_Color", Color.white);
                            }
                            r.materials = mtls;
                        }
                        SwitchState(InternalState.Default);
                    }


                    break;

                case InternalState.Dissolved:

                    // Dissolve writes its properties directly, so this state has no per-frame
                    // work.
                    break;
            }
        }
    }

    private void OnBattleStyleChanged(BattleStyleChanged obj)
    {
        // Not filtered by unit id, so every player-role unit reacts. Passive starts the buff outro
        // and Aggresive starts the intro; other styles are ignored.
        if (_unitController != null)
        {
            if (_unitController.Role == ModelUnit.RoleE.Player)
            {
                if (obj.NewStyle == BattleBehaviourStyleE.Passive)
                {
                    SwitchState(InternalState.CaptainBuffOutro);
                }
                else if (obj.NewStyle == BattleBehaviourStyleE.Aggresive)
                {
                    SwitchState(InternalState.CaptainBuffIntro);
                }
            }
        }
    }

    private void OnSummon(Summon obj)
    {
        // Buffs the summoned unit, then starts the outro 2 seconds later from a coroutine on this
        // component.
        if (_unitController != null)
        {
            if (obj.Id == _unitController.Id)
            {
                SwitchState(InternalState.CaptainBuffIntro);
                StartCoroutine(Utils.DoSecondsLater(this, 2f, () =>
                {
                    SwitchState(InternalState.CaptainBuffOutro);
                }));
            }
        }
    }

    private void OnUnitDie(UnitDie obj)
    {
        // Reads _unitController without a null check, so Init must have run before this command
        // arrives. The guardian flag is cleared before switching, or SwitchState would refuse the
        // outro.
        if (obj.MyId == _unitController.Id)
        {
            if (_isGuardianActivated)
            {
                _isGuardianActivated = false;
                SwitchState(InternalState.CaptainBuffOutro);
            }
            
        }
    }

    private void OnGuardianModeEnabled(GuardianModeEnabled obj)
    {
        if (_unitController != null)
        {
            if (obj.GuardianId == _unitController.Id)
            {
                // The flag is recorded even while the unit is frozen. FreezeOutro later reads it
                // to return to the buff.
                _isGuardianActivated = true;

                if (_currentState == InternalState.FreezeIntro || _currentState == InternalState.Freeze)
                {
                    return;
                }

                SwitchState(InternalState.CaptainBuffIntro);
            }
        }
    }

    void OnUnitTimeChange(UnitTimeChange obj)
    {
        if (_unitController != null)
        {
            if (obj.UnitId == _unitController.Id)
            {
                // A time factor below 1 counts as slowed. Example: TimeK 0.5 starts FreezeIntro,
                // and TimeK 1 starts FreezeOutro, but only from a freeze state. A new slowdown
                // arriving during Freeze counts as a different state, so it restarts the intro
                // from a factor of 0.
                bool isActive = obj.TimeK < 1f;
                if (isActive)
                {
                    SwitchState(InternalState.FreezeIntro);
                }
                else
                {
                    if (_currentState == InternalState.Freeze || _currentState == InternalState.FreezeIntro)
                    {
                        SwitchState(InternalState.FreezeOutro);
                    }
                }
            }
        }
    }

    void OnUnitOutline(UnitOutline obj)
    {
        if (_unitController != null)
        {
            if (_unitController.Id == obj.UnitId)
            {
                // Outline changes are ignored while a freeze is starting or holding.
                if (_currentState == InternalState.FreezeIntro || _currentState == InternalState.Freeze)
                {
                    return;
                }

                // True when the owner has another unit that is alive, active in battle and of
                // Capitan group type. In that case, outline toggling runs the captain-buff intro
                // and outro instead of the plain outline.
                bool isAnotherCaptains = _unitController.Owner.Units.Any(u => u.Id != _unitController.Id
                                                                            && !u.Model.IsDead
                                                                            && u.Model.IsActiveInBattle
                                                                            && u.Model.InGroupType == ServerData.UnitInGroup.TypeE.Capitan);

                if (obj.Enabled)
                {
                    if (isAnotherCaptains)
                    {
                        SwitchState(InternalState.CaptainBuffIntro);
                    }
                    else
                    {
                        SwitchState(InternalState.Outline);
                    }
                }
                else
                {
                    if (isAnotherCaptains)
                    {
                        SwitchState(InternalState.CaptainBuffOutro);
                    }
                    else
                    {
                        SwitchState(InternalState.Default);
                    }
                }
            }
        }
    }

    private Yarx.CompositeDisposable _subscriptions;

    #endregion

    //API

    internal void Dissolve(float amount)
    {
        // Swaps the shader without changing _currentState. The dissolve width grows three times
        // faster than the mix and is capped at 0.45. Example: amount 0.1 gives a width of 0.3, and
        // amount 0.2 gives 0.6, clamped to 0.45.
        SwitchShader(ShaderType.Dissolved);
        float dw = amount * 3;
        dw = Mathf.Clamp(dw, 0, 0.45f);
        foreach (Renderer r in _renderers)
        {
            Material[] mtls = r.materials;

            foreach (Material m in mtls)
            {
                if (m == null) continue;
                m.SetFloat("_DissolveMix", amount);
                m.SetFloat("_DissolveWidth", dw);
            }
            r.materials = mtls;
        }
    }

    private void SwitchState(InternalState state)
    {
        // Asking for the current state does nothing, so repeated commands do not restart
        // transitions.
        if (state != _currentState)
        {
            // Any target outside the freeze and captain-buff states first syncs the unit's buff to
            // the guardian flag. For a guardian it then returns, so the buff is kept and the state
            // does not change.
            if (state != InternalState.CaptainBuffIntro &&
                state != InternalState.CaptainBuff &&
                state != InternalState.FreezeIntro &&
                state != InternalState.Freeze &&
                state != InternalState.FreezeOutro)
            { 
                _unitController.EnableCaptainBuff(_isGuardianActivated, false);
                if (_isGuardianActivated)
                {
                    return;
                }
            }

            switch (state)
            {
                case InternalState.Default:
                    {
                        SwitchShader(ShaderType.Default);
                    }
                    break;
                case InternalState.FreezeIntro:
                    {
                        _transitionTimer = 0;
                        // The buff is switched off during a freeze even for guardians. FreezeOutro
                        // brings it back through CaptainBuffIntro.
                        if (_isGuardianActivated)
                        {
                            _unitController.EnableCaptainBuff(false, false);
                        }

                        SwitchShader(ShaderType.TransformColor);
                    }
                    break;
                case InternalState.Freeze:
                    {
                        SwitchShader(ShaderType.TransformColor);
                    }
                    break;
                case InternalState.FreezeOutro:
                    {
                        _transitionTimer = 0;
                        SwitchShader(ShaderType.TransformColor);
                    }
                    break;
                case InternalState.Outline:
                    {
                        SwitchShader(ShaderType.Outlined);
                    }
                    break;
                case InternalState.CaptainBuffIntro:
                    {
                        // When already in the intro or the held buff, the timer, buff call and
                        // shader are left alone, so the animation does not restart.
                        if (_currentState != InternalState.CaptainBuffIntro && _currentState != InternalState.CaptainBuff)
                        {
                            _transitionTimer = 0;
                            _unitController.EnableCaptainBuff(true, _isGuardianActivated);
                            SwitchShader(ShaderType.OutlinedTransformColor);
                        }
                        
                    }
                    break;
                case InternalState.CaptainBuff:
                    {
                        SwitchShader(ShaderType.OutlinedTransformColor);
                    }
                    break;
                case InternalState.CaptainBuffOutro:
                    {
                        // The outro starts only from the buff. From any other state, the new state
                        // is still recorded below without resetting the timer. Update then
                        // finishes the outro as soon as the timer has already run out.
                        if (_currentState == InternalState.CaptainBuff || _currentState == InternalState.CaptainBuffIntro)
                        {
                            _transitionTimer = 0;
                            _unitController.EnableCaptainBuff(false, false);
                            SwitchShader(ShaderType.OutlinedTransformColor);
                        }
                    }
                    break;
                case InternalState.Dissolved:
                    {
                        SwitchShader(ShaderType.Dissolved);
                    }
                    break;
                default:
                    {
                        SwitchShader(ShaderType.Default);
                    }
                    break;
            }
            _currentState = state;
        }
    }

    internal void SwitchShader(ShaderType shaderType)
    {
        // Repeated requests for the current shader are ignored, which also keeps
        // UnitShadersChanged from being published for no change.
        if (shaderType != _currentShaderType)
        {
            _currentShaderType = shaderType;

            Shader currentMtlShader;
            switch (_currentShaderType)
            {
                case ShaderType.Default:
                    currentMtlShader = Shader.Find(EVO_CHAR_DEFAULT);
                    break;
                case ShaderType.Outlined:
                    currentMtlShader = Shader.Find(EVO_CHAR_OUTLINED);
                    break;
                case ShaderType.TransformColor:
                    currentMtlShader = Shader.Find(EVO_CHAR_TRANSFORM_COLOR);
                    break;
                case ShaderType.Dissolved:
                    currentMtlShader = Shader.Find(EVO_CHAR_DISSOLVED);
                    break;
                case ShaderType.OutlinedTransformColor:
                    currentMtlShader = Shader.Find(EVO_CHAR_OUTLINED_TRANSFORM_COLOR);
                    break;  
                default:
                    currentMtlShader = Shader.Find(EVO_CHAR_DEFAULT);
                    break;
            }

            foreach (Renderer r in _renderers)
            {
                Material[] mtls = r.materials;

                foreach (Material m in mtls)
                {
                    // Only materials whose current shader is in DefaultShaderMap are replaced, so
                    // foreign materials on the same renderer keep their shaders.
                    if (m != null && DefaultShaderMap.Contains(m.shader.name))
                    {
                        m.shader = currentMtlShader;
                    }
                }
                r.materials = mtls;
            }

            UpdateAlphaFlag();
            CommandsStreams.Main.OnNext(new UnitShadersChanged());
        }
    }

    private void UpdateAlphaFlag()
    {
        // Null renderers are skipped, so destroyed children do not break the loop. Each material
        // first gets 1. Only a bot unit with a Model, an existing CameraController.I and
        // _needAlphaFlag set ends up with 0.
        foreach (Renderer r in _renderers)
        {
            if (r == null)
            {
                continue;
            }

            Material[] mtls = r.materials;
            foreach (Material m in mtls)
            {
                if (m == null)
                {
                    continue;
                }
                m.SetFloat("_AlphaFlag", 1);

                if (_unitController != null)
                {
                    if (_unitController.Model != null)
                    {
                        if (_unitController.Role == ModelUnit.RoleE.Bot && CameraController.I != null)
                        {
                            if (_needAlphaFlag)
                            {
                                m.SetFloat("_AlphaFlag", 0);
                            }
                            else
                            {
                                m.SetFloat("_AlphaFlag", 1);
                            }
                        }
                    }
                }
            }
            r.materials = mtls;
        }
    }


    public void Init(UnitController unitController)
    {
        // Stores the controller that every handler compares ids against and that receives the
        // EnableCaptainBuff calls.
        _unitController = unitController;

        //Находим все рендереры
        _sepia = new Vector3(0.3f, 0.59f, 0.11f);
        _renderers = new List<Renderer>();
        // Children are searched including inactive ones. A renderer is kept if any of its shared
        // materials uses a listed shader, and scanning sharedMaterials does not create
        // per-renderer instances.
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);

        foreach (Renderer r in renderers)
        {
            foreach (Material m in r.sharedMaterials)
            {
                if (m != null && m.shader != null && DefaultShaderMap.Contains(m.shader.name))
                {
                    _renderers.Add(r);
                    break;
                }
            }
        }

        //Применяем шейдер

        foreach(Renderer r in _renderers)
        {
            r.useLightProbes = true;
            Material[] mtls = r.materials;

            foreach(Material m in mtls)
            {
                if (m != null && DefaultShaderMap.Contains(m.shader.name))
                {
                    // Every managed material is forced to the default shader and given
                    // _ColorTransform here, whichever shader it started with.
                    m.shader = Shader.Find(EVO_CHAR_DEFAULT);
                    m.SetVector("_ColorTransform", _sepia);

                }
            }
            r.materials = mtls;
        }
        // Seeding a different shader type forces the next call to apply Default and publish
        // UnitShadersChanged.
        _currentShaderType = ShaderType.Dissolved;
        SwitchShader(ShaderType.Default);

        UpdateAlphaFlag();


        // A player unit that joins a battle already in the aggressive style starts with the
        // captain buff, just as OnBattleStyleChanged would give it.
        if (ModelGame.I.BattleData != null)
        {
            if (ModelGame.I.BattleData.Style == BattleBehaviourStyleE.Aggresive)
            {
                if (unitController.Model != null)
                {
                    if (unitController.Role == ModelUnit.RoleE.Player)
                    {
                        SwitchState(InternalState.CaptainBuffIntro);
                    }
                }
            }
        }
    }

    void OnMoveToDistance(MoveToDistance obj)
    {
        // Reads _unitController without a null check, so Init must have run first. Only Near
        // affects bot units, and it only ever sets the flag to true.
        if (obj.UnitId == _unitController.Id)
        {
            if (_unitController.Role == ModelUnit.RoleE.Bot)
            {
                if (obj.Distance == MoveToDistance.DistanceE.Near)
                {
                    _needAlphaFlag = true;
                    UpdateAlphaFlag();
                }
            }
        }
    }

    void OnDistanceChanged(DistanceChanged obj)
    {
        // Same rule as OnMoveToDistance, applied to DistanceChanged commands.
        if (obj.UnitId == _unitController.Id)
        {
            if (_unitController.Role == ModelUnit.RoleE.Bot)
            {
                if (obj.Distance == MoveToDistance.DistanceE.Near)
                {
                    _needAlphaFlag = true;
                    UpdateAlphaFlag();
                }
            }
        }
    }

    internal void Reset()
    {
        // SwitchState may do nothing when the unit is already in Default or is a guardian. The
        // explicit EnableCaptainBuff(false, false) therefore turns the buff off in every case,
        // though _isGuardianActivated stays as it is.
        SwitchState(InternalState.Default);
        _unitController.EnableCaptainBuff(false, false);
    }

}
