/// <summary>The boss intro message was shown.</summary>
public sealed class GUIStartBossIntro : Evolution.Protocols.Command
{
}
