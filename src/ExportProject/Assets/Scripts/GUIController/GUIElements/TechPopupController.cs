/*
 * Popup showing a technology's icon, taken from its picture, after the base Init has hidden and
 * placed it.
 */
using UnityEngine;
using Evolution.GameModel.Technologies;

public class TechPopupController : BasePopupController
{
	public UISlicedSprite Bg;
	public UISprite UnitIco;

	public void Init(Tech tech, Vector3 startPoint, bool preferCorner)
	{
        Init(startPoint, preferCorner);
        GameController.SetItemSprite(UnitIco, tech.Picture.GetIconNameFromGarbage());
	}
}
