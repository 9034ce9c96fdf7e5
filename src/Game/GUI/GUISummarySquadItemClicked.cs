/// <summary>A unit of the squad summary was tapped.</summary>
public sealed class GUISummarySquadItemClicked : Evolution.Protocols.Command
{
	public readonly Evolution.GameModel.ModelUnit Unit;

	public GUISummarySquadItemClicked(Evolution.GameModel.ModelUnit unit)
	{
		Unit = unit;
	}
}
