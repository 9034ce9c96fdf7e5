// Stand-in for UnityEngine.LayerMask (Unity engine, not rebuilt): a bit mask of layers.
namespace UnityEngine
{
	public struct LayerMask
	{
		public int value { get; set; }
		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }

		/// <summary>
		/// Unity's built-in layers (0-7), then the project's own from 8 (the names the game asks for); a name
		/// the project does not define is -1, as in Unity.
		/// </summary>
		static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"GUI_01", "Unit", "UnitController", "LaserSight", "ObjectRenderLayer" };
		public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(Names, layerName); }
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (var name in layerNames)
				if (NameToLayer(name) >= 0) mask |= 1 << NameToLayer(name);
			return mask;
		}
	}
}
