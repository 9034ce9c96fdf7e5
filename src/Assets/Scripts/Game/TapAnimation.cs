/*
 * Slides TapHand around its starting x by 12 times the Animation curve value. The curve is sampled
 * at real time since startup, so it keeps moving when the time scale is zero.
 */
using UnityEngine;

public class TapAnimation: MonoBehaviour {
    private float _startX;
    private float _amplitude = 12.0f;

    public AnimationCurve Animation;
    public Transform TapHand;

    // Use this for initialization
    private void Start() {
        _startX = TapHand.localPosition.x;
    }

    // Update is called once per frame
    private void Update() {
        float x = _amplitude * Animation.Evaluate(Time.realtimeSinceStartup);

        var pos = TapHand.localPosition;
        pos.x = _startX + x;
        TapHand.localPosition = pos;
    }
}
