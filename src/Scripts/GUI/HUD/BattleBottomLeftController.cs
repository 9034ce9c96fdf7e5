using UnityEngine;

/// <summary>
/// Левый нижний угол HUD боя; обучение (присесть) ищет его на экране
/// </summary>
public class BattleBottomLeftController : MonoBehaviour
{
}
