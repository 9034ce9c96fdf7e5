/*
 * Sets the icon sprite and text label of one resource entry.
 */
using UnityEngine;

public class ResourceElementController : MonoBehaviour
{
	public UISprite Icon;
	public UILabel Label;

	public void Init(string spriteName, string text)
	{
		Utils.SetSprite(Icon, spriteName);
		Label.text = text;
	}
}
