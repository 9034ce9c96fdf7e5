using UnityEngine;

/// <summary>
/// Правый нижний угол HUD боя (выстрел, снайперский режим); обучение показывает на кнопку снайпера
/// </summary>
public class BattleBottomRightController : MonoBehaviour
{
	public UISprite SpriteSniper;
}
