/// <summary>The pose button was tapped.</summary>
public sealed class SwitchPoseButtonClicked : Evolution.Protocols.Command
{
}
