/*
 * Turns phrase ids or ready text into a message box. Every Init overload ends in one of the two
 * InitText forms, which set the label, the buttons and the stored actions. Two-button boxes keep a
 * close action for the X. One-button boxes clear it, and show the X unless undead. Each click
 * handler goes through Close, which clears the actions before hiding the box and running the
 * chosen one.
 */
using UnityEngine;

// The message box: a text and one or two buttons, each with its colour (green, red, orange) and action.
// A button hides the box, then runs its action. An "undead" box has no close button: only its button closes it.
public class ModalController : ModalControllerBase
{
	public UILabel TextLabel;
	public UILabel TextLabelRed;
	public GameObject CloseButton;

	public GameObject Button1;
	public UILabel Button1Label;
	public UISprite Button1Sprite;
	public GameObject Button2;
	public UILabel Button2Label;
	public UISprite Button2Sprite;

	public string GreenSpriteName = "button_green";
	public string RedSpriteName = "button_red";
	public string OrangeSpriteName = "button_orange";

	/// <summary>
	/// Set by InitText and cleared by Close; null means the click only hides the box.
	/// </summary>
	private ActionD _action1;
	private ActionD _action2;
	private ActionD _closeAction;

	private static string Phrase(string phraseId)
	{
		return ModelGame.I.ServerData.GetPhrase(phraseId);
	}

	private static GUIController.ButtonColor ColorOf(bool orange)
	{
		return orange ? GUIController.ButtonColor.Orange : GUIController.ButtonColor.Green;
	}

	public void Init(string textPhraseId, string button1PhraseId, string button2PhraseId, ActionD button1Action, ActionD button2Action, bool buttonOrange1, bool buttonOrange2)
	{
		// Each id, the text's and both buttons', goes through Phrase, so the box shows the
		// server's wording and not the ids.
		InitText(Phrase(textPhraseId), Phrase(button1PhraseId), Phrase(button2PhraseId), button1Action, button2Action, ColorOf(buttonOrange1), ColorOf(buttonOrange2));
	}

	public void Init(string textPhraseId, string buttonPhraseId, ActionD buttonAction, bool buttonOrange, bool red, bool undead)
	{
		InitText(Phrase(textPhraseId), Phrase(buttonPhraseId), buttonAction, buttonOrange, red, undead);
	}

	public void InitText(string text, string button1Text, string button2Text, ActionD button1Action, ActionD button2Action, bool buttonOrange1, bool buttonOrange2)
	{
		InitText(text, button1Text, button2Text, button1Action, button2Action, ColorOf(buttonOrange1), ColorOf(buttonOrange2));
	}

	public void InitText(string text, string button1Text, string button2Text, ActionD button1Action, ActionD button2Action, GUIController.ButtonColor buttonColor1, GUIController.ButtonColor buttonColor2)
	{
		SetText(text, false);
		SetButton(Button1, Button1Label, Button1Sprite, button1Text, buttonColor1);
		SetButton(Button2, Button2Label, Button2Sprite, button2Text, buttonColor2);
		_action1 = button1Action;
		_action2 = button2Action;
		// The X answers as the box's cancel: its first button, unless that one is the orange (paid) answer.
		_closeAction = buttonColor1 == GUIController.ButtonColor.Orange ? button2Action : button1Action;
		if (CloseButton != null)
			CloseButton.SetActive(true);
	}

	// One button; red: a warning (red text and button); undead: no close button.
	public void InitText(string text, string buttonText, ActionD buttonAction, bool buttonOrange, bool red, bool undead)
	{
		SetText(text, red);
		// Red wins over orange: red true with buttonOrange true still gives the red sprite.
		SetButton(Button1, Button1Label, Button1Sprite, buttonText, red ? GUIController.ButtonColor.Red : ColorOf(buttonOrange));
		if (Button2 != null)
			Button2.SetActive(false);
		_action1 = buttonAction;
		_action2 = null;
		// A one-button box has no close action, so its X (when not undead) hides the box and runs
		// nothing.
		_closeAction = null;
		if (CloseButton != null)
			CloseButton.SetActive(!undead);
	}

	private void SetText(string text, bool red)
	{
		if (TextLabelRed != null)
		{
			TextLabelRed.gameObject.SetActive(red);
			TextLabelRed.text = text;
		}
		if (TextLabel != null)
		{
			// The plain label stands in for the red one when that is missing: red true and
			// TextLabelRed null still show the text in TextLabel.
			TextLabel.gameObject.SetActive(!red || TextLabelRed == null);
			TextLabel.text = text;
		}
	}

	private void SetButton(GameObject button, UILabel label, UISprite sprite, string text, GUIController.ButtonColor color)
	{
		if (button == null)
			return;
		button.SetActive(true);
		if (label != null)
			label.text = text;
		if (sprite != null)
			sprite.spriteName = color == GUIController.ButtonColor.Red ? RedSpriteName
				: color == GUIController.ButtonColor.Orange ? OrangeSpriteName : GreenSpriteName;
	}

	private void OnButton1Click(GameObject sender)
	{
		Close(_action1);
	}

	private void OnButton2Click(GameObject sender)
	{
		Close(_action2);
	}

	private void OnCloseClick(GameObject sender)
	{
		Close(_closeAction);
	}

	private void Close(ActionD action)
	{
		// Cleared before the action runs, so an action that calls Init again on this box keeps the
		// new actions it sets.
		_action1 = null;
		_action2 = null;
		_closeAction = null;
		// Hidden first, so the action runs with this box already gone.
		GUIController.I.HideMessageBox();
		if (action != null)
			action();
	}
}
