using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.TimeEvents;

namespace Evolution.GameModel.Instances
{
	/// <summary>
	/// An instance (a mission place of the globe): its chain of missions, a battle on its arena against its units group,
	/// then a cooldown of Data.Cooldown minutes before the next attack.
	/// </summary>
	public class Instance : IDisposable
	{
		public readonly ModelInstances Owner;
		public readonly List<Mission> Missions = new List<Mission>();

		internal Instance(ModelInstances owner, ServerData.Instances data)
		{
			Owner = owner;
			Data = data;
			Cooldown = global::Assets.Plugins.TimeEvents.Main.CreateNonInternetTimeEvent();
			if (data.MissionChain != null)
			{
				foreach (var mission in data.MissionChain.Missions)
					Missions.Add(new Mission(this, mission));
			}
		}

		public void Dispose()
		{
			foreach (var mission in Missions)
				mission.Dispose();
		}

		internal ServerData.Instances Data { get; private set; }

		public int Id { get { return Data.Id; } }

		public ITimeEvent Cooldown { get; private set; }

		/// <summary>Open from the player's level Data.MinLevel on.</summary>
		public bool IsAvailable
		{
			get { return ModelGame.I.Player == null || ModelGame.I.Player.Level.CurrentValue >= Data.MinLevel; }
		}

		/// <summary>The tasks of all the missions.</summary>
		public int TotalMissionCount
		{
			get
			{
				int count = 0;
				foreach (var mission in Missions)
					count += mission.MissionCount;
				return count;
			}
		}

		/// <summary>The tasks done (their reward taken) of all the missions.</summary>
		public int CompletedMissionCount
		{
			get
			{
				int count = 0;
				foreach (var mission in Missions)
					count += Math.Min(mission.MissionIndex, mission.MissionCount);
				return count;
			}
		}

		/// <summary>Starts the instance's battle, unless it cools down or is closed; the cooldown starts with it.</summary>
		public bool Attack()
		{
			if (!Cooldown.Done || !IsAvailable)
				return false;

			var missionPoints = new int[Missions.Count];
			for (int i = 0; i < Missions.Count; i++)
				missionPoints[i] = Missions[i].IterNum;

			if (!ModelGame.I.StartBattleInInstance(this, Data.UnitGroup, Data.Arena, null, missionPoints))
				return false;

			Cooldown.Start(TimeSpan.FromMinutes(Data.Cooldown));
			CommandsStreams.Main.OnNext(new ModelInstancesEvent(this, ModelInstancesEvent.EventTypeE.InstAttack));
			return true;
		}

		public void Update(float deltaTime)
		{
			if (Cooldown.Update())
				CommandsStreams.Main.OnNext(new ModelInstancesEvent(this, ModelInstancesEvent.EventTypeE.InstCooldownEnd));
		}

		public void Write(JsonSaver save)
		{
			save.Add("cooldown", Cooldown.GetSerializationString());
			var list = save.AddList("missions");
			foreach (var mission in Missions)
				mission.Write(list.AddListElement());
		}

		public void Read(Dictionary<string, object> json)
		{
			Cooldown.StartFromSerializationString(JsonUtils.JsonTryGet("cooldown", json, string.Empty), false);
			var list = JsonUtils.GetList(json, "missions");
			if (list == null)
				return;
			for (int i = 0; i < list.Count && i < Missions.Count; i++)
			{
				var obj = list[i] as Dictionary<string, object>;
				if (obj != null)
					Missions[i].Read(obj);
			}
		}

		public override string ToString()
		{
			return string.Format("Instance[{0} {1}]", Data.Id, Data.Title);
		}
	}
}
