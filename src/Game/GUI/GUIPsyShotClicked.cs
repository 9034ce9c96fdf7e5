/// <summary>The psy shot button was tapped.</summary>
public sealed class GUIPsyShotClicked : Evolution.Protocols.Command
{
}
