/*
 * Holds one unit's battle state next to its ModelUnit and runs it through the unit's PlayMaker
 * FSM: Init binds the GameObject and fills FSM variables, Update steps the FSM, and UpdateTime and
 * ApplyDotDamage advance the timers. FSM actions call the decision methods, which find AI rules
 * with Model.FindAi and roll chances through the battle's random source. Damage goes through
 * ApplyDamage, which can move the hit to the player under shared health and ends in Die. Die
 * informs the battle and sends the FSM its death event. Events go out on CommandsStreams.Main, and
 * Dispose releases the Threat subscription made in Init.
 */
using System;
using System.Collections.Generic;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using HutongGames.PlayMaker;
using ServerData;
using UnityEngine;
using Yarx;

namespace Evolution.Battle.LocalServer
{
	/// <summary>
	/// Состояние юнита в локальном бою: здоровье, цель, прицеливание, поза, дистанция, щит, угроза,
	/// снайперский режим, способности. Решения принимает FSM юнита (действия ModelAction*),
	/// она же читает и меняет эти данные.
	/// </summary>
	public class UnitBattleData : IDisposable
	{
		/// <summary>
		/// Summoned marks a bot queued by SummonAfterDeath; Ressurected marks a unit brought back
		/// by RessurectSelf.
		/// </summary>
		internal enum SummonedE
		{
			None,
			Summoned,
			Ressurected
		}

		/// <summary>
		/// Способность (расходка), которую юнит несёт в бой, и сколько её осталось
		/// </summary>
		internal class AbilityData
		{
			internal readonly ServerData.Item Item;
			/// <summary>
			/// UseAbility lowers it by one; several entries may hold the same item, and
			/// GetAbilityCount adds them up.
			/// </summary>
			internal int Count;

			internal AbilityData(ServerData.Item item, int count)
			{
				Item = item;
				Count = count;
			}
		}

		/// <summary>
		/// Урон во времени (химия, горение): остаток урона снимается равными долями каждую секунду
		/// </summary>
		internal class DotDamage
		{
			internal static readonly string[] DamageTypes = new string[] { "DamTypeChemical", "DamageTypeCombastion" };

			internal const float Duration = 3f;

			internal readonly ServerData.Item Item;
			internal readonly string DamageType;
			internal float DamageLeft;
			internal readonly float DamagePerSecond;
			/// <summary>
			/// Fractional damage carried from frame to frame, so that only whole points are
			/// applied.
			/// </summary>
			internal float Accum;

			internal DotDamage(ServerData.Item item, int damage, string damageType)
			{
				Item = item;
				DamageType = damageType;
				DamageLeft = damage;
				// The damage is spread over Duration seconds: 100 damage gives 33.3 per second and
				// is used up in about 3 s.
				DamagePerSecond = damage / Duration;
			}
		}

		/// <summary>
		/// Лог машины состояний юнита (для отладочного вида)
		/// </summary>
		internal class StateMachineData
		{
		}

		/// <summary>
		/// Снайперский режим бота: бот целится из снайперского оружия, игрок может сорвать прицел, присев
		/// </summary>
		internal class SniperShotModeData
		{
			private readonly UnitBattleData _unit;

			internal bool IsModeOn { get; private set; }

			internal bool ForceModeOn;

			internal SniperShotModeData(UnitBattleData unit)
			{
				_unit = unit;
			}

			internal void Begin()
			{
				// The guard makes Begin idempotent, so BotSniperShotMode(on) goes out once per
				// change of mode.
				if (IsModeOn)
				{
					return;
				}
				IsModeOn = true;
				CommandsStreams.Main.OnNext(new BotSniperShotMode(_unit.Id, true));
			}

			internal void End()
			{
				if (!IsModeOn)
				{
					return;
				}
				IsModeOn = false;
				ForceModeOn = false;
				CommandsStreams.Main.OnNext(new BotSniperShotMode(_unit.Id, false));
			}

			/// <summary>
			/// Игрок присел: прицел бота сбит, бот ждёт перезарядки снайперского выстрела
			/// </summary>
			internal void OnPlayerChangePose()
			{
				if (!IsModeOn || ModelGame.I.BattleData.PlayerUnit == null)
				{
					return;
				}
				// Only a squat breaks the bot's aim; the player standing leaves the mode on.
				if (ModelGame.I.BattleData.PlayerUnit.Model.Pose != ChangePose.PoseE.Sit)
				{
					return;
				}
				End();
				// The discard message carries the weapon's SniperShotCooldown.
				CommandsStreams.Main.OnNext(new BotSniperShotDiscard(_unit.Id, _unit.Model.CurrentInBattleWeaponParams.SniperShotCooldown));
			}
		}

		private BattleData _battleData;
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
		/// <summary>
		/// Active damage-over-time entries; ApplyDotDamage drains them, and Die and ApplyDotDamage
		/// clear them on death.
		/// </summary>
		private readonly List<DotDamage> _dotDamages = new List<DotDamage>();
		/// <summary>
		/// Battle times of received hits; UpdateDamagesList drops the old ones, and IsUnderFire
		/// only checks that the list is not empty.
		/// </summary>
		private readonly List<float> _damagesTimes = new List<float>();

		internal readonly ModelUnit Model;
		internal readonly List<AbilityData> _abilities = new List<AbilityData>();
		internal SummonedE Summoned;
		internal int Slot;
		internal CustomPlayMakerFsm Fsm;
		internal GameObject GO;
		internal SniperShotModeData SniperShotMode;

		/// <summary>
		/// -1 means no target; SetTarget keeps Model.CurrentTargetInBattleId in step with it.
		/// </summary>
		internal int _currentTargetId = -1;
		/// <summary>
		/// Set by FixTarget for a target the player chose; RefreshTarget and OnDie clear it.
		/// </summary>
		internal bool _currentTargetFixed;

		/// <summary>Время, набранное на прицеливание игроком (сбивается выстрелами)</summary>
		internal float InSelectTime;
		/// <summary>
		/// Aim level for non-player units; ApplyAwait drops it to at most 0, and
		/// BotForceWaitAimRestore sets it back to 1.
		/// </summary>
		internal float AimAmountNonPlayer = 1f;
		internal float SubAimAmountNonPlayer;
		internal bool _isInNonPlayerAutomaticMode;

		/// <summary>
		/// -1 means no move is being prepared; TryChangeDistance stamps it with the battle time.
		/// </summary>
		internal float PrepareStartTime = -1f;
		/// <summary>
		/// TryChangeDistance does nothing while this FSM variable is not assigned.
		/// </summary>
		internal FsmInt _moveToDistance;
		internal FsmFloat _moveToTime;
		internal FsmFloat _moveToTimePrepare;
		internal bool _moveToTimePrepareFirstCall;

		internal bool InShield;
		internal bool _ignoreShield;
		internal float _shieldOrThreatTimer;
		private bool _inThreat;
		private bool _firstActionDone;
		private bool _threatThenMoveDone;

		internal bool _swapGrenadesLock;
		/// <summary>
		/// -1 means no grenade thrown yet, so the first period check in TryThrowGrenadeByRulePeriod
		/// passes at once.
		/// </summary>
		private float _lastGrenadeTime = -1f;
		internal float _lastSwitchWeaponTime = -1f;
		internal bool UseSecondaryPistol;
		internal bool ForceReload;
		internal bool IsInSniperShotModeView;
		internal bool IsInSniperShotMode { get; private set; }

		internal bool IsDead { get; private set; }
		internal UnitDeathReasonE DeathReason { get; private set; }
		internal bool DontAdrenaline;
		internal int PsyShotAddedHealthAccum;

