/*
 * Fills a unit popup with the unit's rank icon, small rank icon, rank title and picture, after the
 * base Init places the popup from a start point.
 */
using UnityEngine;
using Evolution.GameModel;

public class UnitPopupController : BasePopupController
{
	public UISlicedSprite Bg;
	public UISprite RankIco;
	public UILabel RankLabel;
	public UISprite RankSmallIco;
	public UISprite UnitIco;

	public GameObject NewRankRoot;
	public GameObject NewUnit;

	public void Init(ModelUnit modelUnit, bool showRank, Vector3 startPoint, bool preferCorner)
	{
        Init(startPoint, preferCorner);

		var scale = Bg.transform.localScale;
		// The background's x scale sets its width: 583 for the rank layout, 463 for the plain unit
		// layout.
		scale.x = showRank ? 583 : 463;
		Bg.transform.localScale = scale;
		
		// Exactly one of the two blocks is active: the new-rank block when showRank is true,
		// otherwise the new-unit block.
		NewRankRoot.SetActive(showRank);
		NewUnit.SetActive(!showRank);

        RankIco.spriteName = modelUnit.Rank.Icon;
        RankIco.MakePixelPerfect();

        // The small icon is looked up by the rank icon name plus "_small".
        RankSmallIco.spriteName = modelUnit.Rank.Icon + "_small";
        RankSmallIco.MakePixelPerfect();

        RankLabel.text = modelUnit.Rank.Title;
        RankLabel.MakePixelPerfect();

        UnitIco.spriteName = modelUnit.Picture;
	}
}
