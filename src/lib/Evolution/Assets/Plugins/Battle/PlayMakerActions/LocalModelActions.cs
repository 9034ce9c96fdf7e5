/*
 * Defines PlayMaker state actions that drive one battle unit's model during a local battle. Each
 * action finds its unit in ModelGame.I.BattleData by the FSM integer id, changes flags, pose,
 * timers or weapon state on it, and pushes battle commands onto CommandsStreams.Main. Most actions
 * do their work in OnEnter and call Finish at once. The sniper-mode breaks, summon-after-death,
 * automatic sniper shots and threat/shield actions keep polling in OnUpdate, and some of them
 * raise named FSM events to steer the owning state machine. The shot actions share
 * ModelActionShotBase: a subclass resets and sets its flags and then calls base.OnEnter, which
 * builds the shot parameters and runs the damage calculation. The threat/shield action keeps a
 * countdown in the unit's _shieldOrThreatTimer and also rewrites that timer on other shielded
 * units of the same group.
 */
using System;
using HutongGames.PlayMaker;
using Evolution.Battle.LocalServer;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.BattleOut;
using ServerData;
using Yarx;

namespace Evolution.Battle.LocalServer {
    /// <summary>
    /// Picks a bot's opening move when it enters the battle loop: shield, threat, or nothing. It
    /// writes the choice into FSM variables and either raises DoWaitAimRestore or finishes.
    /// </summary>
    [ActionCategory("EvoBattleModel")]
    public class ModelActionSelectFirstAction : FsmStateAction
    {
        public FsmInt _id;
        /// <summary>
        /// Output flags read by later states; set true only on the shield or threat paths below.
        /// </summary>
        public FsmBool _doThreat;
        public FsmBool _doShield;
        public FsmFloat _prepareShieldTime;
        /// <summary>
        /// Output duration returned by IsFirstActionShield or IsFirstActionThreat for the chosen
        /// move.
        /// </summary>
        public FsmFloat _time;

        public override void OnEnter()
        {
            base.OnEnter();
            var battleData = ModelGame.I.BattleData;
            var id = _id.Value;
            var unitData = battleData.GetUnitData(id);

            var role = unitData.Model.Role;
            // Runs for every unit before the role check, so non-bot units also get their
            // super-shot state cleared here.
            unitData.SuperShotDone();

            // Non-bots finish here with the output variables left exactly as they were.
            if (role != ModelUnit.RoleE.Bot)
            {
                Finish();
                return;
            }

            // Bots clear the outputs first so values from an earlier pass cannot carry into this
            // one.
            _prepareShieldTime.Value = 0f;
            _doShield.Value = false;
            _doThreat.Value = false;
            // A bot at near distance that manages to switch to a melee weapon starts with full aim
            // (1) and fresh time variables.
            if (unitData.Model.Role == ModelUnit.RoleE.Bot && unitData.Distance == MoveToDistance.DistanceE.Near 
                && unitData.Model.SwitchToMeleeWeaponInBattle())
            {
                unitData.AimAmountNonPlayer = 1f;
                unitData.ResetTimeVars();
            }

            unitData.ReSelectTargetForBot();
            // The command always names the player's unit as the target, whatever
            // ReSelectTargetForBot chose internally.
            CommandsStreams.Main.OnNext(new SetTarget(unitData.Id, ModelGame.I.BattleData.PlayerUnit.Id));
            
            float time = 0f;

            
            // Healers skip both checks and finish with both flags false.
            var isHealer = unitData.IsHealer;

            if (!isHealer)
            {
                // Shield is tested before threat, so a bot eligible for both takes the shield. The
                // shield path also sets _doThreat but sends no threat-on command, and it raises
                // the event without calling Finish.
                if (unitData.IsFirstActionShield(out time))
                {
                    _doThreat.Value = true;
                    _doShield.Value = true;
                    _time.Value = time;
                    Fsm.Event("DoWaitAimRestore");
                    return;
                }

                // Unlike the shield path, the threat path turns the threat on immediately.
                if (unitData.IsFirstActionThreat(out time))
                {
                    _doThreat.Value = true;
                    _time.Value = time;
                    CommandsStreams.Main.OnNext(Threat.CreateThreatOn(_id.Value));
                    Fsm.Event("DoWaitAimRestore");
                    return;
                }
            }
            
            Finish();
        }

        public override void OnExit()
        {
            // The unit is looked up again on exit and null-checked, so the dialog is skipped if
            // the unit has gone.
            var unitData = ModelGame.I.BattleData.GetUnitData(_id.Value);
            if (unitData != null)
            {
                ModelGame.I.Dialogs.TryShowRessurectedDialog(unitData);
            }
            base.OnExit();
        }
    }

