/*
 * Base model for a quest built from a server Quest record: CreateQuest picks the subclass from the
 * record's meta and points, and subclasses supply StartImpl, DestroyImpl and optional hooks.
 * Progress is CurrentCount against MaxCount, where -1 means endless, and it is saved and loaded
 * along with the IsNew and dropDone flags. Unlock conditions are evaluated into a latch that is
 * re-checked on player, location and quest-done events until all conditions pass. Drop lists add
 * up kill experience and gold from RegularGroup with the record's own drop, then scale each count
 * by the player's current or next valour bonus tier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Common;
using Evolution.Protocols;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using ServerData;
using Yarx;
using Yarx.Collections;

namespace Evolution.GameModel.Quests
{
	public abstract class ModelQuest : IDisposable, ISaveable
	{
		//=================================================================
		internal enum MoveTypeE
		{
			Moveable,
			Static
		}

		//=================================================================
		void IDisposable.Dispose()
		{
			Destroy();
		}
		
		//=================================================================
		public readonly Quest Data;

		public abstract QuestTypeE Type { get; }

		//=================================================================
		internal ModelQuest(Quest quest)
		{
			Data = quest;
			CurrentCount = 0;
			InitConditions();
		}

		//=================================================================
		internal int PersistId {
			get { return Data.Id; }
		}

		//=================================================================
		internal int Order {
			get { return Data.Order; }
		}

		//=================================================================
		internal int MinLevel {
			get { return Data.MinLevel; }
		}

		//=================================================================
		internal int MaxLevel {
			get { return Data.MaxLevel; }
		}
		
		//=================================================================
		internal string Image {
			get { return Data.Image; }
		}
		
		//=================================================================
		internal KeyValueInt[] ValourBonus {
			get { return ModelGame.I.ServerData.SettingsQuest.ValourBonus; }
		}
		
		internal int AssaultChance {
			get { return Data.AssaultChance; }
		}

		internal int AssaultUnitCount {
			get { return Data.AssaultUnitCount; }
		}
		
		internal bool AssaultQuest {
			get { return Data.AssaultQuest; }
		}

		internal ServerData.UnitsGroup _AssaultUnitsGroup {
			get { return Data.UnitsGroup; }
		}

		internal int AssaultGroup {
			get { return Data.Group; }
		}

		protected virtual ServerData.UnitsGroup RegularGroup { get { return null; } }

		//=================================================================
		internal virtual BonusDependsE BonusDepends
		{
			get { return BonusDependsE.Valour; }
		}

		internal virtual int BonusDependsNextValue
		{
			get
			{
				var next = GetCurValourBonus(true);
				return next == null ? 0 : next.Key;
			}
		}
		
		private KeyValueInt GetCurValourBonus(bool next)
		{
			// The scan below relies on ValourBonus being in ascending Key order after this sort.
			Utils.Sort(ValourBonus, (a,b) => a.Key.CompareTo(b.Key));
			
			var valour = ModelGame.I.Player.Valour.CurrentValue;
			
			var cur = -1;
			// Finds the highest tier whose Key is strictly below valour: with keys 0, 100 and 500
			// and valour 150, cur is 1, the current tier is 100 and the next is 500; valour 0
			// gives cur -1, so no current tier and the next tier is the first one; valour 600
			// leaves no next tier.
			for(var i = ValourBonus.Length - 1; i >= 0; i--)
			{
				if(valour > ValourBonus[i].Key)
				{
					cur = i;
					break;
				}
			}

			if(next && cur + 1 < ValourBonus.Length)
				return ValourBonus[cur + 1];
			if(!next && (cur >= 0 && cur < ValourBonus.Length))
				return ValourBonus[cur];
			return null;
		}
		
		private List<Tuple<Item, int>> GetDropList(bool next)
		{
			var bonus = GetCurValourBonus(next);
			
			// At the top tier the next-tier list is null, not empty.
			if(next && bonus == null)
				return null;
			
			var items = new List<Tuple<Item, int>>();
			
			// экспа и голда за убийство
			if(!IsEndless) 
			{
				var group = RegularGroup;
				if(group != null)
				{
					var experience = 0;
					var gold = 0;

					var storage = ModelGame.I.ServerData;

					// Only positive per-bot rewards are summed; bots worth 40 and 10 experience
					// with MaxCount 3 give a base of 150 before the QuestDropBonus percentage is
					// added.
					foreach(var bot in group.Bots)
					{
						var lvl = bot.GetBotLevel();
						if(lvl.WinExp > 0)
							experience += lvl.WinExp;
						if(lvl.Gold > 0)
							gold += lvl.Gold;
					}
					if(experience > 0)
					{
						experience *= MaxCount;
						var exp = storage.GetItemByType(Item.TypeE.Exp);
						items.AddToDrop(exp, experience + experience.GetPercent(storage.Settings.QuestDropBonus));
					}
					if(gold > 0)
					{
						gold *= MaxCount;
						var goldItem = storage.GetItemByType(Item.TypeE.Gold);
						items.AddToDrop(goldItem, gold + gold.GetPercent(storage.Settings.QuestDropBonus));
					}
				}
			}

			// дроп
			if(Data.Drop != null)
			{
				items.AddToDrop(Data.Drop.Items);
			}

			// Each item count, including exp and gold, is raised by the tier's percentage; with no
			// tier the counts are left unscaled.
			return bonus == null 
				? items 
				: items.Select(it => Tuple.Create(it.Item1, it.Item2 + it.Item2.GetPercent(bonus.Value))).ToList();
		}

		//=================================================================
		internal virtual List<Tuple<Item, int>> DropList
		{
			get	{ return GetDropList(false); }
		}

		//=================================================================
		internal virtual List<Tuple<Item, int>> NextDropList
		{
			get	{ return GetDropList(true); }
		}

		public bool IsNew = true;

		//=================================================================
		public void Load(Dictionary<string, object> json)
		{
			CurrentCount = JsonUtils.JsonGetInt("count", json);
			IsNew = JsonUtils.JsonGetBool("new", json);
			_dropDone = JsonUtils.JsonGetBool("dropDone", json);

			// Re-checks the condition latch, which can pass now that the game state has been
			// restored.
			RecalculateConditionsValue();
		}
		
		//=================================================================
		private void InitConditions()
		{
			_subscriptions = new CompositeDisposable();

			// A quest with no conditions is unlocked at once and never subscribes to condition
			// events.
			if(Data.Conditions.Count == 0)
			{
				_conditionsValue = true;
			}
			else
			{
				_conditionsValue = false;
				_subscriptions.Add(CommandsStreams.Main.Subscribe((PlayerEvent x) => RecalculateConditionsValue()));
				_subscriptions.Add(CommandsStreams.Main.Subscribe((LocationModelChanged x) => RecalculateConditionsValue()));
				_subscriptions.Add(CommandsStreams.Main.Subscribe((QuestDoneOnce x) => RecalculateConditionsValue()));
				RecalculateConditionsValue();
			}
			
			// Runs from the base constructor, so a subclass override executes before that
			// subclass's own constructor body and fields; anything added here is disposed by
			// Destroy.
			Subscribe(_subscriptions);
		}

		//=================================================================
		protected virtual void Subscribe(CompositeDisposable subscriptions)
		{
		}

		//=================================================================
		internal static ModelQuest CreateQuest(Quest quest)
		{
			// The order of checks matters: video ad, runner, trash points and minigame come before
			// the fight kinds, and a record matching none of them yields null.
			if(quest.Meta is Quest.VideoAd)
				return new ModelQuestVideoAd(quest);
			else if(quest.Meta is Quest.RunnerGame)
				return new ModelQuestRunner(quest);
			
			else if(quest.TrashPoint != null)
				return new ModelQuestCollectTrashPoints(quest);
			
			else if(quest.MiniGamePoint != null)
				return new ModelQuestMinigame(quest);
				
			// For every fight kind, the record's AssaultQuest flag decides whether the quest is
			// typed as an assault or a plain fight.
			var type = !quest.AssaultQuest ? QuestTypeE.Fight : QuestTypeE.AssaultQuest;
			if(quest.Meta is Quest.KillUnitsGroup)
				return new ModelQuestFight(quest, type);
			if(quest.Meta is Quest.KillUnitsGroupForLevels)
				return new ModelQuestFightForLevels(quest, type);
			if(quest.Meta is Quest.KillConcreteUnitsGroups)
				return new ModelQuestConcreteFight(quest, type);
			if(quest.Meta is Quest.KillUnitsGroupsFromCategory)
				return new ModelQuestUnitsGroupCategory(quest, type);
			
			return null;
		}

		//=================================================================
		internal bool IsEndless {
			get	{ return MaxCount == -1; }
		}

		//=================================================================
		public int CurrentCount {
			get	{ return _currentCount; }
			protected set { _currentCount = value; }
		}
		private int _currentCount;

		//=================================================================
		internal int MaxCount {
			get { return Data.Count; }
		}

		//=================================================================
		public bool IsDone {
			// An endless quest is never done; a finite one is done once CurrentCount reaches
			// MaxCount or passes it.
			get { return !IsEndless && (!(CurrentCount < MaxCount)); }
		}

		//=================================================================
		internal bool IsCanTakeDrop {
			// The reward is offered only at exactly MaxCount and only until dropDone is set.
			get { return (!IsEndless && CurrentCount == MaxCount && !_dropDone); }
		}

		protected bool _dropDone;

		private bool _conditionsValue;

		private CompositeDisposable _subscriptions;

		//=================================================================
		protected virtual void DoneOnceImpl()
		{
		}

		//=================================================================
		internal Npc Npc {
			get { return Data.Npc; }
		}

		//=================================================================
		internal string Info {
			get { return Data.Info; }
		}

		//=================================================================
		internal string Title {
			get { return Data.Title; }
		}
		
		//=================================================================
		internal void RecalculateConditionsValue()
		{
			//Если условия выполнены - завершаем работу.
			if(_conditionsValue == true)
				return;
			//Проверяем все условия еще раз.
			foreach(var cond in Data.Conditions)
			{
				var pcond = cond as Quest.PlayerLevelCondition;
				if(pcond != null && (int)ModelGame.I.Player.Level.CurrentValue < pcond.Level)
					return;
				
				var qcond = cond as Quest.QuestDoneCondition;
				if(qcond != null)
				{
					var q = qcond.Quest;
					// A condition whose quest or location cannot be found does not block the
					// quest.
					if(q != null)
					{
						var quest = ModelGame.I.QuestManager.Quests.Find(x => x.Data.Id == q.Id);
						if(quest != null && !quest.IsDone)
							return;
					}
				}
				
				var lcond = cond as Quest.LocationTerramorfedCondition;
				if(lcond != null && lcond.Location != null)
				{
					var q = ModelGame.I.GetLocation(lcond.Location.Id);
					if(q != null && !q.IsTerraformed)
						return;
				}

				var lqcond = cond as Quest.LocationKilledAllCondition;
				if(lqcond != null && lqcond.Location != null)
				{
					var q = ModelGame.I.GetLocation(lqcond.Location.Id);
					// This condition counts as met once the location has all units dead or has
					// been terraformed.
					if(q != null && !q.IsAllDead && !q.IsTerraformed)
						return;
				}
			}
			_conditionsValue = true;
		}

		//=================================================================
		internal virtual ServerData.UnitsGroup Group {
			get { return null; }
		}

		//=================================================================
		internal virtual Unit UnitForPreview {
			get { return null; }
		}

		//=================================================================
		internal bool IsAvailable {
			get	{
				if(!IsEndless && CurrentCount >= MaxCount)
					return false;
				
				if(_conditionsValue == false)
					return false;

				// не спавним квест в локации в которой идет захват
				var cq = ModelGame.I.ServerData.SettingsCapture.Quest;
				// The quest configured for the capture settings is never offered.
				if(cq != null && cq.Id == this.Data.Id)
					return false;

				return IsAvailableImpl();
			}
		}

		//=================================================================
		internal bool Start()
		{
			// Only the count is checked here; conditions and the other availability rules are left
			// to callers of IsAvailable.
			if(!IsEndless && CurrentCount >= MaxCount)
				return false;

			return StartImpl();
		}

		protected abstract void DestroyImpl();
		
		//=================================================================
		internal void Destroy()
		{
			// Subscriptions, including any added by a subclass in Subscribe, are disposed before
			// the subclass cleanup.
			Utils.DisposeAndSetNull(ref _subscriptions);
			
			DestroyImpl();
		}
		
		
		protected abstract bool StartImpl();
		
		//=================================================================
		protected virtual bool IsAvailableImpl()
		{
			return true;
		}
		
		//=================================================================
		public void Save(JsonSaver save)
		{
			// The keys here must match those read in Load.
			save.Add("count", CurrentCount);
			save.Add("new", IsNew);
			save.Add("dropDone", _dropDone);
		}

		//=================================================================
		public virtual ServerData.UnitsGroup GenerateGroup()
		{
			// By default every generated unit gets the same group from the record; subclasses may
			// pick a different one.
			return _AssaultUnitsGroup;
		}
		
		//=================================================================
		internal enum BonusDependsE
		{
			Valour,
			Vip
		}
	}
}
