// Stands in for NGUI 2.x UIWidget (Tasharen Entertainment's NGUI, not served by any registry): the base
// of every drawn element. A widget keeps its colour, alpha, pivot and depth; as in NGUI 2.x its size is
// its transform's scale times relativeSize. Nothing is drawn: the host prints what the widgets hold.
// With the game's additions: a widget can take one of the game's named colours (NamedColor,
// SetNamedColor, RefreshColor).
using System;
using System.Collections;
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mDepth;
	protected bool mChanged = true;
	[NonSerialized] UIPanel mPanel;

	/// <summary>The game's colour name (an Assets.Plugins.GameModel.Constants.ColorsNames value), -1 for none.</summary>
	public int NamedColor = -1;

	public Color color
	{
		get { return mColor; }
		set { if (mColor != value) { mColor = value; mChanged = true; } }
	}

	public float alpha
	{
		get { return mColor.a; }
		set { var c = mColor; c.a = value; color = c; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { if (mPivot != value) { mPivot = value; mChanged = true; } }
	}

	public int depth
	{
		get { return mDepth; }
		set { if (mDepth != value) { mDepth = value; mChanged = true; } }
	}

	public virtual Texture mainTexture { get { return null; } set { } }

	/// <summary>The widget's size before its transform's scale (1 x 1 for sprites, the printed size for labels).</summary>
	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	/// <summary>Where the pivot puts the widget's top-left corner, in units of its size.</summary>
	internal Vector2 pivotOffset
	{
		get
		{
			var v = Vector2.zero;
			if (mPivot == Pivot.Top || mPivot == Pivot.Center || mPivot == Pivot.Bottom) v.x = -0.5f;
			else if (mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) v.x = -1f;
			if (mPivot == Pivot.Left || mPivot == Pivot.Center || mPivot == Pivot.Right) v.y = 0.5f;
			else if (mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight) v.y = 1f;
			return v;
		}
	}

	public void MarkAsChanged() { mChanged = true; }

	/// <summary>The panel that draws the widget.</summary>
	internal UIPanel panel
	{
		get
		{
			if (mPanel == null) CreatePanel();
			return mPanel;
		}
	}

	/// <summary>As in NGUI, a widget with no panel above it gives its top-most parent one.</summary>
	void Update()
	{
		if (mPanel == null) CreatePanel();
	}

	void CreatePanel()
	{
		var t = transform;
		UIPanel found = null;
		for (; t != null; t = t.parent)
		{
			found = t.GetComponent<UIPanel>();
			if (found != null || t.parent == null) break;
		}
		if (found == null && t != null && t != transform) found = t.gameObject.AddComponent<UIPanel>();
		mPanel = found;
	}

	/// <summary>Rounds the scale to whole pixels and the position to pixel centres.</summary>
	public virtual void MakePixelPerfect()
	{
		var scale = transform.localScale;
		var width = Mathf.RoundToInt(scale.x);
		var height = Mathf.RoundToInt(scale.y);
		transform.localScale = new Vector3(width, height, 1f);
		var pos = transform.localPosition;
		pos.z = Mathf.RoundToInt(pos.z);
		pos.x = width % 2 == 1 && (mPivot == Pivot.Top || mPivot == Pivot.Center || mPivot == Pivot.Bottom) ? Mathf.Floor(pos.x) + 0.5f : Mathf.Round(pos.x);
		pos.y = height % 2 == 1 && (mPivot == Pivot.Left || mPivot == Pivot.Center || mPivot == Pivot.Right) ? Mathf.Ceil(pos.y) - 0.5f : Mathf.Round(pos.y);
		transform.localPosition = pos;
	}

	public void MakePositionPerfect()
	{
		var pos = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
	}

	/// <summary>Fills the widget's geometry (its panel would draw it; the stand-in draws nothing).</summary>
	public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols) { }

	/// <summary>Takes one of the game's named colours (the game's addition).</summary>
	public void SetNamedColor(Enum name)
	{
		NamedColor = Convert.ToInt32(name);
		RefreshColor();
	}

	/// <summary>Sets the colour that NamedColor names (the game's addition).</summary>
	public void RefreshColor()
	{
		Color c;
		if (NamedColor >= 0 && TryNamedColor(NamedColor, out c)) color = c;
	}

	/// <summary>
	/// The game's colour table, Assets.Plugins.GameModel.Constants.ColorsValues. The game's copy of NGUI
	/// was built with the game and read the table directly; this stand-in is built before the game, so it
	/// reaches the table by name.
	/// </summary>
	static bool TryNamedColor(int index, out Color color)
	{
		color = Color.white;
		var constants = UnityEngine.StandIn.Engine.FindType("Assets.Plugins.GameModel.Constants");
		var table = constants?.GetField("ColorsValues")?.GetValue(null) as IDictionary;
		if (table == null) return false;
		var keyType = constants.GetNestedType("ColorsNames");
		if (keyType == null) return false;
		var key = Enum.ToObject(keyType, index);
		if (!table.Contains(key)) return false;
		var value = table[key];
		if (value is Color32) color = (Color32)value;
		else if (value is Color) color = (Color)value;
		else return false;
		return true;
	}
}
