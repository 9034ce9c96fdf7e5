/*
 * Tracks mission chains and exploration points in the game model. A Mission builds an ordered task
 * list from its server condition bindings and subscribes to finished battles on the main command
 * stream. Only the current task turns a battle's kills or waves into IterNum; reaching the task's
 * iteration count raises MissionCompleted, and TakeMissionReward then grants a reward scaled by
 * position, moves to the next task and raises MissionRewardTaken. ModelInstances rebuilds its
 * Instance dictionary from server data, ticks and disposes each one, and saves or loads them by
 * id. ExpPoint stays hidden while living unit groups guard its icon zone, then runs a timer from
 * ExpStart to Open and announces each change on the same stream.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using Evolution.Protocols.Battle;
using UnityEngine;
using Yarx;
using System;
using MissionsList = ServerData.Instances.MissionsList;

namespace Evolution.GameModel.Instances {
	/// <summary>
	/// Progress is the pair (MissionIndex, IterNum): which task of the chain is active and how many
	/// iterations of it are done; both are saved by Write and restored by Read.
	/// </summary>
	public class Mission : System.IDisposable {
		#region Fields
		/// <summary>
		/// Holds the FinishBattle subscription; Dispose releases it so a discarded mission stops
		/// receiving battle results.
		/// </summary>
		private CompositeDisposable	_subscriptions;
		private readonly MissionsList.Mission	_data;

		public readonly Instance								Owner;
		/// <summary>
		/// Tasks run strictly in list order, one at a time; only TaskList[MissionIndex] receives
		/// battle results.
		/// </summary>
		public readonly List<ModelInstances.MissionTask>		TaskList	= new List<ModelInstances.MissionTask>();
		#endregion

		#region Init
		internal Mission(Instance owner, MissionsList.Mission data) {
			Owner			= owner;
			_data			= data;

			// Each binding is checked field by field and the first non-null condition decides the
			// task type, so a binding with several conditions yields one task, and a binding with
			// none adds nothing.
			foreach (MissionsList.Mission.ConditionBind data2 in data.Conditions) {
				if (data2.CondKillWeapon != null)
					TaskList.Add(new ModelInstances.WeaponKillTask(this, data2.CondKillWeapon));
				else if (data2.CondWave != null)
					TaskList.Add(new ModelInstances.CompleteWavesTask(this, data2.CondWave));
				else if (data2.CondKillBot != null)
					TaskList.Add(new ModelInstances.KillBotTask(this, data2.CondKillBot));
				else if (data2.CondKillTagBot != null)
					TaskList.Add(new ModelInstances.KillTagBotTask(this, data2.CondKillTagBot));
				else if (data2.CondKillPsyShot != null)
					TaskList.Add(new ModelInstances.KillPsyShotTask(this, data2.CondKillPsyShot));
				else if (data2.CondKillSniperShot != null)
					TaskList.Add(new ModelInstances.KillSniperShotTask(this, data2.CondKillSniperShot));
				else if (data2.CondKillWeaponTag != null)
					TaskList.Add(new ModelInstances.KillWeaponTagTask(this, data2.CondKillWeaponTag));
			}

			IterNum			= 0;
			// With at least one task this is 0; with an empty list it is -1, which makes
			// IsCurrentMissionAvailable false and IsCompleted true from the start.
			MissionIndex	= Mathf.Min(0, MissionCount - 1);

			_subscriptions	= new CompositeDisposable();
			// Must come last so every task already exists when the first battle result arrives.
			_subscriptions.Add(
				CommandsStreams.Main.
					Subscribe<FinishBattle>(OnFinishBattle)
			);
		}

		public void Dispose() {
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
		#endregion

		#region Props
		internal MissionsList.Mission	Data =>
			_data;

		private CompositeDisposable	Subscriptions =>
			_subscriptions;

		public ModelInstances	Instances =>
			Owner.Owner;

		public int IterNum {
			get;
			private set;
		}

		/// <summary>
		/// Zero when there is no current task, i.e. when the chain is finished or empty.
		/// </summary>
		public int	IterCount =>
			CurrentTask == null ? 0 : CurrentTask.IterCount;

		public ModelInstances.MissionTask	CurrentTask =>
			IsCurrentMissionAvailable ? TaskList[MissionIndex] : null;

		public int MissionIndex {
			get;
			private set;
		}

		public int	MissionCount =>
			TaskList.Count;

		public bool	IsCurrentMissionAvailable =>
			MissionIndex >= 0 && MissionIndex < MissionCount;

		/// <summary>
		/// Current task is done and its reward is waiting; stays true until TakeMissionReward
		/// advances the index.
		/// </summary>
		public bool	IsMissionCompleted =>
			IsCurrentMissionAvailable && IterNum >= IterCount;

		/// <summary>
		/// True once MissionIndex has moved past the last task, or when the index is out of range
		/// for any other reason, such as a loaded index.
		/// </summary>
		public bool	IsCompleted =>
			!IsCurrentMissionAvailable;

		/// <summary>
		/// Integer interpolation from MinCount toward MaxCount by task position, e.g. Min 10, Max
		/// 50, 4 tasks, index 2: 10 + 40*2/4 = 30. Index 0 gives MinCount, and the last index gives
		/// 40, so MaxCount itself is only reached at an index equal to MissionCount.
		/// </summary>
		public Tuple<ServerData.Item, int>	MissionReward =>
			Tuple.Create(
				_data.Reward,
				MissionCount <= 0
					? _data.MinCount
					: _data.MinCount + (_data.MaxCount - _data.MinCount) * MissionIndex / MissionCount
			);
		#endregion

		#region Public
		/// <summary>
		/// Adds count iterations to the current task, clamped to its IterCount so extra kills are
		/// dropped; e.g. IterCount 5, IterNum 3, count 4 gives 5 and raises MissionCompleted.
		/// Ignored once the task is done, the chain is finished or count is zero or negative, so
		/// the event fires once per task.
		/// </summary>
		public void CompleteIteration(int count = 1) {
			if (IsCompleted || IsMissionCompleted || count <= 0)
				return;

			IterNum			= Mathf.Min(IterNum + count, IterCount);
			if (IterNum >= IterCount)
				CommandsStreams.Main.
					OnNext(new ModelInstancesEvent(this, ModelInstancesEvent.EventTypeE.MissionCompleted));
		}

		/// <summary>
		/// Only acts while the current task is complete and unrewarded.
		/// </summary>
		public void TakeMissionReward() {
			if (IsCompleted || !IsMissionCompleted)
				return;

			if (MissionReward != null) {
				// The reward is read before MissionIndex is incremented below; advancing first
				// would grant the next task's larger amount.
				ModelGame.I.Warehouse.AddItem(MissionReward.Item1, MissionReward.Item2);
				int itemCount	= ModelGame.I.Warehouse.GetItemCount(MissionReward.Item1, MissionReward.Item2);
				int totalCount	= ModelGame.I.Warehouse.GetTotalCount(MissionReward.Item1, MissionReward.Item2);
				GUIController.I.ShowItemPopup(MissionReward.Item1, itemCount, totalCount, false, null, false);
			}

			// Resetting IterNum before moving on gives the next task a fresh count.
			IterNum			= 0;
			MissionIndex++;

			CommandsStreams.Main.
				OnNext(new ModelInstancesEvent(this, ModelInstancesEvent.EventTypeE.MissionRewardTaken));
		}

		public void Write(JsonSaver save) {
			save.Add("iterNum",			IterNum);
			save.Add("missionIndex",	MissionIndex);
		}

		/// <summary>
		/// Values are taken as stored with no range check; an index outside the task list leaves
		/// the chain counted as completed.
		/// </summary>
		public void Read(Dictionary<string, object> json) {
			IterNum			= JsonUtils.JsonGetInt("iterNum", json);
			MissionIndex	= JsonUtils.JsonGetInt("missionIndex", json);
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Test battles are ignored, and so are battles of other instances, since all missions
		/// share one stream.
		/// </summary>
		private void OnFinishBattle(FinishBattle msg) {
			if (msg.IsTestBattle)
				return;

			if (msg.AdvInstance == Owner)
				CurrentTask?.OnFinishBattle(msg);
		}
		#endregion
	}
}

/// <summary>
/// Owns every Instance keyed by id; the set always mirrors ModelGame.I.ServerData.Instances after
/// Invalidate.
/// </summary>
public class ModelInstances {
	#region Fields
	private CompositeDisposable	_subscriptions;

	public readonly Dictionary<int, Evolution.GameModel.Instances.Instance>
		Instances						= new Dictionary<int, Evolution.GameModel.Instances.Instance>();
	#endregion

#region Init
	public ModelInstances() {
		// Builds the instances before the subscription container exists; nothing in Invalidate
		// uses _subscriptions.
		Invalidate();
		_subscriptions				= new CompositeDisposable();
	}

	public void Dispose() {
		Clean();
		Utils.DisposeAndSetNull(ref _subscriptions);
	}
#endregion

#region Public
	public void Update(float deltaTime) {
		foreach (var item in Instances)
			item.Value.Update(deltaTime);
	}

	/// <summary>
	/// Disposes every instance before dropping it so their missions release their stream
	/// subscriptions.
	/// </summary>
	public void Clean() {
		foreach (var item in Instances)
			item.Value.Dispose();

		Instances.Clear();
	}

	/// <summary>
	/// Discards all current instances together with their progress and creates fresh ones from
	/// server data; Read must run afterwards to restore saved state.
	/// </summary>
	public void Invalidate() {
		Clean();

		foreach (var item in ModelGame.I.ServerData.Instances)
			Instances.Add(item.Key, new Evolution.GameModel.Instances.Instance(this, item.Value));
	}

	public void Reset() {
		Invalidate();
	}

	/// <summary>
	/// Returns null for an unknown id instead of throwing.
	/// </summary>
	public Evolution.GameModel.Instances.Instance GetInstance(int id) {
		Instances.TryGetValue(id, out Evolution.GameModel.Instances.Instance data);
		return data;
	}

	/// <summary>
	/// Each list element stores the key under "id" next to the instance's own data, so Read can
	/// match it back.
	/// </summary>
	public void Write(JsonSaver save) {
		JsonSaver listSave				= save.AddList("instances");
		foreach (var item in Instances) {
			var curSave					= listSave.AddListElement();
			curSave.Add("id", item.Key);
			item.Value.Write(curSave);
		}
	}

	/// <summary>
	/// Each list element must be a Dictionary&lt;string, object&gt;, because the foreach cast
	/// throws otherwise. A missing "id" becomes -1, and elements whose id has no instance are
	/// skipped, so saves made with other server data load partially.
	/// </summary>
	public void Read(Dictionary<string, object> json) {
		if (json == null) return;

		List<object> list				= JsonUtils.GetList(json, "instances");
		if (list == null)
			return;

		foreach (Dictionary<string, object> obj in list) {
			int id						= JsonUtils.JsonGetInt("id", obj, -1);
			var inst					= GetInstance(id);
			inst?.Read(obj);
		}
	}

	/// <summary>
	/// Base of every mission task; subclasses supply the target count and turn a FinishBattle
	/// message into CompleteIteration calls on the owning Mission.
	/// </summary>
	public abstract class MissionTask {
		#region Fields
		public readonly Evolution.GameModel.Instances.Mission	Owner;
		public readonly MissionType		Type;
		#endregion

		#region Init
		public MissionTask(Evolution.GameModel.Instances.Mission owner, MissionType type) {
			Owner					= owner;
			Type					= type;
		}
		#endregion

		#region Props
		/// <summary>
		/// Recomputed on every read through GetCurIterCount.
		/// </summary>
		public int	IterCount =>
			GetCurIterCount();
		#endregion

		#region Helpers
		protected abstract int GetCurIterCount();
		#endregion

		public abstract void OnFinishBattle(FinishBattle msg);
	}


	public class WeaponKillTask : MissionTask {
		#region Fields
		private readonly MissionsList.Mission.ConditionBind.ConditionKillWeapon	_data;
		#endregion

		#region Init
		internal WeaponKillTask(Evolution.GameModel.Instances.Mission owner, MissionsList.Mission.ConditionBind.ConditionKillWeapon data) :
			base(owner, MissionType.WeaponKill)
		{
			_data		= data;
		}
		#endregion

		protected override int GetCurIterCount() {
			return _data.Count;
		}

		/// <summary>
		/// Adds the kills of each weapon whose Id matches the configured item; the Mission clamps
		/// the total to the target.
		/// </summary>
		public override void OnFinishBattle(FinishBattle msg) {
			if (msg.IsTestBattle)
				return;

			if (_data.Item == null)
				return;

			foreach (KeyValuePair<ServerData.Item, int> pair in msg.WeaponsKilled) {
				if (_data.Item.Id == pair.Key.Id)
					Owner.CompleteIteration(pair.Value);
			}
		}

		public string WeaponName {
			get {
				// Empty string when the condition has no item.
				return _data.Item == null ? string.Empty: _data.Item.Title;
			}
		}
	}

	public class CompleteWavesTask : MissionTask {
		#region Fields
		private readonly MissionsList.Mission.ConditionBind.ConditionWave	_data;
		#endregion

		#region Init
		internal CompleteWavesTask(Evolution.GameModel.Instances.Mission owner, MissionsList.Mission.ConditionBind.ConditionWave data) :
			base(owner, MissionType.CompleteWaves)
		{
			_data		= data;
		}
		#endregion

		/// <summary>
		/// A single qualifying battle completes the task.
		/// </summary>
		protected override int GetCurIterCount() {
			return 1;
		}

		public override void OnFinishBattle(FinishBattle msg) {
			if (msg.IsTestBattle)
				return;

			// e.g. Count 5: a battle with 6 waves done completes it, while one with 4 does not.
			if (msg.WavesDone >= _data.Count)
				Owner.CompleteIteration();
		}

		public int WaveCount {
			get {
				return _data.Count;
			}
		}
	}

	public class KillBotTask : MissionTask {
		#region Fields
		private readonly MissionsList.Mission.ConditionBind.ConditionKillBot	_data;
		#endregion

		#region Init
		internal KillBotTask(Evolution.GameModel.Instances.Mission owner, MissionsList.Mission.ConditionBind.ConditionKillBot data) :
			base(owner, MissionType.KillBot)
		{
			_data		= data;
		}
		#endregion

		protected override int GetCurIterCount() {
			return _data.Count;
		}

		public override void OnFinishBattle(FinishBattle msg) {
			if (msg.IsTestBattle)
				return;

			if (_data.Bot == null)
				return;

			// With SnipeShot set, only kills made by sniper shots count toward the bot.
			var killedEnemies			= _data.SnipeShot ? msg.KilledEnemiesBySniperShot : msg.KilledEnemies;

			foreach (KeyValuePair<ServerData.Unit, int> pair in killedEnemies) {
				if (_data.Bot.Id == pair.Key.Id)
					Owner.CompleteIteration(pair.Value);
			}
		}

		public string BotName {
			get {
				return _data.Bot == null ? string.Empty: _data.Bot.Title;
			}
		}
	}

	public class KillTagBotTask : MissionTask {
		#region Fields
		private readonly MissionsList.Mission.ConditionBind.ConditionKillTagBot	_data;
		#endregion

		#region Init
		internal KillTagBotTask(Evolution.GameModel.Instances.Mission owner, MissionsList.Mission.ConditionBind.ConditionKillTagBot data) :
			base(owner, MissionType.KillTagBot)
		{
			_data		= data;
		}
		#endregion

		protected override int GetCurIterCount() {
			return _data.Count;
		}

		public override void OnFinishBattle(FinishBattle msg) {
			if (msg.IsTestBattle)
				return;

			// Same sniper-shot switch as KillBotTask, but any killed unit in the tag's category
			// counts.
			var killedEnemies			= _data.SnipeShot ? msg.KilledEnemiesBySniperShot : msg.KilledEnemies;

			foreach (KeyValuePair<ServerData.Unit, int> pair in killedEnemies) {
				if (pair.Key.IsInCategory(_data.Tag))
					Owner.CompleteIteration(pair.Value);
			}
		}

		public string TagName {
			get {
				return _data.Tag == null ? string.Empty: _data.Tag.Title;
			}
		}
	}

	public class KillPsyShotTask : MissionTask {
		#region Fields
		private readonly MissionsList.Mission.ConditionBind.ConditionKillPsyShot	_data;
		#endregion

		#region Init
		internal KillPsyShotTask(Evolution.GameModel.Instances.Mission owner, MissionsList.Mission.ConditionBind.ConditionKillPsyShot data) :
			base(owner, MissionType.KillPsyShot)
		{
			_data		= data;
		}
		#endregion

		protected override int GetCurIterCount() {
			return _data.Count;
		}

		public override void OnFinishBattle(FinishBattle msg) {
			if (msg.IsTestBattle)
				return;

			// Counts every psy-shot kill of the battle regardless of target; zero kills is a no-op
			// because CompleteIteration ignores counts of zero or less.
			Owner.CompleteIteration(msg.NumKillsPsyShot);
		}
	}

	public class KillSniperShotTask : MissionTask {
		#region Fields
		private readonly MissionsList.Mission.ConditionBind.ConditionKillSniperShot	_data;
		#endregion

		#region Init
		internal KillSniperShotTask(Evolution.GameModel.Instances.Mission owner, MissionsList.Mission.ConditionBind.ConditionKillSniperShot data) :
			base(owner, MissionType.KillSniperShot)
		{
			_data		= data;
		}
		#endregion

		protected override int GetCurIterCount() {
			return _data.Count;
		}

		public override void OnFinishBattle(FinishBattle msg) {
			if (msg.IsTestBattle)
				return;

			// Same as the psy-shot task, using the battle's sniper-shot kill total.
			Owner.CompleteIteration(msg.NumKillsSniperShot);
		}
	}

	public class KillWeaponTagTask : MissionTask {
		#region Fields
		private readonly MissionsList.Mission.ConditionBind.ConditionKillWeaponTag	_data;
		#endregion

		#region Init
		internal KillWeaponTagTask(Evolution.GameModel.Instances.Mission owner, MissionsList.Mission.ConditionBind.ConditionKillWeaponTag data) :
			base(owner, MissionType.WeaponKillTag)
		{
			_data		= data;
		}
		#endregion

		protected override int GetCurIterCount() {
			return _data.Count;
		}

		public override void OnFinishBattle(FinishBattle msg) {
			if (msg.IsTestBattle)
				return;
			// Maps the condition tag's integer value to a weapon type by position: 0 None, 1
			// Pistol, 2 MachineGun, 3 Shotgun, 4 Heavygun. A tag value outside 0..4 throws
			// IndexOutOfRangeException.
			WeaponE[]	tags	= {WeaponE.None, WeaponE.Pistol, WeaponE.MachineGun, WeaponE.Shotgun, WeaponE.Heavygun};
			foreach (KeyValuePair<ServerData.Item, int> pair in msg.WeaponsKilled) {
				if (pair.Key.GetWeaponType() == tags[(int) _data.Tag])
					Owner.CompleteIteration(pair.Value);
			}
		}

		public string TagName {
			get {
				// The enum member name of the tag, not a localized title.
				return _data.Tag.ToString();
			}
		}
	}

	public enum MissionType {
		CompleteWaves,
		WeaponKill,
		KillBot,
		KillTagBot,
		KillPsyShot,
		KillSniperShot,
		WeaponKillTag,

		/// <summary>
		/// Follows the seven task types; no task constructor uses it.
		/// </summary>
		End
	}
#endregion
}

/// <summary>
/// Command pushed on CommandsStreams.Main; Mission raises it with MissionCompleted and
/// MissionRewardTaken.
/// </summary>
public class ModelInstancesEvent : Evolution.Protocols.Command {
#region Fields
	public readonly Evolution.GameModel.Instances.Instance	Instance;
	public readonly Evolution.GameModel.Instances.Mission			Chain;
	public readonly EventTypeE				EventType;
#endregion

#region Init
	/// <summary>
	/// Leaves Chain null, so listeners must check it before use.
	/// </summary>
	public ModelInstancesEvent(Evolution.GameModel.Instances.Instance instance, EventTypeE eventType) {
		Instance					= instance;
		EventType					= eventType;
	}

	public ModelInstancesEvent(Evolution.GameModel.Instances.Mission chain, EventTypeE eventType) {
		// The instance is taken from the mission, so both fields are always set by this overload.
		Instance					= chain.Owner;
		Chain						= chain;
		EventType					= eventType;
	}
#endregion

	public enum EventTypeE {
		InstAttack,
		InstCooldownEnd,
		MissionCompleted,
		MissionRewardTaken
	}
}



namespace Assets.Plugins.GameModel {
#region Literals
	/// <summary>
	/// Event names as strings; consumers match the string value, which differs from the constant
	/// name for BattleHealPlayers and UnitThrowGrenade.
	/// </summary>
	internal class LiteralsEvent {
		internal const string Die							= "Die";
		internal const string QuickShot						= "QuickShot";
		internal const string DoQuickShot					= "DoQuickShot";
		internal const string MoveTo						= "MoveTo";
		internal const string StrongDamage					= "StrongDamage";
		internal const string Pause							= "Pause";
		internal const string Unpause						= "Unpause";
		internal const string Start							= "Start";
		internal const string BattleWin						= "BattleWin";
		internal const string BattleDefeated				= "BattleDefeated";
		internal const string BattleHealPlayers				= "HealPlayers";
		internal const string SecondAbilityFreezeShot		= "SecondAbilityFreezeShot";
		internal const string SecondAbilityGrenade			= "SecondAbilityGrenade";
		internal const string EnableWings					= "EnableWings";//Включить разворот пользователя крыльями врагов
		internal const string UnitThrowGrenade				= "ThrowGrenade";
		internal const string AllyForceReloadAmmo			= "AllyForceReloadAmmo";
		internal const string DoReload						= "DoReload";
		internal const string FullReloadAmmo				= "FullReloadAmmo";
		internal const string StopReload					= "StopReload";
		internal const string BreakReload					= "BreakReload";
		internal const string ShowDialog					= "ShowDialog";
		
		internal const string WaitMore						= "WaitMore";
		internal const string DoWaitAimRestore				= "DoWaitAimRestore";
		internal const string SniperModeBreak				= "SniperModeBreak";
		internal const string DoAutomaticSniperShot			= "DoAutomaticSniperShot";

		internal const string GotoAutomaticSniperShotsMode	= "GotoAutomaticSniperShotsMode";
		internal const string BeginSniperShotMode			= "BeginSniperShotMode";
		internal const string DoSniperShot					= "DoSniperShot";
		internal const string BreakSniperShotMode			= "BreakSniperShotMode";
		
		internal const string HeadshotDamage				= "HeadshotDamage";

		internal const string UnderFire						= "UnderFire";
		internal const string BotSniperShotMode				= "BotSniperShotMode";
		internal const string ThreatThenMove				= "ThreatThenMove";
		internal const string PsyShot						= "PsyShot";
		internal const string BreakFullReload				= "BreakFullReload";
		internal const string Summon						= "Summon";
		internal const string SuperShot						= "SuperShot";
		internal const string Await							= "Await";		
		
		
	}

	/// <summary>
	/// Names of FSM variables; RanoutRandomWait stores "RunoutRandomWait", so lookups must use the
	/// constant rather than retype the name.
	/// </summary>
	internal static class LiteralsFsmVar {
		internal const string Id							= "Id";
		internal const string OpponentId					= "OpponentId";
	
		internal const string ReloadTime					= "ReloadTime"; // define a time of reloading by shot for Unit class in fsm
		internal const string ReloadStartTime				= "ReloadStartTime";
		internal const string FullReloadTime				= "FullReloadTime"; // define a time of reloading ammos for Unit class in fsm
		
		internal const string FullReloadTimeStartValue		= "FullReloadTimeStartValue"; // Максимальное время в секундах перезаряжания патронного бокса

		internal const string WaitAimRestoreTime			= "WaitAimRestoreTime";

		internal const string TimeK							= "TimeK";
		internal const string PauseWait						= "PauseWait";
		
		internal const string DoShot						= "DoShot"; // shot 
		internal const string DoFullReload					= "DoFullReload"; //reload after ammos zero
		internal const string MoveToTime					= "MoveToTime"; // time before change a pose with attack poses to move pose
		internal const string SlowFullReload				= "SlowFullReload"; // distinguish a full reload on attack pose and fullreload on move pose

		internal const string AimTime						= "AimTime"; // how much time a target should be not changed
		internal const string AimCurrentTime				= "AimCurrentTime"; // use for handle a sheking
		internal const string AttackType					= "AttackType"; // use like offset for uSend_AttackColomn
		
		internal const string DieTime						= "DieTime"; // время действий после отсчета "смерти"

		internal const string InitWaitTime					= "InitWaitTime";

		internal const string StartRandomWait				= "StartRandomWait";
		internal const string RanoutRandomWait				= "RunoutRandomWait";
		
		internal const string AmmonByPlayer					= "AmmonByPlayer";

		internal const string ThrowGrenadeTime				= "ThrowGrenadeTime";
		
		internal const string StrongDamageTime				= "StrongDamageTime";

		//========================================================================================
		// Use in commands for tracking changes a target
		internal const string IsAllowThrowGrenades				= "IsAllowThrowGrenades";
		internal const string IsCanTakeDamage					= "IsCanTakeDamage";
		
		//========================================================================================
		// Sniper variable
		internal const string SniperPrepareTime					= "SniperPrepareTime";
		internal const string SniperBullets						= "SniperBullets";
		internal const string SniperModeTime					= "SniperModeTime";
		internal const string SniperAngle						= "SniperAngle";
		internal const string HeadshotDamageTime				= "HeadshotDamageTime";
		
		//========================================================================================
		// send to opponents, that I'm die.
		
		internal const string SendUnitDie						= "SendUnitDie";
		/// <summary>
		/// A static field rather than a const, so it is read at run time instead of being inlined
		/// at compile time.
		/// </summary>
		public static string InHeadShotDamage					= "InHeadShotDamage";
	}
#endregion
}
namespace Evolution.GameModel.LocationExplorer {
	/// <summary>
	/// An exploration point on a location: hidden while living unit groups guard its icon zone,
	/// then opened after an exploration timer, revealing its zone masks.
	/// </summary>
	public class ExpPoint {
	#region Fields
		public readonly LocationExplorer	Owner;
		public readonly string			CoordName;
		public readonly Tuple<int, int>	Coord;
		public readonly string			ZoneNames;
		public readonly int				SquadRadius;
		public readonly ServerData.ExplorationPoint.DirectionE Direction;
		public readonly List<Assets.Plugins.TiledLocation.MaskData>	ZonesMasks		= new List<Assets.Plugins.TiledLocation.MaskData>();
	#endregion
	
	#region Init
		public ExpPoint(LocationExplorer owner, ServerData.ExplorationPoint data) {
			// A null mask, meaning the icon zone is not found, leaves Coord null.
			var maskData				= owner.Location.GetZoneMaskByName(data.IconZoneName);
			Owner						= owner;

			// -1 marks that no exploration timer is running.
			this.ExpTime				= -1;
			this.Direction				= data.Direction;

			this.CoordName				= data.IconZoneName;
			this.Coord					= maskData == null ? null : maskData.GetRandomTile();
			this.ZoneNames				= data.OpenZones;
			// Owner is assigned above because SetZones and CheckUnitsCondition both read
			// Owner.Location.
			SetZones(data.OpenZones);
			this.SquadRadius			= data.SquadRadius;
			
			this.IsVisible				= CheckUnitsCondition();
			this.IsOpen					= false;
		}

		public override string ToString() {
			return $"[CoordName: {CoordName}, ZoneNames: {ZoneNames}, IsVisible: {IsVisible}, IsOpen: {IsOpen}, Coord: {Coord}]";
		}

		private void SetZones(string zonesName) {
			// Expects a comma-separated list, e.g. "A, B,,C" gives A, B and C after trimming;
			// names with no matching zone mask are dropped. A null string throws on Split.
			var strings					= zonesName.Split(new[] {','}, System.StringSplitOptions.RemoveEmptyEntries);
			
			for (int i = 0; i < strings.Length; i++) {
				var zoneMask			= Owner.Location.GetZoneMaskByName(strings[i].Trim());
				if (zoneMask != null)
					ZonesMasks.Add(zoneMask);
			}
		}

		/// <summary>
		/// True when no living unit group lists this point's icon zone among its open zones; one
		/// such group keeps the point hidden.
		/// </summary>
		private bool CheckUnitsCondition() {
			foreach (ModelLocation.UnitGroupData unitGroup in Owner.Location.UnitGroups) {
				if (!unitGroup.IsDead && unitGroup.OpenZones.Length > 0
					&& System.Array.FindIndex(unitGroup.OpenZones, item => item == CoordName) != -1) {
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Re-evaluates visibility after a death, so the point appears once the last guarding group
		/// is dead.
		/// </summary>
		internal void OnUnitDead(List<ModelLocation.UnitGroupData> units) {
			if (!IsVisible && CheckUnitsCondition())
				Show();
		}
	#endregion

	#region Methods
		public void Update(float deltaTime) {
			// The timer runs only between ExpStart and Open. With TotalExpTime at 0, the first
			// Update after ExpStart opens the point, e.g. 0 + 0.016 >= 0.
			if (ExpTime >= 0) {
				ExpTime				+= deltaTime;
				if (ExpTime >= TotalExpTime) {
					ExpTime			= -1;
					Open();
				}
			}
		}
	
		public bool ContainsCoord(Tuple<int, int> coord) {
			foreach (var maskData in ZonesMasks) {
				if (maskData.ContainsCoord(coord))
					return true;
			}
			
			return false;
		}

		/// <summary>
		/// Raises ExpPointVisible at most once.
		/// </summary>
		private void Show() {
			if (IsVisible)
				return;
			
			IsVisible					= true;

			CommandsStreams.Main.
				OnNext(new Evolution.Protocols.Locations.LocationExplorerEvent(
					Owner, Evolution.Protocols.Locations.LocationExplorerEvent.EventTypeE.ExpPointVisible, this
				));
		}

		public bool IsVisible {
			get;
			private set;
		}
		
		/// <summary>
		/// Can also be called directly without the timer; it becomes the owner's current point and
		/// raises ExpPointOpen once.
		/// </summary>
		public void Open() {
			if (IsOpen)
				return;

			IsOpen						= true;
			ExpTime						= -1;
			
			Owner.CurrentExpPoint		= this;

			CommandsStreams.Main.
				OnNext(new Evolution.Protocols.Locations.LocationExplorerEvent(
					Owner, Evolution.Protocols.Locations.LocationExplorerEvent.EventTypeE.ExpPointOpen, this
				));
		}

		public void ExpStart() {
			// Starts the timer only if the point is visible or the explorer has unlocked all
			// points, it is not yet open and no timer is already running.
			if ((!IsVisible && !Owner.UnlockedExpPoints) || IsOpen || ExpTime >= 0)
				return;
			
			ExpTime						= 0;
		}

		public bool IsOpen {
			get;
			private set;
		}
	#endregion

	#region Props
		public float ExpTime {
			get;
			private set;
		}

		// time for opening secret room
		public float TotalExpTime {
			get {
				return 0f;
			}
		}
	#endregion

	#region Save & Load
		/// <summary>
		/// Only the open flag is saved; visibility is recomputed from unit groups on construction,
		/// and a running timer is lost.
		/// </summary>
		public static void Write(Assets.Plugins.Common.JsonSaver save, ExpPoint model) {
			save.Add("open",			model.IsOpen);
		}

		/// <summary>
		/// Sets IsOpen directly, without raising ExpPointOpen or changing the owner's
		/// CurrentExpPoint.
		/// </summary>
		public static void Read(Dictionary<string, object> json, ExpPoint model) {
			bool open					= JsonUtils.JsonGetBool("open", json);
			model.IsOpen				= open;
		}
	#endregion
	}
}
