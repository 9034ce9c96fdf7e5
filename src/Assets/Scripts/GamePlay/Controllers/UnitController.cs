/*
 * Turns battle commands into the visible behaviour of one unit. While enabled it subscribes to the
 * shared command stream, and most handlers act only on messages whose id matches this unit; they
 * then fire PlayMaker FSM events, spawn effects, play sounds, update the HUD or swap weapons.
 * Setup happens in steps: InitModelOnly and SetUnitView attach a cached UnitView and bind FSM
 * variables by name, Init and PrivateInit build the HUD and copy health and ammo, and
 * PrepareForBattle adds the bullet, laser-sight and shield pieces. Health is kept locally and
 * changes only through ChangeHealth, which clamps it and pushes the result to the HUD, the ally
 * low-HP widget and the blood post-effect. On death, PreDeath tears the unit down and disposes its
 * subscriptions, while the local player's unit is only flagged to wait for resurrection.
 */
using HutongGames.PlayMaker;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ServerData;
using Evolution;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.GameModel;
using Evolution.Util;
using Assets.Plugins.Evolution.Protocols.Battle;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Yarx;
using Yarx.Collections;
using Random = UnityEngine.Random;

public class UnitController : MonoBehaviour
{
    /// <summary>
    /// Seconds taken to blend between the sit and stand pose weights. _timerPoseWeight starts equal
    /// to this duration, so Update does no blending until OnChangePose resets the timer.
    /// </summary>
    private const float DurationPoseWeight = 0.15f;
    private float _timerPoseWeight = DurationPoseWeight;
    private float _durationPoseWeight = DurationPoseWeight;

    /// <summary>
    /// Event names sent through Fsm.Fsm.Event. They must match the events defined in the view's
    /// PlayMaker FSM, or the FSM ignores them.
    /// </summary>
    const string LiteralAnimateShoot = "AnimateShoot";
    const string LiteralAnimateChangePose = "AnimateChangePose";
    const string LiteralAnimateReload = "AnimateReload";
    const string LiteralAnimateVictoryAndIdleInventory = "AnimateVictoryAndIdleInventory";
    const string LiteralAnimateIdleInventory = "AnimateIdleInventory";
    const string LiteralAnimateVictory = "AnimateVictory";
    const string LiteralAnimateDeath = "AnimateDeath";
    const string LiteralAnimateStrongDamage = "AnimateDamage";
    const string LiteralStopReloadAnimation = "StopReloadAnimation";
    const string LiteralAnimateIdle = "AnimateIdle";

    public const string WEAPON_BONE_NAME = "man1_wep_BR1_A_ex";
    /// <summary>
    /// Name of the muzzle transforms under a weapon. When a shot supplies no explicit bone list,
    /// fire points are found by searching children for this name.
    /// </summary>
    private const string PointWpnFireName = "wpn_fire";
    public const string HudPath = "Characters/ManHealthbar";
	#region Fields

	private ModelUnit _model;
	private UnitView _view;
	/// <summary>
	/// Holds every subscription made in OnEnable. It is disposed in OnDisable and again in
	/// PreDeath, so a dead unit stops reacting to later commands.
	/// </summary>
	private CompositeDisposable _subscriptions;

	/// <summary>
	/// Handles to variables of the view's FSM, bound by name in SetUnitView. Writing a handle's
	/// Value hands data to the FSM's actions, so these handles are null until a view is set.
	/// </summary>
	private FsmFloat _timeScale;
	private FsmVector3 _moveToDistancePos;
	private FsmFloat _moveToDistanceTime;
	private FsmGameObject _animationRoot;
	private FsmBool _isPlayer;
	private FsmString _threatSoundName;

	/// <summary>
	/// Low-health widget used only by Ally units. ChangeHealth creates it on first need and
	/// destroys it when health leaves the warning band; PreDeath also destroys it.
	/// </summary>
	private GameObject _minHpIndicator;

	/// <summary>
	/// Endpoints of the current pose blend that Update interpolates into _poseWeight (the FSM
	/// variable "Sit01"): 0 means standing and 1 means sitting.
	/// </summary>
	private float _startPoseWeight;
	private float _finishPoseWeight;
	private FsmFloat _poseWeight;

	/// <summary>
	/// Current target. OnSetTarget sets it, and OnExecuteShot resolves it again when needed; Update
	/// turns the unit towards it every frame while it is non-null.
	/// </summary>
	private UnitController _enemy;

	/// <summary>
	/// Set on the target by OnExecuteShot for headshot shot types. OnLaserOnEnterPoint clears it
	/// before reacting, so one awaited bullet gives one headshot reaction.
	/// </summary>
	private bool _waitBullet;

	private FsmString _shootStandAnim;
	private FsmString _shootSitAnim;
	private FsmString _superShotSoundName;

	/// <summary>
	/// One entry per weapon the view carries: the weapon params, the weapon's GameObject, and the
	/// animation clips that must be on Root.animation while that weapon is held. SwitchWeapon finds
	/// entries by comparing Prefab.
	/// </summary>
	internal List<Tuple<WeaponParams, GameObject, List<AnimationClip>>> WeaponTuples;

	/// <summary>
	/// A pending weapon swap. OnSwitchWeapon records it, and ChangeWeapon or PrepareForBattle
	/// applies it. For the player, PrivateInit seeds _nextWeapon with the current in-battle weapon.
	/// </summary>
	private WeaponParams _nextWeapon;
	private WeaponParams _oldWeapon;

	public GameObject Root;
	public GameObject ModelMesh;
	public UnitHUD2 Hud;
	public GameObject DamageLabelPrefab;
	public Transform DamageFxPivot;
	public Transform HpBarPivot;
	public PlayMakerFSM Fsm;

	#region shield
	/// <summary>
	/// Shield object taken from the view in PrepareForBattle and handed back to the view in
	/// PushUnitViewToCache. It is null for units without a shield, and the shield paths below check
	/// for that first.
	/// </summary>
	private GameObject _shield;

	/// <summary>
	/// ShieldMises holds ContentFxs miss points whose names start with "miss_shield_". ShieldHits
	/// is filled from the shield's HitMissCache. GetRandomBone picks from these lists when a shot
	/// hits or misses the shield.
	/// </summary>
	private readonly List<Transform> _shieldMises = new List<Transform>();    // chill shield
	private readonly List<Transform> _shieldHits = new List<Transform>();     // chill shield
	#endregion

	/// <summary>
	/// Landing point for crits and headshots. It is found by matching ContentFxs.CritDamagePos
	/// among the hit transforms, and falls back to the ContentFxs transform when nothing matches.
	/// </summary>
	private Transform _critDamageBone;
	/// <summary>
	/// Muzzle transforms the next shot leaves from. OnExecuteShot rebuilds the list for every shot,
	/// and ChangeWeapon rebuilds it after a swap.
	/// </summary>
	private List<Transform> _wpnFire;

	private GameObject _groundFxPrefab;
	private GameObject _bullet;
	private GameObject _sniperBullet;
	private LaserShoot _ls;
	/// <summary>
	/// Id that _enemy was last resolved for. OnExecuteShot searches both sides again only when a
	/// shot names a different id or _enemy is null.
	/// </summary>
	private int _enemyId;

	public readonly string[] BloodBones = new[] {"pos_head", "pos_spinecenter", "pos_toe_r"};

	/// <summary>
	/// True from OnStartFullReload until ammo reaches MaxAmmo. At that point ProcessReloadVoice
	/// clears the flag and drops the queued reload voice line.
	/// </summary>
	private bool _startReloading = false;
	/// <summary>
	/// Records that the near-death voice line is queued. ShowAttackDamageHandler uses it so the
	/// line is queued once on crossing the threshold and removed once health climbs back above it.
	/// </summary>
	private bool _nearDeath = false;

    #region SlotPositions

    public int SlotsRequired = 1;
    /// <summary>
    /// Destination per distance band for OnMoveToDistance. A distance with no entry makes the
    /// dictionary indexer throw KeyNotFoundException.
    /// </summary>
    internal readonly Dictionary<MoveToDistance.DistanceE, Vector3> SlotPositions = new Dictionary<MoveToDistance.DistanceE, Vector3>();

    #endregion

	#endregion

	#region Properties

	private ContentFxs _myContentFxs;
	/// <summary>
	/// Looks up ContentFxs among the children the first time it is read. If one is found,
	/// RefreshBonesCache fills the shield-miss list and the crit bone. If none exists, the property
	/// returns null and searches again on the next read.
	/// </summary>
	private ContentFxs MyContentFxs
	{
		get
		{
			if (_myContentFxs == null)
			{
				_myContentFxs = gameObject.GetComponentInChildren<ContentFxs>();
				if (_myContentFxs != null)
					RefreshBonesCache();
			}
			return _myContentFxs;
		}
	}

	/// <summary>
	/// Collects the miss points whose names start with "miss_shield_" and picks the crit bone by
	/// the name in CritDamagePos. Reading MyContentFxs here may itself run RefreshBonesCache first
	/// on the same lists.
	/// </summary>
	private void InitFxs(GameObject go)
	{
		var contentFxs = MyContentFxs;

		var missTransforms = contentFxs.MissTransforms;
		foreach (var missTransform in missTransforms)
		{
			if (missTransform.name.StartsWith("miss_shield_"))
				_shieldMises.Add(missTransform);
		}

		var hitTransforms = contentFxs.HitTransforms; ;
		foreach (var hitTransform in hitTransforms)
		{
			if (hitTransform.name == contentFxs.CritDamagePos)
			{
				_critDamageBone = hitTransform;
				break;
			}
		}

		if (CritDamageBone == null) // if CritDamageBone has not been set in ContentFxs, then set it manually
		{
			_critDamageBone = contentFxs.transform;
		}
	}

	public PlayerController Owner { get; private set; }
	public WeaponParams Weapon { get; private set; }
	public int Id { get; private set; }

	/// <summary>
	/// Local copies of health and ammo. PrivateInit seeds them, ChangeHealth updates health, and
	/// OnExecuteShot and SetAmmoHandler update ammo. The HUD and the near-death checks read these
	/// copies.
	/// </summary>
	public int Health { get; private set; }
	public int MaxHealth { get; private set; }
	public int Ammo { get; private set; }
	public int MaxAmmo { get; private set; }

	public ModelUnit.RoleE Role { get { return _model.Role; } }
	internal ChangePose.PoseE Pose { get { return _model.Pose; } }

	public ModelUnit Model { get { return _model; } }

	public int SlotId { get; set; }

	/// <summary>
	/// Reads the FSM "TimeScale" variable that UnitTimeChangeHandler writes. It needs SetUnitView
	/// to have bound _timeScale first.
	/// </summary>
	public float TimeScale { get { return _timeScale.Value; } }

