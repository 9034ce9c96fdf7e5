// Stands in for NGUI 2.x UITexture (Tasharen Entertainment's NGUI, not served by any registry): a widget
// that shows one texture (or part of it, uvRect).
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMat;

	public Rect uvRect
	{
		get { return mRect; }
		set { if (mRect != value) { mRect = value; mChanged = true; } }
	}

	public override Texture mainTexture
	{
		get { return mTexture != null ? mTexture : mMat != null ? mMat.mainTexture : null; }
		set { if (mTexture != value) { mTexture = value; mChanged = true; } }
	}

	public Material material
	{
		get { return mMat; }
		set { if (mMat != value) { mMat = value; mChanged = true; } }
	}

	/// <summary>Sizes the widget to the shown part of its texture in pixels.</summary>
	public override void MakePixelPerfect()
	{
		var tex = mainTexture;
		if (tex != null)
			transform.localScale = new Vector3(Mathf.RoundToInt(tex.width * mRect.width), Mathf.RoundToInt(tex.height * mRect.height), 1f);
		base.MakePixelPerfect();
	}
}
