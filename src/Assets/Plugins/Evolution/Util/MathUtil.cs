using UnityEngine;

namespace Assets.Plugins.Evolution.Util
{
	public static class MathUtil
	{
		public static int RoundToInt(this float value)
		{
			return Mathf.RoundToInt(value);
		}

		/// <summary>The same point but for float error (each coordinate within Unity's epsilon of the other's).</summary>
		public static bool Eqv(this Vector3 a, Vector3 b)
		{
			return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y) && Mathf.Approximately(a.z, b.z);
		}

		/// <summary>The point on whole units (pixel-exact positions of the interface).</summary>
		public static Vector3 RoundToInt(this Vector3 value)
		{
			return new Vector3(Mathf.RoundToInt(value.x), Mathf.RoundToInt(value.y), Mathf.RoundToInt(value.z));
		}

		/// <summary>A die of that many sides shows its first face (0): true with probability 1/sides.</summary>
		public static bool Dice0(int sides)
		{
			return Random.Range(0, sides) == 0;
		}
	}
}
