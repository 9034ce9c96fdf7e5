/// <summary>
/// Command declared outside any namespace, holding a pause flag that only its constructor can set.
/// </summary>
public sealed class BattleFullPause : Evolution.Protocols.Command
{
    public bool Enabled { get; private set; }

    public BattleFullPause(bool enabled)
    {
        this.Enabled = enabled;
    }
}