	/// <summary>
	/// Appends each non-null miss transform whose name starts with "miss_shield_" to ShieldMises;
	/// the list is not cleared first. It then takes the hit transform whose name equals
	/// CritDamagePos as the crit bone, or the ContentFxs object's own transform when none matches.
	/// </summary>
	private void RefreshBonesCache()
	{
		var contentFxs = MyContentFxs;

		var missTransforms = contentFxs.MissTransforms;
		foreach (var missTransform in missTransforms)
		{
			if (missTransform != null && missTransform.name.StartsWith("miss_shield_"))
				ShieldMises.Add(missTransform);
		}

		var hitTransforms = contentFxs.HitTransforms; ;
		foreach (var hitTransform in hitTransforms)
		{
			if (hitTransform.name == contentFxs.CritDamagePos)
			{
				_critDamageBone = hitTransform;
				break;
			}
		}

		if (CritDamageBone == null) // if CritDamageBone has not been set in ContentFxs, then set it manually
		{
			_critDamageBone = contentFxs.transform;
		}
	}

	/// <summary>
	/// While battle data exists, returns the value for the local player unit's weapon, whatever
	/// unit this is. Otherwise it scans WeaponTuples in order and returns the first positive
	/// SniperTargetViewIdForThisWeapon; for example, values 0 and 3 give 3. With no tuples or no
	/// positive value it returns 1.
	/// </summary>
	internal int SniperTargetViewId
	{
		get
		{
			if (ModelGame.I.BattleData != null)
			{
				return ModelGame.I.BattleData.PlayerUnit.Model.WeaponParams.SniperTargetViewIdForThisWeapon;
			}

			if (WeaponTuples == null)
			{
				return 1;
			}

			foreach (var weaponTuple in WeaponTuples)
			{
				var targetViewId = weaponTuple.Item1.SniperTargetViewIdForThisWeapon;
				if (targetViewId > 0)
				{
					return targetViewId;
				}
			}

			return 1;
		}
	}

	#endregion

	#region ImpactSounds

	public static readonly string[] ImpactSounds = {
		"Bullet_Impact_1",
		"Bullet_Impact_2",
	};

	public static readonly string[] ShieldImpactSounds = {
		"Bullet_Impact_Armour1",
		"Bullet_Impact_Armour2"
	};

	public static readonly string[] MissSounds = {
		"Bullet_Impact_Miss1",
		"Bullet_Impact_Miss2"
	};

	#endregion

	#region MonoBehaviour

	/// <summary>
	/// Starts each enable with a new CompositeDisposable, because OnDisable disposes the old one.
	/// Messages are broadcast to every unit, so most handlers compare an id in the message with Id
	/// before acting.
	/// </summary>
	private void OnEnable()
	{
		_subscriptions = new CompositeDisposable();

		#region ExecuteShot

		_subscriptions.Add(CommandsStreams.Main.Subscribe<ExecuteShot>(OnExecuteShot));

		#endregion
		#region Damage

		_subscriptions.Add(CommandsStreams.Main.Subscribe<ShowAttackDamage>(ShowAttackDamageHandler));
		#endregion

		#region UnitDie

		_subscriptions.Add(CommandsStreams.Main.Subscribe<UnitDie>(UnitDieHandler));
		#endregion

		#region ReloadAmmo

		_subscriptions.Add(CommandsStreams.Main.Subscribe<ReloadAmmo>(ReloadAmmoHandler));
		#endregion

		#region SetAmmo

		_subscriptions.Add(CommandsStreams.Main.Subscribe<SetAmmo>(SetAmmoHandler));
		#endregion

		#region StopBattle

		_subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(FinishBattleHandler));
		#endregion

		#region KillEnemy

		_subscriptions.Add(CommandsStreams.Main.Subscribe<KillEnemy>(KillEnemyHandler));
		#endregion

		#region UnitTimeChangeHandler

		_subscriptions.Add(CommandsStreams.Main.Subscribe<UnitTimeChange>(UnitTimeChangeHandler));
		#endregion

		#region ChangePose

		_subscriptions.Add(CommandsStreams.Main.Subscribe<ChangePose>(OnChangePose));
		#endregion

		#region StartFullReload

		_subscriptions.Add(CommandsStreams.Main.Subscribe<StartFullReload>(OnStartFullReload));
		#endregion

		#region FinishReload

		_subscriptions.Add(CommandsStreams.Main.Subscribe<StopFullReloadAmmo>(OnStopFullReload));
		#endregion

		#region SwitchWeapon

		_subscriptions.Add(CommandsStreams.Main.Subscribe<SwitchWeapon>(OnSwitchWeapon));
		#endregion

		#region MoveToDistance

		_subscriptions.Add(CommandsStreams.Main.Subscribe<MoveToDistance>(OnMoveToDistance));
		#endregion

		#region SetTarget

		_subscriptions.Add(CommandsStreams.Main.Subscribe<SetTarget>(OnSetTarget));
		#endregion

		#region PrepareMoveToDistance

		_subscriptions.Add(CommandsStreams.Main.Subscribe<PrepareMoveToDistance>(OnPrepareMoveToDistance));
		#endregion

		#region UnitSuppression

		_subscriptions.Add(CommandsStreams.Main.Subscribe<UnitSuppression>(OnUnitSuppression));
		#endregion

		#region LaserOnEnterPoint

		_subscriptions.Add(CommandsStreams.Main.Subscribe<LaserOnEnterPoint>(OnLaserOnEnterPoint));
		#endregion

		#region Shield

		_subscriptions.Add(CommandsStreams.Main.Subscribe<ShieldStatus>(OnShieldStatus));
		#endregion

		#region Threat
		_subscriptions.Add(CommandsStreams.Main.Subscribe<Threat>(OnThreat));
		#endregion

		#region Melee

		_subscriptions.Add(CommandsStreams.Main.Subscribe<ExecuteMeleeAttack>(OnExecuteMeleeAttack));
		#endregion

		#region RunFinished

		_subscriptions.Add(CommandsStreams.Main.Subscribe<RunFinished>(OnRunFinished));
		#endregion

		#region Psyshot

		_subscriptions.Add(CommandsStreams.Main.Subscribe<ExecutePsyShot>(OnExecutePsyShot));
		#endregion

		#region UseSecondAbility

		_subscriptions.Add(CommandsStreams.Main.Subscribe<UseSecondAbility>(OnUseSecondAbility));
		#endregion

		#region FreezeShotCollidesShield

		_subscriptions.Add(CommandsStreams.Main.Subscribe<FreezeShotCollidesShield>(OnFreezeShotCollidesShield));
		#endregion

		#region Ressurection

		_subscriptions.Add(CommandsStreams.Main.Subscribe<Ressurection>(OnRessurection));
		#endregion

		#region PreDeathFreeze

		_subscriptions.Add(CommandsStreams.Main.Subscribe<PreDeathFreeze>(OnPreDeathFreeze));
		#endregion
		#region HealerHeal

		_subscriptions.Add(CommandsStreams.Main.Subscribe<HealerHeal>(OnHealerHeal));
		#endregion

		#region Wings

