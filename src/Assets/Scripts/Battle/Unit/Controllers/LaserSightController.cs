/*
 * Draws an aiming beam from the unit's "wpn_fire" child to a target marker that rides on a trigger
 * sphere on the left-side player unit, and switches it on and off in response to battle commands.
 * Init builds the beam from a resource, finds the fire point and the flare, and parents the marker
 * under a TargetRoot placed on the player's collider. Start subscribes handlers that call
 * EnableLaserSight with a duration and an on/off flag. Each frame, Update turns the root toward
 * the shooter and may pin its height. While the beam is on, Update can shorten it at the first
 * obstacle.
 */
using System;
using System.Linq;
using Evolution.GameModel;
using Evolution.Protocols.Battle;
using UnityEngine;
using Yarx;

public class LaserSightController : MonoBehaviour
{
   /// <summary>
   /// Init finds the player's collider object by this name, so every controller reuses the one
   /// sphere that the first of them created.
   /// </summary>
   private const string LaserSightColliderTag = "laser_sight_collider";
   private CompositeDisposable _subscriptions;
   private UnitController _unit;
   private LineRenderer _lineRenderer;
   private Transform _firePoint;
   private Transform _targetPoint;
   private float _timer;
   /// <summary>
   /// Last time passed to EnableLaserSight; while it is positive, Update shortens the beam at the
   /// first raycast hit.
   /// </summary>
   private float _duration;
   /// <summary>
   /// World height of the player's collider, recorded at StartBattle and applied to TargetRoot
   /// while _isNeedCareY is set.
   /// </summary>
   private float _standUpY;
   private AnimationState _anim;
   private GameObject _targetRoot;
   /// <summary>
   /// Set by LaserSight commands and cleared by the bot sniper commands, so only the former pin the
   /// marker's height.
   /// </summary>
   private bool _isNeedCareY;
   private Transform Flare;

   public Transform Target
   {
      get { return _targetPoint; }
   }

