// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine, not rebuilt):
// the life cycle, coroutines, Invoke and messages are run by StandIn.Engine, the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine.StandIn;

namespace UnityEngine
{
	/// <summary>
	/// Component's accessors all forward to its GameObject. Behaviour and MonoBehaviour hold the
	/// life-cycle flags and the coroutine and Invoke lists, which Engine reads and runs each frame.
	/// </summary>
	public class Component : Object
	{
		internal GameObject GameObjectRef;

		public GameObject gameObject { get { return GameObjectRef; } }
		public Transform transform { get { return GameObjectRef?.transform; } }
		public override string name { get { return GameObjectRef?.name; } set { if (GameObjectRef != null) GameObjectRef.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		/// <summary>
		/// The string is compared as given. Unity logs an error for a tag not defined in the
		/// project; this stub just returns false.
		/// </summary>
		public bool CompareTag(string t) { return gameObject.tag == t; }
		/// <summary>Unity 4's obsolete shortcut to the object's active state.</summary>
		public bool active { get { return gameObject.active; } set { gameObject.active = value; } }

		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public Component[] GetComponents(Type type) { return gameObject.GetComponents(type); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public Component GetComponentInChildren(Type type) { return gameObject.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type type) { return gameObject.GetComponentsInChildren(type); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return gameObject.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component GetComponentInParent(Type type) { return gameObject.GetComponentInParent(type); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { gameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter) { gameObject.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, parameter, options); }
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.SendMessageUpwards(methodName, value, options); }

		public Renderer renderer { get { return gameObject.renderer; } }
		public Collider collider { get { return gameObject.collider; } }
		public Camera camera { get { return gameObject.camera; } }
		public Animation animation { get { return gameObject.animation; } }
		public AudioSource audio { get { return gameObject.audio; } }
		public Light light { get { return gameObject.light; } }
		public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
		public ParticleSystem particleSystem { get { return gameObject.particleSystem; } }
		public ParticleEmitter particleEmitter { get { return gameObject.particleEmitter; } }
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		internal bool Awoken, Started, OnEnableCalled;

		internal bool IsLive { get { return _enabled && !Destroyed && gameObject != null && gameObject.activeInHierarchy; } }

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				var was = IsLive;
				_enabled = value;
				if (!was && IsLive) Engine.Enable(this);
				else if (was && !IsLive) Engine.Disable(this);
			}
		}
		internal void SetEnabledQuiet(bool value) { _enabled = value; }
		public bool isActiveAndEnabled { get { return IsLive; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
		internal readonly MonoBehaviour Owner;
		internal readonly string MethodName;
		internal object Waiting;
		internal float WaitUntil;
		internal bool Done;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Owner = owner;
			MethodName = methodName;
			Stack.Push(routine);
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> Coroutines = new List<Coroutine>();
		internal readonly List<Engine.InvokeEntry> Invokes = new List<Engine.InvokeEntry>();

		public bool useGUILayout { get; set; }

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			// A missing method gives a null routine here, so StartCoroutine returns null without a
			// word, where Unity logs that the coroutine couldn't be started.
			var routine = (IEnumerator)Engine.Call(this, methodName, value, out _);
			return Engine.StartCoroutine(this, routine, methodName);
		}
		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
		public void StopCoroutine(string methodName) { foreach (var c in Coroutines.Where(c => c.MethodName == methodName)) c.Done = true; }
		public void StopCoroutine(IEnumerator routine) { foreach (var c in Coroutines.Where(c => c.Stack.Contains(routine))) c.Done = true; }
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Done = true; }
		public void StopAllCoroutines() { foreach (var c in Coroutines) c.Done = true; }

		public void Invoke(string methodName, float time) { Invokes.Add(new Engine.InvokeEntry(methodName, Time.time + time, -1f)); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Invokes.Add(new Engine.InvokeEntry(methodName, Time.time + time, repeatRate)); }
		public void CancelInvoke() { Invokes.Clear(); }
		public void CancelInvoke(string methodName) { Invokes.RemoveAll(i => i.Method == methodName); }
		public bool IsInvoking() { return Invokes.Count > 0; }
		public bool IsInvoking(string methodName) { return Invokes.Any(i => i.Method == methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
