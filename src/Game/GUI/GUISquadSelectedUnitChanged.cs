/// <summary>Another unit of the squad is selected.</summary>
public sealed class GUISquadSelectedUnitChanged : Evolution.Protocols.Command
{
	/// <summary>
	/// The unit selected before the change, and Current the unit selected now; both are stored as
	/// given.
	/// </summary>
	public readonly Evolution.GameModel.ModelUnit Previous;
	public readonly Evolution.GameModel.ModelUnit Current;

	public GUISquadSelectedUnitChanged(Evolution.GameModel.ModelUnit previous, Evolution.GameModel.ModelUnit current)
	{
		Previous = previous;
		Current = current;
	}
}
