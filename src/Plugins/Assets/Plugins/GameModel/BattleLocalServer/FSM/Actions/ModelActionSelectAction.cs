/*
 * Each frame while its state is active, this PlayMaker action picks the next step for the battle
 * unit whose id is in _id, usually by firing an FSM event such as reload, threat, wait for aim
 * restore, move, super shot, grenade or quick shot. OnEnter caches the unit role and hands the
 * move-to variables to the unit data. OnUpdate then runs an ordered chain of checks, and the first
 * check that fires an event or returns ends the frame. The helpers work out reload need, sit
 * reloads, weapon switching and aim loss, and write their results into shared FSM variables such
 * as _waitAimRestoreTime, _doShot and _shootingStarted. _isLastEnterIsShot carries over to the
 * next update whether this update reached the attack stage.
 */
using Evolution.GameModel;
using Evolution.Protocols.Battle;
using HutongGames.PlayMaker;
using UnityEngine;
using Evolution.Protocols.BattleOut;
using System;
using Assets.Plugins.Evolution.Protocols.Battle;

namespace Evolution.Battle.LocalServer
{
	[ActionCategory("EvoBattleModel")]
	public class ModelActionSelectAction : FsmStateAction
	{
		/// <summary>
		/// Unit id, looked up again in BattleData on every OnEnter and OnUpdate.
		/// </summary>
		public FsmInt _id;

		/// <summary>
		/// Any positive value makes IsNeedReload report that a reload is needed.
		/// </summary>
		public FsmFloat _reloadTime;

		public FsmFloat _aimTime;

		/// <summary>
		/// IsNeedReload honours this only when the unit is the battle's PlayerUnit.
		/// </summary>
		public FsmBool _doFullReload;

		/// <summary>
		/// For bots a true value sends a single FullReloadAmmo event; every update that passes the
		/// health check clears it.
		/// </summary>
		public FsmBool _inFullReload;

		public FsmInt _attackType;

		public FsmInt _opponentId;

		public FsmFloat _aimCurrentTime;

		/// <summary>
		/// One-shot flag that IsAttackAllowed consumes; for a player with an automatic weapon it is
		/// set once ShotPeriod has passed.
		/// </summary>
		public FsmBool _doShot;

		public FsmFloat _moveToTime;

		public FsmFloat _moveToTimePrepare;

		/// <summary>
		/// Holds a MoveToDistance.DistanceE value stored as an int.
		/// </summary>
		public FsmInt _moveToDistance;

		/// <summary>
		/// A positive value diverts the update to DoWaitAimRestore; the aim-downgrade helpers set
		/// it to (1 - aim) * Timeout.
		/// </summary>
		public FsmFloat _waitAimRestoreTime;

		public FsmFloat _fullReloadTime;

		public FsmBool _shootingStarted;

		public FsmBool _doThreat;

		public FsmBool _doBotShield;

		public FsmFloat _threatWaitTime;

		public FsmFloat _prepareShieldTime;

		public FsmFloat _threatThenMoveTimeThreat;

		/// <summary>
		/// Read once in OnEnter, so OnUpdate uses the role the unit had when the state was entered.
		/// </summary>
		private ModelUnit.RoleE _unitRole;
		/// <summary>
		/// True when the previous update reached the attack stage; it gates super shots and the
		/// clearing of the grenade swap lock.
		/// </summary>
		private bool _isLastEnterIsShot;