   private void Start()
   {
      _subscriptions = new CompositeDisposable();
      _subscriptions.Add(CommandsStreams.Main.Subscribe<StartBattle>(OnStartBattle));
      _subscriptions.Add(CommandsStreams.Main.Subscribe<LaserSight>(OnLaserSight));
      _subscriptions.Add(CommandsStreams.Main.Subscribe<BotSniperShotMode>(OnBotSniperShotMode));
      _subscriptions.Add(CommandsStreams.Main.Subscribe<BotSniperShotDiscard>(OnBotSniperShotDiscard));
      _subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle));
   }

   private void OnDestroy()
   {
      if (_targetRoot != null && _targetRoot.transform != null)
      {
         _targetRoot.transform.parent = null;
      }
      if (_subscriptions != null)
      {
         _subscriptions.Dispose();
      }
   }

   private void Update()
   {
      // Before Init, or when no player unit was found, there is no marker to draw toward.
      if (_lineRenderer == null || _firePoint == null || _targetPoint == null || _targetRoot == null) return;
      _lineRenderer.SetPosition(1, _targetPoint.position);
      // Facing the fire point orients the root's local frame, in which the marker sits and
      // animates, toward the shooter.
      _targetRoot.transform.LookAt(_firePoint);

      var p1 = _targetRoot.transform.position;
      // For example, if the collider was at y 1.2 when the battle started and later sits at 0.8,
      // the root stays at 1.2.
      if (_isNeedCareY)
      {
         p1.y = _standUpY;
      }
      _targetRoot.transform.position = p1;

      var pos = _targetPoint.position;
      if (_lineRenderer == null || !_lineRenderer.enabled || _firePoint == null || _targetPoint == null) return;

      _timer += Time.deltaTime;
      // The raycast skips the LaserSight layer, so the player's own trigger sphere never cuts the
      // beam. With no hit within 100 units, the beam runs 100 units from the fire point toward the
      // marker.
      if (_duration > 0f)
      {
         var ray = new Ray(_firePoint.position, pos - _firePoint.position);
         RaycastHit hit;
         Physics.Raycast(ray, out hit, 100f, ~(1 << LayerMask.NameToLayer("LaserSight")));
         if (hit.collider != null)
         {
            pos = hit.point;
         }
         else
         {
            pos = ray.origin + ray.direction*100f;
         }
      }
      _lineRenderer.SetPosition(1, pos);
      _lineRenderer.SetPosition(0, _firePoint.position);
      // The texture repeats once per world unit of beam length, so a 3.5-unit beam gets a scale of
      // (3.5, 1).
      _lineRenderer.material.mainTextureScale = new Vector2(Vector3.Distance(pos, _firePoint.position), 1f);
      _lineRenderer.material.mainTextureOffset = new Vector2(Time.deltaTime * 2f, 0f);
      var p = pos - _firePoint.position;
      var camDelta = CameraController.I.SingleCamera.transform.position - _firePoint.position;
      // Flare size grows with the angle between the beam and the direction to the camera: 0° gives
      // 0, 4° gives 0.4, and 10° or more clamps to 1. After the ×5 the scale is 0 to 5.
      var t = Mathf.Clamp01(Vector3.Angle(p.normalized, camDelta.normalized) * 0.1f);
      Flare.localScale = new Vector3(t, t, t) * 5f;
      Flare.position = _firePoint.position;
   }

   /// <summary>
   /// Called once per unit. It parents the beam instance to the unit and leaves the beam hidden
   /// until EnableLaserSight turns it on.
   /// </summary>
   internal void Init(UnitController unit)
   {
      _unit = unit;

      var g = (GameObject) Utils.LoadResource("Effects/attack/laser_sight/LaserSight");
      var gg = Utils.MakeGameObj(g, null, string.Empty, true);
      gg.transform.parent = unit.transform;
      gg.transform.localPosition = new Vector3();
      gg.transform.localScale = Vector3.one;

      _lineRenderer = gg.GetComponent<LineRenderer>();

      _firePoint = Utils.FindChildByName(unit.transform, "wpn_fire", true);

      Flare = Utils.FindChildByName(transform, "Flare");
      if (Flare != null)
      {
         var b = gg.GetComponentInChildren<Billboard>();
         b.Camera = CameraController.I.SingleCamera;
         Flare.gameObject.SetActive(false);
      }

      // If the left side has no unit in the Player role, no marker or root is set up, and Update
      // and EnableLaserSight then do nothing.
      var player = BattleController.I.Players[ArenaSideE.Left].Units.FirstOrDefault(u => u.Role == ModelUnit.RoleE.Player);
      if (player != null)
      {
         _targetPoint = Utils.FindChildByName(gg.transform, "Target");
         _anim = _targetPoint.animation["laser_sight_target"];

         _targetRoot = new GameObject("TargetRoot");
         var targetRootParent = Utils.FindChildByName(player.transform, LaserSightColliderTag);
         // The first controller creates the sphere under the player's "hit_crit" child on the
         // LaserSight layer, and later controllers find it by name.
         if (targetRootParent == null)
         {
            var col = new GameObject();
            var hitCrit = Utils.FindChildByName(player.transform, "hit_crit");
            col.transform.parent = hitCrit;
            col.transform.localPosition = new Vector3();
            col.transform.localScale = Vector3.one;
            col.layer = LayerMask.NameToLayer("LaserSight");
            col.name = LaserSightColliderTag;
            var sc = col.AddComponent<SphereCollider>();
            sc.isTrigger = true;
            sc.radius = 0.13f;
            targetRootParent = col.transform;
         }
         _targetRoot.transform.parent = targetRootParent;
         _targetRoot.transform.localPosition = new Vector3();
         _targetRoot.transform.localRotation = Quaternion.identity;

         _targetPoint.parent = _targetRoot.transform;
         _targetPoint.localPosition = new Vector3();
         _targetPoint.localRotation = Quaternion.identity;
      }

      _lineRenderer.enabled = false;
   }

   private void OnStartBattle(StartBattle obj)
   {
      if (_targetRoot == null) return;
      // Reads the parent collider's height here, after units are in place for the battle, for
      // Update to pin to.
      _standUpY = _targetRoot.transform.parent.position.y;
   }

   private void OnLaserSight(LaserSight obj)
   {
      if (_unit.Id == obj.UnitId)
      {
         _isNeedCareY = true;
         EnableLaserSight(obj.Time, obj.On);
      }
   }

   /// <summary>
   /// time is how much of the marker clip is left to play: starting time = length − time. For
   /// example, a 3 s clip with time 2 starts at 1 s. The root is moved back to the collider centre
   /// first.
   /// </summary>
   internal void EnableLaserSight(float time, bool enable = true)
   {
      if (_targetPoint == null || _anim == null) return;
      _duration = time;

      _targetPoint.animation.Rewind();
      _anim.time = _anim.length - _duration;
      _targetRoot.transform.localPosition = new Vector3();
      // Applies the pose at the chosen time at once, so the marker is placed correctly even when
      // the clip is stopped rather than played.
      _targetPoint.gameObject.SampleAnimation(_anim.clip, _anim.time);

      if (enable)
      {
         _targetPoint.animation.Play(_anim.name);
         SoundController.I.PlayBattleSound(_unit.gameObject, "EnemyLaser");
      }
      else
      {
         _targetPoint.animation.Stop();
      }

      _lineRenderer.enabled = enable;
      Flare.gameObject.SetActive(enable);
   }

   private void OnBotSniperShotMode(BotSniperShotMode obj)
   {
      if (obj.UnitId == _unit.Id)
      {
         _isNeedCareY = false;
         // Sniper mode always uses a fixed 2 s of the clip, and obj.Start decides on or off; the
         // height is left free.
         EnableLaserSight(2f, obj.Start);
      }
   }

   private void OnBotSniperShotDiscard(BotSniperShotDiscard obj)
   {
      if (_unit.Id == obj.UnitId)
      {
         _isNeedCareY = false;
         // A discard always shows the beam again, for the time carried in the command.
         EnableLaserSight(obj.Time, true);
      }
   }

   private void OnFinishBattle(FinishBattle obj)
   {
      // Unlike the other handlers, this one does not check the unit id, so every controller hides
      // its beam at battle end.
      EnableLaserSight(2f, false);
   }
}
