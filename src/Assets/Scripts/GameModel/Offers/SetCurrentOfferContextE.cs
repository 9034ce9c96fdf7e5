namespace Evolution.GameModel.Offers
{
	// Why an offer is made current: Normal (the offer timer or the player's level) counts in the metrics.
	public enum SetCurrentOfferContextE
	{
		Normal,
		Restore,
		Debug
	}
}