		public override void OnEnter()
		{
			base.OnEnter();

			BattleData batData = ModelGame.I.BattleData;
			UnitBattleData unitData = batData.GetUnitData(_id.Value);

			_unitRole = unitData.Model.Role;

			// Hands these move-to variables to the unit data before any update runs.
			unitData._moveToDistance = _moveToDistance;
			unitData._moveToTime = _moveToTime;
			unitData._moveToTimePrepare = _moveToTimePrepare;
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			// isLeaveAttack becomes true only once the grenade stage is passed, and doubleDo marks
			// the super shot path; the finally block reads both.
			bool isLeaveAttack = false, doubleDo = false;

			BattleData batData = ModelGame.I.BattleData;
			UnitBattleData unitData = batData.GetUnitData(_id.Value);

			// The try/finally makes the lock cleanup and the _isLastEnterIsShot update run on
			// every early return, including the null and dead-unit exits.
			try
			{
				if (unitData == null)
				{
					return;
				}

				if (unitData.CurrentHealth <= 0)
				{
					return;
				}

				// The flag is cleared before the event fires, so the next update does not send
				// FullReloadAmmo again.
				if (_unitRole == ModelUnit.RoleE.Bot && _inFullReload.Value)
				{
					_inFullReload.Value = false;
					Fsm.Event("FullReloadAmmo");
					return;
				}
				_inFullReload.Value = false;

				var threatThenMoveTimeThreat = 0f;
				var threatThenMoveMoveTime = 0f;
				var threatThenMoveMoveDistance = MoveToDistance.DistanceE.Near;
				// Copies the unit's threat duration, move time and distance into the FSM
				// variables, then sends a threat command before ThreatThenMove.
				if (unitData.IsThreatThenMove(out threatThenMoveTimeThreat, out threatThenMoveMoveTime, out threatThenMoveMoveDistance))
				{
					_threatThenMoveTimeThreat.Value = threatThenMoveTimeThreat;
					_moveToTime.Value = threatThenMoveMoveTime;
					_moveToDistance.Value = (int)threatThenMoveMoveDistance;
					CommandsStreams.Main.OnNext(Threat.CreateThreatOn(unitData.Id));
					Fsm.Event("ThreatThenMove");
					return;
				}

				if (!batData.IsBattleInPause)
				{
					if (_unitRole == ModelUnit.RoleE.Player)
					{
						unitData.UpdateSelectTime();
					}
				}

				// While aim is still restoring: healers drop their threat, sniper units that are
				// not PvP opponent players sit unless force mode is on, and other units stand when
				// not under fire and then try to threaten.
				if (_waitAimRestoreTime.Value > 0)
				{
					if (unitData.IsHealer)
					{
						_doThreat.Value = false;
					}
					else
					{
						if (unitData.SniperShotMode != null && !unitData.Model.IsPvPOpponentPlayer)
						{
							if (!unitData.SniperShotMode.ForceModeOn)
							{
								unitData.Model.Sitdown();
							}
						}
						else
						{
							if (!unitData.IsUnderFire)
							{
								unitData.Model.Pose = ChangePose.PoseE.StandUp;
							}
							unitData.TryThreat(_shootingStarted, _doThreat, _doBotShield, _threatWaitTime, _prepareShieldTime);
						}
					}

					Fsm.Event("DoWaitAimRestore");
					return;
				}

				WeaponParams currentWeaponParams = unitData.Model.CurrentInBattleWeaponParams;
				// The order matters: sit auto-reload first, then the heavy-weapon fallback, then
				// the general reload.
				if (TryFullReloadWhenSit(unitData, currentWeaponParams))
				{
					return;
				}
				if (TrySwitchToFirstWeaponWhenNoAmmoInSecondWeapon(unitData, currentWeaponParams))
				{
					return;
				}

				if (IsNeedReload(batData, unitData))
				{
					DoReload(unitData, currentWeaponParams);
					return;
				}

				if (_unitRole == ModelUnit.RoleE.Player)
				{
					unitData.RefreshTarget(false);
				}

				// For non-players, a sniper unit sits when standing with both mode flags off.
				// Other units stand up from sitting and wait for aim restore if the stand
				// succeeds. A standing unit that manages to sit stops here and fires UnderFire if
				// it is being hit.
				if (_unitRole != ModelUnit.RoleE.Player)
				{
					ChangePose.PoseE pose = unitData.Model.Pose;
					if (unitData.SniperShotMode != null && !unitData.Model.IsPvPOpponentPlayer)
					{
						if (pose == ChangePose.PoseE.StandUp && !unitData.SniperShotMode.IsModeOn && !unitData.SniperShotMode.ForceModeOn)
						{
							unitData.Model.Sitdown();
						}
					}
					else
					{
						if (pose == ChangePose.PoseE.Sit)
						{
							unitData.TryStandUp();
							if (unitData.Model.Pose == ChangePose.PoseE.StandUp)
							{
								unitData.BotForceWaitAimRestore(_waitAimRestoreTime);
								Fsm.Event("DoWaitAimRestore");
								return;
							}
						}
						else if (pose != ChangePose.PoseE.Sit && unitData.TrySit(true))
						{
							if (unitData.IsUnderFire)
							{
								Fsm.Event("UnderFire");
							}
							return;
						}
					}
				}

				if (!unitData.IsPlayerSide)
				{
					// Enemy prepare phase: coming under fire cancels it (-1) and tries to sit.
					// Otherwise, for example with PrepareStartTime 10, prepare 2 and BattleTime
					// 12, the unit stands and fires MoveTo. Every frame of the phase returns here.
					if (unitData.PrepareStartTime > 0 && _moveToTimePrepare.Value > 0)
					{
						unitData.UpdateDamagesList();
						if (unitData.IsUnderFire)
						{
							unitData.PrepareStartTime = -1f;
							if (unitData.TrySit(true))
							{
								Fsm.Event("UnderFire");
							}
						}
						else if (batData.BattleTime - unitData.PrepareStartTime >= _moveToTimePrepare.Value)
						{
							unitData.PrepareStartTime = -1f;
							unitData.BotForceWaitAimRestore(_waitAimRestoreTime);
							unitData.Model.Pose = ChangePose.PoseE.StandUp;
							Fsm.Event("MoveTo");
						}

						// The outline command is sent only on the first prepare frame.
						if (unitData._moveToTimePrepareFirstCall)
						{
							unitData._moveToTimePrepareFirstCall = false;
							CommandsStreams.Main.OnNext(new UnitOutline(_id.Value, false));
						}

						return;
					}

					// Units that are not preparing and use non-automatic weapons may change
					// distance first, and healers may too.
					if (unitData.PrepareStartTime < 0 && !currentWeaponParams.IsAutomatic && unitData.TryChangeDistance(false))
					{
						return;
					}

					if (unitData.IsHealer && unitData.TryChangeDistance(true))
					{
						return;
					}
				}

				// Resets the aim deduction for this frame; DowngradeAimAmount may set it again
				// inside IsAttackAllowed.
				unitData.SubAimAmountNonPlayer = 0;

				bool isSelectNewAttackTarget = !_isLastEnterIsShot;

				// A super shot is taken only when the previous update did not reach the attack
				// stage.
				if (isSelectNewAttackTarget && _unitRole == ModelUnit.RoleE.Bot && unitData.IsSuperShotAllowed)
				{
					var opponentId = -1;
					// Non-automatic bots first ask ReSelectTargetForBot, and a negative id falls
					// back to SelectAttackTarget.
					if (_unitRole == ModelUnit.RoleE.Bot && !unitData.Model.CurrentInBattleWeaponParams.IsAutomatic)
					{
						opponentId = unitData.ReSelectTargetForBot();
					}
					if (opponentId < 0)
					{
						opponentId = batData.SelectAttackTarget(unitData.Id, _unitRole);
					}
					_opponentId.Value = opponentId;
					unitData.SuperShotDone();
					// Marks the super shot path so the finally block keeps the swap lock.
					doubleDo = true;
					Fsm.Event("SuperShot");
					return;
				}

				//Бот кидает гранату вместо выстрела;
				bool breakShotDo = false;
				Tuple<WeaponParams, bool> grenadesWeaponInfo;
				if (_unitRole == ModelUnit.RoleE.Bot)
				{
					// The first downgrade subtracts grenade accuracy while aim is above
					// StopShotAim. When Item2 is set, the throw is left to the ThrowGrenades
					// state. Otherwise the grenade is thrown directly and the shot check
					// continues. The second call only checks aim and may set the wait time.
					grenadesWeaponInfo = unitData.TryThrowGrenadeByRulePeriod(out breakShotDo, false);
					if (grenadesWeaponInfo != null && grenadesWeaponInfo.Item1 != null)
					{
						DowngradeGrenadeAimAmount(unitData, grenadesWeaponInfo.Item1, false);
						_shootingStarted.Value = true;
						if (grenadesWeaponInfo.Item2)
						{
							Fsm.Event("ThrowGrenades");
							DowngradeGrenadeAimAmount(unitData, grenadesWeaponInfo.Item1, true);
							return;
						}
						else
						{
							batData.GrenadesManager.ThrowGrenade(unitData, grenadesWeaponInfo.Item1.Item, false);
							DowngradeGrenadeAimAmount(unitData, grenadesWeaponInfo.Item1, true);
						}
					}
				}

				// From here on, this update counts as having reached the attack stage.
				isLeaveAttack = true;
				// Snapshot taken before IsAttackAllowed consumes _doShot; the shield check needs
				// to know whether a shot was pending.
				bool doShotBeforeCheck = _doShot.Value;

				if (!breakShotDo && IsAttackAllowed(unitData))
				{
					var opponentId = -1;
					if (_unitRole == ModelUnit.RoleE.Bot && !unitData.Model.CurrentInBattleWeaponParams.IsAutomatic)
					{
						opponentId = unitData.ReSelectTargetForBot();
					}
					if (opponentId < 0)
					{
						opponentId = batData.SelectAttackTarget(unitData.Id, _unitRole);
					}

					if (opponentId < 0)
					{
						return;
					}

					UnitBattleData opponentUnit = batData.GetUnitData(opponentId);
					if (opponentUnit != null)
					{
						// A target is dropped when it cannot take damage, when it is a shielded
						// bot and no shot was pending, or when an ally faces an armored target
						// that is not in threat and IsCanAttackArmored fails.
						bool isTargetReached = true;
						if (!opponentUnit.IsCanTakeDamage)
						{
							isTargetReached = false;
						}

						if (isTargetReached && opponentUnit.Model.IsShieldOn && opponentUnit.Model.Role == ModelUnit.RoleE.Bot)
						{
							if (!doShotBeforeCheck && !_doShot.Value)
							{
								isTargetReached = false;
							}
						}

						if (isTargetReached)
						{
							if ((_unitRole == ModelUnit.RoleE.Ally) && opponentUnit.Model.IsArmored)
							{
								if (!opponentUnit.IsInThreat())
								{
									if (!unitData.IsCanAttackArmored())
									{
										isTargetReached = false;
									}
								}
							}
						}

						if (isTargetReached)
						{
							// Players fire only at full aim (AimAmount >= 1). ShotTime is recorded
							// so IsAttackAllowed can time the next automatic shot.
							if (_unitRole != ModelUnit.RoleE.Player || unitData.AimAmount >= 1)
							{
								Invs.Inv(opponentUnit.IsCanTakeDamage, "_battleData.GetUnitData(opponentId).IsCanTakeDamage", opponentId, unitData.Model.Role);
								_opponentId.Value = opponentId;
								currentWeaponParams.ShotTime = batData.BattleTime;
								_shootingStarted.Value = true;
								Fsm.Event("DoQuickShot");
							}
						}
					}
				}
			}
			finally
			{
				//Вернул досрочный выход из метода, поэтому _swapGrenadesLock в конце возможно не будет автоматически выключен
				//Фиксим это
				if (_isLastEnterIsShot && !isLeaveAttack && !doubleDo && unitData != null)
				{
					// Cleared only when the previous update attacked, this one left before the
					// attack stage, and no super shot was taken.
					unitData._swapGrenadesLock = false;
				}

				_isLastEnterIsShot = isLeaveAttack;
			}
		}

