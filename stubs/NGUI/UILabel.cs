// Stands in for NGUI 2.x UILabel (Tasharen Entertainment's NGUI, not served by any registry) with the
// game's addition to it (TextWidth). A label keeps its text, font, colour and effect; its printed size
// follows the stand-in font's measure (see UIFont).
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect { None, Shadow, Outline }

	[SerializeField] UIFont mFont;
	[SerializeField] string mText = "";
	[SerializeField] int mMaxLineWidth;
	[SerializeField] int mMaxLineCount;
	[SerializeField] bool mEncoding = true;
	[SerializeField] Effect mEffectStyle = Effect.None;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] Vector2 mEffectDistance = Vector2.one;

	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText == value) return;
			mText = value;
			mChanged = true;
		}
	}

	public UIFont font
	{
		get { return mFont; }
		set { if (mFont != value) { mFont = value; mChanged = true; } }
	}

	/// <summary>The widest a line may be, in pixels (0: no wrapping).</summary>
	public int lineWidth
	{
		get { return mMaxLineWidth; }
		set { if (mMaxLineWidth != value) { mMaxLineWidth = value; mChanged = true; } }
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set { if (mEffectStyle != value) { mEffectStyle = value; mChanged = true; } }
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set { if (mEffectColor != value) { mEffectColor = value; mChanged = true; } }
	}

	public Vector2 effectDistance
	{
		get { return mEffectDistance; }
		set { if (mEffectDistance != value) { mEffectDistance = value; mChanged = true; } }
	}

	/// <summary>The text as printed: wrapped to lineWidth and cut to the line count.</summary>
	public string processedText
	{
		get
		{
			if (mMaxLineWidth <= 0 && mMaxLineCount <= 0) return mText;
			var scale = transform.localScale.x;
			var width = mMaxLineWidth > 0 && scale > 0f ? mMaxLineWidth / scale : 0f;
			return UIFont.WrapText(mText, width, mMaxLineCount, mEncoding);
		}
	}

	/// <summary>The printed size in ems; the label's transform scales it to pixels.</summary>
	public override Vector2 relativeSize
	{
		get
		{
			// Measured even with no font set; NGUI's label gives one by one when it has no font.
			var size = string.IsNullOrEmpty(mText) ? Vector2.one : UIFont.Measure(processedText, mEncoding);
			size.x = Mathf.Max(size.x, 0.01f);
			size.y = Mathf.Max(size.y, 1f);
			return size;
		}
	}

	/// <summary>The printed width in the parent's units (the game's addition).</summary>
	public float TextWidth { get { return string.IsNullOrEmpty(mText) ? 0f : relativeSize.x * transform.localScale.x; } }

	/// <summary>A label is pixel-perfect at its font's size.</summary>
	public override void MakePixelPerfect()
	{
		if (mFont != null) transform.localScale = new Vector3(mFont.size, mFont.size, 1f);
		base.MakePixelPerfect();
	}
}
