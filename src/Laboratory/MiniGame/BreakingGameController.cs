using Evolution.GameModel;
using Evolution.GameModel.LocationExplorer;
using UnityEngine;

/// <summary>
/// The "breaking" mini-game (screen BreakingGame): hacking a dominion, or a dominator hack on an exploration point.
/// Its launch parameters are set before the screen is shown.
/// </summary>
public class BreakingGameController : MonoBehaviour
{
	/// <summary>The dominion being broken into; null for an exploration point's game.</summary>
	public static ModelDominion Dominion;
	public static MinigameContext ExpContext;
	/// <summary>True when the caller set the timeout and chain below (an exploration point's game).</summary>
	public static bool IsManualSettings;
	public static float TimeoutInSec = 20;
	public static int ChainLength;
	/// <summary>How long each element of the chain is shown, ms.</summary>
	public static int ChainShowElementTime;
}
