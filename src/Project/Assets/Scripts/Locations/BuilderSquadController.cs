using System.Collections.Generic;
using UnityEngine;

namespace Evolution.GameModel
{
	/// <summary>
	/// The player's builder squads (ModelGame.BuildSquadCount of them, ModelGame.BuildSquadInWork busy): a building
	/// process (construction, repair, workshop, training, upgrade, supply, research, rocket) needs a free squad.
	/// Without one the player is offered to buy another squad (up to MaxBuildSquadCount).
	/// Each squad is a slot telling which building it works for.
	/// </summary>
	public class BuilderSquadController
	{
		public enum SlotStatus
		{
			Free,
			Busy,
			Wait,
		}

		public enum ProcessType
		{
			ConstructBuilding,
			RepeairBuilding,
			WorkshopProduce,
			AllyTraining,
			WeaponUpgrade,
			Supply,
			TechLearn,
			RocketMake,
		}

		public class SquadSlot
		{
			internal ModelBuilding Building;
			public SlotStatus Status = SlotStatus.Free;
			public ProcessType Type;
		}

		private static BuilderSquadController _i;

		public static BuilderSquadController I
		{
			get { return _i ?? (_i = new BuilderSquadController()); }
		}

		private readonly List<SquadSlot> _slots = new List<SquadSlot>();

		/// <summary>One slot a squad the player has.</summary>
		public List<SquadSlot> Slots
		{
			get
			{
				while (_slots.Count < ModelGame.I.BuildSquadCount)
					_slots.Add(new SquadSlot());
				return _slots;
			}
		}

		/// <summary>
		/// True (and a slot taken for the building's process) when a squad is free; else offers to buy a squad,
		/// or says that all squads are at work, at the sender.
		/// </summary>
		internal bool IsFreeSlotAvaliable(GameObject sender, ModelBuilding building, ProcessType type)
		{
			var game = ModelGame.I;
			if (game.BuildSquadInWork < game.BuildSquadCount)
			{
				var slot = Slots.Find(x => x.Status == SlotStatus.Free) ?? Slots.Find(x => x.Building == building);
				if (slot != null)
				{
					slot.Building = building;
					slot.Type = type;
					slot.Status = SlotStatus.Busy;
				}
				return true;
			}

			var point = sender == null ? Vector3.zero : GUIController.CalculateScreenPoint(sender);
			if (game.BuildSquadCount < game.MaxBuildSquadCount)
			{
				string price = string.Empty;
				foreach (var res in game.ServerData.Settings.SecondBuildGroupPrice)
					price += ResourceCounterController.GetItemIcon(res.Item) + res.Count;

				GUIController.I.ShowMessageBoxText(
					game.ServerData.GetPhrase("BuildingBuySquad"),
					game.ServerData.GetPhrase("Cancel"),
					game.ServerData.GetPhrase("Buy") + " " + price,
					null,
					() => { game.BuyBuildSquad(); },
					false, false, point);
			}
			else
			{
				GUIController.I.ShowMessageBoxText(
					game.ServerData.GetPhrase("BuildingMaxSquad"),
					game.ServerData.GetPhrase("Cancel"),
					null, false, point);
			}
			return false;
		}

		/// <summary>The slot's process is over (its time ran out, or it was ended at once): the squad is free again.</summary>
		public void FinishProcess(SquadSlot slot, bool immediately)
		{
			if (slot == null)
				return;
			slot.Building = null;
			slot.Status = SlotStatus.Free;
		}
	}
}
