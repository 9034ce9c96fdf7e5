namespace Evolution.Protocols
{
	/// <summary>A message of the game's streams (CommandsStreams): each kind of message is a class
	/// of its own, subscribers pick theirs by type.</summary>
	public abstract class Command
	{
		/// <summary>What the sender adds for the receiver (e.g. the button that asked for it).</summary>
		public object Tag { get; protected set; }
	}
}
