/// <summary>
/// Reports a drag on a unit render; IsFinished is fixed at construction.
/// </summary>
public sealed class GUIUnitRenderDrag : Evolution.Protocols.Command
{
    public GUIUnitRenderDrag(bool isFinished)
    {
        IsFinished = isFinished;
    }

    public bool IsFinished { get; private set; }
}
