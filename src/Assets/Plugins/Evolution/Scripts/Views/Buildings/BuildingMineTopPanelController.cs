/*
 * Sets the caption of the mine screen's top panel each time the GUI switches to the mine view.
 * While enabled it holds a subscription to GUISwitch messages. Init reads the building currently
 * shown in ModelGame and keeps it in whichever of the three typed fields matches, clearing the
 * other two. It then copies that model's Title into CaptionText.
 */
using Evolution.GameModel;
using UnityEngine;
using Yarx;

// =============================================================================================

public class				BuildingMineTopPanelController									: MonoBehaviour
{
	// =============================================================================================
	#region Vars
	// =============================================================================================

	public UILabel			CaptionText;
	
	public UISprite			Back;
	public UIAtlas			MineMetalAtlass;
	public UIAtlas			MineMagmatitAtlass;

	/// <summary>
	/// Created in OnEnable and disposed and nulled in OnDisable, so messages arrive only while the
	/// panel is active.
	/// </summary>
	private CompositeDisposable			_subscription;	
	private ModelBuildingMine			_modelMine;
	private ModelBuildingMineMagmatit	_modelMineMagmatit;
	private ModelBuildingMineKristalit	_modelMineKristalit;
	
	// =============================================================================================
	#endregion Vars
	#region Unity
	// =============================================================================================

	private void OnEnable ()
	{
		_subscription = new CompositeDisposable ();
		_subscription.Add ( CommandsStreams.Main.Subscribe<GUISwitch> ( OnGUISwitch ) );
	}

	// ---------------------------------------------------------------------------------------------

	private void OnDisable ()
	{
		Utils.DisposeAndSetNull ( ref _subscription );
	}

	// =============================================================================================
	#endregion Unity
	#region Methods
	// =============================================================================================

	void OnGUISwitch ( GUISwitch msg )
	{
		if ( msg.Next == GUIType.BuildingMine ) 
			Init ();
	}

	public void Init ()
	{
		// The three type checks run in order and each clears the other fields, so if more than one
		// matches, the last one wins. If none matches, the fields keep their values from the
		// previous call and the caption repeats that title.
		if ( ModelGame.I.CurrentShownBuilding is ModelBuildingMine )
		{
			_modelMine			= (ModelBuildingMine) ModelGame.I.CurrentShownBuilding;
			_modelMineMagmatit	= null;
			_modelMineKristalit = null;
		}
		if ( ModelGame.I.CurrentShownBuilding is ModelBuildingMineMagmatit )
		{
			_modelMineMagmatit	= (ModelBuildingMineMagmatit) ModelGame.I.CurrentShownBuilding;
			_modelMine			= null;
			_modelMineKristalit = null;
		}
		if ( ModelGame.I.CurrentShownBuilding is ModelBuildingMineKristalit )
		{
			_modelMineKristalit	= (ModelBuildingMineKristalit) ModelGame.I.CurrentShownBuilding;
			_modelMine			= null;
			_modelMineMagmatit	= null;
		}	
		
		if ( _modelMine != null )
		{
			CaptionText.text = _modelMine.Title;	
		}
		if ( _modelMineMagmatit != null )
		{
			CaptionText.text = _modelMineMagmatit.Title;	
		}
		if ( _modelMineKristalit != null )
		{
			CaptionText.text = _modelMineKristalit.Title;	
		}

		// The background is stretched to the screen size and then hidden.
		Back.StretchScreenSprite ( );
		Back.enabled = false;
	}
	
	// =============================================================================================
	#endregion Methods
}
