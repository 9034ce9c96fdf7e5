// Stands in for PlayMaker's FsmStateAction (HutongGames.PlayMaker, not rebuilt): the base of an action
// in a state. The state calls OnEnter, then OnUpdate/OnLateUpdate each frame until the action calls
// Finish, and OnExit when the FSM leaves; Event lets a running action take an event before the
// transitions. Reset only sets defaults when a caller asks (PlayMaker's editor calls it, the game doesn't).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public abstract class FsmStateAction
	{
		public Fsm Fsm { get; set; }
		public GameObject Owner { get; set; }
		public FsmState State { get; set; }
		public bool Finished { get; internal set; }
		internal bool Entered;

		internal void Init(FsmState state)
		{
			State = state;
			Fsm = state.Fsm;
			Owner = Fsm.GameObject;
		}

		public virtual void Reset() { }
		public virtual void OnEnter() { }
		public virtual void OnUpdate() { }
		public virtual void OnLateUpdate() { }
		public virtual void OnExit() { }
		public virtual bool Event(FsmEvent fsmEvent) { return false; }

		public void Finish()
		{
			Finished = true;
		}

		public void LogWarning(string text)
		{
			Debug.LogWarning((Fsm != null ? Fsm.Name : "") + " : " + (State != null ? State.Name : "") + " : " + GetType().Name + " : " + text);
		}

		/// <summary>A copy for another FSM: its Fsm* fields point at that FSM's variables, or at copies of their own.</summary>
		internal FsmStateAction Copy(Dictionary<NamedVariable, NamedVariable> map)
		{
			var copy = (FsmStateAction)MemberwiseClone();
			for (var t = GetType(); t != typeof(FsmStateAction); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var variable = f.GetValue(this) as NamedVariable;
					if (variable != null)
						f.SetValue(copy, variable.Copy(map));
				}
			return copy;
		}
	}
}
