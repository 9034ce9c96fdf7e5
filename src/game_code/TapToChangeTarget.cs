/// <summary>The player tapped an enemy to target it.</summary>
public sealed class TapToChangeTarget : Evolution.Protocols.Command
{
	public readonly int TargetUnitId;

	public TapToChangeTarget(int targetUnitId)
	{
		TargetUnitId = targetUnitId;
	}
}
