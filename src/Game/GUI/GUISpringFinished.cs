/// <summary>The map has sprung back into place.</summary>
public sealed class GUISpringFinished : Evolution.Protocols.Command
{
}
