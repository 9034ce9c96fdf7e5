/*
 * Holds one Ordeal per search point in the server data and feeds them battle results and level
 * changes from CommandsStreams.Main. Non-test battles go to each active ordeal, and level-ups that
 * cross a required level raise HasNews. The news methods publish a ModelOrdealsEvent only when the
 * flag changes, and the static Write and Read persist the flag and each ordeal's progress by id.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Game;
using UnityEngine;
using Yarx;
using Yarx.Collections;

namespace Evolution.GameModel.Ordeals
{
	public class ModelOrdeals : IDisposable
	{
		CompositeDisposable _subscriptions;
		List<Ordeal> _finishedOrdeals = new List<Ordeal>();

		public ModelOrdeals()
		{
			Ordeals = new List<Ordeal>();
			Invalidate();

			_subscriptions = new CompositeDisposable();
			_subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<PlayerLevelChanged>(OnPlayerLevelChanged));
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		void OnFinishBattle(FinishBattle msg)
		{
			if (msg.IsTestBattle)
				return;
			
			// Iterating a snapshot keeps the second loop independent of changes to Ordeals while
			// ordeals complete and publish events.
			List<Ordeal> ordeals = new List<Ordeal>();
			foreach (var o in this.Ordeals)
			{
				if (o.IsActive)
					ordeals.Add(o);
			}

			foreach (var o in ordeals)
			{
				o.OnFinishBattle(msg);
			}
		}

		void OnPlayerLevelChanged(PlayerLevelChanged msg)
		{
			foreach (var ordeal in this.Ordeals)
			{
				// The range is inclusive at both ends, so going from level 4 to 5 flags news for
				// an ordeal requiring 4 or 5; one match is enough because NewsUpdated acts only
				// once.
				if (ordeal.LevelReq >= msg.LastLevel && ordeal.LevelReq <= msg.NewLevel)
				{
					NewsUpdated();
					break;
				}
			}
		}
		#region Flash

		public void Reset()
		{
			Invalidate();
		}

		public void Invalidate()
		{
			// Rebuilding creates fresh Ordeal instances, so acceptance and iteration progress are
			// lost unless Read runs afterwards; HasNews is set directly and no event is published.
			this.Ordeals.Clear();
			HasNews = true;
			
			foreach (var entity in ModelGame.I.ServerData.SearchPoints)
				this.Ordeals.Add(new Ordeal(this, entity.Value));
		}

		public Ordeal GetOrdeal(int id)
		{
			return this.Ordeals.Find((item) => item.Id == id);
		}
		
		internal Ordeal GetOrdealByLocation(ModelLocation loca)
		{
			return this.Ordeals.Find((item) => item.Location != null && loca.CompareId(item.Location.Id));
		}

		internal ModelLocation GetLocationByOrdeal(Ordeal ordeal)
		{
			return ordeal.Location == null ? null : ModelGame.I.Globe.Map.GetLocation(ordeal.Location.Id);
		}

		public List<Ordeal> GetActiveOrdeals()
		{
			var result = new List<Ordeal>();
			// Here active means opened and not completed, which differs from Ordeal.IsActive
			// because acceptance is not required.
			foreach (var item in Ordeals)
				if (item.IsOpened && !item.IsCompleted)
					result.Add(item);
			return result;
		}

		public List<Ordeal> Ordeals { get; private set; }

		public List<Ordeal> FinishedOrdeals { get { return _finishedOrdeals; } }
		#endregion

		public void NewsUpdated()
		{
			if (HasNews)
				return;
			HasNews = true;
			CommandsStreams.Main.OnNext(new ModelOrdealsEvent(this, ModelOrdealsEvent.EventTypeE.News, null));
		}

		public void NewsAccepted()
		{
			if (!HasNews)
				return;
			HasNews = false;
			CommandsStreams.Main.OnNext(new ModelOrdealsEvent(this, ModelOrdealsEvent.EventTypeE.NewsAccepted, null));
		}
		//требуется ли игроку обратить внимание на компонент и интерфейс "Экстрасенсорные поиски". Если есть еше не прочитанные статьи с условиями достижения целей
		public bool HasNews { get; private set; }

		public void GetNearStats(out NearStats stats, NearStats target)
		{
			//PsyShotAddedHealth
			//ShieldAbsorbed
			//DamagePerSecond
			//Survival
			//TotalDamage
			stats.ShieldAbsorbed = -1;
			stats.Survival = -1;
			stats.DamagePerSecond = -1;
			stats.TotalDamages = -1;
			stats.TotalDamagesPlayer = -1;
			stats.TotalDamagesAlly = -1;
			stats.PsyShotAddedHealth = -1;

			// -1 is the empty marker that Ordeal.NearValue recognises; a field still at -1
			// afterwards means no active ordeal has a condition on that stat.
			var ordeals = GetActiveOrdeals();
			foreach (var ordeal in ordeals)
				if (ordeal.IsActive)
					ordeal.GetNearStats(ref stats, target);
		}
		#region Serialization

		public static void Write(JsonSaver save, ModelOrdeals model)
		{
			save.Add("hasNews", model.HasNews);

			var root = save.AddList("ordeals");
			foreach (var ordeal in model.Ordeals)
			{
				var t = root.AddListElement();
				// The id is written next to each ordeal's fields so Read can match entries to
				// ordeals rebuilt from server data.
				t.Add("id", ordeal.Id);
				Ordeal.Write(t, ordeal);
			}
		}
		
		public static void Read(Dictionary<string, object> json, ModelOrdeals model)
		{
			if (model == null)
				return;
			var hasNews = JsonUtils.JsonGetBool("hasNews", json, false);

			foreach (Dictionary<string, object> ordealData in (List<object>)json["ordeals"])
			{
				var id = JsonUtils.JsonGetInt("id", ordealData);
				// An id with no matching ordeal yields null, which Ordeal.Read ignores.
				var ordeal = model == null ? null : model.GetOrdeal(id);

				Ordeal.Read(ordealData, ordeal);
			}
			// HasNews is restored directly, so loading publishes no news event.
			model.HasNews = hasNews;
		}
		#endregion
	}
}
