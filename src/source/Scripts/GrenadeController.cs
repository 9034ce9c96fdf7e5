/*
 * Holds one grenade's settings and copies them into the PlayMaker FSM on the same object. Start
 * builds the grenade model as a child of this object and creates a hidden sight under the GUI
 * camera. It also loads the explosion prefab, then writes the id, time scale and flight duration
 * into FSM variables, so the internal fields must be set before Start runs. While the object is
 * enabled, FinishBattle commands are turned into a "FinishBattle" FSM event.
 */
using System;
using Assets.Plugins.Evolution.Util;
using Evolution.GameModel;
using Evolution.Protocols.Battle;
using HutongGames.PlayMaker;
using UnityEngine;
using Evolution.Util;
using Yarx;

public class GrenadeController : MonoBehaviour
{
    public PlayMakerFSM Fsm { get; private set; }
    public ArenaSideE OwnerSide;
    public GameObject SightPrefab;
    public GameObject SightGameObject;
    /// <summary>
    /// Recreated on each OnEnable and disposed on each OnDisable, so the subscription lives only
    /// while the object is enabled.
    /// </summary>
    private CompositeDisposable _subscritpions;

    #region FSM constants
    public const string VarNameGrenadePrefabPath = "GrenadePrefabPath";
    public const string VarNameGrenadeFlyTime = "GrenadeFlyTime";
    public const string VarNameGrenadeFlightDuration = "FlightDuration";
    public const string VarNameGrenadeExplosionPrefabPath = "GrenadeExplosionPrefabPath";
    public const string VarNameGrenadeId = "GrenadeId";
    public const string VarNameGrenadeExplosionSound = "ExplosionSound";

    #endregion

    internal string GrenadePrefabPath;
    internal string ExplosionPrefabPath;
    internal int GrenadeId;
    internal string ExplosionSound;
    internal float TimeScale;
    internal float FlyTime;
    internal bool IsShuffle;

    private void OnEnable()
    {
        _subscritpions = new CompositeDisposable();
        _subscritpions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle));
    }

    private void OnFinishBattle(FinishBattle obj)
    {
        Fsm.Fsm.Event("FinishBattle");
    }

    private void OnDisable()
    {
        _subscritpions.Dispose();
    }

    private void Start()
    {
        Fsm = GetComponent<PlayMakerFSM>();

        // загружаем префаб гренаты
        var grenadePrefab = (GameObject)Utils.LoadResource(GrenadePrefabPath);
        if (grenadePrefab != null)
        {
            var grenadeGO = Utils.MakeGameObj(grenadePrefab);
            // The model is parented at zero local offset, so it follows this object as the flight
            // actions move it.
            grenadeGO.transform.parent = transform;
            grenadeGO.transform.localPosition = new Vector3();
            grenadeGO.transform.localRotation = Quaternion.identity;

            // загружаем прицел
            if (SightPrefab != null)
            {
                var sightGo = Utils.MakeGameObj(SightPrefab);
                sightGo.transform.parent = GUIController.I.Camera.transform;
                sightGo.transform.localPosition = Vector3.zero;
                sightGo.transform.localRotation = Quaternion.identity;
                sightGo.transform.localScale = Vector3.one;
                // The sight stays hidden until ShowSight makes its widgets visible.
                NguiUtil.ShowWidgetsRecursively(sightGo, false);
                SightGameObject = sightGo;
            }

            // загружаем префаб взрыва
            var explosionPrefab = Utils.LoadResource(ExplosionPrefabPath);
            if (explosionPrefab != null)
            {
                Fsm.Fsm.Variables.GetFsmGameObject("ExplosionEffectPrefab").Value = (GameObject)explosionPrefab;
                // The explosion sound is written only when the explosion prefab loaded.
                Fsm.Fsm.GetFsmString(VarNameGrenadeExplosionSound).Value = ExplosionSound;
            }
        }

        Fsm.Fsm.Variables.GetFsmInt(VarNameGrenadeId).Value = GrenadeId;
        Fsm.Fsm.Variables.GetFsmFloat("TimeScale").Value = TimeScale;
        // The flight is 0.4 seconds shorter than FlyTime and never negative; for example, FlyTime
        // 1.0 gives 0.6 and FlyTime 0.3 gives 0.
        Fsm.Fsm.Variables.GetFsmFloat(VarNameGrenadeFlightDuration).Value = Mathf.Max(0, FlyTime - 0.4f);
    }

    public void ShowSight(Camera camera)
    {
        if (SightGameObject != null)
        {
            NguiUtil.ShowWidgetsRecursively(SightGameObject, true);
            // The sight starts small at 0.3, and UpdateSightPos grows it back toward full size
            // during flight.
            SightGameObject.transform.localScale = Vector3.one * 0.3f;
        }
    }
}
