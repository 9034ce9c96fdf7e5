using Evolution.GameModel;
using UnityEngine;

/// <summary>
/// Большая полоса здоровья в HUD боя для юнита своей роли (игрок)
/// </summary>
public class BigHpBar : MonoBehaviour, IHealthBar
{
	public ModelUnit.RoleE Role;
	public UISlider Bar;
	public UILabel Health;

	public void SetHealth(float health01, int realHp)
	{
		if (Bar != null)
		{
			Bar.sliderValue = Mathf.Clamp01(health01);
		}
		if (Health != null)
		{
			Health.text = realHp.ToString();
		}
	}

	public void SetInTarget(bool isInTarget)
	{
	}
}