		/// <summary>Весь урон, что юнит получил за бой</summary>
		internal int ReceivedDamage { get; private set; }

		/// <summary>
		/// Speed factor from 0 to 1, 1 when not slowed; it scales aim gathering and super-shot
		/// charge and is written into the FSM TimeScale.
		/// </summary>
		private float _slowK = 1f;
		private float _slowTime;
		/// <summary>
		/// Seconds gathered toward the SuperShot rule at the slowed rate; SuperShotDone resets it.
		/// </summary>
		private float _superShotAccum;
		/// <summary>
		/// Seconds of wings left; while positive the unit cannot take damage, and HideWingsShot is
		/// sent when it runs out.
		/// </summary>
		private float _wingsTime;
		/// <summary>
		/// True while the battle should wait for a dead bot that will summon others or rise again.
		/// </summary>
		private bool _waitSummonAfterDeath;
		/// <summary>
		/// Once set, IsImmortalPlayer turns false, so a resurrected player can die for good.
		/// </summary>
		private bool _ressurectedOnce;
		private bool _killedByPsyShot;
		private int _psyShotKillAddHealth;
		private float _headshotTime;
		private bool _breakthrough;

		/// <summary>
		/// Links the model back to this object and copies the abilities. Only a bot whose current
		/// weapon can do a sniper shot gets SniperShotMode, so every use of it checks for null.
		/// </summary>
		internal UnitBattleData(BattleData battleData, BattleUnitInfo info, MoveToDistance.DistanceE distance)
		{
			_battleData = battleData;
			Model = info.Unit;
			Model._unitBattleData = this;
			Model.Distance = distance;
			foreach (BattleUnitInfo.AbilityInfo ability in info.Abilities)
			{
				_abilities.Add(new AbilityData(ability.Item, ability.Count));
			}
			WeaponParams weapon = Model.CurrentInBattleWeaponParams;
			if (Model.Role == ModelUnit.RoleE.Bot && weapon != null && weapon.IsCanDoSniperShot)
			{
				SniperShotMode = new SniperShotModeData(this);
			}
		}

		#region Identity

		internal int Id
		{
			get { return Model.InBattleId; }
		}

		internal string DebugId
		{
			get { return Utils.F("{0}[{1}]", Model.Name, Id); }
		}

		internal bool IsPlayerSide
		{
			get { return Model.Side == ArenaSideE.Left; }
		}

		internal MoveToDistance.DistanceE Distance
		{
			get { return Model.Distance; }
			set { Model.Distance = value; }
		}

		internal bool IsHealer
		{
			get { return Model.Role == ModelUnit.RoleE.Bot && Model.CurrentInBattleWeaponParams != null && Model.CurrentInBattleWeaponParams.Item.IsHasSkill("Heal"); }
		}

		internal bool IsHaveShield
		{
			get { return Model.FindAi<MoveRules.BotShield>(x => true) != null; }
		}

		internal bool IsHasWings
		{
			get { return Model.IsHasWings; }
		}

		internal bool IsImmortalPlayer
		{
			get { return Model.IsImmortalPlayer && !_ressurectedOnce; }
		}

		/// <summary>
		/// Страж (правила хода оружия): его появление объясняет диалог
		/// </summary>
		internal bool IsGuardian
		{
			get
			{
				WeaponParams weapon = Model.CurrentInBattleWeaponParams;
				MoveRules rules = weapon == null ? null : weapon.Item.GetMoveRulesInBattle(Model);
				return rules != null && rules.Guardian;
			}
		}

		/// <summary>
		/// Убить насовсем можно только пси-выстрелом: иначе бот встаёт снова (правило RessurectIfKilledNotByPsyshot)
		/// </summary>
		internal bool IsKillOnlyByPsyShot
		{
			get { return Model.FindAi<MoveRules.RessurectIfKilledNotByPsyshot>(x => true) != null; }
		}

		internal bool IsDontSit
		{
			get { return Model.FindAi<MoveRules.DontSit>(x => true) != null; }
		}

		#endregion

		#region Life

		/// <summary>
		/// Юнит выходит на арену: получает объект модели с FSM из кэша
		/// </summary>
		internal void Init(BattleData battleData, GameObject go, string namePrefix, bool additional)
		{
			_battleData = battleData;
			GO = go;
			go.name = namePrefix + Id;
			Fsm = go.GetComponent<CustomPlayMakerFsm>();
			IsDead = false;
			Model.IsDead = false;
			Model.IsActiveInBattle = true;
			_moveToTimePrepareFirstCall = true;
			if (Fsm != null)
			{
				Fsm.FsmVariables.GetFsmInt("Id").Value = Id;
				Fsm.FsmVariables.GetFsmBool("SendUnitDie").Value = true;
				// A unit added during the battle starts at once; the others wait for the delay
				// returned by battleData.Init(this).
				Fsm.FsmVariables.GetFsmFloat("StartWait").Value = additional ? 0f : battleData.Init(this);
			}
			// The handler keeps only Threat events for this unit's Id and stays subscribed until
			// Dispose.
			_subscriptions.Add(CommandsStreams.Main.Subscribe<Threat>(x =>
			{
				if (x.UnitId == Id)
				{
					_inThreat = x.On;
				}
			}));
			// The object is switched on only after the FSM variables are written.
			go.SetActive(true);
		}

		/// <summary>
		/// Шаг модели юнита: идёт его FSM
		/// </summary>
		internal void Update()
		{
			// Inactive objects are skipped, so their FSM does not advance.
			if (Fsm != null && GO != null && GO.activeSelf)
			{
				Fsm.RealUpdate();
			}
		}

		/// <summary>
		/// Таймеры юнита: замедление, накопление суперудара, крылья
		/// </summary>
		internal void UpdateTime(float deltaTime)
		{
			if (_slowTime > 0f)
			{
				_slowTime -= deltaTime;
				if (_slowTime <= 0f)
				{
					// SlowOff brings back full speed: after Slow(0.5, 2), 2 s of frames reset
					// _slowK to 1.
					SlowOff();
				}
			}
			if (_headshotTime > 0f)
			{
				_headshotTime -= deltaTime;
			}
			if (_wingsTime > 0f)
			{
				_wingsTime -= deltaTime;
				if (_wingsTime <= 0f)
				{
					_wingsTime = 0f;
					CommandsStreams.Main.OnNext(new HideWingsShot(Id));
				}
			}
			if (!IsDead)
			{
				// Charge grows only while alive and at the slowed speed: with k 0.5, a 1 s frame
				// adds 0.5 s.
				_superShotAccum += deltaTime * _slowK;
			}
		}

		internal bool IsDeadIncludeWaitDissolveThenSummon()
		{
			// True only when dead with no summon or rise pending, so a bot that is waiting still
			// counts as present.
			return IsDead && !_waitSummonAfterDeath;
		}

