// Why the warehouse is given a bonus: the game's start, a new level, a promo code, the Ramadan event
// (the Ramadan bonus is shown to the player).
public enum AddBonusReasonE
{
	StartGame,
	Level,
	PromoCode,
	Ramadan
}