    /// <summary>
    /// Toggles the sniper-view flag, only for bots that have a sniper shot mode object.
    /// </summary>
    [ActionCategory("EvoBattleModel")]
    public class ModelActionSetBotSniperModeViewIn : FsmStateAction
    {
        public FsmInt _id;
        public FsmBool _value;
        
        public override void OnEnter()
        {
            base.OnEnter();

            var id = _id.Value;
            var unitData = ModelGame.I.BattleData.GetUnitData(id);

            if (unitData.Model.Role == ModelUnit.RoleE.Bot && unitData.SniperShotMode != null)
            {
                unitData.IsInSniperShotModeView = _value.Value;
            }
            Finish();
        }
    }

    /// <summary>
    /// Turns off a forced sniper mode on a bot; it does nothing when the mode is absent or already
    /// off.
    /// </summary>
    [ActionCategory("EvoBattleModel")]
    public class ModelActionSetFalseForceBotSniperMode : FsmStateAction
    {
        public FsmInt _id;

        public override void OnEnter()
        {
            base.OnEnter();

            var id = _id.Value;

            var unitData = ModelGame.I.BattleData.GetUnitData(id);
            if (unitData.Model.Role == ModelUnit.RoleE.Bot && unitData.SniperShotMode != null 
                && unitData.SniperShotMode.ForceModeOn)
            {
                unitData.SniperShotMode.ForceModeOn = false;
            }
            Finish();
        }
    }

    [ActionCategory("EvoBattleModel")]
    public class ModelActionSetIsDead : FsmStateAction
    {
        public FsmInt _id;
        /// <summary>
        /// Plain bool set in the action's inspector rather than an FSM variable, so it is fixed per
        /// state.
        /// </summary>
        public bool Value;
        

        public override void OnEnter()
        {
            base.OnEnter();

            var id = _id.Value;
            var unitData = ModelGame.I.BattleData.GetUnitData(id);

            // Writes straight to the model flag; no command is sent.
            unitData.Model.IsDead = Value;

            Finish();
        }

    }

    [ActionCategory("EvoBattleModel")]
    public class ModelActionSetIsInActiveInBattle : FsmStateAction
    {
        public FsmInt _id;
        /// <summary>
        /// Fixed inspector value, like ModelActionSetIsDead.Value.
        /// </summary>
        public bool Value;


        public override void OnEnter()
        {
            base.OnEnter();

            var id = _id.Value;
            var unitData = ModelGame.I.BattleData.GetUnitData(id);

            unitData.Model.IsActiveInBattle = Value;

            // Finish is called before the sniper check, but the rest of this method still runs in
            // the same call.
            Finish();
            
            var reloadData = unitData.Model.CurrentInBattleWeapon.Reload;
            // A weapon without reload data never counts as sniper mode.
            var isSniperMode = reloadData != null && reloadData.BotSniperMode;
            
            if (unitData.Model.Role == ModelUnit.RoleE.Bot)
            {
                // The first-sniper dialog check happens only for bots with a sniper-mode weapon,
                // and only outside PvP.
                if (isSniperMode && !ModelGame.I.BattleData.IsPvP)
                {
                    ModelGame.I.Dialogs.CheckDialogFirstSniper();
                }
            }
        }

    }

    /// <summary>
    /// Shared shot execution. A subclass first calls ResetFlags, sets its own flags and
    /// _opponentId, and then calls base.OnEnter to fire one shot.
    /// </summary>
    public class ModelActionShotBase : FsmStateAction
    {
        public FsmInt _opponentId;
        public FsmInt _id;
        public FsmInt _attackType;
        /// <summary>
        /// Handed to the damage calculation as the FsmFloat object itself, not its current value.
        /// </summary>
        public FsmFloat _waitAfterShotTime;

        protected bool _alwaysDodge;
        protected bool _neverDodge;
        protected bool _alwaysCrit;
        protected bool _neverCrit;
        protected bool _isBotSniperShot;
        protected bool _superShot;
        protected int _damageBonus;
        /// <summary>
        /// The only flag that defaults to true; the others default to false.
        /// </summary>
        protected bool _spendAmmo = true;
        protected ExecuteShot.TypeE _executeShotType = Evolution.Protocols.Battle.ExecuteShot.TypeE.Normal;

        /// <summary>
        /// Restores the boolean flags to their defaults. It does not touch _damageBonus or
        /// _executeShotType, so those keep whatever value was last assigned.
        /// </summary>
        protected void ResetFlags()
        {
            _spendAmmo = true;
            _alwaysDodge = false;
            _neverDodge = false;
            _alwaysCrit = false;
            _neverCrit = false;
            _isBotSniperShot = false;
            _superShot = false;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            var battleData = ModelGame.I.BattleData;

            var opponentId = _opponentId.Value;
            var opponentData = battleData.GetUnitData(opponentId);
            // With no opponent at this id, no shot is made and sniper shot mode is finished
            // instead. The action finishes in both cases.
            if (opponentData != null)
            {
                var id = _id.Value;
                var attackerData = battleData.GetUnitData(id);
                ExecuteShot(battleData, attackerData, opponentData);
            }
            else
            {
                CommandsStreams.Main.OnNext(new FinishSniperShotMode());
            }

            Finish();
        }

