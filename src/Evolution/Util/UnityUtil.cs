using UnityEngine;

namespace Evolution.Util
{
	public static class UnityUtil
	{
		/// <summary>Takes the object out of the scene: its game object is destroyed.</summary>
		public static void Eliminate(this Object obj)
		{
			if (obj == null) return;
			var component = obj as Component;
			Object.Destroy(component != null ? component.gameObject : obj);
		}

		/// <summary>The vector with its x replaced.</summary>
		public static Vector3 ChangeX(this Vector3 v, float x)
		{
			v.x = x;
			return v;
		}
	}
}
