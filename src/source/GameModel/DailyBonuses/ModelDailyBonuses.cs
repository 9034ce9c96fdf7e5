/*
 * Tracks three daily bonus slots that progress as completed assault quests from configured groups
 * arrive, and resets them when the internet-time calendar date changes. The constructor reads
 * server quest settings to fill the group filter and each slot's victory target, then subscribes
 * to quest events and internet time until Dispose ends those subscriptions. A slot goes from
 * Undone to CanGet once its victories reach MaxVictories, and TakeBonus moves it to Done and
 * grants the reward picked by RewardIndex. Save and Read persist the last active day and each
 * slot's victories, state and reward index.
 */
using System;
using System.Collections.Generic;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Yarx.Subjects;
using Assets.Plugins.Common;
using Evolution.GameModel;

namespace Assets.Plugins.GameModel.DailyBonuses
{
	class ModelDailyBonuses : IDisposable
	{


		const string JSON_KEY_LAST_ACTIVE_DAY = "last_active_day";


		const string JSON_KEY_BONUSES = "bonuses";
		const string JSON_KEY_BONUS_STATE_VICTORIES = "victories";
		const string JSON_KEY_BONUS_STATE_STATE = "state";
		const string JSON_KEY_BONUS_REWARD_INDEX = "reward_index";


		private CompositeDisposable _subscriptions;

		private DateTime _lastActiveDay = DateTime.MinValue;
		private List<int> _questsGroups = new List<int>();

		public readonly DailyBonusState[] BonusesStates = new DailyBonusState[] { new DailyBonusState(), new DailyBonusState(), new DailyBonusState() };
		public readonly UnityBehavior<bool> IsAvailable = new UnityBehavior<bool>(true);


		public ModelDailyBonuses()
		{
			ResetQuestsGroups();
			ResetBonusesStates();

			_subscriptions = new CompositeDisposable();
			_subscriptions.Add(CommandsStreams.Main.Subscribe<QuestManagerEvent>(OnQuestManagerEvent));
			_subscriptions.Add(CommandsStreams.InternetTime.Subscribe(OnInternetTime));
		}


		void ResetBonusesStates()
		{
			DailyQuest[] dq = ModelGame.I.ServerData.SettingsQuest.DailyQuests;

			for(int i=0; i<BonusesStates.Length; i++)
			{
				DailyBonusState dbs = BonusesStates[i];

				// Clearing the index to -1 makes RewardIndex draw a fresh random reward after each
				// reset.
				dbs._rewardIndex = -1;
				// Slots with no matching daily quest get a target of 0, so the first qualifying
				// victory makes them claimable.
				dbs.MaxVictories.OnNext(i >= dq.Length ? 0 : dq[i].TerrorsCount);
				dbs.Victories.OnNext(0);
				dbs.State.OnNext(DailyBonusState.StateE.Undone);
			}
		}


		DailyQuest BonusData(DailyBonusState bonus)
		{
			DailyQuest[] dq = ModelGame.I.ServerData.SettingsQuest.DailyQuests;
			// A slot's position in BonusesStates selects the daily quest entry at the same
			// position.
			int i = BonusesStates.IndexOf(bonus);

			return i >= 0 && i < dq.Length ? dq[i] : null;
		}


		void Taken(DailyBonusState bonus)
		{
			// Reward is null when the slot has no quest data or no rewards, so the slot still ends
			// Done but grants nothing.
			var reward = bonus.Reward;
			
			if(reward != null)
			{
				int i = BonusesStates.IndexOf(bonus);

				// The metric reports the slot as a 1-based number.
				if(i >= 0)
					UnityApi.AddMetricWithId(424, 1, (int)ModelGame.I.Player.Level.CurrentValue, i + 1);

				ModelGame.I.Warehouse.AddBonus(reward.Item1, reward.Item2);
				GUIController.I.ShowItemPopup(reward.Item1, reward.Item2, ModelGame.I.Warehouse.GetTotalCount(reward.Item1), false);
			}
		}


		void OnInternetTime(Tuple<bool, DateTime> msg)
		{
			if(ModelGame.I == null || ModelGame.I.ServerData == null)
				return;


			if(msg.Item1 && msg.Item2 != DateTime.MinValue)
			{
				// The first valid time only records the day, so progress restored by Read survives
				// startup.
				if(_lastActiveDay == DateTime.MinValue)
				{
					_lastActiveDay = msg.Item2;
				}
				else if(_lastActiveDay.Year != msg.Item2.Year || _lastActiveDay.Month != msg.Item2.Month || _lastActiveDay.Day != msg.Item2.Day)
				{
					_lastActiveDay = msg.Item2;
					ResetBonusesStates();
				}
			}
		}


		void OnQuestManagerEvent(QuestManagerEvent msg)
		{
			if(msg.EventType == QuestManagerEvent.EventTypeE.EndAssaultQuest && msg.Completed && msg.AssaultQuest != null && msg.AssaultQuest.Quest != null && _questsGroups.Contains(msg.AssaultQuest.Quest.Data.Group))
			{
				// Every Undone slot counts the same victory, not only the first one.
				foreach(DailyBonusState b in BonusesStates)
				{
					if(b.State.CurrentValue == DailyBonusState.StateE.Undone)
					{
						int v = b.Victories.CurrentValue + 1;

						b.Victories.OnNext(v);

						if(v >= b.MaxVictories.CurrentValue)
						{
							b.State.OnNext(DailyBonusState.StateE.CanGet);
						}
					}
				}
			}
		}


