/*
 * Further EvoGrenade FSM actions. Three of them hold only flight fields and override nothing. The
 * other two end a grenade's flight by destroying the sight that GrenadeController created, then
 * calling Finish in OnEnter, so their state completes at once. One plays a misfire sound on the
 * reject effect; the other asks the owner's opposing tower to react to the grenade unless sniper
 * mode is on.
 */
using System;
using Evolution.GameModel;
using Evolution.Protocols.Battle;
using Evolution.Protocols.BattleOut;
using Evolution.Util;
using HutongGames.PlayMaker;
using UnityEngine;
using Yarx;

[ActionCategory("EvoGrenade")]
public class ControllerActionFlightAboveEnemyTerritory : FsmStateAction
{
    #region vars
    private Vector3 _startPos;
    private Vector3 _finishPos;
    private GrenadeController _controller;
    private float _timer;
    private Camera _camera;
    private Collider _collider;
    public FsmFloat Duration;
    public FsmAnimationCurve XAnimation;
    public FsmAnimationCurve YAnimation;
    #endregion
}
[ActionCategory("EvoGrenade")]
public class ControllerActionFlightAboveUnionTerritory : FsmStateAction
{
    #region vars
    private Vector3 _startPos;
    private Vector3 _finishPos;
    private GrenadeController _controller;
    private float _timer;
    public FsmFloat Duration;
    public FsmAnimationCurve XAnimation;
    public FsmAnimationCurve YAnimation;
    #endregion
}
[ActionCategory("EvoGrenade")]
public class ControllerActionFlightBetweenCameras : FsmStateAction
{
    #region vars
    private Vector3 _startPos;
    private Vector3 _finishPos;
    private GrenadeController _controller;
    private float _timer;
    private Camera _camera;
    public FsmFloat Duration;
    #endregion
}
[ActionCategory("EvoGrenade")]
public class ControllerActionPlayGrenadeRejectedSound : FsmStateAction
{
    #region vars
    public FsmGameObject RejectEffect;
    #endregion

    public override void OnEnter()
    {
        base.OnEnter();

        var gc = Fsm.GameObject.GetComponent<GrenadeController>();
        UnityEngine.Object.Destroy((UnityEngine.Object)gc.SightGameObject);
        if (RejectEffect.Value != null)
        {
            // The sound is played only when a reject effect object is assigned.
            SoundController.I.PlayWeaponSound(RejectEffect.Value, "granata_osechka");
        }
        Finish();
    }
}

public class ControllerActionSendReactOnGrenadeToPlayer : FsmStateAction
{

    public override void OnEnter()
    {
        base.OnEnter();
        var gc = Fsm.GameObject.GetComponent<GrenadeController>();
        // Selects the opponent of the player on the grenade's owner side.
        var tower = BattleController.I.GetOpponent(BattleController.I.Players[gc.OwnerSide]);

        if (BattleSniperController.I.IsSniperModeOn == false)
        {
            // The reaction event is skipped while sniper mode is on, but the sight is still
            // destroyed.
            tower.Fsm.Fsm.Event("ReactOnGrenade");
        }

        UnityEngine.Object.Destroy((UnityEngine.Object)gc.SightGameObject);
        Finish();
    }
}
