/*
 * Positions a pooled damage number over a unit in the game view and plays a short float and fade
 * animation on it. Init must run after Target and IsCrit are set: it picks the crit or normal
 * curve set and the horizontal direction from the owner's arena side. Each LateUpdate projects the
 * target from the game camera into the UI camera and advances the tween. The label goes back to
 * the "DamagePrefab" pool once the target is gone, inactive, or AnimTime has elapsed.
 */
using Assets.Plugins.Evolution.Util;
using UnityEngine;

public class DamageLabel : MonoBehaviour
{
    public Transform Target;
    public UILabel Label;
    public bool IsCrit;
    public Transform TweenTarget;
    public AnimationCurve DamageX;
    public AnimationCurve DamageY;
    public AnimationCurve DamageAlpha;
    public AnimationCurve CritX;
    public AnimationCurve CritY;
    public AnimationCurve CritAlpha;
    public float AnimTime = 2f;
    public float Offset;

    private Camera _gameCam;
    private Camera _uiCam;

    private AnimationCurve _xc;
    private AnimationCurve _yc;
    private AnimationCurve _ac;
    private int _xSign;

    private float _tween;

    void Awake()
    {
    }

    void OnDisable()
    {
    }

    public void Init() {
        _tween = 0;

        if (Target == null)
        {
            PoolManager.Pools["DamagePrefab"].Despawn(transform);
            return;
        }

        var arsd = Target.parent.gameObject.GetComponent<UnitController>().Owner.ArenaSide;
        // Labels of left-side units drift toward positive x, and right-side units mirror that.
        _xSign = arsd == ArenaSideE.Left ? 1 : -1;

        _gameCam = CameraController.I.SingleCamera;
        _uiCam = GUIController.I.UICamera;

        _xc = IsCrit ? CritX : DamageX;
        _yc = IsCrit ? CritY : DamageY;
        _ac = IsCrit ? CritAlpha : DamageAlpha;

    }

    void LateUpdate()
    {
        if (Target == null)
        {
            PoolManager.Pools["DamagePrefab"].Despawn(transform);
            return;
        }

        var vec3 = _gameCam.WorldToViewportPointEx(Target.position);

        _tween += Time.deltaTime;

        var visible = Target.gameObject.activeSelf;
        // Despawning does not return here, so a still-visible label gets one last positioning pass
        // in the same frame.
        if (!visible || _tween >= AnimTime)
        {
            PoolManager.Pools["DamagePrefab"].Despawn(transform);
        }

        if (visible)
        {
            // Offset is divided by UICamera.ScreenHeight2D so that it is added as a viewport
            // fraction, matching the viewport point it shifts.
            vec3.y += Offset/UICamera.ScreenHeight2D;
            transform.position = _uiCam.ViewportToWorldPoint(vec3);
            var ml = transform.localPosition;
            ml.z = 0;
            transform.localPosition = ml;

            var t = _tween/AnimTime;
            // t runs from 0 to 1 over AnimTime and curve values are scaled by 50 local units; an x
            // value of 0.4 at t=0.5 puts a left-side label 20 units right.
            TweenTarget.localPosition = 50*new Vector3(_xSign*_xc.Evaluate(t), _yc.Evaluate(t));

            Label.color = Label.color.SetAlpha(_ac.Evaluate(t));
        }

    }
}
