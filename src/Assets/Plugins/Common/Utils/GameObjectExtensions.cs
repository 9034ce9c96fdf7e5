using UnityEngine;

/// <summary>The game's extensions of GameObject (global, as their callers use them with only UnityEngine).</summary>
public static class GameObjectExtensions
{
	/// <summary>Puts the object and all its children, active or not, in the layer (the camera that draws them); none for a
	/// clip made as a movie clip only (SwfManager.NewSwf's movie-clip path, whose SwfInst holds no GameObject).</summary>
	public static void SetLayerRecursively(this GameObject go, int layer)
	{
		if (!go)
			return;
		go.layer = layer;
		foreach (Transform child in go.transform)
			SetLayerRecursively(child.gameObject, layer);
	}
}
