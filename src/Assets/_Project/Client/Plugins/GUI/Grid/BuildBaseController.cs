using Evolution.GameModel;
using UnityEngine;

// The screen that builds the main base (GUIType.BuildBase).
public class BuildBaseController : MonoBehaviour
{
	// The screen applies while the main base is not built yet or its first level is being built
	// (as the location map opens it on a tap on the building).
	internal static bool CheckState(ModelBuildingBase mainBase)
	{
		return mainBase != null && (mainBase.IsNone || mainBase.IsFirstLevelBuild);
	}
}
