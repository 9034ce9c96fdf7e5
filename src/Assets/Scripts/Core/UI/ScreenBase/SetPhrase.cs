/*
 * On start, sets the sibling UILabel's text to the server phrase keyed by Phrase, when available.
 */
using ServerData;
using UnityEngine;

public class SetPhrase : MonoBehaviour
{
	public string Phrase;

	private void Start()
	{
		UILabel component = GetComponent<UILabel>();
		if (component == null || string.IsNullOrEmpty(Phrase))
		{
			return;
		}
		if (ModelGame.I != null)
		{
			component.text = ModelGame.I.ServerData.GetPhrase(Phrase);
		}
	}
}
