/*
 * Pulses a profile news marker. While running, Update feeds the global time through
 * AnimationCurve, and Animate blends Frame, Target and Targets between Color1 and Color2 while
 * shrinking Target, Targets and PhraseLabel toward 90% of the scales cached in Start.
 * StartAnim(false) and OnDisable both call Animate(0) to restore the base colours and scales.
 */
using UnityEngine;

public class NewsInProfile : MonoBehaviour
{
    private bool _startAnim;

    private Vector3 _targetScale;
    private Vector3[] _targetsScale;
    private Vector3 _phraseLabel;

    public UISprite Target;
    public UISprite[] Targets;
    public UISprite Frame;
    public UILabel Label;

    public PhraseLabel PhraseLabel;

    public AnimationCurve AnimationCurve;

    public Color Color1;
    public Color Color2;

    /// <summary>
    /// An alpha of 0 gives Color1 and full scale, and 1 gives Color2 and 0.9 scale; for example,
    /// 0.5 gives a colour halfway between and 0.95 scale. Relies on the base scales that Start
    /// caches.
    /// </summary>
    public void Animate(float alpha)
    {
        Frame.color = Target.color = Color.Lerp(Color1, Color2, alpha);

        Target.transform.localScale = Vector3.Lerp(_targetScale * 1.0f, _targetScale * 0.9f, alpha);

        if (Targets != null)
        {
            for (var i = 0; i < Targets.Length; ++i)
            {
                Targets[i].transform.localScale = Vector3.Lerp(_targetsScale[i] * 1.0f, _targetsScale[i] * 0.9f, alpha);
                Targets[i].color = Color.Lerp(Color1, Color2, alpha);
            }
        }

        if (this.PhraseLabel != null)
        {
            this.PhraseLabel.transform.localScale = Vector3.Lerp(_phraseLabel * 1.0f, _phraseLabel * 0.9f, alpha);
        }
    }

    private void Start ()
    {
        _targetScale = Target.transform.localScale;

        if (Targets != null)
        {
            var scales = new System.Collections.Generic.List<Vector3>(Targets.Length);
            for (var i = 0; i < Targets.Length; ++i)
            {
                scales.Add(Targets[i].transform.localScale);
            }
            _targetsScale = scales.ToArray();
        }

        if (this.PhraseLabel != null)
        {
            _phraseLabel = this.PhraseLabel.transform.localScale;
        }
    }

    private void OnDisable()
    {
        Animate(0.0f);
    }

    private void Update()
    {
        if (_startAnim)
        {
            // Uses Time.time rather than time since the start, so every instance pulses in step.
            Animate(AnimationCurve.Evaluate(Time.time / 1.1f));
        }
    }

    /// <summary>
    /// Repeated calls with the same value do nothing.
    /// </summary>
    public void StartAnim(bool value)
    {
        if (_startAnim == value)
        {
            return;
        }

        _startAnim = value;

        if (!_startAnim)
        {
            Animate(0.0f);
        }
    }
}
