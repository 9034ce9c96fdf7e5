namespace Evolution.GameModel.Technologies
{
	// What a completed technology opens: an upgrade, a building, an analytical centre research, an item,
	// an anomaly drop, a battle attack style.
	public enum DiscoveryType
	{
		Upgrade,
		Building,
		AnalyticalCenter,
		Item,
		AnomalyDrop,
		AttackStyle,
		BattleStyleAttack = AttackStyle
	}
}
