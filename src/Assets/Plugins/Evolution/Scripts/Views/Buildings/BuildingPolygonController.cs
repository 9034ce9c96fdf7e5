/*
 * Drives the unit training screen of a polygon building: a horizontal strip of unit views, a rank
 * panel with health, damage, price and time for the next rank, and a train button. Three reusable
 * unit views are built on enable and destroyed on disable, and InvalidateUnits maps a window of up
 * to three models from Building.Units onto them around the current unit. Init waits for the first
 * Update to set _isStarted. Selecting a unit, by tab change, arrow or SelectUnit, runs through the
 * CurrentUnit setter, which re-maps the window and refreshes the rank panel.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.GameModel;
using Evolution.GameModel;
using Evolution.Util;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using ColorsNames = Assets.Plugins.GameModel.Constants.ColorsNames;
using Enum = System.Enum;
using Random = UnityEngine.Random;
using Time = UnityEngine.Time;

// =============================================================================================

public class BuildingPolygonController : MonoBehaviour
{
	// =============================================================================================
	#region Properties
	// =============================================================================================

	internal	ModelBuildingPolygon Building		{ get; private set; }
	/// <summary>
	/// Created under the 3D scene root in CacheUnits, shown on enable, hidden on disable and
	/// destroyed with the cache.
	/// </summary>
	public Transform	UnitsRoot			{ get; private set; }

	public BuildingPolygonUnit CurrentUnit
	{
		get
		{
			return _curUnit;
		}
		set
		{
			// Setting the same view again does nothing. On a change, InvalidateUnits with no
			// argument re-centres the window on the new value's model and the rank panel is
			// refreshed; a null value re-maps around the first model and skips the refresh.
			if ( _curUnit != value )
			{
				_curUnit = value;
				
				InvalidateUnits ( );
				
				if ( _curUnit ) 
					UpdateUnit ( _curUnit, true );
			}
		}
	}

	// =============================================================================================
	#endregion Properties
	#region Vars
	// =============================================================================================

	public const int cCacheSize = 1;

	/// <summary>
	/// The three views built in CacheUnits; InvalidateUnits reorders this list so that a view's
	/// index equals its on-screen slot.
	/// </summary>
	private List<BuildingPolygonUnit>	_units = new List<BuildingPolygonUnit> ( );
	
	public UIGrid					UnitGrid ;

	public UIDraggablePanel			HorPanel ;
	public ProfilePanelsController	ProfilePanels ;
	public UISprite					SpriteBg ;
	public UILabel					HealthLabel ;
	public UILabel					DamageLabel ;
	public UISprite					PanelSprite ;
	public UIGrid					PriceGrid ;
	public UILabel					NameLabel ;
	public UISprite					RankSprite ;
	public Transform				TrainButton ;
	public PhraseLabel				PriceLabel ;
	public PhraseLabel				ReqLabel ;
	public UILabel					TrainTimeLabel ;
	public Transform				LevelReqGroup ;
	public UILabel					LevelReqLabel ;
	public Transform				UnitList ;
	public UISprite					LeftArrow ;
	public UISprite					RightArrow ;
	public GameObject				UnitPrefab;
	public GameObject				CellPrefab;
	
	/// <summary>
	/// Set by the first Update; until then Init returns early, so the first enable defers its setup
	/// by one frame.
	/// </summary>
	private bool				_isStarted ;
	/// <summary>
	/// Guards CacheUnits and ReleaseCache so views are built once and destroyed once per
	/// enable/disable cycle.
	/// </summary>
	private bool				_cacheInit ;
	private BuildingPolygonUnit	_curUnit ;
	
	private CompositeDisposable _subscriptions;

	// =============================================================================================
	#endregion Vars
	#region Unity
	// =============================================================================================

	void	Awake				( )
	{
		// Subscribed once for the object's lifetime, unlike the message subscriptions that Init
		// renews on every enable.
		ProfilePanels.OnTabChanged += OnUnitChanged;
	}

	// ---------------------------------------------------------------------------------------------

	void	OnEnable			( )
	{
		// Building is null when the building last opened on the map is not a polygon building.
		Building = LocationMapController.LastBuilding as ModelBuildingPolygon;
		CacheUnits ( );
		WorldController.I.Scene3dLightEnable = true;
		UnitsRoot.gameObject.SetActive ( true );
		Init ( );
	}

	// ---------------------------------------------------------------------------------------------

	void	OnDisable			( )
	{
		// UnitsRoot and WorldController.I go through Unity's object truth check because they may
		// already be destroyed at teardown. Views are destroyed before UnloadUnusedAssets so their
		// assets are no longer referenced.
		Utils.DisposeAndSetNull ( ref _subscriptions );

		if ( UnitsRoot )
			UnitsRoot.gameObject.SetActive ( false );
		
		if ( WorldController.I )
		{
			WorldController.I.Scene3dEnable = false;
			WorldController.I.Scene3dLightEnable = false;
		}
		
		ReleaseCache ( );
		
		Resources.UnloadUnusedAssets ( );
	}

	// ---------------------------------------------------------------------------------------------

	private void			Init				()
	{
		if ( !_isStarted )
			return;
		
		HorPanel.DisableSpring ( );
		HorPanel.transform.localPosition = Vector3.zero;

		// Centres on the unit last focused here (UpdateUnit stores it in LastTrainUnit), else on
		// the current view's model; with neither, InvalidateUnits falls back to the first unit.
		Invalidate ( Building.LastTrainUnit ?? (_curUnit == null ? null : _curUnit.Model ) );
		ModelGame.I.Dialogs.CheckBuildingCompleteDialog ( Building.CurrentLevel.Building );
		if ( ModelGame.I.IsAllyRankUp )
			ModelGame.I.Dialogs.CheckAllyRankUpDialog ( );

		// Recreated on every Init and disposed in OnDisable.
		_subscriptions = new CompositeDisposable ( );
		_subscriptions.Add ( CommandsStreams.Main.Subscribe < GUIAfterSwitch > ( OnGUIAfterSwitch ) );
		_subscriptions.Add ( CommandsStreams.ResChan.Subscribe ( OnResourceChange ) );
	}
	
	// =============================================================================================
	#endregion Unity
	#region Methods
	// =============================================================================================

	private void	CacheUnits			( )
	{
		if ( _cacheInit )
			return ;
		
		_cacheInit = true;
		UnitsRoot = Utils.NewGameObj ( WorldController.I.Scene3dRoot, "unitsRoot" ).transform;

		// Exactly three views, matching the three-slot window in InvalidateUnits; each is named by
		// its slot and bound to this controller.
		for ( int i = 0; i < 3; ++i )
		{
			BuildingPolygonUnit unit = Utils.MakeGameObj ( UnitPrefab, UnitGrid.transform ).GetComponent<BuildingPolygonUnit> ( );
			unit.name = "unit" + ( i + 1 );
			unit.Init ( this );
			_units.Add ( unit );
		}
		
		UnitGrid.Reposition ( );
	}
	
	// ---------------------------------------------------------------------------------------------

	private void	ReleaseCache		( )
	{
		if ( !_cacheInit )
			return ;
		
		_cacheInit = false;

		foreach ( var unit in _units )
		{
			// Views already destroyed are skipped through Unity's truth check.
			if ( unit )
				Destroy ( unit.gameObject );
		}
		
		_units.Clear ( );
		
		if ( UnitsRoot )
			Destroy ( UnitsRoot.gameObject );
	}
	
	// ---------------------------------------------------------------------------------------------

	private void	ResetPosition		( )
	{
		var panel = HorPanel.GetComponent<UIPanel> ( );
		var clip = panel.clipRange;
		// Keeps the clip size but moves its centre and the panel back to the origin, undoing any
		// scroll.
		panel.clipRange = new Vector4 ( 0, 0, clip.z, clip.w );
		HorPanel.transform.localPosition = new Vector3 ( 0, 0, 0 );
	}
	
	// ---------------------------------------------------------------------------------------------

	private void UpdateRank ( BuildingPolygonUnit unit )
	{
		string health = Utils.F ( "[FFFFFF]{0}[-]{1}", Constants.IconLife, unit.Model.MaxHealth.CurrentValue );
		string damage = unit.Model.GetDamage ( );
		PlayerRank nextRank = unit.Model.GetNextRank ( );
				
		LevelReqGroup.gameObject.SetActive ( false );
		ReqLabel.enabled = false;
		PriceLabel.enabled = true;
		// Defaults come first: cost label, no level requirement. The branches below override them.
		SetCostLabel();
		
		if ( nextRank != null )
		{
			int baseHealth = unit.Model.GetSkill<SkillInt> ( "Endurance", true ).ValueAsInt;
			// The shown gain is nextHealth minus the current max health, not minus baseHealth.
			int nextHealth = baseHealth + baseHealth.GetPercent ( nextRank.GrowStatsPercent );
			health += Utils.F ( "+[b5cf19]{0}[-]", nextHealth - unit.Model.MaxHealth.CurrentValue );

			int baseDamage = unit.Model.GetDamageInt ( );
			int baseDamageBonus = unit.Model.GetDamageBonusForCurrentRank ( );
			int nextDamageBonus = unit.Model.GetDamageBonusForNextRank ( );
			// The damage gain is the next bonus minus the current bonus, so 15 and 10 give +5; a
			// next bonus of zero or less shows +0.
			damage += Utils.F ( "+[b5cf19]{0}[-]", nextDamageBonus <= 0 ? 0 : nextDamageBonus - baseDamageBonus );
			
			SetPrice ( unit.Model.GetUpgradeRankPrice ( nextRank ), PriceGrid, CellPrefab );
				
			var time = unit.Model.GetUpgradeRankTime( nextRank );
			// Hours come from TotalHours so long times do not wrap: 1 day 2 h 5 min shows
			// 26:05:00.
			TrainTimeLabel.text = Utils.F ( "{0:D2}:{1:D2}:{2:D2}", 
				( int ) time.TotalHours, time.Minutes, time.Seconds );
			
			// When the player's level is below the rank's requirement, the required level replaces
			// the price and the train button stays visible but disabled.
			if ( nextRank.LevelReq > ( int )ModelGame.I.Player.Level.CurrentValue )
			{
				LevelReqGroup.gameObject.SetActive ( true );
				LevelReqLabel.text = nextRank.LevelReq.ToString ( );
				PriceLabel.enabled = false;
				ReqLabel.enabled = true;
				PriceGrid.gameObject.SetActive ( false );
				NguiUtil.SetButtonEnabled ( TrainButton, ColorsNames.ButtonGreenText, false );
				TrainTimeLabel.enabled = false;
			} else
			{
				if ( nextRank != null )
				{
					SetCostLabel();
				}
				else
				{
					SetMaxRankLabel();
				}
				PriceGrid.gameObject.SetActive ( true );
				
				NguiUtil.SetButtonEnabled ( TrainButton, ColorsNames.ButtonGreenText, true );
				TrainTimeLabel.enabled = true;
			}
		}
		else
		{
			SetMaxRankLabel();
			
			PriceGrid.gameObject.SetActive ( false );
			TrainTimeLabel.enabled = false;
		}	
		
		// At max rank the train button is hidden entirely.
		TrainButton.gameObject.SetActive ( nextRank != null );
		
		HealthLabel.text = health;
		DamageLabel.text = damage;
		NameLabel.text = unit.Model.Rank.Title;
		RankSprite.SetSprite ( unit.Model.Rank.Icon, true );
	}

	void SetCostLabel()
	{
		PriceLabel.pivot = UIWidget.Pivot.Right;
		// The cost text is right-aligned at x 140; the max-rank text is centred at x 280.
		PriceLabel.transform.localPosition = PriceLabel.transform.localPosition.ChangeX ( 140 );
		PriceLabel.SetPhrase ("Cost");
	}

	void SetMaxRankLabel()
	{
		PriceLabel.pivot = UIWidget.Pivot.Center;
		PriceLabel.transform.localPosition = PriceLabel.transform.localPosition.ChangeX ( 280 );
		PriceLabel.SetPhrase ("MaxRankLabel");	
	}
	
	// ---------------------------------------------------------------------------------------------

	void			UpdateUnit			( BuildingPolygonUnit unit, bool playVictory )
	{
		unit.FocusUnit ( playVictory );
		UpdateRank ( unit );
		// Storing the model here makes the next Init reopen the screen on this unit.
		Building.LastTrainUnit = unit.Model;
	}
	
	// ---------------------------------------------------------------------------------------------

	void			InvalidateUnits		( ModelUnit current = null )
	{
		// With no units the views keep their previous state.
		if ( Building.Units.Count == 0 )
			return ;
		
		if ( current == null )
			current = _curUnit != null && _curUnit.Model != null ? _curUnit.Model : Building.Units[0];

		int curentUnitCount = Building.Units.Count;
		int currrentUnitIdx = current == null ? -1 : Building.Units.IndexOf ( a => a.Id == current.Id );
		// The window starts one before the current index, clamped to 0..count-3. With 5 units,
		// current index 3 gives 2..4 with the current unit in slot 1, and index 4 also gives 2..4
		// with it in slot 2. With 2 units the window is 0..1 and slot 2 is disabled below.
		int leftBorder = Mathf.Clamp ( currrentUnitIdx - 1, 0, Mathf.Max ( curentUnitCount - 2 - 1, 0 ));
		int rightBorder = Mathf.Min ( leftBorder + 2, curentUnitCount - 1 );
		var unitMoveList = new List<MutableTuple<ModelUnit, BuildingPolygonUnit>>();

		//look for units that need to move to other slot
		int i;
		for ( i = leftBorder; i <= rightBorder; ++i )
		{
			var curUnit = Building.Units [ i ];
			int idxOnScreen = i - leftBorder;
			var viewUnit = _units [ idxOnScreen ];
			
			if ( viewUnit.Model == curUnit )
				continue;
			
			int idxInViewController = GetUnitIndex ( curUnit );
			
			if ( idxOnScreen == idxInViewController )
				continue;
			
			// Another view already holds this model, so the two views swap places in _units and
			// nothing reloads. If the moved view was queued to load a model, that entry is
			// retargeted to viewUnit, which now sits in its slot.
			if ( idxInViewController != -1 )
			{
				var newUnit = _units [ idxInViewController ];

				int idx = unitMoveList.FindIndex ( item => item.Item2 == newUnit );
				if ( idx != -1 )
				{
					unitMoveList [ idx ].Item2 = viewUnit;
				}

				_units [ idxOnScreen ] = newUnit;
				_units [ idxInViewController ] = viewUnit;
			}
			else
			{
				// No view holds the model, so this slot's view is queued to load it.
				unitMoveList.Add ( MutableTuple.Create ( curUnit, viewUnit ) );
			}
		}

		//set correct names
		for ( i = 0; i < _units.Count; ++i )
		{			
			// Names follow the new list order; views past rightBorder are disabled.
			_units[ i ].name = "unit" + ( i + 1 );
			_units [ i ].SetEnabled ( leftBorder + i <= rightBorder );
		}

		//move units
		for ( i = 0; i < unitMoveList.Count; ++i )
		{
			// Loading runs only after all swaps, so each queued view is already in its final slot.
			unitMoveList[ i ].Item2.LoadUnit ( unitMoveList[ i ].Item1, i );
		}

		UnitGrid.Reposition ( );
		// Cells are one screen wide (see AdjustSize), so shifting the grid by leftBorder cells
		// lines the views up with their models' places in the full list.
		UnitGrid.transform.localPosition = new Vector3 ( leftBorder * UnitGrid.cellWidth, 0 );
		
		// Assigned to the field, not to CurrentUnit, so the setter does not run this method again.
		_curUnit = GetUnit ( current );
		
		// Arrows show when the full list has a unit before or after the current one.
		LeftArrow.gameObject.SetActive ( currrentUnitIdx > 0 );
		RightArrow.gameObject.SetActive ( currrentUnitIdx + 1 < curentUnitCount );
	}
	
	// ---------------------------------------------------------------------------------------------

	private void	AdjustSize			( )
	{
		Vector2 screenSize = new Vector2 ( UICamera.ScreenWidth2D, UICamera.ScreenHeight2D );

		SpriteBg.StretchSprite ( screenSize, true, false, false );
		
		Vector3 pos = PanelSprite.transform.localScale;
		pos.x = screenSize.x + 100;
		PanelSprite.transform.localScale = pos;
		
		const float unitSpace = 60;
		// Scroll height is what is left after the bottom panel and a 60 px gap, and the clip uses
		// half of it. On a 1024x768 screen with a panel height of 200: scroll 508, clip 1024x254,
		// and UnitList y = 200 + 254 - 384 = 70.
		var scrollHeight = screenSize.y - PanelSprite.transform.localScale.y - unitSpace;
	
		HorPanel.GetComponent<UIPanel> ( ).clipRange = new Vector4 ( 0, 0, screenSize.x, scrollHeight / 2 );
		ResetPosition ( );
		
		UnitGrid.cellWidth = screenSize.x;
		
		pos = UnitList.transform.localPosition;
		pos.y = PanelSprite.transform.localScale.y + scrollHeight / 2 - screenSize.y / 2;
		UnitList.transform.localPosition = pos;
		
		pos = LeftArrow.transform.localPosition;
		pos.x = -screenSize.x / 2 + 10;
		LeftArrow.transform.localPosition = pos;
		
		pos = RightArrow.transform.localPosition;
		pos.x = screenSize.x / 2 - 10;
		RightArrow.transform.localPosition = pos;

		foreach ( var unit in _units )
		{
			unit.AdjustSize ( screenSize, scrollHeight );
		}
	
		UnitGrid.Reposition ( );
	}
	
	// ---------------------------------------------------------------------------------------------

	private void	Invalidate			( ModelUnit unit = null )
	{		
		// Layout runs first so cellWidth is already set when InvalidateUnits offsets the grid.
		AdjustSize ( );
		InvalidateUnits ( unit );
		
		// Re-selects the current view instantly to move the tab and refresh the rank panel.
		if ( _curUnit )
			SelectUnit ( _curUnit, true );
	}

	// =============================================================================================
	#endregion Methods
	#region Events
	// =============================================================================================

	void Update ( )
	{
		if ( !_isStarted )
		{
			_isStarted = true;
			Init ( );
		}
	}

	// ---------------------------------------------------------------------------------------------

	void OnResourceChange(Dictionary<Tuple<Item.TypeE>, Tuple<int, int>> obj)
	{
		// Resource changes refresh the rank panel so price colours follow warehouse stock.
		if ( CurrentUnit )
		{
			UpdateRank ( CurrentUnit );
		}
	}

	// ---------------------------------------------------------------------------------------------

	void				OnGUIAfterSwitch	( GUIAfterSwitch msg )
	{
		// The 3D scene is turned on only once the switch to this screen completes; OnDisable turns
		// it off.
		if ( msg.Next == GUIType.BuildingPolygon )
			WorldController.I.Scene3dEnable = true;
	}
	
	// ---------------------------------------------------------------------------------------------

	private void		OnUnitChanged		( Transform unit )
	{
		CurrentUnit = unit ? unit.GetComponent<BuildingPolygonUnit> ( ) : null;
	}

	// ---------------------------------------------------------------------------------------------

	private void		OnTrainClick	( GameObject sender )
	{
		PlayerRank nextRank = _curUnit.Model.GetNextRank ( );
		// A successful train start sets the ally rank-up flag, which makes the next Init show its
		// dialog, and the GUI goes back.
		if ( nextRank != null && Building.StartTrain ( _curUnit.Model, sender.transform ) )
		{
			ModelGame.I.IsAllyRankUp = true;
			GUIController.I.Back ( false );
		}
	}
	
	// ---------------------------------------------------------------------------------------------

	private void		OnLeftClick		( GameObject sender )
	{
		// The index is among the three views, not Building.Units; the neighbouring view becomes
		// current and the setter re-centres the window.
		int idx = _curUnit ? GetUnitIndex ( _curUnit.Model ) : -1;
		if ( idx > 0 )
			SelectUnit ( _units[ idx - 1 ], false );
	}
	
	// ---------------------------------------------------------------------------------------------

	private void		OnRightClick	( GameObject sender )
	{
		int idx = _curUnit ? GetUnitIndex ( _curUnit.Model ) : -1;
		if ( idx != -1 && idx + 1 < _units.Count )
			SelectUnit ( _units [ idx + 1 ], false );
	}
	
	// =============================================================================================
	#endregion Events
	#region Methods

	public	void		SelectUnit				( BuildingPolygonUnit value, bool instant )
	{
		if ( value != null )
		{
			// The tab switches even when the view is already current; in that case the unit is
			// refocused without re-mapping.
			ProfilePanels.SwitchTab ( value.transform, instant );
			
			if ( CurrentUnit != value )
				CurrentUnit = value;
			else if ( value )
				UpdateUnit ( value, true );
		}
		else
		{
			// A null selection only resets the scroll.
			ResetPosition ( );
		}
	}

	public	BuildingPolygonUnit	GetUnit				( ModelUnit unit )
	{
		// Views match by model Id, and views with no model are skipped. A null model gives null
		// here and -1 in GetUnitIndex.
		return unit == null ? null : _units.Find ( item => item.Model != null && item.Model.Id == unit.Id );
	}
	
	public	int					GetUnitIndex		( ModelUnit unit )
	{
		return unit == null ? -1 : _units.FindIndex ( item => item.Model != null && item.Model.Id == unit.Id );
	}
	
	private static						PVPCellItem			AddPriceCell				( Transform priceGrid, GameObject cellPrefab, int itemCount )
	{
		// Reuses the grid child at index itemCount when it exists and has a PVPCellItem,
		// reactivating it; otherwise cellPrefab is instantiated.
		var cell = itemCount >= priceGrid.transform.childCount ? null : priceGrid.transform.GetChild( itemCount ).GetComponent< PVPCellItem >();
		if ( cell == null )
			cell = Utils.MakeGameObj(cellPrefab, priceGrid.transform).GetComponent<PVPCellItem>();
		else
			cell.gameObject.SetActive ( true );
		cell.name = "entry" + itemCount;
		
		return cell;
	}
	
	public static	void				SetPrice					( IEnumerable < Tuple< Item, int > > price, 
		UIGrid priceGrid,
		GameObject cellPrefab,
		TimeSpan? timeSpan = default ( TimeSpan? ),
		bool hasResourceCondition = true,
		ColorsNames normColor = ColorsNames.Snow )
	{
		var priceList = new List<Tuple<Item, int, string>>();
		if ( price != null )
			foreach (var priceElem in price)
			{
				// These entries carry no amount label.
				priceList.Add ( Tuple.Create ( priceElem.Item1, priceElem.Item2, (string)null ) );
			}
		
		SetPriceImpl ( priceList, priceGrid, cellPrefab, timeSpan, hasResourceCondition, normColor );
	}

	public static	void				SetPrice					(
		Tuple< Item, int >[] price,
		Tuple< Item, int >[] maxPrice,
		UIGrid priceGrid,
		GameObject cellPrefab,
		TimeSpan? timeSpan = default ( TimeSpan? ),
		bool hasResourceCondition = true,
		ColorsNames normColor = ColorsNames.Snow )
	{
		var priceList = new List<Tuple<Item, int, string>>();
		if ( price != null )
			for ( int i = 0; i < price.Length; i++ )
			{
				if ( maxPrice != null )
				{
					// The label reads have/max, so 30 and 100 give "30/100"; maxPrice is indexed
					// in step with price.
					priceList.Add ( Tuple.Create ( price [ i ].Item1, price [ i ].Item2, price [ i ].Item2.ToString()+"/"+maxPrice[ i ].Item2.ToString() ) );
				}
				else
				{
					priceList.Add ( Tuple.Create ( price [ i ].Item1, price [ i ].Item2, (string)null ) );
				}
			}
		
		SetPriceImpl ( priceList, priceGrid, cellPrefab, timeSpan, hasResourceCondition, normColor );
	}
	
	private static	void				SetPriceImpl		( List<Tuple< Item, int, string >> priceList,
		UIGrid priceGrid,
		GameObject cellPrefab,
		TimeSpan? timeSpan = default ( TimeSpan? ),
		bool hasResourceCondition = true,
		ColorsNames normColor = ColorsNames.Snow )
	{
		int cellCount = 0;
		
		// The optional time cell comes first and shows hours:minutes using TotalHours, so 90
		// minutes gives 01:30.
		if ( timeSpan != null )
		{
			PVPCellItem cell = AddPriceCell ( priceGrid.transform, cellPrefab, cellCount );
			cell.SetText ( Utils.F(  "{0}{1:D2}:{2:D2}",
			                        ResourceCounterController.GetItemIcon ( Item.TypeE.Time ),
			                        ( int ) timeSpan.Value.TotalHours, timeSpan.Value.Minutes ), ColorsNames.Snow );
			
			++cellCount;
		}
		
		if ( priceList != null )
		{
			// Sorted by SortOrder, highest first.
			priceList.Sort( ( a, b ) => 
				a.Item1.SortOrder < b.Item1.SortOrder ? 1 :
					a.Item1.SortOrder > b.Item1.SortOrder ? -1 : 0 );
			
			for ( int i = 0; i < priceList.Count; ++i )
			{
				var priceElem = priceList[ i ];
				
				PVPCellItem cell = AddPriceCell ( priceGrid.transform, cellPrefab, cellCount );
				// Red when hasResourceCondition is set and the warehouse lacks the amount;
				// otherwise normColor.
				var vColor =  hasResourceCondition && !ModelGame.I.Warehouse.Has ( Tuple.Create ( priceElem.Item1, priceElem.Item2 ) )
					? ColorsNames.ButtonRedText : normColor;
				cell.SetResItem ( priceElem.Item1, priceElem.Item2 ,vColor,priceElem.Item3);
				// Names fall as i rises: resItem_999999, then resItem_999998. NGUI's sorted grid
				// orders children by name, so later entries come first and the time cell, named
				// entry0, stays ahead.
				cell.name = "resItem_" + ( 999999 - i );
				++cellCount;
			}
		}
		
		// Spare cells are deactivated, not destroyed, so AddPriceCell reuses them on later calls.
		if ( priceGrid.transform.childCount > cellCount )
		{
			for ( int i = cellCount; i < priceGrid.transform.childCount; ++i )
			{
				var objRm = priceGrid.transform.GetChild( i ).gameObject;
				objRm.SetActive ( false );
			}
		}
		
		priceGrid.sorted = true;
		priceGrid.Reposition ( );
		priceGrid.repositionNow = true;
	}

	// =============================================================================================
	#endregion Methods
}
