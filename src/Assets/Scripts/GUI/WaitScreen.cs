using UnityEngine;

// The "please wait" screen over everything, with its message, while the game waits (a server answer, a load).
public class WaitScreen : MonoBehaviour
{
	public UILabel TextLabel;

	/// <summary>
	/// Visible means the screen's own object is active, whatever the state of its parents.
	/// </summary>
	public bool IsVisible
	{
		get { return gameObject.activeSelf; }
	}

	public void Show(string text)
	{
		if (TextLabel != null)
			TextLabel.text = text;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
