/*
 * Pulses a map news marker while started. Update evaluates the curve at half the global time, and
 * Animate blends the colour of all three sprites while shrinking Target to 90% and turning it up
 * to 35 degrees about z. StartAnim captures the base scale when starting and restores everything
 * when stopping.
 */
using UnityEngine;

public class NewsInMap : MonoBehaviour
{
    private bool _startAnim;

    private Vector3 _targetScale;

    public UISprite Target;
    public UISprite Ring;
    public UISprite Frame;
    public UILabel Label;

    public AnimationCurve AnimationCurve;

    public Color Color1;
    public Color Color2;

    private void Animate(float alpha)
    {
        Target.color = Ring.color = Frame.color = Color.Lerp(Color1, Color2, alpha);

        Target.transform.localScale = Vector3.Lerp(_targetScale * 1.0f, _targetScale * 0.9f, alpha);
        Target.transform.localRotation = Quaternion.Lerp(Quaternion.identity, Quaternion.AngleAxis(35, new Vector3(0, 0, 1)), alpha);
    }

    private void Update()
    {
        if (_startAnim)
        {
            Animate(AnimationCurve.Evaluate(Time.time / 2));
        }
    }

    public void StartAnim(bool value)
    {
        if (_startAnim == value)
        {
            return;
        }

        _startAnim = value;
        
        if (_startAnim)
        {
            // The scale is captured at each start, and Animate lerps from this base; Animate(0)
            // later restores it.
            _targetScale = Target.transform.localScale;
        }
        else
        {
            Animate(0.0f);
        }
    }
}