		void ResetQuestsGroups()
		{
			_questsGroups.Clear();

			// For example "3,,5,x" yields groups 3 and 5: empty entries are dropped and entries
			// that fail to parse are skipped.
			string[] ss = ModelGame.I.ServerData.SettingsQuest.DailyQuestsGroupsIndexes.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

			foreach(var s in ss)
			{
				int i = 0;

				if(int.TryParse(s, out i))
					_questsGroups.AddUnique(i);
			}
		}



		internal void Restart()
		{
			_lastActiveDay = DateTime.MinValue;
			ResetQuestsGroups();
			ResetBonusesStates();
		}


		internal void Save(JsonSaver jsonSaver)
		{
			jsonSaver.AddDate(JSON_KEY_LAST_ACTIVE_DAY, _lastActiveDay);

			JsonSaver jbs = jsonSaver.AddList(JSON_KEY_BONUSES);

			foreach(var v in BonusesStates)
			{
				// Saving reads RewardIndex rather than the field, so a slot without an index gets
				// its random reward drawn and stored here.
				jbs.AddListElement(JSON_KEY_BONUS_STATE_VICTORIES, v.Victories.CurrentValue, JSON_KEY_BONUS_STATE_STATE, (int)v.State.CurrentValue, JSON_KEY_BONUS_REWARD_INDEX, v.RewardIndex);
			}
		}


		internal void Read(Dictionary<string, object> json)
		{
			// Resetting first leaves default values, including MaxVictories from settings, for any
			// slot the saved list does not cover.
			ResetBonusesStates();

			_lastActiveDay = DateTime.MinValue;
			if(json != null)
			{
				_lastActiveDay = JsonUtils.JsonGetDate(JSON_KEY_LAST_ACTIVE_DAY, json, DateTime.MinValue);

				List<object> jbs = json.GetList(JSON_KEY_BONUSES);

				if(jbs != null)
				{
					int i = 0;

					foreach(Dictionary<string, object> jb in jbs)
					{
						int victories = JsonUtils.JsonGetInt(JSON_KEY_BONUS_STATE_VICTORIES, jb);
						DailyBonusState.StateE state = (DailyBonusState.StateE)JsonUtils.JsonGetInt(JSON_KEY_BONUS_STATE_STATE, jb);

						// A missing index defaults to -1, so RewardIndex draws a new one later.
						int rewardIndex = JsonUtils.JsonGetInt(JSON_KEY_BONUS_REWARD_INDEX, jb, -1);

						// Saved entries beyond the third are read but ignored.
						if(i < BonusesStates.Length)
						{
							BonusesStates[i]._rewardIndex = rewardIndex;
							BonusesStates[i].Victories.OnNext(victories);
							BonusesStates[i].State.OnNext(state);
						}

						i++;
					}
				}
			}
		}


		public void Dispose()
		{
			_subscriptions.DisposeAndSetNull();
		}



		internal class DailyBonusState
		{
			internal readonly UnityBehavior<int> Victories = new UnityBehavior<int>(0);
			internal readonly UnityBehavior<int> MaxVictories = new UnityBehavior<int>(0);
			internal readonly UnityBehavior<StateE> State = new UnityBehavior<StateE>(StateE.Undone);

			internal Tuple<Item, int> Reward
			{
				get
				{
					int rewardIndex = RewardIndex;
					
					if(rewardIndex >= 0)
					{
						var data = ModelGame.I.DailyBonuses.BonusData(this);

						if(data != null)
							return Tuple.Create(data.Rewards[rewardIndex].Item, data.Rewards[rewardIndex].Count);
					}

					return null;
				}
			}

			internal int RewardIndex
			{
				get
				{
					DailyQuest data = ModelGame.I.DailyBonuses.BonusData(this);

					if(data == null)
					{
						_rewardIndex = -1;
					}
					else if(data.Rewards.Length == 0)
					{
						_rewardIndex = -1;
					}
					else if(_rewardIndex < 0 || _rewardIndex >= data.Rewards.Length)
					{
						// An unset or out-of-range index is replaced by a random pick and kept, so
						// later reads return the same reward until the next reset.
						_rewardIndex = Utils.Random(0, data.Rewards.Length);
					}

					return _rewardIndex;
				}
			}


			internal int _rewardIndex = -1;


			internal void TakeBonus()
			{
				// Acting only in CanGet means repeated calls grant the reward once per cycle.
				if(State.CurrentValue == StateE.CanGet)
				{
					Victories.OnNext(0);
					State.OnNext(StateE.Done);

					ModelGame.I.DailyBonuses.Taken(this);
				}
			}


			internal enum StateE
			{
				Undone,
				CanGet,
				Done,
			}
		}
	}
}
