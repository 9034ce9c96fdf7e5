/*
 * Tracks a state for every goal in ModelGame.I.ServerData.Goals and marks goals finished when game
 * messages on CommandsStreams.Main satisfy their conditions. The constructor publishes itself as
 * the static instance, fills the state table with NotStatred for each goal, then subscribes one
 * handler per message type. Each handler collects the goals whose Condition has one exact runtime
 * type, compares the message or current game model against that condition, and calls FinishGoal.
 * StartGoal, FinishGoal and SetState change the table and bump a modification time, which tells
 * GetActiveGoals to rebuild its cached list of in-progress goals. Dispose drops every subscription
 * and clears the static instance.
 */
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using ServerData;
using System;
using System.Collections.Generic;
using UnityEngine;
using Yarx;

public class GoalsController : IDisposable
{
	private CompositeDisposable _subscriptions;

	public GoalsController()
	{
		// The instance is published before loading, and a later construction replaces it.
		GoalsController.I = this;
		// The state table is filled before any handler is registered, so handlers calling
		// FinishGoal find every server goal id in it.
		this.LoadGoals();
		this._subscriptions = new CompositeDisposable();
		this._subscriptions.Add(CommandsStreams.Main.Subscribe<PlayerLevelChanged>(new Action<PlayerLevelChanged>(this.OnPlayerLevelChanged)));
		this._subscriptions.Add(CommandsStreams.Main.Subscribe<BuildingPolygonEvent>(new Action<BuildingPolygonEvent>(this.OnBuildingPolygonEvent)));
		this._subscriptions.Add(CommandsStreams.Main.Subscribe<LocationModelChanged>(new Action<LocationModelChanged>(this.OnLocationModelChanged)));
		this._subscriptions.Add(CommandsStreams.Main.Subscribe<HackTerraformFromSaveGame>(new Action<HackTerraformFromSaveGame>(this.OnHackTerraformFromSaveGame)));
		this._subscriptions.Add(CommandsStreams.Main.Subscribe<LocationBuildingEvent>(new Action<LocationBuildingEvent>(this.OnLocationBuildingEvent)));
		this._subscriptions.Add(CommandsStreams.Main.Subscribe<ItemPutOn>(new Action<ItemPutOn>(this.OnItemPutOn)));
		this._subscriptions.Add(CommandsStreams.Main.Subscribe<LocationAnomalyEvent>(new Action<LocationAnomalyEvent>(this.OnLocationAnomalyEvent)));
		this._subscriptions.Add(CommandsStreams.Main.Subscribe<BuildingWorkshopEvent>(new Action<BuildingWorkshopEvent>(this.OnBuildingWorkshopEvent)));
		this._subscriptions.Add(CommandsStreams.Main.Subscribe<StartBattle>(new Action<StartBattle>(this.OnStartBattle)));
		this._subscriptions.Add(CommandsStreams.Main.Subscribe<BotDeadScenarioEnd>(new Action<BotDeadScenarioEnd>(this.OnBotDeadScenarioEnd)));
		this._subscriptions.Add(CommandsStreams.Main.Subscribe<LocationExplorerEvent>(new Action<LocationExplorerEvent>(this.OnLocationExplorerEvent)));
		this._subscriptions.Add(CommandsStreams.Main.Subscribe<GUIFinishSwitch>(new Action<GUIFinishSwitch>(this.OnGUIFinishSwitch)));
		this._subscriptions.Add(CommandsStreams.Main.Subscribe<ModelTechTreeEvent>(new Action<ModelTechTreeEvent>(this.OnModelTechTreeEvent)));
		this._subscriptions.Add(CommandsStreams.Main.Subscribe<UniqueItemEvent>(new Action<UniqueItemEvent>(this.OnUniqueItemEvent)));
	}

	/// <summary>
	/// Set by the constructor and reset to null by Dispose.
	/// </summary>
	public static GoalsController I { get; private set; }

	private void OnUniqueItemEvent(UniqueItemEvent msg)
	{
		if (msg.EventType == UniqueItemEvent.EventTypeE.Added)
		{
			// All server goals with this condition type are scanned, not only active ones, so a
			// goal can finish here without ever having been started.
			List<Goal> goalByConditionType = this.GetGoalByConditionType(typeof(Goal.DropTake));
			for (int i = 0; i < goalByConditionType.Count; i++)
			{
				Goal.DropTake dropTake = goalByConditionType[i].Condition as Goal.DropTake;
				// Every goal naming the added item's id finishes, so several goals can complete
				// from one event.
				if (dropTake.Item.Id == msg.Item.Item.Id)
				{
					this.FinishGoal(goalByConditionType[i]);
				}
			}
		}
	}

