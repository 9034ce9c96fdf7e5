/*
 * Keeps pools of ready-made GameObject instances so callers can take a copy without building one
 * on demand. There are two separate pools: one keyed by resource path, filled by loading that
 * resource, and one keyed by a prefab object. CreateCache tops a pool up to a target count, and
 * GetFromCache pops the newest idle instance or builds a new one when none is pooled. ClearAll,
 * which Dispose also runs, destroys every instance still pooled, while instances already handed
 * out are no longer tracked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Plugins.Evolution
{
    internal class ResourcesCache : System.IDisposable
    {
        public ResourcesCache()
        {
        }

        void System.IDisposable.Dispose() 
        {
            ClearAll();
        }


        #region Cache
        /// <summary>
        /// Idle instances per resource path. A key can map to an empty list until the next
        /// GetFromCache for that path removes it.
        /// </summary>
        private Dictionary<string, List<GameObject>> _cache = new Dictionary<string, List<GameObject>>();
        /// <summary>
        /// Idle instances per prefab. CreateCache stores them inactive, and GetFromCache
        /// reactivates them.
        /// </summary>
        private Dictionary<GameObject, List<GameObject>> _prefabsCache = new Dictionary<GameObject, List<GameObject>>();
        private const string RootCacheName = "ResourcesCache.root";

        private GameObject _touchRoot;

        /// <summary>
        /// Takes from the end of the list, so with three pooled instances it returns list[2] and
        /// leaves two. The instance keeps the parked position it had in the pool and is not
        /// reactivated. An empty list is dropped, and the call falls through to loading and
        /// instantiating a new copy, which is not added to the pool.
        /// </summary>
        public GameObject GetFromCache(string resourcePath)
        {
            List<GameObject> list = null;
            if (_cache.TryGetValue(resourcePath, out list))
            {
                int n = list.Count;
                if (n == 0)
                {
                    _cache.Remove(resourcePath);
                }
                else
                {
                    GameObject go = list[n - 1];
                    list.RemoveAt(n - 1);
                    return go;
                }
            }
            {
                var obj = (GameObject)Utils.LoadResource(resourcePath);
                return Utils.MakeGameObj(obj);
            }
        }

        /// <summary>
        /// An empty list left for a path counts as not cached.
        /// </summary>
        public bool IsInCache(string resourcePath)
        {
            List<GameObject> list = null;
            return _cache.TryGetValue(resourcePath, out list) && list.Count > 0;
        }

        /// <summary>
        /// The key is removed first, so the pool no longer refers to instances queued for
        /// destruction. Object.Destroy takes effect at the end of the frame, and instances already
        /// taken from the pool are untouched.
        /// </summary>
        public void ClearCache(string resourcePath)
        {
            Utils.Log(">>> CLEARCACHE", resourcePath);
            List<GameObject> list = null;
            if (_cache.TryGetValue(resourcePath, out list))
            {
                _cache.Remove(resourcePath);
                foreach (var go in list)
                {
                    Object.Destroy(go);
                }
            }
        }

        /// <summary>
        /// Visits only idle instances. The action must not add to or remove from this pool, because
        /// changing a List during foreach throws InvalidOperationException.
        /// </summary>
        public void ForeachInCache(string resourcePath, System.Action<GameObject> action)
        {
            List<GameObject> list = null;
            if (_cache.TryGetValue(resourcePath, out list))
            {
                foreach (var go in list)
                {
                    action(go);
                }
            }
        }

        /// <summary>
        /// Tops the pool up rather than rebuilding it. With two pooled and count 5, three are
        /// created, and a count at or below the pooled size creates none. actionAlreadyExits runs
        /// on the existing instances before any new ones are added.
        /// </summary>
        public void CreateCache(string resourcePath, int count, ActionD<GameObject> action, ActionD<GameObject> actionAlreadyExits = null)
        {
            Utils.Log(">>> CREATECACHE", resourcePath, count);
            List<GameObject> list = null;
            if (!_cache.TryGetValue(resourcePath, out list))
            {
                list = new List<GameObject>();
                _cache.Add(resourcePath, list);
            }
            if (actionAlreadyExits != null)
            {
                foreach (var go in list)
                {
                    actionAlreadyExits(go);
                }
            }

            // The resource is loaded at most once, and only if at least one instance is needed. A
            // failed load stops the loop and leaves the (possibly empty) list registered.
            GameObject goResource = null;
            for (int ii = list.Count; ii < count; ii++)
            {
                if (goResource == null)
                {
                    goResource = Utils.LoadResource(resourcePath) as GameObject;
                    if (goResource == null)
                    {
                        break;
                    }
                }
                var go = Utils.MakeGameObj(goResource);
                // New instances are parked far above the scene. DontDestroyOnLoad keeps them
                // across scene loads, so only ClearCache or ClearAll removes them.
                go.transform.position = new Vector3(0, 100000, 0);
                go.transform.rotation = Quaternion.identity;
                list.Add(go);
                Object.DontDestroyOnLoad(go);
                if (action != null)
                {
                    action(go);
                }
            }
        }
        #endregion


        #region CacheWithPrefab

        public bool IsInCache(GameObject prefab)
        {
            if (prefab == null)
            {
                return false;
            }
            List<GameObject> list = null;
            return _prefabsCache.TryGetValue(prefab, out list) && list.Count > 0;
        }

        /// <summary>
        /// A null prefab gives null instead of an instance.
        /// </summary>
        public GameObject GetFromCache(GameObject prefab)
        {
            if (prefab == null)
            {
                return null;
            }
            List<GameObject> list = null;
            if (_prefabsCache.TryGetValue(prefab, out list))
            {
                int n = list.Count;
                if (n == 0)
                {
                    _prefabsCache.Remove(prefab);
                }
                else
                {
                    GameObject go = list[n - 1];
                    list.RemoveAt(n - 1);
                    go.SetActive(true);
                    return go;
                }
            }
            {
                return Utils.MakeGameObj(prefab);
            }
        }

        /// <summary>
        /// Uses the same top-up rule as the path pool, but instances are parked at y=10000 and
        /// deactivated until GetFromCache reactivates them.
        /// </summary>
        public void CreateCache(GameObject prefab, int count)
        {
            if (prefab == null)
            {
                return;
            }
            List<GameObject> list = null;
            if (!_prefabsCache.TryGetValue(prefab, out list))
            {
                list = new List<GameObject>();
                _prefabsCache.Add(prefab, list);
            }
            for (int ii = list.Count; ii < count; ii++)
            {
                var go = Utils.MakeGameObj(prefab);
                go.transform.position = new Vector3(0, 10000, 0);
                go.transform.rotation = Quaternion.identity;
                go.SetActive(false);
                list.Add(go);
                Object.DontDestroyOnLoad(go);
            }
        }

        #endregion

        private GameObject _renderCameraGO;
        public Camera RenderCamera;
        private RenderTexture _renderTexture;

        /// <summary>
        /// Places RenderCamera 0.5 units above the object looking down at it and renders one frame.
        /// It then resets the camera's target texture and the active render texture.
        /// </summary>
        private void SnapshotObject(GameObject obj)
        {
             const  float C_OFFSET = 0.5f;
            var pos = obj.transform.position;
            pos+= new Vector3(0, C_OFFSET,0);
            RenderCamera.transform.position = pos;
            RenderCamera.transform.LookAt(obj.transform.position);
            
            RenderCamera.Render();
            RenderTexture.active = _renderTexture;
            RenderCamera.targetTexture = null;
            RenderTexture.active = null;
        }

        public void ClearAll()
        {
            // Keys are copied first, because ClearCache removes entries, and changing a Dictionary
            // while enumerating it throws.
            List<string> keys = new List<string>(_cache.Keys);
            foreach (var key in keys)
            {
                ClearCache(key);
            }
            foreach (var pair in _prefabsCache)
            {
                foreach (var value in pair.Value)
                {
                    // Pooled prefab instances destroyed elsewhere compare equal to null in Unity,
                    // so they are skipped.
                    if (value != null)
                        Object.Destroy(value);
                }
            }
            _prefabsCache.Clear();
        }
    }
}
