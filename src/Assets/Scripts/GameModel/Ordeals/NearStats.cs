namespace Evolution.GameModel.Ordeals
{
	// The best battle results so far toward the active ordeals' conditions (each the value nearest to its
	// target; -1 while none).
	public struct NearStats
	{
		public float Survival;
		public float DamagePerSecond;
		public int ShieldAbsorbed;
		public int TotalDamages;
		public int TotalDamagesPlayer;
		public int TotalDamagesAlly;
		public int PsyShotAddedHealth;
	}
}
