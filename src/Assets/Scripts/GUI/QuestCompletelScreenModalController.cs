using Assets.Plugins.Common;
using Evolution.GameModel.Quests;
using UnityEngine;
using ColorsNames = Assets.Plugins.GameModel.Constants.ColorsNames;

// The "quest complete" message box of an assault quest: the quest's title and its rewards (the quest's drop),
// one cell each; a tap on a reward takes it (AssaultQuest.TakeDrop: into the warehouse) and closes the box,
// which runs the action given to Init.
public class QuestCompletelScreenModalController : ModalControllerBase
{
	public UILabel TitleLabel;
	public UIGrid RewardGrid;
	public GameObject RewardCellPrefab;

	AssaultQuest _quest;

	public void Init(AssaultQuest quest, ActionD onClosed)
	{
		_onClosed = onClosed;
		_quest = quest;
		if (TitleLabel != null)
			TitleLabel.text = quest.Quest.Title;

		var drop = quest.Drop;
		for (int i = 0; drop != null && i < drop.Count; i++)
		{
			// (the box is shown again for the next quest: its cells are used again)
			var cell = i < RewardGrid.transform.childCount ? RewardGrid.transform.GetChild(i).gameObject : Utils.MakeGameObj(RewardCellPrefab, RewardGrid.transform, "reward" + i);
			cell.GetComponent<PVPCellItem>().SetResItem(drop[i].Item1, drop[i].Item2, ColorsNames.Snow);
			cell.GetComponent<UIButtonMessage>().target = gameObject;
			cell.SetActive(true);
		}
		// Cells past the drop count are left over from an earlier quest, so they are hidden.
		for (int j = drop != null ? drop.Count : 0; j < RewardGrid.transform.childCount; j++)
			RewardGrid.transform.GetChild(j).gameObject.SetActive(false);
		RewardGrid.Reposition();
	}

	void OnRewardClick(GameObject sender)
	{
		// The sibling index is the drop index: cells are made in drop order under the grid, and
		// hidden ones sit past the drop's end.
		_quest.TakeDrop(sender.transform.GetSiblingIndex());
		close();
	}
}
