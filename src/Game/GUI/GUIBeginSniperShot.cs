/// <summary>Aim a sniper shot.</summary>
public sealed class GUIBeginSniperShot : Evolution.Protocols.Command
{
}
