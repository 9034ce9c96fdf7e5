/// <summary>Hide the sniper target.</summary>
public sealed class GUIHideSniperTarget : Evolution.Protocols.Command
{
}
