/*
 * Flickers a small ordeal marker. While started, Update evaluates the curve at the global time
 * divided by 1.1, and Animate blends the Target and Frame colours while shrinking Target to 90%.
 * Stopping resets both through Animate(0).
 */
using UnityEngine;

public class NewsInOrdeals : MonoBehaviour
{
    private bool _startAnim;

    private Vector3 _targetScale;

    public UISprite Target;
    public UISprite Frame;

    public AnimationCurve AnimationCurve;

    public Color Color1;
    public Color Color2;

    private void Animate(float alpha)
    {
        Target.color = Frame.color = Color.Lerp(Color1, Color2, alpha);

        Target.transform.localScale = Vector3.Lerp(_targetScale * 1.0f, _targetScale * 0.9f, alpha);
    }

	private void Update ()
    {
        if (_startAnim)
        {
            Animate(AnimationCurve.Evaluate(Time.time / 1.1f));
        }
    }

    /// <summary>
    /// Запустим анимацию мерцания небольшого Ордала
    /// </summary>
    public void StartAnim(bool value)
    {
        if (_startAnim == value)
        {
            return;
        }

        _startAnim = value;

        if (_startAnim)
        {
            // The base scale is taken at each start; Animate scales from it, and Animate(0)
            // restores it.
            _targetScale = Target.transform.localScale;
        }
        else
        {
            Animate(0.0f);
        }
    }
}
