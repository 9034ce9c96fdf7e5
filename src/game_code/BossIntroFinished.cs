/// <summary>The boss intro has played.</summary>
public sealed class BossIntroFinished : Evolution.Protocols.Command
{
}
