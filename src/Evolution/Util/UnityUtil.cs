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
	}
}
