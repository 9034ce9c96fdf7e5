// Stand-in for uniSWF's pumpkin.text.TextField (the uniSWF Flash renderer, not rebuilt): keeps its
// text, type and colour; draws nothing.
using UnityEngine;

using pumpkin.display;

namespace pumpkin.text
{
	public enum TextFieldType
	{
		DYNAMIC
	}

	public class TextField : DisplayObject
	{
		public string text { get; set; }
		public TextFieldType type { get; set; }
		public Color colorTransform { get; set; } = Color.white;
	}
}
