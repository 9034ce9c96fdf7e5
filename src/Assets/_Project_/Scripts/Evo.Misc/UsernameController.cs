/*
 * Shows the name entry screen, scales the background to cover the screen, and starts a new game
 * with the typed name after the intro video.
 */
using UnityEngine;
using Evolution;

public class UsernameController : MonoBehaviour
{
	public UIInput Input;
	public UISprite Bg;

	void Start()
	{
		Input.label.text = ModelGame.I.ServerData.GetPhrase("UserNameEmptyInput");
		// The larger of the two screen-to-sprite ratios is used so the background covers the whole
		// screen; 1024×768 over 512×512 gives 2, i.e. 1024×1024.
		var ratio = Mathf.Max(UICamera.ScreenWidth2D / Bg.sprite.outer.width, UICamera.ScreenHeight2D / Bg.sprite.outer.height);
		Bg.transform.localScale = new Vector3(ratio * Bg.sprite.outer.width, ratio * Bg.sprite.outer.height, 1);
	}

	void ContinueClickHandler()
	{
		// An empty name only shows a warning and stays on this screen.
		if (string.IsNullOrEmpty(Input.text))
		{
			GUIController.I.ShowMessageBoxText(ModelGame.I.ServerData.GetPhrase("UserNameScreenWarning"));
		}
		else
		{
			ModelGame.I.PlayVideo("intro", () =>
			{
				ModelGame.I.NewGameStarted(Input.text);
				GUIController.I.Back(false);
				MusicController.I.PlayGameplayTrack(false);
			});
		}
	}
}
