/*
 * Quest variant that CreateQuest chooses when the record has a trash point: starting it always
 * succeeds, it has nothing to clean up, and it exposes the record's trash point.
 */
using System;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using Yarx;

namespace Evolution.GameModel.Quests
{
	internal class ModelQuestCollectTrashPoints : ModelQuest
	{
		//=================================================================
		public ModelQuestCollectTrashPoints(Quest data) : base(data)
		{
		}
		
		//=================================================================
		protected override void DestroyImpl()
		{

		}


		//=================================================================
		protected override bool StartImpl()
		{
			// Start therefore succeeds whenever the base count check passes.
			return true;
		}

		public override QuestTypeE Type
		{
			get { return QuestTypeE.CollectTrashPoints; }
		}

		//=================================================================
		internal TrashPoint TrashPoint {
			get	{ return Data.TrashPoint; }
		}
	}
}
