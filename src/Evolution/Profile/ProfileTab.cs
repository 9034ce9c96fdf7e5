// The pages of the profile screen: the player's summary and memo, the equipment slots and the squad.
public enum ProfileTab
{
	None,
	Summary,
	Memo,
	Armor,
	Helmet,
	Weapon,
	Weapon2,
	Squad
}
