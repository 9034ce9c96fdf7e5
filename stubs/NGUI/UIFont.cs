// Stands in for NGUI 2.x UIFont (Tasharen Entertainment's NGUI, not served by any registry). There are no
// glyphs: the stand-in's font is monospaced, each character half an em wide and each line one em high,
// which is the measure labels, wrapping and the game's layout code read.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIFont : MonoBehaviour
{
	public enum SymbolStyle { None, Uncolored, Colored }

	internal const float Advance = 0.5f;

	[SerializeField] int mSize = 16;

	/// <summary>The font's pixel size (a label's scale when made pixel-perfect).</summary>
	public int size { get { return mSize; } }

	/// <summary>The printed size of the text in ems (width of the longest line, number of lines).</summary>
	public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle)
	{
		return Measure(text, encoding);
	}

	internal static Vector2 Measure(string text, bool encoding)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		if (encoding) text = NGUITools.StripSymbols(text);
		var lines = text.Split('\n');
		var longest = 0;
		foreach (var l in lines) if (l.Length > longest) longest = l.Length;
		return new Vector2(longest * Advance, lines.Length);
	}

	/// <summary>Breaks the text at spaces so that no line is wider than width ems, keeping at most maxLines lines.</summary>
	internal static string WrapText(string text, float width, int maxLines, bool encoding)
	{
		var maxChars = width > 0f ? Mathf.Max(1, Mathf.FloorToInt(width / Advance)) : int.MaxValue;
		var result = new List<string>();
		foreach (var paragraph in text.Split('\n'))
		{
			var line = new StringBuilder();
			var visible = 0;
			foreach (var word in paragraph.Split(' '))
			{
				var wordLength = (encoding ? NGUITools.StripSymbols(word) : word).Length;
				if (line.Length > 0 && visible + 1 + wordLength > maxChars)
				{
					result.Add(line.ToString());
					line.Length = 0;
					visible = 0;
				}
				if (line.Length > 0) { line.Append(' '); visible++; }
				line.Append(word);
				visible += wordLength;
			}
			result.Add(line.ToString());
		}
		if (maxLines > 0 && result.Count > maxLines) result.RemoveRange(maxLines, result.Count - maxLines);
		return string.Join("\n", result);
	}
}
