/*
 * Pulses two sprites' scales and bobs a frame downward, driven by animation curves sampled from
 * global game time once started. StartAnim records the resting scales and position that each frame
 * scales from, and Start switches the animation on right away.
 */
using UnityEngine;

public class SabotageIcon : MonoBehaviour
{
    private bool _startAnim;
    private Vector3 _targetPos;

    private Vector3 _targetScale;
    private Vector3 _targetScale2;
    public UISprite Target;
    public UISprite Target2;
    public Transform Frame;
    public AnimationCurve AnimationCurve;
    public AnimationCurve AnimationCurve2;

    private void Start()
    {
        StartAnim(true);
    }

    private void Animate(float alpha, float alpha2, float alpha3)
    {

        Target.transform.localScale = Vector3.Lerp(_targetScale * 0.8f, _targetScale * 1.1f, alpha);
        Target2.transform.localScale = Vector3.Lerp(_targetScale2 * 0.7f, _targetScale2 * 1.1f, alpha2);
        Frame.transform.localPosition = Vector3.Lerp(_targetPos, new Vector3(_targetPos.x, _targetPos.y - 5, _targetPos.z), alpha3);
    }

    private void Update()
    {
        if (_startAnim)
        {
            // Time.time is used rather than a per-start timer, so the phase depends on time since
            // launch. Target2 samples 0.1 s behind, and dividing by 1.35 stretches the curve's
            // time axis.
            Animate(AnimationCurve.Evaluate(Time.time / 1.35f), AnimationCurve.Evaluate((Time.time - 0.1f) / 1.35f), AnimationCurve2.Evaluate(Time.time / 1.35f));

        }
    }

    public void StartAnim(bool value)
    {
        // Repeat calls with the same value return early, so the base values are never recaptured
        // from transforms that are already scaled.
        if (_startAnim == value) return;
        _startAnim = value;
        if (_startAnim)
        {
            _targetScale = Target.transform.localScale;
            _targetScale2 = Target2.transform.localScale;
            _targetPos = Frame.transform.localPosition;
        }
        else
        {
            Animate(0, 0, 0);
        }
    }
}
