/*
 * Resolves attacks in the local battle simulation. ExecuteShot fills an ExecuteShot message and
 * gets the damage from CalculateDamage. It then applies the damage in two phases: an immediate
 * ApplyDamage whose callback publishes messages and schedules a timed event, and a second
 * ApplyDamage inside that event that lands the hit and handles death or headshot effects.
 * CalculateDamage builds a list of (damage type, amount) pairs, runs it through bonuses,
 * dispersion, armor, dodge and shield steps using the percent helpers below, and returns DoT and
 * shield figures alongside it. Wings, psy and freeze shots follow the same publish-then-delay
 * pattern on battleData._timeEventsQueue, and results are published on CommandsStreams.Main.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ServerData;
using Evolution.Protocols.Battle;
using HutongGames.PlayMaker;
using Assets.Plugins.Common;
using Evolution.GameModel;

namespace Evolution.Battle.LocalServer
{
	/// <summary>
	/// Расчет урона от выстрелов
	/// </summary>
	static class ShotDamageCalculation
	{
		/// <summary>
		/// Параметры выстрела
		/// </summary>
		public class ShotParams
		{
			/// <summary>
			/// Всегда уклонение
			/// </summary>
			public bool AlwaysDodge;

			/// <summary>
			/// Никогда не уклоняться
			/// </summary>
			public bool NeverDodge;

			/// <summary>
			/// Всегда критический выстрел
			/// </summary>
			public bool AlwaysCrit;

			/// <summary>
			/// Никогда критический выстрел
			/// </summary>
			public bool NeverCrit;

			/// <summary>
			/// Тратить ли патроны в обойме?
			/// </summary>
			public bool SpendAmmo = true;

			/// <summary>
			/// Является врагом и выстрел от снайпера?
			/// </summary>
			public bool IsBotSniperShot;

			/// <summary>
			/// Процент добавочного урона
			/// </summary>
			public int DamageBonus;

			/// <summary>
			/// Copied into the outgoing message's Type. Headshot turns off the armored flag and
			/// some shield handling, BotHeadshot matters when a sniper bot hits the player, and
			/// Supershot swaps in the super-shot delay.
			/// </summary>
			public ExecuteShot.TypeE ShotType = Evolution.Protocols.Battle.ExecuteShot.TypeE.Normal;

			/// <summary>
			/// Weapon the shot was fired with. CalculateDamage checks it for shotgun distance
			/// falloff, and the delayed hit passes its Item to the target's DoT.
			/// </summary>
			public readonly WeaponParams AttackWeapon;

			/// <summary>
			/// Backing field for WaitAfterShotTime; ExecuteShot overwrites it on every call, so any
			/// value set beforehand is lost.
			/// </summary>
			float _waitAfterShotTime;

			/// <summary>
			/// For a super shot, the wait time comes from the super-shot animation and an empty
			/// magazine doesn't shorten it. The super-shot bonus percent is also added, the
			/// target's wings mode doesn't cancel the hit, and shield absorption is re-checked at
			/// impact.
			/// </summary>
			public bool IsSuperShot;

			public ShotParams(WeaponParams attackWeapon)
			{
				AttackWeapon = attackWeapon;
			}

			/// <summary>
			/// Время пальбы
			/// </summary>
			public float WaitAfterShotTime
			{
				get { return _waitAfterShotTime; }
				set { _waitAfterShotTime = value; }
			}

			/// <summary>
			/// Optional PlayMaker variable. When it is set, ExecuteShot copies the final wait time
			/// into it so a state machine can pick it up.
			/// </summary>
			public FsmFloat WaitAfterShotTimeFsmVar;

			public override string ToString()
			{
				// Logs the flags that steer the shot; AttackWeapon and the wait time are not
				// included.
				return Utils.ParamsToString("SpenAmmo", SpendAmmo, "AlwaysDodge", AlwaysDodge, "NeverDodge", NeverDodge,
					"AlwaysCrit", AlwaysCrit, "NeverCrit", NeverCrit, "IsBotSniperShot", IsBotSniperShot, "DamageBonus", DamageBonus, "ShotType", ShotType, "IsSuperShot", IsSuperShot);
			}
		}

		/// <summary>
		/// Mutates shotParams as it goes, so the caller can read WaitAfterShotTime afterwards.
		/// Nothing is applied when the opponent can't take damage, although ammo is still spent and
		/// the message is still built.
		/// </summary>
		public static void ExecuteShot(
			BattleData battleData,
			UnitBattleData attackerData, UnitBattleData opponentData,
			ShotParams shotParams)
		{
			// Melee attacks never use ammo and can never be dodged; this overrides whatever the
			// caller passed in.
			bool isMeleeAttack = attackerData.Model.IsMeleeAttack();
			if (isMeleeAttack)
			{
				shotParams.SpendAmmo = false;
				shotParams.NeverDodge = true;
			}

			// A raised shield only sets NeverCrit. TryCrit checks crit-on-near weapons and
			// threatened targets before that flag, so those crits still land on a shielded target.
			if (opponentData.Model.IsShieldOn) {
				shotParams.NeverCrit = true;
			}

			var attackerWeapon = attackerData.Model.CurrentInBattleWeaponParams;
			var attackerRole = attackerData.Model.Role;
			var opponentRole = opponentData.Model.Role;

			var msg = new ExecuteShot(attackerData, opponentData) { Type = shotParams.ShotType };

			// Players, automatic weapons and bot sniper shots wait for the weapon's ShotPeriod;
			// other bot shots use the message's Timeout.
			if (attackerRole == ModelUnit.RoleE.Player || 
				(attackerRole != ModelUnit.RoleE.Player && attackerWeapon.IsAutomatic) ||
				shotParams.IsBotSniperShot
				) {
				shotParams.WaitAfterShotTime = attackerWeapon.ShotPeriod;
			} else {
				shotParams.WaitAfterShotTime = msg.Timeout;
			}

			// Super shots ignore both choices above and wait for the length of their animation.
			if (shotParams.IsSuperShot)
			{
				shotParams.WaitAfterShotTime = battleData.GetSupershotAnimationLength(attackerData);
			}

			// SpendSingleAmmo returns the count left, which goes into the message. If that count
			// reaches zero on an ordinary shot, the wait is cut to a tenth; for example, a 0.5 s
			// period becomes 0.05 s.
			if (shotParams.SpendAmmo)
			{
				int ammoCount = attackerWeapon.SpendSingleAmmo();
				msg.Ammo = ammoCount;
				if (ammoCount <= 0 && !shotParams.IsSuperShot)
				{
					shotParams.WaitAfterShotTime *= 0.1f;
				}
			}
			else
			{
				msg.Ammo = attackerWeapon.AmmoCount;
			}

			// Mirrors the final wait time into the state machine variable, after every adjustment
			// above.
			if (shotParams.WaitAfterShotTimeFsmVar != null)
				shotParams.WaitAfterShotTimeFsmVar.Value = shotParams.WaitAfterShotTime;

			var isVulnerableInMove = false;

			// The out flag received here is CalculateDamage's isMiss, which is true only after a
			// dodge. isVulnerableInMove therefore means "the shot was dodged".
			var damagesTuple = CalculateDamage(battleData, attackerData, opponentData, shotParams, isMeleeAttack, out msg.IsCrit, out msg.Damage, out isVulnerableInMove);

			// damages is the same list object as damagesTuple.Item1. Clearing it below also
			// empties what the delayed hit reads, which in turn skips the DoT step there.
			var damages = damagesTuple.Item1;

			// Zero damage (from a dodge, immunity or a full reduction) is reported as a miss.
			if (msg.Damage <= 0)
			{
				msg.IsMiss = true;
			}

			// The armored-miss image is shown only when the shot was not dodged but still dealt
			// nothing to an armored target.
			bool showArmoredMissImage = (!isVulnerableInMove && msg.Damage <= 0 && opponentData.Model.IsArmored);

			// The first entry's type labels the whole shot. In the ammo-buff path that entry is
			// the merged ammo type.
			if (damages.Count > 0)
			{
				msg.DamageType = damages[0].Item1;
			}

			if (msg.Damage == 0)
				damages.Clear();

			// This is captured now so the delayed hit can still tell whether the target was in
			// wings mode when the shot was fired. Apart from super shots, such a target takes
			// nothing.
			var isOpponentDataInWingsMode = opponentData.IsInWingsMode;
			if (isOpponentDataInWingsMode && !shotParams.IsSuperShot)
			{
				damages.Clear();
				msg.Damage = 0;
				msg.IsMiss = true;
			}

			if (attackerRole == ModelUnit.RoleE.Player)
			{
				if (attackerData.Fsm != null)
				{
					// A player's shot shortens InSelectTime by AccuracyDownPercent of the weapon
					// timeout. The message carries the complement of AimAmount; for example, aim
					// 0.3 is sent as 0.7.
					var time = attackerWeapon.Timeout;
					attackerData.InSelectTime -= Utils.GetPercent(time, attackerWeapon.AccuracyDownPercent);
				}

				{
					msg.AimAmount = 1 - attackerData.AimAmount;
				}
			}

			if (opponentData.IsCanTakeDamage)
			{
				// The melee weapon is attached only to melee attacks; ranged shots pass null.
				var dmgMsg = new ShowAttackDamage(msg, isMeleeAttack ? attackerData.Model.MeleeWeapon : null, showArmoredMissImage);
				LogDamage(battleData, dmgMsg);
				// The first ApplyDamage call passes false; the delayed call inside the time event
				// passes true. The callback publishes the attack message, picks the impact delay
				// and schedules that event.
				opponentData.ApplyDamage(attackerData, msg.Damage, "attack", false, (newHealth, appliedDamage) =>
					{
						if (isMeleeAttack)
						{
							CommandsStreams.Main.OnNext(new ExecuteMeleeAttack(msg));
						}
						else
						{
							// Forcing IsCrit on the damage message makes a bot sniper hit play the
							// headshot animation.
							if (shotParams.IsBotSniperShot)
							{
								// Вернуть анимацию когда был headshot
								dmgMsg.IsCrit = true;
							}

							CommandsStreams.Main.OnNext(msg);
						}

						// Melee uses the battle's melee timer and ranged shots use the travel
						// delay from ShotDamageDelay.
						var delay = 0f;
						if (isMeleeAttack)
						{
							delay = battleData.GetMeleeAttackTimer(attackerData);
						}
						else
						{
							delay = ShotDamageDelay(attackerData, opponentData);
						}

						// Player and ally hits land instantly unless they are headshots; a
						// player's headshot also lands instantly. Bot shots, and headshots by
						// allies, keep the delay.
						if (shotParams.ShotType != Evolution.Protocols.Battle.ExecuteShot.TypeE.Headshot)
						{
							if (attackerRole == ModelUnit.RoleE.Ally
							     || attackerRole == ModelUnit.RoleE.Player)
							{
								delay = 0;
							}
						}
						else
						{
							if (shotParams.ShotType == Evolution.Protocols.Battle.ExecuteShot.TypeE.Headshot && attackerRole == ModelUnit.RoleE.Player)
								delay = 0;
						}

						// A super shot always uses its own timer, whatever was chosen above.
						if (shotParams.ShotType == Evolution.Protocols.Battle.ExecuteShot.TypeE.Supershot)
						{
							delay = battleData.GetSupershotTimer(attackerData);
						}

						// Only melee gets a custom clock. While the attacker is slowed
						// (SlowTimeLeft > 0), the delay advances by Time.deltaTime scaled by
						// TimeK. Null leaves the queue on its default timing.
						Func<float> getDeltaTime = null;
						{
							if (isMeleeAttack)
							{
								getDeltaTime = () =>
									{
										return attackerData.SlowTimeLeft > 0 ? Time.deltaTime * attackerData.TimeK : Time.deltaTime;
									};
							}
						}

						battleData._timeEventsQueue.StartOneShotTimeEvent(opponentData, delay, getDeltaTime, () =>
							{
								// These checks run at impact, not at fire time. A melee attacker
								// who lost all health or died in the meantime cancels the hit,
								// unless the weapon is meant to kill its user after the attack.
								if (attackerData.Model.IsMeleeAttack() && attackerData.IsNoHealth)
								{
									// Ближний бой отменяется, если атакующий погиб до прихода пули
									return;
								}

								if (isMeleeAttack && attackerData.IsDead &&
								    !attackerData.Model.CurrentInBattleWeaponParams.IsKillSelfAfterAttack)
								{
									return;
								}

								// A target that has entered wings mode by the time of impact takes
								// nothing from the delayed hit.
								if (opponentData.IsInWingsMode)
								{
									return;
								}

								// DoT is added only if the damage list still has entries. A
								// zero-damage shot or a wings-mode target empties the list
								// earlier, so no DoT is added.
								if (damagesTuple.Item2 > 0 && damagesTuple.Item1.Count > 0)
								{
									opponentData.AddDotDamage(shotParams.AttackWeapon.Item, damagesTuple.Item2, damagesTuple.Item1[0].Item1);
								}

								// The shield state is read again at impact. If a super shot was
								// calculated against a shield that has since dropped, the absorbed
								// amount (Item3) is added back. If a shield was raised after a bot
								// super shot was calculated without one, the would-be absorption
								// (Item4) is subtracted.
								if (shotParams.IsSuperShot)
								{
									if (damagesTuple.Item3 > 0 && !opponentData.Model.IsShieldOn)
									{
										msg.Damage += damagesTuple.Item3;
										dmgMsg.Damage = msg.Damage;
									}
									else if (opponentData.Model.IsShieldOn && damagesTuple.Item3 == 0 && damagesTuple.Item4 > 0)
									{
										msg.Damage -= damagesTuple.Item4;
										dmgMsg.Damage = msg.Damage;
                                    }
								}

								// The trailing flag is true only for a headshot on a bot. The
								// callback receives the target's new health.
								opponentData.ApplyDamage(attackerData, msg.Damage, "attack", true, (int z, int zz) =>
									{
										msg.EnemyHealth = z;

										// The damage popup is suppressed when the target was in
										// wings mode at fire time.
										if (!isOpponentDataInWingsMode)
											CommandsStreams.Main.OnNext(dmgMsg);

										if (msg.EnemyHealth <= 0)
										{
											// When a headshot or a sniper shot kills its target,
											// the unit's SendUnitDie FSM flag is cleared and its
											// laser sight is turned off. Other bot kills by the
											// player are counted per weapon in WeaponKilled.
											if (msg.Type == Evolution.Protocols.Battle.ExecuteShot.TypeE.Headshot || shotParams.IsBotSniperShot)
											{
												if (opponentData.Fsm != null)
												{
													opponentData.Fsm.Fsm.Variables.GetFsmBool("SendUnitDie").Value = false;
												}
												CommandsStreams.Main.OnNext(new LaserSight(opponentData.Id, false));
											}
											else if (opponentRole == ModelUnit.RoleE.Bot && attackerRole == ModelUnit.RoleE.Player)
											{
												// Добавляем к счетчику количество убитых ботов
												Utils.IncValue(battleData.WeaponKilled, attackerWeapon.Item);
											}

											// Player units get a pre-death hook before the
											// KillEnemy message that every kill sends.
											if (msg.EnemyHealth <= 0 && opponentData.Model.Role == ModelUnit.RoleE.Player)
											{
												opponentData.OnPlayerUnitPredeath();
											}

											CommandsStreams.Main.OnNext(new KillEnemy(msg.MyId, msg.EnemyId));
										}
										else
										{
											// A surviving target hit by a headshot takes the extra
											// headshot handling. For the player this happens on a
											// bot sniper's BotHeadshot; for others, on a
											// non-sniper Headshot, which also turns off the laser.
											if (opponentRole == ModelUnit.RoleE.Player
												&& msg.Type == Evolution.Protocols.Battle.ExecuteShot.TypeE.BotHeadshot
												&& shotParams.IsBotSniperShot
												&& !msg.IsMiss)
											{
												// Считаем что выстрелили в голову
												opponentData.ApplyHeadshotDamage();
											}

											if (msg.Type == Evolution.Protocols.Battle.ExecuteShot.TypeE.Headshot && !shotParams.IsBotSniperShot && !msg.IsMiss)
											{
												opponentData.ApplyHeadshotDamage();
												CommandsStreams.Main.OnNext(new LaserSight(opponentData.Id, false));
											}
										}
									}, shotParams.ShotType == Evolution.Protocols.Battle.ExecuteShot.TypeE.Headshot && opponentRole == ModelUnit.RoleE.Bot);
							});

						// Самоликвидация после атаки
						if (attackerData.Model.IsKillSelfAfterAttack)
						{
							// Self-destruct is sent from the first callback, so it goes out before
							// the delayed hit lands.
							CommandsStreams.Main.OnNext(new KillEnemy(attackerData.Id, opponentData.Id));
						}

					}, false);
			}
		}

		/// <returns>Список урона по типам, урон от DoT, урон, поглощенный щитом, урон, который поглотил бы щит</returns>
		static Tuple<List<Tuple<string, int>>, int, int, int> CalculateDamage(
			BattleData battleData, UnitBattleData attacker, UnitBattleData opponent, ShotParams shotParams,
			bool isMeleeAttack, out bool isCrit, out int damageSum, out bool isMiss)
		{
			// isMiss stays false unless TryDodge succeeds below.
			isMiss = false;
			// Headshots, and targets that IsInThreat reports as threatened, are treated as
			// unarmored when the armor table is looked up.
			var opponentIsArmored = opponent.Model.IsArmored;

			if (shotParams.ShotType == Evolution.Protocols.Battle.ExecuteShot.TypeE.Headshot)
			{
				opponentIsArmored = false;
			}
			else if (opponent.IsInThreat())
			{
				opponentIsArmored = false;
			}

			// True only for the player's own headshots, not for bot sniper shots. It skips the
			// style bonus and the shield, and applies the target's SniperShotDamagePercent.
			var isHeadShotForReceiptFon = shotParams.ShotType == Evolution.Protocols.Battle.ExecuteShot.TypeE.Headshot && !shotParams.IsBotSniperShot;

			var damagesList = new List<Tuple<string, int>>();
			int dotDamage = 0;

			// A positive ForcedAmmoCount marks a lucky reload. Each shot uses up one, and the
			// damage bonus is added further down.
			bool isLuckyReload = false;
			if (attacker.Model.CurrentInBattleWeaponParams.ForcedAmmoCount > 0)
			{
				// Lucky reload
				attacker.Model.CurrentInBattleWeaponParams.ForcedAmmoCount--;
				isLuckyReload = true;
			}

			// Percent of damage kept when the target is immune to a type;
			// CalculateDamageWithoutArmor applies it per type.
			int immLeaveDamage = opponent.Model.Immunitet;

			// Crit is rolled before any damage is computed, so one result multiplies every damage
			// type.
			isCrit = TryCrit(battleData._random, attacker.Model, opponent.Model, shotParams);

			string ammoDamageType = null;
			bool ammoIsImm = false;
			BattleData.Buff buff = null;
			{
				var isPlayerSideAttacker = attacker.IsPlayerSide;
				// Only player-side attackers use an active ammo buff. The first matching skill, in
				// the order checked, sets the damage type and the immunity flag to use.
				if (isPlayerSideAttacker)
				{
					buff = battleData.GetActiveBuff(ServerData.Item.TypeE.Ammo);
					if (buff != null)
					{
						var buffItem = buff.Item;
						if (buffItem.IsHasSkill("Damage"))
						{
							ammoDamageType = "Damage";
							ammoIsImm = opponent.Model.ImmNormal;
						}
						else if (buffItem.IsHasSkill("DamTypeSpecial"))
						{
							ammoDamageType = "DamTypeSpecial";
							ammoIsImm = opponent.Model.ImmEnergy;
						}
						else if (buffItem.IsHasSkill("DamTypeChemical"))
						{
							ammoDamageType = "DamTypeChemical";
							ammoIsImm = opponent.Model.ImmChemical;
						}
						else if (buffItem.IsHasSkill("DamageTypeCombastion"))
						{
							ammoDamageType = "DamageTypeCombastion";
							ammoIsImm = opponent.Model.ImmCombastion;
						}
						else if (buffItem.IsHasSkill("DamTypeFire"))
						{
							ammoDamageType = "DamTypeFire";
							ammoIsImm = opponent.Model.ImmFire;
						}
					}
				}
			}

			var damageMainNormal = attacker.Model.DamageMainNormal;
			var damageMainFire = attacker.Model.DamageMainFire;
			var damageMainEnergy = attacker.Model.DamageMainEnergy;
			var damageMainChemical = attacker.Model.DamageMainChemical;
			var damageMainCombastion = attacker.Model.DamageMainCombastion;

			// Without an ammo type, each non-zero base damage is kept under its own type and
			// checked against its own immunity.
			if (ammoDamageType == null)
			{
				// Без патронов

				// Normal
				CalculateDamageWithoutArmor(damagesList, ref dotDamage, isCrit, "Damage",
					damageMainNormal, opponent.Model.ImmNormal, immLeaveDamage, opponentIsArmored, attacker.IsPlayerSide);

				// Fire
				CalculateDamageWithoutArmor(damagesList, ref dotDamage, isCrit, "DamTypeFire",
					damageMainFire, opponent.Model.ImmFire, immLeaveDamage, opponentIsArmored, attacker.IsPlayerSide);

				// Chemical
				CalculateDamageWithoutArmor(damagesList, ref dotDamage, isCrit, "DamTypeChemical",
					damageMainChemical, opponent.Model.ImmChemical, immLeaveDamage, opponentIsArmored, attacker.IsPlayerSide);

				// Combastion
				CalculateDamageWithoutArmor(damagesList, ref dotDamage, isCrit, "DamageTypeCombastion",
					damageMainCombastion, opponent.Model.ImmCombastion, immLeaveDamage, opponentIsArmored, attacker.IsPlayerSide);

				// Energy
				CalculateDamageWithoutArmor(damagesList, ref dotDamage, isCrit, "DamTypeSpecial",
					damageMainEnergy, opponent.Model.ImmEnergy, immLeaveDamage, opponentIsArmored, attacker.IsPlayerSide);
			}
			else
			{
				// With an ammo buff, all five base values are converted to the ammo's type and
				// immunity. They are then merged into one entry; for example, 20 normal plus 15
				// fire under fire ammo gives ("DamTypeFire", 35) before crit or immunity is
				// applied.
				battleData.UseBuff(buff);

				// С патронами
				CalculateDamageWithoutArmor(damagesList, ref dotDamage, isCrit, ammoDamageType, damageMainNormal,
					ammoIsImm, immLeaveDamage, opponentIsArmored, attacker.IsPlayerSide);

				CalculateDamageWithoutArmor(damagesList, ref dotDamage, isCrit, ammoDamageType, damageMainFire,
					ammoIsImm, immLeaveDamage, opponentIsArmored, attacker.IsPlayerSide);

				CalculateDamageWithoutArmor(damagesList, ref dotDamage, isCrit, ammoDamageType, damageMainChemical,
					ammoIsImm, immLeaveDamage, opponentIsArmored, attacker.IsPlayerSide);

				CalculateDamageWithoutArmor(damagesList, ref dotDamage, isCrit, ammoDamageType, damageMainCombastion,
					ammoIsImm, immLeaveDamage, opponentIsArmored, attacker.IsPlayerSide);

				// Energy
				CalculateDamageWithoutArmor(damagesList, ref dotDamage, isCrit, ammoDamageType, damageMainEnergy,
					ammoIsImm, immLeaveDamage, opponentIsArmored, attacker.IsPlayerSide);

				if (damagesList.Count > 0)
				{
					int sum = 0;
					foreach (var iDamage in damagesList)
					{
						sum += iDamage.Item2;
					}

					damagesList = new List<Tuple<string, int>>()
						{
							Tuple.Create(damagesList[0].Item1, sum)
						};
				}
			}

			// Grow skills on the buff raise each entry by a percent or by a flat amount. The buff
			// is marked used for each grow skill present, unless the ammo path has already done
			// so.
			if (buff != null)
			{
				var skill = buff.Item.GetSkillNT<SkillInt>("GrowDamagePercents");
				if (skill != null && skill.ValueAsInt > 0)
				{
					if (ammoDamageType == null)
						battleData.UseBuff(buff);

					for (int i = 0; i < damagesList.Count; i++)
					{
						damagesList[i] = Tuple.Create(damagesList[i].Item1, damagesList[i].Item2 + Utils.GetPercent(damagesList[i].Item2, skill.ValueAsInt));
					}
				}

				skill = buff.Item.GetSkillNT<SkillInt>("GrowDamageAbs");
				if (skill != null && skill.ValueAsInt > 0)
				{
					if (ammoDamageType == null)
						battleData.UseBuff(buff);

					for (int i = 0; i < damagesList.Count; i++)
					{
						damagesList[i] = Tuple.Create(damagesList[i].Item1, damagesList[i].Item2 + skill.ValueAsInt);
					}
				}
			}

			// Суммарный бонус к урону
			int bonus = 0;
			// Lucky reload, bot sniper and captain bonuses are summed and applied in one step. For
			// example, 10 + 20 raises each entry by 30%.
			int luckyBonus = ModelGame.I.ServerData.SettingsBattle.LuckyReloadDamageBonusPercents;
			if (isLuckyReload && luckyBonus > 0)
			{
				bonus += luckyBonus;
			}

			int sniperBonusPercent = ModelGame.I.ServerData.SettingsBattle.BotSniperShotModeDamagePercent;
			if (shotParams.IsBotSniperShot && sniperBonusPercent > 0)
			{
				bonus += sniperBonusPercent;
			}

			// A non-captain bot gets the commander bonus while any living, damageable captain is
			// found among the battle's OpponentUnits; negative settings count as zero.
			if (attacker.Model.Role == ModelUnit.RoleE.Bot && attacker.Model.InGroupType != UnitInGroup.TypeE.Capitan)
			{
				if (ModelGame.I.BattleData.OpponentUnits.Find(x => x.Model.InGroupType == UnitInGroup.TypeE.Capitan && !x.IsDead && x.IsCanTakeDamage) != null)
				{
					bonus += Mathf.Max(0, ModelGame.I.ServerData.SettingsBattle.BotCommanderDamageBonus);
				}
			}

			if (bonus > 0)
			{
				AddDamagePercent(damagesList, bonus);
			}

			// Бонус сверхвыстрела
			if (shotParams.IsSuperShot)
			{
				// Applied separately from the sum above, so the two compound. For example, 100
				// becomes 130 after a 30% bonus, then 195 after a 50% super-shot bonus.
				AddDamagePercent(damagesList, attacker.SuperShotBonusPercent);
			}

			// Подсчитать сумму и рассчитать одну цифру дамаги
			damageSum = 0;
			if (damagesList.Count > 0)
			{
				var dispersion = (int)ModelGame.I.ServerData.SettingsBattle.DamageDispersion;
				if (dispersion > 0)
				{
					// The roll is shifted down by dispersion so that acc is centred on zero.
					// ApplyDamagePercent then scales each entry to 100 + acc percent; for example,
					// acc -3 leaves 97%.
					var acc = battleData._random.Random(0, 2 * dispersion + 1) - dispersion;
					if (acc != 0)
					{
						ApplyDamagePercent(damagesList, 100 + acc, "damage dispersion");
					}
				}

				// Умения бафанули урон
				AddDamagePercent(damagesList, shotParams.DamageBonus);

				// Стиль
				if (attacker.Model.Role == ModelUnit.RoleE.Player && battleData.StyleDamagePercent != 100 && !isHeadShotForReceiptFon)
				{
					// StyleDamagePercent is a total percent: 100 means no change, 120 adds 20% and
					// 80 removes 20%.
					ApplyDamagePercent(damagesList, battleData.StyleDamagePercent, "style damage");
				}

				#region Броня
				// Armor is a pool that soaks entries in list order. With armor 35 and entries 30
				// and 10: the first drops to 0 and the pool to 5, then the second drops to 5. With
				// armor 50, both entries reach 0 and 10 armor is left over, so the first entry is
				// set to 1.
				int oppArmor = Utils.Clamp(opponent.Model.Armor, 0, int.MaxValue);
				if (oppArmor > 0)
				{
					for (int i = 0; i < damagesList.Count; i++)
					{
						if (oppArmor == 0)
							break;

						var otherSum = Utils.Clamp(damagesList[i].Item2 - oppArmor, 0, damagesList[i].Item2);
						oppArmor -= damagesList[i].Item2 - otherSum;
						damagesList[i] = Tuple.Create(damagesList[i].Item1, otherSum);
					}

					if (oppArmor > 0)
					{
						damagesList[0] = Tuple.Create(damagesList[0].Item1, 1); // Минимум 1 дамаги
					}
				}
				#endregion


				// Пвп + бот доп дамаг
				if (ModelGame.I.BattleData.IsPvP && attacker.Model.Role == ModelUnit.RoleE.Bot)
				{
					// In PvP, bot attackers get an extra damage percent from the PvP settings; the
					// target's own BotDamageAddPercent is added after that.
					int otherBotPercent = ModelGame.I.ServerData.SettingsPvP.BonusAddEnemyDamagePercent;
					if (otherBotPercent > 0)
						AddDamagePercent(damagesList, otherBotPercent);
				}

				if (opponent.Model.BotDamageAddPercent > 0)
				{
					AddDamagePercent(damagesList, opponent.Model.BotDamageAddPercent);
				}

				// Снайпер
				if (isHeadShotForReceiptFon && opponent.Model.SniperShotDamagePercent > 0)
				{
					// SniperShotDamagePercent is a total percent applied only to the player's
					// headshots.
					ApplyDamagePercent(damagesList, opponent.Model.SniperShotDamagePercent, "analytics SniperShotDamagePercent");
				}

				foreach (var iDamage in damagesList)
				{
					damageSum += iDamage.Item2;
				}
			}

			// Подсчет уклонения
			if (TryDodge(battleData._random, attacker, opponent, shotParams))
			{
				// Уклонился
				for (int i = 0; i < damagesList.Count; i++)
				{
					damagesList[i] = Tuple.Create(damagesList[i].Item1, 0);
				}
				damageSum = 0;
				isMiss = true;
				isCrit = false;
				return Tuple.Create(damagesList, 0, 0, 0);
			}

			var serverSettings = ModelGame.I.ServerData.SettingsBattle;
			int receiveDamageFonPercentFirst = 0;
			int receiveDamageFonPercentFirstAbs = 0;

			// Уменьшение урона в зависимости от разного
			if (damageSum > 0 && damagesList.Count > 0)
			{
				// Shotgun falloff applies only to non-bot attackers. Near targets keep 100%, while
				// Far and Middle use their configured percents.
				if (attacker.Model.Role != ModelUnit.RoleE.Bot && shotParams.AttackWeapon.Item.IsShotgun())
				{
					// Дробящие виды оружия в зависимости от расстояния наносят разный урон, при дистанции Far и Middle урон снижается.
					var shotGunDistanceDamagePercent = 100;
					if (opponent.Model.Distance == MoveToDistance.DistanceE.Far)
						shotGunDistanceDamagePercent = ModelGame.I.ServerData.SettingsBattle.ShotgunFarDamagePercent;
					else if (opponent.Model.Distance == MoveToDistance.DistanceE.Middle)
						shotGunDistanceDamagePercent = ModelGame.I.ServerData.SettingsBattle.ShotgunMiddleDamagePercent;

					// LeaveDamagePercent rewrites every entry and recomputes damageSum, so the sum
					// stays in step with the list for the next step.
					LeaveDamagePercent(damagesList, ref damageSum, shotGunDistanceDamagePercent);
				}

				if (opponent.Model.Pose == ChangePose.PoseE.Sit)
				{
					LeaveDamagePercent(damagesList, ref damageSum, serverSettings.SitDamagePercent);
				}

				// Стиль брони
				if (opponent.Model.Role == ModelUnit.RoleE.Player && battleData.StyleArmorPercent != 100)
				{
					ApplyDamagePercent(damagesList, battleData.StyleArmorPercent, ref damageSum, "style armor");
				}

				// Щит
				bool countShield = !isHeadShotForReceiptFon && !isMeleeAttack && !shotParams.IsBotSniperShot;
				if (attacker.Model.CurrentInBattleWeaponParams.IsCritOnNear)
				{
					if (attacker.Model.Role == ModelUnit.RoleE.Bot)
					{
						// На ближней дистанции щит не учитывается
						if (attacker.Distance == MoveToDistance.DistanceE.Near)
							countShield = false;
					}
					else
					{
						// На ближней дистанции щит не учитывается
						if (opponent.Distance == MoveToDistance.DistanceE.Near)
							countShield = false;
					}
				}

				if (opponent.Model.IsShieldOn && countShield != false)
				{
					// The shield's percent depends only on the first entry's type: energy
					// ("DamTypeSpecial") uses ShildGetEnergyDamagePercent and any other type uses
					// ShildGetDamagePercent. The difference from the previous sum becomes Item3.
					var firstIsEnergy = damagesList[0].Item1 == "DamTypeSpecial";
					LeaveDamagePercent(damagesList, ref damageSum,
						!firstIsEnergy ? serverSettings.ShildGetDamagePercent : serverSettings.ShildGetEnergyDamagePercent, out receiveDamageFonPercentFirst);

					if (opponent.Model.Role == ModelUnit.RoleE.Player && receiveDamageFonPercentFirst > 0)
					{
						battleData.StatAbsorbedDamageShield += receiveDamageFonPercentFirst;
					}
				}
				else if (shotParams.IsSuperShot && attacker.Model.Role == ModelUnit.RoleE.Bot)
				{
					// A bot super shot against an unshielded target leaves the damage untouched
					// but records what a shield would have absorbed, as Item4, in case a shield is
					// up at impact.
					var firstIsEnergy = damagesList[0].Item1 == "DamTypeSpecial";
					receiveDamageFonPercentFirstAbs = CalculateAbsorbedDamage(damagesList, damageSum,
						!firstIsEnergy ? serverSettings.ShildGetDamagePercent : serverSettings.ShildGetEnergyDamagePercent);
				}
			}

			return Tuple.Create(damagesList, dotDamage, receiveDamageFonPercentFirst, receiveDamageFonPercentFirstAbs);
		}


		/// <summary>
		/// Крит?
		/// </summary>
		static bool TryCrit(RandomGenerator random, ModelUnit attacker, ModelUnit opponent, ShotParams shotParams)
		{
			// Крит на ближней дистанции
			if (attacker.CurrentInBattleWeaponParams.IsCritOnNear)
			{
				if (attacker.Role == ModelUnit.RoleE.Bot)
				{
					if (attacker.Distance == MoveToDistance.DistanceE.Near)
						return true;
				}
				else
				{
					if (opponent.Distance == MoveToDistance.DistanceE.Near)
						return true;
				}
			}

			// Засвеченная цель получает крит
			if (opponent._unitBattleData.IsInThreat() && shotParams.ShotType != Evolution.Protocols.Battle.ExecuteShot.TypeE.Headshot)
				return true;

			// Заранее известное
			if (shotParams.NeverCrit)
				return false;

			if (shotParams.AlwaysCrit)
				return true;

			// For example, skill 10 + bonus 5 + target modifier 3 gives an 18% chance.
			var prob = attacker.WeaponsSkillLevelPercent + attacker.BonusCrit + opponent.AddCritProbabilityPercent;
			return random.CheckProb100(prob);
		}

		/// <summary>
		/// Уклонился?
		/// </summary>
		static bool TryDodge(RandomGenerator random, UnitBattleData attacker, UnitBattleData opponent, ShotParams shotParams)
		{
			// AlwaysDodge wins over NeverDodge when both are set.
			if (shotParams.AlwaysDodge)
				return true;

			if (shotParams.NeverDodge)
				return false;

			var dodgePercent = BattleData.DodgeProb(attacker.Model, opponent.Model);
			// A roll at or above DodgeProb's value counts as a dodge. If that roll fails, the
			// target gets a second chance from its LuckPercent plus BonusLuck, truncated to int.
			var luck = random.Random(0, 100);
			if (luck >= dodgePercent)
				return true;

			double extraDodgePercent = opponent.Model.LuckPercent + opponent.Model.BonusLuck;
			if (random.CheckProb100((int)extraDodgePercent))
				return true;

			return false;
		}

		/// <summary>
		/// Adds percent to each entry and never lets an entry fall below 1; a zero or negative
		/// percent changes nothing. The out sum stays 0 in that case.
		/// </summary>
		static void AddDamagePercent(List<Tuple<string, int>> damages, int percent)
		{
			int damageSum;
			AddDamagePercent(damages, percent, out damageSum);
		}

		static void AddDamagePercent(List<Tuple<string, int>> damages, int percent, out int damageSum)
		{
			damageSum = 0;
			if (percent > 0)
			{
				for (int i = 0; i < damages.Count; i++)
				{
					var dmg = damages[i].Item2;
					var val = Utils.GetPercent(dmg, percent);
					dmg = Mathf.Max(1, dmg + val);
					damages[i] = Tuple.Create(damages[i].Item1, dmg);

					damageSum += dmg;
				}
			}
		}

		/// <summary>
		/// Logs each entry as a warning, with the prefix in front of the type and amount.
		/// </summary>
		static void PrintDamages(string prefix, List<Tuple<string, int>> damages)
		{
			foreach (var iDmg in damages)
			{
				Utils.LogWarning(prefix, iDmg.Item1, iDmg.Item2);
			}
		}

		static void ApplyDamagePercent(List<Tuple<string, int>> damages, int percent, string hint)
		{
			int damageSum = 0;
			ApplyDamagePercent(damages, percent, ref damageSum, hint);
		}

		/// <summary>
		/// percent is a total percent: 100 is a no-op and leaves damageSum as it was. Above 100 it
		/// delegates to AddDamagePercent (floor 1); below 100 it cuts each entry by the difference
		/// (floor 0). For example, 80 cuts an entry of 50 by GetPercent(50, 20).
		/// </summary>
		static void ApplyDamagePercent(List<Tuple<string, int>> damages, int percent, ref int damageSum, string hint)
		{
			percent -= 100;
			if (percent > 0)
			{
				AddDamagePercent(damages, percent, out damageSum);
			}
			else if (percent < 0)
			{
				percent = -percent;
				damageSum = 0;
				for (int i = 0; i < damages.Count; i++)
				{
					var dmg = damages[i].Item2;
					var leave = Utils.GetPercent(dmg, percent);
					dmg = Mathf.Max(0, dmg - leave);
					damages[i] = Tuple.Create(damages[i].Item1, dmg);
					damageSum += dmg;
				}
			}
		}

		/// <summary>
		/// Uses only the first table row whose damage type and armor state both match; with no
		/// match, the damage passes through unchanged. Negative percents count as 0.
		/// </summary>
		internal static Tuple<int, int> ApplyArmorDamagePercent(int damage, string damageType, bool isArmored, bool dotDamage)
		{
			var damageTable = ModelGame.I.ServerData.SettingsBattle.TableDamageArmorPercent;
			foreach (var i in damageTable)
			{
				if (damageType == i.DamageType.Code && 
					((isArmored && i.ArmorType == EtDamageTypeArmorType.ArmorTypeE.Armored) || (!isArmored && i.ArmorType == EtDamageTypeArmorType.ArmorTypeE.NoArmor)))
				{
					var percent = Mathf.Max(0, i.Percent);
					// For a DoT damage type with a percent above 100, the hit keeps its base value
					// and the excess becomes DoT. For example, 40 at 150% returns (40,
					// GetPercent(40, 50)).
					if (dotDamage && percent > 100)
					{
						return Tuple.Create(damage, Utils.GetPercent(damage, percent - 100));
					}
					else
					{
						damage = Utils.GetPercent(damage, percent);
					}
					break;
				}
			}

			return Tuple.Create(damage, 0);
		}

		/// <summary>
		/// Order per type: skip non-positive input, apply the armor table (player side only, which
		/// may add DoT), then crit, then immunity. Only entries still positive are added, so the
		/// list can end up empty.
		/// </summary>
		static void CalculateDamageWithoutArmor(List<Tuple<string, int>> damagesList, ref int dotDamage, bool isCrit, string damageType, int damage, bool isImm, int immLeaveDamage, bool isArmored, bool isPlayerSide)
		{
			if (damage <= 0)
				return;

			if (isPlayerSide)
			{
				var armored = ApplyArmorDamagePercent(damage, damageType, isArmored, Utils.IndexOf(UnitBattleData.DotDamage.DamageTypes, damageType) != -1);
				damage = armored.Item1;

				if (armored.Item2 > 0)
				{
					dotDamage += armored.Item2;
				}
			}

			// The Crit setting is a total percent of the damage, and it does not touch the DoT
			// already split off above.
			if (isCrit)
				damage = Utils.GetPercent(damage, ModelGame.I.ServerData.SettingsBattle.Crit);

			if (isImm)
				damage = Utils.GetPercent(damage, immLeaveDamage); // иммун

			if (damage > 0)
			{
				damagesList.Add(Tuple.Create(damageType, damage));
			}
		}

		static void LeaveDamagePercent(List<Tuple<string, int>> damages, ref int damageSum, int percent)
		{
			int damageSumAllowOnStart;
			LeaveDamagePercent(damages, ref damageSum, percent, out damageSumAllowOnStart);
		}

		/// <summary>
		/// Scales each entry to percent of itself. absorbSum is the incoming damageSum minus the
		/// new total, floored at 0, so the caller must pass the current sum; for example, 100 at
		/// 60% gives a total of 60 and an absorbSum of 40.
		/// </summary>
		static void LeaveDamagePercent(List<Tuple<string, int>> damages, ref int damageSum, int percent, out int absorbSum)
		{
			absorbSum = 0;
			int damageSumAllowOnStart = damageSum;
			damageSum = 0;
			for (int i = 0; i < damages.Count; i++)
			{
				var dmg = damages[i].Item2;
				var allow = Utils.GetPercent(dmg, percent);
				damages[i] = Tuple.Create(damages[i].Item1, allow);
				damageSum += allow;
			}

			absorbSum = Mathf.Max(0, damageSumAllowOnStart - damageSum);
		}

		/// <summary>
		/// Same arithmetic as LeaveDamagePercent, but it leaves the list untouched and returns only
		/// the amount that would be absorbed.
		/// </summary>
		static int CalculateAbsorbedDamage(List<Tuple<string, int>> damages, int damageSum, int percent)
		{
			int damageSumAllowOnStart = damageSum;
			damageSum = 0;
			for (int i = 0; i < damages.Count; i++)
			{
				var dmg = damages[i].Item2;
				var allow = Utils.GetPercent(dmg, percent);
				damageSum += allow;
			}

			return Mathf.Max(0, damageSumAllowOnStart - damageSum);
		}

		static void LogDamage(BattleData battleData, ShowAttackDamage msg)
		{
		}

		/// <summary>
		/// Iterates over a copy of targets, so the loop is unaffected if the list changes. With
		/// slot -1, the first living target's slot becomes the impact centre. Damage falls off by
		/// slot through GetGrenadeDamage.
		/// </summary>
		public static void ExecuteWingsShot(BattleData battleData, UnitBattleData attackerData, List<UnitBattleData> targets, int slot)
		{
			bool inited = false;
			foreach (var iTarget in targets.ToArray())
			{
				if (iTarget != null && !iTarget.IsDead)
				{
					if (slot == -1)
					{
						slot = iTarget.Slot;
					}

					var damage = BattleData.GetGrenadeDamage(attackerData.WingsShotDamage, slot, iTarget.Slot);
					if (damage > 0)
					{
						// One launch message is sent, for the first target that takes damage. If
						// no target takes any, the wings shot is hidden instead.
						if (!inited)
						{
							var msg = new ExecuteWingsShot(attackerData.Model, attackerData.Id, 0, damage, 0);
							CommandsStreams.Main.OnNext(msg);
						}

						inited = true;

						// Only the target in the centre slot gets the main-damage treatment.
						ExecuteWingsShot(battleData, attackerData, iTarget, damage, (slot == iTarget.Slot));
					}
				}
			}

			if (!inited)
			{
				CommandsStreams.Main.OnNext(new HideWingsShot(attackerData.Id));
			}
		}

		/// <summary>
		/// newHealth from the first ApplyDamage is captured and reused inside the second callback.
		/// The main target is released from slow and receives ApplyAwait. Its popup is deferred by
		/// 0.001 s only if it survives.
		/// </summary>
		static void ExecuteWingsShot(BattleData battleData, UnitBattleData attackerData, UnitBattleData opponentData, int damage, bool isMainDamage)
		{
			if (!opponentData.IsCanTakeDamage)
				return;

			opponentData.ApplyDamage(attackerData, damage, "wingsshot", false, (int newHealth, int appliedDamage) =>
				{
					if (opponentData != null)
					{
						opponentData.ApplyDamage(attackerData, damage, "wingsshot", true, (xx, zz) =>
							{
								if (isMainDamage)
								{
									opponentData.SlowOff();
								}

								if (isMainDamage && newHealth > 0)
								{
									opponentData.ApplyAwait();
									battleData._timeEventsQueue.StartOneShotTimeEvent(opponentData, 0.001f, null, () =>
										{
											var msg = new ShowAttackDamage(attackerData.Id, attackerData.Model, damage,
												opponentData.Id, newHealth, isMainDamage);
											CommandsStreams.Main.OnNext(msg);
										});
								}
								else
								{
									var msg = new ShowAttackDamage(attackerData.Id, attackerData.Model, damage, opponentData.Id,
										newHealth, isMainDamage);
									CommandsStreams.Main.OnNext(msg);

									if (isMainDamage)
									{
										opponentData.ApplyAwait();
									}
								}
							});
					}
				});
		}

		/// <summary>
		/// Counts the use and applies damage in two phases, like ExecuteShot. The caller gets the
		/// delay, converted from milliseconds to seconds, between the cast and the damage display.
		/// </summary>
		public static float ExecutePsyShot(BattleData battleData, UnitBattleData attackerData, UnitBattleData opponentData)
		{
			battleData.PsyShotUsedCount++;

			var delay = Utils.FromMillisecondsToSeconds(ModelGame.I.ServerData.SettingsBattle.PsyShotDamageDelay);
			var damage = attackerData.PsyShotDamage;
			opponentData.ApplyDamage(attackerData, damage, "psyshot", false, (int newHealth, int appliedDamage) =>
				{
					int addHealth = 0;

					// The attacker is healed only when the psy shot brings health to exactly 0
					// with some damage applied. addHealth is replaced by what AddHealth reports,
					// and that value is used for the kill, the accumulator and the message.
					if (appliedDamage > 0 && newHealth == 0)
					{
						addHealth = Utils.GetPercent(ModelGame.I.ServerData.SettingsBattle.PsyShotHealthK, appliedDamage);
						addHealth = attackerData.AddHealth(addHealth);
					}

					if (newHealth <= 0)
					{
						opponentData.DoKillByPsyShot(addHealth);
					}

					attackerData.PsyShotAddedHealthAccum += addHealth;
					var msg = new ExecutePsyShot(attackerData.Model, attackerData.Id, opponentData.Id, damage, newHealth, addHealth);
					CommandsStreams.Main.OnNext(msg);

					// The displayed damage follows after the configured delay, through a second
					// ApplyDamage call.
					battleData._timeEventsQueue.StartOneShotTimeEvent(opponentData, delay, () =>
						{
							opponentData.ApplyDamage(attackerData, damage, "psyshot", true, (xx, zz) =>
								{
									var dmgMsg = new ShowAttackDamage(msg);
									CommandsStreams.Main.OnNext(dmgMsg);
								});
						});
				});

			return delay;
		}

		/// <summary>
		/// The base delay in milliseconds is converted to seconds and scaled by the flight factor
		/// for the two distances. For example, 200 ms with a factor of 1.5 gives 0.3 s.
		/// </summary>
		static float ShotDamageDelay(UnitBattleData attackerData, UnitBattleData opponentData)
		{
			var delay = Utils.FromMillisecondsToSeconds(ModelGame.I.ServerData.SettingsBattle.DelayBetweenShootAndDamage);
			var k = MoveToDistanceExt.FlyTimeK(opponentData.Model.Distance, attackerData.Model.Distance);
			delay *= k;
			return delay;
		}

		/// <summary>
		/// Отослать ветку расчетов для замораживающего выстрела
		/// </summary>
		public static float ExecuteFreezeShot(BattleData battleData, UnitBattleData attackerData, UnitBattleData opponentData, WeaponSecondAbility ability)
		{
			// The freeze message is sent at once. After the grenade's flight time every opponent
			// is frozen, with FreezeSpeedPercent turned into a fraction (40 becomes 0.4) for
			// FreezeTime. The caller gets the flight time back.
			float delay = ability.GrenadeFlyTime;
			var msg = new ExecuteFreezeShot(attackerData.Id, opponentData.Id);
			CommandsStreams.Main.OnNext(msg);

			battleData._timeEventsQueue.StartOneShotTimeEvent(opponentData, delay, () =>
				{
					battleData.FreezeAllOpponents((float)ability.FreezeSpeedPercent / 100f, ability.FreezeTime);
				});

			return delay;
		}
	}
}