		private void DoReload(UnitBattleData unit, WeaponParams currentWeaponParams)
		{
			// A player with no reserve ammo gets a NoAmmo command and no reload event; every other
			// unit clears its threat state and reloads.
			if (unit.Model.Role == ModelUnit.RoleE.Player && unit.Model.CurrentInBattleWeaponParams.TotalAmmo == 0)
			{
				//Игроку больше заряжать нечего
				CommandsStreams.Main.OnNext(new NoAmmo(unit.Model.Id));
				return;
			}

			unit.DontThreat(_shootingStarted, _doThreat, _doBotShield);
			Fsm.Event("FullReloadAmmo");
			return;
		}

		private bool TrySwitchToFirstWeaponWhenNoAmmoInSecondWeapon(UnitBattleData unit, WeaponParams currentWeaponParams)
		{
			// A player on the heavy weapon with an empty magazine and an empty reserve requests
			// slot 0 and reports NoAmmo.
			if (_unitRole == ModelUnit.RoleE.Player &&
				unit.Model.CurrentInBattleWeaponSlot == ModelUnit.CurrentWeaponSlotE.HeavyWeapon &&
				currentWeaponParams.AmmoCount == 0 &&
				currentWeaponParams.TotalAmmo == 0)
			{
				CommandsStreams.Main.OnNext(new SwitchWeaponButtonClicked(0));
				CommandsStreams.Main.OnNext(new NoAmmo(unit.Id));
				return true;
			}
			return false;
		}

