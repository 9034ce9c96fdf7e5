using System.Collections.Generic;

namespace Evolution.GameModel
{
	/// <summary>
	/// One entry of a location's attack history (ModelLocation.AttackHistory): a unit group of the location
	/// with its bots and, once it is killed, the reason of its death (null while it lives). The map reads its
	/// bosses from it.
	/// </summary>
	internal class UnitGroupAttack
	{
		internal class Unit
		{
			public readonly ServerData.UnitInGroup UnitInGroup;

			public Unit(ServerData.UnitInGroup unitInGroup)
			{
				UnitInGroup = unitInGroup;
			}

			public ServerData.Unit Data { get { return UnitInGroup.Bot; } }
		}

		public readonly ModelLocation.UnitGroupData Group;
		public readonly List<Unit> Units = new List<Unit>();

		public UnitGroupAttack(ModelLocation.UnitGroupData group)
		{
			Group = group;
			foreach (var bot in group.UnitsGroup.GroupId.Bots)
				Units.Add(new Unit(bot));
		}

		public bool IsBoss { get { return Group.IsBoss; } }

		public ModelLocation.UnitGroupData.DieReasonE? IsDie
		{
			get { return Group.IsDead ? Group.DieReason : (ModelLocation.UnitGroupData.DieReasonE?)null; }
		}
	}
}
