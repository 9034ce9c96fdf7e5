using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FxManager : MonoBehaviour
{
	/// <summary>
	/// Saves a trail's widths and time while RestoreFx zeroes them, so RestoreEmmit can put them
	/// back one frame later.
	/// </summary>
	public class TrailParam
	{
		public float startWidth;

		public float endWidth;

		public float time;
	}

	/// <summary>
	/// Holds the state of one spawned instance. Its component arrays are gathered once in NewFx and
	/// reused on every trip through the pool. removed is set when the instance is cleaned or
	/// destroyed, and the coroutines check it to bail out.
	/// </summary>
	public class FxInst
	{
		public GameObject prefab;

		public GameObject inst;

		public FxInstParams instParams;

		public FxParams fxParams;

		/// <summary>
		/// Seconds accumulated by Update while the instance is active, compared against
		/// fxParams.LifeTime.
		/// </summary>
		public float time;

		/// <summary>
		/// The larger of the root Suicidal's SuicideTime and instParams.LifeTime, and a lower bound
		/// for fxParams.LifeTime.
		/// </summary>
		public float suicideTime;

		/// <summary>
		/// Largest minEmission among non-one-shot autodestruct emitters; with no lifetime given,
		/// LifeTime becomes 1/minEmission, e.g. 4 gives 0.25 s.
		/// </summary>
		public float minEmission;

		public bool mortal;

		public bool removed;

		public bool stopping;

		public bool stoppingAutodestruct;

		public TrailParam[] trailsParam = new TrailParam[0];

		public ParticleEmitter[] emitters = new ParticleEmitter[0];

		public List<ParticleEmitter> emittersAutodestruct = new List<ParticleEmitter>();

		public ParticleSystem[] systems = new ParticleSystem[0];

		public Suicidal[] suicidals = new Suicidal[0];

		public StopEmit[] stopEmits = new StopEmit[0];

		public AnimationFx[] animationFxs = new AnimationFx[0];

		public Light[] lights = new Light[0];

		public TrailRenderer[] trails = new TrailRenderer[0];
	}

	/// <summary>
	/// Pool keyed by prefab name. Each list is appended oldest-first, PopCache takes from the end
	/// and FlushCache evicts from the front. CacheSize counts entries across all lists.
	/// </summary>
	private Dictionary<string, LinkedList<FxInst>> _cache = new Dictionary<string, LinkedList<FxInst>>();

	/// <summary>
	/// Every tracked live instance; KillFx finds entries here by GameObject.
	/// </summary>
	private List<FxInst> _effects = new List<FxInst>();

	/// <summary>
	/// The subset of _effects whose mortal flag is set, aged each frame by Update.
	/// </summary>
	private List<FxInst> _effectsMortal = new List<FxInst>();

	/// <summary>
	/// Only successful loads are stored, so a missing asset is reloaded, and LoadCount bumped, on
	/// every request.
	/// </summary>
	private Dictionary<string, GameObject> _assetCache = new Dictionary<string, GameObject>();

	private GameObject _groundFxPrefab;

	public static FxManager I;

	public GameObject GroundFxPrefab
	{
		get
		{
			return _groundFxPrefab;
		}
	}

	public bool EnableCache
	{
		get;
		set;
	}

	public bool EnableLight
	{
		get;
		set;
	}

	public int LoadCount
	{
		get;
		private set;
	}

	public int InstanceCount
	{
		get;
		private set;
	}

	public Transform CacheNode
	{
		get;
		set;
	}

	public int CacheSize
	{
		get;
		private set;
	}

	public int CacheMaxSize
	{
		get;
		set;
	}

	private void Awake()
	{
		I = this;
		EnableCache = true;
		EnableLight = false;
		CacheSize = 0;
		CacheMaxSize = 64;
		_groundFxPrefab = (GameObject)Utils.LoadResource("Effects/ground/fx_ground_exp");
	}

	/// <summary>
	/// Loads the prefab once and pools precacheSize fresh copies of it.
	/// </summary>
	private void PrecacheFx(string prefabPath, int precacheSize)
	{
		GameObject prefab = (GameObject)Utils.LoadResource(prefabPath);
		for (int i = 0; i < precacheSize; i++)
		{
			PrecacheFx(prefab);
		}
	}

	private void OnDestroy()
	{
		Unload();
		I = null;
	}

	/// <summary>
	/// Destroys the oldest entries of this list until the pool is under its limit or the list is
	/// empty, and reports whether room was made. Example: CacheSize 64, max 64, list of 3 deletes
	/// one entry and returns true.
	/// </summary>
	private bool FlushCache(LinkedList<FxInst> list)
	{
		while (list.Count > 0 && CacheSize >= CacheMaxSize)
		{
			DeleteEffect(list.First.Value);
			list.RemoveFirst();
			CacheSize--;
		}
		return CacheSize < CacheMaxSize;
	}

	/// <summary>
	/// When the pool is full, eviction walks prefab lists in dictionary order, so the entries
	/// destroyed may belong to a different prefab.
	/// </summary>
	private void PushCache(FxInst inst)
	{
		if (CacheSize >= CacheMaxSize)
		{
			foreach (KeyValuePair<string, LinkedList<FxInst>> item in _cache)
			{
				if (FlushCache(item.Value))
				{
					break;
				}
			}
		}
		LinkedList<FxInst> value;
		if (!_cache.TryGetValue(inst.prefab.name, out value))
		{
			_cache[inst.prefab.name] = (value = new LinkedList<FxInst>());
		}
		value.AddLast(inst);
		CacheSize++;
	}

	/// <summary>
	/// Scans from newest to oldest and skips instances whose stop coroutines are still running;
	/// returns null if every entry is busy. The call in NewFx passes false, so the entry leaves the
	/// pool.
	/// </summary>
	private FxInst PopCache(GameObject prefab, bool dontCacheRemove = false)
	{
		LinkedList<FxInst> value;
		if (_cache.TryGetValue(prefab.name, out value) && value.Count > 0)
		{
			LinkedListNode<FxInst> linkedListNode = value.Last;
			while (linkedListNode != null && (linkedListNode.Value.stopping || linkedListNode.Value.stoppingAutodestruct))
			{
				linkedListNode = linkedListNode.Previous;
			}
			if (linkedListNode == null)
			{
				return null;
			}
			FxInst value2 = linkedListNode.Value;
			if (!dontCacheRemove)
			{
				value.Remove(linkedListNode);
				CacheSize--;
			}
			return value2;
		}
		return null;
	}

	/// <summary>
	/// With a positive LifeTime the instance is aged by Update. Otherwise AutoKill starts the
	/// graceful stop at once and relies on StopFx to wait for particles.
	/// </summary>
	private void RunFxInst(FxInst fxInst)
	{
		if (fxInst.emittersAutodestruct.Count > 0)
		{
			StopAutoDestructFxStart(fxInst);
		}
		fxInst.mortal = fxInst.fxParams.LifeTime > 0f;
		if (fxInst.mortal)
		{
			_effectsMortal.Add(fxInst);
		}
		else if (fxInst.fxParams.AutoKill)
		{
			StopFxStart(fxInst);
		}
	}

	/// <summary>
	/// Runs at the end of the frame after RestoreFx, so the reparenting and zeroed trails apply
	/// before emission resumes. A KillFx in between sets removed and aborts it.
	/// </summary>
	private IEnumerator RestoreEmmit(FxInst fxInst)
	{
		yield return new WaitForEndOfFrame();
		if (fxInst.removed)
		{
			yield break;
		}
		ParticleEmitter[] emitters = fxInst.emitters;
		foreach (ParticleEmitter particleEmitter in emitters)
		{
			// Emitters on objects that also carry a ParticleSystem are skipped here and in the
			// other loops, since the systems array handles them.
			if (!(particleEmitter.particleSystem != null))
			{
				particleEmitter.enabled = true;
				particleEmitter.emit = true;
				// Without FxInstParams every legacy emitter gets a burst; otherwise only the
				// listed one-shot emitters do.
				if (fxInst.instParams == null || fxInst.instParams.OneShotEmitters.Contains(particleEmitter))
				{
					particleEmitter.Emit();
				}
			}
		}
		ParticleSystem[] systems = fxInst.systems;
		foreach (ParticleSystem particleSystem in systems)
		{
			particleSystem.Play();
		}
		Suicidal[] suicidals = fxInst.suicidals;
		foreach (Suicidal suicidal in suicidals)
		{
			suicidal.Reset();
		}
		StopEmit[] stopEmits = fxInst.stopEmits;
		foreach (StopEmit stopEmit in stopEmits)
		{
			stopEmit.Reset();
		}
		AnimationFx[] animationFxs = fxInst.animationFxs;
		foreach (AnimationFx animationFx in animationFxs)
		{
			animationFx.Reset();
		}
		for (int j = 0; j < fxInst.trailsParam.Length; j++)
		{
			TrailParam trailParam = fxInst.trailsParam[j];
			TrailRenderer trailRenderer = fxInst.trails[j];
			trailRenderer.startWidth = trailParam.startWidth;
			trailRenderer.endWidth = trailParam.endWidth;
			trailRenderer.time = trailParam.time;
		}
		// Reused instances reach RunFxInst only here, because NewFx skips it for them.
		RunFxInst(fxInst);
	}

	/// <summary>
	/// Mesh renderers are re-enabled because StopFx turns them off when DeactivateMeshesOnKill is
	/// set.
	/// </summary>
	private void RestoreFx(FxInst fxInst, Transform parent)
	{
		fxInst.removed = false;
		fxInst.inst.SetActive(true);
		if (fxInst.fxParams.DeactivateMeshesOnKill)
		{
			MeshRenderer[] componentsInChildren = fxInst.inst.GetComponentsInChildren<MeshRenderer>(true);
			foreach (MeshRenderer meshRenderer in componentsInChildren)
			{
				meshRenderer.enabled = true;
			}
		}
		fxInst.inst.transform.parent = parent;
		fxInst.inst.transform.localPosition = Vector3.zero;
		fxInst.inst.transform.localScale = Vector3.one;
		fxInst.inst.transform.localRotation = Quaternion.identity;
		// A fresh FxInst starts with an empty trailsParam, so the array is sized on first reuse.
		if (fxInst.trailsParam.Length != fxInst.trails.Length)
		{
			fxInst.trailsParam = new TrailParam[fxInst.trails.Length];
		}
		for (int j = 0; j < fxInst.trailsParam.Length; j++)
		{
			TrailParam trailParam = fxInst.trailsParam[j];
			if (trailParam == null)
			{
				trailParam = new TrailParam();
				fxInst.trailsParam[j] = trailParam;
			}
			TrailRenderer trailRenderer = fxInst.trails[j];
			trailParam.startWidth = trailRenderer.startWidth;
			trailParam.endWidth = trailRenderer.endWidth;
			trailParam.time = trailRenderer.time;
			// Saves the real trail values and then zeroes width and time, so the trail starts
			// empty at the new position until RestoreEmmit restores them.
			TrailRenderer trailRenderer2 = trailRenderer;
			float num = (trailRenderer.time = 0f);
			float endWidth = (trailRenderer.startWidth = num);
			trailRenderer2.endWidth = endWidth;
		}
		StartCoroutine(RestoreEmmit(fxInst));
	}

	/// <summary>
	/// Parks the object inactive under CacheNode. StopFx passes deactivate false because it has
	/// already cleared and stopped the particles.
	/// </summary>
	private void CleanFx(FxInst fxInst, bool deactivate = true)
	{
		if (fxInst == null)
		{
			throw new ArgumentNullException("fxInst");
		}
		fxInst.removed = true;
		if (fxInst.inst != null)
		{
			fxInst.inst.transform.parent = CacheNode;
			fxInst.inst.SetActive(false);
		}
		if (deactivate)
		{
			ParticleEmitter[] emitters = fxInst.emitters;
			foreach (ParticleEmitter particleEmitter in emitters)
			{
				if (!(particleEmitter == null) && !(particleEmitter.particleSystem != null))
				{
					particleEmitter.ClearParticles();
					particleEmitter.enabled = false;
				}
			}
			ParticleSystem[] systems = fxInst.systems;
			foreach (ParticleSystem particleSystem in systems)
			{
				if (!(particleSystem == null))
				{
					particleSystem.Stop();
				}
			}
		}
	}

	/// <summary>
	/// Only destroys the object; the caller must drop it from _effects, _effectsMortal or the pool.
	/// </summary>
	private void DeleteEffect(FxInst fxInst)
	{
		if (fxInst.inst)
		{
			UnityEngine.Object.Destroy(fxInst.inst);
			fxInst.inst = null;
			fxInst.removed = true;
		}
	}

	/// <summary>
	/// precache pools the instance even when EnableCache is off.
	/// </summary>
	private void ReleaseEffect(FxInst fxInst, bool precache = false, bool deactivate = true)
	{
		if (EnableCache || precache)
		{
			CleanFx(fxInst, deactivate);
			PushCache(fxInst);
		}
		else
		{
			DeleteEffect(fxInst);
		}
	}

	/// <summary>
	/// mortal is cleared first, so a later RemoveEffect for the same instance leaves _effectsMortal
	/// alone.
	/// </summary>
	private void RemoveEffect(int index)
	{
		FxInst fxInst = _effects[index];
		if (fxInst.mortal)
		{
			fxInst.mortal = false;
			int num = _effectsMortal.IndexOf(fxInst);
			if (num != -1)
			{
				_effectsMortal.RemoveAt(num);
			}
		}
		_effects.RemoveAt(index);
	}

	/// <summary>
	/// Matches by reference and returns whether the instance was tracked.
	/// </summary>
	private bool RemoveEffect(FxInst inst)
	{
		int num = _effects.IndexOf(inst);
		if (num != -1)
		{
			RemoveEffect(num);
		}
		return num != -1;
	}

	/// <summary>
	/// Graceful stop. Emission is turned off and meshes hidden, then each legacy emitter and
	/// non-looping system is polled once a second until its particles are gone. Only then is the
	/// instance untracked and pooled. Every exit clears stopping so the instance can be stopped or
	/// reused again.
	/// </summary>
	private IEnumerator StopFx(FxInst fxInst)
	{
		fxInst.stopping = true;
		if (fxInst.fxParams == null)
		{
			fxInst.stopping = false;
			yield break;
		}
		// With no lifetime the stop is delayed by one frame.
		if (fxInst.fxParams.LifeTime == 0f)
		{
			yield return null;
		}
		if (fxInst.removed)
		{
			fxInst.stopping = false;
			yield break;
		}
		ParticleEmitter[] emitters = fxInst.emitters;
		foreach (ParticleEmitter particleEmitter in emitters)
		{
			if (!(particleEmitter == null) && !(particleEmitter.particleSystem != null))
			{
				particleEmitter.emit = false;
			}
		}
		ParticleSystem[] systems = fxInst.systems;
		foreach (ParticleSystem particleSystem in systems)
		{
			if (!(particleSystem == null))
			{
				particleSystem.Stop();
			}
		}
		if (fxInst.fxParams.DeactivateMeshesOnKill)
		{
			MeshRenderer[] meshes = fxInst.inst.GetComponentsInChildren<MeshRenderer>();
			if (meshes != null)
			{
				MeshRenderer[] array = meshes;
				foreach (MeshRenderer meshRenderer in array)
				{
					meshRenderer.enabled = false;
				}
			}
		}
		emitters = fxInst.emitters;
		foreach (ParticleEmitter emmiter in emitters)
		{
			if (emmiter == null || emmiter.particleSystem != null || emmiter.gameObject == null)
			{
				continue;
			}
			while (emmiter.gameObject.activeInHierarchy && emmiter.enabled && emmiter.particleCount > 0)
			{
				yield return new WaitForSeconds(1f);
				if (fxInst.removed)
				{
					fxInst.stopping = false;
					yield break;
				}
				// A destroyed emitter drops the whole effect from tracking without pooling it.
				if (emmiter == null)
				{
					Utils.LogWarning("FxManager.StopFx emmitter of fxInst=" + fxInst.prefab + " already has been destroyed");
					RemoveEffect(fxInst);
					fxInst.stopping = false;
					yield break;
				}
			}
			emmiter.ClearParticles();
			emmiter.enabled = false;
		}
		systems = fxInst.systems;
		foreach (ParticleSystem system in systems)
		{
			// Looping systems were already stopped above and are not waited on.
			if (system == null || system.loop || system.gameObject == null)
			{
				continue;
			}
			while (system.gameObject.activeInHierarchy && system.isPlaying && system.particleCount > 0)
			{
				yield return new WaitForSeconds(1f);
				if (fxInst.removed)
				{
					fxInst.stopping = false;
					yield break;
				}
				if (system == null)
				{
					Utils.LogWarning("FxManager.StopFx emmitter of fxInst=" + fxInst.prefab + " already has been destroyed");
					RemoveEffect(fxInst);
					fxInst.stopping = false;
					yield break;
				}
			}
			system.Clear();
			system.Stop();
		}
		fxInst.stopping = false;
		RemoveEffect(fxInst);
		ReleaseEffect(fxInst, false, false);
	}

	/// <summary>
	/// The stopping flag stops a second StopFx from running on the same instance.
	/// </summary>
	private void StopFxStart(FxInst fxInst)
	{
		if (fxInst != null && !fxInst.stopping)
		{
			StartCoroutine(StopFx(fxInst));
		}
	}

	/// <summary>
	/// NewFx turned off autodestruct on these emitters. Each frame, any active, emitting emitter
	/// with minEmission above zero has emit turned off once it has particles, and the loop runs
	/// until none is still waiting for its first particles.
	/// </summary>
	private IEnumerator StopAutoDestructFx(FxInst fxInst)
	{
		fxInst.stoppingAutodestruct = true;
		while (true)
		{
			bool wait = false;
			foreach (ParticleEmitter emmiter in fxInst.emittersAutodestruct)
			{
				if (emmiter.gameObject.activeInHierarchy && emmiter.emit && emmiter.minEmission > 0f)
				{
					if (emmiter.particleCount > 0)
					{
						emmiter.emit = false;
					}
					else
					{
						wait = true;
					}
				}
			}
			if (!wait)
			{
				break;
			}
			yield return null;
			if (fxInst.removed)
			{
				fxInst.stoppingAutodestruct = false;
				yield break;
			}
		}
		fxInst.stoppingAutodestruct = false;
	}

	private void StopAutoDestructFxStart(FxInst fxInst)
	{
		if (!fxInst.stoppingAutodestruct)
		{
			StartCoroutine(StopAutoDestructFx(fxInst));
		}
	}

	private GameObject GetResource(string assetName)
	{
		GameObject value;
		if (_assetCache.TryGetValue(assetName, out value))
		{
			return value;
		}
		value = Utils.LoadResource(assetName) as GameObject;
		LoadCount++;
		if (value == null)
		{
			Utils.LogWarning("effect with name " + assetName + " not found");
			return null;
		}
		_assetCache[assetName] = value;
		return value;
	}

	/// <summary>
	/// The inactive check comes first, so a deactivated instance ends without adding time. mortal
	/// is cleared before RemoveEffect, so _effectsMortal is not changed inside RemoveAll. Example:
	/// LifeTime 2 and deltaTime 0.5 end the instance on the fifth frame (2.5 &gt; 2).
	/// </summary>
	private void Update()
	{
		_effectsMortal.RemoveAll(delegate(FxInst item)
		{
			if (item.inst == null)
			{
				Utils.LogWarning("FxManager.Update fxInst=" + item.prefab + " already has been destroyed");
				return true;
			}
			if (!item.inst.gameObject.activeSelf || (item.time += Time.deltaTime) > item.fxParams.LifeTime)
			{
				item.mortal = false;
				if (item.fxParams.AutoKill)
				{
					StopFxStart(item);
				}
				else
				{
					RemoveEffect(item);
					ReleaseEffect(item);
				}
				return true;
			}
			return false;
		});
	}

	/// <summary>
	/// With caching off the object is created untracked, and KillFx simply destroys it. Otherwise
	/// the pooled or fresh instance is returned, and precache puts it straight into the pool.
	/// </summary>
	public GameObject NewFx(GameObject prefab, FxParams fxParams = null, Transform parent = null, bool precache = false)
	{
		if (!EnableCache)
		{
			GameObject gameObject = Utils.MakeGameObj(prefab, parent);
			InstanceCount++;
			Light[] componentsInChildren = gameObject.GetComponentsInChildren<Light>(true);
			foreach (Light light in componentsInChildren)
			{
				light.enabled = EnableLight;
			}
			return gameObject;
		}
		if (parent == null)
		{
			parent = CacheNode;
		}
		FxInst fxInst = null;
		if (EnableCache && !precache)
		{
			fxInst = PopCache(prefab, precache);
		}
		bool flag = false;
		if (fxInst != null && fxInst.inst != null)
		{
			flag = true;
			if (precache)
			{
				return fxInst.inst;
			}
			RestoreFx(fxInst, parent);
		}
		else
		{
			// A pooled entry whose GameObject was destroyed has already left the pool and is
			// replaced by a new instance.
			if (fxInst != null)
			{
				Utils.LogWarning("FxManager.NewFx fxInst=" + fxInst.prefab + " already has been destroyed");
			}
			fxInst = new FxInst();
			fxInst.prefab = prefab;
			fxInst.suicideTime = 0f;
			fxInst.minEmission = 0f;
			fxInst.inst = Utils.MakeGameObj(prefab, parent);
			InstanceCount++;
			fxInst.instParams = fxInst.inst.GetComponent<FxInstParams>();
			fxInst.emitters = fxInst.inst.GetComponentsInChildren<ParticleEmitter>(true);
			fxInst.systems = fxInst.inst.GetComponentsInChildren<ParticleSystem>(true);
			fxInst.trails = fxInst.inst.GetComponentsInChildren<TrailRenderer>(true);
			// Autodestruct is switched off so pooled objects survive; StopAutoDestructFx handles
			// these emitters instead.
			ParticleAnimator[] componentsInChildren = fxInst.inst.GetComponentsInChildren<ParticleAnimator>(true);
			foreach (ParticleAnimator particleAnimator in componentsInChildren)
			{
				if (particleAnimator.autodestruct)
				{
					particleAnimator.autodestruct = false;
					ParticleEmitter particleEmitter = particleAnimator.particleEmitter;
					if (particleEmitter != null && !(particleEmitter.particleSystem != null))
					{
						fxInst.emittersAutodestruct.Add(particleEmitter);
						if (fxInst.instParams == null || !fxInst.instParams.OneShotEmitters.Contains(particleEmitter))
						{
							fxInst.minEmission = Mathf.Max(fxInst.minEmission, particleEmitter.minEmission);
						}
					}
				}
			}
			fxInst.suicidals = fxInst.inst.GetComponentsInChildren<Suicidal>(true);
			Suicidal[] suicidals = fxInst.suicidals;
			foreach (Suicidal suicidal in suicidals)
			{
				if (suicidal.gameObject == fxInst.inst)
				{
					fxInst.suicideTime = suicidal.SuicideTime;
				}
				// Suicidal components deactivate rather than destroy, which keeps the object
				// reusable.
				suicidal.DeactivateInsteadOfDestroy = true;
			}
			if (fxInst.instParams != null)
			{
				fxInst.suicideTime = Mathf.Max(fxInst.suicideTime, fxInst.instParams.LifeTime);
			}
			fxInst.lights = fxInst.inst.GetComponentsInChildren<Light>(true);
			Light[] lights = fxInst.lights;
			foreach (Light light2 in lights)
			{
				light2.enabled = EnableLight;
			}
			fxInst.stopEmits = fxInst.inst.GetComponentsInChildren<StopEmit>(true);
			fxInst.animationFxs = fxInst.inst.GetComponentsInChildren<AnimationFx>(true);
		}
		// The given FxParams is kept and its LifeTime and AutoKill are overwritten below, so a
		// caller reusing one object sees the changed values.
		if (fxParams == null)
		{
			fxParams = new FxParams(0f, true, false);
		}
		fxInst.fxParams = fxParams;
		// Example: suicideTime 3 and a requested 1 give 3; LifeTime 0 with minEmission 0.5 gives
		// 2.
		fxInst.fxParams.LifeTime = Mathf.Max(fxInst.suicideTime, fxInst.fxParams.LifeTime);
		if (fxInst.fxParams.LifeTime == 0f && fxInst.minEmission > 0f)
		{
			fxInst.fxParams.LifeTime = 1f / fxInst.minEmission;
		}
		fxInst.time = 0f;
		fxInst.mortal = false;
		// AutoKill survives only if the effect has a lifetime or one-shot emitters.
		if (fxInst.fxParams.AutoKill)
		{
			fxInst.fxParams.AutoKill = fxInst.fxParams.LifeTime > 0f;
			fxInst.fxParams.AutoKill |= fxInst.instParams != null && fxInst.instParams.OneShotEmitters.Count > 0;
		}
		if (precache)
		{
			ReleaseEffect(fxInst, true);
		}
		else
		{
			_effects.Add(fxInst);
			if (!flag)
			{
				RunFxInst(fxInst);
			}
		}
		return fxInst.inst;
	}

	/// <summary>
	/// Returns null when the asset cannot be loaded.
	/// </summary>
	public GameObject NewFx(string assetName, FxParams fxParams = null, Transform parent = null)
	{
		GameObject resource = GetResource(assetName);
		if ((bool)resource)
		{
			return NewFx(resource, fxParams, parent);
		}
		return null;
	}

	/// <summary>
	/// A tracked instance is untracked, then pooled at once (immediate) or stopped gracefully. If
	/// its object was already destroyed, it is only dropped. An untracked object is destroyed when
	/// caching is off or it is active; inactive ones are left alone.
	/// </summary>
	public void KillFx(GameObject inst, bool immediate = false)
	{
		if (inst == null)
		{
			return;
		}
		int num = _effects.FindIndex((FxInst item) => item.inst == inst);
		if (num != -1)
		{
			FxInst fxInst = _effects[num];
			RemoveEffect(num);
			if ((bool)fxInst.inst)
			{
				if (immediate)
				{
					ReleaseEffect(fxInst);
				}
				else
				{
					StopFxStart(fxInst);
				}
			}
		}
		else if (!EnableCache || inst.gameObject.activeSelf)
		{
			UnityEngine.Object.Destroy(inst);
		}
	}

	/// <summary>
	/// Always builds one new instance and pools it, even with caching disabled.
	/// </summary>
	public void PrecacheFx(GameObject prefab)
	{
		NewFx(prefab, null, null, true);
	}

	public void PrecacheFx(string assetName)
	{
		GameObject resource = GetResource(assetName);
		if ((bool)resource)
		{
			PrecacheFx(resource);
		}
	}

	/// <summary>
	/// Coroutines are stopped first so no StopFx or RestoreEmmit runs on objects destroyed below.
	/// </summary>
	public void Unload()
	{
		StopAllCoroutines();
		_effectsMortal.Clear();
		foreach (FxInst item in _effects)
		{
			DeleteEffect(item);
		}
		_effects.Clear();
		foreach (KeyValuePair<string, LinkedList<FxInst>> item2 in _cache)
		{
			foreach (FxInst item3 in item2.Value)
			{
				DeleteEffect(item3);
			}
		}
		_cache.Clear();
		if (_groundFxPrefab != null)
		{
			UnityEngine.Object.Destroy(_groundFxPrefab);
		}
	}
}
