// Stand-in for UnityEngine.GameObject (Unity engine, not rebuilt): components, activation with the
// life-cycle calls Unity makes, Find, messages by name, tags and layers.
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine.StandIn;

namespace UnityEngine
{
	/// <summary>
	/// GameObject keeps its Transform at Components[0] and hands activation, added components and
	/// message delivery to Engine, which makes the Awake, OnEnable and OnDisable calls. Tags and
	/// layers are stored without Unity's checks.
	/// </summary>
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> Components = new List<Component>();
		internal bool KeepOnLoad;
		/// <summary>A prefab loaded by Resources.Load: not in the scene, never awakened.</summary>
		internal bool IsAsset;
		bool _activeSelf = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			IsAsset = asset;
			Components.Add(new Transform { GameObjectRef = this });
			if (!asset) Engine.Register(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return (Transform)Components[0]; } }
		/// <summary>
		/// Any string is stored, where Unity logs an error when a tag not defined in the project is
		/// assigned.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is stored, where Unity accepts only layers 0 to 31 and logs an error otherwise.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (IsAsset || Destroyed) return false;
				for (var t = transform; t != null; t = t.parent)
					if (!t.gameObject._activeSelf) return false;
				return true;
			}
		}
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public bool isStatic { get; set; }

		public bool CompareTag(string t) { return tag == t; }
		internal void SetActiveQuiet(bool value) { _activeSelf = value; }

		/// <summary>Poses the object as the clip at that time (animation is not played here: nothing moves).</summary>
		public void SampleAnimation(AnimationClip clip, float time) { }

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			var before = Engine.Behaviours(this, true).Where(b => b.IsLive).ToList();
			_activeSelf = value;
			if (value) Engine.Activate(this);
			else foreach (var b in before) Engine.Disable(b);
		}
		public void SetActiveRecursively(bool state)
		{
			foreach (var t in transform.AllInTree()) t.gameObject._activeSelf = state;
			if (state) Engine.Activate(this);
			else foreach (var b in Engine.Behaviours(this, true).Where(x => x.Awoken && x.OnEnableCalled)) Engine.Disable(b);
		}

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.GameObjectRef = this;
			Engine.InitSerialized(c);
			Components.Add(c);
			Engine.Added(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className) { return AddComponent(Engine.FindType(className)); }

		public Component GetComponent(Type type) { return Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.Destroyed); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { return Components.FirstOrDefault(c => c.GetType().Name == type && !c.Destroyed); }
		public Component[] GetComponents(Type type) { return Components.Where(c => type.IsInstanceOfType(c) && !c.Destroyed).ToArray(); }
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return transform.AllInTree().Where(t => includeInactive || t.gameObject.activeInHierarchy || (IsAsset && t.gameObject._activeSelf))
				.SelectMany(t => t.gameObject.GetComponents(type)).ToArray();
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		/// <summary>
		/// The walk up from this object makes no active check, whereas Unity's GetComponentInParent
		/// returns components on active objects only.
		/// </summary>
		public Component GetComponentInParent(Type type)
		{
			for (var t = transform; t != null; t = t.parent)
			{
				var c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Engine.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			var any = false;
			foreach (var t in transform.AllInTree().Where(t => t.gameObject.activeInHierarchy).ToList())
				any |= Engine.Send(t.gameObject, methodName, parameter);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			var any = false;
			for (var t = transform; t != null; t = t.parent) any |= Engine.Send(t.gameObject, methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

		/// <summary>An active object by name, or by a path of names from a root ("a/b").</summary>
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.Contains("/"))
			{
				var parts = name.TrimStart('/').Split('/');
				foreach (var root in Engine.Roots().Where(r => r.name == parts[0] && r.activeInHierarchy))
				{
					var found = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
					if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
				}
				return null;
			}
			return Engine.LiveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		/// <summary>
		/// A tag that no live active object carries gives an empty array here, defined or not, and
		/// so FindWithTag gives null. Unity throws for a tag that is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.LiveObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}
	}
}
