/*
 * Each time the screen is enabled, stretches the background sprite to the screen and sets the
 * caption to the workshop building's title.
 */
using Evolution.GameModel;
using UnityEngine;

public class BuildingWorkshopController : MonoBehaviour 
{
	#region Fields

	public UILabel Caption;

	public UISprite SpriteBg;

	#endregion

	#region UnityMethods

	private void OnEnable() 
	{
        Utils.StretchScreenSprite(SpriteBg);
        Caption.text = ModelGame.I.GetBuilding(BuildingType.Workshop).Title;
	}

	#endregion

}
