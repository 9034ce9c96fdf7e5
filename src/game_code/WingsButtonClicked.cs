/// <summary>The wings button was tapped.</summary>
public sealed class WingsButtonClicked : Evolution.Protocols.Command
{
}
