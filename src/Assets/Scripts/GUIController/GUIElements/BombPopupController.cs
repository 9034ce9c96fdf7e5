/*
 * Popup that shows a fixed nuke icon and the BombPopupUpgrade phrase, after the base Init has
 * hidden and placed it.
 */
using UnityEngine;
using Evolution.GameModel;

public class BombPopupController : BasePopupController
{
	public UISlicedSprite Bg;
	public UISprite UnitIco;
	public PhraseLabel Desc;

	internal void Init(ModelBuildingZrk zrk, Vector3 startPoint, bool preferCorner)
	{
		Init(startPoint, preferCorner);
		Utils.SetSprite(UnitIco, "ico_nuke", true);
		Desc.SetPhrase("BombPopupUpgrade");
	}
}
