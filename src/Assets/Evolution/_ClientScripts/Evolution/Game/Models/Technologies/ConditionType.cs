namespace Evolution.GameModel.Technologies
{
	// The kinds of a technology's conditions; End stands for any kind when searching.
	public enum ConditionType
	{
		KillBot,
		KillBotOfKind,
		KillBotTag,
		Item,
		Puzzle,
		BreakGame,
		PlayerLevel,
		UseAbility,
		WinBattle,
		RejectedGrenade,
		Anomaly,
		KillPsyShot,
		KillSniperShot,
		KillDominator,
		Tech,
		Terraform,
		End
	}
}