        private void ExecuteShot(BattleData battleData, UnitBattleData attackerData, UnitBattleData opponentData)
        {
            // Parameters start from the attacker's current in-battle weapon parameters, with this
            // action's flags laid on top.
            var shotParams = new ShotDamageCalculation.ShotParams(attackerData.Model.CurrentInBattleWeaponParams)
            {
                IsSuperShot = _superShot,
                AlwaysCrit = _alwaysCrit,
                AlwaysDodge = _alwaysDodge,
                SpendAmmo = _spendAmmo,
                ShotType =  _executeShotType,
                NeverDodge = _neverDodge, 
                NeverCrit = _neverCrit,
                IsBotSniperShot = _isBotSniperShot,
                DamageBonus = _damageBonus,
                WaitAfterShotTimeFsmVar = _waitAfterShotTime
            };

            ShotDamageCalculation.ExecuteShot(battleData, attackerData, opponentData, shotParams);

            // Units flagged to kill themselves after attacking die right after their shot
            // resolves.
            if (attackerData.Model.IsKillSelfAfterAttack)
            {
                attackerData.Suicide();
            }

            // A pending aim reduction is applied once and then cleared. Example: aim 1.0 and
            // pending 0.3 give aim 0.7 and pending 0.
            var subAimAmount = attackerData.SubAimAmountNonPlayer;
            if (subAimAmount > 0)
            {
                attackerData.SubAimAmountNonPlayer = 0;
                attackerData.AimAmountNonPlayer -= subAimAmount;

            }
        }
    }

    /// <summary>
    /// Sits the unit down unless it is the opponent player in PvP, whose pose is not changed here.
    /// </summary>
    [ActionCategory("EvoBattleModel")]
    public class ModelActionSit : FsmStateAction
    {
        public FsmInt _id;


        public override void OnEnter()
        {
            base.OnEnter();

            var battleData = ModelGame.I.BattleData;
            var id = _id.Value;
            var unitData = battleData.GetUnitData(id);
            if (!unitData.Model.IsPvPOpponentPlayer)
            {
              unitData.Model.Sitdown();  
            }
            
            Finish();
        }
    }

    /// <summary>
    /// Sits the unit down when reloading, if it is not already sitting and its reload sit rules
    /// allow it.
    /// </summary>
    [ActionCategory("EvoBattleModel")]
    public class ModelActionSitWhenReload : FsmStateAction
    {
        public FsmInt _id;
      
        public override void OnEnter()
        {
            base.OnEnter();

            BattleData battleData = ModelGame.I.BattleData;
            int id = _id.Value;
            UnitBattleData unitData = battleData.GetUnitData(id);
            // Because of short-circuit evaluation, TrySitRulesWhenReload is not called for a unit
            // that is already sitting.
            if (!(unitData.Model.Pose == ChangePose.PoseE.Sit) && unitData.TrySitRulesWhenReload())
            {
                unitData.Model.Sitdown();
            }
        }
    }

    /// <summary>
    /// While the state is active, breaks the unit's sniper shot mode on every frame in which its
    /// target is dead.
    /// </summary>
    [ActionCategory("EvoBattleModel")]
    public class ModelActionSniperModeBreakIfTargetDead : FsmStateAction
    {
        public FsmInt _id;

        /// <summary>
        /// Captured once on enter, so a target change after entering is not seen by OnUpdate.
        /// </summary>
        private UnitBattleData _target;
        
        public override void OnEnter()
        {
            base.OnEnter();

            var battleData = ModelGame.I.BattleData;
            var id = _id.Value;
            var unitData = battleData.GetUnitData(id);
            _target = battleData.GetUnitData(unitData.CurrentTargetId);
        }


        public override void OnUpdate()
        {
            base.OnUpdate();
            if (_target.IsDead)
            {
                var unit = ModelGame.I.BattleData.GetUnitData(_id.Value);
                unit.BreakSniperShotMode();
            }
        }
    }

	/// <summary>
	/// Raises SniperModeBreak on each frame in which the living unit is under fire.
	/// </summary>
	[ActionCategory("EvoBattleModel")]
	public class ModelActionSniperModeBreakUnderFire : FsmStateAction
	{
		public FsmInt _id;

		private UnitBattleData _unit;

