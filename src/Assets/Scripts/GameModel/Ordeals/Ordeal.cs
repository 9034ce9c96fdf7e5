/*
 * Represents one search-point task. Once the player's level reaches LevelReq and the task is
 * accepted, each finished non-test battle is checked against an optional FightResult condition,
 * and every battle that meets it counts one iteration until Count iterations complete the task. A
 * task without a condition completes on its first qualifying battle. The remaining iterations can
 * also be bought through the warehouse at a price scaled to what is left. The class also supplies
 * localized condition text, feeds its condition value into ModelOrdeals.GetNearStats, and saves
 * only its flags and iteration count.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.GameModel;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Game;
using UnityEngine;
using Yarx;
using System;

namespace Evolution.GameModel.Ordeals
{
	public class Ordeal
	{
		readonly ServerData.SearchPoint _data;
		readonly ServerData.SearchPoint.FightResult _openCondition;
		int _numIter;
		
		public readonly ModelOrdeals Model;

		public Ordeal(ModelOrdeals model, ServerData.SearchPoint data)
		{
			Model = model;
			_data = data;
			// _openCondition is null when the server condition is absent or of another type, and
			// the rest of the class treats null as no condition.
			_openCondition = data.OpenCondition as ServerData.SearchPoint.FightResult;
			_numIter = 0;
			IsCompleted = false;
			IsAccepted = false;
		}

		bool CmpValue(float curValue, float testValue, ServerData.SearchPoint.FightResult.OpTypeE op)
		{
			switch (op)
			{
				case ServerData.SearchPoint.FightResult.OpTypeE.Less:           return curValue < testValue;
				case ServerData.SearchPoint.FightResult.OpTypeE.LessOrEqual:    return curValue <= testValue;
				// Equal compares floats exactly.
				case ServerData.SearchPoint.FightResult.OpTypeE.Equal:          return curValue == testValue;
				case ServerData.SearchPoint.FightResult.OpTypeE.Greater:        return curValue > testValue;
				case ServerData.SearchPoint.FightResult.OpTypeE.GreaterOrEqual: return curValue >= testValue;
			}
			// An unrecognised operation never counts as met.
			return false;
		}
		//из 2х значиений выбирает ближайшее к цели
		float NearValue(float current, float near, float target)
		{
			// -1 is the empty marker set by ModelOrdeals.GetNearStats, so the first candidate is
			// taken as is.
			if (near == -1)
				return current;
			// The comparison is strict, so a tie keeps the earlier value: with target 100, current
			// 90 and near 110, the result is 110.
			if (Mathf.Abs(target - current) < Mathf.Abs(target - near))
				return current;
			return near;
		}

		int NearValue(int current, int near, int target)
		{
			// Goes through float and truncates the result back to int.
			return (int)NearValue((float)current, (float)near, (float)target);
		}
		//настоящий уровень игрока больше или равен требуемому для разблокировки
		public int LevelReq { get { return _data.LevelReq; } }
		//доступно выполнение условий для получения награды за выполнение
		public bool IsOpened { get { return (int)ModelGame.I.Player.Level.CurrentValue >= LevelReq; } }
		//активен в списке секретов и условия для приема выполнены
		public bool IsActive { get { return IsOpened && IsAccepted; } }

		public void Accept()
		{
			// The Accept event is published only on the first call.
			if (IsAccepted)
				return;
			IsAccepted = true;
			CommandsStreams.Main.OnNext(new ModelOrdealsEvent(Model, ModelOrdealsEvent.EventTypeE.Accept, this));
		}
		//секрет добавлен в список выполняемых
		public bool IsAccepted {get; private set;}

		public void Complete(Tuple<ServerData.Item, int>[] forMoneyPrice = null)
		{
			if (IsCompleted)
				return;
			IsCompleted = true;
			// forMoneyPrice travels with the event and is null when completion comes from battles
			// through CompleteIteration.
			CommandsStreams.Main.OnNext(new ModelOrdealsEvent(Model, ModelOrdealsEvent.EventTypeE.Completed, this, forMoneyPrice));
		}

		public bool CompleteIteration()
		{
			if (IsCompleted)
				return true;
			// Without a condition the cap is 1.
			int o = _openCondition != null ? _openCondition.Count : 1;
			if (_numIter < o)
				_numIter++;
			// With Count 3, the first two calls raise _numIter to 1 and 2 and return false, and
			// the third reaches 3 and completes. Without a condition the first call completes, and
			// a Count of 0 or less completes at once because 0 >= Count.
			if (_openCondition == null || _numIter >= _openCondition.Count)
			{
				Complete();
				return true;
			}

			return false;
		}

		public bool CompleteForMoney(Transform sender)
		{
			if (IsCompleted)
				return false;

			// With no price the task is completed for free.
			if (Price != null)
			{
				// sender ? sender : null uses Unity's object truth test, so a destroyed Transform
				// is passed as plain null.
				var queryTransaction = ModelGame.I.Warehouse.QueryTakeResources(Price, string.Empty
					, sender ? sender : null);
				// If the warehouse cannot cover the price, nothing is taken and the task stays
				// open.
				if (!queryTransaction.IsCanBeDone)
					return false;

				queryTransaction.Take();
			}

			// Price is read again here, still reflecting the current NumIter, and is passed on in
			// the Completed event.
			Complete(Price == null ? null : new[] { Price });
			return true;
		}

		public void GetNearStats(ref NearStats stats, NearStats targetStats)
		{
			//PsyShotAddedHealth
			// ShieldAbsorbed
			// DamagePerSecond
			// Survival
			// TotalDamage
			// TotalDamagePlayer
			// TotalDamageAlly
			if (_openCondition == null)
				return;
			// Accuracy is tracked in PsyShotAddedHealth, matching OnFinishBattle, which checks
			// that battle stat for Accuracy; each other parameter updates its own field.
			switch (_openCondition.Param)
			{
				case ServerData.SearchPoint.FightResult.ParamTypeE.Accuracy:
					stats.PsyShotAddedHealth = NearValue(_openCondition.Value, stats.PsyShotAddedHealth, targetStats.PsyShotAddedHealth);
					break;
				case ServerData.SearchPoint.FightResult.ParamTypeE.ShieldDmgAbsorbed:
					stats.ShieldAbsorbed = NearValue(_openCondition.Value, stats.ShieldAbsorbed, targetStats.ShieldAbsorbed);
					break;
				case ServerData.SearchPoint.FightResult.ParamTypeE.DamagePerSecond:
					stats.DamagePerSecond = NearValue(_openCondition.Value, stats.DamagePerSecond, targetStats.DamagePerSecond);
					break;
				case ServerData.SearchPoint.FightResult.ParamTypeE.Survival:
					stats.Survival = NearValue(_openCondition.Value, stats.Survival, targetStats.Survival);
					break;
				case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamage:
					stats.TotalDamages = NearValue(_openCondition.Value, stats.TotalDamages, targetStats.TotalDamages);
					break;
				case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamagePlayer:
					stats.TotalDamagesPlayer = NearValue(_openCondition.Value, stats.TotalDamagesPlayer, targetStats.TotalDamagesPlayer);
					break;
				case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamageAlly:
					stats.TotalDamagesAlly = NearValue(_openCondition.Value, stats.TotalDamagesAlly, targetStats.TotalDamagesAlly);
					break;
				default:
					return;
			}
		}

		public void OnFinishBattle(FinishBattle msg)
		{
			if (msg.IsTestBattle)
				return;

			// IsActive needs both the level and acceptance, so battles before Accept never count.
			if (msg.Stats == null || IsCompleted || !IsActive)
				return;

			// Without a condition any qualifying battle counts, and one call to CompleteIteration
			// completes the task.
			if (_openCondition == null)
			{
				Model.FinishedOrdeals.Add(this);
				CompleteIteration();
				return;
			}

			var stats = msg.Stats;
			bool completed = false;
			// The parameter picks which battle stat is compared with Value; for example, Survival
			// with GreaterOrEqual and Value 50 counts a battle whose SurvivalPercent is 62.
			switch (_openCondition.Param)
			{
				case ServerData.SearchPoint.FightResult.ParamTypeE.Accuracy:
					completed = CmpValue(stats.PsyShotAddedHealth, _openCondition.Value, _openCondition.Operation);
					break;
				case ServerData.SearchPoint.FightResult.ParamTypeE.ShieldDmgAbsorbed:
					completed = CmpValue(stats.TotalAbsorbedDamages, _openCondition.Value, _openCondition.Operation);
					break;
				case ServerData.SearchPoint.FightResult.ParamTypeE.DamagePerSecond:
					completed = CmpValue(stats.DamagePerSecond, _openCondition.Value, _openCondition.Operation);
					break;
				case ServerData.SearchPoint.FightResult.ParamTypeE.Survival:
					completed = CmpValue(stats.SurvivalPercent, _openCondition.Value, _openCondition.Operation);
					break;
				case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamage:
					completed = CmpValue(stats.TotalDamages, _openCondition.Value, _openCondition.Operation);
					break;
				case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamagePlayer:
					completed = CmpValue(stats.TotalDamagesPlayer, _openCondition.Value, _openCondition.Operation);
					break;
				case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamageAlly:
					completed = CmpValue(stats.TotalDamagesAlly, _openCondition.Value, _openCondition.Operation);
					break;
				default:
					// An unknown parameter leaves the battle uncounted.
					return;
			}

			if (completed)
			{
				// Each successful battle adds one iteration, and the ordeal is also recorded in
				// FinishedOrdeals.
				CompleteIteration();
				Model.FinishedOrdeals.Add(this);
			}
		}

		public string OpenConditionOpText
		{
			get
			{
				if (_openCondition == null)
					return string.Empty;

				// Less and Greater use localized phrases and the other operations plain symbols; a
				// missing condition or an unknown operation gives an empty string.
				switch (_openCondition.Operation)
				{
					case ServerData.SearchPoint.FightResult.OpTypeE.Less:           return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextLess");
					case ServerData.SearchPoint.FightResult.OpTypeE.LessOrEqual:    return "<=";
					case ServerData.SearchPoint.FightResult.OpTypeE.Equal:          return "==";
					case ServerData.SearchPoint.FightResult.OpTypeE.Greater:        return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextMore");
					case ServerData.SearchPoint.FightResult.OpTypeE.GreaterOrEqual: return ">=";
				}
				return string.Empty;
			}
		}
		public string OpenConditionParamText
		{
			get
			{
				if (_openCondition == null)
					return string.Empty;

				switch (_openCondition.Param)
				{
					case ServerData.SearchPoint.FightResult.ParamTypeE.Accuracy:            return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextAccuracy");
					case ServerData.SearchPoint.FightResult.ParamTypeE.ShieldDmgAbsorbed:   return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextCrits");
					case ServerData.SearchPoint.FightResult.ParamTypeE.DamagePerSecond:     return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextDamagePerSecond");
					case ServerData.SearchPoint.FightResult.ParamTypeE.Survival:            return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextSurvival");
					case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamage:         return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextDamage");
					case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamagePlayer:   return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextDamagePlayer");
					case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamageAlly:     return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextDamageAlly");                
				}
				return string.Empty;
			}
		}

		//Справка: текст на ордере прогресса выполнения
		public string ProgressText
		{
			get
			{
				if (_openCondition == null)
					return string.Empty;
				// Fills the ExtraSearchConditionText phrase with, in order, the required iteration
				// count, the parameter text, the operation text and the threshold.
				return Utils.F(ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionText")
					, new object[] { TotalIter, OpenConditionParamText, OpenConditionOpText, _openCondition.Value });
			}
		}
		//секрет завершен
		public bool IsCompleted { get; private set; }
		//количество итераций или количество побед в боях необходимых для выполнения задания
		public int TotalIter { get { return _openCondition == null ? 0 : _openCondition.Count; } }
		//цена для покупки еще не выполненных итераций. Цена пропорциональна количеству оставшихся итераций
		public Tuple<ServerData.Item, int> Price
		{
			get
			{
				// Only the first price entry is used.
				var priceData = _data.Price != null && _data.Price.Length > 0 ? _data.Price[0] : null;
				// Count is scaled by the remaining iterations with integer division: Count 100,
				// TotalIter 4 and NumIter 1 give 100*3/4 = 75, and NumIter 3 gives 25. Without a
				// condition TotalIter is 0 and the full Count is charged.
				return priceData == null ? null : Tuple.Create(
					priceData.Item, TotalIter <= 0 ? priceData.Count : (priceData.Count * (TotalIter - NumIter)) / TotalIter);
			}
		}

		public int NumIter { get { return _numIter; } }
		//Локация где открывается секрет
		public ServerData.Location Location {get { return _data.Location; } }
		//заголовок секрета
		public string Title { get { return _data.Title; } }
		//id
		public int Id { get { return _data.Id; } }
		#region Serialization

		public static void Write(JsonSaver save, Ordeal ordeal)
		{
			// Only progress is saved, because the condition, price and title come from server data
			// when the ordeal is rebuilt.
			save.Add("completed", ordeal.IsCompleted);
			save.Add("accepted", ordeal.IsAccepted);
			save.Add("numIter", ordeal._numIter);
		}

		public static void Read(Dictionary<string, object> json, Ordeal ordeal)
		{
			// Saved entries without a matching ordeal are skipped.
			if (ordeal == null)
				return;
			
			// Fields are set directly, so loading publishes no Accept or Completed events.
			ordeal.IsCompleted = JsonUtils.JsonGetBool("completed", json, false);
			ordeal.IsAccepted = JsonUtils.JsonGetBool("accepted", json, false);
			ordeal._numIter = JsonUtils.JsonGetInt("numIter", json);
		}
		#endregion
	}
}