		_subscriptions.Add(CommandsStreams.Main.Subscribe<EnableWings>(OnEnableWings));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ExecuteWingsShot>(OnExecuteWingsShot));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<HideWingsShot>(OnHideWingsShot));
		#endregion
	}

	/// <summary>
	/// Uses the _myContentFxs field directly, not the lazy property. This relies on MyContentFxs
	/// having been read earlier so the field is already filled.
	/// </summary>
	private void OnHideWingsShot(HideWingsShot obj)
	{
		if (obj.MyId == Id)
		{
			_myContentFxs.KillWingAttackPreparingEffect();
		}
	}

	private void OnExecuteWingsShot(ExecuteWingsShot obj)
	{
		if (obj.MyId == Id)
		{
			_myContentFxs.KillWingAttackPreparingEffect();
			_myContentFxs.CastWingAttackEffect();
			SoundController.I.PlayWeaponSound(transform.position, "dominion_armor_fire");
			var wings = _view.Wings.GetComponent<Wings>();
			wings.AnimateOutro();
			Fsm.Fsm.Event("AnimateWingShieldOutro");
		}
	}

	/// <summary>
	/// Starts the wing intro on the Wings component and in the FSM, and casts the preparing effect.
	/// The effect is removed 0.4 s before obj.Time, but never sooner than 0.4 s: Time 1.5 removes
	/// it after 1.1 s, and Time 0.6 after 0.4 s.
	/// </summary>
	private void OnEnableWings(EnableWings obj)
	{
		if (obj.Id == Id)
		{
			var wings = _view.Wings.GetComponent<Wings>();
			wings.AnimateIntro();
			Fsm.Fsm.Event("AnimateWingShieldIntro");
			_myContentFxs.CastWingAttackPreparingEffect();
			var delay = Mathf.Max(0.4f, obj.Time - 0.4f);
			StartCoroutine(Utils.DoSecondsLater(this, delay, () => _myContentFxs.KillWingAttackPreparingEffect()));
		}
	}

	private void OnHealerHeal(HealerHeal obj)
	{
		if (obj.Id == Id)
		{
			_myContentFxs.CastHealerEffect();
		}
	}

	/// <summary>
	/// Acts only on the local player's unit and ignores the message contents. It needs BattleData
	/// to be loaded, because it reads PlayerUnit.
	/// </summary>
	private void OnPreDeathFreeze(PreDeathFreeze obj)
	{
		if (Id != ModelGame.I.BattleData.PlayerUnit.Id) return;
		BattleController.I.FxManager.NewFx("Effects/attack/expl_grenade/fx_grenade_expl_freeze", new FxParams(0, true), transform);
	}

	/// <summary>
	/// Brings the local player back after UnitDieHandler flagged it. It re-equips the model's
	/// in-battle weapon, re-enables the collider, reopens the shield when sitting and returns the
	/// FSM to idle. obj.Health is then added as a delta to the current health, which is normally 0
	/// after death.
	/// </summary>
	private void OnRessurection(Ressurection obj)
	{
        if (Id == ModelGame.I.BattleData.PlayerUnit.Id)
        {
            ValidateWeapon();
            if (gameObject.collider != null) gameObject.collider.enabled = true;

            if (Pose == ChangePose.PoseE.Sit) ShowHideShield(true);
            IsPlayerInRessurection = false;
            Fsm.Fsm.Event(LiteralAnimateIdle);
            ChangeHealth(obj.Health, false, false, false, null);
            BattleController.I.FxManager.NewFx("Effects/attack/expl_grenade/fx_grenade_expl_freeze", new FxParams(0, true), transform);
        }
	}

	/// <summary>
	/// Runs on the unit whose shield was hit, and only if it has a shield. It plays the shield's
	/// hit effect at a random child found by the "miss_shield_" name part, and the damage effect on
	/// the shield. Nothing plays if no such child exists.
	/// </summary>
	private void OnFreezeShotCollidesShield(FreezeShotCollidesShield obj)
	{
		if (Id != obj.EnemyId) return;
		if (_shield == null) return;

		var hitTransforms = Utils.FindChildsByNamePart(transform, "miss_shield_");
		if (hitTransforms.Count > 0)
		{
			var transf = hitTransforms[Random.Range(0, hitTransforms.Count)];

			var shieldComp = _shield.GetComponent<Shield>();
			BattleController.I.FxManager.NewFx(shieldComp.DamageHitEffect, null, transf);
			BattleController.I.FxManager.NewFx(shieldComp.DamageEffect, null, _shield.transform);
		}
	}

	/// <summary>
	/// Only the local player's unit handles abilities. Grenade launches a grenade controller from
	/// the muzzle of the tuple matching SecondWeaponParams; FreezeShot does the same with the
	/// machine-gun controller and SecondInBattleWeaponParams. If no tuple matches, the controller
	/// is created but Init is not called. The shoot animation plays whichever type is used.
	/// </summary>
	private void OnUseSecondAbility(UseSecondAbility obj)
	{
		if (Id == ModelGame.I.BattleData.PlayerUnit.Id)
		{
			switch (obj.Ability.Type)
			{
				case WeaponSecondAbility.TypeE.Grenade:
					MyContentFxs.CastShotgunAbility();
					var goSG = Utils.MakeGameObj("Gameplay/ShotgunGrenadeController");
					var shotgunController = goSG.GetComponentInChildren<ShotgunGrenadeController>();
					shotgunController.FlyDuration = obj.Ability.GrenadeFlyTime;

					var pair = WeaponTuples.FirstOrDefault(w => w.Item1 == Model.SecondWeaponParams);
					if (pair != null)
					{
						var wpnFire = pair.Item2.transform.FindChild(PointWpnFireName);
						SoundController.I.PlayWeaponSound(wpnFire.gameObject, "underbarrel_grenade_shot1");
						shotgunController.Init(wpnFire.position);
					}

					break;
				case WeaponSecondAbility.TypeE.FreezeShot:
					MyContentFxs.CastMachineGunAbility();

					var goMG = Utils.MakeGameObj("Gameplay/MachinegunGrenadeController");
					var mgController = goMG.GetComponentInChildren<ShotgunGrenadeController>();
					mgController.FlyDuration = obj.Ability.GrenadeFlyTime;

					var pair2 = WeaponTuples.FirstOrDefault(w => w.Item1 == Model.SecondInBattleWeaponParams);
					if (pair2 != null)
					{
						var wpnFire = pair2.Item2.transform.FindChild(PointWpnFireName);
						SoundController.I.PlayWeaponSound(gameObject, "stasis_shot");
						mgController.Init(wpnFire.position);
					}

					break;
			}

			Fsm.Fsm.Event(LiteralAnimateShoot);
		}
	}

	private void OnExecutePsyShot(ExecutePsyShot executePsyShot)
	{
		if(executePsyShot.MyId == Id)
		{
			SoundController.I.PlayGUISound("psy_strike",true );
			Fsm.Fsm.Event("AnimatePsyAttack");
		}
	}

	/// <summary>
	/// Runs when a bot finishes its run. Captains get the commander star. In PvP, units that show
	/// their rank get a rank icon built from the rank order plus one. All run effects, inactive
	/// ones included, are then switched off.
	/// </summary>
	private void OnRunFinished(RunFinished obj)
	{
		if (obj.UnitId != Id) return;
		if (Role != ModelUnit.RoleE.Bot) return;

		var botHpBar = Hud.HealthBar as BotHpBar;

		if (Model.InGroupType == UnitInGroup.TypeE.Capitan)
		{
			botHpBar.RankIcon.spriteName = "star_bot_commander";
			botHpBar.RankIcon.gameObject.SetActive(true);
		}
		else if (ModelGame.I.BattleData.IsPvP && Model.IsShowRankInBattle)
		{
			botHpBar.RankIcon.spriteName = Utils.F("rank_{0}", Model._rank.Order + 1);
			((Hud.HealthBar as BotHpBar).RankIcon).gameObject.SetActive(true);
		}

		var runFxs = GetComponentsInChildren<RunEffectController>( true );
		if( runFxs != null && runFxs.Length > 0 )
		{ 
			foreach( var runfx in runFxs )
				runfx.Enable( false );
		}
	}

	private void OnExecuteMeleeAttack(ExecuteMeleeAttack obj)
	{
		if (obj.MyId != Id) return;

		// A bot records its own crit bone, or its transform when there is none, as LastShotBotPos
		// before the melee animation starts.
		if (Role == ModelUnit.RoleE.Bot)
		{
			var bonePos = CritDamageBone;
			BattleController.I.LastShotBotPos = bonePos != null ? bonePos : transform;
		}

		Fsm.Fsm.Event("AnimateMelee");
		SoundController.I.PlayWeaponSound(gameObject, Model.MeleeWeapon);
		MyContentFxs.CastMeleeTrail();
	}

	/// <summary>
	/// Copies the model's threat sound into the FSM before firing AnimateThreat, so the FSM action
	/// reads the current sound name. Turning the threat off returns the unit to idle.
	/// </summary>
	private void OnThreat(Threat obj)
	{
		if(obj.UnitId == Id)
		{
			if( obj.On )
			{
				_threatSoundName.Value = Model.ThreatSoundName;
				Fsm.Fsm.Event("AnimateThreat");
			}
			else
			{
				Fsm.Fsm.Event(LiteralAnimateIdle);
			}
		}
	}

	private void OnShieldStatus(ShieldStatus obj)
	{
		if (obj.UnitId == Id)
		{
			ShowHideShield(obj.Show);
		}
	}

	/// <summary>
	/// Opens or closes the shield component and does nothing for shieldless units. Bots skip the
	/// appear and disappear sounds.
	/// </summary>
	private void ShowHideShield(bool show)
	{
		if (_shield == null) return;

		if (show)
		{
			_shield.GetComponent<Shield>().Open();
			if (Role != ModelUnit.RoleE.Bot)
			{
				SoundController.I.PlayBattleSound(gameObject, "shield_appear");
			}
		}
		else
		{
			_shield.GetComponent<Shield>().Close();
			if (Role != ModelUnit.RoleE.Bot)
			{
				SoundController.I.PlayBattleSound(gameObject, "shield_disappear");
			}
		}
	}

	/// <summary>
	/// Has no id filter: any unit whose _waitBullet is set reacts, and it clears the flag first. On
	/// a hit with health already at 0, it closes the shield when sitting; then the local player
	/// waits for resurrection, and any other unit goes through PreDeath.
	/// </summary>
	private void OnLaserOnEnterPoint(LaserOnEnterPoint obj)
	{
		if (_waitBullet)
		{
			_waitBullet = false;
			if (obj.IsMiss)
			{
				Hud.Miss(true);
			}
			else
			{
				if (Health <= 0) {
					if (Pose == ChangePose.PoseE.Sit)
					{
						ShowHideShield(false);
					}

					if (ModelGame.I.BattleData != null && Id == ModelGame.I.BattleData.PlayerUnit.Id)
					{
						IsPlayerInRessurection = true;
					}
					else
					{
						PreDeath();
					}
				}

				if (Role == ModelUnit.RoleE.Bot)
				{
					// On a bot, the laser sight is re-enabled with argument 2 after the headshot
					// lands.
					var sight = GetComponentInChildren<LaserSightController>();
					if (sight != null) sight.EnableLaserSight(2);
				}

				ValidateWeapon();

				Fsm.Fsm.Event("AnimateHeadshot");
			}
		}
	}

	/// <summary>
	/// Acts only for the local player's unit. If the shown Weapon differs from the model's
	/// CurrentInBattleWeaponParams, it switches to the model's weapon. No old weapon is passed, so
	/// the previous weapon object is not deactivated here.
	/// </summary>
	private void ValidateWeapon()
	{
		if (ModelGame.I.BattleData != null && ModelGame.I.BattleData.PlayerUnit.Id == Id)
		{
			var weapon = Model.CurrentInBattleWeaponParams;
			if (Weapon != weapon)
			{
				SwitchWeapon(null, weapon);
			}
		}
	}

	/// <summary>
	/// Removes the move-to-distance preparing effect when the unit comes under suppression. Ending
	/// the suppression does nothing.
	/// </summary>
	private void OnUnitSuppression(UnitSuppression obj)
	{
		if (obj.UnitId != Id)
		{
			return;
		}

		if (obj.IsUnderSuppression)
		{
			MyContentFxs.KillPrepareMoveToDistanceFx();
		}
	}

	private void OnPrepareMoveToDistance(PrepareMoveToDistance obj)
	{
		if (obj.UnitId != Id)
		{
			return;
		}

		MyContentFxs.CastPrepareMoveToDistance();
	}

	/// <summary>
	/// Searches the left side, then the right. _enemy stays null if neither side has the id, which
	/// stops Update from turning. _enemyId is not changed here, so the next shot may resolve the
	/// target again.
	/// </summary>
	private void OnSetTarget(SetTarget msg)
	{
		if (msg.UnitId != Id)
		{
			return;
		}

		_enemy = BattleController.I.Players[ArenaSideE.Left].Units.Find(x => x.Id == msg.TargetId);

		if (_enemy == null)
		{
			_enemy = BattleController.I.Players[ArenaSideE.Right].Units.Find(x => x.Id == msg.TargetId);
		}
	}

	/// <summary>
	/// Writes the run time and the destination slot into the FSM before firing AnimateRun, so the
	/// run action uses the new values. It then switches on the run effects, inactive ones included,
	/// and removes the preparing effect.
	/// </summary>
	private void OnMoveToDistance(MoveToDistance obj)
	{
		if (obj.UnitId != Id)
		{
			return;
		}

		_moveToDistanceTime.Value = obj.MoveTime;
		_moveToDistancePos.Value = SlotPositions[obj.Distance];
		Fsm.Fsm.Event("AnimateRun");

		var runFxs = GetComponentsInChildren<RunEffectController>( true );
		if( runFxs != null )
		{
			foreach( var runfx in runFxs )
				runfx.Enable( true );
		}

		MyContentFxs.KillPrepareMoveToDistanceFx();
	}

	/// <summary>
	/// Applies the swap that OnSwitchWeapon recorded, finds the muzzle points of the now active
	/// weapon, and then fires the second half of the weapon-change animation.
	/// </summary>
	internal void ChangeWeapon()
	{
		SwitchWeapon(_oldWeapon, _nextWeapon);
		_wpnFire = Utils.FindChildsByNamePart(transform, PointWpnFireName, false);

		Fsm.Fsm.Event("AnimateChangeWeaponOut");
	}

	/// <summary>
	/// Only player-role units handle swaps. The sound and the first half of the animation start
	/// here; the mesh and clip change waits for ChangeWeapon.
	/// </summary>
	private void OnSwitchWeapon(SwitchWeapon obj)
	{
		if (obj.UnitId != Id || _model.Role != ModelUnit.RoleE.Player)
		{
			return;
		}

		_oldWeapon = obj.OldWeapon;
		_nextWeapon = obj.NewWeapon;

		SoundController.I.PlayBattleSound(gameObject, "ChangeWeapon");
		Fsm.Fsm.Event("AnimateChangeWeaponIn");
	}

	/// <summary>
	/// Matches tuples by Prefab equality. It deactivates the old weapon and removes its clips from
	/// Root.animation, then adds the new weapon's missing clips and activates it. Removing first
	/// means a clip name the two weapons share ends up holding the new weapon's clip. newWeapon
	/// needs a matching tuple.
	/// </summary>
	private void SwitchWeapon(WeaponParams oldWeapon, WeaponParams newWeapon)
	{
		Tuple<WeaponParams, GameObject, List<AnimationClip>> oldWpnTuple = null;
		Tuple<WeaponParams, GameObject, List<AnimationClip>> newWpnTuple = null;

		foreach (var wpnTuple in WeaponTuples)
		{
			if (newWeapon.Prefab == wpnTuple.Item1.Prefab)
			{
				newWpnTuple = wpnTuple;
				break;
			}
		}

		if (oldWeapon != null)
		{
			foreach (var wpnTuple in WeaponTuples)
			{
				if (oldWeapon.Prefab == wpnTuple.Item1.Prefab)
				{
					oldWpnTuple = wpnTuple;
					break;
				}
			}
		}

		if (oldWpnTuple != null)
		{
			oldWpnTuple.Item2.SetActive(false);
			foreach (var oldClip in oldWpnTuple.Item3)
			{
				var clip = Root.animation.GetClip(oldClip.name);
				if (clip != null)
				{
					Root.animation.RemoveClip(oldClip.name);
				}
			}
		}

		foreach (var newClip in newWpnTuple.Item3)
		{
			var clip = Root.animation.GetClip(newClip.name);
			if (clip == null)
			{
				Root.animation.AddClip(newClip, newClip.name);
			}
		}

		newWpnTuple.Item2.SetActive(true);
		Weapon = newWeapon;
	}

	private void OnStopFullReload(StopFullReloadAmmo obj)
	{
		if (obj.UnitId != Id)
		{
			return;
		}

		Fsm.Fsm.Event(LiteralAnimateIdle);
	}

	/// <summary>
	/// Makes sure the right weapon is shown before the reload animation starts. Setting
	/// _startReloading lets ProcessReloadVoice drop the reload line once ammo is full again.
	/// </summary>
	private void OnStartFullReload(StartFullReload obj)
	{
		if (obj.UnitId != Id)
		{
			return;
		}

		ValidateWeapon();

		Fsm.Fsm.Event(LiteralAnimateReload);
		_startReloading = true;
		PlayVoice(SoundProfileEntry.EventE.Reload);
	}

	/// <summary>
	/// Sets up a blend from the current weight to 0 (StandUp) or 1 (Sit). If the last blend had
	/// finished, the timer restarts at 0. If a blend is still running, the timer keeps its value,
	/// so the new endpoints take over at the same elapsed time.
	/// </summary>
	private void OnChangePose(ChangePose obj)
	{
		if (obj.UnitId == Id)
		{
			switch (obj.Pose)
			{
				case ChangePose.PoseE.StandUp:
					Fsm.Fsm.Event("AnimateUp");
					_finishPoseWeight = 0;
					_startPoseWeight = _poseWeight.Value;

					break;
				case ChangePose.PoseE.Sit:
					Fsm.Fsm.Event("AnimateDown");
					_finishPoseWeight = 1;
					_startPoseWeight = _poseWeight.Value;

					break;
			}
			if (_timerPoseWeight >= _durationPoseWeight)
			{
				_timerPoseWeight = 0f;
			}
			else
			{
				_timerPoseWeight = Mathf.Min(_timerPoseWeight, _durationPoseWeight);
			}
		}
	}

	private void Update()
	{
		// Pose blend example: start 0, finish 1, duration 0.15 and timer 0.075 give a weight of
		// 0.5. When the timer passes the duration, the weight is set exactly to the finish value.
		if (_timerPoseWeight < _durationPoseWeight)
		{
			_poseWeight.Value = Mathf.Clamp01(Mathf.Lerp(_startPoseWeight, _finishPoseWeight, _timerPoseWeight / _durationPoseWeight));
			_timerPoseWeight += Time.deltaTime;
			if (_timerPoseWeight >= _durationPoseWeight)
			{
				_poseWeight.Value = _finishPoseWeight;
			}
		}
		// Rotates a fraction 20×deltaTime of the way towards facing the target each frame. Steps
		// of 0.11 degrees or less are not applied.
		if (_enemy != null)
		{
			var targetRot = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(_enemy.transform.position - transform.position), 20f * Time.deltaTime);

			var angle = Quaternion.Angle(targetRot, transform.rotation);
			if(Mathf.Abs(angle) > 0.11f)
			{
				transform.rotation = targetRot;
			}
		}
	}

	/// <summary>
	/// Handles a shot fired by this unit. It plays the muzzle fx, resolves the target and its
	/// impact fx, chooses the muzzle points, then hands the bullet to LaserShoot and stores the
	/// reported ammo.
	/// </summary>
	private void OnExecuteShot(ExecuteShot obj)
	{
		if (obj.MyId != Id)
		{
			return;
		}

		if (Role == ModelUnit.RoleE.Bot)
		{
			BattleController.I.LastShotBotPos = CritDamageBone;
		}

		var isHeadShotAnimation = obj.Type == ExecuteShot.TypeE.Headshot || obj.Type == ExecuteShot.TypeE.BotHeadshot;

		#region Set prefab and apply name arrays

		GameObject prefab = null;
		string[] bonesName = null;
		var delay = 0.0f;

		// A supershot uses ContentFxs' supershot fx, positions and delay, and plays its sound
		// after that delay. Any other shot asks ContentFxs for the muzzle fx matching the weapon
		// type, the damage type and the FSM's current sit or stand shoot animation.
		if (obj.Type == ExecuteShot.TypeE.Supershot)
		{
			_superShotSoundName.Value = Model.SuperShotSoundName;
			Fsm.Fsm.Event("AnimateSuperShot");
			prefab = MyContentFxs.SuperShot.Fx;
			bonesName = MyContentFxs.SuperShot.Positions;
			delay = MyContentFxs.SuperShotDelay;

			if (delay > 0)
			{
				Utils.StartDelayedCoroutine(this, delay, () => 
				{
					SoundController.I.PlayWeaponSound(transform.position, Model.SuperShotSoundName);
				});
			}
			else
			{
				SoundController.I.PlayWeaponSound(transform.position, Model.SuperShotSoundName);
			}
		}
		else
		{
			Fsm.Fsm.Event(LiteralAnimateShoot);

			var shootAnim = Pose == ChangePose.PoseE.Sit ? _shootSitAnim.Value : _shootStandAnim.Value;
			MyContentFxs.GetShootFxPrefab(Weapon.Type, obj.DamageType, shootAnim, out bonesName, out prefab, out delay);
		}

		// The prefab is copied into newPrefab because prefab is reassigned below for the impact
		// fx, and the delayed lambda would otherwise see that later value.
		if (bonesName != null && prefab != null)
		{
			if (delay > 0)
			{
				var newPrefab = prefab;
				Utils.StartDelayedCoroutine(this, delay, () =>
				{
					CreateFxs(bonesName, newPrefab);
				});
			}
			else
			{
				CreateFxs(bonesName, prefab);
			}
		}

		#endregion

		// Resolves the target again when none is cached or the shot names a different enemy. If
		// neither side has that id, the shot is logged and abandoned; by then the muzzle fx have
		// started, but ammo has not been updated.
		if (_enemy == null || _enemyId != obj.EnemyId)
		{
			_enemy = BattleController.I.Players[ArenaSideE.Left].Units.Find(x => x.Id == obj.EnemyId);

			if (_enemy == null)
			{
				_enemy = BattleController.I.Players[ArenaSideE.Right].Units.Find(x => x.Id == obj.EnemyId);
			}

			if (_enemy == null)
			{
				Utils.LogForce("[WARNING] UnitController.OnExecuteShot >>> Can't find Enemy with id " + obj.EnemyId);
				return;
			}

			_enemyId = obj.EnemyId;
		}

		// The value passed to LaserShoot as melee is true whenever the target's distance is
		// anything other than Near.
		var melee = _enemy._model.Distance != MoveToDistance.DistanceE.Near;

		// A non-bot shooter records the target's crit bone, or the target's transform, as
		// LastShotBotPos.
		if (Role != ModelUnit.RoleE.Bot)
		{
			var bonePos = _enemy.CritDamageBone;
			BattleController.I.LastShotBotPos = bonePos != null ? bonePos : _enemy.transform;
		}

		string boneName = null;
		prefab = null;

		if (obj.Type == ExecuteShot.TypeE.Supershot)
		{
			// Takes the target's supershot damage entry for this damage type, falling back to the
			// Normal entry. The fx goes to the first listed position, or to the "bones" child when
			// the list is empty or that name is blank.
			var effect = _enemy._myContentFxs.SuperShotDamages.FirstOrDefault(d => d.DamageType == ContentFxs.GetDamageType(obj.DamageType)) ??
				_enemy._myContentFxs.SuperShotDamages.FirstOrDefault(d => d.DamageType == ContentFxs.DamageTypeE.Normal);
			if (effect != null)
			{
				prefab = effect.Fx;
				if (effect.Positions.Length == 0)
				{
					boneName = "bones";
				}
				else
				{
					boneName = effect.Positions[0];
					if (string.IsNullOrEmpty(boneName))
					{
						boneName = "bones";
					}
				}
			}
		}
		else
		{
			_enemy.MyContentFxs.GetDamageFxPrefab(obj.Target.Model.Role, obj.AttackWeapon, obj.DamageType, obj.IsCrit, isHeadShotAnimation, out boneName, out prefab);
		}

		if (_wpnFire == null)
		{
			_wpnFire = new List<Transform>();
		}

		// Muzzle points come from the explicit bone names when the fx lookup returned any; names
		// that match no child are skipped. Otherwise they come from children found by the
		// "wpn_fire" name.
		if (bonesName != null && bonesName.Length > 0)
		{
			_wpnFire.Clear();
			for (var i = 0; i < bonesName.Length; ++i)
			{
				var temp = Utils.FindChildByName(transform, bonesName[i]);
				if (temp != null) _wpnFire.Add(temp);
			}
		}
		else
		{
			_wpnFire = Utils.FindChildsByNamePart(transform, PointWpnFireName, false);
		}

		// The ground explosion prefab is loaded from Resources once and kept for later shots.
		if (_groundFxPrefab == null)
		{
			_groundFxPrefab = (GameObject)Resources.Load("Effects/ground/fx_ground_exp");
		}

		if (obj.Type == ExecuteShot.TypeE.Headshot || obj.Type == ExecuteShot.TypeE.BotHeadshot)
		{
			// Headshot types mark the target so that its OnLaserOnEnterPoint plays the headshot
			// reaction when this bullet arrives.
			_enemy._waitBullet = true;
		}

		if (_wpnFire != null)
		{
			var damageType = ContentFxs.GetDamageType(obj.DamageType);
			// Tints the laser by damage type. Any other type keeps the previous colour, which
			// starts as opaque red from PrepareForBattle.
			switch (damageType)
			{
				case ContentFxs.DamageTypeE.Chemical:
					_ls.Color = new Color32(8, 100, 0, 100);
					break;
				case ContentFxs.DamageTypeE.Energy:
					_ls.Color = new Color32(19, 19, 200, 120);
					break;
				case ContentFxs.DamageTypeE.Fire:
					_ls.Color = new Color32(90, 60, 0, 100);
					break;
				case ContentFxs.DamageTypeE.Normal:
					_ls.Color = new Color32(90, 60, 0, 100);
					break;
				default:
					break;
			}

			// Flight-time factor derived from both units' distances. It is forced to 0 for
			// supershots, and for right-side targets unless the shot type is Headshot.
			var flyTimeK = MoveToDistanceExt.FlyTimeK( _enemy.Model.Distance, _model.Distance );
			if( ( _enemy.Model.Side == ArenaSideE.Right && obj.Type != ExecuteShot.TypeE.Headshot ) || obj.Type == ExecuteShot.TypeE.Supershot )
				flyTimeK = 0;

			// The shield takes the hit only when it exists, is active, and the target is sitting.
			var hitShield = _enemy._shield != null && _enemy._shield.activeSelf && _enemy.Pose == ChangePose.PoseE.Sit;

			var target = _enemy.transform;
			if (obj.Type == ExecuteShot.TypeE.Lasershot)
			{
				// Lasershot aims at the sight's target. LaserSightController is added in
				// PrepareForBattle only for bots whose weapon can make sniper shots.
				var sight = gameObject.GetComponent<LaserSightController>();
				target = sight.Target;
			}

			// A supershot fires no bullet: its impact fx is spawned on the target after the muzzle
			// delay. A shield hit passes the shield's effects and transform to LaserShoot instead
			// of the body impact prefab.
			if (obj.Type == ExecuteShot.TypeE.Supershot)
			{
				var supershotPrefab = prefab;
				Utils.StartDelayedCoroutine(this, delay, () =>
				{
					_enemy.CreateFxs(new string[] { boneName }, supershotPrefab);
				});
			}
			else if (hitShield && !obj.IsMiss && !isHeadShotAnimation && obj.Type != ExecuteShot.TypeE.Supershot)
			{
				var shieldComp = _enemy._shield.GetComponent<Shield>();
				_ls.Shoot(_enemy, _wpnFire, target, null, shieldComp.DamageEffect, shieldComp.DamageHitEffect, _enemy._shield.transform, _groundFxPrefab, obj.IsMiss, obj.IsCrit, melee, obj.Type, flyTimeK, hitShield);
			}
			else
			{
				_ls.Shoot(_enemy, _wpnFire, target, prefab, null, null, null, _groundFxPrefab, obj.IsMiss, obj.IsCrit, melee, obj.Type, flyTimeK, hitShield);
			}
		}

		Ammo = obj.Ammo;

		ProcessReloadVoice();
	}

	/// <summary>
	/// FreezeShot plays the machine-gun ability damage fx. TimeK goes into the FSM's TimeScale,
	/// which the animation reads.
	/// </summary>
	private void UnitTimeChangeHandler(UnitTimeChange msg)
	{
		if (msg.UnitId != Id)
		{
			return;
		}

		if (msg.FreezeShot)
		{
			MyContentFxs.CastMachineGunAbilityDamage();
		}

		_timeScale.Value = msg.TimeK;
	}

	public void AnimateVictoryAndIdleInventory()
	{
		Fsm.Fsm.Event(LiteralAnimateVictoryAndIdleInventory);
	}

	public void AnimateIdleInventory()
	{
		Fsm.Fsm.Event(LiteralAnimateIdleInventory);
	}

	public void AnimateIdle()
	{
		Fsm.Fsm.Event(LiteralAnimateIdle);
	}

	public void AnimateReload()
	{
		Fsm.Fsm.Event(LiteralAnimateReload);
	}

	/// <summary>
	/// Has no id filter. On a loss, right-side units play victory. Every unit that receives the
	/// message hides its HUD and resets its shader state. A player still waiting for resurrection
	/// is finished with PreDeath.
	/// </summary>
	private void FinishBattleHandler(FinishBattle obj)
	{
		if (obj.IsWin)
		{
		}
		else if (Owner != null && Owner.ArenaSide == ArenaSideE.Right)
		{
		    Fsm.Fsm.Event(LiteralAnimateVictory);
		}

		if (Hud != null && Hud.gameObject != null)
		{
            Hud.gameObject.SetActive(false);//убрал хп
		}

		var component = GetComponent<UnitShaderController>();
		component.Reset();

		if (IsPlayerInRessurection)
		{
			PreDeath();
		}
    }

	/// <summary>
	/// Only the shooter reacts, with a kill voice line, which PlayVoice restricts to left-side
	/// units.
	/// </summary>
	private void KillEnemyHandler(KillEnemy msg)
	{
		if(msg.MyId != Id) return;
		PlayVoice(SoundProfileEntry.EventE.KillEnemy);
	}

	/// <summary>
	/// Does something only while a reload is in progress. When ammo reaches MaxAmmo, the reload
	/// ends and its queued voice line is removed. With MaxAmmo 30, SetAmmo 30 clears it, while
	/// SetAmmo 12 leaves it queued.
	/// </summary>
	private void ProcessReloadVoice()
	{
		if( !_startReloading && Ammo == 0 )
			return;

		if (_startReloading && Ammo == MaxAmmo)
		{
			_startReloading = false;
			RemoveQueuedVoice(SoundProfileEntry.EventE.Reload);
			return;
		}
	}

	private void SetAmmoHandler(SetAmmo obj)
	{
		if (obj.UnitId != Id)
		{
			return;
		}

		Ammo = obj.Ammo;

		ProcessReloadVoice();
    }

	/// <summary>
	/// Only starts the reload animation; ammo itself changes through SetAmmoHandler.
	/// </summary>
	private void ReloadAmmoHandler(ReloadAmmo obj)
	{
		if (obj.UnitId != Id)
		{
			return;
		}

		Fsm.Fsm.Event(LiteralAnimateReload);
	}

	public bool IsPlayerInRessurection { get; private set; }

	/// <summary>
	/// A psy-shot death hides the unit at once. If the shot grants health, it heals the local
	/// player's left-side unit and shows the gain on this unit's HUD. Any other death plays the
	/// normal death effect. The local player is only flagged for resurrection, others go through
	/// PreDeath, and the collider is disabled until OnRessurection re-enables it.
	/// </summary>
	private void UnitDieHandler(UnitDie obj)
	{
		if (obj.MyId != Id)
		{
			return;
		}

		if (Pose == ChangePose.PoseE.Sit)
		{
			ShowHideShield(false);
		}


		if (obj.DeathReason == UnitDeathReasonE.PsyShot)
		{
			MyContentFxs.CastPsyDeath();
			gameObject.SetActive(false);

			if (obj.PsyshotAddHealth > 0)
			{
				var playerUnit = BattleController.I.Players[ArenaSideE.Left].Units.FirstOrDefault(u => u.Id == ModelGame.I.BattleData.PlayerUnit.Id);
				playerUnit.Heal(obj.PsyshotAddHealth);

				Hud.SetHealth(0, _model.Health.CurrentValue, obj.PsyshotAddHealth, true, false, false, null);

				SoundController.I.PlayWeaponSound(playerUnit.gameObject, "grenade_heal");
				SoundController.I.PlayWeaponSound(gameObject, "psy_fatality");
			}
		}
		else
		{
			MyContentFxs.CastDeathEffect();
		}
		if (Id == ModelGame.I.BattleData.PlayerUnit.Id)
		{
			IsPlayerInRessurection = true;
		}
		else
		{
			PreDeath();
		}

		Fsm.Fsm.Event(LiteralAnimateDeath);

		if (gameObject.collider != null) gameObject.collider.enabled = false;
	}

	/// <summary>
	/// Teardown for a unit leaving the fight. If no other living, active right-side captain
	/// remains, the captain buff is removed from all living, active right-side units. It hides the
	/// HUD, removes the ally widget and closes the shield. It drops all of this unit's queued voice
	/// lines (EventE.None matches every type), plays the death sound, and disposes the
	/// subscriptions so later commands are ignored.
	/// </summary>
	private void PreDeath()
	{
		MyContentFxs.KillPrepareMoveToDistanceFx();

		if (Model.InGroupType == UnitInGroup.TypeE.Capitan)
		{
			var otherCapInBattle = BattleController.I.Players[ArenaSideE.Right].Units.Any(
				u => u.Model.IsActiveInBattle && !u.Model.IsDead && u.Model.InGroupType == UnitInGroup.TypeE.Capitan && u.Id != Id);
			if (!otherCapInBattle)
			{
				foreach (var unit in BattleController.I.Players[ArenaSideE.Right].Units)
				{
					if (unit.Model.IsActiveInBattle && !unit.Model.IsDead)
					{
						unit._myContentFxs.KillCapitanBuffEffect();
					}
				}
			}
		}

		Hud.gameObject.SetActive(false);

		if (Role == ModelUnit.RoleE.Ally && _minHpIndicator != null)
		{
			Destroy(_minHpIndicator);
		}

		if (_shield != null && _shield.activeSelf)
		{
			_shield.GetComponent<Shield>().Close();
		}

		RemoveQueuedVoice(SoundProfileEntry.EventE.None);

		if (Utils.IsNonEmpty(Params.SoundOfDeath))
		{
			SoundController.I.PlayBattleSound(gameObject, Params.SoundOfDeath);
		}

		_subscriptions.Dispose();
	}

	/// <summary>
	/// The damaged unit (EnemyId) shows a block, damage or miss. The isPlayer flag passed on is
	/// whether the local player fired. The attacker (MyId) voices a crit line separately at the
	/// end.
	/// </summary>
	private void ShowAttackDamageHandler(ShowAttackDamage msg)
	{
		if (msg.EnemyId == Id)
		{
			if (msg.ShowBlock)
			{
				Hud.Block(ModelGame.I.BattleData.PlayerUnit.Id == msg.MyId);
				MyContentFxs.CastBlockDamage();
			}
			else if (msg.Damage > 0)
			{
				if (msg.IsDotDamage)
				{
					CastDotDamageEffect(msg.DamageType);
				}

				if (msg.IsPsyShot)
				{
					// Psy damage goes straight to Damage with isCrit set to true, skipping the
					// weapon damage path.
					Damage(msg.Damage, ModelGame.I.BattleData.PlayerUnit.Id == msg.MyId, true, false, null);
					MyContentFxs.CastPsyDamage();
				}
				else
				{
					DamageShoot(msg.Damage, msg.EnemyHealth, msg.AttackWeapon, msg.DamageType, ModelGame.I.BattleData.PlayerUnit.Id == msg.MyId, msg.IsCrit, msg.IsDotDamage, msg.IsMainDamage);
				}
			}
			else
			{
				// Zero damage without a block counts as a miss; its fx is looked up with this
				// unit's own Weapon type.
				MissFx(Weapon.Type, msg.DamageType);
			}

			// With SoundNearDeadPercent 25 and MaxHealth 200, health 49 gives 0.245 and queues the
			// near-death line once; health 50 gives 0.25, which is not below the limit, so a
			// queued line is removed.
			var nearDeath = Health / (float)MaxHealth < ModelGame.I.ServerData.SettingsBattle.SoundNearDeadPercent / 100f;
			if (!_nearDeath && nearDeath != false)
			{
				_nearDeath = true;
				PlayVoice(SoundProfileEntry.EventE.NearDeath);
			}
			else if (_nearDeath && !nearDeath)
			{
				_nearDeath = false;
				RemoveQueuedVoice(SoundProfileEntry.EventE.NearDeath);
			}

			if (msg.IsMeleeAttack && msg.MeleeWeapon != null)
			{
				SoundController.I.PlayBattleSound(gameObject, "Melee_damage");
				MyContentFxs.CastMeleeDamage();
			}
		}

		if (msg.MyId == Id && msg.IsCrit)
		{
			PlayVoice(SoundProfileEntry.EventE.Crit);
		}
	}

	/// <summary>
	/// Only the two listed damage-type strings have a damage-over-time effect; any other string
	/// plays nothing.
	/// </summary>
	private void CastDotDamageEffect(string damageType)
	{
		switch (damageType)
		{
			case "DamTypeChemical" :
				_myContentFxs.CastDotCorrosionDamage();
				break;
			case "DamageTypeCombastion":
				_myContentFxs.CastDotCombastionDamage();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Spawns one fx per bone name at that child's world position and rotation, and gives
	/// AnimationFx the current weapon item for its sound. Local scale is divided by the model
	/// scale, for example halved at scale 2; this step is skipped when the scale is 0.
	/// </summary>
	private void CreateFxs(string[] bonesName, GameObject fxPrefab)
	{
		for (var i = 0; i < bonesName.Length; ++i)
		{
			var bone = Utils.FindChildByName(transform, bonesName[i]);
			var go = BattleController.I.FxManager.NewFx(fxPrefab);

			go.transform.position = bone.position;

			go.transform.rotation = bone.rotation;

			var animationFx = go.GetComponentInChildren<AnimationFx>();

			if (animationFx)
			{
				animationFx.SoundItem = Weapon.Item;
			}

			if( _model.Scale != 0 )
				go.transform.localScale /= _model.Scale;
		}
	}

	/// <summary>
	/// Pairs with OnEnable: disposing here removes every subscription, so a disabled unit handles
	/// no commands.
	/// </summary>
	private void OnDisable()
	{
		_subscriptions.Dispose();
	}

	#endregion

	#region Methods

	/// <summary>
	/// Needs _model and Owner to be set first, because Role reads the model. Builds the HUD and
	/// copies health and ammo from the unit info. For the player, it also adds a reload indicator
	/// and queues a swap to the current in-battle weapon.
	/// </summary>
	private void PrivateInit(PlayerController owner, BattleUnitInfo unitInfo, ModelUnit unit)
	{
		# region SetHpBar

		var prefabGo = new GameObject();
		Hud = prefabGo.AddComponent<UnitHUD2>();

		// The HUD is parented under the UI object named "UnitHUD(Clone)" and reset to identity
		// position, rotation and scale.
		var targetGo = Utils.FindChildByName(GUIController.I.UIRoot.transform, "UnitHUD(Clone)", true).gameObject;
		Hud.transform.parent = targetGo.transform;
		Hud.transform.localPosition = Vector3.zero;
		Hud.transform.localRotation = Quaternion.identity;
		Hud.transform.localScale = Vector3.one;

		Hud.DamageLabelTarget = DamageFxPivot;
		Hud.DamageLabelPrefab = DamageLabelPrefab;
		Hud.HpBarPivot = HpBarPivot;
		Hud.Init(this);

		if (Role == ModelUnit.RoleE.Bot)
		{
			(Hud.HealthBar as BotHpBar).RankIcon.gameObject.SetActive(false);
		}

		Health = unitInfo.Unit.Health.CurrentValue;
		MaxHealth = unitInfo.Unit.MaxHealth.CurrentValue;
		// Ammo starts full at the current weapon's MaxAmmo, and MaxAmmo takes that same value.
		Ammo = unitInfo.Unit.CurrentWeaponParams.MaxAmmo;
		MaxAmmo = Ammo;

		// The HUD gets health as a 0–1 fraction plus the absolute value. A delta of 0 means
		// nothing is shown as a change.
		Hud.SetHealth(Health/ (float)MaxHealth, Health, 0, false, Role == ModelUnit.RoleE.Player, false, null);

		// Bots and allies get a trigger capsule with radius 0.7 and height 2, centred one unit up.
		// An existing capsule is reused.
		if (Role == ModelUnit.RoleE.Bot || Role == ModelUnit.RoleE.Ally)
		{
			var collider = gameObject.GetComponent<CapsuleCollider>();
			if (collider == null)
			{
				collider = gameObject.AddComponent<CapsuleCollider>();
			}
			collider.radius = 0.7f;
			collider.height = 2;
			collider.center = new Vector3( 0, 1, 0 );
			collider.isTrigger = true;
		}
		#endregion

		if (_model.Role == ModelUnit.RoleE.Player)
		{
			var lagIndPref = (GameObject) Resources.Load("GUI/Battle/ReloadIndicator");
			var goLagInd = Utils.MakeGameObj(lagIndPref, null, string.Empty, true);
			goLagInd.transform.parent = targetGo.transform;
			goLagInd.transform.localPosition = default(Vector3);
			goLagInd.transform.localScale = Vector3.one;

			var lagInd = goLagInd.GetComponent<ReloadIndicatorController>();
			lagInd.Unit = this;

			// No old weapon is recorded, so the queued swap only activates the current weapon and
			// adds its clips.
			_oldWeapon = null;
			_nextWeapon = _model.CurrentInBattleWeaponParams;
		}

		_nearDeath = false;
		_startReloading = false;

		_finishPoseWeight = 0;
		_startPoseWeight = 0;
		// Setting the timer to the full duration keeps Update from blending until the next pose
		// change.
		_timerPoseWeight = _durationPoseWeight;

		#region ApplyShader

		var component = GetComponent<UnitShaderController>();
		component.Init(this);
		#endregion
	}

	/// <summary>
	/// _model is assigned before PrivateInit runs, because PrivateInit reads Role and the model's
	/// weapon from it.
	/// </summary>
	internal void Init(PlayerController owner, BattleUnitInfo unitInfo, ModelUnit unit)
	{
		Owner = owner;
		Id = unitInfo.Unit.InBattleId;
		_model = unit;
		Weapon = _model.CurrentInBattleWeaponParams;
		PrivateInit(owner, unitInfo, unit);
	}

	/// <summary>
	/// Without battle data, the unit is treated as having no shield and no wings.
	/// </summary>
	public void InitModelOnly(ModelUnit model, bool useAsyncLoad = false, Action action = null)
	{
		_model = model;

		InitModelOnly(model.Model, model.Scale, model.Parts, model.CurrentWeaponParams, model._unitBattleData != null ? model._unitBattleData.IsHaveShield : false, model._unitBattleData != null ? model._unitBattleData.IsHasWings : false, useAsyncLoad, action);
	}

	public void InitModelOnly(string model, float scale, string[] parts, WeaponParams weaponParams, bool hasShield, bool hasWings, bool useAsyncLoad = false, Action action = null)
	{
		InitModelOnly(model, scale, parts, new[] { weaponParams }, hasShield, hasWings, useAsyncLoad, action);
	}
	/// <summary>
	/// With async loading, the view arrives in a callback. If this component was destroyed in the
	/// meantime, Unity's null check returns early and the action is skipped. The synchronous path
	/// does not call action.
	/// </summary>
	public void InitModelOnly(string model, float scale, string[] parts, WeaponParams[] weaponParams, bool hasShield, bool hasWings, bool useAsyncLoad = false, System.Action action = null)
	{
		if (useAsyncLoad)
		{
			UnitViewCache.I.GetUnitViewAsync(model, scale, parts, weaponParams, hasShield, hasWings, (UnitView uv) =>
			{
				if (this == null) return;
				SetUnitView(uv);
				if (action != null)
				{
					action();
				}
			});
		}
		else
		{
			var unitView = UnitViewCache.I.GetUnitView(model, scale, parts, weaponParams, hasShield, hasWings);
			SetUnitView(unitView);
		}
	}

	/// <summary>
	/// Replaces any previous view by destroying its GameObject. The new view is parented at the
	/// local origin with its own uniform scale and activated. One weapon's clips are then added and
	/// FSM variables are bound by name; those names must exist in the view's FSM.
	/// </summary>
	private void SetUnitView(UnitView unitView)
	{
		if (this == null) return;

		var lightProbesExtender = GetComponent<UnitLightProbesExtender>();
		if (lightProbesExtender) {
			lightProbesExtender.Clean ();
		}

		if (_view != null)
		{
			Destroy(_view.gameObject);
		}

		_view = unitView;

		Root = unitView.Root;
		unitView.transform.parent = transform;
		unitView.transform.localPosition = default(Vector3);
		unitView.transform.localScale = new Vector3(unitView.Scale, unitView.Scale, unitView.Scale);
		unitView.transform.localRotation = Quaternion.identity;
		unitView.gameObject.SetActive(true);
		
		WeaponTuples = _view.WeaponTuples;
		// Clips come from the first tuple. When there are several tuples and a model is set, they
		// come from the tuple matching the model's current in-battle weapon instead.
		var pair = WeaponTuples[0];
		if (WeaponTuples.Count > 1 && _model != null)
		{
			pair = WeaponTuples.FirstOrDefault(wt => wt.Item1 == _model.CurrentInBattleWeaponParams);
		}

		foreach (var clip in pair.Item3)
		{
			Root.animation.AddClip(clip, clip.name);
		}

		var component = GetComponent<UnitShaderController>();
		component.Init(this);

		Fsm = _view.Fsm;

		_animationRoot = Fsm.FsmVariables.GetFsmGameObject("AnimationRoot");
		_poseWeight = Fsm.FsmVariables.GetFsmFloat("Sit01");
		_moveToDistancePos = Fsm.FsmVariables.GetFsmVector3( "MoveToDistancePos" );
		_moveToDistanceTime = Fsm.FsmVariables.GetFsmFloat( "MoveToDistanceTime" );
		_timeScale = Fsm.FsmVariables.GetFsmFloat("TimeScale");
		_isPlayer = Fsm.FsmVariables.GetFsmBool("IsPlayer");
		_shootStandAnim = Fsm.FsmVariables.GetFsmString("ShootStandAnim");
		_shootSitAnim = Fsm.FsmVariables.GetFsmString("ShootSitAnim");
		_threatSoundName = Fsm.FsmVariables.GetFsmString("ThreatSound");
		_superShotSoundName = Fsm.FsmVariables.GetFsmString("SuperShotSoundName");

		// IsPlayer is only written when a model exists; views shown without a model leave the
		// FSM's default.
		if (_model != null)
		{
			_isPlayer.Value = _model.Role == ModelUnit.RoleE.Player;
		}

		_poseWeight.Value = 0;
		_animationRoot.Value = Root;

		// Idle starts only while battle data exists; outside a battle the FSM is left in its
		// current state.
		if (ModelGame.I.BattleData != null)
		{
			Fsm.Fsm.Event(LiteralAnimateIdle);
		}
	}

	/// <summary>
	/// Prefers an AnimationSet component for the weapon type. Otherwise it builds a fixed list of
	/// clip resource paths from the model name, with armed types also using the weapon type as a
	/// folder and suffix. MachineGun adds two extra shoot clips. Any other weapon type returns an
	/// empty list.
	/// </summary>
	private List<string> GetAnimationSet(GameObject root, WeaponE weaponType, string model)
	{
		var animationSets = root.GetComponentsInChildren<AnimationSet>(true);
		var animSet = animationSets.FirstOrDefault(s => s.WeaponType == weaponType);
		if (animSet != null)
		{
			return animSet.GetAnimationList();
		}

		var res = new List<string>();

		switch (weaponType)
		{
			case WeaponE.None:
				res.Add(Utils.F("Characters/{0}/Animations/{0}@damage_sit", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@damage_stand", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@death", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@down", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@idle_sit", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@idle_stand", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@idle_inv", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@reload_sit", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@reload_stand", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@run", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@shoot_sit", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@shoot_stand", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@throw_sit", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@throw_stand", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@up", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@victory", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@change_sit_in", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@change_sit_out", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@change_stand_in", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@change_stand_out", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@damage_force_down", model));
				res.Add(Utils.F("Characters/{0}/Animations/{0}@damage_force_up", model));
				break;

			case WeaponE.Pistol:
			case WeaponE.Shotgun:
			case WeaponE.Heavygun:
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@damage_sit", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@damage_stand", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@death", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@down", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@idle_sit", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@idle_stand", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@idle_inv", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@reload_sit", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@reload_stand", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@run", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@shoot_sit", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@shoot_stand", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@throw_sit", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@throw_stand", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@up", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@victory", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@change_sit_in", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@change_sit_out", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@change_stand_in", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@change_stand_out", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@damage_force_down", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@damage_force_up", model, weaponType));
				break;

			case WeaponE.MachineGun:
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@damage_sit", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@damage_stand", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@death", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@down", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@idle_sit", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@idle_stand", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@idle_inv", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@reload_sit", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@reload_stand", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@run", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@shoot_sit", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@shoot_stand", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@shoot_sit2", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@shoot_stand2", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@throw_sit", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@throw_stand", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@up", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@victory", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@change_sit_in", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@change_sit_out", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@change_stand_in", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@change_stand_out", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@damage_force_down", model, weaponType));
				res.Add(Utils.F("Characters/{0}/Animations/{1}/{0}_{1}@damage_force_up", model, weaponType));
				break;
		}

		return res;
	}

	/// <summary>
	/// Rebuilds a skinned mesh on the skeleton under rootObj. A new child gets the same mesh and
	/// materials, and each bone is mapped by name to the matching child of rootObj. Renderers whose
	/// names start with "Worm" update while off-screen. The light probe anchor is mapped by name,
	/// or is rootObj when the source has none.
	/// </summary>
	private void ProcessBonedObject(SkinnedMeshRenderer thisRenderer, GameObject rootObj)
	{
		if (rootObj == null)
			return;
		var new_gameObject = new GameObject(thisRenderer.gameObject.name);
		new_gameObject.transform.parent = rootObj.transform;

		var new_skinnedMeshRenderer = new_gameObject.AddComponent<SkinnedMeshRenderer>();
		if (new_gameObject.name.StartsWith("Worm"))
		{
			new_skinnedMeshRenderer.updateWhenOffscreen = true;
		}

		var boneArr = new Transform[thisRenderer.bones.Length];

		for (var i = 0; i < thisRenderer.bones.Length; i++)
		{
			boneArr[i] = Utils.FindChildByName(rootObj.transform, thisRenderer.bones[i].name);
		}

		new_skinnedMeshRenderer.bones = boneArr;
		new_skinnedMeshRenderer.sharedMesh = thisRenderer.sharedMesh;
		new_skinnedMeshRenderer.sharedMaterials = thisRenderer.sharedMaterials;

		if (thisRenderer.lightProbeAnchor != null) {
			new_skinnedMeshRenderer.lightProbeAnchor = Utils.FindChildByName (rootObj.transform, thisRenderer.lightProbeAnchor.name);
		}
		else {
			new_skinnedMeshRenderer.lightProbeAnchor = rootObj.transform;
		}
	}

	public UnityEngine.Transform CritDamageBone { get { return _critDamageBone; } }

	public List<Transform> ShieldHits { get { return _shieldHits; } }

	public List<Transform> ShieldMises { get { return _shieldMises; } }

	/// <summary>
	/// Picks where a bullet lands. A miss goes to a random shield miss point when useShield is set
	/// and any exist, otherwise to a random ContentFxs miss point. Crits and headshots go to the
	/// crit bone. Other hits use shield hit points when hitShield is set and any exist, otherwise
	/// body hit points. An empty ContentFxs list is logged, and fireTo is returned.
	/// </summary>
	public Transform GetRandomBone(Transform fireTo, bool hitShield, bool isMiss, bool isCrit, ExecuteShot.TypeE type, bool useShield)
	{
		if (isMiss)
		{
			if(useShield && ShieldMises.Count > 0)
			{
				return ShieldMises[Random.Range(0, ShieldMises.Count)];
			}
			else if (MyContentFxs.MissTransforms.Length == 0) 
			{
				Utils.LogForce("[CONTENT ERROR]", "MyContentxFxs.MissTransforms.Length == 0", name);
				return fireTo;
			}
			return MyContentFxs.MissTransforms[Random.Range(0, MyContentFxs.MissTransforms.Length)];
		}
	
		if (isCrit || type == ExecuteShot.TypeE.Headshot || type == ExecuteShot.TypeE.BotHeadshot)
		{
			return CritDamageBone;
		}
       
        if(hitShield && ShieldHits.Count > 0)
		{
			return ShieldHits[Random.Range(0, ShieldHits.Count)];
		}
		else if (MyContentFxs.HitTransforms.Length == 0)
		{
			Utils.LogForce("[CONTENT ERROR]", "MyContentxFxs.HitTransforms.Length == 0", name);
			return fireTo;
		}
		return MyContentFxs.HitTransforms[Random.Range(0, MyContentFxs.HitTransforms.Length)];
	}

	/// <summary>
	/// Loads the view for battle. The player gets its current and second weapon outside a battle,
	/// or its whole battle weapon array during one; other roles get only their current weapon.
	/// _unitBattleData must be set.
	/// </summary>
	internal void PrepareForBattle()
	{
		if (_model.Role == ModelUnit.RoleE.Player)
		{
			var weapons = ModelGame.I.State != ModelGame.StateE.InBattle
				? new WeaponParams[] { _model.CurrentWeaponParams, _model.SecondWeaponParams }
				: _model.GetWeaponsArray();
			InitModelOnly(_model.Model, _model.Scale, _model.Parts, weapons, _model._unitBattleData.IsHaveShield, _model._unitBattleData.IsHasWings);
		}
		else
		{
			InitModelOnly(_model.Model, _model.Scale, _model.Parts, _model.CurrentWeaponParams, _model._unitBattleData.IsHaveShield, _model._unitBattleData.IsHasWings);
		}

		gameObject.SetActive(true);

		// The bullet prefab is the one ContentFxs names, or "fx_bullet" when that name is empty.
		// The sniper bullet is the slow-motion variant.
		var bulletPath = "Effects/bullets/" + (MyContentFxs.BulletPrefabName == string.Empty ? "fx_bullet" : MyContentFxs.BulletPrefabName);
		_bullet = (GameObject)Resources.Load(bulletPath);
		_sniperBullet = (GameObject)Resources.Load("Effects/bullets/fx_bullet_slomo");

		_ls = gameObject.AddComponent<LaserShoot>();
		_ls.Bullet = _bullet;
		_ls.SniperBullet = _sniperBullet;
		_ls.Color = new Color32(255, 0, 0, 255);

		// Only bots whose weapon can make sniper shots get a laser sight, which Lasershot aiming
		// in OnExecuteShot depends on.
		if (_model.Role == ModelUnit.RoleE.Bot && _model.WeaponParams.IsCanDoSniperShot)
		{
			var sight = gameObject.AddComponent<LaserSightController>();
			sight.Init(this);
		}

		// ShieldHits is cleared and refilled from the shield's HitMissCache, so a reused view does
		// not keep stale points.
		_shield = _view.Shield;
		if (_shield != null)
		{
			_shield.GetComponent<Shield>().Init(this);
			ShieldHits.Clear();
			var hitMissCache = _shield.GetComponent<HitMissCache>();
			foreach (var hitTransform in hitMissCache.HitTransforms)
			{
				ShieldHits.Add(hitTransform);
			}
		}

		// Applies the swap queued by PrivateInit, which for the player is the current in-battle
		// weapon.
		if (_model.SecondInBattleWeaponParams != null)
		{
			SwitchWeapon(_oldWeapon, _nextWeapon);
		}

		RecalculateDamageFxPivot();

		// With several weapons, only the one matching the model's current in-battle weapon stays
		// active.
		if (_model.Role == ModelUnit.RoleE.Player && WeaponTuples != null && WeaponTuples.Count > 1)
		{
			for (var i = 0; i < WeaponTuples.Count; i++)
			{
				WeaponTuples[i].Item2.SetActive(_model.CurrentInBattleWeaponParams == WeaponTuples[i].Item1);
			}
		}

		var runFxs = GetComponentsInChildren<RunEffectController>( true );
		if( runFxs != null && runFxs.Length > 0 )
		{
			foreach( var runfx in runFxs )
				runfx.Enable( true );
		}
	}

	/// <summary>
	/// Computes the damage pivot once per Root and stores it in a DamageFxPivotStorage component on
	/// it. A reused view therefore keeps its first computed value, and DamageFxPivot is set from
	/// the stored copy.
	/// </summary>
	internal void RecalculateDamageFxPivot()
	{
		var pivotStorage = Root.GetComponent<DamageFxPivotStorage>();
		if (pivotStorage == null)
		{
			pivotStorage = Root.AddComponent<DamageFxPivotStorage>();
			pivotStorage.Stored = Utils.CalculateTop(Root.transform, Utils.FindChildByName(Root.transform, "bones"), DamageFxPivot.localPosition);
		}

		DamageFxPivot.localPosition = pivotStorage.Stored;
	}

	/// <summary>
	/// Destroys the view root immediately rather than at the end of the frame.
	/// </summary>
	internal void PrepareToDie()
	{
		if (Root != null)
		{
			DestroyImmediate(Root);
		}
	}

	/// <summary>
	/// In guardian mode the buff is killed and cast again, restarting it. Otherwise a non-captain
	/// shows it only while another living, active captain is among its owner's units, and a captain
	/// gets nothing here. Disabling always kills it.
	/// </summary>
	internal void EnableCaptainBuff(bool enable, bool guardian = false)
	{
		if (enable)
		{
			if (guardian)
			{
				MyContentFxs.KillCapitanBuffEffect();
				MyContentFxs.CastCapitanBuffEffect();
			}
			else if (Model.InGroupType != UnitInGroup.TypeE.Capitan)
			{
				var hasCapitan = Owner.Units.Any(
					u => u.Id != Id && !u.Model.IsDead && u.Model.IsActiveInBattle && u.Model.InGroupType == UnitInGroup.TypeE.Capitan);
				if (hasCapitan)
				{
					MyContentFxs.CastCapitanBuffEffect();
				}
			}
		}
		else
		{
			MyContentFxs.KillCapitanBuffEffect();
		}
	}

	/// <summary>
	/// Fsm must be non-null on entry. The shield is moved back under the view and reset, so the
	/// cached view is complete when reused. Fsm and _view are cleared afterwards, so FSM events
	/// need a new view.
	/// </summary>
	internal void PushUnitViewToCache()
	{
		Fsm.Fsm.Event(LiteralAnimateIdle);

		if (_view != null)
		{
			if (_shield != null)
			{
				_shield.transform.parent = _view.transform;
				_shield.transform.localPosition = default(Vector3);
				_shield.GetComponent<Shield>().Reset();
				_shield = null;
			}

			UnitViewCache.I.PushUnitView(_view);
		}

		EnableCaptainBuff(false);
		Fsm = null;
		_view = null;
	}

	private void Damage(int damageHp, bool isPlayer, bool isCrit, bool isDot, string damageType)
	{
		ChangeHealth(-damageHp, isPlayer, isCrit, isDot, damageType);
	}

	/// <summary>
	/// Applies a signed delta and clamps the result to [0, MaxHealth]. For example, 30/100 with
	/// delta -45 gives 0, and delta +90 gives 100. Allies show the low-HP widget while the fraction
	/// is above 0 and at or below SoundNearDeadPercent/100, and lose it outside that range.
	/// </summary>
	private void ChangeHealth(int delta, bool isPlayer, bool isCrit, bool isDot, string damageType)
	{
		Health += delta;

		Health = Mathf.Clamp(Health, 0, MaxHealth);
		var percent01 = Health / ((float)MaxHealth);

		if (Role == ModelUnit.RoleE.Ally)
		{
			if (percent01 > 0 && percent01 <= ModelGame.I.ServerData.SettingsBattle.SoundNearDeadPercent / 100f)
			{
				if (_minHpIndicator == null)
				{
					var _minHpIndicatorPref = (GameObject)Resources.Load("GUI/Battle/MinHpIndicator");
					_minHpIndicator = Utils.MakeGameObj(_minHpIndicatorPref, null, string.Empty, true);
					_minHpIndicator.transform.parent = Hud.transform.parent;
					_minHpIndicator.transform.localScale = new Vector3(1, 1, 1);

					var minHpIndicator = _minHpIndicator.GetComponent<MinHpIndicator>();
					minHpIndicator.Unit = this;
				}

				_minHpIndicator.ShowWidgetsRecursively(true);
			}
			else if (_minHpIndicator != null)
			{
				Destroy(_minHpIndicator);
			}
		}

		// The HUD gets the signed delta. For the player, the fraction drives the blood
		// post-effect, and a crit adds a blood flash.
		Hud.SetHealth(percent01, Health, delta, isCrit, isPlayer, isDot, damageType);

		//Blood PostEffect
		if (Role == ModelUnit.RoleE.Player)
		{
			BattleBloodPostEffectController.I.SetHealth01(percent01);
		}

		// Positive deltas play the heal effect on non-bot units.
		if (delta > 0 && MyContentFxs != null && Role != ModelUnit.RoleE.Bot)
		{
			MyContentFxs.CastHeal();
		}

		if (isCrit)
		{
			if( Role == ModelUnit.RoleE.Player )
			{
				BattleBloodPostEffectController.I.Crit();
			}
        }

		if( isCrit && Role == ModelUnit.RoleE.Bot )
		{
			MyContentFxs.CastCritEffect();
		}
	}

	/// <summary>
	/// Spawns the miss fx at the bone ContentFxs names for this weapon and damage type. Nothing
	/// spawns if either the fx or the bone is missing.
	/// </summary>
	private void MissFx(WeaponE weapon, string damage)
	{
		string boneName = null;
		GameObject damageFx = null;

		MyContentFxs.GetBulletDamageFxPrefab(weapon, damage, out boneName, out damageFx);
		var bone = Utils.FindChildByName(transform, boneName, false);

		if (damageFx != null && bone != null)
		{
			var inst = BattleController.I.FxManager.NewFx(damageFx);
			inst.transform.position = bone.position;
			inst.transform.rotation = bone.rotation;
		}
	}

	/// <summary>
	/// Applies the damage first. For wing damage, only the main hit plays the headshot reaction,
	/// and it runs PreDeath when the health in the message is 0 or less. For other damage types, a
	/// death fx is chosen when that health is 0 or less, otherwise a random blood bone.
	/// </summary>
	public void DamageShoot(int damageHp, int health, WeaponE weapon, string damageType, bool isPlayer, bool isCrit, bool isDot, bool isMainWingDamage)
	{
		Damage(damageHp, isPlayer, isCrit, isDot, damageType);

		if ("DamageTypeWings" == damageType)
		{
			if (isMainWingDamage)
			{
				Fsm.Fsm.Event("AnimateHeadshot");
				if (health <= 0)
				{
					PreDeath();
				}
			}
			return;
		}

		string boneName = null;
		GameObject damageFx = null;

		if (health <= 0)
		{
			MyContentFxs.GetDeathFxPrefab(damageType, out boneName, out damageFx);
			if ((boneName == null) || (damageFx == null))
			{
				boneName = null;
				damageFx = null;
			}
		}

		if ((boneName == null) || (damageFx == null))
		{
			boneName = BloodBones[Random.Range(0, BloodBones.Length)];
		}
	}

	/// <summary>
	/// For left-side owners, a GUIReloadEnd is posted for this unit before the damage is applied.
	/// </summary>
	public void StrongDamage(int damageHp, bool isPlayer)
	{
		if (Owner.ArenaSide == ArenaSideE.Left)
		{
			CommandsStreams.Main.OnNext(new GUIReloadEnd(Id));
		}
		Damage(damageHp, isPlayer, false, false, null);
	}

	public void Heal(int hp)
	{
		ChangeHealth(hp, false, false, false, null);
	}

	public void CastBuffBullet( )
	{
		MyContentFxs.CastBuffBullet( );
	}

	//VOICE
	private void RemoveQueuedVoice(SoundProfileEntry.EventE type)
	{
		// Removes queued items tagged with this unit's UnitVoiceData. EventE.None matches every
		// event type.
		VoiceController.I.RemoveFromQueue((item) =>
		{
			var data = item.Data as UnitVoiceData;
			if (data != null && data.Id == Id)
			{
				if (type == SoundProfileEntry.EventE.None || item.Replica.Type == type)
				{
					return true;
				}
			}
			return false;
		});
	}

	/// <summary>
	/// Only left-side units speak. Tagging with Id lets RemoveQueuedVoice find this unit's lines
	/// later.
	/// </summary>
	public void PlayVoice(SoundProfileEntry.EventE type)
	{
		if( Owner != null && Owner.ArenaSide == ArenaSideE.Left )
		_model.PlayVoice(type, new UnitVoiceData(Id));
	}

	/// <summary>
	/// Without a sound profile, the unit has no voice for any event.
	/// </summary>
	public bool HasVoice(SoundProfileEntry.EventE type)
	{
		if (_model.SoundProfile == null)
		{
			return false;
		}

		return VoiceController.I.HasVoice(_model.SoundProfile.Id, type);
	}

	/// <summary>
	/// Tag attached to queued voice items, so queue entries can be traced back to a unit by Id.
	/// </summary>
	private class UnitVoiceData
	{
		public int Id;

		public UnitVoiceData(int id)
		{
			Id = id;
		}
	}
    #endregion

    #region SlotPositions
    

	/// <summary>
	/// Second accessor for _model, returning the same object as Model.
	/// </summary>
	public ModelUnit Params {get {return _model;}}

    #endregion
}
