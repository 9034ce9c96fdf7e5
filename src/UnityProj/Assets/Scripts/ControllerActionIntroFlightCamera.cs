/*
 * Each frame moves IntroCamera in a straight line from the start position to the finish position
 * over IntroCameraFlightTime scaled seconds, keeping it aimed at the world origin.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("EvoBattle")]
public class ControllerActionIntroFlightCamera : FsmStateAction
{
    public FsmGameObject IntroCamera;
    public FsmVector3 IntroCameraStartPos;
    public FsmVector3 IntroCameraFinishPos;
    public FsmFloat IntroCameraFlightTime;

    private float _timer;

    public override void OnEnter()
    {
        base.OnEnter();

        _timer = 0;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        float k = 0;

        _timer += Time.deltaTime;

        // Vector3.Lerp clamps k to 1, so after the flight time the camera stays at the finish
        // position. For example, 1s into a 4s flight puts it a quarter of the way along.
        k = _timer / IntroCameraFlightTime.Value;

        IntroCamera.Value.transform.position = Vector3.Lerp(IntroCameraStartPos.Value, IntroCameraFinishPos.Value, k);

        IntroCamera.Value.transform.LookAt(default(Vector3));
    }
}
