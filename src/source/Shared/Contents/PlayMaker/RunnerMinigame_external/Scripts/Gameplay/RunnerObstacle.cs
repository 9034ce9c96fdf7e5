/*
 * Marks an obstacle on the route by its prefab index, path and point index. At start it adds a
 * 2-unit trigger sphere and forwards every trigger contact to RunnerController.I. Crash hides it
 * or restores it.
 */
using UnityEngine;

public class RunnerObstacle : MonoBehaviour
{
	public int PrefabIndex;

	public RunnerController.PathType PathType;

	public int PointIndex;

	public GameObject DestroyFxPrefab;

	private void Start()
	{
		SphereCollider sphereCollider = base.gameObject.AddComponent<SphereCollider>();
		sphereCollider.radius = 2f;
		sphereCollider.isTrigger = true;
	}

	private void OnTriggerEnter(Collider other)
	{
		RunnerController.I.OnObstacleTriggerEnter(this, other);
	}

	/// <summary>
	/// Passing true disables every renderer and collider in the hierarchy, including inactive
	/// children; passing false re-enables them.
	/// </summary>
	public void Crash(bool crash)
	{
		Renderer[] componentsInChildren = base.gameObject.GetComponentsInChildren<Renderer>(true);
		Renderer[] array = componentsInChildren;
		foreach (Renderer renderer in array)
		{
			renderer.enabled = !crash;
		}
		Collider[] componentsInChildren2 = base.gameObject.GetComponentsInChildren<Collider>(true);
		Collider[] array2 = componentsInChildren2;
		foreach (Collider collider in array2)
		{
			collider.enabled = !crash;
		}
	}
}