	public void Dispose()
	{
		Utils.DisposeAndSetNull<CompositeDisposable>(ref this._subscriptions);
		GoalsController.I = null;
	}

	private void OnModelTechTreeEvent(ModelTechTreeEvent msg)
	{
		// The two event types are checked independently: ConditionsCompleted finishes
		// TechAvaliable goals and TechCompleted finishes TechLearned goals for the same tech id.
		if (msg.EventType == ModelTechTreeEvent.EventTypeE.ConditionsCompleted)
		{
			List<Goal> goalByConditionType = this.GetGoalByConditionType(typeof(Goal.TechAvaliable));
			for (int i = 0; i < goalByConditionType.Count; i++)
			{
				Goal.TechAvaliable techAvaliable = goalByConditionType[i].Condition as Goal.TechAvaliable;
				if (techAvaliable.Technology.Id == msg.Tech.Id)
				{
					this.FinishGoal(goalByConditionType[i]);
				}
			}
		}
		if (msg.EventType == ModelTechTreeEvent.EventTypeE.TechCompleted)
		{
			List<Goal> goalByConditionType2 = this.GetGoalByConditionType(typeof(Goal.TechLearned));
			for (int j = 0; j < goalByConditionType2.Count; j++)
			{
				Goal.TechLearned techLearned = goalByConditionType2[j].Condition as Goal.TechLearned;
				if (techLearned.Technology.Id == msg.Tech.Id)
				{
					this.FinishGoal(goalByConditionType2[j]);
				}
			}
		}
	}

	private void OnGUIFinishSwitch(GUIFinishSwitch msg)
	{
		// The GUI is read when the switch finishes; on the main map every FirstEnterOnMap goal
		// finishes with no further check.
		if (GUIController.I.CurrentGUI == GUIType.MainMap)
		{
			List<Goal> goalByConditionType = this.GetGoalByConditionType(typeof(Goal.FirstEnterOnMap));
			this.FinishGoal(goalByConditionType);
			return;
		}
		if (GUIController.I.CurrentGUI == GUIType.Location)
		{
			List<Goal> goalByConditionType2 = this.GetGoalByConditionType(typeof(Goal.LocationOpenedFirstTime));
			for (int i = 0; i < goalByConditionType2.Count; i++)
			{
				Goal.LocationOpenedFirstTime locationOpenedFirstTime = goalByConditionType2[i].Condition as Goal.LocationOpenedFirstTime;
				// Matched against the game's current location, not against anything carried by the
				// message.
				if (locationOpenedFirstTime.Location.Id == ModelGame.I.CurrentLocation.PersistId)
				{
					this.FinishGoal(goalByConditionType2[i]);
				}
			}
		}
	}

	private void OnLocationExplorerEvent(LocationExplorerEvent msg)
	{
		if (msg.EventType == LocationExplorerEvent.EventTypeE.ExpPointOpen)
		{
			List<Goal> goalByConditionType = this.GetGoalByConditionType(typeof(Goal.OpenZoneOnLocation));
			for (int i = 0; i < goalByConditionType.Count; i++)
			{
				Goal.OpenZoneOnLocation openZoneOnLocation = goalByConditionType[i].Condition as Goal.OpenZoneOnLocation;
				// Both the explored point's coordinate name and the explorer's location id must
				// match the condition.
				if (openZoneOnLocation.ZoneName == msg.ExpPoint.CoordName && openZoneOnLocation.Location.Id == msg.Explorer.Location.PersistId)
				{
					this.FinishGoal(goalByConditionType[i]);
				}
			}
		}
	}

	private void OnBotDeadScenarioEnd(BotDeadScenarioEnd msg)
	{
		List<Goal> goalByConditionType = this.GetGoalByConditionType(typeof(Goal.LiveEnemiesOnLocationCount));
		for (int i = 0; i < goalByConditionType.Count; i++)
		{
			Goal.LiveEnemiesOnLocationCount liveEnemiesOnLocationCount = goalByConditionType[i].Condition as Goal.LiveEnemiesOnLocationCount;
			// Finishes once the location's remaining count is at most the goal's Count: with Count
			// 2, LeaveCount 1 finishes the goal and LeaveCount 3 does not.
			if (liveEnemiesOnLocationCount.Location.Id == ModelGame.I.CurrentLocation.PersistId && liveEnemiesOnLocationCount.Count >= ModelGame.I.CurrentLocation.LeaveCount)
			{
				this.FinishGoal(goalByConditionType[i]);
			}
		}
	}

