/// <summary>The second ability button was tapped.</summary>
public sealed class GUISecondAbilityClicked : Evolution.Protocols.Command
{
}
