/// <summary>The sniper shot is ready.</summary>
public sealed class GUISniperShotReady : Evolution.Protocols.Command
{
}
