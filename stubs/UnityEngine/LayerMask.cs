// Stand-in for UnityEngine.LayerMask (Unity engine, not rebuilt): a bit mask of layers.
namespace UnityEngine
{
	public struct LayerMask
	{
		public int value { get; set; }
		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }

		/// <summary>Unity's built-in layers; a name the project does not define is -1, as in Unity.</summary>
		static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(Names, layerName); }
		public static string LayerToName(int layer) { return layer >= 0 && layer < Names.Length ? Names[layer] : ""; }
	}
}
