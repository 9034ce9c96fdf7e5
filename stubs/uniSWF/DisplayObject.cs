// Stand-in for uniSWF's pumpkin.display.DisplayObject and DisplayObjectContainer (the uniSWF Flash
// renderer, not rebuilt): a display tree that keeps the names, positions, sizes and children that the
// code sets. It draws nothing.
using System.Collections.Generic;

namespace pumpkin.display
{
	public class DisplayObject
	{
		public string name { get; set; }
		public float x { get; set; }
		public float y { get; set; }
		public float width { get; set; }
		public float height { get; set; }
		public float scaleX { get; set; } = 1f;
		public float scaleY { get; set; } = 1f;
		public float alpha { get; set; } = 1f;
		public DisplayObjectContainer parent { get; internal set; }
	}

	public class DisplayObjectContainer : DisplayObject
	{
		readonly List<DisplayObject> _children = new List<DisplayObject>();

		public int numChildren { get { return _children.Count; } }

		public DisplayObject addChild(DisplayObject child)
		{
			if (child.parent != null)
				child.parent.removeChild(child);
			_children.Add(child);
			child.parent = this;
			return child;
		}

		public DisplayObject removeChild(DisplayObject child)
		{
			if (_children.Remove(child))
				child.parent = null;
			return child;
		}

		public void removeAllChildren()
		{
			foreach (var child in _children)
				child.parent = null;
			_children.Clear();
		}

		/// <summary>The child at the index, if it is a T; else null.</summary>
		public T getChildAt<T>(int index) where T : DisplayObject
		{
			return index >= 0 && index < _children.Count ? _children[index] as T : null;
		}

		public DisplayObject getChildByName(string name)
		{
			return getChildByName<DisplayObject>(name);
		}

		/// <summary>
		/// The first child of that name that is a T. A clip of a swf symbol holds the named children that the code looks
		/// up (no swf is read here, so one not there yet is made blank, a text field or a clip, and kept); elsewhere null.
		/// </summary>
		public T getChildByName<T>(string name) where T : DisplayObject
		{
			foreach (var child in _children)
				if (child.name == name && child is T)
					return (T)child;
			var clip = this as MovieClip;
			if (clip == null)
				return null;
			var made = typeof(T) == typeof(pumpkin.text.TextField) ? new pumpkin.text.TextField { name = name } : (DisplayObject)new MovieClip(clip.swfUri + ":" + name);
			if (!(made is T))
				return null;
			addChild(made);
			return (T)made;
		}
	}
}
