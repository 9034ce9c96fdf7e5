using UnityEngine;

// The colour behind the screens: the background camera's clear colour, which a screen may change
// (the story window darkens it) and give back.
public class BackgroundController : MonoBehaviour
{
	private Color _initialColor;

	public static BackgroundController I { get; private set; }

	private void Awake()
	{
		I = this;
		if (camera != null)
			_initialColor = camera.backgroundColor;
	}

	private void OnDestroy()
	{
		if (I == this)
			I = null;
	}

	public void SetColor(Color color)
	{
		if (camera != null)
			camera.backgroundColor = color;
	}

	public void ResetColor()
	{
		SetColor(_initialColor);
	}
}
