namespace Evolution.GameModel.Ordeals
{
	/// <summary>
	/// Итоги боя, с которыми сравнивают цели испытаний: ближайшие к итогам боя значения целей
	/// (-1 - такой цели нет)
	/// </summary>
	public struct NearStats
	{
		public int ShieldAbsorbed;
		public float DamagePerSecond;
		public float Survival;
		public int TotalDamages;
		public int TotalDamagesPlayer;
		public int TotalDamagesAlly;
		public int PsyShotAddedHealth;
	}
}