	private void OnStartBattle(StartBattle msg)
	{
		List<Goal> goalByConditionType = this.GetGoalByConditionType(typeof(Goal.StartFight));
		this.FinishGoal(goalByConditionType);
	}

	private void OnPlayerLevelChanged(PlayerLevelChanged msg)
	{
		List<Goal> goalByConditionType = this.GetGoalByConditionType(typeof(Goal.UserLevel));
		for (int i = 0; i < goalByConditionType.Count; i++)
		{
			Goal.UserLevel userLevel = goalByConditionType[i].Condition as Goal.UserLevel;
			// Uses >= so a jump from level 3 to 6 finishes the level 4, 5 and 6 goals in one
			// message.
			if (msg.NewLevel >= userLevel.Level)
			{
				this.FinishGoal(goalByConditionType[i]);
			}
		}
	}

	private void OnBuildingPolygonEvent(BuildingPolygonEvent msg)
	{
		if (msg.EventType == BuildingPolygonEvent.EventTypeE.UnitTake)
		{
			List<Goal> goalByConditionType = this.GetGoalByConditionType(typeof(Goal.AllyRankUp));
			// Any unit taken from the polygon finishes every AllyRankUp goal.
			this.FinishGoal(goalByConditionType);
		}
	}

	/// <summary>
	/// Shared by the terraform model change and the save-game terraform message, so both paths
	/// finish the same goals.
	/// </summary>
	private void OnLocationTerraformed(ModelLocation location)
	{
		List<Goal> goalByConditionType = this.GetGoalByConditionType(typeof(Goal.LocationTerraforming));
		for (int i = 0; i < goalByConditionType.Count; i++)
		{
			Goal.LocationTerraforming locationTerraforming = goalByConditionType[i].Condition as Goal.LocationTerraforming;
			if (locationTerraforming.TargetLocation.Id == location.PersistId)
			{
				this.FinishGoal(goalByConditionType[i]);
			}
		}
	}

	private void OnHackTerraformFromSaveGame(HackTerraformFromSaveGame msg)
	{
		this.OnLocationTerraformed(msg.Location);
	}

	/// <summary>
	/// Internal, so it can be called directly as well as through the subscription.
	/// </summary>
	internal void OnLocationModelChanged(LocationModelChanged msg)
	{
		if (msg.Change == LocationModelChanged.ChangeE.Terraform)
		{
			this.OnLocationTerraformed(msg.Location);
		}
	}

	private void OnLocationBuildingEvent(LocationBuildingEvent msg)
	{
		if (msg.EventType == LocationBuildingEvent.EventE.Constructed)
		{
			List<Goal> goalByConditionType = this.GetGoalByConditionType(typeof(Goal.BuildingComplete));
			for (int i = 0; i < goalByConditionType.Count; i++)
			{
				Goal.BuildingComplete buildingComplete = goalByConditionType[i].Condition as Goal.BuildingComplete;
				if (buildingComplete.Building.Id == msg.Building.PersistId)
				{
					this.FinishGoal(goalByConditionType[i]);
				}
			}
		}
	}

	private void OnItemPutOn(ItemPutOn msg)
	{
		// Fictive puts, missing items and items not actually worn are ignored.
		if (!msg.IsFictivePut && msg.Item != null && msg.Item.IsPuton)
		{
			// Only a non-pistol weapon whose id matches the condition's item finishes a
			// FirstHeavyWeaponPuton goal.
			if (msg.Item.Item.Type == Item.TypeE.Weapon && !msg.Item.Item.IsPistol())
			{
				List<Goal> goalByConditionType = this.GetGoalByConditionType(typeof(Goal.FirstHeavyWeaponPuton));
				for (int i = 0; i < goalByConditionType.Count; i++)
				{
					Goal.FirstHeavyWeaponPuton firstHeavyWeaponPuton = goalByConditionType[i].Condition as Goal.FirstHeavyWeaponPuton;
					if (firstHeavyWeaponPuton.Item.Id == msg.Item.Item.Id)
					{
						this.FinishGoal(goalByConditionType[i]);
					}
				}
			}
			// Reload is checked for null before reading IsCanDoSniperShot.
			if (msg.Item.Item.Type == Item.TypeE.Weapon && msg.Item.Item.IsPistol() && msg.Item.Item.Reload != null && msg.Item.Item.Reload.IsCanDoSniperShot)
			{
				List<Goal> goalByConditionType2 = this.GetGoalByConditionType(typeof(Goal.FirstSniperPistolPuton));
				this.FinishGoal(goalByConditionType2);
			}
			// Armor of level 0 does not count.
			if (msg.Item.Item.Type == Item.TypeE.Armor && msg.Item.Item.Level > 0)
			{
				List<Goal> goalByConditionType3 = this.GetGoalByConditionType(typeof(Goal.FirstArmorPuton));
				this.FinishGoal(goalByConditionType3);
			}
		}
	}

