/// <summary>Fire the sniper shot at this angle.</summary>
public sealed class GUIExecuteSniperShot : Evolution.Protocols.Command
{
	public readonly float Angle;

	public GUIExecuteSniperShot(float angle)
	{
		Angle = angle;
	}
}
