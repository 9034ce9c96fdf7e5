/// <summary>A unit finished its run.</summary>
public sealed class RunFinished : Evolution.Protocols.Command
{
	public readonly int UnitId;

	public RunFinished(int unitId)
	{
		UnitId = unitId;
	}
}
