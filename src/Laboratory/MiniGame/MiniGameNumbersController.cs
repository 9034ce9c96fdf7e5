using Evolution.GameModel.LocationExplorer;
using UnityEngine;

/// <summary>
/// Мини-игра взлома "цепочка чисел" (экран MiniGame2): её параметры задаёт точка исследования перед запуском
/// </summary>
public class MiniGameNumbersController : MonoBehaviour
{
	public static MinigameContext ExpContext;
	public static float TimeoutInSec = 20;
	public static int ChainLength;
	/// <summary>Сколько показывается каждое число цепочки, мс</summary>
	public static int ChainShowElementTime;
}