		private void Die(bool isHeadshot)
		{
			// Guards against a second death in the same frame, for example from DoT and a shot
			// together.
			if (IsDead)
			{
				return;
			}
			IsDead = true;
			Model.IsDead = true;
			Model.IsActiveInBattle = false;
			// A psy-shot kill outranks a headshot: once DoKillByPsyShot has set the flag, the
			// reason is PsyShot even on a headshot.
			DeathReason = _killedByPsyShot ? UnitDeathReasonE.PsyShot : (isHeadshot ? UnitDeathReasonE.SniperShot : UnitDeathReasonE.Unknown);
			// бой не кончен, пока убитый призывает других или встаёт сам
			_waitSummonAfterDeath = Model.Role == ModelUnit.RoleE.Bot && (Model.FindAi<MoveRules.SummonBotsAfterDeath>(x => true) != null
				|| (IsKillOnlyByPsyShot && DeathReason != UnitDeathReasonE.PsyShot) || (Model.IsPvPOpponentPlayer && Model.IsImmortalPlayer));
			// Threat, shield and pending DoT are dropped, so nothing keeps acting on the dead
			// unit.
			_inThreat = false;
			InShield = false;
			_dotDamages.Clear();
			if (SniperShotMode != null)
			{
				SniperShotMode.End();
			}
			// смерть игрока сообщает бой (окно воскрешения), смерть от выстрела в голову показывает его вид
			if (Model.Role != ModelUnit.RoleE.Player && (Fsm == null || Fsm.FsmVariables.GetFsmBool("SendUnitDie").Value))
			{
				CommandsStreams.Main.OnNext(new UnitDie(Id, DeathReason, _killedByPsyShot ? _psyShotKillAddHealth : 0));
			}
			if (_battleData != null)
			{
				_battleData.UnitDie(this);
			}
			// FSM убитого уходит в смерть: место занимает следующий из очереди (следующая волна)
			if (Model.Role != ModelUnit.RoleE.Player && Fsm != null)
			{
				Fsm.Fsm.Event("Die");
			}
		}

		internal void Suicide()
		{
			// Health is set to zero first, so IsNoHealth agrees with IsDead.
			Model.SetHealth(0);
			Die(false);
		}

		/// <summary>
		/// Другой юнит погиб: если это была цель, выбрать новую
		/// </summary>
		internal void OnDie(UnitBattleData unit)
		{
			// Only a unit aimed at the dead one picks again, with force so the dead id is not
			// kept.
			if (_currentTargetId == unit.Id)
			{
				_currentTargetFixed = false;
				RefreshTarget(true);
			}
		}

		/// <summary>
		/// На арену вышел новый противник
		/// </summary>
		internal void OnNewOpponentUnit(UnitBattleData unit)
		{
			// Picks again only when there is no target or its id no longer resolves in the battle;
			// a living target is kept.
			if (_currentTargetId < 0 || (_battleData != null && _battleData.GetUnitData(_currentTargetId) == null))
			{
				RefreshTarget(false);
			}
		}

		/// <summary>
		/// Воскрешение игрока после смерти (окно воскрешения)
		/// </summary>
		internal void Ressurect()
		{
			_ressurectedOnce = true;
			IsDead = false;
			Model.IsDead = false;
			Model.IsActiveInBattle = true;
			Model.RestoreHealth(100);
			if (Fsm != null)
			{
				Fsm.FsmVariables.GetFsmBool("SendUnitDie").Value = false;
			}
			CommandsStreams.Main.OnNext(new Ressurection(CurrentHealth));
		}

		/// <summary>
		/// Бот, убитый не пси-выстрелом, призывает на своё место ботов по правилу SummonBotsAfterDeath
		/// </summary>
		internal void SummonAfterDeath()
		{
			// The wait is cleared first, so the battle stops holding this unit whichever branch
			// runs.
			_waitSummonAfterDeath = false;
			MoveRules.RessurectIfKilledNotByPsyshot ressurect = Model.FindAi<MoveRules.RessurectIfKilledNotByPsyshot>(x => true);
			// Rising again wins over summoning: a bot killed by anything but a psy shot rises with
			// RessurectHealthPercent and summons nobody.
			if (ressurect != null && DeathReason != UnitDeathReasonE.PsyShot && _battleData != null)
			{
				RessurectSelf(ressurect.RessurectHealthPercent);
				return;
			}
			if (Model.FindAi<MoveRules.SummonBotsAfterDeath>(x => true) == null || _battleData == null)
			{
				return;
			}
			// Each summoned type is built at this bot's level and wave and inserted at the head of
			// OpponentQueue. Inserting at 0 in a loop reverses the order, so the last type ends up
			// first.
			for (int i = 0; i < Model.SummonedTypesCount; i++)
			{
				Unit bot = Model.GetSummoned(i);
				BattleUnitInfo info = ModelGame.I.GenerateParams(ArenaSideE.Right,
					new UnitInGroup(ModelGame.I.ServerData, bot.Id, Model.Level.CurrentValue.Val, 1, UnitInGroup.TypeE.Ordinary, false, Model.Wave, false), Model.Wave);
				UnitBattleData summoned = new UnitBattleData(_battleData, info, Distance);
				summoned.Summoned = SummonedE.Summoned;
				_battleData.OpponentQueue.Insert(0, summoned);
			}
			_battleData.ReplaceUnit(Id);
		}

		/// <summary>
		/// Бессмертный игрок в PvP встаёт снова тем же юнитом
		/// </summary>
		internal void SummonSelf()
		{
			_waitSummonAfterDeath = false;
			if (_battleData == null)
			{
				return;
			}
			RessurectSelf(100);
		}

		private void RessurectSelf(int healthPercent)
		{
			IsDead = false;
			Model.IsDead = false;
			Model.IsActiveInBattle = true;
			Model.RestoreHealth(healthPercent);
			Summoned = SummonedE.Ressurected;
			if (Fsm != null)
			{
				// SendUnitDie is switched back on so that a later death is broadcast again.
				Fsm.FsmVariables.GetFsmBool("SendUnitDie").Value = true;
			}
			CommandsStreams.Main.OnNext(new Summon(Id));
		}

		#endregion

		#region Health

		internal int CurrentHealth
		{
			get { return Model.Health.CurrentValue; }
		}

		internal int InBattleHealth
		{
			get { return CurrentHealth; }
		}

		internal bool IsNoHealth
		{
			get { return CurrentHealth <= 0; }
		}

		internal int HealthPercent
		{
			get
			{
				int max = Model.MaxHealth.CurrentValue;
				// Truncated integer percent: 37 of 120 gives 30; a maximum that is not positive
				// gives 0.
				return max <= 0 ? 0 : CurrentHealth * 100 / max;
			}
		}

		internal int HealthToFull
		{
			get { return IsDead ? 0 : Math.Max(Model.MaxHealth.CurrentValue - CurrentHealth, 0); }
		}

		internal bool IsCanTakeDamage
		{
			// A unit without an FSM or in wings mode cannot be hit, and RefreshTarget and
			// SwitchTarget skip it.
			get { return !IsDead && Fsm != null && _wingsTime <= 0f; }
		}

		/// <summary>
		/// Добавляет здоровье (не выше максимума), возвращает сколько добавлено
		/// </summary>
		internal int AddHealth(int health)
		{
			if (IsDead || health <= 0)
			{
				return 0;
			}
			int before = CurrentHealth;
			Model.AddHealth(health);
			// The result is the change in health, so any cap the model applies shows in it.
			return CurrentHealth - before;
		}

