namespace Evolution.Protocols.BattleOut
{
	/// <summary>The battle is paused by the player or by a dialog; ShowPauseGUI: open the pause screen.</summary>
	public sealed class PauseClicked : Command
	{
		public readonly bool ShowPauseGUI;

		public PauseClicked(bool showPauseGUI)
		{
			ShowPauseGUI = showPauseGUI;
		}
	}
}
