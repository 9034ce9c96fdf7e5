/// <summary>The squad changed on its screen.</summary>
public sealed class GUISquadStateChanged : Evolution.Protocols.Command
{
}