		/// <summary>
		/// Урон юниту. apply = false - только расчёт: onApplied(здоровье после урона, сколько снимется) без
		/// изменения здоровья (урон придёт позже, после полёта пули); apply = true - урон снимается.
		/// При общем здоровье отряда игрока урон союзника идёт в здоровье игрока.
		/// isHeadshot - смертельный урон засчитывается как выстрел в голову.
		/// </summary>
		internal void ApplyDamage(UnitBattleData attacker, int damage, string reason, bool apply, ActionD<int, int> onApplied, bool isHeadshot = false)
		{
			UnitBattleData target = this;
			// Under shared health, damage to an ally (player side but not the player) lands on the
			// player unit. The stats below check the redirected target's side.
			if (_battleData != null && _battleData.ShareHealth && IsPlayerSide && Model.Role != ModelUnit.RoleE.Player && _battleData.PlayerUnit != null)
			{
				target = _battleData.PlayerUnit;
			}
			// A dead target counts as 0 health, so nothing is taken from it.
			int before = target.IsDead ? 0 : target.CurrentHealth;
			// Negative damage counts as 0; 30 damage at 20 health gives newHealth 0 and applied
			// 20.
			int newHealth = Math.Max(before - Math.Max(damage, 0), 0);
			int applied = before - newHealth;
			// In preview mode onApplied gets the health and amount the hit would produce. A dead
			// target in apply mode reports 0 applied.
			if (!apply || target.IsDead)
			{
				if (onApplied != null)
				{
					onApplied(newHealth, apply ? 0 : applied);
				}
				return;
			}
			target.Model.SetHealth(newHealth);
			if (applied > 0)
			{
				// Stored on the target, so a hit on a shared-health ally makes the player unit
				// IsUnderFire.
				target._damagesTimes.Add(_battleData != null ? _battleData.BattleTime : Time.time);
				target.ReceivedDamage += applied;
				// the win screen's damage: what the player's side deals, the player's own and the allies'
				if (_battleData != null && attacker != null && attacker.IsPlayerSide && !target.IsPlayerSide)
				{
					_battleData.StatTotalDamages += applied;
					if (attacker.Model.Role == ModelUnit.RoleE.Player)
						_battleData.StatTotalDamagesPlayer += applied;
					else
						_battleData.StatTotalDamagesAlly += applied;
				}
			}
			if (onApplied != null)
			{
				onApplied(newHealth, applied);
			}
			// An immortal player who has not been resurrected stays at 0 health without dying. Die
			// is called on the target, which may be the player under shared health.
			if (newHealth <= 0 && !(target.Model.Role == ModelUnit.RoleE.Player && target.IsImmortalPlayer))
			{
				target.Die(isHeadshot);
			}
		}

		/// <summary>
		/// Пси-выстрел убьёт юнита: смерть засчитается пси-выстрелу, стрелок получит здоровье addHealth
		/// </summary>
		internal void DoKillByPsyShot(int addHealth)
		{
			// Must come before the killing ApplyDamage: Die reads these values to pick the reason
			// and the health that the UnitDie message carries.
			_killedByPsyShot = true;
			_psyShotKillAddHealth = addHealth;
		}

		/// <summary>
		/// Выстрел в голову: юнит на время оглушён (время - переменная FSM HeadshotTime)
		/// </summary>
		internal void ApplyHeadshotDamage()
		{
			if (IsDead)
			{
				return;
			}
			// Stun length comes from the FSM variable, with 1 s when it is missing or not
			// positive; UpdateTime counts it down.
			_headshotTime = Fsm == null ? 0f : Fsm.FsmVariables.GetFsmFloat("HeadshotTime").Value;
			if (_headshotTime <= 0f)
			{
				_headshotTime = 1f;
			}
			// A headshot also clears the aim time the unit had gathered.
			InSelectTime = 0f;
			if (Fsm != null)
			{
				Fsm.Fsm.Event("Headshot");
			}
		}

		internal bool IsInHeadshot
		{
			get { return _headshotTime > 0f; }
		}

		internal float SlowTimeLeft
		{
			get { return _slowTime; }
		}

		internal float TimeK
		{
			get { return _slowK; }
		}

		/// <summary>
		/// После урона: бот сбивается с прицела
		/// </summary>
		internal void ApplyAwait()
		{
			if (!IsPlayerSide)
			{
				// Player-side units keep their aim; for the others, Min with 0 drops the aim to
				// zero or leaves it below zero.
				AimAmountNonPlayer = Mathf.Min(AimAmountNonPlayer, 0f);
			}
		}

		internal void OnPlayerUnitPredeath()
		{
			if (_battleData != null && _battleData._battleStateMachineData != null)
			{
				DontAdrenaline = true;
			}
		}

		internal void AddDotDamage(ServerData.Item item, int damage, string damageType)
		{
			if (damage <= 0 || IsDead)
			{
				return;
			}
			// Each call adds its own entry, so several DoTs run side by side.
			_dotDamages.Add(new DotDamage(item, damage, damageType));
		}

