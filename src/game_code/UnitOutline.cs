/// <summary>Show or hide the outline of a unit.</summary>
public sealed class UnitOutline : Evolution.Protocols.Command
{
	public readonly int UnitId;
	public readonly bool Enabled;

	public UnitOutline(int unitId, bool enabled)
	{
		UnitId = unitId;
		Enabled = enabled;
	}
}
