namespace Evolution.GameModel
{
	/// <summary>The kinds of location buildings (BuilderController.CreateBuilding's order; kept as int in the save).</summary>
	public enum BuildingType
	{
		Main,
		Barraks,
		Mine,
		MineMagmatit,
		MineKristalit,
		Workshop,
		Airport,
		InDevelopment,
		ResourceStorage,
		Zrk,
		Polygon,
		Embassy,
		Turel,
		Laboratory,
		Factory,
		Supply,
		Radar,
		AnalyticalCenter,
	}
}
