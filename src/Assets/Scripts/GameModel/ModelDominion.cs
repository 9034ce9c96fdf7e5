using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.TimeEvents;
using Assets.Plugins.TiledLocation;
using Evolution.Protocols;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using Yarx;

namespace Evolution.GameModel
{
	/// <summary>
	/// The dominion of a location: a dominator that captures the terraformed location (when the globe's dominator
	/// timer ends, with the chance of SettingsDominion.Probs for the number of locations of the map captured already),
	/// holds it for SettingsDominion.Duration minutes and is released by a bomb, by the hacking (breaking) game or by time.
	/// </summary>
	public class ModelDominion : IDisposable
	{
		private CompositeDisposable _subscriptions;

		internal readonly ModelLocation Location;

		internal ModelDominion(ModelLocation location)
		{
			Location = location;
			Timer = global::Assets.Plugins.TimeEvents.Main.CreateNonInternetTimeEvent();
			Invalidate();

			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<BreakingGameWin>(OnBreakingGameWin),
				CommandsStreams.Main.Subscribe<IncreaseGameTime>(OnIncreaseGameTime),
			};
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private SettingsDominion Settings { get { return ModelGame.I.ServerData.SettingsDominion; } }

		internal ModelMap Map { get { return Location.Map; } }

		public ITimeEvent Timer { get; private set; }

		public bool IsCaptured { get; private set; }

		public bool IsDropSpawned { get; private set; }

		public bool DominionEnabled { get { return Location.Data.DominionEnabled; } }

		public string ZoneName { get { return Location.Data.DominionZone; } }

		public MaskData Zone { get; private set; }

		public Tuple<int, int> Coord { get; private set; }

		public string SwfName { get { return Settings.SwfName; } }

		public Npc Npc { get { return Settings.Npc; } }

		public string Replica { get { return Settings.Replica; } }

		public Bonus Drop { get { return Settings.Drop; } }

		/// <summary>How long the dominator holds the location.</summary>
		public TimeSpan CaptureDuration { get { return new TimeSpan(0, Settings.Duration, 0); } }

		private void Invalidate()
		{
			Zone = ZoneName == string.Empty ? null : Location.GetZoneMaskByName(ZoneName, -1);
			Coord = Zone == null ? null : Zone.GetCenter();
			SetCaptured(false);
			IsDropSpawned = false;
			Timer.ForceDone();
		}

		public void Restart()
		{
			Invalidate();
		}

		public void Write(JsonSaver save)
		{
			save.Add("captured", IsCaptured);
			save.Add("timer", Timer.GetSerializationString());
		}

		public void Read(Dictionary<string, object> json)
		{
			if (json == null)
				return;

			var captured = JsonUtils.JsonGetBool("captured", json, false);
			var timerString = JsonUtils.JsonTryGet("timer", json, string.Empty);

			SetCaptured(captured);
			Timer.StartFromSerializationString(captured ? timerString : string.Empty, false);
		}

		public void Update(float deltaTime)
		{
			if (Timer.Update() || (IsCaptured && Timer.Done))
				Release(DominionEvent.EventTypeE.ReleasedTime);
		}

		private void SetCaptured(bool value)
		{
			if (IsCaptured == value)
				return;

			IsCaptured = value;
			if (value)
				Map.DominionCount++;
			else
				Map.DominionCount--;
		}

		/// <summary>The dominator takes the location, if it can hold one.</summary>
		public bool Capture()
		{
			if (IsCaptured || !DominionEnabled || Coord == null || !Location.IsTerraformed)
				return false;

			SetCaptured(true);
			IsDropSpawned = false;
			Timer.Start(CaptureDuration);
			CommandsStreams.Main.OnNext(new DominionEvent(this, DominionEvent.EventTypeE.Captured));
			if (!Location.Focused)
				ModelGame.I.Globe.NewsUpdated();
			return true;
		}

		private void Release(DominionEvent.EventTypeE reason)
		{
			if (!IsCaptured)
				return;

			SetCaptured(false);
			Timer.ForceDone();
			CommandsStreams.Main.OnNext(new DominionEvent(this, reason));
		}

		/// <summary>The dominator is killed by the ZRK's bomb.</summary>
		public void ReleaseBomb()
		{
			Release(DominionEvent.EventTypeE.ReleasedBomb);
		}

		internal void SpawnDrop(Tuple<int, int> coord, Tuple<Item, int>[] drop)
		{
			if (IsDropSpawned)
				return;

			IsDropSpawned = true;
			if (drop != null)
				Location.SpawnDrop(drop, coord, BonusGenerator.DropTypeE.AutoTake);
		}

		private void OnBreakingGameWin(BreakingGameWin msg)
		{
			if (msg.Dominion == this)
				Release(DominionEvent.EventTypeE.ReleasedHack);
		}

		private void OnIncreaseGameTime(IncreaseGameTime msg)
		{
			if (IsCaptured && Timer.EatTime(new TimeSpan(0, 0, (int)msg.AddTime.TotalSeconds), true))
				Release(DominionEvent.EventTypeE.ReleasedTime);
		}

		/// <summary>
		/// The globe's dominator timer ended: with the chance that SettingsDominion.Probs give for the dominions
		/// the map holds now, a dominator captures one free terraformed location of the map (up to SettingsDominion.MaxLevel
		/// of the player, when set).
		/// </summary>
		internal static bool TryStartDominator(ModelMap map)
		{
			var settings = ModelGame.I.ServerData.SettingsDominion;
			if (map == null || settings == null || settings.Probs == null)
				return false;
			if (settings.MaxLevel > 0 && ModelGame.I.Player.Level.CurrentValue > settings.MaxLevel)
				return false;

			var prob = ModelSabotage.GetProb(ModelSabotage.SortProbs(settings.Probs), map.DominionCount, false);
			if (prob == null || UnityEngine.Random.value*100 >= prob.RespProb)
				return false;

			var free = map.Locations.FindAll(x => x.Dominion != null && !x.Dominion.IsCaptured && x.Dominion.DominionEnabled
				&& x.Dominion.Coord != null && x.IsTerraformed);
			if (free.Count == 0)
				return false;

			return free[UnityEngine.Random.Range(0, free.Count)].Dominion.Capture();
		}
	}
}
