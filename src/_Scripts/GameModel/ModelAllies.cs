using System.Collections.Generic;
using ServerData;

namespace Evolution.GameModel
{
	/// <summary>
	/// Союзники игрока: нанятые юниты (сохраняются как "myUnits") и кто из них в отряде
	/// </summary>
	internal class ModelAllies
	{
		private readonly List<ModelUnit> _units;

		internal ModelAllies() : this(new List<ModelUnit>())
		{
		}

		internal ModelAllies(List<ModelUnit> myUnits)
		{
			_units = myUnits ?? new List<ModelUnit>();
		}

		internal IEnumerable<ModelUnit> Units
		{
			get { return _units; }
		}

		internal List<ModelUnit> UnitsList
		{
			get { return _units; }
		}

		/// <summary>
		/// Есть ли среди союзников юнит с этим id прототипа
		/// </summary>
		internal bool IsIn(int id)
		{
			return _units.Exists(x => x.Id == id);
		}

		/// <summary>
		/// Нанимает юнита; null, если такой уже есть
		/// </summary>
		internal ModelUnit AddUnitToMyUnits(Player proto)
		{
			if (proto == null || IsIn(proto.Id))
			{
				return null;
			}
			ModelUnit unit = new ModelUnit(proto);
			unit.SquadStatus = SquadMemberStatus.New;
			_units.Add(unit);
			return unit;
		}

		internal List<ModelUnit> GetInSquadUnits()
		{
			return _units.FindAll(x => x.SquadStatus == SquadMemberStatus.InSquad);
		}

		internal ModelUnit GetFirstUnitInSquad()
		{
			return _units.Find(x => x.SquadStatus == SquadMemberStatus.InSquad);
		}

		/// <summary>
		/// Живой юнит отряда
		/// </summary>
		internal ModelUnit GetInSquadUnit()
		{
			return _units.Find(x => x.SquadStatus == SquadMemberStatus.InSquad && x.Health.CurrentValue > 0);
		}

		internal int GetUnitIndex(ModelUnit unit)
		{
			return _units.IndexOf(unit);
		}

		/// <summary>
		/// Новая игра: союзников нет
		/// </summary>
		internal void RestartGame()
		{
			foreach (ModelUnit unit in _units)
			{
				unit.Dispose();
			}
			_units.Clear();
		}

		/// <summary>
		/// Союзники, нанятые через друзей, просят рассказать о себе на стене Facebook
		/// </summary>
		internal void CheckFacebookPostToWall()
		{
			foreach (ModelUnit unit in _units)
			{
				if (unit.IsNeedPostToFacebookFall)
				{
					unit.TryPostToFacebookWall();
				}
			}
		}
	}
}
