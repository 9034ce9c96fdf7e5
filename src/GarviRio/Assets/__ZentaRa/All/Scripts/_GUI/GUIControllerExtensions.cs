// GUIController's calls the screens make in a shorter form.
public static class GUIControllerExtensions
{
	// The wait screen, hidden by whoever showed it (not by the next screen's loading).
	public static void ShowWaitScreen(this GUIController gui, string text)
	{
		gui.ShowWaitScreen(text, false);
	}
}
