/// <summary>The full reload was asked for; CanGetBonus: a well timed tap may earn the fast reload bonus.</summary>
public sealed class FullReloadClicked : Evolution.Protocols.Command
{
	public readonly bool CanGetBonus;

	public FullReloadClicked(bool canGetBonus)
	{
		CanGetBonus = canGetBonus;
	}
}
