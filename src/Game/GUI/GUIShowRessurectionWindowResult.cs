/// <summary>The player's answer to the resurrection offer.</summary>
public sealed class GUIShowRessurectionWindowResult : Evolution.Protocols.Command
{
	public readonly ResultE Result;

	public GUIShowRessurectionWindowResult(ResultE result)
	{
		Result = result;
	}

	public enum ResultE
	{
		Ressurect,
		Cancel,
	}
}
