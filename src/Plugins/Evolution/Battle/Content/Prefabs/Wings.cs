/*
 * Drives a wings prefab's PlayMaker state machine: Start hands the machine the AnimationRoot
 * object through its variable, and intro and outro requests are sent as named events.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class Wings : MonoBehaviour
{
    public const float INTRO_TIME = 0.6f;
    public const float OUTRO_TIME = 0.6f;

    private FsmGameObject _animationRootVar;

    public GameObject AnimationRoot;
    public PlayMakerFSM Fsm;

    private void Start()
    {
        _animationRootVar = Fsm.FsmVariables.GetFsmGameObject("AnimationRoot");
        _animationRootVar.Value = AnimationRoot;
    }

    internal void AnimateIntro()
    {
        Fsm.Fsm.Event("AnimateIntro");
    }

    internal void AnimateOutro()
    {
        Fsm.Fsm.Event("AnimateOutro");
    }
}
