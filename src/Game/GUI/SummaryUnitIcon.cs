/*
 * Shows a unit's rank icon, title and picture. Clicking its own game object publishes
 * GUISummarySquadItemClicked with that unit.
 */
using Evolution.GameModel;
using UnityEngine;

public class SummaryUnitIcon : MonoBehaviour
{
	private ModelUnit _unit;

	public UISprite UnitIcon;
	public UISprite RankIcon;
	public UILabel Title;

	internal ModelUnit Unit {
		get {
			return _unit;
		}
		set {
			_unit = value;
			// Setting null only clears the reference and leaves the previous unit's visuals on
			// screen.
			if (_unit != null)
			{
				RankIcon.spriteName = _unit.Rank.Icon;
				Title.text = _unit.Title;
				UnitIcon.spriteName = _unit.Picture;
				UnitIcon.MakePixelPerfect();
			}
		}
	}

	void ClickHandler(GameObject obj)
	{
		if (obj == gameObject)
		{
			CommandsStreams.Main.OnNext(new GUISummarySquadItemClicked(Unit));
		}
	}
}
