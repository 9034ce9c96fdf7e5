/// <summary>An ability button was tapped.</summary>
public sealed class GUIAbilityCommand : Evolution.Protocols.Command
{
	public readonly ServerData.Item AbilityItem;

	public GUIAbilityCommand(ServerData.Item abilityItem)
	{
		AbilityItem = abilityItem;
	}
}
