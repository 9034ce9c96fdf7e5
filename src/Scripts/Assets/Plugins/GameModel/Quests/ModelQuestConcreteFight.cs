/*
 * Fight quest whose record lists concrete unit groups: one entry is picked at random and cached,
 * and the preview, the generated group and the battle all use that pick. Starting launches a
 * battle at the current location and clears the cached pick, so the next start draws a new group.
 */
using System.Linq;
using Evolution.Protocols.Locations;
using ServerData;
using Yarx;

namespace Evolution.GameModel.Quests
{
	internal class ModelQuestConcreteFight : ModelQuestFightBase
	{
		//=================================================================
		internal ModelQuestConcreteFight(Quest data, QuestTypeE questType)
			: base(data, questType)
		{
			_data = Data.Meta as Quest.KillConcreteUnitsGroups;
		}

		//=================================================================
		protected override UnitsGroup RegularGroup
		{
			get
			{
				// The kill-reward estimate needs a single known group, so it is only given when
				// exactly one group exists.
				if(_data.Groups.Count == 1)
					return _data.Groups[0].Group;
				return null;
			}
		}
		
		//=================================================================
		protected override bool StartImpl()
		{
			var group = Group;
			// Clears the cached pick before the battle starts, so the next preview or start draws
			// a new group.
			_group = null;
			return ModelGame.I.StartBattle(ModelGame.I.CurrentLocation, group.Group, this, group.Group.WaveRestrictions);
		}

		//=================================================================
		internal override Unit UnitForPreview
		{
			get
			{
				var bnds = Group.Group.Bots;
				// The preview prefers a boss, then a captain, and otherwise falls back to the
				// first bot in the group.
				var bn = Utils.Find(bnds, x => x.Type == UnitInGroup.TypeE.Boss);
				if(bn == null)
					bn = Utils.Find(bnds, x => x.Type == UnitInGroup.TypeE.Capitan);
				return bn == null 
					? bnds[0].Bot
					: bn.Bot;
			}
		}

		//=================================================================
		protected override void DestroyImpl()
		{

		}

		//=================================================================
		public override UnitsGroup GenerateGroup()
		{
			return Group == null ? null : Group.Group;
		}
		
		//=================================================================
		private Quest.KillConcreteUnitsGroups.KillConcreteUnitsGroupsEntry Group
		{
			get
			{
				// The first read draws an entry at random and caches it; with no groups it stays
				// null and is drawn again on the next read.
				if(_group != null)
					return _group;
				var grs = _data.Groups;
				if(grs != null && grs.Count > 0)
					_group = grs[Utils.Random(0, grs.Count)];
				return _group;
			}
		}

		//=================================================================
		private readonly Quest.KillConcreteUnitsGroups _data;
		//=================================================================
		private Quest.KillConcreteUnitsGroups.KillConcreteUnitsGroupsEntry _group;
	}
}
