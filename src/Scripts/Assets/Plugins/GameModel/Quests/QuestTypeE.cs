namespace Evolution.GameModel.Quests
{
	// The kinds of the model's quests: a fight (or an assault quest) against bot groups, collecting trash
	// points, a minigame, the runner, watching a video ad.
	public enum QuestTypeE
	{
		Fight,
		AssaultQuest,
		CollectTrashPoints,
		Minigame,
		Runner,
		VideoAd
	}
}
