/// <summary>The dialog was tapped; Questions: the questions shown, if any.</summary>
public sealed class GUIDialogClicked : Evolution.Protocols.Command
{
	public readonly GUIController.QuestionsData Questions;

	public GUIDialogClicked(GUIController.QuestionsData questions)
	{
		Questions = questions;
	}
}
