/*
 * Each frame sets the sibling UIWidget's color between Color1 and Color2, weighted by
 * AnimationCurve sampled at unscaled time since startup.
 */
using UnityEngine;

public class UIWidgetColorTween : MonoBehaviour
{
    private UIWidget _widget;
    public Color Color1, Color2;
    public AnimationCurve AnimationCurve;
    void Start()
    {
        _widget = GetComponent<UIWidget>();
    }

    void Update()
    {
        _widget.color = Color.Lerp(Color1, Color2, AnimationCurve.Evaluate(Time.realtimeSinceStartup));
    }
}
