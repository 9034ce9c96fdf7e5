/*
 * Pools and recycles SWF animations, either as GameObjects with a MovieClipBehaviour (built bare
 * or from a prefab) or as bare MovieClips attached to a display container. A request goes through
 * NewSwf, which first tries to reuse an idle instance from one of two caches and otherwise builds
 * a new one. Live instances sit in either a permanent list or a "mortal" list that Update scans
 * for expired lifetime or deactivation. Removing or expiring an instance stops it, parks it under
 * CacheNode and pushes it into the cache. CacheSize counts only cached idle entries, and once it
 * reaches CacheMaxSize the oldest entries are destroyed first.
 */
using System.Collections.Generic;
using pumpkin.display;
using UnityEngine;

public class SwfManager : MonoBehaviour {
    /// <summary>
    /// Bookkeeping for one pooled animation; exactly one of instGO or instMC is set, and that
    /// decides which cache and which branch of every method handles it.
    /// </summary>
    public class SwfInst {
        public string swfPath;
        public string swfName; // swfName:symbolName
        public GameObject prefab;
        public SwfParams swfParams;
        public GameObject instGO;
        public MovieClip instMC;
        /// <summary>
        /// Seconds this instance has been live, reset to zero on every NewSwf and advanced by
        /// Update only when swfParams.LifeTime is positive.
        /// </summary>
        public float time;
        /// <summary>
        /// True while the instance is parked in the cache; CleanSwf sets it and RestoreSwf clears
        /// it.
        /// </summary>
        public bool removed;
        /// <summary>
        /// Suicidal components found under instGO at creation; they are Reset each time the
        /// instance is restored, and the array stays empty for bare MovieClips.
        /// </summary>
        public Suicidal[] suicidals = new Suicidal[0];
        // устанавливаем в свойство
        private MovieClipBehaviour _instSwf;

        /// <summary>
        /// Assigning forces the fast renderer and calls Awake on the behaviour straight away, so a
        /// component just added or found is initialised before NewSwf configures its URI.
        /// </summary>
        public MovieClipBehaviour instSwf {
            get { return _instSwf; }
            set {
                _instSwf = value;
                _instSwf.useFastRenderer = true;
                _instSwf.Awake();
            }
        }
    }

    /// <summary>
    /// Idle instances built without a prefab, keyed by the full "swf:symbol" name; each list is
    /// oldest-first.
    /// </summary>
    private Dictionary<string, LinkedList<SwfInst>> _cache = new Dictionary<string, LinkedList<SwfInst>>();
    /// <summary>
    /// Idle prefab-based instances keyed by the prefab, so one list can hold several swf names;
    /// PopCache filters on the name as well.
    /// </summary>
    private Dictionary<GameObject, LinkedList<SwfInst>> _prefabCache = new Dictionary<GameObject, LinkedList<SwfInst>>();

    private List<SwfInst> _swfList = new List<SwfInst>();
    private List<SwfInst> _swfMortalList = new List<SwfInst>();

    /// <summary>
    /// Prefabs already loaded by asset name; only successful loads are stored.
    /// </summary>
    private Dictionary<string, GameObject> _assetCache = new Dictionary<string, GameObject>();

    /// <summary>
    /// Parent for idle GameObjects and the default parent when the caller passes none.
    /// </summary>
    public Transform CacheNode { get; set; }

    public int CacheSize { get; private set; }

    public int CacheMaxSize { get; set; }

    private void Awake() {
        CacheSize = 0;
        CacheMaxSize = 32;
    }

    private void OnDestroy() {
        Unload();
        pumpkin.swf.MovieClipPlayer.clearContextCache();
        Assets.Plugins.TiledLocation.HuntObjectGraphics.ClearCounters();
    }

    /// <summary>
    /// Destroys entries from the front of one list until the cache is below its limit or the list
    /// is empty, and reports whether there is now room. Example: with CacheMaxSize 32 and CacheSize
    /// 32, one entry is deleted, the size drops to 31 and true is returned.
    /// </summary>
    private bool FlushCache(LinkedList<SwfInst> list) {
        while(list.Count > 0 && CacheSize >= CacheMaxSize) {
            DeleteSwfInst(list.First.Value);
            list.RemoveFirst();
            CacheSize--;
        }
        return CacheSize < CacheMaxSize;
    }

