/// <summary>
/// Reports a camera mode switch together with the UnitController it concerns; only the constructor
/// can set State and Unit.
/// </summary>
public class CameraStateChanged : Evolution.Protocols.Command
{
    public enum CameraState
    {
        Default,
        BotOnNearDistance
    }

    public CameraStateChanged(CameraState state, UnitController unit)
    {
        State = state;
        Unit = unit;
    }

    public CameraState State { get; private set; }
    public UnitController Unit { get; private set; }

    public object AdrenalineDialogShowed;
}