	private void OnLocationAnomalyEvent(LocationAnomalyEvent msg)
	{
		if (msg.EventType == LocationAnomalyEvent.EventTypeE.Collected)
		{
			List<Goal> goalByConditionType = this.GetGoalByConditionType(typeof(Goal.AnomalyCount));
			for (int i = 0; i < goalByConditionType.Count; i++)
			{
				Goal.AnomalyCount anomalyCount = goalByConditionType[i].Condition as Goal.AnomalyCount;
				// Uses equality, so a goal with Count 5 finishes on the collection event that
				// brings the total to exactly 5.
				if (anomalyCount.Count == ModelGame.I.AnomalyTotalCount)
				{
					this.FinishGoal(goalByConditionType[i]);
				}
			}
		}
	}

	private void OnBuildingWorkshopEvent(BuildingWorkshopEvent msg)
	{
		if (msg.EventType == BuildingWorkshopEvent.EventTypeE.ProductTake)
		{
			List<Goal> goalByConditionType = this.GetGoalByConditionType(typeof(Goal.ItemCraftDone));
			// Any taken product finishes every ItemCraftDone goal, whatever was crafted.
			this.FinishGoal(goalByConditionType);
		}
	}

	/// <summary>
	/// Reverts every goal to NotStatred; subscriptions stay as they were.
	/// </summary>
	public void Reset()
	{
		this.LoadGoals();
	}

	private void LoadGoals()
	{
		// A fresh table replaces the old one; Dictionary.Add throws if two server goals share an
		// Id.
		this._goalsStates = new Dictionary<int, GoalsController.GoalState>();
		foreach (KeyValuePair<int, Goal> keyValuePair in ModelGame.I.ServerData.Goals)
		{
			this._goalsStates.Add(keyValuePair.Value.Id, GoalsController.GoalState.NotStatred);
		}
		// With the cache time at zero and the modification time at now, the call below sees the
		// cache as stale and rebuilds it once the real-time clock has moved past zero.
		this._chacheTime = 0f;
		this._modifTime = Time.realtimeSinceStartup;
		this._activeCache = this.GetActiveGoals();
	}

	public void StartGoal(int goalId)
	{
		Utils.LogWarning(new object[] { "StartGoal", goalId });
		// Only a known goal still in NotStatred moves to Progress; repeated or unknown starts are
		// ignored.
		if (this._goalsStates.ContainsKey(goalId) && this._goalsStates[goalId] == GoalsController.GoalState.NotStatred)
		{
			Utils.LogWarning(new object[] { "StartGoal~~~", goalId });
			// Bumping the modification time makes the next GetActiveGoals call rebuild its list.
			this._modifTime = Time.realtimeSinceStartup;
			this._goalsStates[goalId] = GoalsController.GoalState.Progress;
			// Published after the state change, so listeners that query the controller see the
			// goal as active.
			CommandsStreams.Main.OnNext(new GoalsChange(GoalsChange.TypeE.Added, goalId));
		}
	}

	public void StartGoal(Goal goal)
	{
		if (goal != null)
		{
			this.StartGoal(goal.Id);
		}
	}

