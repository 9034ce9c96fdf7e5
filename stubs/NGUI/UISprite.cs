// Stands in for NGUI 2.x UISprite, UISlicedSprite, UITiledSprite and UIFilledSprite (Tasharen
// Entertainment's NGUI, not served by any registry): a sprite keeps its atlas and sprite name, finds
// its sprite in the atlas, and sizes itself to it on MakePixelPerfect.
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;
	UIAtlas.Sprite mSprite;
	protected Rect mOuterUV = new Rect(0f, 0f, 1f, 1f);
	protected Rect mInnerUV = new Rect(0f, 0f, 1f, 1f);

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set
		{
			if (mAtlas == value) return;
			mAtlas = value;
			mSprite = null;
			mChanged = true;
		}
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			if (mSpriteName == value) return;
			mSpriteName = value;
			mSprite = null;
			mChanged = true;
		}
	}

	/// <summary>The atlas entry named spriteName (null when the atlas has none by that name).</summary>
	public UIAtlas.Sprite sprite
	{
		get
		{
			if (mSprite == null && mAtlas != null && !string.IsNullOrEmpty(mSpriteName))
			{
				mSprite = mAtlas.GetSprite(mSpriteName);
				if (mSprite != null) UpdateUVs();
			}
			return mSprite;
		}
	}

	public override Texture mainTexture { get { return mAtlas != null ? mAtlas.texture : null; } }

	void UpdateUVs()
	{
		var tex = mainTexture;
		if (tex == null) return;
		mOuterUV = NGUIMath.ConvertToTexCoords(mSprite.outer, tex.width, tex.height);
		mInnerUV = NGUIMath.ConvertToTexCoords(mSprite.inner, tex.width, tex.height);
	}

	/// <summary>Sizes the sprite to its atlas rectangle in pixels.</summary>
	public override void MakePixelPerfect()
	{
		var sp = sprite;
		if (sp != null)
		{
			var scale = transform.localScale;
			scale.x = Mathf.RoundToInt(Mathf.Abs(sp.outer.width));
			scale.y = Mathf.RoundToInt(Mathf.Abs(sp.outer.height));
			transform.localScale = scale;
		}
		base.MakePixelPerfect();
	}
}

public class UISlicedSprite : UISprite { }

public class UITiledSprite : UISlicedSprite { }

public class UIFilledSprite : UISprite
{
	[SerializeField] float mFillAmount = 1f;

	/// <summary>How much of the sprite shows, 0 to 1.</summary>
	public float fillAmount
	{
		get { return mFillAmount; }
		set
		{
			var val = Mathf.Clamp01(value);
			if (mFillAmount == val) return;
			mFillAmount = val;
			mChanged = true;
		}
	}
}
