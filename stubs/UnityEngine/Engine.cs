// The Unity stand-in's own engine loop (no Unity API): the scene's objects, the frame as Unity runs it
// (Start before the first Update, Update, coroutines, Invoke, LateUpdate, each camera's OnPreRender and OnPostRender, end of frame, Destroy, level
// loads), messages by name through reflection, and Instantiate's deep copy. The host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
	/// <summary>
	/// Holds the one shared object list that each scene GameObject registers into, and Step runs
	/// every frame over it, with Destroy and LoadLevel requests held until EndOfFrame. Unlike
	/// Unity, no frame here sends FixedUpdate or OnGUI.
	/// </summary>
	public static class Engine
	{
		internal sealed class InvokeEntry
		{
			public readonly string Method;
			public float Due;
			public readonly float Rate;
			public InvokeEntry(string method, float due, float rate) { Method = method; Due = due; Rate = rate; }
		}

		static readonly List<GameObject> _objects = new List<GameObject>();
		static readonly List<KeyValuePair<Object, float>> _toDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
		static int _building;
		static string _pendingLevel;
		static bool _pendingAdditive;
		static AsyncOperation _pendingOperation;

		/// <summary>The scenes that exist: name to the builder that makes its root objects.</summary>
		public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		/// <summary>What native code sent to the game (UnitySendMessage): Unity delivers it on the main thread at the next frame, before Update.</summary>
		internal static readonly Queue<Action> NativeMessages = new Queue<Action>();
		public static readonly List<string> SceneOrder = new List<string>();
		public static string LoadedLevelName { get; private set; } = "";
		public static int LoadedLevel { get; private set; }

		/// <summary>Empties the scene and the clock; the registered scenes stay.</summary>
		public static void Reset()
		{
			foreach (var go in _objects.ToList()) Kill(go, true);
			_objects.Clear();
			_toDestroy.Clear();
			_pendingLevel = null;
			NativeMessages.Clear();
			Device.UnityPlayer.GplusStatus = Device.GameActivity.AuthStatusNotConnected;
			Time.Restart();
			UnityEngine.Random.seed = 1; // each game starts as a new process does, so runs repeat exactly
			LoadedLevelName = "";
		}

		public static void RegisterScene(string name, Action build)
		{
			Scenes[name] = build;
			if (!SceneOrder.Contains(name)) SceneOrder.Add(name);
		}

		/// <summary>Builds objects the way a loaded scene does: all are made, then awakened together.</summary>
		public static void Build(Action build)
		{
			var before = new HashSet<GameObject>(_objects);
			_building++;
			try { build(); }
			finally { _building--; }
			if (_building == 0)
				foreach (var go in _objects.Where(g => !before.Contains(g) && g.transform.parent == null).ToList())
					Activate(go);
		}

		/// <summary>Loads a scene at once (what LoadLevel does at the end of the frame).</summary>
		public static void LoadScene(string name, bool additive = false)
		{
			if (!additive)
				foreach (var go in Roots().Where(g => !g.KeepOnLoad).ToList()) DestroyNow(go);
			Action build;
			if (Scenes.TryGetValue(name, out build)) Build(build);
			else Console.WriteLine("[scene] '" + name + "' is not written: it loads empty");
			if (additive) return; // an additive load keeps the loaded level, and sends no OnLevelWasLoaded
			LoadedLevelName = name;
			LoadedLevel = Math.Max(0, SceneOrder.IndexOf(name));
			foreach (var b in LiveBehaviours()) Call(b, "OnLevelWasLoaded", LoadedLevel, out _);
		}

		internal static AsyncOperation RequestLoad(string name, bool additive)
		{
			_pendingLevel = name;
			_pendingAdditive = additive;
			_pendingOperation = new AsyncOperation();
			return _pendingOperation;
		}

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			Time.Advance();
			RunStarts();
			for (var n = NativeMessages.Count; n > 0; n--) NativeMessages.Dequeue()();
			foreach (var b in LiveBehaviours().ToList())
				if (b.IsLive && b.Started) Call(b, "Update", null, out _); // no Update before Start
			RunStarts();
			// Only enabled behaviours are visited, so a disabled MonoBehaviour's coroutines and
			// Invokes pause until it is enabled again. Unity keeps running them until the object
			// is deactivated or the behaviour destroyed.
			foreach (var b in LiveBehaviours().OfType<MonoBehaviour>().ToList())
			{
				// The list is read after Update, so a coroutine started during Update that yields
				// null is advanced again in this same frame. In Unity it waits until the next
				// frame.
				foreach (var c in b.Coroutines.ToList())
					if (!c.Done && IsReady(c, false)) Advance(c);
				b.Coroutines.RemoveAll(c => c.Done);
				RunInvokes(b);
			}
			foreach (var b in LiveBehaviours().ToList())
				if (b.IsLive && b.Started) Call(b, "LateUpdate", null, out _);
			// OnRenderImage, OnWillRenderObject and OnRenderObject are not sent, so an image
			// effect's OnRenderImage never runs here.
			foreach (var cam in LiveBehaviours().OfType<Camera>().ToList()) // each camera renders (nothing drawn): its scripts' OnPreRender, OnPostRender
				foreach (var name in new[] { "OnPreRender", "OnPostRender" })
					foreach (var b in cam.gameObject.Components.OfType<MonoBehaviour>().Where(x => x.IsLive && x.Started).ToList()) Call(b, name, null, out _);
			foreach (var b in LiveBehaviours().OfType<MonoBehaviour>().ToList())
				foreach (var c in b.Coroutines.ToList())
					if (!c.Done && c.Waiting is WaitForEndOfFrame) Advance(c);
			EndOfFrame();
		}

		public static void Steps(int frames) { for (var i = 0; i < frames; i++) Step(); }

		static void EndOfFrame()
		{
			// Due destroys happen only here, after the camera callbacks and end-of-frame
			// coroutines. Unity destroys before rendering, so here such an object still gets that
			// frame's OnPreRender and OnPostRender.
			var due = _toDestroy.Where(p => p.Value <= Time.time).ToList();
			foreach (var p in due) { _toDestroy.Remove(p); if (!p.Key.Destroyed) DestroyNow(p.Key); }
			if (_pendingLevel != null)
			{
				var name = _pendingLevel;
				var op = _pendingOperation;
				_pendingLevel = null;
				LoadScene(name, _pendingAdditive);
				op.Finish();
			}
		}

		/// <summary>Sends OnApplicationPause or OnApplicationQuit to every live behaviour.</summary>
		public static void Broadcast(string message, object arg = null)
		{
			foreach (var b in LiveBehaviours().ToList()) Call(b, message, arg, out _);
		}

		// ---- objects ----
		internal static void Register(GameObject go) { _objects.Add(go); }
		public static IEnumerable<GameObject> LiveObjects() { return _objects.Where(g => !g.Destroyed).ToList(); }
		public static IEnumerable<GameObject> Roots() { return LiveObjects().Where(g => g.transform.parent == null); }
		/// <summary>As Unity's FindObjectsOfType: what is on active objects, a disabled component too.</summary>
		internal static IEnumerable<Object> FindLive(Type type)
		{
			if (typeof(GameObject).IsAssignableFrom(type)) return LiveObjects().Where(g => g.activeInHierarchy);
			return LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents(type));
		}
		static IEnumerable<Behaviour> LiveBehaviours()
		{
			return _objects.Where(g => !g.Destroyed && g.activeInHierarchy).SelectMany(g => g.Components.OfType<Behaviour>().ToList()).Where(b => b.IsLive).ToList();
		}
		internal static IEnumerable<Behaviour> Behaviours(GameObject root, bool tree)
		{
			return (tree ? root.transform.AllInTree() : new[] { root.transform }).SelectMany(t => t.gameObject.Components.OfType<Behaviour>()).ToList();
		}
		internal static void MoveTree(GameObject go, bool toAsset)
		{
			foreach (var t in go.transform.AllInTree())
			{
				t.gameObject.IsAsset = toAsset;
				if (toAsset) _objects.Remove(t.gameObject);
				else if (!_objects.Contains(t.gameObject)) _objects.Add(t.gameObject);
			}
			if (!toAsset) Activate(go);
		}

		static bool _loadedAll;
		/// <summary>A class by full or short name in the program's assemblies (loaded on first use).</summary>
		public static Type FindType(string name)
		{
			if (!_loadedAll)
			{
				_loadedAll = true;
				var entry = Assembly.GetEntryAssembly();
				if (entry != null)
					foreach (var r in entry.GetReferencedAssemblies())
						try { Assembly.Load(r); } catch (Exception) { }
				foreach (var f in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "Evolution*.dll"))
					try { Assembly.LoadFrom(f); } catch (Exception) { }
			}
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				var t = asm.GetType(name, false);
				if (t != null) return t;
			}
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
				var t = types.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
				if (t != null) return t;
			}
			return null;
		}

		// ---- life cycle ----
		/// <summary>As Unity's serializer leaves a new component of a game class: its serialized arrays, lists, curves and classes empty, not null.</summary>
		internal static void InitSerialized(Component c)
		{
			for (var t = c.GetType(); t != null && t.Assembly != StubAssembly; t = t.BaseType)
				InitFields(c, t, 0);
		}

		/// <summary>Unity's serializer leaves no serialized array, list, curve or [Serializable] class of the game's null.</summary>
		static void InitFields(object o, Type t, int depth)
		{
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!IsSerialized(f) || f.GetValue(o) != null) continue;
				if (f.FieldType.IsArray) f.SetValue(o, Array.CreateInstance(f.FieldType.GetElementType(), 0));
				else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(f.FieldType));
				else if (f.FieldType == typeof(AnimationCurve)) f.SetValue(o, new AnimationCurve());
				else if (depth < 7 && f.FieldType.IsClass && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && f.FieldType.Assembly != StubAssembly
					&& f.FieldType.Assembly != typeof(object).Assembly && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
				{
					var v = Activator.CreateInstance(f.FieldType);
					InitFields(v, f.FieldType, depth + 1);
					f.SetValue(o, v);
				}
			}
		}

		internal static void Added(Component c)
		{
			var b = c as Behaviour;
			if (b == null || _building > 0 || !c.gameObject.activeInHierarchy) return;
			Awake(b);
			if (b.IsLive) Enable(b);
		}

		internal static void Activate(GameObject go)
		{
			if (_building > 0 || !go.activeInHierarchy) return;
			foreach (var t in go.transform.AllInTree().ToList())
			{
				if (!t.gameObject.activeInHierarchy) continue;
				foreach (var b in t.gameObject.Components.OfType<Behaviour>().ToList())
				{
					Awake(b);
					if (b.IsLive && !b.OnEnableCalled) Enable(b);
				}
			}
		}

		static void Awake(Behaviour b)
		{
			if (b.Awoken || b.Destroyed) return;
			b.Awoken = true;
			Call(b, "Awake", null, out _);
		}

		internal static void Enable(Behaviour b)
		{
			if (!b.Awoken) { Awake(b); if (!b.IsLive) return; }
			if (b.OnEnableCalled) return;
			b.OnEnableCalled = true;
			Call(b, "OnEnable", null, out _);
		}

		internal static void Disable(Behaviour b)
		{
			if (b.OnEnableCalled)
			{
				b.OnEnableCalled = false;
				Call(b, "OnDisable", null, out _);
			}
			var mb = b as MonoBehaviour;
			if (mb != null && (b.Destroyed || !b.gameObject.activeInHierarchy))
			{
				foreach (var c in mb.Coroutines) c.Done = true;
				mb.Coroutines.Clear();
			}
		}

		static void RunStarts()
		{
			for (var round = 0; round < 10; round++)
			{
				var pending = LiveBehaviours().Where(b => b.Awoken && !b.Started).ToList();
				if (pending.Count == 0) return;
				foreach (var b in pending)
				{
					if (!b.IsLive || b.Started) continue;
					b.Started = true;
					var r = Call(b, "Start", null, out _) as IEnumerator;
					if (r != null && b is MonoBehaviour) StartCoroutine((MonoBehaviour)b, r, "Start");
				}
			}
		}

		// ---- destroy ----
		internal static void ScheduleDestroy(Object obj, float when) { _toDestroy.Add(new KeyValuePair<Object, float>(obj, when)); }

		internal static void DestroyNow(Object obj)
		{
			var go = obj as GameObject;
			if (go != null) { Kill(go, true); return; }
			var c = obj as Component;
			if (c != null)
			{
				if (c is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
				KillComponent(c, true);
				c.gameObject.Components.Remove(c);
				return;
			}
			obj.Destroyed = true;
		}

		static void Kill(GameObject go, bool messages)
		{
			var tree = go.transform.AllInTree().Select(t => t.gameObject).ToList();
			foreach (var g in tree)
				foreach (var c in g.Components.ToList()) KillComponent(c, messages);
			go.transform.parent?.Children.Remove(go.transform);
			foreach (var g in tree) { g.Destroyed = true; _objects.Remove(g); }
		}

		static void KillComponent(Component c, bool messages)
		{
			var b = c as Behaviour;
			if (b != null && messages)
			{
				Disable(b);
				if (b.Awoken) Call(b, "OnDestroy", null, out _);
			}
			c.Destroyed = true;
			var mb = c as MonoBehaviour;
			if (mb != null) { foreach (var r in mb.Coroutines) r.Done = true; mb.Coroutines.Clear(); mb.Invokes.Clear(); }
		}

		// ---- messages ----
		static MethodInfo Find(Type type, string name, int argCount)
		{
			var key = type.FullName + ":" + name + ":" + argCount;
			MethodInfo m;
			if (_methods.TryGetValue(key, out m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount && !x.IsGenericMethodDefinition);
			_methods[key] = m;
			return m;
		}

		/// <summary>Calls a method by name as Unity's messages do; found tells whether it exists.</summary>
		public static object Call(object target, string name, object arg, out bool found)
		{
			var m = arg != null ? Find(target.GetType(), name, 1) ?? Find(target.GetType(), name, 0) : Find(target.GetType(), name, 0) ?? Find(target.GetType(), name, 1);
			found = m != null;
			if (m == null) return null;
			var ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		internal static bool Send(GameObject go, string name, object arg)
		{
			var any = false;
			foreach (var b in go.Components.OfType<MonoBehaviour>().Where(x => !x.Destroyed).ToList())
			{
				bool found;
				Call(b, name, arg, out found);
				any |= found;
			}
			return any;
		}

		// ---- coroutines and Invoke ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(owner, routine, name);
			owner.Coroutines.Add(c);
			Advance(c);
			return c;
		}

		static bool IsReady(Coroutine c, bool endOfFrame)
		{
			var w = c.Waiting;
			if (w == null) return true;
			if (w is WaitForSeconds) return Time.time >= c.WaitUntil;
			if (w is Coroutine) return ((Coroutine)w).Done;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if (w is WWW) return ((WWW)w).isDone;
			// Any other yield value, such as Unity's WaitForFixedUpdate, counts as ready at the
			// next coroutine pass, since there is no fixed step here.
			return true;
		}

		static void Advance(Coroutine c)
		{
			while (!c.Done)
			{
				if (c.Stack.Count == 0) { c.Done = true; return; }
				var top = c.Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c.Done = true; return; }
				if (!moved) { c.Stack.Pop(); continue; }
				var y = top.Current;
				if (y is IEnumerator) { c.Stack.Push((IEnumerator)y); continue; }
				c.Waiting = y;
				if (y is WaitForSeconds) c.WaitUntil = Time.time + ((WaitForSeconds)y).Seconds;
				return;
			}
		}

		static void RunInvokes(MonoBehaviour b)
		{
			foreach (var i in b.Invokes.ToList())
			{
				if (i.Due > Time.time || !b.IsLive || !b.Invokes.Contains(i)) continue;
				if (i.Rate < 0) b.Invokes.Remove(i);
				else i.Due += i.Rate;
				Call(b, i.Method, null, out _);
			}
		}

		// ---- Instantiate ----
		internal static Object Clone(Object original)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var go = original as GameObject;
			var comp = original as Component;
			if (go == null && comp == null) return original.ShallowCopy();
			var src = go ?? comp.gameObject;
			var map = new Dictionary<object, object>();
			var copy = CloneTree(src, map);
			copy.name = src.name + "(Clone)";
			foreach (var pair in map.ToList())
				if (pair.Key is Component) CopyFields((Component)pair.Key, (Component)pair.Value, map);
			if (_building == 0) Activate(copy);
			return go != null ? (Object)copy : (Object)map[comp];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var copy = new GameObject(src.name, false);
			map[src] = copy;
			if (!src.activeSelf) copy.SetActiveQuiet(false);
			copy.tag = src.tag; copy.layer = src.layer;
			var t = src.transform; var ct = copy.transform;
			ct.localPosition = t.localPosition; ct.localRotation = t.localRotation; ct.localScale = t.localScale;
			map[t] = ct;
			foreach (var c in src.Components.Skip(1))
			{
				var cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.GameObjectRef = copy;
				copy.Components.Add(cc);
				map[c] = cc;
			}
			foreach (var child in t.Children.ToList())
			{
				var cchild = CloneTree(child.gameObject, map);
				cchild.transform.SetParentQuiet(ct);
			}
			return copy;
		}

		static readonly Assembly StubAssembly = typeof(Engine).Assembly;

		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			if (from is Behaviour) ((Behaviour)to).SetEnabledQuiet(((Behaviour)from).enabled);
			for (var t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((t.Assembly == StubAssembly && !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType)) || IsSerialized(f))
						f.SetValue(to, MapValue(f.GetValue(from), map, 0));
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		static object MapValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			object mapped;
			if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
			var type = v.GetType();
			if (type.IsPrimitive || type.IsEnum || v is string || type.IsValueType || depth > 8) return v;
			if (v is Array)
			{
				var a = (Array)v;
				var na = Array.CreateInstance(type.GetElementType(), a.Length);
				for (var i = 0; i < a.Length; i++) na.SetValue(MapValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var l = (IList)Activator.CreateInstance(type);
				foreach (var x in (IList)v) l.Add(MapValue(x, map, depth + 1));
				return l;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.IsClass && !typeof(Delegate).IsAssignableFrom(type)
				&& !(type.Namespace ?? "").StartsWith("System"))
			{
				var o = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				for (var t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(o, MapValue(f.GetValue(v), map, depth + 1));
				return o;
			}
			// Other reference types, such as a Dictionary in a public field, are shared with the
			// original. Unity does not serialize them, so its clone keeps its own
			// field-initializer value.
			return v;
		}
	}
}
