// Stand-in for Path-o-logical Games' PoolManager (PathologicalGames.PoolManager, not rebuilt; the game
// calls it without the namespace): PoolManager.Pools holds the scene's SpawnPools by name; a pool
// spawns instances of a prefab, reusing the ones despawned before, and despawns them (deactivated,
// kept for the next spawn), at once or after some seconds.
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public static class PoolManager
{
	public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
}

public class SpawnPoolsDict
{
	readonly Dictionary<string, SpawnPool> _pools = new Dictionary<string, SpawnPool>();

	public SpawnPool this[string key]
	{
		get
		{
			SpawnPool pool;
			if (!_pools.TryGetValue(key, out pool) || pool == null)
				throw new KeyNotFoundException("A Pool with the name '" + key + "' not found. Pools=" + string.Join(", ", _pools.Keys));
			return pool;
		}
	}

	internal void Add(SpawnPool pool) { _pools[pool.poolName] = pool; }

	internal void Remove(SpawnPool pool)
	{
		SpawnPool kept;
		if (_pools.TryGetValue(pool.poolName, out kept) && ReferenceEquals(kept, pool))
			_pools.Remove(pool.poolName);
	}
}

/// <summary>A pool in the scene: registers under its poolName (its object's name when empty).</summary>
public class SpawnPool : MonoBehaviour
{
	public string poolName = "";

	readonly Dictionary<Transform, Transform> _prefabOf = new Dictionary<Transform, Transform>();
	readonly Dictionary<Transform, Queue<Transform>> _despawned = new Dictionary<Transform, Queue<Transform>>();

	void Awake()
	{
		if (string.IsNullOrEmpty(poolName))
			poolName = name;
		PoolManager.Pools.Add(this);
	}

	void OnDestroy()
	{
		PoolManager.Pools.Remove(this);
	}

	/// <summary>An active instance of the prefab under the pool: a despawned one if there is one, else a new copy.</summary>
	public Transform Spawn(Transform prefab)
	{
		Queue<Transform> queue;
		Transform instance = null;
		if (_despawned.TryGetValue(prefab, out queue))
			while (instance == null && queue.Count > 0)
				instance = queue.Dequeue();
		if (instance == null)
		{
			instance = ((GameObject)Instantiate(prefab.gameObject)).transform;
			instance.name = prefab.name;
			_prefabOf[instance] = prefab;
		}
		instance.parent = transform;
		instance.gameObject.SetActive(true);
		return instance;
	}

	public void Despawn(Transform instance)
	{
		Transform prefab;
		if (!_prefabOf.TryGetValue(instance, out prefab))
		{
			Debug.LogWarning("SpawnPool " + poolName + ": " + instance.name + " was not spawned by this pool");
			return;
		}
		Queue<Transform> queue;
		if (!_despawned.TryGetValue(prefab, out queue))
			_despawned[prefab] = queue = new Queue<Transform>();
		if (queue.Contains(instance))
			return;
		instance.gameObject.SetActive(false);
		instance.parent = transform;
		queue.Enqueue(instance);
	}

	public void Despawn(Transform instance, float seconds)
	{
		StartCoroutine(DespawnLater(instance, seconds));
	}

	IEnumerator DespawnLater(Transform instance, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		if (instance != null && instance.gameObject.activeSelf)
			Despawn(instance);
	}
}
