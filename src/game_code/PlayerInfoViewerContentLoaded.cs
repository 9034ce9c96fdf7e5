/// <summary>The player info viewer's units are loaded.</summary>
public sealed class PlayerInfoViewerContentLoaded : Evolution.Protocols.Command
{
}
