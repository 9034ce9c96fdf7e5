namespace Evolution.Client
{
	// The player viewer opened from a list that does not know the player's country.
	public static class ModelPVPExtensions
	{
		public static void StartPVPInfoViewer(this ModelPVP pvp, PlayerProxy.UserData userData, int uid)
		{
			pvp.StartPVPInfoViewer(userData, uid, string.Empty);
		}
	}
}
