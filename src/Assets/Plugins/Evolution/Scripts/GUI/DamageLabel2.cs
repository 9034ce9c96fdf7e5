/*
 * Plays the same crit-or-normal float and fade curves as DamageLabel, but on a label with no world
 * target, and scales them by 170 instead of 50. Init sets the text, resets the tween and makes the
 * colour opaque; LateUpdate then drives position and alpha every frame with no end or despawn.
 */
using Assets.Plugins.Evolution.Util;
using UnityEngine;

public class DamageLabel2 : MonoBehaviour
{
    public UILabel Label;
    public Transform TweenTarget;
    public AnimationCurve DamageX;
    public AnimationCurve DamageY;
    public AnimationCurve DamageAlpha;
    public AnimationCurve CritX;
    public AnimationCurve CritY;
    public AnimationCurve CritAlpha;
    public float AnimTime = 2f;

    private bool _isCrit;
    private AnimationCurve _xc;
    private AnimationCurve _yc;
    private AnimationCurve _ac;
    private int _xSign;


    private float _tween;

    public void Init(bool isCrit, string text) {
        _isCrit = isCrit;
        _tween = 0;
        // Direction is fixed at +x because there is no arena side to mirror.
        _xSign = 1;
        Label.color = new Color32(0xFE, 0xD9, 0, 0xff);
        Label.text = text;

        _xc = _isCrit ? CritX : DamageX;
        _yc = _isCrit ? CritY : DamageY;
        _ac = _isCrit ? CritAlpha : DamageAlpha;

    }


    void LateUpdate()
    {
        _tween += Time.deltaTime;
        var t = _tween/AnimTime;
        TweenTarget.localPosition = 170*new Vector3(_xSign*_xc.Evaluate(t), _yc.Evaluate(t));
        Label.color = Label.color.SetAlpha(_ac.Evaluate(t));
    }
}
