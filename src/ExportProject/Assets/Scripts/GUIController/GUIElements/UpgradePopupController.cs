/*
 * Popup for an item upgrade: it shows the item icon, then a phrase followed by the skill title and
 * the bonus in green.
 */
using UnityEngine;
using Assets.Plugins.GameModel;

public class UpgradePopupController : BasePopupController
{
	public UISlicedSprite Bg;
	public UISprite UnitIco;
	public UILabel Desc;

	public void Init(ModelWarehouse.Upgrade item, Vector3 startPoint, bool preferCorner)
	{
        Init(startPoint, preferCorner);

        // The bonus is the gain over the previous level: a current value of 12 with 10 at the
        // level below gives "+ 2".
        var bonus = item.GetCurrentValue() - item.GetValue(item.Level - 1);
        Utils.SetSprite(UnitIco, item.Item.Picture.GetIconNameFromGarbage(),true);
        Desc.text = ModelGame.I.ServerData.GetPhrase("ItemPopupUpgrade") + "\n" + Constants.MakeSymbol(item.Skill.GetArtikul().Title + " + " + bonus, Constants.ColorsNames.ButtonGreenText);
	}
}
