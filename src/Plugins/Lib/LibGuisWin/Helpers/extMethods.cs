/*
 * Helpers for GUIType values: a list of location screens and a test for building screens.
 */
using UnityEngine;

static class GUITypeExtensions {
	public static GUIType[] GuisLocation = {
		GUIType.Location
	};

    public static bool IsCompleteBuildingScreen(this GUIType type)
	{
		// Only the building screen types listed here return true; any other value returns false.
		return type == GUIType.BuildingBase || 
			type == GUIType.BuildingBarraks ||
			type == GUIType.BuildingPolygon || 
			type == GUIType.BuildingEmbassy ||
			type == GUIType.BuildingTurel ||
			type == GUIType.BuildingMine ||
			type == GUIType.BuildingWorkshop ||
			type == GUIType.BuildingAirport ||
			type == GUIType.BuildingResourceStorage ||
			type == GUIType.BuildingZrk ||
			type == GUIType.BuildingLaboratory ||
			type == GUIType.BuildingFactory ||
			type == GUIType.BuildingRadar ||
			type == GUIType.BuildingAnalyticalCenter;
	}
}
