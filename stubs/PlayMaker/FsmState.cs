// Stands in for PlayMaker's FsmState, FsmTransition and FsmEvent (HutongGames.PlayMaker, not rebuilt):
// entering a state runs its actions' OnEnter, then each frame OnUpdate/OnLateUpdate of those not yet
// finished; once all have finished the state sends FINISHED; leaving runs OnExit.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
	public class FsmState
	{
		int _entry;
		bool _active, _finished;

		public string Name { get; set; }
		public Fsm Fsm { get; private set; }
		public FsmStateAction[] Actions { get; set; }
		public FsmTransition[] Transitions { get; set; }

		public FsmState(Fsm fsm)
		{
			Fsm = fsm;
			Actions = new FsmStateAction[0];
			Transitions = new FsmTransition[0];
		}

		internal FsmState Copy(Fsm fsm, Dictionary<NamedVariable, NamedVariable> map)
		{
			var copy = new FsmState(fsm) { Name = Name, Transitions = Transitions };
			copy.Actions = new FsmStateAction[Actions.Length];
			for (var i = 0; i < Actions.Length; i++)
				copy.Actions[i] = Actions[i].Copy(map);
			return copy;
		}

		internal void Init(Fsm fsm)
		{
			Fsm = fsm;
			foreach (var action in Actions)
				action.Init(this);
		}

		/// <summary>True once the state was left (or left and entered again) since the given entry.</summary>
		bool Left(int entry) { return !_active || _entry != entry; }

		internal void OnEnter()
		{
			var entry = ++_entry;
			_active = true;
			_finished = false;
			foreach (var action in Actions)
			{
				action.Finished = false;
				action.Entered = false;
			}
			foreach (var action in Actions)
			{
				action.Entered = true;
				action.OnEnter();
				if (Left(entry))
					return;
			}
			CheckFinished();
		}

		internal void OnUpdate()
		{
			var entry = _entry;
			foreach (var action in Actions)
			{
				if (action.Finished)
					continue;
				action.OnUpdate();
				if (Left(entry))
					return;
			}
			CheckFinished();
		}

		internal void OnLateUpdate()
		{
			var entry = _entry;
			foreach (var action in Actions)
			{
				if (action.Finished)
					continue;
				action.OnLateUpdate();
				if (Left(entry))
					return;
			}
			CheckFinished();
		}

		/// <summary>Lets the state's running actions see an event first; true when one of them took it.</summary>
		internal bool OnEvent(FsmEvent fsmEvent)
		{
			foreach (var action in Actions)
				if (action.Entered && !action.Finished && action.Event(fsmEvent))
					return true;
			return false;
		}

		internal void OnExit()
		{
			_active = false;
			foreach (var action in Actions)
			{
				if (!action.Entered)
					continue;
				action.Entered = false;
				action.OnExit();
			}
		}

		void CheckFinished()
		{
			if (!_active || _finished)
				return;
			foreach (var action in Actions)
				if (!action.Finished)
					return;
			_finished = true;
			Fsm.Event(FsmEvent.Finished);
		}
	}

	public class FsmTransition
	{
		public FsmEvent FsmEvent { get; set; }
		public string ToState { get; set; }
	}

	public class FsmEvent
	{
		public static readonly FsmEvent Finished = new FsmEvent("FINISHED");

		public string Name { get; private set; }

		public FsmEvent(string name)
		{
			Name = name;
		}
	}
}
