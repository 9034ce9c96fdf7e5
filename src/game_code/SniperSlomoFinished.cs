/// <summary>The slow motion of a sniper shot ended.</summary>
public sealed class SniperSlomoFinished : Evolution.Protocols.Command
{
}