		public override void OnEnter()
		{
			base.OnEnter();

			var battleData = ModelGame.I.BattleData;
			_unit = battleData.GetUnitData(_id.Value);
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			if (_unit != null && !_unit.IsDead)
			{
				if (_unit.IsUnderFire)
				{
					Fsm.Event("SniperModeBreak");

				}
			}
		}
	}

    /// <summary>
    /// Fires one sniper shot with dodge and crit rolls disabled. The aim angle decides between a
    /// bonus-damage headshot and a forced miss.
    /// </summary>
    [ActionCategory("EvoBattleModel")]
    public class ModelActionSniperShot : ModelActionShotBase
    {
        public FsmFloat _angle;
        public FsmFloat _sniperAfterShotTime;
        

        public override void OnEnter()
        {
			ResetFlags();

            _neverDodge = true;
            _neverCrit = true;


            var isMiss = false;

            var headshotAngle = ModelGame.I.ServerData.SettingsBattle.SniperHeadshotAngle;
            var battleData = ModelGame.I.BattleData;
            var snipId = _id.Value;
            var sniperData = battleData.GetUnitData(snipId);

            // Example: with a headshot angle of 5, an angle of -3 hits because |-3| = 3 ≤ 5, while
            // an angle of 7 misses.
            if (UnityEngine.Mathf.Abs(_angle.Value) <= headshotAngle)
            {
                var addPercent = ModelGame.I.ServerData.SettingsBattle.SniperAddDamagePercent;

                // The base bonus percent from the battle settings is adjusted by the
                // snipe-shot-damage technology upgrade.
                addPercent = WeaponSecondAbility.AddTechBonus(addPercent, Technology.DiscoveryUpgrade.UpgradeTypeE.SnipeShotDamage);

                _damageBonus = addPercent;
	            _executeShotType = ExecuteShot.TypeE.Headshot;
            }
            else
            {
                // A miss keeps the Headshot shot type and is forced through AlwaysDodge rather
                // than by skipping the shot.
                isMiss = true;
                _executeShotType = ExecuteShot.TypeE.Headshot;
                _alwaysDodge = true;
            }

            // The target is chosen here and written into _opponentId before base.OnEnter reads
            // that variable, so this order must be kept.
            var opponentId = battleData.SelectAttackTarget(sniperData.Id, sniperData.Model.Role);
            _opponentId.Value = opponentId;

            
            var opponentUnit = battleData.GetUnitData(opponentId);
            // Slow is removed from the target only on a hit.
            if (opponentUnit != null && !isMiss)
                opponentUnit.SlowOff();

            base.OnEnter();

            // The wait after a sniper shot is taken from the player unit's weapon timeout, not the
            // sniper's.
            _sniperAfterShotTime.Value = ModelGame.I.BattleData.PlayerUnit.Model.CurrentInBattleWeaponParams.Timeout;
            sniperData.InSelectTime = 0;
            Finish();

        }
    }

    /// <summary>
    /// Runs a burst of automatic sniper shots. On each frame with bullets left and a living,
    /// damageable opponent, it spends one bullet and raises DoAutomaticSniperShot; otherwise it
    /// lets the unit try a threat or shield and finishes.
    /// </summary>
    [ActionCategory("EvoBattleModel")]
    public class ModelActionSniperShots : FsmStateAction
    {
        public FsmInt _bullets;
        public FsmInt _id;
        public FsmInt _opponentId;
        public FsmBool _doThreat;
        public FsmBool _doBotShield;
        public FsmFloat _threatTime;
        public FsmFloat _prepareShieldTime;
        

        public override void OnEnter()
        {
            base.OnEnter();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
           
            var battleData = ModelGame.I.BattleData;
            var unit = battleData.GetUnitData(_id.Value);

            // A unit with no health returns without finishing, so the state stays and checks again
            // next frame.
            if (unit.CurrentHealth <= 0)
            {
                return;
            }

            var opponentId = _opponentId.Value;
            var opponentUnit = battleData.GetUnitData(opponentId);
            if (opponentUnit != null && opponentUnit.IsCanTakeDamage && !opponentUnit.IsDead && _bullets.Value > 0)
            {
                _bullets.Value--;
                _opponentId.Value = opponentUnit.Id;
                Fsm.Event("DoAutomaticSniperShot");
            }
            else
            {
                // The threat/shield outputs are filled by TryThreat for the states that follow
                // this one.
                unit.TryThreat(null, _doThreat, _doBotShield, _threatTime, _prepareShieldTime);

                Finish();
            }
        }
    }

    /// <summary>
    /// Sets the pose to standing directly on the model.
    /// </summary>
    [ActionCategory("EvoBattleModel")]
    public class ModelActionStandup : FsmStateAction
    {
        public FsmInt _id;


        public override void OnEnter()
        {
            base.OnEnter();

            var battleData = ModelGame.I.BattleData;
            var id = _id.Value;
            var unitData = battleData.GetUnitData(id);
            unitData.Model.Pose = ChangePose.PoseE.StandUp;
        }
    }