		private bool TryFullReloadWhenSit(UnitBattleData unit, WeaponParams currentWeaponParams)
		{
			// The MaxAmmo <= 0 exit also keeps the ratio below from dividing by zero.
			if (_unitRole != ModelUnit.RoleE.Player || unit.Model.Pose != ChangePose.PoseE.Sit || currentWeaponParams.MaxAmmo <= 0)
			{
				return false;
			}

			// A TotalAmmo of -1 allows a reload, as does a reserve that is positive and larger
			// than the magazine count.
			var isCanFullReload = currentWeaponParams.TotalAmmo == -1;
			if (!isCanFullReload && currentWeaponParams.TotalAmmo > 0 && currentWeaponParams.TotalAmmo > currentWeaponParams.AmmoCount)
			{
				isCanFullReload = true;
			}

			if (isCanFullReload)
			{
				int autoReloadPercent = ModelGame.I.ServerData.SettingsBattle.AutoReloadAmmoWhenSitPercent;
				if (autoReloadPercent > 0)
				{
					// For example, with AmmoCount 3 and MaxAmmo 10 the ratio is 0.3, and the
					// reload fires if that is below the normalized setting; a setting of zero or
					// less disables this.
					if ((float)currentWeaponParams.AmmoCount / currentWeaponParams.MaxAmmo < Utils.GetNormalizedPercent(autoReloadPercent))
					{
						Fsm.Event("FullReloadAmmo");
						return true;
					}
				}
			}
			return false;
		}

