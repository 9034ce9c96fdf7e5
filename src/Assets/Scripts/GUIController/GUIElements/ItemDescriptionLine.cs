/*
 * Keeps only the first two labels of a description row: Awake destroys the third column, arrow and
 * background objects, and ShowOrHide toggles the remaining labels.
 */
using UnityEngine;

public class ItemDescriptionLine : MonoBehaviour 
{
	public UILabel Col01;
	public UILabel Col02;
	public UILabel Col03;
	public UISprite UpDown;
	public UISprite Back;

	void Awake()
	{
		if (Col03 != null)
			Destroy (Col03.gameObject);
		if (UpDown != null)
			Destroy (UpDown.gameObject);
		if (Back != null)
			Destroy (Back.gameObject);
	}

	public void ShowOrHide(bool show)
	{
		if (Col01 != null)
			Col01.enabled = show;
		
		if (Col02 != null)
			Col02.enabled = show;
	}

}