    /// <summary>
    /// Starts a reload unless the magazine is already full, in which case it finishes without
    /// sending a command.
    /// </summary>
    [ActionCategory("EvoBattleModel")]
    public class ModelActionStartReloading : FsmStateAction
    {
        public FsmInt _id;

        public override void OnEnter()
        {
            base.OnEnter();

            var battleData = ModelGame.I.BattleData;
            var id = _id.Value;
            var unitData = battleData.GetUnitData(id);
            var weaponParams = unitData.Model.CurrentInBattleWeaponParams;
            if (weaponParams.AmmoCount >= weaponParams.MaxAmmo)
            {
                Finish();
            }
            else
            {
                // Read by name from the owning FSM, which must define both variables.
                // ReloadStartTime is in milliseconds and ReloadTime is in seconds.
                var reloadTimeVar = Fsm.GetFsmFloat("ReloadTime");
                var reloadStartTimeVar = Fsm.GetFsmInt("ReloadStartTime");
                    
                // When no reload time is set, it is derived from the start time. Example:
                // ReloadStartTime 2500 gives ReloadTime 2.5 s, so Timeout is 2500 ms and TotalTime
                // is 2500.
                if (reloadTimeVar.Value <= 0)
                {
                    var reloadStartTime = reloadStartTimeVar.Value;
                    reloadTimeVar.Value = reloadStartTime / 1000.0f;
                }

                var command = new ReloadAmmo();
                command.UnitId = _id.Value;
                // If ReloadTime was already 1.2 s, Timeout is 1200 while TotalTime stays at the
                // full start time.
                command.Timeout = (int) (1000.0f*reloadTimeVar.Value); // на сколько идет полная перезарядка
                command.TotalTime = reloadStartTimeVar.Value; // общее время перезарядки для плавности
                CommandsStreams.Main.OnNext(command);
                Finish();
            }
        }
    }
    [ActionCategory("EvoBattleModel")]
    public class ModelActionStopLaserSight : FsmStateAction
    {
        public FsmInt _id;

        public override void OnEnter()
        {
            base.OnEnter();

            // Turns the unit's laser sight off with a zero third argument.
            CommandsStreams.Main.OnNext(new LaserSight(_id.Value, false, 0f));
            Finish();
        }
    }

    [ActionCategory("EvoBattleModel")]
    public class ModelActionStopPrepare : FsmStateAction
    {
        public FsmInt _id;

        public override void OnEnter()
        {
            base.OnEnter();

            var battleData = ModelGame.I.BattleData;
            var id = _id.Value;
            var unitData = battleData.GetUnitData(id);

            // -1 is the value written to mark that no prepare phase is running.
            unitData.PrepareStartTime = -1;
        }
    }

    /// <summary>
    /// Ends a living bot's threat or shield. A pending shield is cleared by standing the bot up,
    /// otherwise a threat-off command is sent.
    /// </summary>
    [ActionCategory("EvoBattleModel")]
    public class ModelActionStopThreat : FsmStateAction
    {
        public FsmInt _id;
        public FsmBool _doBotShield;

        public override void OnEnter()
        {
            base.OnEnter();

            var id = _id.Value;
            var battleData = ModelGame.I.BattleData;
            var unitData = battleData.GetUnitData(id);
            if (unitData != null)
            {
                if (!unitData.IsDead && unitData.Model.Role == ModelUnit.RoleE.Bot)
                {
                    // The shield flag is cleared here so later states do not treat the bot as
                    // still shielding.
                    if (_doBotShield.Value)
                    {
                        _doBotShield.Value = false;
                        unitData.Model.Pose = ChangePose.PoseE.StandUp;
                    }
                    else
                    {
                        CommandsStreams.Main.OnNext(Threat.CreateThreatOff(id));
                    }
                }
            }
            Finish();
        }
    }

    /// <summary>
    /// Triggers a unit's post-death summon. Bots killed by a psy shot summon at once; other units
    /// wait for their UnitDissolved message and summon two updates later.
    /// </summary>
    [ActionCategory("EvoBattleModel")]
    public class ModelActionSummonAfterDeath : FsmStateAction
    {
        public FsmInt _id;
        
        /// <summary>
        /// Created once per entry and disposed and nulled on exit, so the next entry subscribes
        /// again.
        /// </summary>
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Countdown of updates left before summoning; 0 means no dissolve message has arrived yet.
        /// </summary>
        private int _summon;
        
