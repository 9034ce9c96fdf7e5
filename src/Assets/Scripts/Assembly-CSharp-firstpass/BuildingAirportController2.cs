using System.Collections.Generic;
using Evolution.GameModel;
using UnityEngine;

/// <summary>
/// The airport window: one BuildingAirportItem a helicopter that the airport (LocationMapController.LastBuilding)
/// offers, laid out on UnitGrid inside the draggable HorPanel, their 3D models under UnitsRoot.
/// </summary>
public class BuildingAirportController2 : MonoBehaviour
{
	public UIDraggablePanel HorPanel;
	public Transform UnitsRoot;
	public UIGrid UnitGrid;
	public GameObject UnitPrefab;

	private readonly List<BuildingAirportItem> _items = new List<BuildingAirportItem>();

	internal ModelBuildingAirport Building { get; private set; }

	private void OnEnable()
	{
		Building = LocationMapController.LastBuilding as ModelBuildingAirport;
		Invalidate();
	}

	private void Invalidate()
	{
		var helicopters = Building == null ? new List<ModelBuildingAirport.Helicopter>() : Building.HelicopterList;
		for (int i = 0; i < helicopters.Count; i++)
		{
			if (i >= _items.Count)
			{
				var item = Utils.MakeGameObj(UnitPrefab, UnitGrid.transform).GetComponent<BuildingAirportItem>();
				item.name = "unit" + (i + 1);
				item.Init(this);
				_items.Add(item);
			}
			_items[i].SetEnabled(true);
			_items[i].LoadUnit(helicopters[i], i);
		}
		for (int i = helicopters.Count; i < _items.Count; i++)
		{
			_items[i].SetEnabled(false);
		}
		UnitGrid.Reposition();
	}
}
