/*
 * Shows a mine's building screen. It picks the background atlas and sprite by whether the mine is
 * still on its first build, and fills in income and capacity with the current values plus the gain
 * of the next level. OnInit and OnUpdateLevel both run UpdateLevel. The base model's BuildingType
 * decides which typed model view is read, Model or ModelMagmatit; any other building type leaves
 * the panel unchanged.
 */
using Evolution.GameModel;
using UnityEngine;

public class BuildingMineController : BuildingController
{
	// =============================================================================================
	#region Properties
	// =============================================================================================

	internal ModelBuildingMine				Model				{ get { return base.Model as ModelBuildingMine;} }
	internal ModelBuildingMineMagmatit		ModelMagmatit		{ get { return base.Model as ModelBuildingMineMagmatit;} }
	
	// =============================================================================================
	#endregion Properties
	#region Vars
	// =============================================================================================

	public UIAtlas		NormalBack;
	public UIAtlas		CreateBack;
	public UISprite		Back;
	
	// =============================================================================================
	#endregion Vars
	#region Unity
	// =============================================================================================

	protected override void	OnInit				( ) { UpdateLevel ( ); }

	// =============================================================================================
	#endregion Unity
	#region Methods
	// =============================================================================================

	void UpdateLevel()
	{
		if ( base.Model.BuildingType == Evolution.GameModel.BuildingType.Mine )
		{
			if ( Model.IsFirstLevelBuild )
			{
				Back.atlas = CreateBack;
				Back.SetSprite ( "evo_building-loader-screen_cs_fin", true );
			} else
			{
				Back.atlas = NormalBack;
				Back.SetSprite ( "evo_building-loader-screen_mine_fin_v01", true );
			}
			
			string perHour	= string.Empty;
			string capacity	= string.Empty;
			
			// Without a next level both delta strings stay empty, so only current values show. A
			// delta is next minus current, and a positive one gets a plus: 120 against 100 per
			// hour gives "+20", while zero or a drop shows as "0" or "-5" with no sign.
			if ( Model.NextLevel != null )
			{
				int perHourValue	= Model.ExtNextLevel.IncomeResourcePerHour - Model.ExtCurrentLevel.IncomeResourcePerHour;
				int capacityValue	= Model.ExtNextLevel.Capacity - Model.ExtCurrentLevel.Capacity;
				
				perHour		= ( perHourValue  <= 0 ? string.Empty : "+" ) + perHourValue ;
				capacity	= ( capacityValue <= 0 ? string.Empty : "+" ) + capacityValue;
			}
			
			SetIncome	( Model.ExtCurrentLevel.Resource.Type, Model.ExtCurrentLevel.IncomeResourcePerHour.ToString ( ), perHour );
			SetCapacity	( Model.ExtCurrentLevel.Resource.Type, Model.ExtCurrentLevel.Capacity.ToString ( ), capacity );
		}
		
		// Same steps as the Mine branch, read through ModelMagmatit.
		if ( base.Model.BuildingType == Evolution.GameModel.BuildingType.MineMagmatit )
		{
			if ( ModelMagmatit.IsFirstLevelBuild )
			{
				Back.atlas = CreateBack;
				Back.SetSprite ( "evo_building-loader-screen_cs_fin", true );
			} else
			{
				Back.atlas = NormalBack;
				Back.SetSprite ( "evo_building-loader-screen_mine_fin_v01", true );
			}

			string perHour	= string.Empty;
			string capacity	= string.Empty;
			
			if ( ModelMagmatit.NextLevel != null )
			{
				int perHourValue	= ModelMagmatit.ExtNextLevel.IncomeResourcePerHour - ModelMagmatit.ExtCurrentLevel.IncomeResourcePerHour;
				int capacityValue	= ModelMagmatit.ExtNextLevel.Capacity - ModelMagmatit.ExtCurrentLevel.Capacity;
				
				perHour		= ( perHourValue  <= 0 ? string.Empty : "+" ) + perHourValue ;
				capacity	= ( capacityValue <= 0 ? string.Empty : "+" ) + capacityValue;
			}
			
			SetIncome	( ModelMagmatit.ExtCurrentLevel.Resource.Type, ModelMagmatit.ExtCurrentLevel.IncomeResourcePerHour.ToString ( ), perHour );
			SetCapacity	( ModelMagmatit.ExtCurrentLevel.Resource.Type, ModelMagmatit.ExtCurrentLevel.Capacity.ToString ( ), capacity );
			
		}
	}

	protected override void	OnUpdateLevel		( ) { UpdateLevel ( ); }
	
	// =============================================================================================
	#endregion Methods
}
