/*
 * Fills a barracks training list with one element per unit in the barracks model, reusing cached
 * elements by name. While enabled, it listens on command streams: switching to the barracks GUI,
 * or changing the current building to a barracks, runs Init. Leaving the barracks GUI checks the
 * building-complete and ally rank-up dialogs.
 */
using System;
using System.Collections.Generic;
using Evolution.GameModel;
using Evolution.Protocols.Locations;
using Evolution.Util;
using UnityEngine;
using Yarx;

public class TrainingPanelController : MonoBehaviour
{
	internal ModelBuildingBarracks Model;
	/// <summary>
	/// Created in OnEnable and disposed in OnDisable, so the handlers run only while enabled.
	/// </summary>
	private CompositeDisposable _subscriptions;
	public UIGrid UnitsList;

	public GameObject UnitElementPrefab;
	public UIDraggablePanel ClippingPanel;
	public BuildingBarraksController BarraksController;
	public UISprite TopBack;
	public UIScrollBar Scroll;
	/// <summary>
	/// Spawned unit elements, found by name in Init so repeat calls reuse them; entries are never
	/// removed.
	/// </summary>
	private List<GameObject> _objectCash = new List<GameObject>();
	
	// Use this for initialization
	void Start()
	{
		RefreshPanel();
	}

	void OnEnable()
	{
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIBeforeSwitch>(OnGUIBeforeSwitch));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<LocationCurrentBuildingChange>(OnLocationCurrentBuildingChange));
	}

	private void OnLocationCurrentBuildingChange(LocationCurrentBuildingChange msg)
	{
		if (msg.Building is ModelBuildingBarracks)
		{
			// Init does not read msg.Building; it always fetches the barracks by type.
			ModelGame.I.CurrentShownBuilding = msg.Building;
			Init();
		}
	}

	void OnDisable()
	{
		_subscriptions.Dispose();
		_subscriptions = null;
	}


	void OnGUISwitch(GUISwitch msg)
	{
		if (msg.Next == GUIType.BuildingBarraks)
		{
			Init();
		}
	}

	void OnGUIBeforeSwitch(GUIBeforeSwitch msg)
	{
		if (msg.Current == GUIType.BuildingBarraks)
		{
			if (Model.CurrentLevel != null)
				ModelGame.I.Dialogs.CheckBuildingCompleteDialog(Model.CurrentLevel.Building);

			if (ModelGame.I.IsAllyRankUp)
			{
				ModelGame.I.Dialogs.CheckAllyRankUpDialog();
			}
		}
	}

	internal void Init(bool fullInit = true)
	{
		Model = (ModelBuildingBarracks) ModelGame.I.GetBuilding(BuildingType.Barraks);
		// A barracks under construction with no finished level hides the whole panel and builds no
		// elements.
		if (Model.IsBuildProcess && Model.CurrentLevel == null)
		{
			NguiUtil.ShowWidgetsRecursively(gameObject, false);
			return;
		}

		NguiUtil.ShowWidgetsRecursively(gameObject, true);
		
		foreach (var item in Model.Units)
		{
			
			// Level 2 and unit id 7 give "UnitItem2_7"; units matching on both share one element.
			var goName = "UnitItem" + item.BarrackBuildingRequrement.Level + "_" + item.Unit.Unit.Id;
			
			var go = _objectCash.Find(x => x.name == goName);
			
			Transform unitItem;
			if (go == null)
			{
				go = UnitElementPrefab.MakeGameObj(null);
				go.name = goName;
				unitItem = go.transform;
				unitItem.parent = UnitsList.gameObject.transform;
				_objectCash.Add(go);
			}
			else
			{
                unitItem = go.transform;
			}

            
			unitItem.localScale = Vector3.one;
			unitItem.localPosition = Vector3.zero;
            
		  
		    
			go.GetComponent<UnitElementController>().Init(
				item, Model.ViewedLevel, BarraksController, this);
		}

		// With fullInit false, only the grid is repositioned; the rank-up flag and clipping stay
		// untouched.
		if (fullInit)
		{
			ModelGame.I.IsAllyRankUp = false;
			// Screens under 768 high get a clip height and scrollbar height of 400.
			if (UICamera.ScreenHeight2D < 768)
			{
				ClippingPanel.panel.clipRange = new Vector4(6, -204, UICamera.ScreenWidth2D, 400);
				ClippingPanel.transform.localPosition = new Vector3(10, 0, 0);

				Vector3 ls = Scroll.background.transform.localScale;
				Scroll.background.transform.localScale = new Vector3(ls.x, 400, ls.z);
				Scroll.ForceUpdate();
			}

			RefreshPanel();
		}
		else
		{
			UnitsList.Reposition();
		}
	}

	private void RefreshPanel()
	{
		UnitsList.Reposition();
		if(ClippingPanel.enabled)
			ClippingPanel.ResetPosition();
	}
}
