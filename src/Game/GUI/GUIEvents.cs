/// <summary>
/// Marks a GUI switch with its current and next GUIType and gives readable text through ToString.
/// The companion GUIFinishSwitch carries no data, and its ToString reads GUIController.I.CurrentGUI
/// at call time.
/// </summary>
public sealed class GUIAfterSwitch : Evolution.Protocols.Command
{
    public GUIAfterSwitch(GUIType current, GUIType next)
    {
        Current = current;
        Next = next;
    }

    public GUIType Current { get; private set; }
    public GUIType Next { get; private set; }

    public override string ToString()
    {
        return string.Format("---> GUIAfterSwitch: Current: {0}, Next: {1}", Current, Next);
    }
}

public sealed class GUIFinishSwitch : Evolution.Protocols.Command
{
    public GUIFinishSwitch()
    {

    }

    public override string ToString()
    {
        return string.Format("---> GUIFinishSwitch: Current: {0}", GUIController.I.CurrentGUI);
    }
}
