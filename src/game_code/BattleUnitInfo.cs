using System;
using Evolution.GameModel;

namespace Evolution.Protocols
{
	/// <summary>
	/// Юнит, идущий в бой: его модель и способности (расходка), которые он несёт в бой
	/// </summary>
	internal sealed class BattleUnitInfo : IDisposable
	{
		internal sealed class AbilityInfo
		{
			internal readonly ServerData.Item Item;
			internal readonly int Count;

			internal AbilityInfo(ServerData.Item item, int count)
			{
				Item = item;
				Count = count;
			}
		}

		internal readonly ModelUnit Unit;
		internal readonly AbilityInfo[] Abilities;

		internal BattleUnitInfo(ModelUnit unit) : this(unit, new AbilityInfo[0])
		{
		}

		internal BattleUnitInfo(ModelUnit unit, AbilityInfo[] abilities)
		{
			Unit = unit;
			Abilities = abilities ?? new AbilityInfo[0];
		}

		public void Dispose()
		{
			Unit.Dispose();
		}
	}
}
