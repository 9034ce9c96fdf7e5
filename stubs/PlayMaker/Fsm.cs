// Stands in for PlayMaker's Fsm (HutongGames.PlayMaker, not rebuilt): a finite state machine of states
// with their actions, run for real. Starting it enters the start state; an event follows the global
// transitions, then the active state's; FINISHED is sent when all actions of the state have finished.
// With no FSM assets, a caller builds it in code: Name, StartState, States, GlobalTransitions, Variables.
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class Fsm
	{
		public string Name { get; set; }
		public string StartState { get; set; }
		public FsmState[] States { get; set; }
		public FsmTransition[] GlobalTransitions { get; set; }
		public FsmVariables Variables { get; set; }

		/// <summary>Restart from the start state when the owner is enabled again (PlayMaker's default).</summary>
		public bool RestartOnEnable { get; set; }

		public MonoBehaviour Owner { get; internal set; }
		public GameObject GameObject { get { return Owner != null ? Owner.gameObject : null; } }
		public FsmState ActiveState { get; private set; }
		public string ActiveStateName { get { return ActiveState != null ? ActiveState.Name : ""; } }
		public bool Started { get; private set; }
		public bool Finished { get; private set; }

		public Fsm()
		{
			States = new FsmState[0];
			GlobalTransitions = new FsmTransition[0];
			Variables = new FsmVariables();
			RestartOnEnable = true;
		}

		/// <summary>A copy of the source's states, actions and variables (an instantiated owner gets its own FSM).</summary>
		internal Fsm(Fsm source)
		{
			var map = new Dictionary<NamedVariable, NamedVariable>();
			Name = source.Name;
			StartState = source.StartState;
			RestartOnEnable = source.RestartOnEnable;
			GlobalTransitions = source.GlobalTransitions;
			Variables = source.Variables.Copy(map);
			States = new FsmState[source.States.Length];
			for (var i = 0; i < States.Length; i++)
				States[i] = source.States[i].Copy(this, map);
		}

		internal void Init(MonoBehaviour owner)
		{
			Owner = owner;
			foreach (var state in States)
				state.Init(this);
		}

		public void Start()
		{
			Init(Owner);
			Started = true;
			Finished = false;
			var start = GetState(StartState);
			if (start != null)
				SwitchState(start);
		}

		public void Stop()
		{
			ExitActiveState();
			Finished = true;
		}

		public void Update()
		{
			if (ActiveState != null && !Finished)
				ActiveState.OnUpdate();
		}

		public void LateUpdate()
		{
			if (ActiveState != null && !Finished)
				ActiveState.OnLateUpdate();
		}

		internal void OnEnable()
		{
			if (RestartOnEnable && Started)
				Start();
		}

		internal void OnDisable()
		{
			if (RestartOnEnable)
				ExitActiveState();
		}

		public void Event(string eventName)
		{
			Event(new FsmEvent(eventName));
		}

		public void Event(FsmEvent fsmEvent)
		{
			var state = ActiveState;
			if (fsmEvent == null || state == null || state.OnEvent(fsmEvent))
				return;
			var transition = Find(GlobalTransitions, fsmEvent) ?? Find(state.Transitions, fsmEvent);
			if (transition == null)
				return;
			var to = GetState(transition.ToState);
			if (to == null)
			{
				Debug.LogError("Fsm " + Name + ": no state '" + transition.ToState + "' for event " + fsmEvent.Name);
				return;
			}
			SwitchState(to);
		}

		static FsmTransition Find(FsmTransition[] transitions, FsmEvent fsmEvent)
		{
			if (transitions != null)
				foreach (var t in transitions)
					if (t.FsmEvent != null && t.FsmEvent.Name == fsmEvent.Name)
						return t;
			return null;
		}

		FsmState GetState(string name)
		{
			foreach (var state in States)
				if (state.Name == name)
					return state;
			return null;
		}

		void SwitchState(FsmState to)
		{
			ExitActiveState();
			ActiveState = to;
			to.OnEnter();
		}

		void ExitActiveState()
		{
			var from = ActiveState;
			ActiveState = null;
			if (from != null)
				from.OnExit();
		}

		public FsmFloat GetFsmFloat(string name) { return Variables.GetFsmFloat(name); }
		public FsmInt GetFsmInt(string name) { return Variables.GetFsmInt(name); }
		public FsmBool GetFsmBool(string name) { return Variables.GetFsmBool(name); }
		public FsmString GetFsmString(string name) { return Variables.GetFsmString(name); }
		public FsmGameObject GetFsmGameObject(string name) { return Variables.GetFsmGameObject(name); }
		public FsmVector3 GetFsmVector3(string name) { return Variables.GetFsmVector3(name); }
	}
}