		private bool IsNeedReload(BattleData battleData, UnitBattleData unit)
		{
			// Melee units never reload.
			if (unit.Model.IsMeleeAttack())
			{
				return false;
			}

			WeaponParams curParams = unit.Model.CurrentInBattleWeaponParams;
			//Нужна ли перезарядка
			bool isNeedReload = curParams.AmmoCount <= 0 || _reloadTime.Value > 0;

			// An ally's ForceReload is consumed once and adds a reload only when the magazine is
			// not full.
			if (unit.Model.Role == ModelUnit.RoleE.Ally && unit.ForceReload)
			{
				unit.ForceReload = false;
				if (!isNeedReload)
				{
					if (curParams.AmmoCount < curParams.MaxAmmo)
					{
						isNeedReload = true;
					}
				}
			}

			// Compares references, so _doFullReload applies to the battle's own player unit only.
			return isNeedReload || ((object)battleData.PlayerUnit == (object)unit && _doFullReload.Value);
		}

		private bool DowngradeGrenadeAimAmount(UnitBattleData unit, WeaponParams currentWeapon, bool onlyCheck)
		{
			// For example, with aim 0.2 at or below StopShotAim and Timeout 5, the wait becomes 4
			// and automatic mode ends; otherwise accuracy is subtracted unless onlyCheck is set.
			var shotIsImpossible = unit.AimAmountNonPlayer <= currentWeapon.StopShotAim;
			if (shotIsImpossible)
			{
				unit._isInNonPlayerAutomaticMode = false;
				_waitAimRestoreTime.Value = (1 - unit.AimAmountNonPlayer) * currentWeapon.Timeout;
				return false;
			}

			if (!onlyCheck)
			{
				unit.AimAmountNonPlayer -= currentWeapon.AccuracyDownNormalize;
			}
			return true;
		}

