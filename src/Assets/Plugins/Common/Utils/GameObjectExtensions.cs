using UnityEngine;

/// <summary>The game's extensions of GameObject (global, as their callers use them with only UnityEngine).</summary>
public static class GameObjectExtensions
{
	/// <summary>Puts the object and all its children, active or not, in the layer (the camera that draws them).</summary>
	public static void SetLayerRecursively(this GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform)
			SetLayerRecursively(child.gameObject, layer);
	}
}
