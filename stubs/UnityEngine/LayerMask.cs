// Stand-in for UnityEngine.LayerMask (Unity engine, not rebuilt): a bit mask of layers.
namespace UnityEngine
{
	public struct LayerMask
	{
		public int value { get; set; }
		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }
	}
}