		private bool DowngradeAimAmount(UnitBattleData unit, WeaponParams currentWeapon)
		{
			// Uses the same aim check as the grenade version, but stores the deduction in
			// SubAimAmountNonPlayer instead of subtracting it directly.
			var shotIsImpossible = unit.AimAmountNonPlayer <= currentWeapon.StopShotAim;
			if (shotIsImpossible)
			{
				unit._isInNonPlayerAutomaticMode = false;
				_waitAimRestoreTime.Value = (1 - unit.AimAmountNonPlayer) * currentWeapon.Timeout;
				return false;
			}
			unit.SubAimAmountNonPlayer = currentWeapon.AccuracyDownNormalize;
			return true;
		}

		/// <summary>
		/// Validate to time before shooting
		/// </summary>
		private bool IsAttackAllowed(UnitBattleData unit)
		{
			// Sniper units are blocked while the mode is on, and other units must stand unless
			// they are healers. Melee always passes.
			ModelUnit.RoleE unitRole = unit.Model.Role;
			if (unit.SniperShotMode != null)
			{
				if (unit.SniperShotMode.IsModeOn)
				{
					return false;
				}
			}
			else if (unit.Model.Pose != ChangePose.PoseE.StandUp && !unit.IsHealer)
			{
				return false;
			}


			WeaponParams currentWeapon = unit.Model.CurrentInBattleWeaponParams;

			if (unit.Model.IsMeleeAttack())
			{
				return true;
			}

			// A non-player automatic weapon with no pending shot goes through the aim downgrade; a
			// bot reselects its target when it enters automatic mode. Other non-players always
			// pass.
			if (unit.Model.Role != ModelUnit.RoleE.Player && currentWeapon.IsAutomatic)
			{
				if (!_doShot.Value)
				{
					if (!DowngradeAimAmount(unit, currentWeapon))
					{
						return false;
					}
					else
					{
						if (!unit._isInNonPlayerAutomaticMode && unitRole == ModelUnit.RoleE.Bot)
						{
							unit.ReSelectTargetForBot();
						}
						unit._isInNonPlayerAutomaticMode = true;
						return true;
					}
				}
			}
			else if (unitRole != ModelUnit.RoleE.Player)
			{
				return true;
			}
			else if (currentWeapon.ShotTime >= 0 && ModelGame.I.BattleData.BattleTime - currentWeapon.ShotTime >= currentWeapon.ShotPeriod &&
				currentWeapon.IsAutomatic)
			{
				_doShot.Value = true;
				currentWeapon.ShotTime = -1;
			}

			// Any pending shot is consumed here, and that includes the case of a non-player
			// automatic weapon with _doShot already set.
			if (_doShot.Value)
			{
				_doShot.Value = false;
				return true;
			}

			return false;
		}
	}
}
