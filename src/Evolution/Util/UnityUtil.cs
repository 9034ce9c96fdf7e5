using UnityEngine;

namespace Evolution.Util
{
	public static class UnityUtil
	{
		/// <summary>
		/// Takes the object out of the scene at once: its game object is destroyed now (the callers empty a parent with
		/// "while (childCount > 0) GetChild(0).Eliminate()").
		/// </summary>
		public static void Eliminate(this Object obj)
		{
			if (obj == null) return;
			var component = obj as Component;
			Object.DestroyImmediate(component != null ? component.gameObject : obj);
		}

		/// <summary>The vector with its x replaced.</summary>
		public static Vector3 ChangeX(this Vector3 v, float x)
		{
			v.x = x;
			return v;
		}
	}
}
