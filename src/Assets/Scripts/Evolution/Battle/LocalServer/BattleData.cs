/*
 * Runs one local battle: it keeps the unit lists, queues, waves, cooldown timers, buffs and battle
 * statistics, and turns GUI commands into unit actions. The constructor subscribes to
 * CommandsStreams.Main. Pause, shot results, pose changes, content loading, boss intro end and the
 * resurrection choice are handled at once; all other input commands are queued in _commandsQueue
 * and drained by ProcessQueue inside UpdateLogic. LoadDataCommand must be assigned before
 * StartBattle builds the state machine, because entering its WaitLoadContentCommand state
 * publishes that command and later placement reads its wave restrictions. Each frame Update drives
 * BattleStateMachineData, which runs UpdateLogic and the unit updates only while in BattleProcess,
 * then checks for win or defeat. DoFinishBattle settles valour, resources, test-weapon state and
 * drop, then publishes FinishBattle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Appccelerate.StateMachine;
using Assets.Plugins.Common;
using Assets.Plugins.Evolution.Protocols.Battle;
using Assets.Plugins.GameModel;
using Assets.Plugins.Profiling;
using Evolution.GameModel;
using Evolution.GameModel.Instances;
using Evolution.GameModel.Quests;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Game;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using ServerData;
using BattleOut = Evolution.Protocols.BattleOut;
using ModelWarehouse = Assets.Plugins.GameModel.ModelWarehouse;
using Technologies = Evolution.GameModel.Technologies;
using Ordeals = Evolution.GameModel.Ordeals;

namespace Evolution.Battle.LocalServer
{
	/// <summary>
	/// Disposing runs IDisposable.Dispose, which clears logs, buffs, opponent cooldowns and
	/// grenades, drops the subscriptions through Destroy and then releases every unit and timer
	/// through ClearBattleData.
	/// </summary>
	internal class BattleData : IDisposable
	{
		/// <summary>
		/// Key in ModelGame.I.Values that counts won, non-test battles; DoFinishBattle increments
		/// it and makes two UnityApi completion calls when it reaches exactly three.
		/// </summary>
		private const string NamedValueNameFacebookBattles = "NamedValueNameFacebookBattles";

		/// <summary>
		/// Number of arena slots per side; the slot code below writes this limit as the literal 3
		/// and uses slot indices 0, 1 and 2.
		/// </summary>
		private const int MaxSlots = 3;

		/// <summary>
		/// Created in InitBattleStateMachine and disposed in ClearBattleData; it is null before
		/// StartBattle and after clearing, which is why Update and RessurectionTriesCount test it
		/// first.
		/// </summary>
		internal BattleStateMachineData _battleStateMachineData;

		/// <summary>
		/// Appccelerate passive machine: Fire runs the transition on the calling thread, and events
		/// fired from inside an entry action are queued and run after the current transition
		/// completes.
		/// </summary>
		private PassiveStateMachine<BattleFsmStateE, BattleFsmEventE> _battleStateMachine;

		/// <summary>
		/// Opponent infos whose unit levels feed the win exp and gold in DoFinishBattle, and which
		/// IsHasAnyLiveUnitFromSameWave scans for live units of a wave.
		/// </summary>
		internal List<BattleUnitInfo> Opponents;

		/// <summary>
		/// Bonus handed to GetDrop as the fight drop when the battle is won; a capture quest
		/// replaces it with its group's drop.
		/// </summary>
		internal ServerData.Bonus Drop;

		internal ServerData.ForceOutPVPBonus ForceOutPVPBonus;

		/// <summary>
		/// Player-role unit in battle, refreshed by each PutUnitsInBattle; most input handlers do
		/// nothing while it is null, but UpdateLogic and UpdateBattleProcess read it directly, so
		/// it must be set once units are placed.
		/// </summary>
		internal UnitBattleData PlayerUnit;

		/// <summary>
		/// Timing tables from BattleOut.ContentLoaded; SupershotDamageDelays,
		/// SupershotAnimationLengths and MeleeTimers are keyed by unit Id.
		/// </summary>
		public Dictionary<int, float> SupershotDamageDelays;

		public Dictionary<int, float> SupershotAnimationLengths;

		public Dictionary<int, float> MeleeTimers;

		/// <summary>
		/// Melee timers for summoned units, keyed by the unit model's RenderCacheKey instead of by
		/// Id, consulted only when MeleeTimers has no entry for the unit.
		/// </summary>
		public Dictionary<string, float> SummonedMeleeAttacksTimers;

		internal readonly ModelQuest Quest;

		/// <summary>
		/// When it carries a units group, LoadDataCommand takes the random-wave and random-unit
		/// flags from that group in preference to StartBattleUnitsGroup.
		/// </summary>
		internal readonly ModelLocation.UnitGroupData StartBattleUnitGroupData;

		/// <summary>
		/// OpponentsGroupId prefers this group's Id over the one in StartBattleUnitGroupData, the
		/// reverse of the order LoadDataCommand uses.
		/// </summary>
		internal readonly UnitsGroup StartBattleUnitsGroup;

		internal ServerData.Bonus PvPDrop;

		/// <summary>
		/// Set by DoFinishBattle: a PvP win gives HonorVictoryInAttack and a loss gives minus
		/// HonorLossInAttack; a forced-out PvP battle sets both valour fields to 0.
		/// </summary>
		internal int PvPValour;

		/// <summary>
		/// Opponent's change, mirrored: minus HonorLossInDefence when the player wins,
		/// HonorVictoryInDefence when the player loses.
		/// </summary>
		internal int PvPOpponentValour;

		internal int PVPOpponentLevel;

		internal string PVPOpponentName = string.Empty;

		internal int PVPUid;

		internal int PVPFlag;

		internal string PVPCountry = string.Empty;

		internal int PVPOpponentUid;

		internal int PVPOpponentFlag;

		internal string PVPOpponentCountry = string.Empty;

		/// <summary>
		/// When set, resources used are deducted even after a defeat, and TacticsPoints can be cut
		/// for player levels above the instance's MaxLevelWithoutPenalty.
		/// </summary>
		internal Instance AdvInstance;

		internal int[] InstMissionPoints;

		private LoadContent _loadDataCommand;

		public readonly string ArenaName;

		public readonly bool CalculateTacticsPoint;

		/// <summary>
		/// Raw tactic points, increased in UnitDie by each killed bot's RewardTacticalPoints while
		/// CalculateTacticsPoint is set; read through TacticsPoints, which applies the level
		/// penalty.
		/// </summary>
		private int _tacticsPoints;

		/// <summary>
		/// Wave of the last opponent brought in by ReplaceUnit while CalculateTacticsPoint is set;
		/// a NextWave message is sent only when it changes to a value above 1.
		/// </summary>
		public int CurrentWave;

		/// <summary>
		/// A non-null value makes this a test battle (IsTestBattle): no rewards, no ability or
		/// resource spending, and the test weapon is taken out of the warehouse at the end.
		/// </summary>
		internal ServerData.Item TestWeaponItem;

		/// <summary>
		/// Ammo count to restore after a test battle; -1 means there is nothing to restore.
		/// </summary>
		internal int AmmoBeforeTestWeapon = -1;

		/// <summary>
		/// Weapon that is put on again once the test weapon is removed, when not null.
		/// </summary>
		internal ModelWarehouse.UniqueItem WeaponBeforeTestWeapon;

		/// <summary>
		/// Boss entry phase, starting at Wait. GetNextUnits moves Wait to WaitMessage the first
		/// time a boss could enter and holds the boss back; UpdateLogic then sends BossIncome and
		/// moves to ShownMessage; GUIStartBossIntro sets Run so the boss can be placed;
		/// BossIntroFinished sets Done.
		/// </summary>
		internal BossIncomeStateE _bossIncome;

		public readonly BattleGrenadesManager GrenadesManager;

		public readonly PlayerGrenadesManager _playerGrenadesManager;

		internal ServerData.Item CalledItem;

		/// <summary>
		/// Pool of multipliers 1 to 4 that Init draws from without replacement, so up to four
		/// consecutive units get distinct start delays.
		/// </summary>
		private List<int> _startWaits = new List<int>();

		/// <summary>
		/// Unit ids reported by OnBeforeUnitStart; UpdateLogic checks them once for a boss dialog
		/// trigger and then empties the list.
		/// </summary>
		public List<int> StartedUnitsId = new List<int>();

		/// <summary>
		/// Always true in this class. It makes the player unit's death alone end the battle, and
		/// makes grenades thrown from the right side hurt only the Player-role unit.
		/// </summary>
		internal readonly bool ShareHealth = true;

		/// <summary>
		/// Blocks a second ammo use until _lockBullets expires in UpdateCooldowns, which resets it.
		/// </summary>
		private bool _useAmmoByPlayer;

		internal RandomGenerator _random = new RandomGenerator();

		/// <summary>
		/// Holds every CommandsStreams subscription made in the constructor; Destroy disposes them
		/// together.
		/// </summary>
		private CompositeDisposable _subscriptions = new CompositeDisposable();

		/// <summary>
		/// Source of Buff.Index; post-incremented for each buff, so every buff in this battle gets
		/// its own index.
		/// </summary>
		private int _buffCounter;

		private UnitBattleData[] _slots = new UnitBattleData[3];

		/// <summary>
		/// Player-side units not yet in battle; filled by LoadDataCommand and drained by
		/// GetNextUnits.
		/// </summary>
		internal readonly List<UnitBattleData> PlayerQueue = new List<UnitBattleData>();

		/// <summary>
		/// Player-side units currently placed in slots.
		/// </summary>
		internal List<UnitBattleData> PlayerUnits = new List<UnitBattleData>();

		/// <summary>
		/// Every player-side unit built from LoadContent, placed or not; abilities, stats and the
		/// ally lookup use this list, and ClearBattleData disposes player units through it.
		/// </summary>
		internal List<UnitBattleData> AllPlayerUnits = new List<UnitBattleData>();

		/// <summary>
		/// Cooldown in seconds per opponent ability type; StartBattle registers only grenades, and
		/// OpponentAbilityUsed ignores types without an entry.
		/// </summary>
		internal Dictionary<ServerData.Item.TypeE, float> _opponentAbilitiesCooldowns = new Dictionary<ServerData.Item.TypeE, float>();

		/// <summary>
		/// Running opponent cooldowns; UpdateLogic counts each one down and removes it in the frame
		/// its timeout crosses zero.
		/// </summary>
		private List<AbilityTime> _opponentUsedAbilitiesTime = new List<AbilityTime>();

		/// <summary>
		/// Distinct explicit wave numbers; element 0 is the wave currently being fed, and
		/// PutUnitsInBattle removes it once no queued unit of that wave remains.
		/// </summary>
		internal readonly List<int> _waves = new List<int>();

		/// <summary>
		/// Opponents not yet in battle, in entry order (shuffled when the group asks for random
		/// units).
		/// </summary>
		internal readonly List<UnitBattleData> OpponentQueue = new List<UnitBattleData>();

		internal List<UnitBattleData> OpponentUnits = new List<UnitBattleData>();

		/// <summary>
		/// Cooldown timers for wings, healing and ammo; UpdateCooldowns advances all three every
		/// unpaused logic tick.
		/// </summary>
		internal TimerWithAction _lockWingsByPlayer = new TimerWithAction();

		internal TimerWithAction _lockHealByPlayer = new TimerWithAction();

		internal TimerWithAction _lockBullets = new TimerWithAction();

		/// <summary>
		/// Potion chosen as the fixed autoheal item by pressing heal while the heal cooldown runs;
		/// a second press during cooldown, or the next autoheal, clears it.
		/// </summary>
		private ServerData.Item _autoHealItem;

		/// <summary>
		/// Uses per item Id by any player-side unit, passed to ModelGame.I.SpendInBattleAbilities
		/// at the end when abilities are spent.
		/// </summary>
		public Dictionary<int, int> AbilitiesUsedByPlayerTeam = new Dictionary<int, int>();

		/// <summary>
		/// Uses per item caused by player input only (byPlayer true), a subset of the team counts.
		/// </summary>
		public Dictionary<ServerData.Item, int> AbilitiesCountUsedByPlayer = new Dictionary<ServerData.Item, int>();

		public Dictionary<ServerData.Item, int> BulletsCountUsedByPlayer = new Dictionary<ServerData.Item, int>();

		/// <summary>
		/// Per-item amounts subtracted from warehouse counts at the end, each result clamped to 0.
		/// </summary>
		public Dictionary<ServerData.Item, int> ResourcesUsedByPlayer = new Dictionary<ServerData.Item, int>();

		/// <summary>
		/// Active buffs; UseBuff removes a buff when its Count reaches 0.
		/// </summary>
		internal List<Buff> Buffs = new List<Buff>();

		/// <summary>
		/// Input commands buffered between logic ticks; StartBattleProcess clears it each time
		/// BattleProcess is entered, so input given during pauses, dialogs or healing is dropped.
		/// </summary>
		private List<Command> _commandsQueue = new List<Command>();

		/// <summary>
		/// Health percent that triggers the one-time pre-death freeze; -1 disables it, and
		/// ProcessPredeathFreeze sets it back to -1 after firing.
		/// </summary>
		private int _preDeathFreezePercent = -1;

		internal TimeEventsQueue _timeEventsQueue = new TimeEventsQueue();

		private bool _IsBattleInPause;

		/// <summary>
		/// Seconds of unpaused battle; -1 until BattleTimeStarted sets 0.001, and UpdateLogic only
		/// advances it while it is at least 0. The small positive start also lets ForcePause, which
		/// needs a value above 0, act at once.
		/// </summary>
		internal float BattleTime = -1f;

		/// <summary>
		/// Entries joined by LogText; AddToLog only advances _logMsgId and does not add to this
		/// list.
		/// </summary>
		private List<string> _log = new List<string>();

		/// <summary>
		/// True between a real ShotButtonDown and ShotButtonUp; the auto-fire call passes null and
		/// leaves it unchanged.
		/// </summary>
		internal bool _shotButonDown;

		/// <summary>
		/// Battle statistics; OnExecuteShot updates the shot, miss and crit counters, and
		/// CalculateStats reads the damage totals and the absorbed shield damage.
		/// </summary>
		internal int StatAbsorbedDamageShield;

		internal int StatTotalDamages;

		internal int StatTotalDamagesPlayer;

		internal int StatTotalDamagesAlly;

		internal int StatTotalMisses;

		internal int StatTotalCrits;

		internal int StatTotalShoots;

		internal int StatTotalEnemyMisses;

		internal int StatTotalEnemyShoots;

		internal int DamageReceivedByPlayer;

		private int _logMsgId;

		/// <summary>
		/// Kill tallies per bot unit definition, raised in UnitDie; the sniper and psy dictionaries
		/// count only kills with that death reason.
		/// </summary>
		internal readonly Dictionary<ServerData.Unit, int> KilledEnemies = new Dictionary<ServerData.Unit, int>();

		internal readonly Dictionary<ServerData.Unit, int> KilledEnemiesBySniperShot = new Dictionary<ServerData.Unit, int>();

		internal readonly Dictionary<ServerData.Unit, int> KilledEnemiesByPsyShot = new Dictionary<ServerData.Unit, int>();

		/// <summary>
		/// Kills per grenade item, counted from grenade damage that takes a non-player-side unit to
		/// 0 health.
		/// </summary>
		internal readonly Dictionary<ServerData.Item, int> WeaponKilled = new Dictionary<ServerData.Item, int>();

		/// <summary>
		/// Ensures BattleFirstWaveReady is published once, whether InitFinished is reached from
		/// unit setup or after the opening dialog.
		/// </summary>
		private bool _battleStartedSended;

		private BattleBehaviourStyleE _style = BattleBehaviourStyleE.Passive;

		public float WaitIntroTime;

		/// <summary>
		/// Passed to the FinishBattle message.
		/// </summary>
		internal int PsyShotUsedCount;

		/// <summary>
		/// One-shot request; the next UpdateLogic clears it and asks a DialogsController, if any
		/// exists, to show the guardian dialog.
		/// </summary>
		internal bool ShowGuardianDialog;

		public bool IsForceOutPVP;

		public bool DontUseHelicopterCapacity;

		/// <summary>
		/// Stores the battle inputs, decides whether the player may sit, and wires input handling;
		/// units are not created here but when LoadDataCommand is assigned.
		/// </summary>
		internal BattleData(ServerData.Storage storage, ModelQuest quest, ModelLocation.UnitGroupData unitsGroupData, UnitsGroup unitsGroup, bool isPvP = false, string arenaName = null, bool calculateTacticsPoint = false, Instance advInstance = null, int[] instMissionPoints = null)
		{
			IsPvP = isPvP;
			// Both grenade managers get this instance and are advanced from UpdateCooldowns.
			GrenadesManager = new BattleGrenadesManager(this);
			_playerGrenadesManager = new PlayerGrenadesManager(this);
			Storage = storage;
			Quest = quest;
			StartBattleUnitGroupData = unitsGroupData;
			StartBattleUnitsGroup = unitsGroup;
			ArenaName = arenaName;
			CalculateTacticsPoint = calculateTacticsPoint;
			AdvInstance = advInstance;
			InstMissionPoints = instMissionPoints;
			// Goes through the Style setter, which sets both style percents to 100 and publishes
			// BattleStyleChanged.
			Style = BattleBehaviourStyleE.Passive;
			IsPlayerCanSit = true;
			// Outside PvP and quests, sitting is forbidden at the configured start location when
			// the settings ask for it.
			if (!isPvP && quest == null && unitsGroupData != null && ModelGame.I.ServerData.Settings.DontSitOnStartLocation)
			{
				ModelLocation location = unitsGroupData.Location;
				if (location != null && location.PersistId == ModelGame.I.ServerData.Settings.StartLocation.Id)
				{
					IsPlayerCanSit = false;
				}
			}
			// Sitting also stays off until the sit tutorial is finished; this check runs last, so
			// it can only turn the flag off.
			if (!TutorialsController.I.IsTutorialFinished("TutorialSit"))
			{
				IsPlayerCanSit = false;
			}
			// Pause is handled immediately rather than queued, so it takes effect even while
			// ProcessQueue is not running.
			_subscriptions.Add(CommandsStreams.Main.Subscribe<BattleOut.PauseClicked>(delegate(BattleOut.PauseClicked p)
			{
				UserPauseClicked(p.ShowPauseGUI);
			}));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<ExecuteShot>(OnExecuteShot));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<ChangePose>(OnChangePos));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<BattleOut.ContentLoaded>(OnContentLoaded));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<BossIntroFinished>(OnBossIntroFinished));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIShowRessurectionWindowResult>(OnGUIShowRessurectionWindowResult));
			// The commands below are only queued here and run in arrival order from ProcessQueue
			// during the next unpaused UpdateLogic.
			SubscribeInput<TapToAllyReload>();
			SubscribeInput<BattleOut.AbilityButtonPressed>();
			SubscribeInput<BattleOut.FastReloadClicked>();
			SubscribeInput<BattleOut.GrenadeRejected>();
			SubscribeInput<Evolution.Protocols.Game.DialogFinished>();
			// Queues exactly like SubscribeInput.
			SubscribeInputWithSample<BattleOut.ShotButtonDown>("[SubscribeInput<ShotButtonDown>]");
			SubscribeInputWithSample<BattleOut.ShotButtonUp>("[SubscribeInput<ShotButtonUP>]");
			SubscribeInput<FullReloadClicked>();
			SubscribeInput<BattleOut.SwitchWeaponButtonClicked>();
			SubscribeInput<BattleOut.SwipeGestureToChangePose>();
			SubscribeInput<SwitchPoseButtonClicked>();
			SubscribeInput<BattleOut.SwipeGestureToChangeTarget>();
			SubscribeInput<TapToChangeTarget>();
			SubscribeInput<BattleOut.SetAllyTarget>();
			SubscribeInput<GUIBeginSniperShot>();
			SubscribeInput<GUIExecuteSniperShot>();
			SubscribeInput<GUIStartBossIntro>();
			SubscribeInput<GUIPsyShotClicked>();
			SubscribeInput<GUISecondAbilityClicked>();
			SubscribeInput<WingsButtonClicked>();
		}

		/// <summary>
		/// Called from the Win and Defeat state entry actions. Each settlement step is gated by
		/// win, PvP, test-battle and instance flags, and the FinishBattle message is published only
		/// after tactic points are added and weapon params are finished.
		/// </summary>
		internal void DoFinishBattle(bool isWin)
		{
			ModelUnit player = ModelGame.I.Player;
			ModelQuest quest = Quest;
			ModelGame.I.BattleFinished(isWin);
			List<Tuple<ServerData.Item, int>> drop = new List<Tuple<ServerData.Item, int>>();
			BattleStats stats = null;
			// Stats, and the nearest reference stats derived from them, exist only for a win; on
			// defeat both stay null in FinishBattle.
			if (isWin)
			{
				stats = CalculateStats();
			}
			BattleStats nearestStats = null;
			if (stats != null)
			{
				nearestStats = CalculateNearestStats(stats);
			}
			// Clears outlines on every unit still listed on either side.
			foreach (UnitBattleData opponent in OpponentUnits)
			{
				CommandsStreams.Main.OnNext(new UnitOutline(opponent.Id, false));
			}
			foreach (UnitBattleData playerUnit in PlayerUnits)
			{
				CommandsStreams.Main.OnNext(new UnitOutline(playerUnit.Id, false));
			}
			if (IsForceOutPVP)
			{
				PvPValour = 0;
				PvPOpponentValour = 0;
			}
			else if (IsPvP)
			{
				ServerData.SettingsPvP settingsPvP = ModelGame.I.ServerData.SettingsPvP;
				// Example: HonorVictoryInAttack 20 and valour 5 gives 25; on a loss with
				// HonorLossInAttack 10, 5 - 10 is clamped by Mathf.Max to 0.
				int valour = isWin ? settingsPvP.HonorVictoryInAttack : -settingsPvP.HonorLossInAttack;
				PvPValour = valour;
				PvPOpponentValour = isWin ? -settingsPvP.HonorLossInDefence : settingsPvP.HonorVictoryInDefence;
				ModelGame.I.Player.SetValour(Mathf.Max(ModelGame.I.Player.Valour.CurrentValue + valour, 0));
			}
			// Abilities are spent on a win, or on any result when tactic points are counted, never
			// in a test battle.
			bool spendAbilities = (isWin || CalculateTacticsPoint) && !IsTestBattle;
			if (spendAbilities)
			{
				ModelGame.I.SpendInBattleAbilities(AbilitiesUsedByPlayerTeam);
			}
			// Resource deduction also happens on defeat inside an instance; only positive amounts
			// are subtracted, each clamped to 0.
			if ((isWin || AdvInstance != null) && !IsTestBattle)
			{
				foreach (KeyValuePair<ServerData.Item, int> used in ResourcesUsedByPlayer)
				{
					if (used.Value > 0)
					{
						ModelWarehouse.CountableItem countable = ModelGame.I.Warehouse.GetCountableById(used.Key);
						if (countable != null)
						{
							countable.Count.OnNext(Math.Max(0, countable.Count.CurrentValue - used.Value));
						}
					}
				}
			}
			// Restoring ammo needs the test weapon's ammo type in the warehouse; Invs.Inv checks
			// that before the count is written back.
			if (IsTestBattle && AmmoBeforeTestWeapon >= 0)
			{
				ModelWarehouse.CountableItem ammo = ModelGame.I.Warehouse.GetCountableByType(TestWeaponItem.GetWeaponAmmoType());
				Invs.Inv(ammo != null, new object[]
				{
					"ammo != null",
					TestWeaponItem.GetWeaponAmmoType()
				});
				ammo.Count.OnNext(AmmoBeforeTestWeapon);
			}
			if (IsTestBattle)
			{
				// The temporary test weapon is taken off, stripped of upgrades and removed, then
				// the weapon worn before the test is put back on.
				ModelWarehouse.UniqueItem testWeapon = ModelGame.I.Warehouse.GetUniqueItemById(TestWeaponItem.Id);
				testWeapon.IsPuton = false;
				testWeapon.RemoveAllUpgrades();
				ModelGame.I.Warehouse.RemoveUniqueItem(testWeapon);
				if (WeaponBeforeTestWeapon != null)
				{
					WeaponBeforeTestWeapon.IsPuton = true;
				}
			}
			if (isWin && !IsTestBattle)
			{
				if (quest != null && quest.Data == ModelGame.I.ServerData.SettingsTrader.Quest)
				{
					UnityApi.IncrementAchievement(UnityApi.Achievements.Robber);
				}
				// Each opponent contributes its current level value and level type, which GetDrop
				// turns into exp and gold.
				List<Tuple<int, ServerData.UnitLevel.TypeE>> opponentsLevel = Opponents.ConvertAll((BattleUnitInfo item) => Tuple.Create<int, ServerData.UnitLevel.TypeE>(item.Unit.Level.CurrentValue.Val, item.Unit.LevelType));
				drop.AddRange(GetDrop(quest, opponentsLevel, Drop, IsPvP, true));
				// In PvP the drop is credited to the player right here; otherwise it is only
				// stored in Warehouse.Drop.
				if (IsPvP)
				{
					foreach (Tuple<ServerData.Item, int> element in drop)
					{
						player.AddDrop(element.Item1, element.Item2, Evolution.Protocols.Game.UnitExpChanged.ReasonE.ExpAddedFromQuest);
					}
				}
			}
			// Set on every result; a defeat or test battle stores an empty list.
			ModelGame.I.Warehouse.Drop = drop;
			if (ModelGame.I.IsScreenRecordingEnabled)
			{
				UnityApi.StopScreenRecording();
			}
			Evolution.Protocols.Battle.FinishBattle finishBattle = new Evolution.Protocols.Battle.FinishBattle(this, drop.ToArray(), isWin, stats, nearestStats, GrenadesManager.RejectedGrenadesCount, PsyShotUsedCount, IsPvP, spendAbilities, BulletsCountUsedByPlayer, AbilitiesCountUsedByPlayer, KilledEnemies, KilledEnemiesBySniperShot, KilledEnemiesByPsyShot, WeaponKilled, IsTestBattle);
			ModelGame.I.BattleClear();
			// TacticsPoints applies the level penalty; nothing is added when the total is 0 or in
			// a test battle.
			if (TacticsPoints > 0 && !IsTestBattle)
			{
				ModelGame.I.Warehouse.AddResources(ServerData.Item.TypeE.TacticalPoints, TacticsPoints);
			}
			// Picks the non-pistol weapon: the second weapon unless it is a pistol, otherwise the
			// current one; if that is also a pistol, no weapon finish runs.
			WeaponParams weaponParams = ModelGame.I.Player.SecondInBattleWeaponParams;
			if (weaponParams != null && weaponParams.Item.IsPistol())
			{
				weaponParams = ModelGame.I.Player.CurrentInBattleWeaponParams;
			}
			if (weaponParams != null && !weaponParams.Item.IsPistol())
			{
				weaponParams.FinishBattle(spendAbilities);
			}
			CommandsStreams.Main.OnNext(finishBattle);
			ModelGame.I.FsmResourcesCache.Clear(false);
			if (isWin && !IsTestBattle)
			{
				// Counts won, non-test battles; the two UnityApi calls run only on the step from
				// two to three.
				int wonBattles = ModelGame.I.Values.Get<int>(NamedValueNameFacebookBattles, 0);
				wonBattles++;
				ModelGame.I.Values.Set<int>(NamedValueNameFacebookBattles, wonBattles);
				if (wonBattles == 3)
				{
					UnityApi.FacebookTutorialComplete();
					UnityApi.TapjoyEngagementComplete("TAPJOY_ENGAGEMENT_ID");
				}
			}
		}

		/// <summary>
		/// Reads the battle through ModelGame.I.BattleData. Example: player at 600 of 1000 and ally
		/// with max 500 gives maxHealth 1500 and survival 600 / 1500 * 100 = 40; damage per second
		/// is StatTotalDamages divided by BattleTime.
		/// </summary>
		private BattleStats CalculateStats()
		{
			BattleData battleData = ModelGame.I.BattleData;
			int maxHealth = 0;
			int playerHealth = 0;
			foreach (UnitBattleData unit in battleData.AllPlayerUnits)
			{
				maxHealth += unit.Model.MaxHealth.CurrentValue;
				// Max health sums every player-side unit, but current health counts only the
				// Player-role unit that still has an Fsm, so allies lower the survival percent.
				if (unit.Fsm != null && unit.Model.Role == ModelUnit.RoleE.Player)
				{
					playerHealth += unit.InBattleHealth;
				}
			}
			float survivalPercent = (float)playerHealth / (float)maxHealth * 100f;
			return new BattleStats(battleData.BattleTime, battleData.StatTotalDamages / battleData.BattleTime, battleData.StatTotalDamages, battleData.StatTotalDamagesPlayer, battleData.StatTotalDamagesAlly, survivalPercent, battleData.StatAbsorbedDamageShield, battleData.PlayerUnit.PsyShotAddedHealthAccum);
		}

		/// <summary>
		/// Asks ModelGame.I.Ordeals for the reference stats nearest the current ones; the result
		/// keeps this battle's duration and sets the player and ally damage split to 0.
		/// </summary>
		private BattleStats CalculateNearestStats(BattleStats stats)
		{
			Ordeals.NearStats current = default(Ordeals.NearStats);
			current.ShieldAbsorbed = stats.TotalAbsorbedDamages;
			current.DamagePerSecond = stats.DamagePerSecond;
			current.Survival = stats.SurvivalPercent;
			current.TotalDamages = stats.TotalDamages;
			current.TotalDamagesPlayer = stats.TotalDamagesPlayer;
			current.TotalDamagesAlly = stats.TotalDamagesAlly;
			current.PsyShotAddedHealth = stats.PsyShotAddedHealth;
			Ordeals.NearStats nearest;
			ModelGame.I.Ordeals.GetNearStats(out nearest, current);
			return new BattleStats(stats.DurationInSeconds, nearest.DamagePerSecond, nearest.TotalDamages, 0, 0, nearest.Survival, nearest.ShieldAbsorbed, nearest.PsyShotAddedHealth);
		}

		/// <summary>
		/// Builds the reward list in a fixed order: bot exp and gold, fight drop, quest drop, exp
		/// cap outside PvP, then the player's exp bonus. Static, so it depends only on its
		/// arguments and ModelGame.I.
		/// </summary>
		public static List<Tuple<ServerData.Item, int>> GetDrop(ModelQuest modelQuest, List<Tuple<int, ServerData.UnitLevel.TypeE>> opponentsLevel, ServerData.Bonus battleDrop, bool isPVP, bool generateExpAndGoldFromBots = true)
		{
			ModelUnit player = ModelGame.I.Player;
			List<Tuple<ServerData.Item, int>> drop = new List<Tuple<ServerData.Item, int>>();
			ServerData.Storage serverData = ModelGame.I.ServerData;
			// Assault quests give no drop at all, not even the fight drop.
			if (modelQuest != null && modelQuest.AssaultQuest)
			{
				return drop;
			}
			// Trader, overlord and capture quests and PvP get no exp or gold from opponent levels,
			// whatever the caller passed.
			if ((modelQuest != null && (serverData.SettingsTrader.Quest == modelQuest.Data || serverData.SettingsOverlord.Quest == modelQuest.Data || serverData.SettingsCapture.Quest == modelQuest.Data)) || isPVP)
			{
				generateExpAndGoldFromBots = false;
			}
			if (generateExpAndGoldFromBots)
			{
				int exp = 0;
				int gold = 0;
				// Only positive values are summed. Example: levels with WinExp 10 and 15 and Gold
				// 5 and 0 give exp 25 and gold 5; gold is added to the list before exp.
				foreach (Tuple<int, ServerData.UnitLevel.TypeE> opponentLevel in opponentsLevel)
				{
					ServerData.UnitLevel level = ServerDataExtensions.GetLevel(serverData, opponentLevel.Item1, opponentLevel.Item2, true);
					if (level.WinExp > 0)
					{
						exp += level.WinExp;
					}
					if (level.Gold > 0)
					{
						gold += level.Gold;
					}
				}
				if (gold > 0)
				{
					drop.Add(Tuple.Create<ServerData.Item, int>(ServerDataExtensions.GetItemByType(serverData, ServerData.Item.TypeE.Gold), gold));
				}
				if (exp > 0)
				{
					drop.Add(Tuple.Create<ServerData.Item, int>(ServerDataExtensions.GetItemByType(serverData, ServerData.Item.TypeE.Exp), exp));
				}
			}
			// A capture quest replaces the passed fight drop with its group's drop.
			if (modelQuest != null && serverData.SettingsCapture.Quest == modelQuest.Data)
			{
				battleDrop = modelQuest.Group.Drop;
			}
			if (battleDrop != null)
			{
				// The predicate given to GetFightDrop matches technology and document items the
				// warehouse already holds as unique items.
				ServerDataExtensions.AddToDrop(drop, ServerDataExtensions.GetFightDrop(battleDrop, (ServerData.BonusElement a) => (a.Item.Type == ServerData.Item.TypeE.Technology || a.Item.Type == ServerData.Item.TypeE.Document) && ModelGame.I.Warehouse.GetUniqueItemById(a.Item.Id) != null));
			}
			if (modelQuest != null)
			{
				ServerDataExtensions.AddToDrop(drop, modelQuest.DropList);
			}
			if (!isPVP)
			{
				// MaxExpForBattle caps the exp collected so far; the player's bonus below is
				// applied after the cap, so it can raise exp above it.
				ServerDataExtensions.ReduceExp(drop, ModelGame.I.ServerData.SettingsBattle.MaxExpForBattle);
			}
			int bonusExp = player.BonusExp;
			if (bonusExp > 0)
			{
				// The bonus goes onto the first Exp entry only; with no Exp entry in the drop it
				// is not applied.
				int index = drop.FindIndex((Tuple<ServerData.Item, int> x) => x.Item1.Type == ServerData.Item.TypeE.Exp);
				if (index >= 0)
				{
					drop[index] = Tuple.Create<ServerData.Item, int>(drop[index].Item1, drop[index].Item2 + Utils.GetPercent(drop[index].Item2, bonusExp));
				}
			}
			return drop;
		}

		/// <summary>
		/// Builds the battle flow: Construct, FakeWait, WaitLoadContentCommand, WaitContentLoading,
		/// WaitIntro (after ContentLoaded), InitUnits, optional ShowDialog, then BattleProcess,
		/// which can branch to pause, healing, resurrection, win or defeat.
		/// </summary>
		private void InitBattleStateMachine()
		{
			_battleStateMachine = new PassiveStateMachine<BattleFsmStateE, BattleFsmEventE>("__battle");
			// The data object holds the entry actions and the per-frame update, and fires
			// follow-up events back into this machine.
			_battleStateMachineData = new BattleStateMachineData(_battleStateMachine);
			_battleStateMachine.In(BattleFsmStateE.Construct).On(BattleFsmEventE.Start).Goto(BattleFsmStateE.FakeWait);
			_battleStateMachine.In(BattleFsmStateE.FakeWait).ExecuteOnEntry(_battleStateMachineData.DoFakeWait).On(BattleFsmEventE.Finished).Goto(BattleFsmStateE.WaitLoadContentCommand);
			_battleStateMachine.In(BattleFsmStateE.WaitLoadContentCommand).ExecuteOnEntry(_battleStateMachineData.DoWaitLoadContentCommand).On(BattleFsmEventE.Finished).Goto(BattleFsmStateE.WaitContentLoading);
			_battleStateMachine.In(BattleFsmStateE.WaitContentLoading).ExecuteOnEntry(_battleStateMachineData.DoWaitContentLoading).On(BattleFsmEventE.ContentLoaded).Goto(BattleFsmStateE.WaitIntro);
			_battleStateMachine.In(BattleFsmStateE.WaitIntro).ExecuteOnEntry(_battleStateMachineData.DoWaitIntro).On(BattleFsmEventE.Finished).Goto(BattleFsmStateE.InitUnits);
			_battleStateMachine.In(BattleFsmStateE.InitUnits).ExecuteOnEntry(_battleStateMachineData.DoInitUnits).On(BattleFsmEventE.ShowDialog).Goto(BattleFsmStateE.ShowDialog).On(BattleFsmEventE.Finished).Goto(BattleFsmStateE.BattleProcess);
			_battleStateMachine.In(BattleFsmStateE.ShowDialog).ExecuteOnEntry(_battleStateMachineData.DoShowDialog).On(BattleFsmEventE.Finished).Goto(BattleFsmStateE.BattleProcess);
			// Pause and HealPlayers are entered only from BattleProcess and always return to it,
			// which re-runs its entry action and clears the command queue.
			_battleStateMachine.In(BattleFsmStateE.Pause).ExecuteOnEntry(_battleStateMachineData.DoPause).On(BattleFsmEventE.Unpause).Goto(BattleFsmStateE.BattleProcess);
			_battleStateMachine.In(BattleFsmStateE.HealPlayers).ExecuteOnEntry(_battleStateMachineData.DoHealPlayers).On(BattleFsmEventE.Finished).Goto(BattleFsmStateE.BattleProcess);
			_battleStateMachine.In(BattleFsmStateE.SmallPauseWin).ExecuteOnEntry(_battleStateMachineData.DoSmallPauseWin).On(BattleFsmEventE.Finished).Goto(BattleFsmStateE.Win);
			// Win and Defeat declare no outgoing transitions; their entry actions run
			// DoFinishBattle.
			_battleStateMachine.In(BattleFsmStateE.Win).ExecuteOnEntry(_battleStateMachineData.DoWin);
			_battleStateMachine.In(BattleFsmStateE.Defeat).ExecuteOnEntry(_battleStateMachineData.DoDefeat);
			_battleStateMachine.In(BattleFsmStateE.SmallPauseDefeat).ExecuteOnEntry(_battleStateMachineData.DoSmallPauseDefeat).On(BattleFsmEventE.Finished).Goto(BattleFsmStateE.Defeat);
			// The exit action clears _inBattleProcess, so UpdateLogic and unit updates stop
			// whenever the machine leaves BattleProcess for any other state.
			_battleStateMachine.In(BattleFsmStateE.BattleProcess).ExecuteOnEntry(_battleStateMachineData.DoBattleProcess).ExecuteOnExit(_battleStateMachineData.DoBattleProcessExit).On(BattleFsmEventE.Pause).Goto(BattleFsmStateE.Pause).On(BattleFsmEventE.ShowDialog).Goto(BattleFsmStateE.ShowDialog).On(BattleFsmEventE.HealPlayers).Goto(BattleFsmStateE.HealPlayers).On(BattleFsmEventE.BattleWin).Goto(BattleFsmStateE.SmallPauseWin).On(BattleFsmEventE.BattleDefeated).Goto(BattleFsmStateE.SmallPauseDefeat).On(BattleFsmEventE.ShowRessurectWindow).Goto(BattleFsmStateE.RessurectWindow);
			_battleStateMachine.In(BattleFsmStateE.RessurectWindow).ExecuteOnEntry(_battleStateMachineData.DoRessurectWindow).On(BattleFsmEventE.Ressurect).Goto(BattleFsmStateE.Ressurection).On(BattleFsmEventE.CancelRessurect).Goto(BattleFsmStateE.SmallPauseDefeat);
			// A failed payment goes back to the window, a cancel goes to the defeat pause, and a
			// paid resurrection returns to BattleProcess.
			_battleStateMachine.In(BattleFsmStateE.Ressurection).ExecuteOnEntry(_battleStateMachineData.DoRessurection).On(BattleFsmEventE.ReturnToRessurectionWindow).Goto(BattleFsmStateE.RessurectWindow).On(BattleFsmEventE.CancelRessurect).Goto(BattleFsmStateE.SmallPauseDefeat).On(BattleFsmEventE.Finished).Goto(BattleFsmStateE.BattleProcess);
			_battleStateMachine.Initialize(BattleFsmStateE.Construct);
			_battleStateMachine.Start();
			// Start is fired from a coroutine 0.001 s later rather than here, so
			// InitBattleStateMachine returns before the first entry action runs.
			Utils.StartDelayedCoroutine(ModelGame.I, 0.001f, () => _battleStateMachine.Fire(BattleFsmEventE.Start));
		}

		/// <summary>
		/// Dead units and units that cannot take damage are skipped; the slow is the freeze.
		/// </summary>
		internal void FreezeAllOpponents(float freezeK, float freezeTime)
		{
			foreach (UnitBattleData opponent in OpponentUnits)
			{
				if (!opponent.IsDead && opponent.IsCanTakeDamage)
				{
					opponent.Slow(freezeK, freezeTime, false);
				}
			}
		}

		/// <summary>
		/// Looks up by unit Id first, then by the model's RenderCacheKey for summoned units, and
		/// returns 0 when neither table is loaded or has an entry.
		/// </summary>
		public float GetMeleeAttackTimer(UnitBattleData unitData)
		{
			float timer = 0f;
			int id = unitData.Id;
			if (MeleeTimers != null && MeleeTimers.TryGetValue(id, out timer))
			{
				return timer;
			}
			if (SummonedMeleeAttacksTimers != null)
			{
				string renderCacheKey = unitData.Model.RenderCacheKey;
				if (SummonedMeleeAttacksTimers.TryGetValue(renderCacheKey, out timer))
				{
					return timer;
				}
			}
			return 0f;
		}

		public float GetSupershotTimer(UnitBattleData unitData)
		{
			float timer = 0f;
			if (SupershotDamageDelays != null && SupershotDamageDelays.TryGetValue(unitData.Id, out timer))
			{
				return timer;
			}
			return 0f;
		}

		/// <summary>
		/// Defaults to 1 rather than 0 when no length was loaded for the unit.
		/// </summary>
		public float GetSupershotAnimationLength(UnitBattleData unitData)
		{
			float length = 0f;
			if (SupershotAnimationLengths != null && SupershotAnimationLengths.TryGetValue(unitData.Id, out length))
			{
				return length;
			}
			return 1f;
		}

		internal ServerData.Storage Storage { get; private set; }

		internal LoadContent LoadDataCommand
		{
			get
			{
				return _loadDataCommand;
			}
			// Assigning null only stores it; any other value resets pre-death freeze and rebuilds
			// both unit queues, waves and shuffles from the command.
			set
			{
				_loadDataCommand = value;
				if (value == null)
				{
					return;
				}
				// Health is prepared before the UnitBattleData objects are built from the battle
				// infos.
				ModelGame.I.PrepareHealthForBattle();
				_preDeathFreezePercent = -1;
				// Pre-death freeze is armed only when the settings give it a positive time and the
				// tech tree has an upgrade for its duration.
				if (ModelGame.I.ServerData.SettingsBattle.PreDeathStaticTimeSeconds > 0 && GameModelExtensions.GetMaxUpgradeValue(ModelGame.I.TechTree, ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE.StasisPreDeathDuration, -1) > 0)
				{
					_preDeathFreezePercent = ModelGame.I.ServerData.SettingsBattle.PreDeathStaticHpPercent;
				}
				PlayerQueue.Clear();
				AllPlayerUnits.Clear();
				OpponentQueue.Clear();
				// Every unit, player or opponent, starts at far distance; all player units also go
				// into the entry queue in command order.
				foreach (BattleUnitInfo playerInfo in value.Players)
				{
					AllPlayerUnits.Add(new UnitBattleData(this, playerInfo, Protocols.Battle.MoveToDistance.DistanceE.Far));
				}
				foreach (UnitBattleData playerUnit in AllPlayerUnits)
				{
					PlayerQueue.Add(playerUnit);
				}
				foreach (BattleUnitInfo opponentInfo in value.Opponents)
				{
					OpponentQueue.Add(new UnitBattleData(this, opponentInfo, Protocols.Battle.MoveToDistance.DistanceE.Far));
					// Units marked with a random wave or with a negative wave do not add to the
					// wave list.
					if (!opponentInfo.Unit.RandomWave && opponentInfo.Unit.Wave >= 0)
					{
						Utils.AddUnique(_waves, opponentInfo.Unit.Wave);
					}
				}
				// Random-wave units are assigned after all explicit waves are known, with equal
				// chance per distinct wave. Example: waves collected as [3, 1] give each
				// random-wave unit wave 3 or 1 at even odds. With no explicit waves they keep
				// their value.
				if (_waves.Count > 0)
				{
					foreach (BattleUnitInfo opponentInfo in value.Opponents)
					{
						if (opponentInfo.Unit.RandomWave)
						{
							opponentInfo.Unit.Wave = _waves[_random.Random(0, _waves.Count)];
						}
					}
				}
				// Ascending order, so the lowest wave enters first unless the group asks to
				// shuffle the waves.
				_waves.Sort();
				UnitsGroup group = null;
				if (StartBattleUnitGroupData != null && StartBattleUnitGroupData.UnitsGroup != null)
				{
					group = StartBattleUnitGroupData.UnitsGroup.GroupId;
				}
				if (group == null)
				{
					group = StartBattleUnitsGroup;
				}
				if (group != null)
				{
					if (group.RandomWaves)
					{
						Utils.ShuffleInPlace(_waves);
					}
					if (group.RandomUnits)
					{
						Utils.ShuffleInPlace(OpponentQueue);
					}
				}
			}
		}

		public bool IsPlayerCanSit { get; set; }

		public bool IsPvP { get; private set; }

		/// <summary>
		/// Example: 10 raw points, 2 off per level, player level 7 and MaxLevelWithoutPenalty 5
		/// give 10 - 2 * 2 = 6; with 4 levels over, 10 - 8 = 2; a bigger penalty stops at 1, so a
		/// positive total never drops to 0.
		/// </summary>
		public int TacticsPoints
		{
			get
			{
				int points = _tacticsPoints;
				if (points > 0 && IsTacticsPointsReduced)
				{
					int minusPerLevel = ModelGame.I.ServerData.Settings.OrdealPointsMinusPerLevel;
					int levelsOver = (int)ModelGame.I.Player.Level.CurrentValue - AdvInstance.Data.MaxLevelWithoutPenalty;
					if (levelsOver > 0)
					{
						points = Math.Max(1, _tacticsPoints - levelsOver * minusPerLevel);
					}
				}
				return points;
			}
		}

		/// <summary>
		/// True only with a positive per-level penalty, a player and an instance, and the player's
		/// level above the instance's penalty-free maximum.
		/// </summary>
		public bool IsTacticsPointsReduced
		{
			get
			{
				int minusPerLevel = ModelGame.I.ServerData.Settings.OrdealPointsMinusPerLevel;
				if (minusPerLevel > 0 && ModelGame.I.Player != null && AdvInstance != null)
				{
					int levelsOver = (int)ModelGame.I.Player.Level.CurrentValue - AdvInstance.Data.MaxLevelWithoutPenalty;
					return levelsOver > 0;
				}
				return false;
			}
		}

		internal bool IsTestBattle
		{
			get
			{
				return TestWeaponItem != null;
			}
		}

		private void OnBossIntroFinished(BossIntroFinished msg)
		{
			_bossIncome = BossIncomeStateE.Done;
		}

		/// <summary>
		/// Stores the timing tables, then fires ContentLoaded, which moves WaitContentLoading to
		/// WaitIntro and places the first units through DoWaitIntroEnter.
		/// </summary>
		private void OnContentLoaded(BattleOut.ContentLoaded msg)
		{
			SupershotDamageDelays = msg.SupershotDamageDelays;
			SupershotAnimationLengths = msg.SupershotAnimationLengths;
			MeleeTimers = msg.MeleeTimers;
			SummonedMeleeAttacksTimers = msg.SummonedMeleeAttacks;
			_battleStateMachine.Fire(BattleFsmEventE.ContentLoaded);
		}

		/// <summary>
		/// The handler only queues the command; it runs later from ProcessQueue on the logic tick.
		/// </summary>
		internal void SubscribeInput<T>() where T : Command
		{
			_subscriptions.Add(CommandsStreams.Main.Subscribe<T>(delegate(T x)
			{
				_commandsQueue.Add(x);
			}));
		}

		internal void SubscribeInputWithSample<T>(string sampleName) where T : Command
		{
			_subscriptions.Add(CommandsStreams.Main.Subscribe<T>(delegate(T x)
			{
				_commandsQueue.Add(x);
			}));
		}

		/// <summary>
		/// Also called from Dispose; disposing the subscriptions stops new commands from being
		/// queued.
		/// </summary>
		internal void Destroy()
		{
			ModelGame.I.FsmResourcesCache.Clear(false);
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		/// <summary>
		/// Must run once per instance: the grenade cooldown is added with Dictionary.Add, which
		/// throws on a second call.
		/// </summary>
		internal void StartBattle(ServerData.Storage storage, int unitsCount)
		{
			Storage = storage;
			InitBattleStateMachine();
			_opponentAbilitiesCooldowns.Add(ServerData.Item.TypeE.Grenade, Utils.FromMillisecondsToSeconds(Storage.Timeouts.AbilityGrenadeCooldown));
		}

		/// <summary>
		/// Refills the pool with 1, 2, 3 and 4 once Init has used them all.
		/// </summary>
		private void RegenStartWaits()
		{
			_startWaits.Clear();
			for (int i = 1; i <= 4; i++)
			{
				_startWaits.Add(i);
			}
		}

		public int RessurectionTriesCount
		{
			get
			{
				if (_battleStateMachineData != null)
				{
					return _battleStateMachineData._ressurectionTriesCount;
				}
				return 0;
			}
		}

		internal UnitBattleData AllyBattleData
		{
			get
			{
				// First Ally-role unit on the player side, whether or not it is in battle; null
				// when there is none.
				return AllPlayerUnits.Find((UnitBattleData x) => x.Model.Role == ModelUnit.RoleE.Ally);
			}
		}

		internal bool IsHasAvailableOpponents()
		{
			return OpponentUnits.Find((UnitBattleData x) => !x.IsDead && x.IsCanTakeDamage) != null;
		}

		/// <summary>
		/// Returns the enemies of the unit: PlayerUnits when the id is an opponent in battle,
		/// otherwise OpponentUnits.
		/// </summary>
		internal List<UnitBattleData> GetOpponents(int id)
		{
			return ((OpponentUnits.Find((UnitBattleData x) => x.Id == id) == null) ? OpponentUnits : PlayerUnits);
		}

		/// <summary>
		/// Searches only units in battle, opponents first; queued units are not found.
		/// </summary>
		internal UnitBattleData GetUnitData(int id)
		{
			foreach (UnitBattleData current in OpponentUnits)
			{
				if (current.Id == id)
				{
					return current;
				}
			}
			foreach (UnitBattleData current2 in PlayerUnits)
			{
				if (current2.Id == id)
				{
					return current2;
				}
			}
			return null;
		}

		/// <summary>
		/// First unit in the list whose model's in-battle id belongs to a unit currently in battle.
		/// </summary>
		internal UnitBattleData GetUnitDataFrom(List<UnitBattleData> units)
		{
			return units.Find((UnitBattleData x) => GetUnitData(x.Model.InBattleId) != null);
		}

		/// <summary>
		/// Draws a random multiplier from the pool and removes it. Example: drawing 3 gives 3 * 222
		/// = 666 ms, returned as 0.666 s; after four draws the pool refills.
		/// </summary>
		internal float Init(UnitBattleData data)
		{
			if (_startWaits.Count == 0)
			{
				RegenStartWaits();
			}
			int index = _random.Random(0, _startWaits.Count);
			float result = Utils.FromMillisecondsToSeconds(_startWaits[index] * 222);
			_startWaits.RemoveAt(index);
			return result;
		}

		/// <summary>
		/// Removes a finished unit and fills the freed space; an id of -1 skips the removal and
		/// only runs placement, as the boss intro does.
		/// </summary>
		internal void ReplaceUnit(int id)
		{
			if (id != -1)
			{
				UnitBattleData anyUnit = OpponentUnits.Find((UnitBattleData ubd) => ubd.Id == id);
				if (anyUnit != null)
				{
					// The opponent's FSM object goes back to the cache, and the unit's references
					// to it are cleared first.
					CustomPlayMakerFsm fsm = anyUnit.Fsm;
					anyUnit.Fsm = null;
					anyUnit.GO = null;
					ModelGame.I.FsmResourcesCache.ReturnToCache(fsm);
				}
				// When the id is on neither side nothing is placed.
				if (OpponentUnits.RemoveAll((UnitBattleData x) => x.Id == id) == 0 && PlayerUnits.RemoveAll((UnitBattleData x) => x.Id == id) == 0)
				{
					return;
				}
			}
			// Placement also sends AddNewUnitToBattle for each unit it adds.
			int[] ints = PutUnitsInBattle(true);
			foreach (int num in ints)
			{
				UnitBattleData next = GetUnitData(num);
				if (next != null)
				{
					CreateUnit((Utils.IndexOf(PlayerUnits, (UnitBattleData x) => x.Id == id) < 0) ? "_opponent_" : "_player_", next, true);
				}
				if (next.Model.IsBoss)
				{
					MusicController.I.PlayBossTrack(false);
				}
				// Tracks the wave of each newly placed opponent while tactic points are counted,
				// announcing waves above 1.
				if (CalculateTacticsPoint && !next.IsPlayerSide)
				{
					int wave = next.Model.Wave;
					if (wave != CurrentWave)
					{
						CurrentWave = wave;
						if (CurrentWave > 1)
						{
							CommandsStreams.Main.OnNext(new Evolution.Protocols.Battle.NextWave(CurrentWave));
						}
					}
				}
			}
		}

		/// <summary>
		/// Binds the unit to a pooled GameObject from FsmResourcesCache, then tells each live
		/// opponent in battle about the new unit.
		/// </summary>
		internal void CreateUnit(string namePrefix, UnitBattleData unit, bool additional)
		{
			unit.Init(this, ModelGame.I.FsmResourcesCache.Get().gameObject, namePrefix, additional);
			foreach (UnitBattleData current in OpponentUnits)
			{
				if (!current.IsDead)
				{
					current.OnNewOpponentUnit(unit);
				}
			}
		}

		/// <summary>
		/// Fills free slots: opponents from the current wave first, then player-side units with no
		/// wave filter. It returns the in-battle ids added and optionally announces them.
		/// </summary>
		internal int[] PutUnitsInBattle(bool sendMessages)
		{
			List<int> added = new List<int>();
			int counter = 0;
			if (_waves.Count > 0)
			{
				int wave = _waves[0];
				// Repeats until something is placed or the queue is empty. With nothing placed it
				// stops while live opponents remain, otherwise it moves to the next wave once no
				// queued unit of the current wave is left. Example: waves [1, 2] with every wave-1
				// unit dead and none queued removes 1 and tries wave 2.
				while (added.Count == 0 && OpponentQueue.Count > 0)
				{
					counter++;
					GetNextUnits(OpponentUnits, OpponentQueue, ArenaSideE.Right, delegate(int id)
					{
						added.Add(id);
					}, wave);
					if (added.Count == 0)
					{
						if (OpponentUnits.Count > 0 && (OpponentUnits.Find((UnitBattleData x) => !x.IsDead) != null || OpponentQueue.Count == 0))
						{
							break;
						}
						if (OpponentQueue.Find((UnitBattleData x) => x.Model.Wave == wave) == null)
						{
							_waves.RemoveAt(0);
							if (_waves.Count == 0)
							{
								break;
							}
							wave = _waves[0];
						}
					}
					// Limits the loop to ten rounds and logs the list sizes when that limit stops
					// it.
					if (counter > 10)
					{
						Utils.LogWarning("AAAAAAAAA~~~~", added.Count, OpponentUnits.Count, OpponentQueue.Count);
						break;
					}
				}
			}
			GetNextUnits(PlayerUnits, PlayerQueue, ArenaSideE.Left, delegate(int id)
			{
				added.Add(id);
			}, -1);
			// PlayerUnit is refreshed on each placement from the unit whose in-battle id matches
			// the player's.
			int playerBatlleId = ModelGame.I.Player.InBattleId;
			UnitBattleData unitBattleData = PlayerUnits.Find((UnitBattleData x) => x.Model.InBattleId == playerBatlleId);
			if (unitBattleData != null)
			{
				PlayerUnit = unitBattleData;
			}
			if (sendMessages)
			{
				foreach (int current in added)
				{
					SendAddNewUnitToBattle(current, null);
				}
			}
			return added.ToArray();
		}

		public void SendAddNewUnitToBattle(int id, BattleUnitInfo summoned = null)
		{
			// Intro time is converted from seconds to whole milliseconds for the message.
			AddNewUnitToBattle addNewUnitToBattle = new AddNewUnitToBattle(id, GetSlot(id), (int)(GetUnitData(id).Model.IntroTime * 1000f), summoned);
			CommandsStreams.Main.OnNext(addNewUnitToBattle);
		}

		/// <summary>
		/// Looks in opponents first, then players; an id found on neither side is logged.
		/// </summary>
		internal int GetSlot(int id)
		{
			List<UnitBattleData> units = OpponentUnits;
			UnitBattleData unitBattleData = units.Find((UnitBattleData x) => x.Id == id);
			if (unitBattleData == null)
			{
				units = PlayerUnits;
				unitBattleData = units.Find((UnitBattleData x) => x.Id == id);
			}
			if (unitBattleData == null)
			{
				Utils.Log("GetSlot can't find", id, OpponentUnits.Count, PlayerUnits.Count);
			}
			return unitBattleData.Slot;
		}

		/// <summary>
		/// Slot order from left to right across the arena: slot 1, slot 0, slot 2, so slot 0 sits
		/// in the middle.
		/// </summary>
		private static readonly int[] _privateDataSlotsDistance = new int[]
		{
			1,
			0,
			2
		};

		/// <summary>
		/// Distance is the gap between positions in that order. Example: slots 1 and 2 are at
		/// positions 0 and 2, distance 2; slot 0 is distance 1 from either other slot.
		/// </summary>
		private static int SlotsDistance(int x, int y)
		{
			if (x == y)
			{
				return 0;
			}
			int num = Utils.IndexOf(_privateDataSlotsDistance, x);
			int num2 = Utils.IndexOf(_privateDataSlotsDistance, y);
			return Math.Abs(num - num2);
		}

		/// <summary>
		/// Lowest of slots 0 to 2 not held by a live unit; slots of dead units still in the list
		/// count as free. There must be at least one free slot, because indexing the empty list
		/// throws.
		/// </summary>
		private static int FreeSlot(List<UnitBattleData> nowInBattle, int id)
		{
			List<int> list = new List<int>
			{
				0,
				1,
				2
			};
			list.RemoveAll((int x) => Utils.IndexOf(nowInBattle, (UnitBattleData z) => z.Slot == x && !z.IsDead) >= 0);
			return list[0];
		}

		/// <summary>
		/// True when at least one of the three opponent slots has no live occupant.
		/// </summary>
		internal bool IsHasFreeSlot()
		{
			List<int> list = new List<int>
			{
				0,
				1,
				2
			};
			list.RemoveAll((int x) => Utils.IndexOf(OpponentUnits, (UnitBattleData z) => z.Slot == x && !z.IsDead) >= 0);
			return list.Count > 0;
		}

		/// <summary>
		/// Puts an opponent straight into a free slot, bypassing the queue, waves and the slot-size
		/// check that GetNextUnits applies.
		/// </summary>
		internal void PutOpponentInBattle(UnitBattleData unitBattleData)
		{
			unitBattleData.Slot = FreeSlot(OpponentUnits, unitBattleData.Id);
			OpponentUnits.Add(unitBattleData);
			unitBattleData.Model.Pose = ChangePose.PoseE.StandUp;
		}

		/// <summary>
		/// Moves queued units into battle while their slot sizes fit. Each pass places at most one
		/// unit, the first in queue order that qualifies, and passes repeat until one places
		/// nothing.
		/// </summary>
		private void GetNextUnits(List<UnitBattleData> nowInBattle, List<UnitBattleData> unitsQueue, ArenaSideE side, Action<int> action, int wave)
		{
			// Sums the slot sizes of every unit in the list, dead ones included.
			int usedSlots = Utils.Sum(nowInBattle, (UnitBattleData x) => x.Model.SlotRequied);
			if (usedSlots >= 3)
			{
				return;
			}
			int freeSlots = 3 - usedSlots;
			// Wave restrictions come from the LoadContent command; a positive MaxCount caps how
			// many units, dead ones included, the side may hold for that wave.
			WaveRestrictions waveRestrictions = (_loadDataCommand.WaveRestrictions != null) ? Utils.Find(_loadDataCommand.WaveRestrictions, (WaveRestrictions x) => x.Wave == wave) : null;
			// Iterates over a copy, so units can be removed from the real queue inside the loop;
			// the break after each placement keeps the copy from being enumerated after it
			// changes.
			List<UnitBattleData> range = new List<UnitBattleData>(unitsQueue);
			while (range.Count > 0)
			{
				if (waveRestrictions != null && waveRestrictions.MaxCount > 0 && nowInBattle.Count >= waveRestrictions.MaxCount)
				{
					break;
				}
				int count = range.Count;
				foreach (UnitBattleData current in range)
				{
					if (current.Model.SlotRequied <= freeSlots)
					{
						// A boss enters only an empty side; any unit in the list, even a dead one,
						// blocks it.
						if (current.Model.IsBoss && nowInBattle.Count > 0)
						{
							continue;
						}
						if (wave == -1 || wave == current.Model.Wave)
						{
							// The first time a boss qualifies it is held back and the phase
							// becomes WaitMessage; it is placed only after the intro moves the
							// phase on.
							if (current.Model.IsBoss && _bossIncome == BossIncomeStateE.Wait)
							{
								_bossIncome = BossIncomeStateE.WaitMessage;
							}
							else if (!current.Model.IsBoss || _bossIncome != BossIncomeStateE.WaitMessage)
							{
								freeSlots -= current.Model.SlotRequied;
								unitsQueue.Remove(current);
								current.Slot = FreeSlot(nowInBattle, current.Id);
								nowInBattle.Add(current);
								range.Remove(current);
								current.Model.Pose = ChangePose.PoseE.StandUp;
								action(current.Model.InBattleId);
								break;
							}
						}
					}
					// While the boss message is pending, the scan stops at the boss, so units
					// queued behind it do not slip in.
					if (current.Model.IsBoss && _bossIncome == BossIncomeStateE.WaitMessage)
					{
						break;
					}
				}
				// Example: 3 free slots, queue A (1 slot, wave 1), B (2 slots, wave 1), C (1 slot,
				// wave 2) with wave 1: passes place A, then B, then nothing fits, and the loop
				// stops.
				if (count == range.Count)
				{
					break;
				}
			}
		}

		internal void OnBeforeUnitStart(int id)
		{
			StartedUnitsId.Add(id);
		}

		/// <summary>
		/// Handled at once, not queued: when the player unit changes pose, each opponent in sniper
		/// mode is told.
		/// </summary>
		private void OnChangePos(ChangePose msg)
		{
			UnitBattleData unitData = GetUnitData(msg.UnitId);
			if (unitData != null && unitData == PlayerUnit)
			{
				foreach (UnitBattleData current in OpponentUnits)
				{
					if (current.SniperShotMode != null)
					{
						current.SniperShotMode.OnPlayerChangePose();
					}
				}
			}
		}

		private void ThrowGrenadeByPlayer(ServerData.Item item, ModelUnit unit)
		{
			if (PlayerUnit == null)
			{
				return;
			}
			// Grenades are refused while the player is in headshot or wings mode.
			if (PlayerUnit.IsInHeadshot || PlayerUnit.IsInWingsMode)
			{
				return;
			}
			_playerGrenadesManager.ThrowGrenade(item, unit);
		}

		/// <summary>
		/// Scales grenade damage by slot distance from the impact slot. Example: impact slot 1 and
		/// target slot 2 are distance 2, so Distance2 applies; slot 0 and slot 1 are distance 1. An
		/// impact slot of -1 or a hit on the impact slot keeps full damage.
		/// </summary>
		internal static int GetGrenadeDamage(int baseDamage, int baseSlot, int slot)
		{
			if (baseSlot != -1)
			{
				int num = SlotsDistance(slot, baseSlot);
				if (num == 1)
				{
					return Utils.GetPercent(baseDamage, ModelGame.I.ServerData.SettingsBattle.GrenadeDamagePercentDistance1);
				}
				if (num >= 2)
				{
					return Utils.GetPercent(baseDamage, ModelGame.I.ServerData.SettingsBattle.GrenadeDamagePercentDistance2);
				}
			}
			return baseDamage;
		}

		/// <summary>
		/// Filters the targets and builds the damage list in one pass, publishes the list, slows
		/// the targets for a freeze grenade, then applies the damage.
		/// </summary>
		internal void ApplyGrenadeDamage(Damages damages, ArenaSideE attackerSide, List<UnitBattleData> targets, int slot)
		{
			List<UnitBattleData> range = new List<UnitBattleData>(targets);
			List<Evolution.Protocols.Battle.UnitHealthChange> damagesList = new List<Evolution.Protocols.Battle.UnitHealthChange>();
			bool isFreezeGrenade = damages.FreezeTime > 0 && damages.FreezeSpeedPercent > 0;
			bool isShareHealth = ModelGame.I.BattleData.ShareHealth;
			string dotDamageType = damages.GetDotDamageType();
			// RemoveAll runs on the copy, so the caller's target list is untouched and the
			// surviving entries are the units to freeze and damage.
			range.RemoveAll(delegate(UnitBattleData x)
			{
				if (x.Model.Role == ModelUnit.RoleE.Player && x.IsInWingsMode)
				{
					return true;
				}
				// With shared health, grenades from the right side only hit the Player-role unit.
				if (isShareHealth && attackerSide == ArenaSideE.Right && x.Model.Role != ModelUnit.RoleE.Player)
				{
					return true;
				}
				if (!x.IsCanTakeDamage)
				{
					return true;
				}
				int damage = damages.CalculateDamage(false, x.Model);
				// Units that take no damage are dropped unless the grenade freezes, in which case
				// they stay to be slowed.
				if (damage <= 0 && !isFreezeGrenade)
				{
					return true;
				}
				if (damage > 0)
				{
					// With no impact slot given, the first damaged target's slot becomes the
					// centre, and later targets are measured from it because the captured slot
					// stays changed.
					if (slot == -1)
					{
						slot = x.Slot;
					}
					damage = GetGrenadeDamage(damage, slot, x.Slot);
					// Armor applies only to grenades from the left side; a damage-over-time type
					// splits off a timed portion, otherwise the fire type is used.
					if (attackerSide == ArenaSideE.Left)
					{
						if (dotDamageType != null)
						{
							Tuple<int, int> armored = ShotDamageCalculation.ApplyArmorDamagePercent(damage, dotDamageType, x.Model.IsArmored, true);
							damage = armored.Item1;
							if (armored.Item2 > 0)
							{
								x.AddDotDamage(damages.Item, armored.Item2, dotDamageType);
							}
						}
						else
						{
							damage = ShotDamageCalculation.ApplyArmorDamagePercent(damage, "DamTypeFire", x.Model.IsArmored, false).Item1;
						}
					}
					damagesList.Add(new Evolution.Protocols.Battle.UnitHealthChange
					{
						UnitId = x.Id,
						HealthChange = damage
					});
				}
				return false;
			});
			// The damage message is published before the damage is applied to the units.
			CommandsStreams.Main.OnNext(new Evolution.Protocols.Battle.ApplyGrenadeDamage
			{
				AttackerSide = attackerSide,
				HealthChange = damagesList.ToArray()
			});
			if (isFreezeGrenade)
			{
				foreach (UnitBattleData current in range)
				{
					current.Slow((float)damages.FreezeSpeedPercent / 100f, Utils.FromMillisecondsToSeconds(damages.FreezeTime), false);
				}
			}
			UnitBattleData attackerFrom = null;
			// Left-side damage is credited to the player unit; right-side damage has no attacker
			// unit.
			if (attackerSide == ArenaSideE.Left && PlayerUnit != null)
			{
				attackerFrom = PlayerUnit;
			}
			foreach (Evolution.Protocols.Battle.UnitHealthChange current2 in damagesList)
			{
				UnitBattleData t = range.Find((UnitBattleData x) => x.Id == current2.UnitId);
				if (t != null)
				{
					t.ApplyDamage(attackerFrom, current2.HealthChange, "grenade", true, delegate(int x, int _)
					{
						// A hit that takes health to 0 counts a grenade kill for non-player-side
						// units and starts the player's pre-death handling for the Player role.
						if (x <= 0)
						{
							if (!t.IsPlayerSide && damages.Item != null)
							{
								Utils.IncValue(WeaponKilled, damages.Item);
							}
							if (t.Model.Role == ModelUnit.RoleE.Player)
							{
								t.OnPlayerUnitPredeath();
							}
						}
					}, false);
				}
			}
		}

		/// <summary>
		/// CalledItem is cleared before use, so the pending call is consumed even when no unit can
		/// use it and autoheal can pick a new item.
		/// </summary>
		internal BattleData.UseAbilityInfo UseLastCalledAbility(List<UnitBattleData> units, bool byPlayer)
		{
			ServerData.Item calledItem = CalledItem;
			CalledItem = null;
			return UseAbility(calledItem, units, byPlayer);
		}

		/// <summary>
		/// Uses the ability on the first unit that accepts it and reports the remaining count
		/// across all given units.
		/// </summary>
		internal BattleData.UseAbilityInfo UseAbility(ServerData.Item ability, List<UnitBattleData> units, bool byPlayer)
		{
			ServerData.Item item = null;
			int id = -1;
			foreach (UnitBattleData current in units)
			{
				if (current.UseAbility(ability))
				{
					item = ability;
					id = current.Id;
					break;
				}
			}
			int num = 0;
			if (item != null)
			{
				foreach (UnitBattleData current2 in units)
				{
					num += current2.GetAbilityCount(ability);
				}
			}
			// With no unit using it the id stays -1, the side becomes Right and Item stays null,
			// so the counting below is skipped.
			ArenaSideE side = (AllPlayerUnits.Find((UnitBattleData x) => x.Id == id) != null) ? ArenaSideE.Left : ArenaSideE.Right;
			BattleData.UseAbilityInfo useAbilityInfo = new BattleData.UseAbilityInfo(id, side, item, num);
			if (useAbilityInfo.Side == ArenaSideE.Left)
			{
				if (byPlayer)
				{
					if (AbilitiesCountUsedByPlayer.ContainsKey(useAbilityInfo.Item))
					{
						AbilitiesCountUsedByPlayer[useAbilityInfo.Item]++;
					}
					else
					{
						AbilitiesCountUsedByPlayer.Add(useAbilityInfo.Item, 1);
					}
				}
				if (AbilitiesUsedByPlayerTeam.ContainsKey(useAbilityInfo.Item.Id))
				{
					AbilitiesUsedByPlayerTeam[useAbilityInfo.Item.Id]++;
				}
				else
				{
					AbilitiesUsedByPlayerTeam.Add(useAbilityInfo.Item.Id, 1);
				}
			}
			return useAbilityInfo;
		}

		/// <summary>
		/// True when the type has no running cooldown or its cooldown has elapsed.
		/// </summary>
		internal bool IsCanUseAbilityByOpponent(ServerData.Item.TypeE type)
		{
			AbilityTime abilityTime = _opponentUsedAbilitiesTime.Find((AbilityTime x) => x.Type == type);
			return abilityTime == null || abilityTime.Timeout <= 0f;
		}

		/// <summary>
		/// Starts or restarts the cooldown for types registered in _opponentAbilitiesCooldowns.
		/// Example: a grenade cooldown of 3000 ms becomes a 3 s timer counted down by UpdateLogic.
		/// </summary>
		internal void OpponentAbilityUsed(ServerData.Item.TypeE type)
		{
			float timeout = 0f;
			if (!_opponentAbilitiesCooldowns.TryGetValue(type, out timeout))
			{
				return;
			}
			AbilityTime abilityTime = _opponentUsedAbilitiesTime.Find((AbilityTime x) => x.Type == type);
			if (abilityTime == null)
			{
				abilityTime = new AbilityTime(type, 0f);
				_opponentUsedAbilitiesTime.Add(abilityTime);
			}
			abilityTime.Timeout = timeout;
		}

		/// <summary>
		/// Spends one ammo ability, creates a buff with the item's Bullets count, locks ammo for
		/// its cooldown and publishes ApplyAmmo and the buff state.
		/// </summary>
		private void UseAmmoByPlayer(ServerData.Item item)
		{
			if (_useAmmoByPlayer)
			{
				return;
			}
			UseAbilityInfo useAbilityInfo = UseAbility(item, AllPlayerUnits, true);
			if (useAbilityInfo.Item == null)
			{
				return;
			}
			Buff buff = new Buff(_buffCounter++, item, item.GetSkillNT<SkillInt>("Bullets").ValueAsInt);
			Buffs.Add(buff);
			_useAmmoByPlayer = true;
			_lockBullets.Time = Utils.FromMillisecondsToSeconds(ModelGame.I.ServerData.Timeouts.AbilityAmmoCooldown);
			ApplyAmmo msg = new ApplyAmmo(ArenaSideE.Left, buff.Item, ModelGame.I.ServerData.Timeouts.AbilityAmmoCooldown, useAbilityInfo.Count);
			CommandsStreams.Main.OnNext(msg);
			CommandsStreams.Main.OnNext(new BuffState(buff.Item, buff.Count, buff.Index));
		}

		/// <summary>
		/// First buff of the type that still has charges.
		/// </summary>
		internal Buff GetActiveBuff(ServerData.Item.TypeE type)
		{
			return Buffs.Find((Buff x) => x.Item.Type == type && x.Count > 0);
		}

		/// <summary>
		/// Spends one charge, publishes the new count and drops the buff when it reaches 0.
		/// </summary>
		internal void UseBuff(Buff ammoBuff)
		{
			ammoBuff.Count--;
			CommandsStreams.Main.OnNext(new BuffState(ammoBuff.Item, ammoBuff.Count, ammoBuff.Index));
			if (ammoBuff.Count == 0)
			{
				Buffs.Remove(ammoBuff);
			}
		}

		/// <summary>
		/// Either toggles the autoheal default (ability pressed during cooldown) or records the
		/// potion and fires HealPlayers; only BattleProcess declares a HealPlayers transition.
		/// </summary>
		private void HealPlayers(ServerData.Item item, HealthPlayersReasoneE reason)
		{
			if (PlayerUnit == null)
			{
				return;
			}
			if (PlayerUnit.IsInHeadshot && reason == HealthPlayersReasoneE.Ability)
			{
				return;
			}
			// Pressing heal during cooldown toggles this potion as the autoheal item instead of
			// drinking it.
			if (reason == HealthPlayersReasoneE.Ability && _lockHealByPlayer.IsInProgress)
			{
				if (_autoHealItem == null)
				{
					_autoHealItem = item;
					CommandsStreams.Main.OnNext(new SetDefaultAbility(item, true));
				}
				else
				{
					CommandsStreams.Main.OnNext(new SetDefaultAbility(_autoHealItem, false));
					_autoHealItem = null;
				}
				return;
			}
			if (reason == HealthPlayersReasoneE.Autoheal && _autoHealItem != null)
			{
				CommandsStreams.Main.OnNext(new SetDefaultAbility(_autoHealItem, false));
				_autoHealItem = null;
			}
			CalledItem = item;
			if (_battleStateMachine != null)
			{
				_battleStateMachine.Fire(BattleFsmEventE.HealPlayers);
			}
		}

		/// <summary>
		/// Forwards the frame to the state machine data, which does the battle work only while in
		/// BattleProcess.
		/// </summary>
		internal void Update(float deltaTime)
		{
			if (_battleStateMachineData != null)
			{
				_battleStateMachineData.Update(deltaTime);
			}
		}

		/// <summary>
		/// One unpaused logic tick: auto-fire, timers, cooldowns, boss dialog check, queued input,
		/// opponent timers and the player's freeze and autoheal checks. The boss message is sent
		/// even while paused.
		/// </summary>
		internal void UpdateLogic(float deltaTime)
		{
			if (ShowGuardianDialog)
			{
				ShowGuardianDialog = false;
				DialogsController dialogsController = Utils.FindObject<DialogsController>();
				if (dialogsController != null)
				{
					dialogsController.TryShowGuardianDialog();
				}
			}
			if (!IsBattleInPause)
			{
				if (BattleTime >= 0f)
				{
					BattleTime += deltaTime;
				}
				// Auto-fire once the player is fully aimed, standing and not in the after-shot
				// delay, against a current target without an active shield.
				if (!PlayerUnit.IsNoHealth && !PlayerUnit.IsDead && PlayerUnit.AimAmount >= 1f && !PlayerUnit.IsInHeadshot && PlayerUnit.Model.Pose == ChangePose.PoseE.StandUp && PlayerUnit.Fsm.Fsm.ActiveStateName != "DelayAfterShot")
				{
					UnitBattleData unitData = GetUnitData(PlayerUnit._currentTargetId);
					if (unitData != null && !unitData.Model.IsShieldOn && _commandsQueue.Find((Command x) => x.GetType() == typeof(GUISecondAbilityClicked)) == null && !PlayerUnit.IsInReload && !PlayerUnit.IsInHeadshot)
					{
						// A null message marks auto-fire, so the shot-button flag is not set and
						// reload blocks the shot.
						OnShotButtonDown(null);
					}
				}
				_timeEventsQueue.Update(deltaTime);
				UpdateCooldowns(deltaTime);
				// Entries already at 0 or below are kept; an entry is removed only in the tick its
				// timeout crosses zero.
				_opponentUsedAbilitiesTime.RemoveAll(delegate(AbilityTime x)
				{
					if (x.Timeout <= 0f)
					{
						return false;
					}
					x.Timeout -= deltaTime;
					if (x.Timeout <= 0f)
					{
						Utils.Log("ABILITY APPLY", x.Type);
						return true;
					}
					return false;
				});
				if (StartedUnitsId.Count > 0)
				{
					foreach (int current in StartedUnitsId)
					{
						UnitBattleData unitBattleData = OpponentUnits.Find((UnitBattleData x) => x.Id == current);
						// A starting boss can trigger the group's boss dialog; only the first such
						// boss fires ShowDialog, and the list is cleared either way.
						if (unitBattleData != null && unitBattleData.Model.IsBoss && StartBattleUnitGroupData != null && StartBattleUnitGroupData.UnitsGroup != null && ModelGame.I.Dialogs.OnEnemyBoss(StartBattleUnitGroupData.UnitsGroup.GroupId))
						{
							_battleStateMachine.Fire(BattleFsmEventE.ShowDialog);
							break;
						}
					}
					StartedUnitsId.Clear();
				}
				ProcessQueue();
				UnitBattleData[] array = OpponentUnits.ToArray();
				// Iterates a copy because updates can change the opponent list; it uses the engine
				// frame delta rather than the parameter.
				for (int i = 0; i < array.Length; i++)
				{
					array[i].UpdateTime(Time.deltaTime);
				}
				if (!PlayerUnit.IsDead && !PlayerUnit.IsNoHealth)
				{
					ProcessPredeathFreeze();
					ProcessAutoHealthRestore();
				}
			}
			if (_bossIncome == BossIncomeStateE.WaitMessage)
			{
				_bossIncome = BossIncomeStateE.ShownMessage;
				CommandsStreams.Main.OnNext(new Evolution.Protocols.Battle.BossIncome());
			}
		}

		/// <summary>
		/// Heals automatically when the player's health percent falls below the configured
		/// threshold, no heal is pending and the heal cooldown is over.
		/// </summary>
		private void ProcessAutoHealthRestore()
		{
			int autoRestoreHealthPercent = ModelGame.I.ServerData.SettingsBattle.AutoRestoreHealthPercent;
			if (autoRestoreHealthPercent > 0 && CalledItem == null && PlayerUnit.HealthPercent < autoRestoreHealthPercent && !_lockHealByPlayer.IsInProgress)
			{
				// Uses the chosen autoheal item, otherwise the potion with the smallest positive
				// hp gain. Example: potions adding 50 and 200 pick the 50 one.
				ServerData.Item item = _autoHealItem ?? FindPlayerUnitsAbilityWithMinPositiveValue(ServerData.Item.TypeE.HealPotion, (ServerData.Item x) => x.GetAddHpValue(), new string[]
				{
					"AddHP",
					"AddHPInPercent"
				});
				if (item != null)
				{
					HealPlayers(item, HealthPlayersReasoneE.Autoheal);
				}
			}
		}

		/// <summary>
		/// Highest skill value among owned abilities of the type with a positive count; the result
		/// starts at 0, so only positive values win, and ties keep the first found.
		/// </summary>
		internal ServerData.Item FindPlayerUnitsAbilityWithMaxValue(ServerData.Item.TypeE itemType, params string[] skillsNames)
		{
			ServerData.Item item = null;
			int result = 0;
			this.ForEachPlayerUnitsAbilities(delegate(UnitBattleData.AbilityData c)
			{
				if (c.Item.Type == itemType && c.Count > 0)
				{
					string[] array = skillsNames;
					for (int i = 0; i < array.Length; i++)
					{
						string name = array[i];
						Skill skillNT = c.Item.GetSkillNT(name);
						if (skillNT != null)
						{
							int valueInt = skillNT.GetValueInt();
							if (result < valueInt)
							{
								result = valueInt;
								item = c.Item;
							}
						}
					}
				}
			});
			return item;
		}

		/// <summary>
		/// Smallest positive value, starting from int.MaxValue. With getValue given, the names are
		/// not read but must be non-empty, since getValue is evaluated once per name; with none,
		/// nothing is selected.
		/// </summary>
		internal ServerData.Item FindPlayerUnitsAbilityWithMinPositiveValue(ServerData.Item.TypeE itemType, Func<ServerData.Item, int> getValue, params string[] skillsNames)
		{
			ServerData.Item item = null;
			int result = 2147483647;
			this.ForEachPlayerUnitsAbilities(delegate(UnitBattleData.AbilityData c)
			{
				if (c.Item.Type == itemType && c.Count > 0)
				{
					string[] array = skillsNames;
					for (int i = 0; i < array.Length; i++)
					{
						string name = array[i];
						if (getValue == null)
						{
							Skill skillNT = c.Item.GetSkillNT(name);
							if (skillNT != null)
							{
								int valueInt = skillNT.GetValueInt();
								if (valueInt > 0 && valueInt < result)
								{
									result = valueInt;
									item = c.Item;
								}
							}
						}
						else
						{
							int num = getValue(c.Item);
							if (num > 0 && num < result)
							{
								result = num;
								item = c.Item;
							}
						}
					}
				}
			});
			return item;
		}

		/// <summary>
		/// Visits every ability of every player-side unit, in or out of battle, skipping units
		/// without an ability list.
		/// </summary>
		internal void ForEachPlayerUnitsAbilities(ActionD<UnitBattleData.AbilityData> action)
		{
			foreach (UnitBattleData current in AllPlayerUnits)
			{
				if (current._abilities != null)
				{
					foreach (UnitBattleData.AbilityData current2 in current._abilities)
					{
						action(current2);
					}
				}
			}
		}

		/// <summary>
		/// Fires once when player health drops to the armed percent: opponents are slowed and
		/// PreDeathFreeze is sent. The duration is the configured time plus GetPercent of that time
		/// by the threshold percent.
		/// </summary>
		private void ProcessPredeathFreeze()
		{
			if (this._preDeathFreezePercent > 0 && this.PlayerUnit.HealthPercent <= this._preDeathFreezePercent)
			{
				ServerData.SettingsBattle battle = ModelGame.I.ServerData.SettingsBattle;
				float normalizedPercent = Utils.GetNormalizedPercent(battle.PreDeathStaticBotsSpeedPercent);
				float num = Utils.FromMillisecondsToSeconds(battle.PreDeathStaticTimeSeconds);
				num += Utils.GetPercent(num, this._preDeathFreezePercent);
				this.FreezeAllOpponents(normalizedPercent, num);
				CommandsStreams.Main.OnNext(new PreDeathFreeze(num));
				this._preDeathFreezePercent = -1;
			}
		}

		internal bool IsBattleInPause
		{
			get
			{
				return this._IsBattleInPause;
			}
			private set
			{
				if (this._IsBattleInPause != value)
				{
					this._IsBattleInPause = value;
				}
			}
		}

		/// <summary>
		/// Calls the toggle, so it pauses a running battle and unpauses a paused one.
		/// </summary>
		internal void OnApplicationPauseFalse()
		{
			this.UserPauseClicked(true);
		}

		/// <summary>
		/// Flips the pause flag and fires the matching state event; the PauseCommand carries the
		/// new state.
		/// </summary>
		internal void UserPauseClicked(bool showPauseGui)
		{
			if (this.IsBattleInPause)
			{
				this.IsBattleInPause = false;
				this._battleStateMachine.Fire(BattleData.BattleFsmEventE.Unpause);
			}
			else
			{
				this.IsBattleInPause = true;
				this._battleStateMachine.Fire(BattleData.BattleFsmEventE.Pause);
			}
			CommandsStreams.Main.OnNext(new PauseCommand(this.IsBattleInPause, showPauseGui));
		}

		/// <summary>
		/// Pauses only a running battle whose clock has started; unlike the toggle it never
		/// unpauses.
		/// </summary>
		internal void ForcePause()
		{
			if (this.BattleTime > 0f && !this.IsBattleInPause)
			{
				this.IsBattleInPause = true;
				this._battleStateMachine.Fire(BattleData.BattleFsmEventE.Pause);
				CommandsStreams.Main.OnNext(new PauseCommand(this.IsBattleInPause, true));
			}
		}

		/// <summary>
		/// A Update call returning true on the ammo or heal lock publishes that ability as
		/// available; the ammo lock also allows ammo use again.
		/// </summary>
		private void UpdateCooldowns(float deltaTime)
		{
			if (this._lockBullets.Update(deltaTime))
			{
				this._useAmmoByPlayer = false;
				CommandsStreams.Main.OnNext(new AbilityAvailable(ServerData.Item.TypeE.Ammo, false));
			}
			if (this._lockHealByPlayer.Update(deltaTime))
			{
				CommandsStreams.Main.OnNext(new AbilityAvailable(ServerData.Item.TypeE.HealPotion, false));
			}
			this._lockWingsByPlayer.Update(deltaTime);
			this.GrenadesManager.Update(deltaTime);
			this._playerGrenadesManager.Update(deltaTime);
		}

		/// <summary>
		/// Removes every DialogFinished command and reports whether there was one; DoWaitShowDialog
		/// polls this while the queue is not being drained.
		/// </summary>
		internal bool ProcessDialogFinished()
		{
			return this._commandsQueue.RemoveAll((Command x) => x.GetType() == typeof(Evolution.Protocols.Game.DialogFinished)) > 0;
		}

		/// <summary>
		/// Works on a snapshot and clears the queue first, so commands queued while handling wait
		/// for the next tick. Dispatch matches exact types.
		/// </summary>
		private void ProcessQueue()
		{
			if (this._commandsQueue.Count == 0)
			{
				return;
			}
			List<Command> list = new List<Command>(this._commandsQueue);
			this._commandsQueue.Clear();
			foreach (Command current in list)
			{
				Type type = current.GetType();
				if (type == typeof(GUIExecuteSniperShot))
				{
					this.OnGUIExecuteSniperShot(current as GUIExecuteSniperShot);
				}
				else if (type == typeof(GUIBeginSniperShot))
				{
					this.OnGUIBeginSniperShot(current as GUIBeginSniperShot);
				}
				else if (type == typeof(TapToAllyReload))
				{
					this.OnTapToAllyReload(current as TapToAllyReload);
				}
				else if (type == typeof(BattleOut.AbilityButtonPressed))
				{
					this.OnGUIAbilityCommand(current as BattleOut.AbilityButtonPressed);
				}
				else if (type == typeof(BattleOut.FastReloadClicked))
				{
					this.OnFastReloadClicked(current as BattleOut.FastReloadClicked);
				}
				else if (type == typeof(BattleOut.GrenadeRejected))
				{
					this.OnGrenadeRejected(current as BattleOut.GrenadeRejected);
				}
				else if (type == typeof(BattleOut.ShotButtonClicked))
				{
					this.OnShotButtonClicked(current as BattleOut.ShotButtonClicked);
				}
				else if (type == typeof(BattleOut.ShotButtonDown))
				{
					this.OnShotButtonDown(current as BattleOut.ShotButtonDown);
				}
				else if (type == typeof(BattleOut.ShotButtonUp))
				{
					this.OnShotButtonUp(current as BattleOut.ShotButtonUp);
				}
				else if (type == typeof(GUIPsyShotClicked))
				{
					this.OnGUIPsyShotClicked(current as GUIPsyShotClicked);
				}
				else if (type == typeof(FullReloadClicked))
				{
					this.OnFullReloadClicked(current as FullReloadClicked);
				}
				else if (type == typeof(BattleOut.SwitchWeaponButtonClicked))
				{
					this.OnSwitchWeaponButtonClicked(current as BattleOut.SwitchWeaponButtonClicked);
				}
				else if (type == typeof(BattleOut.SwipeGestureToChangePose))
				{
					this.OnSwipeGestureToChangePose(current as BattleOut.SwipeGestureToChangePose);
				}
				else if (type == typeof(BattleOut.SwipeGestureToChangeTarget))
				{
					this.OnSwipeGestureToChangeTarget(current as BattleOut.SwipeGestureToChangeTarget);
				}
				else if (type == typeof(TapToChangeTarget))
				{
					this.OnTapToChangeTarget(current as TapToChangeTarget);
				}
				else if (type == typeof(GUIStartBossIntro))
				{
					this.OnGUIStartBossIntro(current as GUIStartBossIntro);
				}
				else if (type == typeof(GUISecondAbilityClicked))
				{
					this.OnGUISecondAbilityClicked(current as GUISecondAbilityClicked);
				}
				else if (type == typeof(WingsButtonClicked))
				{
					this.OnWingsButtonClicked(current as WingsButtonClicked);
				}
				else if (type == typeof(BattleOut.SetAllyTarget))
				{
					this.OnSetAllyTarget(current as BattleOut.SetAllyTarget);
				}
				else if (type == typeof(SwitchPoseButtonClicked))
				{
					if (ModelGame.I.Player.Pose == ChangePose.PoseE.StandUp)
					{
						this.OnSwipeGestureToChangePose(new BattleOut.SwipeGestureToChangePose(GestureManager.GestureType.SwipeDown));
					}
					else if (ModelGame.I.Player.Pose == ChangePose.PoseE.Sit)
					{
						this.OnSwipeGestureToChangePose(new BattleOut.SwipeGestureToChangePose(GestureManager.GestureType.SwipeUp));
					}
				}
				else
				{
					Utils.Log(new object[]
					{
						this,
						"Unknown command in _commandsQueue",
						current
					});
				}
			}
		}

		/// <summary>
		/// Run lets the held boss pass GetNextUnits; ReplaceUnit(-1) places it without removing
		/// anyone.
		/// </summary>
		private void OnGUIStartBossIntro(GUIStartBossIntro msg)
		{
			_bossIncome = BossIncomeStateE.Run;
			ReplaceUnit(-1);
			CommandsStreams.Main.OnNext(new Evolution.Protocols.Battle.StartBossIntro());
		}

		/// <summary>
		/// Fixes the first player-side unit that is not the player onto the tapped opponent, if
		/// that opponent is in battle and alive.
		/// </summary>
		private void OnSetAllyTarget(BattleOut.SetAllyTarget msg)
		{
			if (this.PlayerUnit != null)
			{
				UnitBattleData unitBattleData = this.PlayerUnits.Find((UnitBattleData x) => x.Id != this.PlayerUnit.Id);
				if (unitBattleData != null)
				{
					UnitBattleData unitBattleData2 = this.OpponentUnits.Find((UnitBattleData x) => x.Id == msg.TargetId && !x.IsDead);
					if (unitBattleData2 != null)
					{
						unitBattleData.FixTarget(msg.TargetId);
					}
				}
			}
		}

		private void OnTapToChangeTarget(TapToChangeTarget msg)
		{
			if (this.PlayerUnit != null && !this.PlayerUnit.IsInReload && !this.PlayerUnit.IsInWingsMode)
			{
				this.PlayerUnit.SetTarget(msg.TargetUnitId);
			}
		}

		private void OnSwipeGestureToChangeTarget(BattleOut.SwipeGestureToChangeTarget msg)
		{
			if (this.PlayerUnit != null && !this.PlayerUnit.IsInReload && !this.PlayerUnit.IsInWingsMode)
			{
				if (msg.GestureType == GestureManager.GestureType.SwipeLeft)
				{
					this.PlayerUnit.SwitchTarget(false);
				}
				else if (msg.GestureType == GestureManager.GestureType.SwipeRight)
				{
					this.PlayerUnit.SwitchTarget(true);
				}
			}
		}

		/// <summary>
		/// Swipe up stands the unit; swipe down sits only when sitting is allowed; other gestures
		/// leave the pose.
		/// </summary>
		private void OnSwipeGestureToChangePose(BattleOut.SwipeGestureToChangePose msg)
		{
			if (this.PlayerUnit != null && !this.PlayerUnit.IsDead && !this.PlayerUnit.IsInHeadshot && !this.PlayerUnit.IsInWingsMode)
			{
				ChangePose.PoseE pose = this.PlayerUnit.Model.Pose;
				if (msg.GestureType == GestureManager.GestureType.SwipeUp)
				{
					if (this.PlayerUnit.Model.Pose == ChangePose.PoseE.StandUp)
					{
						return;
					}
					pose = ChangePose.PoseE.StandUp;
				}
				else if (msg.GestureType == GestureManager.GestureType.SwipeDown && this.PlayerUnit.Model.Pose != ChangePose.PoseE.Sit && this.IsPlayerCanSit)
				{
					pose = ChangePose.PoseE.Sit;
				}
				if (pose != this.PlayerUnit.Model.Pose)
				{
					this.PlayerUnit.Model.Pose = pose;
				}
			}
		}

		/// <summary>
		/// Switches hands only when the request differs from the weapon in hand.
		/// </summary>
		private void OnSwitchWeaponButtonClicked(BattleOut.SwitchWeaponButtonClicked msg)
		{
			if (this.PlayerUnit != null && !this.PlayerUnit.IsDead && !this.PlayerUnit.IsInWingsMode)
			{
				ModelUnit model = this.PlayerUnit.Model;
				ServerData.Item currentInBattleWeapon = model.CurrentInBattleWeapon;
				if (msg.IsSwitchToPistol && !currentInBattleWeapon.IsPistol())
				{
					model.SwitchWeaponHands();
				}
				else if (msg.IsSwitchToHeavyWeapon && currentInBattleWeapon.IsPistol())
				{
					model.SwitchWeaponHands();
				}
			}
		}

		/// <summary>
		/// Reloads only when the clip is not full and the reserve is not positive or exceeds the
		/// clip. Example: clip 10 of 30 with reserve 10 does nothing; reserve 40 reloads.
		/// </summary>
		private void OnFullReloadClicked(FullReloadClicked msg)
		{
			if (this.PlayerUnit != null && !this.PlayerUnit.IsDead && !this.PlayerUnit.IsInWingsMode)
			{
				WeaponParams currentInBattleWeaponParams = this.PlayerUnit.Model.CurrentInBattleWeaponParams;
				if (currentInBattleWeaponParams.MaxTotalAmmo == 0 || currentInBattleWeaponParams.TotalAmmo == 0)
				{
					CommandsStreams.Main.OnNext(new NoAmmo(this.PlayerUnit.Id));
				}
				else if (currentInBattleWeaponParams.AmmoCount != currentInBattleWeaponParams.MaxAmmo && (currentInBattleWeaponParams.TotalAmmo <= 0 || currentInBattleWeaponParams.TotalAmmo > currentInBattleWeaponParams.AmmoCount))
				{
					this.PlayerUnit.FullReload(msg.CanGetBonus);
				}
			}
		}

		/// <summary>
		/// A weapon with no ammo at all switches hands instead of shooting.
		/// </summary>
		private void OnShotButtonClicked(BattleOut.ShotButtonClicked msg)
		{
			if (this.PlayerUnit != null && !this.PlayerUnit.IsDead && !this.PlayerUnit.IsInWingsMode)
			{
				if (this.PlayerUnit.Model.CurrentInBattleWeaponParams.MaxTotalAmmo == 0)
				{
					this.PlayerUnit.Model.SwitchWeaponHands();
				}
				else
				{
					this.PlayerUnit.Shot();
				}
			}
		}

		private void OnShotButtonDown(BattleOut.ShotButtonDown msg)
		{
			if (this.PlayerUnit == null)
			{
				return;
			}
			if (msg != null)
			{
				this._shotButonDown = true;
			}
			if (this.PlayerUnit.IsDead || this.PlayerUnit.IsInWingsMode)
			{
				return;
			}
			if (msg == null && this.PlayerUnit.IsInReload)
			{
				return;
			}
			// Pressing shoot while sitting only stands the player up; the shot needs another press
			// or an auto-fire tick.
			if (this.PlayerUnit.Model.Pose == ChangePose.PoseE.Sit)
			{
				this.PlayerUnit.Model.Pose = ChangePose.PoseE.StandUp;
				return;
			}
			WeaponParams currentInBattleWeaponParams = this.PlayerUnit.Model.CurrentInBattleWeaponParams;
			if (currentInBattleWeaponParams.MaxTotalAmmo == 0 || currentInBattleWeaponParams.TotalAmmo == 0)
			{
				CommandsStreams.Main.OnNext(new NoAmmo(this.PlayerUnit.Id));
				return;
			}
			this.PlayerUnit.Shot();
		}

		private void OnGUISecondAbilityClicked(GUISecondAbilityClicked msg)
		{
			if (this.PlayerUnit != null && !this.PlayerUnit.IsDead && !this.PlayerUnit.IsInWingsMode)
			{
				this.PlayerUnit.ExecuteSecondAbility();
			}
		}

		/// <summary>
		/// The wings cooldown starts only when EnableWings reports success.
		/// </summary>
		private void OnWingsButtonClicked(WingsButtonClicked msg)
		{
			if (this.PlayerUnit != null && this.PlayerUnit.IsWingsModeAllowed && (this._lockWingsByPlayer == null || !this._lockWingsByPlayer.IsInProgress) && this.PlayerUnit.EnableWings())
			{
				this._lockWingsByPlayer.Time = (float)ModelGame.I.ServerData.SettingsBattle.WingsCooldown.TotalSeconds;
			}
		}

		private void OnGUIPsyShotClicked(GUIPsyShotClicked msg)
		{
			if (this.PlayerUnit != null && !this.PlayerUnit.IsDead && !this.PlayerUnit.IsInWingsMode)
			{
				this.PlayerUnit.ExecutePsyShot();
			}
		}

		private void OnShotButtonUp(BattleOut.ShotButtonUp msg)
		{
			this._shotButonDown = false;
			if (this.PlayerUnit != null && !this.PlayerUnit.IsDead && !this.PlayerUnit.IsInWingsMode)
			{
				this.PlayerUnit.StopShot();
			}
		}

		internal bool ForcePlayerShot()
		{
			return this.PlayerUnit.Shot();
		}

		private void OnGrenadeRejected(BattleOut.GrenadeRejected msg)
		{
			this.GrenadesManager.RejectGrenade(msg.GrenadeId);
		}

		private void OnFastReloadClicked(BattleOut.FastReloadClicked msg)
		{
			UnitBattleData unitData = this.GetUnitData(msg.UnitId);
			if (unitData != null)
			{
				unitData.FastReload();
			}
		}

		private void OnGUIExecuteSniperShot(GUIExecuteSniperShot obj)
		{
			if (this.PlayerUnit != null && !this.PlayerUnit.IsDead && !this.PlayerUnit.IsInWingsMode)
			{
				this.PlayerUnit.ExecuteSniperShot(obj.Angle);
			}
		}

		private void OnGUIBeginSniperShot(GUIBeginSniperShot msg)
		{
			if (this.PlayerUnit != null && !this.PlayerUnit.IsDead && !this.PlayerUnit.IsInWingsMode)
			{
				this.PlayerUnit.BeginSniperShot();
			}
		}

		/// <summary>
		/// Routes an ability press by item type; heal goes through the state machine, grenade and
		/// ammo act at once, other types are only logged.
		/// </summary>
		private void UseAbility(ServerData.Item item, ModelUnit unit)
		{
			switch (item.Type)
			{
			case ServerData.Item.TypeE.HealPotion:
				this.HealPlayers(item, HealthPlayersReasoneE.Ability);
				break;
			case ServerData.Item.TypeE.Grenade:
				this.ThrowGrenadeByPlayer(item, unit);
				break;
			case ServerData.Item.TypeE.Ammo:
				this.UseAmmoByPlayer(item);
				break;
			default:
				Utils.LogForce(new object[]
				{
					this,
					"OnGUIAbilityCommand",
					item
				});
				break;
			}
		}

		private void OnTapToAllyReload(TapToAllyReload msg)
		{
			if (this.AllyBattleData != null)
			{
				this.AllyBattleData.TryForceReload();
			}
		}

		private void OnGUIAbilityCommand(BattleOut.AbilityButtonPressed msg)
		{
			this.UseAbility(msg.Item, msg.Unit);
		}

		public override string ToString()
		{
			return Utils.F("Players={0}, Opponents={1}, OpponentQueue={2}, PlayerQueue={3}", new object[]
			{
				Utils.ParamsToString(this.PlayerUnits.Select((UnitBattleData x) => x.Id).ToArray()),
				Utils.ParamsToString(this.OpponentUnits.Select((UnitBattleData x) => x.Id).ToArray()),
				Utils.ParamsToString(this.OpponentQueue.Select((UnitBattleData x) => x.Model.InBattleId).ToArray()),
				Utils.ParamsToString(this.PlayerQueue.Select((UnitBattleData x) => x.Model.InBattleId).ToArray())
			});
		}

		internal void BattleTimeStarted()
		{
			this.BattleTime = 0.001f;
		}

		internal bool FxEnabled
		{
			get
			{
				return ContentFxs.FxEnabled;
			}
			set
			{
				ContentFxs.FxEnabled = value;
			}
		}

		/// <summary>
		/// Joins the log entries inside braces, a comma before each entry after the first and a
		/// line break after each.
		/// </summary>
		internal string LogText()
		{
			StringBuilder stringBuilder = new StringBuilder(this._log.Count * 100);
			stringBuilder.Append("{ ");
			bool flag = true;
			foreach (string current in this._log)
			{
				if (!flag)
				{
					stringBuilder.Append(",");
				}
				stringBuilder.AppendLine(current);
				flag = false;
			}
			stringBuilder.Append(" }");
			return stringBuilder.ToString();
		}

		internal void AddToLog(string name, params object[] pairs)
		{
			this._logMsgId++;
		}

		/// <summary>
		/// Player stats count only the Player-role unit on the left; ally shots are not counted. A
		/// miss skips the crit check.
		/// </summary>
		private void OnExecuteShot(ExecuteShot msg)
		{
			if (msg.Attacker.Model.Side == ArenaSideE.Left)
			{
				if (msg.Attacker.Model.Role == ModelUnit.RoleE.Player)
				{
					this.StatTotalShoots++;
					if (msg.IsMiss)
					{
						this.StatTotalMisses++;
						return;
					}
					if (msg.IsCrit)
					{
						this.StatTotalCrits++;
					}
				}
				return;
			}
			this.StatTotalEnemyShoots++;
			if (msg.IsMiss)
			{
				this.StatTotalEnemyMisses++;
			}
		}

		/// <summary>
		/// Sets the player FSM's PauseWait flag when the unit has an FSM.
		/// </summary>
		public void SetPausePlayerReload(bool setPause)
		{
			if (this.PlayerUnit.Fsm != null)
			{
				this.PlayerUnit.Fsm.FsmVariables.GetFsmBool("PauseWait").Value = setPause;
			}
		}

		/// <summary>
		/// Hit chance: the weapon's accuracy for the distance (100 without a table), reduced when
		/// the target sits, times the attacker's aim. Distance is the target's when it is a bot,
		/// else the attacker's.
		/// </summary>
		internal static float DodgeProb(ModelUnit attacker, ModelUnit opponent)
		{
			int num = 100;
			Protocols.Battle.MoveToDistance.DistanceE distanceE = ((opponent.Role != ModelUnit.RoleE.Bot) ? attacker.Distance : opponent.Distance);
			ServerData.DistanceAccuracy distanceAccuracy = attacker.CurrentInBattleWeaponParams.Item.DistanceAccuracy;
			if (distanceAccuracy != null)
			{
				if (distanceE == Protocols.Battle.MoveToDistance.DistanceE.Near)
				{
					num = (int)distanceAccuracy.Near;
				}
				else if (distanceE == Protocols.Battle.MoveToDistance.DistanceE.Middle)
				{
					num = (int)distanceAccuracy.Middle;
				}
				else if (distanceE == Protocols.Battle.MoveToDistance.DistanceE.Far)
				{
					num = (int)distanceAccuracy.Far;
				}
			}
			if (opponent.Pose == ChangePose.PoseE.Sit)
			{
				num -= Utils.GetPercent(num, ModelGame.I.ServerData.SettingsBattle.SitDodgeAdd);
			}
			return attacker._unitBattleData.AimAmount * num;
		}

		/// <summary>
		/// Players keep their target, allies take the player's target while the player lives, and
		/// bots, or allies once the player is dead, pick a target as below; returns -1 when there
		/// is none.
		/// </summary>
		internal int SelectAttackTarget(int attackerId, ModelUnit.RoleE attackerRole)
		{
			UnitBattleData unitData = this.GetUnitData(attackerId);
			switch (attackerRole)
			{
			case ModelUnit.RoleE.Player:
				return unitData.CurrentTargetId;
			case ModelUnit.RoleE.Ally:
				if (!this.PlayerUnit.IsDead)
				{
					return this.PlayerUnit.CurrentTargetId;
				}
				break;
			case ModelUnit.RoleE.Bot:
				break;
			default:
				return -1;
			}
			if (attackerRole == ModelUnit.RoleE.Ally || attackerRole == ModelUnit.RoleE.Bot)
			{
				float num = -1f;
				int num2 = -1;
				int currentTargetId = unitData.CurrentTargetId;
				UnitBattleData unitData2 = this.GetUnitData(unitData.CurrentTargetId);
				if (unitData2 != null && !unitData2.IsDead && unitData2.IsCanTakeDamage)
				{
					num2 = unitData.CurrentTargetId;
					num = BattleData.DodgeProb(unitData.Model, unitData2.Model);
				}
				// An ally with a fixed target and a positive hit chance keeps it; otherwise
				// selection continues.
				if (attackerRole != ModelUnit.RoleE.Ally || !unitData._currentTargetFixed || num <= 0f)
				{
					bool ignoreAllUntilPlayerLive = unitData.Model.CurrentInBattleWeaponParams.IgnoreAllUntilPlayerLive;
					bool flag = false;
					// Bots that ignore others while the player lives switch to the player only
					// when that chance beats the current target's.
					if (attackerRole == ModelUnit.RoleE.Bot && ignoreAllUntilPlayerLive)
					{
						UnitBattleData unitData3 = this.GetUnitData(ModelGame.I.Player.InBattleId);
						if (unitData3 != null && !unitData3.IsDead)
						{
							float num3 = BattleData.DodgeProb(unitData.Model, unitData3.Model);
							if (num3 > num)
							{
								num = num3;
								num2 = unitData3.Id;
							}
							flag = true;
						}
					}
					if (!flag)
					{
						bool flag2 = false;
						// Other bots keep any live, damageable target, then fall back to the live
						// player unit.
						if (attackerRole == ModelUnit.RoleE.Bot && !ignoreAllUntilPlayerLive)
						{
							int currentTargetId2 = unitData.CurrentTargetId;
							UnitBattleData unitData4 = ModelGame.I.BattleData.GetUnitData(currentTargetId2);
							if (unitData4 != null && !unitData4.IsDead && unitData4.IsCanTakeDamage)
							{
								num2 = unitData.CurrentTargetId;
								flag2 = true;
							}
						}
						if (!flag2 && attackerRole == ModelUnit.RoleE.Bot)
						{
							UnitBattleData playerUnit = ModelGame.I.BattleData.PlayerUnit;
							if (playerUnit != null && !playerUnit.IsDead && playerUnit.IsCanTakeDamage)
							{
								num = BattleData.DodgeProb(unitData.Model, playerUnit.Model);
								num2 = playerUnit.Id;
								flag2 = true;
							}
						}
						// Otherwise the enemy with the strictly best hit chance wins, so an ally
						// changes target only for a better chance than its current one.
						if (!flag2)
						{
							foreach (UnitBattleData current in this.GetOpponents(attackerId))
							{
								if (!current.IsDead && current.IsCanTakeDamage)
								{
									float num4 = BattleData.DodgeProb(unitData.Model, current.Model);
									if (num4 > num)
									{
										num = num4;
										num2 = current.Id;
									}
								}
							}
						}
					}
				}
				if (num2 >= 0 && currentTargetId != num2)
				{
					unitData.SetTarget(num2);
				}
				if (unitData.CurrentTargetId >= 0)
				{
					return unitData.CurrentTargetId;
				}
			}
			return -1;
		}

		/// <summary>
		/// Publishes BattleFirstWaveReady once per battle.
		/// </summary>
		internal void InitFinished()
		{
			if (!this._battleStartedSended)
			{
				this._battleStartedSended = true;
				CommandsStreams.Main.OnNext(new BattleFirstWaveReady());
			}
		}

		/// <summary>
		/// Disposes the state machine data before the machine, empties the loaded timing tables,
		/// queue and timers, then disposes units; player units are disposed through AllPlayerUnits,
		/// which holds every one of them.
		/// </summary>
		public void ClearBattleData()
		{
			Utils.DisposeAndSetNull(ref _battleStateMachineData);
			Utils.DisposeAndSetNull(ref _battleStateMachine);
			if (this.SummonedMeleeAttacksTimers != null)
			{
				this.SummonedMeleeAttacksTimers.Clear();
			}
			if (this.MeleeTimers != null)
			{
				this.MeleeTimers.Clear();
			}
			if (this.SupershotDamageDelays != null)
			{
				this.SupershotDamageDelays.Clear();
			}
			if (this.SupershotAnimationLengths != null)
			{
				this.SupershotAnimationLengths.Clear();
			}
			if (this._commandsQueue != null)
			{
				this._commandsQueue.Clear();
			}
			Utils.DisposeAndSetNull(ref this._timeEventsQueue);
			this.PlayerUnit = null;
			Utils.DisposeAndSetNull(ref this._lockHealByPlayer);
			Utils.DisposeAndSetNull(ref this._lockWingsByPlayer);
			Utils.DisposeAndSetNull(ref this._lockBullets);
			if (this._playerGrenadesManager != null)
			{
				this._playerGrenadesManager.Clear();
			}
			this.PlayerQueue.Clear();
			this.PlayerUnits.Clear();
			Utils.CallDisposeForeach<UnitBattleData>(this.AllPlayerUnits);
			this.AllPlayerUnits.Clear();
			Utils.CallDisposeForeach<UnitBattleData>(this.OpponentQueue);
			this.OpponentQueue.Clear();
			Utils.CallDisposeForeach<UnitBattleData>(this.OpponentUnits);
			this.OpponentUnits.Clear();
		}

		/// <summary>
		/// Clears lists and grenades, drops subscriptions, forgets the load command and then
		/// releases all battle data.
		/// </summary>
		void IDisposable.Dispose()
		{
			this._log.Clear();
			this.Buffs.Clear();
			this._opponentAbilitiesCooldowns.Clear();
			this._opponentUsedAbilitiesTime.Clear();
			this.GrenadesManager.Clear();
			this.Destroy();
			this._loadDataCommand = null;
			this.ClearBattleData();
		}

		/// <summary>
		/// Spends the pending potion and shares its hp among player units by missing health, then
		/// starts the heal cooldown and publishes ApplyHealthPotion.
		/// </summary>
		internal void DoHealPlayers()
		{
			UseAbilityInfo useAbilityInfo = this.UseLastCalledAbility(this.AllPlayerUnits, true);
			if (useAbilityInfo.Item != null)
			{
				int addHpValue = useAbilityInfo.Item.GetAddHpValue();
				List<Evolution.Protocols.Battle.UnitHealthChange> list = new List<Evolution.Protocols.Battle.UnitHealthChange>();
				// The cooldown starts even when nobody is missing health.
				this._lockHealByPlayer.Time = Utils.FromMillisecondsToSeconds(this.Storage.Timeouts.AbilityHealPotionCooldown);
				List<Tuple<int, UnitBattleData>> list2 = new List<Tuple<int, UnitBattleData>>();
				int sum = 0;
				foreach (UnitBattleData current in this.PlayerUnits)
				{
					int healthToFull = current.HealthToFull;
					if (healthToFull > 0)
					{
						list2.Add(Tuple.Create<int, UnitBattleData>(healthToFull, current));
						sum += healthToFull;
					}
				}
				int num = 0;
				if (sum > 0)
				{
					// Weights come from each unit's missing health over the total. Example: 200
					// and 100 missing give weights 2/3 and 1/3 of the potion's value.
					double[] array = (from x in list2
					select Utils.NormalizeD(x.Item1, sum)).ToArray<double>();
					for (int i = 0; i < array.Length; i++)
					{
						int addedHealth = list2[i].Item2.AddHealth(Utils.GetPercent(addHpValue, array[i] * 100.0));
						if (addedHealth > 0)
						{
							num += addedHealth;
							Evolution.Protocols.Battle.UnitHealthChange unitHealthChange = new Evolution.Protocols.Battle.UnitHealthChange();
							unitHealthChange.HealthChange = addedHealth;
							unitHealthChange.UnitId = list2[i].Item2.Fsm.Fsm.GetFsmInt("Id").Value;
							list.Add(unitHealthChange);
						}
					}
				}
				ApplyHealthPotion msg = new ApplyHealthPotion(useAbilityInfo.Side, useAbilityInfo.Item, this.Storage.Timeouts.AbilityHealPotionCooldown, useAbilityInfo.Count, list.ToArray());
				CommandsStreams.Main.OnNext(msg);
			}
		}

		/// <summary>
		/// Places the first units, gives later bots a staggered appearance time and returns the
		/// intro wait: the longest intro plus delay, at least the intro camera time.
		/// </summary>
		internal float DoWaitIntroEnter()
		{
			float num = 0f;
			int[] array = this.PutUnitsInBattle(false);
			List<int> list = new List<int>();
			bool flag = false;
			Timeouts timeouts = ModelGame.I.ServerData.Timeouts;
			foreach (int num2 in array)
			{
				UnitBattleData unitData = this.GetUnitData(num2);
				if (unitData.Model.Role == ModelUnit.RoleE.Bot)
				{
					float introTime = unitData.Model.IntroTime;
					// The first bot appears at once; later bots get a random delay of at least
					// 0.01 s, so WaitIntroFire announces them later.
					if (!flag)
					{
						flag = true;
						list.Add(num2);
						unitData.Model.GenerateRanoutTime = 0f;
					}
					else
					{
						unitData.Model.GenerateRanoutTime = Utils.FromMillisecondsToSeconds(this._random.Random(timeouts.DelayFirstWaveMin, timeouts.DelayFirstWaveMax));
						if (unitData.Model.GenerateRanoutTime <= 0f)
						{
							unitData.Model.GenerateRanoutTime = 0.01f;
						}
					}
					// Example: bot A with intro 1.5 and delay 0, bot B with intro 1.0 and delay
					// 0.8, camera time 2000 ms: max(1.8, 2.0) gives 2.0 s.
					if (num < introTime + unitData.Model.GenerateRanoutTime)
					{
						num = introTime + unitData.Model.GenerateRanoutTime;
					}
				}
				else
				{
					list.Add(num2);
				}
			}
			num = Math.Max(num, Utils.FromMillisecondsToSeconds(ModelGame.I.ServerData.Timeouts.IntroCameraTime));
			this.WaitIntroTime = num;
			CommandsStreams.Main.OnNext(new Evolution.Protocols.Battle.StartIntro(num, list.ToArray()));
			return num;
		}

		internal void StartBattleProcess()
		{
			this._commandsQueue.Clear();
		}

		/// <summary>
		/// Only bots count: kill tallies, tactic points, a sit-down for the player when its target
		/// died, and a notice to each live opponent.
		/// </summary>
		internal void UnitDie(UnitBattleData unit)
		{
			if (unit.Model.Role == ModelUnit.RoleE.Bot)
			{
				ServerData.Unit botPrivateData = unit.Model.BotPrivateData;
				if (botPrivateData != null)
				{
					Utils.IncValue(this.KilledEnemies, botPrivateData);
					if (unit.DeathReason == UnitDeathReasonE.SniperShot)
					{
						Utils.IncValue(this.KilledEnemiesBySniperShot, botPrivateData);
					}
					if (unit.DeathReason == UnitDeathReasonE.PsyShot)
					{
						Utils.IncValue(this.KilledEnemiesByPsyShot, botPrivateData);
					}
				}
				if (this.CalculateTacticsPoint && botPrivateData != null)
				{
					this._tacticsPoints += botPrivateData.RewardTacticalPoints;
				}
				if (this.PlayerUnit._currentTargetId == unit.Id)
				{
					this.PlayerUnit.Model.Sitdown();
				}
				foreach (UnitBattleData current in this.OpponentUnits)
				{
					if (!current.IsDead && current.IsCanTakeDamage)
					{
						current.OnDie(unit);
					}
				}
			}
		}

		/// <summary>
		/// Maps the window result to Ressurect or CancelRessurect; other results fire nothing.
		/// </summary>
		private void OnGUIShowRessurectionWindowResult(GUIShowRessurectionWindowResult msg)
		{
			if (msg.Result == GUIShowRessurectionWindowResult.ResultE.Ressurect)
			{
				this._battleStateMachine.Fire(BattleFsmEventE.Ressurect);
				return;
			}
			if (msg.Result == GUIShowRessurectionWindowResult.ResultE.Cancel)
			{
				this._battleStateMachine.Fire(BattleFsmEventE.CancelRessurect);
			}
		}

		internal bool IsHasAnyoneInShieldGroupWithoutActiveShield(UnitBattleData unit)
		{
			foreach (UnitBattleData current in this.OpponentUnits)
			{
				if (current.IsInGroupShield(unit) && !current.InShield)
				{
					return true;
				}
			}
			return false;
		}

		internal bool IsHasAnyoneInShieldGroupWithActiveShield(UnitBattleData unit)
		{
			foreach (UnitBattleData current in this.OpponentUnits)
			{
				if (current.IsInGroupShield(unit) && current.InShield)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Group Id from StartBattleUnitsGroup, then from the location group data; 0 when neither
		/// exists.
		/// </summary>
		internal int OpponentsGroupId
		{
			get
			{
				if (this.StartBattleUnitsGroup != null)
				{
					return this.StartBattleUnitsGroup.Id;
				}
				if (this.StartBattleUnitGroupData != null)
				{
					UnitGroupLocation unitsGroup = this.StartBattleUnitGroupData.UnitsGroup;
					if (unitsGroup != null && unitsGroup.GroupId != null)
					{
						return unitsGroup.GroupId.Id;
					}
				}
				return 0;
			}
		}

		internal int StyleArmorPercent { get; private set; }

		internal int StyleDamagePercent { get; private set; }

		/// <summary>
		/// Disallowed styles are ignored. Passive keeps both percents at 100; Aggresive takes them
		/// from the best tech discovery, which IsStyleAllowed ensures exists.
		/// </summary>
		internal BattleBehaviourStyleE Style
		{
			get
			{
				return this._style;
			}
			set
			{
				if (!this.IsStyleAllowed(value))
				{
					return;
				}
				BattleBehaviourStyleE style = this._style;
				this._style = value;
				this.StyleArmorPercent = 100;
				this.StyleDamagePercent = 100;
				if (this._style == BattleBehaviourStyleE.Aggresive)
				{
					int styleDamagePercent = this.StyleDamagePercent;
					int styleArmorPercent = this.StyleArmorPercent;
					BattleData.GetBattleStylePercents(out styleArmorPercent, out styleDamagePercent);
					this.StyleDamagePercent = styleDamagePercent;
					this.StyleArmorPercent = styleArmorPercent;
				}
				CommandsStreams.Main.OnNext(new BattleStyleChanged(value, style));
			}
		}

		/// <summary>
		/// Picks the discovery with the highest attack percent and takes armor from the same one;
		/// returns false with zeros when none is known.
		/// </summary>
		internal static bool GetBattleStylePercents(out int armorPercents, out int damagePercents)
		{
			armorPercents = 0;
			damagePercents = 0;
			Technologies.ModelTechTree techTree = ModelGame.I.TechTree;
			List<Technologies.DiscoveryBattleStyleAttack> discoveryList = techTree.GetDiscoveryList(Technologies.DiscoveryType.BattleStyleAttack, Technologies.SelectionType.Exactly, (Technologies.DiscoveryBattleStyleAttack x) => true, false);
			if (discoveryList.Count == 0)
			{
				return false;
			}
			Technologies.DiscoveryBattleStyleAttack discoveryBattleStyleAttack = Utils.FindMax(discoveryList, (Technologies.DiscoveryBattleStyleAttack x) => x.DamageAttackPercent);
			armorPercents = discoveryBattleStyleAttack.DamageArmorPercent;
			damagePercents = discoveryBattleStyleAttack.DamageAttackPercent;
			return true;
		}

		public bool IsPASwitchAllowed()
		{
			return this.IsStyleAllowed(BattleBehaviourStyleE.Aggresive);
		}

		public bool IsStyleAllowed(BattleBehaviourStyleE style)
		{
			if (style == BattleBehaviourStyleE.Passive)
			{
				return true;
			}
			if (style == BattleBehaviourStyleE.Aggresive)
			{
				Technologies.ModelTechTree techTree = ModelGame.I.TechTree;
				List<Technologies.DiscoveryBattleStyleAttack> discoveryList = techTree.GetDiscoveryList(Technologies.DiscoveryType.BattleStyleAttack, Technologies.SelectionType.Exactly, (Technologies.DiscoveryBattleStyleAttack x) => true, false);
				return discoveryList.Count > 0;
			}
			return false;
		}

		/// <summary>
		/// Profiles only fights against groups listed in Main.Settings.FightsWithGroups.
		/// </summary>
		private void StartProfiling()
		{
			ModelLocation.UnitGroupData unitGroupData = this.StartBattleUnitGroupData;
			if (unitGroupData != null && unitGroupData.UnitsGroup != null && unitGroupData.UnitsGroup.GroupId != null && Main.Settings.FightsWithGroups.Contains(unitGroupData.UnitsGroup.GroupId.Id))
			{
				ModelGame.I.StartCoroutine(this.ProfileCoroutine(unitGroupData.UnitsGroup.GroupId.Id));
			}
		}

		private static double GetMemory()
		{
			return 0.0;
		}

		/// <summary>
		/// Counts unpaused frames and their time until the battle ends, then writes frames per
		/// second, keyed by group when the group id is positive.
		/// </summary>
		private IEnumerator ProfileCoroutine(int groupId)
		{
			Utils.LogWarning("BATTLE PROFILE COROUTINE");
			double timeAccum = 0.0;
			double counter = 0.0;
			double memoryAccum = 0.0;
			while (true)
			{
				if (ModelGame.I.BattleData == null)
				{
					break;
				}
				if (this._battleStateMachineData == null)
				{
					break;
				}
				BattleFsmStateE state = this._battleStateMachineData._currentState;
				if (state == BattleFsmStateE.Win || state == BattleFsmStateE.Defeat)
				{
					break;
				}
				if (!this.IsBattleInPause)
				{
					counter += 1.0;
					timeAccum += (double)Time.deltaTime;
					memoryAccum += BattleData.GetMemory();
				}
				yield return null;
			}
			Utils.LogWarning("BATTLE PROFILE COROUTINE exit", counter, timeAccum, counter / timeAccum);
			string id = Main.IdBattleFps;
			if (groupId > 0)
			{
				id = id + "_" + groupId;
			}
			ModelGame.Profiler.WriteData(id, counter / timeAccum);
			if (memoryAccum > 0.0)
			{
				ModelGame.Profiler.WriteData(Main.IdBattleMemory, memoryAccum / counter);
			}
		}

		/// <summary>
		/// Looks for another live unit of the same wave in battle, or among opponent infos and the
		/// queue when its slot size still fits the free space.
		/// </summary>
		internal bool IsHasAnyLiveUnitFromSameWave(UnitBattleData unitBattleData, Predicate<UnitBattleData> ignore)
		{
			int wave = unitBattleData.Model.Wave;
			int usedSlots = Utils.Sum(this.OpponentUnits, (UnitBattleData x) => x.Model.SlotRequied);
			for (int i = 0; i < this.Opponents.Count; i++)
			{
				UnitBattleData unitBattleData2 = this.Opponents[i].Unit._unitBattleData;
				if (unitBattleData2.Model.Wave == wave && unitBattleData2 != unitBattleData && !unitBattleData2.IsDead && !ignore(unitBattleData2) && (3 - usedSlots >= unitBattleData2.Model.SlotRequied))
				{
					return true;
				}
			}
			for (int j = 0; j < this.OpponentUnits.Count; j++)
			{
				UnitBattleData unitBattleData3 = this.OpponentUnits[j];
				if (unitBattleData3.Model.Wave == wave && unitBattleData3 != unitBattleData && !unitBattleData3.IsDead && !ignore(unitBattleData3))
				{
					return true;
				}
			}
			for (int k = 0; k < this.OpponentQueue.Count; k++)
			{
				ModelUnit model = this.OpponentQueue[k].Model;
				if (model.Wave == wave && !ignore(model._unitBattleData) && (3 - usedSlots >= model.SlotRequied))
				{
					return true;
				}
			}
			return false;
		}

		internal enum BattleFsmEventE
		{
			Finished,
			Start,
			ShowDialog,
			BattleDefeated,
			BattleWin,
			HealPlayers,
			Pause,
			ContentLoaded,
			Unpause,
			ShowRessurectWindow,
			Ressurect,
			CancelRessurect,
			ReturnToRessurectionWindow
		}

		internal enum BattleFsmStateE
		{
			Construct,
			FakeWait,
			WaitLoadContentCommand,
			WaitContentLoading,
			WaitIntro,
			InitUnits,
			BattleProcess,
			ShowDialog,
			Pause,
			HealPlayers,
			SmallPauseWin,
			SmallPauseDefeat,
			Win,
			Defeat,
			RessurectWindow,
			Ressurection
		}

		internal enum BossIncomeStateE
		{
			Wait,
			WaitMessage,
			ShownMessage,
			Run,
			Done
		}

		public enum HealthPlayersReasoneE
		{
			Ability,
			Autoheal
		}

		/// <summary>
		/// Holds resurrection counters and the intro timing, and runs the battle checks each frame
		/// while in BattleProcess.
		/// </summary>
		internal class BattleStateMachineData : StateMachineDataBase<BattleFsmStateE, BattleFsmEventE>
		{
			/// <summary>
			/// Starts at RessurectionMaxCount; each defeat that opens the resurrection window uses
			/// one.
			/// </summary>
			internal int _ressurectionTriesCount;

			private int _currentRessurectionPrice;

			/// <summary>
			/// One free resurrection, granted only when the player unit is immortal.
			/// </summary>
			internal int _freeRessurectionsCount = 1;

			private readonly ISamples _samplesFrames;

			private float _waitIntroTime;

			private float _waitIntroStartTime;

			private float _waitIntroDeltaTime;

			private bool _inBattleProcess;

			private bool _fakePlayerDieSended;

			internal BattleStateMachineData(PassiveStateMachine<BattleFsmStateE, BattleFsmEventE> stateMachine) : base(stateMachine, BattleFsmEventE.Finished, string.Empty)
			{
				this._ressurectionTriesCount = ModelGame.I.ServerData.SettingsBattle.RessurectionMaxCount;
				this._samplesFrames = ModelGame.Profiler.StartSamples(Main.IdBattleFps);
			}

			/// <summary>
			/// Resets the psy-shot meter and waits 0.05 s before Finished moves on.
			/// </summary>
			internal void DoFakeWait()
			{
				CommandsStreams.Main.OnNext(new PsyShotPercent(0));
				this.WaitTime(0.05f);
			}

			/// <summary>
			/// Publishes the load command and finishes at once; the state after it waits for
			/// ContentLoaded.
			/// </summary>
			internal void DoWaitLoadContentCommand()
			{
				UnityApi.FakeGameKitRandom();
				LoadContent loadDataCommand = ModelGame.I.BattleData.LoadDataCommand;
				CommandsStreams.Main.OnNext(loadDataCommand);
				base.FireFinish();
			}

			/// <summary>
			/// Resets forced ammo on both weapons and prepares the non-pistol one, chosen like in
			/// DoFinishBattle.
			/// </summary>
			internal void DoWaitContentLoading()
			{
				WeaponParams currentInBattleWeaponParams = ModelGame.I.Player.CurrentInBattleWeaponParams;
				WeaponParams secondInBattleWeaponParams = ModelGame.I.Player.SecondInBattleWeaponParams;
				if (currentInBattleWeaponParams != null)
				{
					currentInBattleWeaponParams.ForcedAmmoCount = 0;
				}
				if (secondInBattleWeaponParams != null)
				{
					secondInBattleWeaponParams.ForcedAmmoCount = 0;
				}
				WeaponParams weaponParams = secondInBattleWeaponParams;
				if (weaponParams != null && weaponParams.Item.IsPistol())
				{
					weaponParams = currentInBattleWeaponParams;
				}
				if (weaponParams != null && !weaponParams.Item.IsPistol())
				{
					weaponParams.InitForBattle();
				}
			}

			/// <summary>
			/// Places the first units, then counts the intro down with the frame delta, announcing
			/// delayed bots each frame.
			/// </summary>
			internal void DoWaitIntro()
			{
				this._waitIntroTime = ModelGame.I.BattleData.DoWaitIntroEnter();
				this._waitIntroStartTime = Time.realtimeSinceStartup;
				base.WaitUntil(new FuncD<float, bool>(this.DoWaitWaitIntoDeltaTime));
			}

			private bool DoWaitWaitIntoDeltaTime(float deltaTime)
			{
				this._waitIntroTime -= deltaTime;
				if (this._waitIntroTime <= 0f)
				{
					return true;
				}
				this.WaitIntroFire();
				return false;
			}

			/// <summary>
			/// Announces each delayed bot once, in the frame its delay crosses zero.
			/// </summary>
			private void WaitIntroFire()
			{
				BattleData battleData = ModelGame.I.BattleData;
				foreach (UnitBattleData current in battleData.OpponentUnits)
				{
					if (!(current.Model.GenerateRanoutTime <= 0f))
					{
						current.Model.GenerateRanoutTime -= Time.deltaTime;
						if (current.Model.GenerateRanoutTime <= 0f)
						{
							battleData.SendAddNewUnitToBattle(current.Id, null);
						}
					}
				}
			}

			private bool DoWaitWaitInto(float deltaTime)
			{
				if (Time.realtimeSinceStartup - this._waitIntroStartTime > this._waitIntroTime)
				{
					return true;
				}
				this.WaitIntroFire();
				return false;
			}

			/// <summary>
			/// Creates objects for the placed units, starts the clock and profiling and aims the
			/// player; a fight-start dialog delays InitFinished until it ends.
			/// </summary>
			internal void DoInitUnits()
			{
				CommandsStreams.Main.OnNext(new Evolution.Protocols.Battle.StartBattle());
				BattleData battleData = ModelGame.I.BattleData;
				if (ModelGame.I.IsScreenRecordingEnabled)
				{
					UnityApi.DiscardScreenRecording();
					UnityApi.StartScreenRecording();
				}
				foreach (UnitBattleData current in battleData.PlayerUnits)
				{
					battleData.CreateUnit((current.Model.Role == ModelUnit.RoleE.Player) ? "_player_" : "_ally_", current, false);
				}
				foreach (UnitBattleData current2 in battleData.OpponentUnits)
				{
					battleData.CreateUnit("_opponent_", current2, false);
				}
				battleData.BattleTimeStarted();
				battleData.StartProfiling();
				battleData.PlayerUnit.RefreshTarget(false);
				if (battleData.StartBattleUnitGroupData != null && ModelGame.I.Dialogs.OnFightStart(battleData.StartBattleUnitGroupData.UnitsGroup.GroupId))
				{
					base.Fire(BattleFsmEventE.ShowDialog);
					return;
				}
				battleData.InitFinished();
				base.Fire(BattleFsmEventE.Finished);
			}

			internal void DoShowDialog()
			{
				ModelGame.I.Dialogs.StartInBattleDialog();
				base.WaitUntil(new FuncD<float, bool>(this.DoWaitShowDialog));
			}

			private bool DoWaitShowDialog(float dt)
			{
				BattleData battleData = ModelGame.I.BattleData;
				if (battleData.ProcessDialogFinished())
				{
					battleData.InitFinished();
					return true;
				}
				return false;
			}

			internal void DoPause()
			{
			}

			internal void DoHealPlayers()
			{
				ModelGame.I.BattleData.DoHealPlayers();
				base.Fire(BattleFsmEventE.Finished);
			}

			internal void DoSmallPauseWin()
			{
				this.WaitTime(0f);
			}

			/// <summary>
			/// Sends the player death unless the resurrection window already sent it.
			/// </summary>
			internal void DoSmallPauseDefeat()
			{
				if (!this._fakePlayerDieSended)
				{
					CommandsStreams.Main.OnNext(new Evolution.Protocols.Battle.UnitDie(ModelGame.I.BattleData.PlayerUnit.Id, UnitDeathReasonE.Unknown, 0));
				}
				this.WaitTime(0f);
			}

			internal void DoBattleProcess()
			{
				this._inBattleProcess = true;
				ModelGame.I.BattleData.StartBattleProcess();
			}

			internal void DoBattleProcessExit()
			{
				this._inBattleProcess = false;
			}

			internal void DoWin()
			{
				ModelGame.I.BattleData.DoFinishBattle(true);
			}

			internal void DoDefeat()
			{
				ModelGame.I.BattleData.DoFinishBattle(false);
			}

			/// <summary>
			/// Updates a copy of the list; an exception is logged with the unit and rethrown.
			/// </summary>
			private void Update(List<UnitBattleData> list)
			{
				UnitBattleData[] array = list.ToArray();
				foreach (UnitBattleData unitBattleData in array)
				{
					try
					{
						unitBattleData.Update();
					}
					catch (Exception ex)
					{
						Utils.LogForce(new object[]
						{
							"ERROR",
							ex.Message,
							unitBattleData.DebugId,
							Utils.MessageAndStacktraceWithInners(ex)
						});
						throw;
					}
				}
			}

			/// <summary>
			/// Units without an FSM count as dead, so an empty list counts as all dead.
			/// </summary>
			private bool IsAllDead(List<UnitBattleData> list)
			{
				return list.Find((UnitBattleData x) => x.Fsm != null && !x.IsDeadIncludeWaitDissolveThenSummon()) == null;
			}

			internal bool IsInRessurectionMode
			{
				get
				{
					return this._currentState == BattleFsmStateE.RessurectWindow || this._currentState == BattleFsmStateE.Ressurection;
				}
			}

			/// <summary>
			/// Defeat is checked before victory, so a frame where both sides fall takes the defeat
			/// path. Example: with two tries left, each player death uses one and opens the window;
			/// at zero the battle is lost.
			/// </summary>
			private void UpdateBattleProcess(float deltaTime)
			{
				if (this.IsInRessurectionMode)
				{
					return;
				}
				BattleData battleData = ModelGame.I.BattleData;
				battleData.UpdateLogic(Time.deltaTime);
				if (!battleData.IsBattleInPause)
				{
					UnitBattleData[] array = battleData.OpponentUnits.ToArray();
					for (int i = 0; i < array.Length; i++)
					{
						array[i].ApplyDotDamage(deltaTime);
					}
					this.Update(battleData.PlayerUnits);
					this.Update(battleData.OpponentUnits);
				}
				bool flag = this.IsAllDead(battleData.PlayerUnits) && battleData.PlayerQueue.Count == 0;
				if (battleData.ShareHealth && battleData.PlayerUnit.IsDead)
				{
					flag = true;
				}
				bool flag2 = this.IsAllDead(battleData.OpponentUnits) && battleData.OpponentQueue.Count == 0;
				if (flag)
				{
					if (this._ressurectionTriesCount > 0)
					{
						this._ressurectionTriesCount--;
						ModelGame.I.BattleData.GrenadesManager.OnPlayerDie();
						base.Fire(BattleFsmEventE.ShowRessurectWindow);
						return;
					}
					base.Fire(BattleFsmEventE.BattleDefeated);
					return;
				}
				else
				{
					if (flag2)
					{
						base.Fire(BattleFsmEventE.BattleWin);
						return;
					}
					return;
				}
			}

			protected override void UpdateImpl(float deltaTime)
			{
				if (this._inBattleProcess)
				{
					this.UpdateBattleProcess(deltaTime);
				}
			}

			/// <summary>
			/// Coming back from a failed payment skips this, keeping the price; otherwise the death
			/// is shown and the price is 0 for the free resurrection.
			/// </summary>
			internal void DoRessurectWindow()
			{
				if (this._currentState != BattleFsmStateE.Ressurection)
				{
					this._fakePlayerDieSended = true;
					CommandsStreams.Main.OnNext(new Evolution.Protocols.Battle.UnitDie(ModelGame.I.BattleData.PlayerUnit.Id, UnitDeathReasonE.Unknown, 0));
					this._currentRessurectionPrice = ModelGame.I.ServerData.SettingsBattle.RessurectionPrice;
					BattleData battleData = ModelGame.I.BattleData;
					if (this._freeRessurectionsCount > 0 && battleData.PlayerUnit.IsImmortalPlayer)
					{
						this._freeRessurectionsCount--;
						this._currentRessurectionPrice = 0;
					}
					CommandsStreams.Main.OnNext(new ShowRessurectionWindow(this._currentRessurectionPrice));
				}
			}

			/// <summary>
			/// A successful payment resurrects the player and slows opponents; otherwise the bank
			/// opens and the window returns.
			/// </summary>
			internal void DoRessurection()
			{
				ServerData.SettingsBattle battle = ModelGame.I.ServerData.SettingsBattle;
				ModelWarehouse.TakeResourceTransaction takeResourceTransaction = ModelGame.I.Warehouse.QueryTakeResources(ServerData.Item.TypeE.Diamond, this._currentRessurectionPrice, string.Empty, null);
				if (takeResourceTransaction.IsCanBeDone)
				{
					this._fakePlayerDieSended = false;
					takeResourceTransaction.Take();
					BattleData battleData = ModelGame.I.BattleData;
					battleData.PlayerUnit.Ressurect();
					CommandsStreams.Main.OnNext(new Ressurection(battleData.PlayerUnit.Model.Health.CurrentValue));
					battleData.FreezeAllOpponents(Utils.GetNormalizedPercent((float)battle.RessurectionBotSpeedPercent), Utils.FromMillisecondsToSeconds(battle.RessurectionBotTime));
					ModelGame.I.PlayerActionsLog.OnRessurection(ModelGame.I.BattleData.OpponentsGroupId);
					base.FireFinish();
					return;
				}
				CommandsStreams.Main.OnNext(new RessurectionShowBank());
				base.Fire(BattleFsmEventE.ReturnToRessurectionWindow);
			}
		}

		private class AbilityTime
		{
			public readonly ServerData.Item.TypeE Type;

			public float Timeout;

			public AbilityTime(ServerData.Item.TypeE type, float timeout)
			{
				this.Type = type;
				this.Timeout = timeout;
			}
		}

		/// <summary>
		/// AbilityId comes from a static counter, so ids stay unique across battles for the life of
		/// the process.
		/// </summary>
		internal class UseAbilityInfo
		{
			internal int UnitId;

			internal readonly ArenaSideE Side;

			internal readonly ServerData.Item Item;

			internal readonly int Count;

			internal readonly int AbilityId;

			private static int NextAbilityId = 1;

			internal UseAbilityInfo(int unitId, ArenaSideE side, ServerData.Item item, int count)
			{
				this.UnitId = unitId;
				this.Side = side;
				this.Item = item;
				this.Count = count;
				this.AbilityId = UseAbilityInfo.NextAbilityId++;
			}
		}

		internal class Buff
		{
			public readonly int Index;

			public readonly ServerData.Item Item;

			public int Count;

			public Buff(int index, ServerData.Item item, int count)
			{
				this.Index = index;
				this.Item = item;
				this.Count = count;
			}
		}
	}
}
