using Evolution.Protocols.Game;

namespace Evolution.GameModel.Technologies
{
	// A part of the tech tree told of the tree's own events (e.g. a condition waiting for another technology).
	public interface IInternalEventListener
	{
		/// <summary>
		/// Called with each event of the tree; msg names which one happened.
		/// </summary>
		void OnEvent(ModelTechTreeEvent msg);
	}
}
