using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Кэш префабов с FSM (модель юнита в бою): заготавливает экземпляры заранее, выдаёт их и принимает обратно
/// </summary>
internal class FsmCache
{
	private readonly string _resourcePath;
	private readonly ActionD<GameObject> _onCreate;
	private readonly ActionD<CustomPlayMakerFsm> _onReturn;
	private readonly List<CustomPlayMakerFsm> _free = new List<CustomPlayMakerFsm>();
	private readonly List<CustomPlayMakerFsm> _used = new List<CustomPlayMakerFsm>();
	private GameObject _prefab;

	internal FsmCache(string resourcePath, ActionD<GameObject> onCreate, ActionD<CustomPlayMakerFsm> onReturn)
	{
		_resourcePath = resourcePath;
		_onCreate = onCreate;
		_onReturn = onReturn;
	}

	/// <summary>
	/// Заранее создаёт экземпляры, чтобы свободных было не меньше count
	/// </summary>
	internal void Precache(int count)
	{
		RemoveDestroyed();
		while (_free.Count < count)
		{
			_free.Add(Create());
		}
	}

	internal CustomPlayMakerFsm Get()
	{
		RemoveDestroyed();
		CustomPlayMakerFsm fsm;
		if (_free.Count > 0)
		{
			fsm = _free[_free.Count - 1];
			_free.RemoveAt(_free.Count - 1);
		}
		else
		{
			fsm = Create();
		}
		_used.Add(fsm);
		return fsm;
	}

	internal void ReturnToCache(CustomPlayMakerFsm fsm)
	{
		if (fsm == null || !_used.Remove(fsm))
		{
			return;
		}
		if (_onReturn != null)
		{
			_onReturn(fsm);
		}
		_free.Add(fsm);
	}

	/// <summary>
	/// Возвращает в кэш все выданные экземпляры; full - уничтожает и все свободные
	/// </summary>
	internal void Clear(bool full)
	{
		foreach (CustomPlayMakerFsm fsm in _used.ToArray())
		{
			ReturnToCache(fsm);
		}
		RemoveDestroyed();
		if (full)
		{
			foreach (CustomPlayMakerFsm fsm in _free)
			{
				Object.Destroy(fsm.gameObject);
			}
			_free.Clear();
		}
	}

	private CustomPlayMakerFsm Create()
	{
		if (_prefab == null)
		{
			_prefab = (GameObject)Resources.Load(_resourcePath, typeof(GameObject));
		}
		GameObject go = (GameObject)Object.Instantiate(_prefab);
		Object.DontDestroyOnLoad(go);
		if (_onCreate != null)
		{
			_onCreate(go);
		}
		return go.GetComponent<CustomPlayMakerFsm>();
	}

	private void RemoveDestroyed()
	{
		_free.RemoveAll(x => x == null);
		_used.RemoveAll(x => x == null);
	}
}
