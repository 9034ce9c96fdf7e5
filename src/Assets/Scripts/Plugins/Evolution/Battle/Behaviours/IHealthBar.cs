/// <summary>
/// Полоса здоровья юнита в бою (над ботом или большая полоса игрока в HUD)
/// </summary>
internal interface IHealthBar
{
	void SetHealth(float health01, int realHp);
	void SetInTarget(bool isInTarget);
}
