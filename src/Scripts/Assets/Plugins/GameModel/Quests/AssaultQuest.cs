/*
 * Runs one assault quest on a location: Start claims map zones and creates one enemy unit per
 * zone, and the units are later removed by battle wins or runner results until the last one ends
 * the quest. All state changes are announced as QuestManagerEvent messages on
 * CommandsStreams.Main, and the quest itself listens on that stream for RunnerResult and
 * FinishBattle. A reward flag, IsDropReceived, is set by a final kill and cleared by TakeDrop.
 * Location being non-null is what marks the quest as running, except for video-ad quests, which
 * run with no location and no units. Write and Read save and restore the units, re-registering
 * their zones.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.Evolution.Protocols;
using Assets.Plugins.TiledLocation;
using Yarx;
using System;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Locations;

namespace Evolution.GameModel.Quests
{
	public class AssaultQuest : System.IDisposable
	{
		//=================================================================
		public AssaultQuest(QuestManager owner, ModelQuest quest)
		{
			Owner = owner;
			Quest = quest;
			Units = new List<QuestAssaultUnit>();
			IsWon = false;

			// Holds every stream subscription of this quest, so Dispose cancels the runner
			// listener and any pending battle listener together.
			_subscriptions = new CompositeDisposable();

			// Only runner quests listen for runner results; other kinds kill units through
			// AttackUnit and OnFinishBattle.
			if(quest is ModelQuestRunner)
			{
				_subscriptions.Add(CommandsStreams.Main.Subscribe<Assets.Plugins.Evolution.Protocols.RunnerResult>(OnRunnerResult));
			}
		}
		
		public bool IsWon { get; set; }
		
		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
			// Dispose also tears down the wrapped quest model, so the ModelQuest must not be
			// reused afterwards.
			Quest.Destroy();
		}

		//=================================================================
		private void GenerateUnits()
		{
			ReleaseUnits();

			// For video-ad quests UnitsCount is 0, so the loop never touches the null Location
			// they run with.
			for(int i = 0; i < UnitsCount; i++)
			{
				var zone = Location.AllocZone();
				// A zone that cannot be allocated, or whose mask is unknown, is skipped, so Units
				// can end up shorter than UnitsCount.
				if(zone == null)
					continue;
				var zoneMask = Location.GeoPoint.Location.GetZoneMaskByName(zone);
				if(zoneMask == null)
					continue;

				Units.Add(new QuestAssaultUnit(this, zone, zoneMask, Quest.GenerateGroup()));
			}
		}

		//=================================================================
		private void ReleaseUnit(int index)
		{
			Location.ReleaseZone(Units[index].ZoneName);
			Units.RemoveAt(index);
		}

		//=================================================================
		private void ReleaseUnits()
		{
			// Without a location there are no zones to hand back, and the list is left as it is.
			if(Location == null)
				return;

			foreach(var i in Units)
			{
				Location.ReleaseZone(i.ZoneName);
			}

			Units.Clear();
		}

		//=================================================================
		private void DoEnd(bool complete)
		{
			_videoAdStarted = false;
			// Units must be released while Location is still set, since ReleaseUnits returns early
			// on null; clearing Location afterwards is what makes IsStarted false.
			ReleaseUnits();
			// The old location is kept only so the end event can still report where the quest ran.
			var loc = Location;
			Location = null;
			CommandsStreams.Main.OnNext(new QuestManagerEvent(
				this,
				QuestManagerEvent.EventTypeE.EndAssaultQuest,
				null,
				complete,
				loc,
				null,
				0));
		}

		//=================================================================
		public void SpawnDrop(bool forceIsDropReceived = false)
		{
			// With forceIsDropReceived false this only re-shows the reward box for a drop that is
			// already pending.
			if(forceIsDropReceived)
				IsDropReceived = true;

			if(!IsDropReceived)
				return;

			GUIController.I.ShowQuestCompleteModalBox(this);
		}

		//=================================================================
		public void TakeDrop(Tuple<ServerData.Item,int> drop)
		{
			if(!IsDropReceived)
				return;
			// The flag is cleared before anything else, so a second TakeDrop call for the same
			// reward returns at the check above.
			IsDropReceived = false;
			if(drop != null)
			{
				ModelGame.I.Player.AddBonus(drop.Item1, drop.Item2);
				GUIController.I.ShowItemPopup(drop.Item1, drop.Item2, ModelGame.I.Warehouse.GetTotalCount(drop.Item1),
					false);
			}
			
			// A DropTaken event is sent even with no drop, carrying a null item and a count of 0.
			CommandsStreams.Main.OnNext(new QuestManagerEvent(
				this,
				QuestManagerEvent.EventTypeE.DropTaken,
				null,
				false,
				null,
				drop == null ? null : drop.Item1,
				drop == null ? 0 : drop.Item2));
		}

		//=================================================================
		public void TakeDrop(int dropIndex)
		{
			var drops = Quest.DropList;
			// An index outside the list, or a missing list, gives a null drop, which still
			// consumes the pending reward.
			TakeDrop(drops == null || dropIndex < 0 || dropIndex >= drops.Count ? null : drops[dropIndex]);
		}
		
		//=================================================================
		public bool IsDropReceived { get; private set; }

		//=================================================================
		public List<Tuple<ServerData.Item,int>> Drop {
			get { return Quest.DropList; }
		}
		
		private bool _videoAdStarted = false;

		//=================================================================
		public void Start(AssaultLocation location)
		{
			if(IsStarted)
				return;
			if(IsVideoAd)
			{
				// A video-ad quest drops the given location and counts as started through this
				// flag alone, so its start event carries a null location.
				_videoAdStarted = true;
				location = null;
			}
			IsDropReceived = false;
			Location = location;
			GenerateUnits();

			Owner.NewsInQuest.OnNext(true);

			CommandsStreams.Main.OnNext(new QuestManagerEvent(
				this, 
				QuestManagerEvent.EventTypeE.StartAssaultQuest,
				null,
				false,
				location,
				null,
				0));
		}

		//=================================================================
		public void End()
		{
			if(!IsStarted)
				return;
			DoEnd(false);
		}

		//=================================================================
		public bool IsStarted {
			// True while a location is held, or for a video-ad quest between Start and DoEnd.
			get { return Location != null || (IsVideoAd && _videoAdStarted); }
		}

		//=================================================================
		public bool IsHide {
			get { return IsVideoAd && !UnityApi.IsVideoAdAvailable(); }
		}

		//=================================================================
		public bool CheckGeneration()
		{
			var res = !IsStarted && !IsDropReceived;
			// The level range applies only when both bounds are non-zero; for example, with
			// MinLevel 5 and MaxLevel 10, player level 7 passes and level 11 fails.
			if(Quest.MinLevel != 0 && Quest.MaxLevel != 0)
			{
				res = res && Quest.MinLevel <= (int)ModelGame.I.Player.Level.CurrentValue 
					&& Quest.MaxLevel >= (int)ModelGame.I.Player.Level.CurrentValue;
			}
			if(res)
			{
				var limit = Owner.GetAssaultQuestsCountLimit(Quest.AssaultGroup);
				// A negative limit means the group is unlimited; with limit 2 and 2 quests of the
				// group already started, generation is refused.
				if(limit >= 0)
					res = res && Owner.GetAssaultQuestsStartedCount(Quest.AssaultGroup) < limit;
			}
			return res;
		}

		//=================================================================
		public System.TimeSpan TimeLife {
			// The quest lifetime is given in minutes by the AssaultQuestTime setting.
			get { return new System.TimeSpan(0, Owner.Settings.AssaultQuestTime, 0); }
		}
		
		//---------------------------------------
		private void OnFinishBattle(FinishBattle msg)
		{
			// Test battles leave the listener in place so that the real battle result is still
			// handled.
			if(msg.IsTestBattle)
				return;
			
			// The listener is one-shot: it is removed after the first real result, win or loss.
			_subscriptions.Remove(_finishBattle);
			_finishBattle = null;
			
			if(msg.IsWin)
			{
				if(_battleLocation != null)
				{
					var battleData = _battleLocation.GeoPoint.Location.BattleUnitData;
					if(battleData != null)
					{
						battleData.Die(ModelLocation.UnitGroupData.DieReasonE.InBattle);
						if(battleData.QuestUnit != null)
						{
							// Uses the location and the last-unit flag captured in AttackUnit,
							// since Location may have changed while the battle ran.
							KillUnit(battleData.QuestUnit, _battleQuestComplete, _battleLocation);
						}
					}
				}
			}
			
			_battleLocation = null;
			_battleQuestComplete = false;
		}

		//---------------------------------------
		private void OnRunnerResult(Assets.Plugins.Evolution.Protocols.RunnerResult msg)
		{
			var runner = Quest as ModelQuestRunner;
			// Only a win by this quest's own runner instance counts; results for other runners are
			// ignored.
			if(msg.IsWin && (ReferenceEquals(runner, msg.Runner)))
			{
				// If no unit holds the runner's zone, the index is negative and KillUnit(int) does
				// nothing.
				KillUnit(GetUnitIndex(msg.Runner.ZoneName));
				ModelGame.I.DoSaveGameImpl(Assets.Plugins.GameModel.GameSaveContextE.RunnerResult);
			}
		}

		//=================================================================
		public bool AttackUnit(string zone)
		{
			if(!IsStarted)
				return false;
			var unit = GetUnit(zone);
			if(unit == null)
				return false;
			var res = Location.GeoPoint.Location.StartBattle(unit);
			if(res)
			{
				_battleLocation = Location;
				// Recorded before the battle: winning against the only remaining unit completes
				// the quest.
				_battleQuestComplete = (Units.Count == 1);
				_finishBattle = CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle);
				_subscriptions.Add(_finishBattle);
			}
			return res;
		}

		//=================================================================
		//=================================================================
		public void KillUnit(QuestAssaultUnit unit, bool complete, AssaultLocation location)
		{
			var index = GetUnitIndex(unit);
			if(index >= 0)
				ReleaseUnit(index);
			// A kill that is not final sets the reward flag to false.
			IsDropReceived = complete;
			CommandsStreams.Main.OnNext(new QuestManagerEvent(
				this,
				QuestManagerEvent.EventTypeE.KillUnit,
				unit,
				complete,
				location,
				null,
				0));
			// A final kill ends the quest after the KillUnit event, so listeners see the kill
			// before EndAssaultQuest.
			if(complete)
				DoEnd(complete);
		}

		//=================================================================
		public void KillUnit(int index)
		{
			if(!IsStarted || index < 0)
				return;
			// The kill completes the quest when the unit at the index is the last one left.
			KillUnit(Units[index], Units.Count == 1, Location);
		}

		//=================================================================
		public void Complete()
		{
			// Only marks the reward as pending; the quest is neither ended nor are its units
			// released.
			IsDropReceived = true;
		}

		//=================================================================
		public QuestAssaultUnit GetUnit(string zoneName)
		{
			return Units.Find(a => a.ZoneName == zoneName);
		}

		//=================================================================
		public int GetUnitIndex(string zoneName)
		{
			return Utils.IndexOf(Units, a => a.ZoneName == zoneName);
		}

		//=================================================================
		public int GetUnitIndex(QuestAssaultUnit unit)
		{
			return Units.IndexOf(unit);
		}

		//=================================================================
		public List<QuestAssaultUnit> Units { get; private set; }

		//=================================================================
		public int UnitsCount {
			get { return IsVideoAd ? 0 : Quest.AssaultUnitCount; }
		}

		//=================================================================
		public QuestManager Owner { get; private set; }

		public ModelQuest Quest { get; private set; }

		public AssaultLocation Location { get; private set; }

		//=================================================================
		public bool IsVideoAd {
			get { return Quest is ModelQuestVideoAd; }
		}

		//=================================================================
		public static void Write(JsonSaver save, AssaultQuest model)
		{
			model.Quest.Save(save);
			// A location is stored by its persist id, or -1 when there is none; Read resolves it
			// back through Owner.
			save.Add("location", model.Location == null ? -1 : model.Location.GeoPoint.Location.PersistId);
			save.Add("dropReceived", model.IsDropReceived);
			var us = save.AddList("units");
			foreach(var i in model.Units)
			{
				var u = us.AddListElement();
				u.Add("zone", i.ZoneName);
				QuestAssaultUnit.Write(u, i);
			}
		}

		//=================================================================
		public static void Read(Dictionary<string, object> json, AssaultQuest model)
		{
			// The list is emptied without releasing zones, because Read rebuilds them by adding
			// references to the saved zones.
			model.Units.Clear();

			model.Quest.Load(json);
			var loc = JsonUtils.JsonGetInt("location", json, -1);
			model.IsDropReceived = JsonUtils.JsonGetBool("dropReceived", json);
			model.Location = model.Owner.GetAssaultLocation(loc);
			// Saved units are restored only when the saved location resolves; otherwise the quest
			// loads as not started.
			if(model.Location != null)
			{
				var us = JsonUtils.GetList(json, "units");
				foreach(Dictionary<string, object> i in us)
				{
					var zone = JsonUtils.JsonTryGet("zone", i, string.Empty);
					if(zone == string.Empty)
						continue;
					
					var zoneMask = model.Location.GeoPoint.Location.GetZoneMaskByName(zone);
					if(zoneMask == null)
						continue;

					// A fresh group is generated first, then QuestAssaultUnit.Read applies the
					// saved unit state onto it.
					var qu = new QuestAssaultUnit(model, zone, zoneMask, model.Quest.GenerateGroup());
					QuestAssaultUnit.Read(i, qu);
					model.Units.Add(qu);
					if(model.Location != null)
					{
						// The saved zone is registered again with AddRefZone rather than
						// AllocZone, so the unit gets back the zone it had when saved.
						model.Location.AddRefZone(zone);
					}
				}
			}
			
			if(model.IsDropReceived)
			{
				// A reward still pending when the game was saved is shown again on load.
				model.SpawnDrop();
			}
		}
		
		//=================================================================
		private CompositeDisposable _subscriptions;
		/// <summary>
		/// Kept apart from the composite so OnFinishBattle can remove just this subscription after
		/// the battle.
		/// </summary>
		private System.IDisposable _finishBattle;
		private AssaultLocation _battleLocation;
		private bool _battleQuestComplete = false;
	}
}
