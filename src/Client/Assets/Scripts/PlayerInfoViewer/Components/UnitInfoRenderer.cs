// How a player's flag is drawn in the ratings and the player viewer: the flag bought in the flag shop
// when there is one, else the flag of the player's country (the atlas sprite named by its code), else none.
public static class UnitInfoRenderer
{
	public static string SetupFlagIcon(string country, ServerData.Item flagItem, UIAtlas atlas)
	{
		if (flagItem != null && !string.IsNullOrEmpty(flagItem.Picture))
			return flagItem.Picture.GetIconNameFromGarbage(string.Empty);
		if (!string.IsNullOrEmpty(country) && atlas != null && atlas.GetSprite(country) != null)
			return country;
		return string.Empty;
	}
}
