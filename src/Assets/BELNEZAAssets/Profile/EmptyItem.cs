/*
 * Sets up the placeholder for an empty profile slot: Init picks a sprite name for Icon and a
 * phrase key for Label from the slot tab. Weapon and Weapon2 share one phrase key but use
 * different sprites, and any tab not listed in the switch (None, for example) leaves both Icon and
 * Label unchanged.
 */
using UnityEngine;

public class EmptyItem : MonoBehaviour
{
	// Инициализация
	public void Init(ProfileTab type)
	{
		ProfileTab tabType = type;
		switch (tabType)
		{
			case ProfileTab.Armor:
				Icon.spriteName = "empty_armor";
				Label.Phrase_ = LiteralProfileEmptySlotArmor;
				break;
			case ProfileTab.Helmet:
				Icon.spriteName = "empty_helmet";
				Label.Phrase_ = LiteralProfileEmptySlotHelmet;
				break;
			case ProfileTab.Weapon:
				Icon.spriteName = "empty_weapon";
				Label.Phrase_ = LiteralProfileEmptySlotWeapon;
				break;
			case ProfileTab.Weapon2:
				Icon.spriteName = "empty_weapon2";
				Label.Phrase_ = LiteralProfileEmptySlotWeapon;
				break;
			case ProfileTab.Squad:
				Icon.spriteName = "empty_unit";
				Label.Phrase_ = LiteralProfileEmptySlotSquad;
				break;
		}
	}

	/// <summary>
	/// These are phrase keys, not display text; assigning one through Phrase_ makes PhraseLabel
	/// look up the text for it.
	/// </summary>
	private const string LiteralProfileEmptySlotArmor = "ProfileEmptySlotArmor";
	private const string LiteralProfileEmptySlotHelmet = "ProfileEmptySlotHelmet";
	private const string LiteralProfileEmptySlotWeapon = "ProfileEmptySlotWeapon";
	private const string LiteralProfileEmptySlotSquad = "ProfileEmptySlotSquad";

	// Иконка
	public UISprite Icon;
	// Надпись
	public PhraseLabel Label;
}
