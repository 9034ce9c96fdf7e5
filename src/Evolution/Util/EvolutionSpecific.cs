using Assets.Plugins.Common;
using UnityEngine;

namespace Evolution.Util
{
	// The game's per-language pieces. Sprites that carry drawn words (window titles, the victory headers)
	// are drawn in Russian in their atlas; for another language the sprite of the same name is taken from
	// that atlas's copy for the language, "<atlas>_<language>" among the resources, when one holds it.
	public static class EvolutionSpecific
	{
		public static void SetInternationalAtlas(UISprite sprite)
		{
			if (sprite == null || sprite.atlas == null)
				return;
			var language = UnityApi.Language;
			if (language == "ru")
				return;
			var atlas = Resources.Load<UIAtlas>(sprite.atlas.name + "_" + language);
			if (atlas != null && atlas.GetSprite(sprite.spriteName) != null)
				sprite.atlas = atlas;
		}
	}
}
