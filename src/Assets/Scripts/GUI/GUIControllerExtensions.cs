// GUIController's calls the screens make in a shorter form.
public static class GUIControllerExtensions
{
	// The wait screen, hidden when the next screen has come in (MainMenuController and PairGameWindowExit switch
	// screens after it and hide nothing), or earlier by whoever showed it.
	public static void ShowWaitScreen(this GUIController gui, string text)
	{
		gui.ShowWaitScreen(text, true);
	}

	// A message box with an OK button that only closes it.
	public static void ShowMessageBox(this GUIController gui, string textPhraseId)
	{
		gui.ShowSimpleMessage(textPhraseId);
	}

	/// <summary>
	/// A message box with one OK button (the server's "OK" phrase) that only closes it; the text is
	/// shown as given, not looked up as a phrase.
	/// </summary>
	public static void ShowMessageBoxText(this GUIController gui, string text)
	{
		gui.ShowMessageBoxText(text, ModelGame.I.ServerData.GetPhrase("OK"), () => { }, false);
	}

	// A message box with one plain (green) button that only closes it.
	public static void ShowMessageBoxText(this GUIController gui, string text, string buttonText)
	{
		gui.ShowMessageBoxText(text, buttonText, () => { }, false);
	}

	/// <summary>
	/// One plain (green) button; text and buttonText are shown as given, and the button runs
	/// buttonAction.
	/// </summary>
	public static void ShowMessageBoxText(this GUIController gui, string text, string buttonText, ActionD buttonAction)
	{
		gui.ShowMessageBoxText(text, buttonText, buttonAction, false);
	}

	/// <summary>
	/// The phrase-id form: both ids are looked up as phrases, and the one button only closes the
	/// box.
	/// </summary>
	public static void ShowMessageBox(this GUIController gui, string textPhraseId, string buttonPhraseId)
	{
		gui.ShowMessageBox(textPhraseId, buttonPhraseId, () => { }, false);
	}

	// Two plain (green) buttons.
	public static void ShowMessageBoxText(this GUIController gui, string text, string button1Text, string button2Text, ActionD button1Action, ActionD button2Action)
	{
		gui.ShowMessageBoxText(text, button1Text, button2Text, button1Action, button2Action, false, false);
	}

	/// <summary>
	/// Like the one above, but the button also runs buttonAction.
	/// </summary>
	public static void ShowMessageBox(this GUIController gui, string textPhraseId, string buttonPhraseId, ActionD buttonAction)
	{
		gui.ShowMessageBox(textPhraseId, buttonPhraseId, buttonAction, false);
	}

	// Two buttons, both plain (green).
	public static void ShowMessageBox(this GUIController gui, string textPhraseId, string button1PhraseId, string button2PhraseId, ActionD button1Action, ActionD button2Action)
	{
		gui.ShowMessageBox(textPhraseId, button1PhraseId, button2PhraseId, button1Action, button2Action, false, false);
	}

	// Every message box is modal; one without a cancel (close) button closes only through its button.
	public static void ShowMessageBox(this GUIController gui, string textPhraseId, string buttonPhraseId, ActionD buttonAction, bool modal, bool cancelBtn)
	{
		gui.ShowMessageBox(textPhraseId, buttonPhraseId, buttonAction, false, false, !cancelBtn);
	}
}