    /// <summary>
    /// When full, it flushes prefab lists first and then named lists, stopping in each dictionary
    /// at the first list that frees room; the new entry is then appended to the tail, so the oldest
    /// is evicted first.
    /// </summary>
    private void PushCache(SwfInst swfInst) {
        if(CacheSize >= CacheMaxSize) {
            foreach(var kv in _prefabCache) {
                if(FlushCache(kv.Value)) {
                    break;
                }
            }
            foreach(var kv in _cache) {
                if(FlushCache(kv.Value)) {
                    break;
                }
            }
        }
        if(swfInst.prefab) {
            LinkedList<SwfInst> list;
            if(!_prefabCache.TryGetValue(swfInst.prefab, out list)) {
                _prefabCache[swfInst.prefab] = list = new LinkedList<SwfInst>();
            }
            list.AddLast(swfInst);
            CacheSize++;
        } else {
            LinkedList<SwfInst> list;
            if(!_cache.TryGetValue(swfInst.swfName, out list)) {
                _cache[swfInst.swfName] = list = new LinkedList<SwfInst>();
            }
            list.AddLast(swfInst);
            CacheSize++;
        }
    }

    /// <summary>
    /// Returns the first entry with a matching full name whose object is still of the requested
    /// kind. A destroyed GameObject, or an instMC nulled by DeleteSwfInst, never matches. With
    /// dontCacheRemove set, the entry is only looked up and stays counted in the cache.
    /// </summary>
    private SwfInst PopCache(string swfName, GameObject prefab, bool asMovieClip, bool dontCacheRemove = false) {
        LinkedList<SwfInst> list;
        if(prefab) {
            _prefabCache.TryGetValue(prefab, out list);
        } else {
            _cache.TryGetValue(swfName, out list);
        }
        if(list != null && list.Count > 0) {
            for(LinkedListNode<SwfInst> node = list.First; node != null; node = node.Next) {
                if((asMovieClip && node.Value.instMC != null) || (!asMovieClip && node.Value.instGO != null)) {
                    if(node.Value.swfName == swfName) {
                        if(!dontCacheRemove) {
                            list.Remove(node);
                            CacheSize--;
                        }
                        return node.Value;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Restarts the clip and every nested MovieClip child from frame 1; children that come back
    /// null from getChildAt are skipped.
    /// </summary>
    private void PlayAll(MovieClip mc) {
        mc.gotoAndPlay(1);
        for(var i = 0; i < mc.numChildren; ++i) {
            MovieClip child = mc.getChildAt<MovieClip>(i);
            if(child != null) {
                PlayAll(child);
            }
        }
    }

    /// <summary>
    /// Reverses CleanSwf: reactivates the GameObject and puts it under the new parent with an
    /// identity local transform, or re-adds the bare clip to parentMC if one is given. It then
    /// restarts playback.
    /// </summary>
    private void RestoreSwf(SwfInst swfInst, Transform parent, DisplayObjectContainer parentMC) {
        swfInst.removed = false;
        if(swfInst.instGO) {
            swfInst.instGO.SetActive(true);
            swfInst.instSwf.enabled = true;
            PlayAll(swfInst.instSwf.movieClip);
            swfInst.instGO.transform.parent = parent;
            swfInst.instGO.transform.localPosition = Vector3.zero;
            swfInst.instGO.transform.localScale = Vector3.one;
            swfInst.instGO.transform.localRotation = Quaternion.identity;
        } else if(swfInst.instMC != null) {
            if(parentMC != null) {
                parentMC.addChild(swfInst.instMC);
            }
            PlayAll(swfInst.instMC);
        }
        foreach(var s in swfInst.suicidals) {
            s.Reset();
        }
    }

    /// <summary>
    /// Parks an instance: a GameObject is deactivated, moved under CacheNode and stopped. A bare
    /// clip is detached and stopped only when it has a parent.
    /// </summary>
    private void CleanSwf(SwfInst swfInst) {
        if(swfInst.instGO) {
            swfInst.instGO.SetActive(false);
            swfInst.instGO.transform.parent = CacheNode;
            swfInst.instSwf.movieClip.stopAll();
        } else if(swfInst.instMC != null && swfInst.instMC.parent != null) {
            swfInst.instMC.parent.removeChild(swfInst.instMC);
            swfInst.instMC.stopAll();
        }
        swfInst.removed = true;
    }

    /// <summary>
    /// Destroys the GameObject and drops the clip reference; PopCache then treats the entry as
    /// unusable.
    /// </summary>
    private void DeleteSwfInst(SwfInst swfInst) {
        if(swfInst.instGO) {
            Destroy(swfInst.instGO);
        }
        swfInst.instMC = null;
    }

    /// <summary>
    /// RemoveAll lets the predicate recycle each expired instance in the same pass that removes it
    /// from the mortal list.
    /// </summary>
    private void Update() {
        _swfMortalList.RemoveAll(delegate (SwfInst item) {
            // Because of short-circuiting, time advances only for instances with a positive
            // LifeTime. An inactive RemoveOnDisable object is recycled without that check.
            if((item.swfParams.RemoveOnDisable && item.instGO && !item.instGO.activeSelf) || (item.swfParams.LifeTime > 0.0f && (item.time += Time.deltaTime) > item.swfParams.LifeTime)) {
                CleanSwf(item);
                PushCache(item);
                return true;
            }
            return false;
        });

    }

    // а вот теперь действительно new....
    private SwfInst NewSwf(string swfName, string symbolName, GameObject prefab, bool asMovieClip, SwfParams swfParams = null, Transform parent = null, DisplayObjectContainer parentMC = null, bool precache = false) {
        // Shared path for every public New/Precache call. It reuses a cached instance when one
        // fits, otherwise it builds one, and then files the result in a live list or, when
        // precaching, back into the cache.
        if(parent == null) {
            parent = CacheNode;
        }
        // The cache key adds the symbol after a colon, e.g. "fx.swf" with "main" gives
        // "fx.swf:main"; an empty symbol leaves the bare swf name.
        var swfFullName = swfName;
        if(symbolName != string.Empty) {
            swfFullName += ":" + symbolName;
        }
        // When precaching, the entry is only peeked, so an existing cached copy is returned as is
        // and no second copy is made.
        var swfInst = PopCache(swfFullName, prefab, asMovieClip, precache);
        if(swfInst != null && (!asMovieClip && swfInst.instGO != null || asMovieClip && swfInst.instMC != null)) {
            if(!precache) {
                RestoreSwf(swfInst, parent, parentMC);
            } else {
                return swfInst;
            }
        } else {
            // A popped entry whose object fails the same check is reported and replaced with a
            // freshly built instance.
            if(swfInst != null) {
                Debug.LogWarning("SwfManager.NewSwf swfInst=" + swfInst.swfName + " already has been destroyed");
            }
            swfInst = new SwfInst();
            swfInst.swfPath = swfName;
            swfInst.swfName = swfFullName;
            if(prefab) {
                swfInst.instGO = Utils.MakeGameObj(prefab, parent, string.Empty, true);
                swfInst.instSwf = swfInst.instGO.GetComponentInChildren<MovieClipBehaviour>();
                // A prefab always yields a GameObject, so asking for a bare MovieClip with a
                // prefab is reported as an error and the GameObject path continues.
                if(asMovieClip) {
                    Debug.LogError("asMovieClip and prefab is inconsistent");
                    Debug.DebugBreak();
                }
            } else {
                if(asMovieClip) {
                    swfInst.instMC = new MovieClip(swfInst.swfName);
                    if(parentMC != null) {
                        parentMC.addChild(swfInst.instMC);
                    }
                } else { // MovieClip как gameobject
                    swfInst.instGO = new GameObject("swfInst"); // имя чтобы не совпадало с именем класса
                    swfInst.instSwf = swfInst.instGO.AddComponent<MovieClipBehaviour>();
                    swfInst.instGO.transform.parent = parent;
                    swfInst.instGO.transform.localPosition = Vector3.zero;
                    swfInst.instGO.transform.localScale = Vector3.one;
                    swfInst.instGO.transform.localRotation = Quaternion.identity;
                }
            }
            // GameObject instances are pointed at the swf and symbol, then Awake runs again so the
            // new URI takes effect. Their Suicidal children are switched to deactivate instead of
            // destroying themselves.
            if(!asMovieClip) {
                swfInst.instSwf.setUri(swfName);
                swfInst.instSwf.symbolName = symbolName;
                swfInst.instSwf.drawScale = Vector2.one;
                swfInst.instSwf.Awake();
                swfInst.suicidals = swfInst.instGO.GetComponentsInChildren<Suicidal>(true);
                foreach(var s in swfInst.suicidals) {
                    s.DeactivateInsteadOfDestroy = true;
                }
            }
            // The default parameters give LifeTime 0 and RemoveOnDisable false.
            if(swfParams == null) {
                swfParams = new SwfParams(0.0f, false);
            }
            swfInst.swfParams = swfParams;
        }

        // подчьняем layer только игровоей камере. Некоторые swf производят черт знает что из-за этого....
        if(parent) {
            swfInst.instGO.SetLayerRecursively(parent.gameObject.layer);
        }
        swfInst.time = 0.0f; // это надо для отсчета жизни если она ограничена...
        // A precached instance goes straight to the cache, parked. A live one goes to the mortal
        // list only if it can expire or is removed on disable.
        if(precache) {
            CleanSwf(swfInst);
            PushCache(swfInst);
        } else {
            if(swfInst.swfParams.LifeTime > 0.0f || swfInst.swfParams.RemoveOnDisable) {
                _swfMortalList.Add(swfInst);
            } else {
                _swfList.Add(swfInst);
            }
        }
        return swfInst;
    }

    private void PrecacheSwf(string swfName, string symbolName, GameObject prefab, bool asMovieClip) {
        NewSwf(swfName, symbolName, prefab, asMovieClip, null, null, null, true);
    }

    /// <summary>
    /// Finds the live instance by GameObject when one is given and by clip otherwise. It searches
    /// the permanent list before the mortal list, then parks and caches the instance. An unknown
    /// object is ignored.
    /// </summary>
    private void RemoveSwf(GameObject instGO, MovieClip mc) {
        int index = _swfList.FindIndex(delegate (SwfInst item)
        {
            return !ReferenceEquals(instGO, null) ? ReferenceEquals(item.instGO, instGO) : (item.instMC == mc);
        });
        SwfInst swf = null;
        if(index != -1) {
            swf = _swfList[index];
            _swfList.RemoveAt(index);
        } else {
            index = _swfMortalList.FindIndex(delegate (SwfInst item)
            {
                return !ReferenceEquals(instGO, null) ? ReferenceEquals(item.instGO, instGO) : (item.instMC == mc);
            });
            if(index != -1) {
                swf = _swfMortalList[index];
                _swfMortalList.RemoveAt(index);
            }
        }
        if(swf != null) {
            CleanSwf(swf);
            PushCache(swf);
        }
    }

    /// <summary>
    /// Loads a prefab once per asset name. A missing asset is not cached, so each later call
    /// retries and logs the warning again.
    /// </summary>
    private GameObject GetResource(string assetName) {
        GameObject prefab;
        if(_assetCache.TryGetValue(assetName, out prefab)) {
            return prefab;
        }
        prefab = Utils.LoadResource(assetName) as GameObject;
        if(prefab == null) {
            Debug.LogWarning("effect with name " + assetName + " not found");
            return null;
        }
        _assetCache[assetName] = prefab;
        return prefab;
    }

    /// <summary>
    /// Builds a bare GameObject instance and returns its behaviour.
    /// </summary>
    public MovieClipBehaviour NewSwf(string swfName, string symbolName, SwfParams swfParams = null, Transform parent = null) {
        return NewSwf(swfName, symbolName, null, false, swfParams, parent).instSwf;
    }

    public GameObject NewSwf(string swfName, string symbolName, GameObject prefab, SwfParams swfParams = null, Transform parent = null) {
        return NewSwf(swfName, symbolName, prefab, false, swfParams, parent).instGO;
    }

    /// <summary>
    /// Returns null when the asset cannot be loaded.
    /// </summary>
    public GameObject NewSwf(string swfName, string symbolName, string assetName, SwfParams swfParams = null, Transform parent = null) {
        var prefab = GetResource(assetName);
        if(prefab) {
            return NewSwf(swfName, symbolName, prefab, swfParams, parent);
        }
        return null;
    }

    /// <summary>
    /// Matches the behaviour's own GameObject against the stored instGO.
    /// </summary>
    public void RemoveSwf(MovieClipBehaviour swf) {
        RemoveSwf(swf.gameObject, null);
    }

    public void RemoveSwf(GameObject instGO) {
        RemoveSwf(instGO, null);
    }

    public void PrecacheSwf(string swfName, string symbolName) {
        PrecacheSwf(swfName, symbolName, null, false);
    }

    public void PrecacheSwf(string swfName, string symbolName, GameObject prefab) {
        PrecacheSwf(swfName, symbolName, prefab, false);
    }

    public void PrecacheSwf(string swfName, string symbolName, string assetName) {
        var prefab = GetResource(assetName);
        if(prefab) {
            PrecacheSwf(swfName, symbolName, prefab);
        }
    }

    public MovieClip NewMovie(string swfName, string symbolName, SwfParams swfParams = null, DisplayObjectContainer parent = null) {
        return NewSwf(swfName, symbolName, null, true, swfParams, null, parent).instMC;
    }

    /// <summary>
    /// Passing a null GameObject makes RemoveSwf match on the clip.
    /// </summary>
    public void RemoveMovie(MovieClip mc) {
        RemoveSwf(null, mc);
    }

    public void PrecacheMovie(string swfName, string symbolName) {
        PrecacheSwf(swfName, symbolName, null, true);
    }

    /// <summary>
    /// Destroys every live and cached instance, resets the cache count and forgets loaded prefabs;
    /// OnDestroy also calls it.
    /// </summary>
    public void Unload() {
        CacheSize = 0;
        // сначала удаляем мортальные эффекты
        foreach(var swfInst in _swfMortalList) {
            DeleteSwfInst(swfInst);
        }
        _swfMortalList.Clear();
        // теперь константные
        foreach(var swfInst in _swfList) {
            DeleteSwfInst(swfInst);
        }
        _swfList.Clear();
        // чистим кэш
        foreach(var kv in _cache) {
            foreach(var swfInst in kv.Value) {
                DeleteSwfInst(swfInst);
            }
        }
        _cache.Clear();

        foreach(var kv in _prefabCache) {
            foreach(var swfInst in kv.Value) {
                DeleteSwfInst(swfInst);
            }
        }
        _prefabCache.Clear();
        _assetCache.Clear();
    }
}