        public override void OnEnter()
        {
            base.OnEnter();
            _summon = 0;
            var id = _id.Value;
            UnitBattleData unitData = ModelGame.I.BattleData.GetUnitData(id);
            // The psy-shot path finishes at once and never subscribes.
            if (unitData.Model.Role == ModelUnit.RoleE.Bot && unitData.DeathReason == UnitDeathReasonE.PsyShot)
            {
                unitData.SummonAfterDeath();
                Finish();
            }
            else if (_subscriptions == null)
            {
                _subscriptions = new CompositeDisposable();
                _subscriptions.Add(CommandsStreams.Main
                    .Subscribe<UnitDissolved>(OnUnitDissolved));
            }
        }
        
        public override void OnUpdate()
        {
            base.OnUpdate();
            if (_summon > 0)
            {
                // Trace: the message sets 2, the next update lowers it to 1, and the update after
                // that reaches 0 and summons.
                _summon--;
                if (_summon == 0)
                {
                    var id = _id.Value;
                    var unitData = ModelGame.I.BattleData.GetUnitData(id);
                    // An immortal opponent player in PvP summons itself instead of running the
                    // regular after-death summon.
                    if (unitData.Model.IsPvPOpponentPlayer && unitData.IsImmortalPlayer)
                    {
                        unitData.SummonSelf();
                    }
                    else
                    {
                        unitData.SummonAfterDeath();
                    }

                    Finish();
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnUnitDissolved(UnitDissolved msg)
        {
            // Messages for other units are ignored.
            if (msg.UnitId == _id.Value)
            {
                _summon = 2;
            }
        }
    }
    
    /// <summary>
    /// Fires a super shot that spends no ammo and cannot dodge or crit. On exit it marks the unit
    /// as being in full reload and clears its super-shot state.
    /// </summary>
    [ActionCategory("EvoBattleModel")]
    public class ModelActionSuperShot : ModelActionShotBase
    {
        public FsmBool _inFullReload;
        
        public override void OnEnter()
        {
			ResetFlags();
            _spendAmmo = false;
            _neverDodge = true;
            _neverCrit = true;
            _superShot = true;
            _executeShotType = ExecuteShot.TypeE.Supershot;

            Utils.LogWarning(".................SUPERSHOT");
            
            base.OnEnter();
            
            Finish();
        }

        public override void OnExit()
        {
            base.OnExit();
            // Runs when the state is left, not right after the shot, because Finish only completes
            // the action.
            _inFullReload.Value = true;
            var id = _id.Value;
            var unitData = ModelGame.I.BattleData.GetUnitData(id);
            unitData.SuperShotDone();
        }
        
    }

    /// <summary>
    /// Switches a living bot at near distance to a melee weapon, restoring full aim and resetting
    /// its time variables.
    /// </summary>
    [ActionCategory("EvoBattleModel")]
    public class ModelActionSwitchToMeleeWeapon : FsmStateAction
    {
        public FsmInt _id;
        public FsmFloat _waitAimRestoreTime;

        public override void OnEnter()
        {
            base.OnEnter();

            var id = _id.Value;
            var battleData = ModelGame.I.BattleData;
            var unitData = battleData.GetUnitData(id);
            if (unitData != null 
                && !unitData.IsDead 
                && unitData.Model.Role == ModelUnit.RoleE.Bot && unitData.Model.Distance == MoveToDistance.DistanceE.Near 
                && unitData.Model.SwitchToMeleeWeaponInBattle())
            {
                // -1 is written as the wait-aim-restore time whenever the switch succeeds.
                _waitAimRestoreTime.Value = -1f;
                unitData.AimAmountNonPlayer = 1f;
                unitData.ResetTimeVars();
            }
            Finish();
        }
    }

    [ActionCategory("EvoBattleModel")]
    public class ModelActionSwitchWeapon : FsmStateAction
    {
        public FsmInt _id;

        public override void OnEnter()
        {
            base.OnEnter();
            var id = _id.Value;
            var battleData = ModelGame.I.BattleData;
            var unitData = battleData.GetUnitData(id);
            {
                // Sends a stop-full-reload command for this unit id.
                CommandsStreams.Main.OnNext(new StopFullReloadAmmo(id));
            }

            Finish();
        }
    }

}

namespace Assets.Plugins.GameModel.BattleLocalServer
{
    /// <summary>
    /// Runs a bot's threat or shield phase as a small state machine. A shield can start with a
    /// prepare (reload) phase, and a threat can turn into a shield when it ends. Each phase counts
    /// down _shieldOrThreatTimer at deltaTime × K, so with K = 2 and time 3 the phase lasts 1.5 s.
    /// </summary>
    [ActionCategory("EvoBattleModel")]
    public class ModelActionThreatOrBotShield : FsmStateAction
    {
        /// <summary>
        /// Phase duration in seconds; a value of 0 or less finishes the action immediately on
        /// enter.
        /// </summary>
        [RequiredField]
        public FsmFloat  time;
        public FsmEvent finishEvent;
        /// <summary>
        /// Speed multiplier for every countdown in this action.
        /// </summary>
        [RequiredField]
        public FsmFloat K;
        [RequiredField]
        public FsmInt Id;

        [RequiredField]
        public FsmBool _doBotShield;
        [RequiredField]
        public FsmFloat _prepareShieldTime;

        
        /// <summary>
        /// Null whenever the action is not active; OnExit uses that to skip cleanup.
        /// </summary>
        private UnitBattleData _unit;
        /// <summary>
        /// Set only when a threat turns into a shield, so the bot stands up when the state is left.
        /// </summary>
        private bool _standOnExit;
        private StateE _state;
        /// <summary>
        /// Makes ResetShieldForAllGroup run at most once. A threat sets it true on enter, so only a
        /// shield ending rewrites the group's timers.
        /// </summary>
        private bool _calledResetShieldForAllGroup;

        enum StateE
        {
            None,
            PrepareShield,
            Shield,
            Threat,
        }

        protected virtual float GetContinueTime(float originalTime)
        {
            return -1;
        }

        /// <summary>
        /// Inspector defaults: one second and no finish event.
        /// </summary>
        public override void Reset()
        {
            _unit = null;
            time = 1f;
            finishEvent = null;
        }

        public override void OnExit()
        {
            if (_unit == null)
            {
                base.OnExit();
                return;
            }
            // Leaving during prepare or shield stops any full reload that the prepare phase
            // started.
            if (_state == StateE.PrepareShield || _state == StateE.Shield)
            {
                CommandsStreams.Main.OnNext(new StopFullReloadAmmo(_unit.Id));
            }
            if (_standOnExit)
            {
                _unit.Model.Pose = ChangePose.PoseE.StandUp;
            }
            
            // Shielded group members get their stand-up timers here unless the guard has already
            // fired.
            ResetShieldForAllGroup();

            _unit.InShield = false;
            _unit._ignoreShield = false;

            _unit = null;
            base.OnExit();
        }

        public override void OnEnter()
        {
            var battleData = ModelGame.I.BattleData;
            _unit = battleData.GetUnitData(Id.Value);
            // Per-entry state is cleared before anything else, because the action instance is
            // reused.
            _calledResetShieldForAllGroup = false;
            _standOnExit = false;
            if (_unit != null)
            {
                _unit.InShield = false;
                _unit._shieldOrThreatTimer = 0f;
                _unit._ignoreShield = false;
            }
            // The early exit both raises finishEvent and completes the action.
            if (time.Value <= 0 || _unit == null || (_unit != null && _unit.IsDead))
            {
                Fsm.Event(finishEvent);
                Finish();
                return;
            }

            if (_doBotShield.Value)
            {
                // The prepare phase runs a full reload for the current weapon and waits
                // _prepareShieldTime before the shield goes up.
                if (_prepareShieldTime.Value > 0f)
                {
                    _state = StateE.PrepareShield;
                    _unit._shieldOrThreatTimer = _prepareShieldTime.Value;
                    CommandsStreams.Main.OnNext(new StartFullReload(_unit.Id, _unit.Model.CurrentInBattleWeaponParams.Item));
                }
                else
                {
                    _state = StateE.Shield;
                    _unit._shieldOrThreatTimer = time.Value;
                    _unit.InShield = true;
                    _unit.Model.Sitdown();
                }
            }
            else
            {
                // A threat sets the guard at once, so it never rewrites the group's shield timers.
                _calledResetShieldForAllGroup = true;
                _state = StateE.Threat;
                _unit._shieldOrThreatTimer = time.Value;
                
                CommandsStreams.Main.OnNext(Threat.CreateThreatOn(_unit.Id));
            }
        }

        private bool IsInGroup(UnitBattleData c)
        {
            return c.IsInGroupShield(_unit);
        }

      
      
        public override void OnUpdate()
        {

            // Prepare does not call TryFinalize. When the timer reaches zero it switches to Shield
            // with a fresh timer of time, sits down and stops the reload.
            if (_state == StateE.PrepareShield)
            {
                _unit._shieldOrThreatTimer -= UnityEngine.Time.deltaTime*K.Value;

                if (_unit._shieldOrThreatTimer <= 0)
                {
                    _state = StateE.Shield;
                    _unit._shieldOrThreatTimer = time.Value;
                    _unit.InShield = true;
                    _unit.Model.Sitdown();
                    CommandsStreams.Main.OnNext(new StopFullReloadAmmo(_unit.Id));
                }
            }
            else if (_state == StateE.Shield && _unit.Model.Role == ModelUnit.RoleE.Bot && !_unit._ignoreShield)
            {
                // While any member of this bot's shield group lacks an active shield, the timer is
                // held and does not count down.
                if (ModelGame.I.BattleData.IsHasAnyoneInShieldGroupWithoutActiveShield(_unit))
                {
                }
                else
                {
                    _unit._shieldOrThreatTimer -= UnityEngine.Time.deltaTime*K.Value;
                    var finished = TryFinalize();
                    if (finished)
                    {
                        // When this shield ends, the rest of the group is scheduled to stand up
                        // too.
                        ResetShieldForAllGroup();
                    }
                }
            }
            else
            {
                // Covers Threat, and also Shield for non-bots or units whose shield is being
                // ignored. Passing true lets a finished threat turn into a shield.
                _unit._shieldOrThreatTimer -= UnityEngine.Time.deltaTime * K.Value;
                var finished = TryFinalize(true);
            }
        }

        /// <summary>
        /// Gives every shielded opponent in this unit's shield group a stand-up timer and marks its
        /// shield as ignored. Each of those units then counts down in its own else branch and
        /// finishes without staying for the group.
        /// </summary>
        private void ResetShieldForAllGroup()
        {
            if (_calledResetShieldForAllGroup)
                return;

            _calledResetShieldForAllGroup = true;

            foreach (var c in ModelGame.I.BattleData.OpponentUnits)
            {
                if (!IsInGroup(c))
                    continue;

                if (c.InShield)
                {
                    var min = ModelGame.I.ServerData.SettingsBattle.GroupShiledStandupMin;
                    var max = ModelGame.I.ServerData.SettingsBattle.GroupShiledStandupMax;
                    // A random delay is used only when 0 < min < max. Example: min 500 and max
                    // 1500 give Utils.Random(500, 1500) milliseconds, converted to seconds. Any
                    // other settings give 0, which ends the shield on that unit's next update.
                    if (min < max && min > 0)
                    {
                        c._shieldOrThreatTimer = Utils.FromMillisecondsToSeconds(Utils.Random(min, max));
                    }
                    else
                    {
                        c._shieldOrThreatTimer = 0;
                    }
                    c._ignoreShield = true;
                }
            }
        }

        /// <summary>
        /// Returns true when the action has finished, or when a threat has just turned into a
        /// shield. It returns false while time remains or while the captain rule holds the shield.
        /// </summary>
        private bool TryFinalize(bool tryToShield = false)
        {
            if (_unit._shieldOrThreatTimer <= 0)
            {
                var skip = false;

                // A shielding captain bot that the player is targeting keeps its shield while
                // another living non-captain opponent exists. The timer is pinned at 0, so the
                // check repeats on every frame.
                if (ModelGame.I.ServerData.SettingsBattle.CapitanSitWhenPlayerLook 
                    && _unit.Model.Role == ModelUnit.RoleE.Bot
                    && _unit.Model.InGroupType == UnitInGroup.TypeE.Capitan
                    && _doBotShield.Value
                    && ModelGame.I.Player != null 
                    && ModelGame.I.Player.CurrentTargetInBattleId == _unit.Id)
                {
                    var find = ModelGame.I.BattleData.OpponentUnits.Find(x => !x.IsDead && x.Model.InGroupType != UnitInGroup.TypeE.Capitan);
                    if (find != null)
                    {
                        Utils.LogWarning("OH, no! Player look at me!");
                        _unit._shieldOrThreatTimer = 0;
                        skip = true;
                    }
                }
                

                if (!skip)
                {
                    // Whenever a threat phase ends, the threat is turned off first, even if a
                    // shield follows.
                    if (_state == StateE.Threat)
                    {
                        CommandsStreams.Main.OnNext(Threat.CreateThreatOff(_unit.Id));
                    }

                    if (_state == StateE.Threat && tryToShield && _unit.Model.Role == ModelUnit.RoleE.Bot)
                    {
                        float prepareTime;
                        float shieldTime;

                        // Switching to a shield clears the guard, so the group reset can run when
                        // the new shield ends, and the bot stands up on exit.
                        if (_unit.IsShildAfterThreat(out prepareTime, out shieldTime))
                        {
                            _calledResetShieldForAllGroup = false;
                            _standOnExit = true;
                            _state = StateE.Shield;
                            _unit._shieldOrThreatTimer = shieldTime;
                            _unit.InShield = true;
                            _unit._ignoreShield = false;
                            _unit.Model.Sitdown();
                            return true;
                        }

                    }
                    else if (_state == StateE.Shield && !tryToShield && _unit.Model.Role == ModelUnit.RoleE.Bot)
                    {
                        // A bot's shield ending here also schedules its group's stand-up.
                        ResetShieldForAllGroup();
                    }
                    
                    // Finish is followed by the optional finishEvent.
                    Finish();
                    if (this.finishEvent != null)
                        Fsm.Event(this.finishEvent);
                    return true;
                }
            }
            return false;
        }
    }

}