	public void FinishGoal(int goalId)
	{
		// A goal can finish from NotStatred or Progress; once Finished, further calls do nothing,
		// so Completed is published at most once until the state is reset.
		if (this._goalsStates.ContainsKey(goalId) && this._goalsStates[goalId] != GoalsController.GoalState.Finished)
		{
			this._modifTime = Time.realtimeSinceStartup;
			this._goalsStates[goalId] = GoalsController.GoalState.Finished;
			// If the goal carries a radio dialog, the matching pending radio entry is consumed:
			// its dialog variable is set true and the entry is removed.
			Dialog dialog = ModelGame.I.ServerData.Goals[goalId].Dialog;
			if (dialog != null && dialog.IsRadio)
			{
				DialogsController.ShowDialogData showDialogData = ModelGame.I.Dialogs.RadioDialogs.Find((DialogsController.ShowDialogData x) => x.DialogData.Id == dialog.Id);
				if (showDialogData != null)
				{
					ModelGame.I.Values.Set<bool>(showDialogData.DialogVarName, true);
					ModelGame.I.Dialogs.RadioDialogs.Remove(showDialogData);
				}
			}
			CommandsStreams.Main.OnNext(new GoalsChange(GoalsChange.TypeE.Completed, goalId));
		}
	}

	public void FinishGoal(Goal goal)
	{
		if (goal != null)
		{
			this.FinishGoal(goal.Id);
		}
	}

	/// <summary>
	/// A null list is ignored; each goal goes through the id overload, so already finished goals
	/// are skipped.
	/// </summary>
	public void FinishGoal(List<Goal> goals)
	{
		if (goals != null)
		{
			for (int i = 0; i < goals.Count; i++)
			{
				this.FinishGoal(goals[i].Id);
			}
		}
	}

	public List<Goal> GetActiveGoals()
	{
		// The cache stays valid while it was built no earlier than the last change: built at 12.5
		// after a change at 10.0 it is reused, and a change at 13.0 forces a rebuild; callers
		// share the same list instance.
		if (this._chacheTime >= this._modifTime)
		{
			return this._activeCache;
		}
		// The build time is recorded from the real-time clock, which SetState, StartGoal and
		// FinishGoal also use for the modification time.
		this._chacheTime = Time.realtimeSinceStartup;
		this._activeCache = new List<Goal>();
		foreach (KeyValuePair<int, GoalsController.GoalState> keyValuePair in this._goalsStates)
		{
			if (keyValuePair.Value == GoalsController.GoalState.Progress)
			{
				this._activeCache.Add(ModelGame.I.ServerData.Goals[keyValuePair.Key]);
			}
		}
		return this._activeCache;
	}

	private List<Goal> GetGoalByConditionType(Type type)
	{
		List<Goal> list = new List<Goal>();
		foreach (KeyValuePair<int, Goal> keyValuePair in ModelGame.I.ServerData.Goals)
		{
			// Exact type comparison, so subclasses of the requested condition type are not
			// matched.
			if (keyValuePair.Value.Condition.GetType() == type)
			{
				list.Add(keyValuePair.Value);
			}
		}
		return list;
	}

	/// <summary>
	/// The first goal whose dialog id matches decides the answer; true only when that goal is
	/// Finished, and false when no goal uses the dialog.
	/// </summary>
	public bool IsDialogOutdatedByGoals(Dialog dialog)
	{
		foreach (KeyValuePair<int, Goal> keyValuePair in ModelGame.I.ServerData.Goals)
		{
			if (keyValuePair.Value.Dialog != null && keyValuePair.Value.Dialog.Id == dialog.Id)
			{
				return this._goalsStates[keyValuePair.Value.Id] == GoalsController.GoalState.Finished;
			}
		}
		return false;
	}

	public Dictionary<int, GoalsController.GoalState> GetStates()
	{
		return Utils.Clone<int, GoalsController.GoalState>(this._goalsStates);
	}

	/// <summary>
	/// Accepts any state, including moving back to NotStatred, ignores unknown ids and publishes no
	/// GoalsChange, unlike StartGoal and FinishGoal.
	/// </summary>
	public void SetState(int goalId, GoalsController.GoalState state)
	{
		if (this._goalsStates.ContainsKey(goalId))
		{
			this._goalsStates[goalId] = state;
			this._modifTime = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// Real time at which _activeCache was last rebuilt.
	/// </summary>
	private float _chacheTime;

	/// <summary>
	/// Real time of the last state change, compared with _chacheTime to decide whether the cache is
	/// stale.
	/// </summary>
	private float _modifTime;

	/// <summary>
	/// One entry per server goal id, keyed by Goal.Id.
	/// </summary>
	private Dictionary<int, GoalsController.GoalState> _goalsStates;

	private List<Goal> _activeCache;

	/// <summary>
	/// StartGoal moves NotStatred to Progress, FinishGoal moves either earlier state to Finished,
	/// and SetState may set any value.
	/// </summary>
	public enum GoalState
	{
		NotStatred,
		Progress,
		Finished
	}
}
