using System.Collections.Generic;
using UnityEngine;

namespace Assets.Plugins.UI
{
	// Keeps the big sprite atlases (story and item pictures) in memory while a screen uses them:
	// each pin is counted; the atlas texture is unloaded when its last pin goes.
	public class AtlasManager
	{
		private static AtlasManager _instance;
		private readonly Dictionary<UIAtlas, int> _pins = new Dictionary<UIAtlas, int>();

		public static AtlasManager Instance
		{
			get { return _instance ?? (_instance = new AtlasManager()); }
		}

		/// <summary>
		/// A missing atlas reads as 0, so the first pin stores 1. A null atlas throws as a
		/// dictionary key.
		/// </summary>
		public void PinAtlas(UIAtlas atlas)
		{
			int count;
			_pins.TryGetValue(atlas, out count);
			_pins[atlas] = count + 1;
		}

		/// <summary>
		/// Unpinning an atlas that was never pinned does nothing. The texture is unloaded only when
		/// the last pin goes, at count 1.
		/// </summary>
		public void UnpinAtlas(UIAtlas atlas)
		{
			int count;
			if (!_pins.TryGetValue(atlas, out count))
				return;
			if (count > 1)
			{
				_pins[atlas] = count - 1;
				return;
			}
			_pins.Remove(atlas);
			// A destroyed atlas compares equal to null in Unity; its texture is not touched.
			if (atlas != null && atlas.texture != null)
				Resources.UnloadAsset(atlas.texture);
		}
	}
}
