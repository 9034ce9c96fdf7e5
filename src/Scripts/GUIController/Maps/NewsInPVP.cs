/*
 * While started, colours Frame and Polotno from the curve and scrolls Polotno inside the panel's
 * clip area once every two seconds. StartAnim swaps Polotno and Target: Polotno shows only while
 * running, Target only while stopped, and each only while Frame is enabled.
 */
using UnityEngine;

public class NewsInPVP : MonoBehaviour
{
    private bool _startAnim;

    private Vector3 _targetScale;

    public UISprite Target;
    public UISprite Polotno;
    public UISprite Frame;
    public UIPanel Panel;

    public AnimationCurve AnimationCurve;

    public Color Color1;
    public Color Color2;

    private void Animate(float alpha, float alpha2)
    {
        Frame.color = Polotno.color = Color.Lerp(Color1, Color2, alpha);

        // Moves Polotno down by alpha2 times the part taller than the clip height. For example, a
        // scale.y of 300, a clip height of 100 and an alpha2 of 0.5 give y = -100.
        Polotno.transform.localPosition = new Vector3(0, -alpha2 * (Polotno.transform.localScale.y - Panel.clipRange.w), 0);
    }

    private void Update()
    {
        if (_startAnim)
        {
            // The second value rises from 0 to 1 every two seconds and then wraps back to 0.
            Animate(AnimationCurve.Evaluate(Time.time / 1.1f), (Time.time / 2) % 1.0f);
        }
    }

    public void StartAnim(bool value)
    {
        if (_startAnim == value)
        {
            return;
        }

        _startAnim = value;
        Polotno.enabled = Frame.enabled && _startAnim;
        Target.enabled = Frame.enabled && !_startAnim;

        if (_startAnim)
        {
            _targetScale = Target.transform.localScale;
        }
        else
        {
            Animate(0.0f, 0.0f);
        }
    }
}