		/// <summary>
		/// Снимает накопленный урон во времени за прошедшее время
		/// </summary>
		internal void ApplyDotDamage(float deltaTime)
		{
			if (IsDead)
			{
				// On death the entries are thrown away rather than kept for a later rise.
				_dotDamages.Clear();
				return;
			}
			// Loops over a copy because finished entries are removed inside the loop.
			foreach (DotDamage dot in _dotDamages.ToArray())
			{
				// 10 damage over 3 s is 3.33 per second; a 0.5 s step takes 1.67, so Accum 1.67
				// applies 1 point and carries 0.67.
				float part = Mathf.Min(dot.DamagePerSecond * deltaTime, dot.DamageLeft);
				dot.DamageLeft -= part;
				dot.Accum += part;
				int whole = (int)dot.Accum;
				if (dot.DamageLeft <= 0f)
				{
					// On the last step the remainder is rounded up, so fractional leftovers are
					// not lost.
					whole = Mathf.CeilToInt(dot.Accum);
					_dotDamages.Remove(dot);
				}
				if (whole <= 0)
				{
					continue;
				}
				dot.Accum -= whole;
				DotDamage current = dot;
				// A null attacker keeps DoT out of the win-screen damage totals; the death never
				// counts as a headshot.
				ApplyDamage(null, whole, "dot", true, (newHealth, applied) =>
				{
					if (applied > 0)
					{
						ShowAttackDamage msg = new ShowAttackDamage(-1, null, applied, Id, newHealth, true);
						msg.IsDotDamage = true;
						CommandsStreams.Main.OnNext(msg);
					}
				}, false);
				// Stops once this damage has killed the unit; Die has already cleared the list.
				if (IsDead)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Замедление (заморозка): k - доля скорости, time - сколько секунд
		/// </summary>
		internal void Slow(float k, float time, bool force)
		{
			if (IsDead)
			{
				return;
			}
			// A slow no stronger than the current one only lengthens the time: at 0.3 for 1 s,
			// Slow(0.5, 3) keeps 0.3 for 3 s. force skips this check.
			if (!force && _slowTime > 0f && _slowK <= k)
			{
				_slowTime = Mathf.Max(_slowTime, time);
				return;
			}
			// A stronger slow, or a forced one, replaces both the factor and the time.
			_slowK = Mathf.Clamp01(k);
			_slowTime = time;
			SetFsmTimeScale(_slowK);
		}

		internal void SlowOff()
		{
			_slowK = 1f;
			_slowTime = 0f;
			SetFsmTimeScale(1f);
		}

		private void SetFsmTimeScale(float k)
		{
			if (Fsm != null)
			{
				Fsm.FsmVariables.GetFsmFloat("TimeScale").Value = k;
			}
		}

		/// <summary>
		/// Под огнём: за последние секунды получил урон
		/// </summary>
		internal bool IsUnderFire
		{
			get { return _damagesTimes.Count > 0; }
		}

		internal void UpdateDamagesList()
		{
			float now = _battleData != null ? _battleData.BattleTime : Time.time;
			// The window is the server's InitWait timeout in seconds, or 1 s when that is not
			// positive. Hits at 3.0 and 4.5 with now at 5.2 keep only 4.5.
			float window = Utils.FromMillisecondsToSeconds(ModelGame.I.ServerData.Timeouts.InitWait);
			if (window <= 0f)
			{
				window = 1f;
			}
			_damagesTimes.RemoveAll(x => now - x > window);
		}

		#endregion

		#region Target

		internal int CurrentTargetId
		{
			get { return _currentTargetId; }
		}

		private List<UnitBattleData> Opponents
		{
			get
			{
				if (_battleData == null)
				{
					// A unit with no battle sees no opponents.
					return new List<UnitBattleData>();
				}
				return IsPlayerSide ? _battleData.OpponentUnits : _battleData.PlayerUnits;
			}
		}

		internal void SetTarget(int targetId)
		{
			// An unchanged target sends no SetTarget command.
			if (_currentTargetId == targetId)
			{
				return;
			}
			_currentTargetId = targetId;
			Model.CurrentTargetInBattleId = targetId;
			if (Model.Role == ModelUnit.RoleE.Player)
			{
				// When the player changes target, aiming starts again from zero.
				InSelectTime = 0f;
			}
			CommandsStreams.Main.OnNext(new SetTarget(Id, targetId));
		}

		/// <summary>
		/// Цель союзника, заданная игроком (перетаскиванием)
		/// </summary>
		internal void FixTarget(int targetId)
		{
			_currentTargetFixed = true;
			SetTarget(targetId);
		}

		/// <summary>
		/// Проверяет цель: если её нет или она мертва, выбирает ближайшую живую
		/// </summary>
		internal void RefreshTarget(bool force)
		{
			UnitBattleData current = _battleData == null ? null : _battleData.GetUnitData(_currentTargetId);
			// Without force, a living target that can be hit is kept.
			if (!force && current != null && !current.IsDead && current.IsCanTakeDamage)
			{
				return;
			}
			UnitBattleData best = null;
			foreach (UnitBattleData x in Opponents)
			{
				if (x.IsDead || !x.IsCanTakeDamage)
				{
					continue;
				}
				// Takes the highest Distance value, and the lowest slot when distances are equal.
				if (best == null || x.Distance > best.Distance || (x.Distance == best.Distance && x.Slot < best.Slot))
				{
					best = x;
				}
			}
			// The target is always unfixed here, even if the same unit is chosen again.
			_currentTargetFixed = false;
			SetTarget(best == null ? -1 : best.Id);
		}

		/// <summary>
		/// Игрок листает цели: следующая (или предыдущая) живая цель по слотам
		/// </summary>
		internal void SwitchTarget(bool next)
		{
			List<UnitBattleData> alive = Opponents.FindAll(x => !x.IsDead && x.IsCanTakeDamage);
			if (alive.Count == 0)
			{
				return;
			}
			alive.Sort((a, b) => a.Slot.CompareTo(b.Slot));
			int index = alive.FindIndex(x => x.Id == _currentTargetId);
			// Wraps around, and adding Count-1 steps back one place: going back from index 0 of 3
			// gives 2. A current target that is not among the living starts at index 0.
			index = index < 0 ? 0 : (index + (next ? 1 : alive.Count - 1)) % alive.Count;
			SetTarget(alive[index].Id);
		}

		/// <summary>
		/// Бот перевыбирает цель среди юнитов игрока: целится в того, кто ближе к смерти; -1 - цели нет
		/// </summary>
		internal int ReSelectTargetForBot()
		{
			UnitBattleData best = null;
			foreach (UnitBattleData x in Opponents)
			{
				if (x.IsDead || !x.IsCanTakeDamage)
				{
					continue;
				}
				// The player unit wins whenever it can be hit; otherwise the first hittable unit
				// in list order is kept.
				if (best == null || x.Model.Role == ModelUnit.RoleE.Player)
				{
					best = x;
				}
			}
			if (best == null)
			{
				return -1;
			}
			SetTarget(best.Id);
			return best.Id;
		}

		internal bool IsInThreat()
		{
			return _inThreat && !IsDead;
		}

		#endregion

		#region Aim

		/// <summary>
		/// Прицел игрока: время прицеливания к времени выстрела оружия, от 0 до 1
		/// </summary>
		internal float AimAmount
		{
			get
			{
				if (Model.Role != ModelUnit.RoleE.Player)
				{
					return AimAmountNonPlayer;
				}
				WeaponParams weapon = Model.CurrentInBattleWeaponParams;
				if (weapon == null || weapon.Timeout <= 0f)
				{
					return 1f;
				}
				// 0.6 s of aiming with a 1.5 s weapon timeout gives 0.4; with no weapon or a
				// timeout that is not positive, aim is full.
				return Mathf.Clamp01(InSelectTime / weapon.Timeout);
			}
		}

		internal void UpdateSelectTime()
		{
			if (Model.Pose == ChangePose.PoseE.StandUp && !IsDead)
			{
				WeaponParams weapon = Model.CurrentInBattleWeaponParams;
				float max = weapon == null ? 1f : weapon.Timeout;
				// Aim builds only while standing and alive, at the slowed rate, up to the weapon
				// timeout (1 s without a weapon).
				InSelectTime = Mathf.Min(InSelectTime + Time.deltaTime * _slowK, max);
			}
		}

		internal void ResetTimeVars()
		{
			InSelectTime = 0f;
			SubAimAmountNonPlayer = 0f;
			_isInNonPlayerAutomaticMode = false;
			PrepareStartTime = -1f;
		}

		/// <summary>
		/// Бот ждёт восстановления прицела: время до полного прицела пишется в FSM
		/// </summary>
		internal void BotForceWaitAimRestore(FsmFloat waitAimRestoreTime = null)
		{
			WeaponParams weapon = Model.CurrentInBattleWeaponParams;
			float timeout = weapon == null ? 1f : weapon.Timeout;
			// Waits for the part of the aim that is missing: aim 0.25 with a 2 s timeout waits 1.5
			// s, and a full aim still waits one whole timeout.
			float wait = (1f - Mathf.Clamp01(AimAmountNonPlayer)) * timeout;
			if (wait <= 0f)
			{
				wait = timeout;
			}
			// Aim is set to full at once; the FSM does the waiting through the time written below.
			AimAmountNonPlayer = 1f;
			// An FSM variable passed in is used before the unit FSM's WaitAimRestoreTime.
			if (waitAimRestoreTime != null)
			{
				waitAimRestoreTime.Value = wait;
			}
			else if (Fsm != null)
			{
				Fsm.FsmVariables.GetFsmFloat("WaitAimRestoreTime").Value = wait;
			}
		}

		#endregion

		#region Pose and distance

		internal bool TrySit(bool underFire)
		{
			if (Model.Pose == ChangePose.PoseE.Sit || IsDontSit || IsDead)
			{
				return false;
			}
			// With underFire the unit must have been hit recently; without it only the rule's
			// chance decides.
			if (underFire && !IsUnderFire)
			{
				return false;
			}
			if (!CheckSitRule())
			{
				return false;
			}
			Model.Sitdown();
			// Reports whether Sitdown really changed the pose.
			return Model.Pose == ChangePose.PoseE.Sit;
		}

		private bool CheckSitRule()
		{
			// The rule follows the current distance, with Near for anything other than Far or
			// Middle. A missing rule or a Prob that is not positive never sits.
			int prob = -1;
			if (Distance == MoveToDistance.DistanceE.Far)
			{
				MoveRules.SitFar rule = Model.FindAi<MoveRules.SitFar>(x => true);
				prob = rule == null ? -1 : rule.Prob;
			}
			else if (Distance == MoveToDistance.DistanceE.Middle)
			{
				MoveRules.SitMiddle rule = Model.FindAi<MoveRules.SitMiddle>(x => true);
				prob = rule == null ? -1 : rule.Prob;
			}
			else
			{
				MoveRules.SitNear rule = Model.FindAi<MoveRules.SitNear>(x => true);
				prob = rule == null ? -1 : rule.Prob;
			}
			return prob > 0 && CheckProb(prob);
		}

		internal bool TrySitRulesWhenReload()
		{
			// Only checks for a SitWhenReload rule at the current distance; the pose is not
			// changed here.
			MoveRules.SitWhenReload rule = Model.FindAi<MoveRules.SitWhenReload>(x => IsRuleDistance((int)x.Distance));
			return rule != null && !IsDontSit;
		}

		internal void TryStandUp()
		{
			// A bot under fire stays down; other roles always stand.
			if (IsUnderFire && Model.Role == ModelUnit.RoleE.Bot)
			{
				return;
			}
			Model.Pose = ChangePose.PoseE.StandUp;
		}

		/// <summary>
		/// Бот решает подойти ближе по правилам GotoNearFromFar/GotoMiddle/GotoNear (вероятность, под огнём -
		/// своя вероятность, не выше порога здоровья); целитель - вплотную к своим. Время подготовки и хода
		/// задаёт FSM (_moveToTimePrepare, _moveToTime): FSM пойдёт в MoveTo по истечении подготовки.
		/// </summary>
		internal bool TryChangeDistance(bool healer)
		{
			// No move when the FSM has not supplied its distance variable, the unit is already
			// Near, or there is no battle.
			if (_moveToDistance == null || Distance == MoveToDistance.DistanceE.Near || _battleData == null)
			{
				return false;
			}
			MoveToDistance.DistanceE to = Distance;
			bool breakthrough = false;
			if (healer)
			{
				to = MoveToDistance.DistanceE.Near;
			}
			else if (Distance == MoveToDistance.DistanceE.Far)
			{
				// From Far the jump to Near is tried first and marks a breakthrough; Middle is
				// tried only if that fails. CheckMoveRule rolls its chance inside the rule search.
				if (Model.FindAi<MoveRules.GotoNearFromFar>(x => CheckMoveRule(x.HealthPercent, x.Prob, x.ProbSuppression)) != null)
				{
					to = MoveToDistance.DistanceE.Near;
					breakthrough = true;
				}
				else if (Model.FindAi<MoveRules.GotoMiddle>(x => CheckMoveRule(x.HealthPercent, x.Prob, x.ProbSuppression)) != null)
				{
					to = MoveToDistance.DistanceE.Middle;
				}
			}
			else if (Model.FindAi<MoveRules.GotoNear>(x => CheckMoveRule(x.HealthPercent, x.Prob, x.ProbSuppression)) != null)
			{
				to = MoveToDistance.DistanceE.Near;
			}
			if (to == Distance)
			{
				return false;
			}
			// Writes the destination into the FSM variable and stamps the prepare start. The
			// prepare time sent is the FSM value, or 0 when it is not set.
			_moveToDistance.Value = (int)to;
			_breakthrough = breakthrough;
			PrepareStartTime = _battleData.BattleTime;
			_moveToTimePrepareFirstCall = true;
			CommandsStreams.Main.OnNext(new PrepareMoveToDistance(Id, _moveToTimePrepare == null ? 0f : _moveToTimePrepare.Value));
			return true;
		}

		/// <summary>
		/// Прорыв: бот идёт с дальней дистанции сразу на ближнюю, не останавливаясь на средней
		/// </summary>
		internal bool IsInBreakthrough
		{
			get { return _breakthrough && Distance != MoveToDistance.DistanceE.Near; }
		}

		private bool CheckMoveRule(int healthPercent, int prob, int probSuppression)
		{
			// Health threshold: a rule with 50 skips a unit at 60%, and 0 means no limit. Under
			// fire the suppression chance is used instead.
			if (healthPercent > 0 && HealthPercent > healthPercent)
			{
				return false;
			}
			return CheckProb(IsUnderFire ? probSuppression : prob);
		}

		#endregion

		#region Threat and shield

		/// <summary>
		/// Первое действие бота - щит (правило FirstAction.ProbShield и BotShield)
		/// </summary>
		internal bool IsFirstActionShield(out float time)
		{
			time = 0f;
			if (_firstActionDone)
			{
				return false;
			}
			MoveRules.FirstAction first = Model.FindAi<MoveRules.FirstAction>(x => true);
			MoveRules.BotShield shield = Model.FindAi<MoveRules.BotShield>(x => true);
			// Only success marks the first action done, so a failed shield roll leaves it open for
			// IsFirstActionThreat, which marks it done whatever it rolls.
			if (first == null || shield == null || !CheckProb(first.ProbShield))
			{
				return false;
			}
			_firstActionDone = true;
			time = RandomTime(shield.MinTime, shield.MaxTime);
			return true;
		}

		/// <summary>
		/// Первое действие бота - угроза (правило FirstAction.ProbThreat)
		/// </summary>
		internal bool IsFirstActionThreat(out float time)
		{
			time = 0f;
			if (_firstActionDone)
			{
				return false;
			}
			MoveRules.FirstAction first = Model.FindAi<MoveRules.FirstAction>(x => true);
			_firstActionDone = true;
			if (first == null || !CheckProb(first.ProbThreat))
			{
				return false;
			}
			MoveRules.Threat threat = Model.FindAi<MoveRules.Threat>(x => true);
			// Without a Threat rule the threat lasts 1 s; rule times are in milliseconds.
			time = threat == null ? 1f : Utils.FromMillisecondsToSeconds(threat.Time);
			return true;
		}

		/// <summary>
		/// Правило ThreatThenGoTo: угрожает, затем идёт на дистанцию
		/// </summary>
		internal bool IsThreatThenMove(out float threatTime, out float moveTime, out MoveToDistance.DistanceE distance)
		{
			threatTime = 0f;
			moveTime = 0f;
			distance = Distance;
			if (_threatThenMoveDone || Model.Role != ModelUnit.RoleE.Bot)
			{
				return false;
			}
			// Rules with distance None are ignored, and the rule fires at most once per unit and
			// only when it leads to a new distance.
			MoveRules.ThreatThenGoTo rule = Model.FindAi<MoveRules.ThreatThenGoTo>(x => x.Distance != MoveRules.ThreatThenGoTo.DistanceTypeE.None);
			if (rule == null)
			{
				return false;
			}
			distance = ToDistance((int)rule.Distance);
			if (distance == Distance)
			{
				return false;
			}
			_threatThenMoveDone = true;
			threatTime = Utils.FromMillisecondsToSeconds(rule.ThreatTime);
			moveTime = Utils.FromMillisecondsToSeconds(rule.MoveTime);
			return true;
		}

		/// <summary>
		/// Бот между выстрелами: угрожает (правило Threat) или прячется за щит (BotShield)
		/// </summary>
		internal void TryThreat(FsmBool shootingStarted, FsmBool doThreat, FsmBool doBotShield, FsmFloat threatTime, FsmFloat prepareShieldTime)
		{
			// Both outputs are reset first, so when no rule matches the FSM does neither.
			doThreat.Value = false;
			doBotShield.Value = false;
			if (Model.Role != ModelUnit.RoleE.Bot || IsDead)
			{
				return;
			}
			MoveRules.BotShield shield = Model.FindAi<MoveRules.BotShield>(x => IsRuleDistance((int)x.Distance) && HealthPercent <= x.HealthPercent);
			// A matching shield is checked before a plain threat and also sets doThreat. A null
			// shootingStarted counts as started, and ShieldAfterReload lets the shield go up
			// before shooting starts.
			if (shield != null && (shootingStarted == null || shootingStarted.Value || shield.ShieldAfterReload))
			{
				doThreat.Value = true;
				doBotShield.Value = true;
				threatTime.Value = RandomTime(shield.MinTime, shield.MaxTime);
				prepareShieldTime.Value = Utils.FromMillisecondsToSeconds(shield.PrepareTime);
				return;
			}
			MoveRules.Threat threat = Model.FindAi<MoveRules.Threat>(x => IsRuleDistance((int)x.Distance) && CheckProb(x.Prob));
			if (threat != null)
			{
				doThreat.Value = true;
				threatTime.Value = Utils.FromMillisecondsToSeconds(threat.Time);
			}
		}

		internal void DontThreat(FsmBool shootingStarted, FsmBool doThreat, FsmBool doBotShield)
		{
			shootingStarted.Value = false;
			doThreat.Value = false;
			doBotShield.Value = false;
		}

		/// <summary>
		/// После угрозы - щит (BotShield.ShieldAfterThreat)
		/// </summary>
		internal bool IsShildAfterThreat(out float prepareTime, out float shieldTime)
		{
			prepareTime = 0f;
			shieldTime = 0f;
			MoveRules.BotShield shield = Model.FindAi<MoveRules.BotShield>(x => x.ShieldAfterThreat && IsRuleDistance((int)x.Distance));
			if (shield == null)
			{
				return false;
			}
			prepareTime = Utils.FromMillisecondsToSeconds(shield.PrepareTime);
			shieldTime = RandomTime(shield.MinTime, shield.MaxTime);
			return true;
		}

		/// <summary>
		/// Щитовая группа: боты противника со щитом держат его вместе
		/// </summary>
		internal bool IsInGroupShield(UnitBattleData unit)
		{
			// Needs two different bots of the same wave, both with a shield rule, with this one
			// alive.
			return unit != null && unit != this && !IsDead && Model.Role == ModelUnit.RoleE.Bot && unit.Model.Role == ModelUnit.RoleE.Bot
				&& IsHaveShield && unit.IsHaveShield && Model.Wave == unit.Model.Wave;
		}

		#endregion

		#region Shots

		/// <summary>
		/// Игрок жмёт выстрел: FSM выстрелит, если прицел набран (или оружие автоматическое)
		/// </summary>
		internal bool Shot()
		{
			if (Fsm == null || IsDead)
			{
				return false;
			}
			WeaponParams weapon = Model.CurrentInBattleWeaponParams;
			// Melee weapons can attack with an empty magazine.
			if (weapon == null || (weapon.AmmoCount <= 0 && !Model.IsMeleeAttack()))
			{
				return false;
			}
			// Only raises the flag; the FSM decides when the shot happens.
			Fsm.FsmVariables.GetFsmBool("DoShot").Value = true;
			return true;
		}

		internal void StopShot()
		{
			if (Fsm != null)
			{
				Fsm.FsmVariables.GetFsmBool("DoShot").Value = false;
			}
		}

		internal void FullReload(bool canGetBonus)
		{
			if (Fsm == null)
			{
				return;
			}
			Fsm.FsmVariables.GetFsmBool("DoFullReload").Value = true;
			Fsm.FsmVariables.GetFsmBool("CanGetBonus").Value = canGetBonus;
		}

		/// <summary>
		/// Быстрая перезарядка: магазин полон сразу
		/// </summary>
		internal void FastReload()
		{
			WeaponParams weapon = Model.CurrentInBattleWeaponParams;
			if (weapon == null || IsDead)
			{
				return;
			}
			// Fills to MaxAmmo, then tells the view that reloading stopped and sends the new
			// count.
			weapon.ReloadAmmo(weapon.MaxAmmo);
			CommandsStreams.Main.OnNext(new Assets.Plugins.Evolution.Protocols.Battle.StopReloadAmmo(Id));
			CommandsStreams.Main.OnNext(new SetAmmo(Id, weapon.AmmoCount));
		}

		internal bool IsInReload
		{
			// Reload state comes from the FSM's ReloadTime, which is positive while reloading.
			get { return Fsm != null && Fsm.FsmVariables.GetFsmFloat("ReloadTime").Value > 0f; }
		}

		/// <summary>
		/// Союзник перезарядится при следующем выборе действия
		/// </summary>
		internal void TryForceReload()
		{
			WeaponParams weapon = Model.CurrentInBattleWeaponParams;
			if (weapon != null && weapon.AmmoCount < weapon.MaxAmmo)
			{
				// Only a weapon that is not full gets flagged; the reload happens at the FSM's
				// next choice of action.
				ForceReload = true;
			}
		}

		internal bool IsCanAttackArmored()
		{
			WeaponParams weapon = Model.CurrentInBattleWeaponParams;
			return weapon != null && (weapon.Item.IsHasSkill("DamTypeFire") || weapon.Item.IsHasSkill("DamTypeChemical") || weapon.Item.IsHasSkill("DamTypeSpecial"));
		}

		/// <summary>
		/// Сменилось оружие в руках
		/// </summary>
		internal void WeaponSwitched(WeaponParams oldParams, bool isPrimaryWeaponActive)
		{
			_lastSwitchWeaponTime = _battleData != null ? _battleData.BattleTime : Time.time;
			InSelectTime = 0f;
			CommandsStreams.Main.OnNext(new SwitchWeapon(Id, oldParams, Model.CurrentInBattleWeaponParams));
		}

		internal bool IsAllowSwitchWeapon
		{
			get { return !IsDead && !IsInReload && !IsInWingsMode; }
		}

		internal void ThrowGrenade()
		{
			// The throw time stamped here is what the period check in TryThrowGrenadeByRulePeriod
			// compares against.
			_lastGrenadeTime = _battleData != null ? _battleData.BattleTime : Time.time;
			_swapGrenadesLock = true;
		}

		/// <summary>
		/// Бот бросает гранату раз в период (правило ThrowGrenadeWithPeriod): не чаще времени выстрела гранаты.
		/// Возвращает оружие-гранату и бросать ли её через FSM; breakShot - выстрел в этот раз отменён
		/// </summary>
		internal Tuple<WeaponParams, bool> TryThrowGrenadeByRulePeriod(out bool breakShot, bool onlyCheck)
		{
			breakShot = false;
			if (_swapGrenadesLock || Model.FindAi<MoveRules.ThrowGrenadeWithPeriod>(x => IsRuleDistance((int)x.Distance)) == null)
			{
				return null;
			}
			WeaponParams grenade = Model.SecondInBattleWeaponParams;
			if (grenade == null || grenade.Item.Type != ServerData.Item.TypeE.Grenade)
			{
				return null;
			}
			float now = _battleData != null ? _battleData.BattleTime : Time.time;
			// With a 5 s timeout and the last throw at 12 s, a check at 15 s gives 3 < 5 and
			// fails; one at 17 s passes.
			if (_lastGrenadeTime >= 0f && now - _lastGrenadeTime < grenade.Timeout)
			{
				return null;
			}
			// onlyCheck answers without stamping a throw, so the period and the lock stay as they
			// were.
			if (!onlyCheck)
			{
				ThrowGrenade();
			}
			// SwapGrenadeWithFire: граната летит сразу вместо выстрела; иначе её бросок играет FSM (ThrowGrenades)
			MoveRules.SwapGrenadeWithFire swap = Model.FindAi<MoveRules.SwapGrenadeWithFire>(x => true);
			breakShot = swap != null;
			return Tuple.Create(grenade, swap == null);
		}

		/// <summary>
		/// Вторая способность оружия - граната из подствольника: тратит патроны, граната летит в слот цели
		/// (гранаты игрока); FSM ждёт после выстрела время выстрела оружия
		/// </summary>
		internal void DoSecondAbilityGrenade(FsmFloat waitAfterShotTime)
		{
			WeaponParams weapon = Model.CurrentInBattleWeaponParams;
			if (weapon == null || weapon.SeconAbility == null || _battleData == null)
			{
				return;
			}
			UnitBattleData target = _battleData.GetUnitData(_currentTargetId);
			// Costs at most the ammo left, so a short magazine pays only what it holds.
			weapon.SpendAmmo(Math.Min(weapon.SeconAbility.BulletsCost, weapon.AmmoCount));
			CommandsStreams.Main.OnNext(new SetAmmo(Id, weapon.AmmoCount));
			// Slot -1 when there is no current target.
			_battleData._playerGrenadesManager.ThrowSecondAbilityGrenade(Model, weapon.Item, target == null ? -1 : target.Slot);
			waitAfterShotTime.Value = weapon.Timeout;
		}

		/// <summary>
		/// Игрок включает вторую способность оружия (граната или замораживающий выстрел)
		/// </summary>
		internal void ExecuteSecondAbility()
		{
			if (Fsm != null)
			{
				Fsm.Fsm.Event("SecondAbility");
			}
		}

		#endregion

		#region Psy shot, super shot, wings, sniper

		/// <summary>
		/// Урон пси-выстрела: весь урон юнита всех типов разом (без брони и иммунитетов)
		/// </summary>
		internal int PsyShotDamage
		{
			get { return Model.DamageNormal + Model.DamageFire + Model.DamageChemical + Model.DamageEnergy + Model.DamageCombastion; }
		}

		internal void ExecutePsyShot()
		{
			// The psy shot goes ahead only with a current target that resolves in the battle.
			if (Fsm != null && _battleData != null && _battleData.GetUnitData(_currentTargetId) != null)
			{
				Fsm.Fsm.Event("PsyShot");
			}
		}

		/// <summary>
		/// Суперудар бота: накоплен по правилу SuperShot
		/// </summary>
		internal bool IsSuperShotAllowed
		{
			get
			{
				MoveRules.SuperShot rule = Model.FindAi<MoveRules.SuperShot>(x => true);
				// The rule counts milliseconds and the charge counts seconds: 4000 ms needs 4 s of
				// slowed charge.
				return rule != null && _superShotAccum >= Utils.FromMillisecondsToSeconds(rule.AccumTimeMSec);
			}
		}

		internal int SuperShotBonusPercent
		{
			get
			{
				MoveRules.SuperShot rule = Model.FindAi<MoveRules.SuperShot>(x => true);
				return rule == null ? 0 : rule.DamagePercent;
			}
		}

		internal void SuperShotDone()
		{
			_superShotAccum = 0f;
		}

		internal bool IsWingsModeAllowed
		{
			get { return IsHasWings && !IsDead && !IsInWingsMode; }
		}

		internal bool IsInWingsMode
		{
			get { return _wingsTime > 0f; }
		}

		internal int WingsShotDamage
		{
			get { return Model.BodyArmor == null ? 0 : SkillIntValue(Model.BodyArmor, "WingsDamage"); }
		}

		/// <summary>
		/// Игрок раскрывает крылья: на время неуязвим и бьёт по всем
		/// </summary>
		internal bool EnableWings()
		{
			if (!IsWingsModeAllowed)
			{
				return false;
			}
			// Length comes from the armour's WingsTime skill in milliseconds, or 1 s when it is
			// missing; the wings shot hits all opponents at once.
			_wingsTime = Utils.FromMillisecondsToSeconds(SkillIntValue(Model.BodyArmor, "WingsTime"));
			if (_wingsTime <= 0f)
			{
				_wingsTime = 1f;
			}
			CommandsStreams.Main.OnNext(new EnableWings(Id, _wingsTime));
			ShotDamageCalculation.ExecuteWingsShot(_battleData, this, Opponents, -1);
			return true;
		}

		internal void BeginSniperShot()
		{
			UnitBattleData target = _battleData == null ? null : _battleData.GetUnitData(_currentTargetId);
			// Near targets refuse the player's sniper mode; this flag is separate from the bot's
			// SniperShotMode.
			if (target == null || target.Distance == MoveToDistance.DistanceE.Near)
			{
				CommandsStreams.Main.OnNext(new BeginSniperShotMode(BeginSniperShotMode.TypeE.TargetTooClose));
				return;
			}
			IsInSniperShotMode = true;
			CommandsStreams.Main.OnNext(new BeginSniperShotMode(BeginSniperShotMode.TypeE.Success));
		}

		internal void ExecuteSniperShot(float angle)
		{
			if (!IsInSniperShotMode)
			{
				return;
			}
			// The flag is cleared before the FSM event, so one mode gives one shot.
			IsInSniperShotMode = false;
			if (Fsm != null)
			{
				Fsm.FsmVariables.GetFsmFloat("SniperShotAngle").Value = angle;
				Fsm.Fsm.Event("SniperShot");
			}
		}

		internal void BreakSniperShotMode()
		{
			if (SniperShotMode != null)
			{
				SniperShotMode.End();
			}
			if (Fsm != null)
			{
				Fsm.Fsm.Event("SniperModeBreak");
			}
		}

		#endregion

		#region Abilities

		internal int GetAbilityCount(ServerData.Item ability)
		{
			int count = 0;
			// Adds up every entry for the same item, compared by reference.
			foreach (AbilityData a in _abilities)
			{
				if (a.Item == ability)
				{
					count += a.Count;
				}
			}
			return count;
		}

		internal bool UseAbility(ServerData.Item ability)
		{
			// Spends from the first entry that has charges left; returns false once all are spent.
			AbilityData data = _abilities.Find(x => x.Item == ability && x.Count > 0);
			if (data == null)
			{
				return false;
			}
			data.Count--;
			return true;
		}

		#endregion

		#region Helpers

		private static int SkillIntValue(ServerData.Item item, string name)
		{
			SkillInt skill = item.GetSkillNT<SkillInt>(name);
			return skill == null ? 0 : skill.ValueAsInt;
		}

		private bool CheckProb(int prob)
		{
			// Rolls with the battle's random source when there is a battle, otherwise with
			// Utils.Random(0, 100) compared against prob.
			return _battleData != null ? _battleData._random.CheckProb100(prob) : Utils.Random(0, 100) < prob;
		}

		private float RandomTime(int minMs, int maxMs)
		{
			// Picks from the range only when max is above min, otherwise uses min; the
			// milliseconds are converted to seconds.
			int ms = maxMs > minMs ? (_battleData != null ? _battleData._random.Random(minMs, maxMs) : Utils.Random(minMs, maxMs)) : minMs;
			return Utils.FromMillisecondsToSeconds(ms);
		}

		/// <summary>
		/// Дистанция правила ИИ (None, near, normal, far) подходит к дистанции юнита
		/// </summary>
		private bool IsRuleDistance(int ruleDistance)
		{
			// Rule distance 0 matches any distance; 1 is Near, 2 is Middle, and any other value is
			// Far.
			return ruleDistance == 0 || ToDistance(ruleDistance) == Distance;
		}

		private static MoveToDistance.DistanceE ToDistance(int ruleDistance)
		{
			if (ruleDistance == 1)
			{
				return MoveToDistance.DistanceE.Near;
			}
			if (ruleDistance == 2)
			{
				return MoveToDistance.DistanceE.Middle;
			}
			return MoveToDistance.DistanceE.Far;
		}

		public void Dispose()
		{
			// Releases the Threat subscription made in Init.
			_subscriptions.Dispose();
		}

		#endregion
	}
}
