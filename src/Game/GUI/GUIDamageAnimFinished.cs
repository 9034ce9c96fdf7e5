/// <summary>The damage animation of a unit has played.</summary>
public sealed class GUIDamageAnimFinished : Evolution.Protocols.Command
{
	public readonly int UnitId;

	public GUIDamageAnimFinished(int unitId)
	{
		UnitId = unitId;
	}
}
