using System.Collections.Generic;
using Evolution.GameModel;
using Evolution.GameModel.Technologies;
using UnityEngine;

/// <summary>
/// The analytical centre's window (GUIType.BuildingAnalyticalCenter): one TechEntry a technology that the centre
/// (LocationMapController.LastBuilding) offers, with its bot kind and picture; a tap opens it in AnalyticalCenterTechWindow,
/// whose Hide comes back here.
/// </summary>
public class BuildingAnalyticalCenterController : MonoBehaviour
{
	public UILabel Caption;
	public UIGrid EntryGrid;
	public GameObject TechEntry;

	private readonly Dictionary<GameObject, Tech> _entries = new Dictionary<GameObject, Tech>();

	internal ModelBuildingAnalyticalCenter Building { get; private set; }

	private void OnEnable()
	{
		Building = LocationMapController.LastBuilding as ModelBuildingAnalyticalCenter;
		Caption.text = Building.Title;
		foreach (var entry in _entries.Keys)
			Destroy(entry);
		_entries.Clear();
		foreach (var tech in Building.AvailableTechsForGUI)
		{
			var entry = Utils.MakeGameObj(TechEntry, EntryGrid.transform, "tech" + tech.Id);
			entry.GetComponent<UIButtonMessage>().target = gameObject;
			entry.GetComponentInChildren<UILabel>().text = tech.AnalyticalCenterBotKindTitle + ": " + tech.Title;
			GameController.SetItemSprite(entry.GetComponentInChildren<UISprite>(), tech.AnalyticalCenterBotPicture.GetIconNameFromGarbage());
			_entries.Add(entry, tech);
		}
		EntryGrid.Reposition();
	}

	private void OnTechClick(GameObject sender)
	{
		AnalyticalCenterTechWindow.Show(_entries[sender]);
	}
}
