/*
 * Keeps FilledSprite's width at the scroll value times the background's x scale, in edit mode too;
 * Start subscribes to the bar and applies the current value once.
 */
using UnityEngine;


[ExecuteInEditMode]

public class UIScrollBarSlider : MonoBehaviour
{
	private UIScrollBar _scrollBar;

	public Transform FilledSprite = null;
	
	
	public void Start()
	{
		_scrollBar = GetComponent<UIScrollBar>();
		_scrollBar.onChange += OnScrollBarChange;
		OnScrollBarChange(_scrollBar);
	}

	public void OnScrollBarChange(UIScrollBar sb) 
	{
		float x = 1f;
		if (_scrollBar.background)
		{
			var bscale = _scrollBar.background.transform.localScale;
			x = bscale.x;
		}
		
		if (FilledSprite)
		{
			// A 200-wide background at value 0.25 gives a fill width of 50; without a background
			// the factor is 1.
			FilledSprite.localScale = new Vector3(x * sb.scrollValue, FilledSprite.localScale.y, FilledSprite.localScale.z);
		}
	}
}
