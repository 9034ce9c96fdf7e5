/*
 * Holds the technology tree: Invalidate disposes the current Tech objects, builds one per
 * definition in ModelGame.I.ServerData.Technologys, then has each recompute its conditions. Techs
 * report back through SendEvent, where condition-iteration events of selected types only add to
 * ConditionsIterCounter, and every other event goes to CommandsStreams.Main and registered
 * listeners. Query helpers gather discoveries or conditions across all techs; availability checks
 * pass when no incomplete tech holds a match. Parentage follows each tech's first tech condition
 * and drives depth sorting. Write and Read persist per-tech state by id, and Read expects the tree
 * already built.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using ServerData;
using Evolution.Protocols.Game;

namespace Evolution.GameModel.Technologies
{
	public class ModelTechTree : IDisposable
	{
		public Dictionary<int, Tech> Techs { get; private set; }
		public ModelTechTree()
		{
			this.Techs = new Dictionary<int, Tech>();
			// Created before Invalidate, which fills Techs from server data.
			this.ConditionsIterCounter = new Dictionary<Condition, int>();
			this.Invalidate();
		}
		private List<IInternalEventListener> _eventListeners = new List<IInternalEventListener>();
		internal void SendEvent(ModelTechTreeEvent msg)
		{
			// CondIterCompleted events end here, counted or dropped, and never reach the stream or
			// listeners.
			if (msg.EventType == ModelTechTreeEvent.EventTypeE.CondIterCompleted)
			{
				// && binds tighter than ||, so the first three tests form one case: an item
				// condition with a non-null item that is not a technology.
				if (msg.Condition.Type == ConditionType.Item && (msg.Condition as ConditionItem).Item != null
					&& (msg.Condition as ConditionItem).Item.Type != Item.TypeE.Technology ||
					msg.Condition.Type == ConditionType.Anomaly ||
					msg.Condition.Type == ConditionType.RejectedGrenade ||
					msg.Condition.Type == ConditionType.WinBattle
					|| msg.Condition.Type == ConditionType.KillDominator
					|| msg.Condition.Type == ConditionType.KillBot
					|| msg.Condition.Type == ConditionType.KillBotTag
					|| msg.Condition.Type == ConditionType.UseAbility
					|| msg.Condition.Type == ConditionType.BreakGame
					|| msg.Condition.Type == ConditionType.KillPsyShot
					|| msg.Condition.Type == ConditionType.KillSniperShot
					|| msg.Condition.Type == ConditionType.Puzzle
					)
				{
					int count = 0;
					// TryGetValue leaves count at 0 for a new condition; an existing 3 plus
					// IterCount 2 stores 5.
					ConditionsIterCounter.TryGetValue(msg.Condition, out count);
					ConditionsIterCounter[msg.Condition] = count + msg.IterCount;
				}
				return;
			}
			CommandsStreams.Main.OnNext(msg);
			// Listeners must not register or unregister from inside OnEvent, because this list is
			// being enumerated.
			foreach (var listener in _eventListeners)
			{
				listener.OnEvent(msg);
			}
		}
		internal void RegEventListener(IInternalEventListener listener)
		{
			_eventListeners.Add(listener);
		}
		internal void UnregEventListener(IInternalEventListener listener)
		{
			_eventListeners.Remove(listener);
		}
		private void ClearTechList()
		{
			// The tree owns its Tech objects, so each is disposed before the dictionary drops it.
			foreach (var tech in this.Techs)
			{
				tech.Value.Dispose();
			}
			this.Techs.Clear();
		}
		public void Dispose()
		{
			this.ClearTechList();
		}
		public void Invalidate()
		{
			// The UnlockAllTechs flag is reset, but ConditionsIterCounter is left as it is.
			this.UnlockedAllTechs = false;

			ClearTechList();
			foreach (var techDef in ModelGame.I.ServerData.Technologys)
			{
				this.Techs.Add(techDef.Key, new Tech(this, techDef.Value));
			}
			// A second pass, so every Tech is already in Techs before any computes its conditions.
			foreach (var tech in this.Techs)
			{
				tech.Value.InvalidateConditions();
			}
		}

		public void Restart()
		{
			Invalidate();
		}

		public Tech GetTech(int id)
		{
			Tech result;
			// Returns null for an id not in the tree.
			this.Techs.TryGetValue(id, out result);
			return result;
		}

		public Dictionary<Condition, int> ConditionsIterCounter { get; private set; }

		public void ResetConditionsIterCounter()
		{
			this.ConditionsIterCounter.Clear();
		}

		public void CompleteAllTechs(Tech.TypeE type)
		{
			foreach (var t in Techs)
			{
				if (t.Value.Type == type)
				{
					t.Value.Complete();
				}
			}
		}

		public void UnlockAllTechs()
		{
			this.UnlockedAllTechs = true;
			// An Invalidate event is not CondIterCompleted, so it reaches the stream and all
			// listeners.
			this.SendEvent(new ModelTechTreeEvent(this, ModelTechTreeEvent.EventTypeE.Invalidate));
		}

		public bool UnlockedAllTechs { get; private set; }

		internal List<T> GetDiscoveryList<T>(DiscoveryType type, SelectionType select, Func<T, bool> pred, bool sortByLevel = false)
			where T : Discovery
		{
			var res = new List<T>();

			foreach (var t in Techs)
			{
				// The filter is on the owning tech's completion, not on the discovery itself.
				switch (select)
				{
					case SelectionType.All:   break;
					case SelectionType.OnlyCompleted:  if (!t.Value.Completed) continue;  break;
					case SelectionType.OnlyIncompleted:  if (t.Value.Completed) continue; break;
				}

				res.AddRange(t.Value.GetDiscoveryList<T>(type, pred));
			}
			if (sortByLevel)
			{
				SortByLevelDisc(res);
			}
			return res;
		}
		internal List<DiscoveryBuilding> GetBuildingDiscoveryList(int buildingId, SelectionType select)
		{
			return GetDiscoveryList<DiscoveryBuilding>(DiscoveryType.Building, select, (disc) => { return disc.Building.Id == buildingId; });
		}
		internal List<DiscoveryItem> GetItemDiscoveryList(Item item, SelectionType select)
		{
			return GetDiscoveryList<DiscoveryItem>(DiscoveryType.Item, select, (disc) => { return disc.Item.Id == item.Id; });
		}
		internal List<DiscoveryAnomalyDrop> GetAnomalyDropDiscoveryList(SelectionType select)
		{
			return GetDiscoveryList<DiscoveryAnomalyDrop>(DiscoveryType.AnomalyDrop, select, null, true);
		}
		internal List<DiscoveryUpgrade> GetUpgradeDiscoveryList(ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE upgradeType, SelectionType select)
		{
			return GetDiscoveryList<DiscoveryUpgrade>(DiscoveryType.Upgrade, select, (disc) => { return (disc.UpgradeType == upgradeType); });
		}

		/// <summary>
		/// True when no incomplete tech lists the target, which includes targets no tech mentions
		/// at all.
		/// </summary>
		internal bool CheckBuildingAv(int buildingId) { return GetBuildingDiscoveryList(buildingId, SelectionType.OnlyIncompleted).Count == 0; }
		internal bool CheckItemAv(Item item) { return GetItemDiscoveryList(item, SelectionType.OnlyIncompleted).Count == 0; }
		internal bool CheckAnomalyDropAv() { return GetAnomalyDropDiscoveryList(SelectionType.OnlyIncompleted).Count == 0; }
		internal bool CheckUpgradeAv(ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE upgradeType)
		{
			return GetUpgradeDiscoveryList(upgradeType, SelectionType.OnlyIncompleted).Count == 0;
		}

		internal List<T> GetConditionList<T>(ConditionType type, SelectionType select, Func<Tech, List<T>> pred, bool sortByLevel = false)
			where T : Condition
		{
			var res = new List<T>();

			foreach (var t in Techs)
			{
				// All filtering is done by pred; callers pass select into their own lambda.
				res.AddRange(pred(t.Value));
			}
			if (sortByLevel)
			{
				SortByLevelCond(res);
			}
			return res;
		}
		internal List<ConditionItem> GetItemConditionList(Item item, SelectionType select, bool sortByLevel = false)
		{
			return GetConditionList<ConditionItem>(ConditionType.Item, select, (a) => { return a.GetItemConditions(item, select); }, sortByLevel);
		}
		internal List<ConditionTech> GetTechConditionList(int techId, SelectionType select, bool sortByLevel = false)
		{
			return GetConditionList<ConditionTech>(ConditionType.Tech, select, (a) => { return a.GetTechConditions(techId, select); }, sortByLevel);
		}
		internal List<ConditionPlayerLevel> GetPlayerLevelConditionList(int level, bool lessOrEq, SelectionType select, bool sortByLevel = false)
		{
			return GetConditionList<ConditionPlayerLevel>(ConditionType.Tech, select, (a) => { return a.GetPlayerLevelConditions(level, lessOrEq, select); }, sortByLevel);
		}

		/// <summary>
		/// Walks up from descendand through each tech's first tech condition. Returns the step
		/// count on reaching ancestor, or 0 if the walk loops back to descendand. With ancestor
		/// null it returns chain depth: if C requires B and B requires A, A having none, then (A,
		/// C) gives 2 and (null, C) also gives 2.
		/// </summary>
		public int IsTechAncestorOf(Tech ancestor, Tech descendand)
		{
			Tech T = descendand;
			var level = 0;
			while (T != null)
			{
				var conds = T.GetConditions<ConditionTech>(ConditionType.Tech, SelectionType.All);
				if (conds.Count > 0)
				{
					level++;
					T = GetTech(conds[0].TechId);
					if (T == ancestor) return level;
					else
						if (T == descendand) return 0;
				}
				else
				{
					T = null;
				}
			}
			return ancestor == null ? level : 0;
		}
		/// <summary>
		/// Positive when tech1 is an ancestor of tech2, negative when tech2 is an ancestor of
		/// tech1, and 0 when neither is.
		/// </summary>
		public int AreTechsFamily(Tech tech1, Tech tech2)
		{
			var a = IsTechAncestorOf(tech1, tech2);
			if (a != 0) return a;
			a = IsTechAncestorOf(tech2, tech1);
			if (a != 0) return -a;
			return 0;
		}
		public int SortByLevelPred(Tech a, Tech b)
		{
			var levelA = IsTechAncestorOf(null, a);
			var levelB = IsTechAncestorOf(null, b);
			// Deeper techs sort first: A at depth 0 against C at depth 2 gives 2, placing A after
			// C.
			return levelB - levelA;
		}

		public void SortByLevelDisc<T>(List<T> discoveryList) where T : Discovery
		{
			discoveryList.Sort(
				delegate(T a, T b)
				{
					// An owner that is not a Tech becomes null; a null Tech has depth 0.
					return SortByLevelPred(a.Owner as Tech, b.Owner as Tech);
				});
		}
		public void SortByLevelCond<T>(List<T> condList) where T : Condition
		{
			condList.Sort(
				delegate(T a, T b)
				{
					return SortByLevelPred(a.Owner as Tech, b.Owner as Tech);
				});
		}

		public void SortByLevel(List<Tech> Techs)
		{
			Techs.Sort(
				delegate(Tech a, Tech b)
				{
					return SortByLevelPred(a, b);
				});
		}

		public static void Write(JsonSaver save, ModelTechTree model)
		{
			// Each element of "techList" carries "id" plus whatever Tech.Write adds.
			var mtechs = save.AddList("techList");
			foreach (var mtech in model.Techs)
			{
				var mtechn = mtechs.AddListElement();
				mtechn.Add("id", mtech.Key);
				Tech.Write(mtechn, mtech.Value);
			}
		}

		public static void Read(Dictionary<string, object> json, ModelTechTree model)
		{
			if (model == null)
			{
				return;
			}

			var mtechs = JsonUtils.GetList(json, "techList");
			foreach (Dictionary<string, object> mtechn in mtechs)
			{
				var mtechn_id = JsonUtils.JsonGetInt("id", mtechn);
				// An id absent from the current tree yields null, which is passed to Tech.Read
				// unchanged.
				var mtech = (model?.GetTech(mtechn_id));
				Tech.Read(mtechn, mtech);
			}

			// Conditions are recomputed only after every tech has loaded its saved state.
			foreach (var tech in model.Techs)
			{
				tech.Value.InvalidateConditions();
			}
		}
	}
}
