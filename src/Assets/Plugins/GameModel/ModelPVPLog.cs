namespace Evolution.Client
{
	// The PvP log's metric ids: the time bought to speed up the PvP search (the buy-time metric).
	public static class ModelPVPLog
	{
		public const int EVENTID_BUYTIME = 225;
	}
}
