using Evolution.GameModel.Quests;
using UnityEngine;

// The "quest complete" message box of an assault quest: the quest's title; the reward is taken from the
// location. Closing it runs the action given to Init.
public class QuestCompletelScreenModalController : ModalControllerBase
{
	public UILabel TitleLabel;

	public void Init(AssaultQuest quest, ActionD onClosed)
	{
		_onClosed = onClosed;
		if (TitleLabel != null)
			TitleLabel.text = quest.Quest.Title;
	}
}
