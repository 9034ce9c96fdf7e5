// Stand-in for Appccelerate.StateMachine's PassiveStateMachine (the Appccelerate library, not served
// by NuGet here): states declared with In(state).ExecuteOnEntry/ExecuteOnExit.On(event).Goto(state),
// Initialize and Start, and Fire queued as a passive machine does: an event fired while a transition
// runs (from an entry or exit action, or a transition handler) waits in the queue and runs after it.
using System;
using System.Collections.Generic;

using Appccelerate.StateMachine.Machine.Events;
using Appccelerate.StateMachine.Syntax;

namespace Appccelerate.StateMachine
{
	public class PassiveStateMachine<TState, TEvent> : IDisposable
		where TState : IComparable
		where TEvent : IComparable
	{
		sealed class EventInformation
		{
			public readonly TEvent EventId;
			public readonly object EventArgument;
			public EventInformation(TEvent eventId, object eventArgument) { EventId = eventId; EventArgument = eventArgument; }
		}

		readonly string _name;
		readonly Dictionary<TState, StateDefinition<TState, TEvent>> _states = new Dictionary<TState, StateDefinition<TState, TEvent>>();
		readonly LinkedList<EventInformation> _events = new LinkedList<EventInformation>();
		StateDefinition<TState, TEvent> _currentState;
		TState _initialStateId;
		bool _initialized;
		bool _pendingInitialization;
		bool _executing;

		public PassiveStateMachine(string name)
		{
			_name = name;
		}

		/// <summary>Raised when an event finds no transition in the current state.</summary>
		public event EventHandler<TransitionEventArgs<TState, TEvent>> TransitionDeclined;
		/// <summary>Raised when an action throws; with no handler the exception goes on to the caller.</summary>
		public event EventHandler<TransitionExceptionEventArgs<TState, TEvent>> TransitionExceptionThrown;
		public event EventHandler<TransitionEventArgs<TState, TEvent>> TransitionBegin;
		public event EventHandler<TransitionCompletedEventArgs<TState, TEvent>> TransitionCompleted;

		bool IsRunning { get; set; }

		public IEntryActionSyntax<TState, TEvent> In(TState state)
		{
			return new StateBuilder<TState, TEvent>(this, GetState(state));
		}

		internal StateDefinition<TState, TEvent> GetState(TState id)
		{
			StateDefinition<TState, TEvent> state;
			if (!_states.TryGetValue(id, out state))
			{
				state = new StateDefinition<TState, TEvent>(id);
				_states.Add(id, state);
			}
			return state;
		}

		/// <summary>Sets the state the machine enters when it starts (its entry actions run then).</summary>
		public void Initialize(TState initialState)
		{
			if (_initialized)
				throw new InvalidOperationException("State machine " + _name + " is already initialized.");
			_initialized = true;
			_initialStateId = initialState;
			_pendingInitialization = true;
		}

		public void Start()
		{
			if (!_initialized)
				throw new InvalidOperationException("State machine " + _name + " is not initialized.");
			IsRunning = true;
			Execute();
		}

		public void Fire(TEvent eventId)
		{
			Fire(eventId, null);
		}

		public void Fire(TEvent eventId, object eventArgument)
		{
			_events.AddLast(new EventInformation(eventId, eventArgument));
			Execute();
		}

		void Execute()
		{
			if (_executing || !IsRunning)
				return;
			_executing = true;
			try
			{
				if (_pendingInitialization)
				{
					_pendingInitialization = false;
					_currentState = GetState(_initialStateId);
					RunActions(_currentState.EntryActions, _currentState.Id, default(TEvent), null);
				}
				while (_events.Count > 0 && IsRunning)
				{
					var e = _events.First.Value;
					_events.RemoveFirst();
					Process(e.EventId, e.EventArgument);
				}
			}
			finally
			{
				_executing = false;
			}
		}

		void Process(TEvent eventId, object eventArgument)
		{
			var source = _currentState;
			Transition<TState, TEvent> transition;
			if (!source.Transitions.TryGetValue(eventId, out transition))
			{
				var declined = TransitionDeclined;
				if (declined != null)
					declined(this, new TransitionEventArgs<TState, TEvent>(source.Id, eventId, eventArgument));
				return;
			}

			var begin = TransitionBegin;
			if (begin != null)
				begin(this, new TransitionEventArgs<TState, TEvent>(source.Id, eventId, eventArgument));

			if (transition.Target != null)
			{
				// An external transition (a self transition too) leaves the state and enters the target.
				RunActions(source.ExitActions, source.Id, eventId, eventArgument);
				_currentState = transition.Target;
				RunActions(_currentState.EntryActions, source.Id, eventId, eventArgument);
			}

			var completed = TransitionCompleted;
			if (completed != null)
				completed(this, new TransitionCompletedEventArgs<TState, TEvent>(_currentState.Id, source.Id, eventId, eventArgument));
		}

		void RunActions(List<Action> actions, TState stateId, TEvent eventId, object eventArgument)
		{
			foreach (var action in actions)
			{
				try
				{
					action();
				}
				catch (Exception exception)
				{
					var handler = TransitionExceptionThrown;
					if (handler == null)
						throw;
					handler(this, new TransitionExceptionEventArgs<TState, TEvent>(stateId, eventId, eventArgument, exception));
				}
			}
		}

		/// <summary>Stops the machine and drops the events still queued.</summary>
		public void Dispose()
		{
			IsRunning = false;
			_events.Clear();
		}

		public override string ToString()
		{
			return _name;
		}
	}

	internal sealed class StateDefinition<TState, TEvent>
		where TState : IComparable
		where TEvent : IComparable
	{
		public readonly TState Id;
		public readonly List<Action> EntryActions = new List<Action>();
		public readonly List<Action> ExitActions = new List<Action>();
		public readonly Dictionary<TEvent, Transition<TState, TEvent>> Transitions = new Dictionary<TEvent, Transition<TState, TEvent>>();

		public StateDefinition(TState id)
		{
			Id = id;
		}
	}

	internal sealed class Transition<TState, TEvent>
		where TState : IComparable
		where TEvent : IComparable
	{
		/// <summary>The state to go to; null for an internal transition (no Goto).</summary>
		public StateDefinition<TState, TEvent> Target;
	}
}
