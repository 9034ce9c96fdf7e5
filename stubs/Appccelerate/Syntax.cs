// Stand-in for Appccelerate.StateMachine's definition syntax (the Appccelerate library, not served by
// NuGet here): In(state) then ExecuteOnEntry, ExecuteOnExit, On(event) and Goto(state), chained.
using System;

namespace Appccelerate.StateMachine.Syntax
{
	public interface IEntryActionSyntax<TState, TEvent> : IExitActionSyntax<TState, TEvent>
	{
		IEntryActionSyntax<TState, TEvent> ExecuteOnEntry(Action action);
	}

	public interface IExitActionSyntax<TState, TEvent> : IEventSyntax<TState, TEvent>
	{
		IExitActionSyntax<TState, TEvent> ExecuteOnExit(Action action);
	}

	public interface IEventSyntax<TState, TEvent>
	{
		IEventActionSyntax<TState, TEvent> On(TEvent eventId);
	}

	public interface IEventActionSyntax<TState, TEvent> : IEventSyntax<TState, TEvent>
	{
		IGotoSyntax<TState, TEvent> Goto(TState target);
	}

	public interface IGotoSyntax<TState, TEvent> : IEventSyntax<TState, TEvent>
	{
	}
}

namespace Appccelerate.StateMachine
{
	using Appccelerate.StateMachine.Syntax;

	internal sealed class StateBuilder<TState, TEvent> : IEntryActionSyntax<TState, TEvent>, IEventActionSyntax<TState, TEvent>, IGotoSyntax<TState, TEvent>
		where TState : IComparable
		where TEvent : IComparable
	{
		readonly PassiveStateMachine<TState, TEvent> _machine;
		readonly StateDefinition<TState, TEvent> _state;
		Transition<TState, TEvent> _transition;

		public StateBuilder(PassiveStateMachine<TState, TEvent> machine, StateDefinition<TState, TEvent> state)
		{
			_machine = machine;
			_state = state;
		}

		public IEntryActionSyntax<TState, TEvent> ExecuteOnEntry(Action action)
		{
			_state.EntryActions.Add(action);
			return this;
		}

		public IExitActionSyntax<TState, TEvent> ExecuteOnExit(Action action)
		{
			_state.ExitActions.Add(action);
			return this;
		}

		public IEventActionSyntax<TState, TEvent> On(TEvent eventId)
		{
			// In this stub, a second On for the same event in one state throws; Appccelerate keeps
			// every transition on an event and takes the first whose guard passes.
			if (_state.Transitions.ContainsKey(eventId))
				throw new InvalidOperationException("State " + _state.Id + " already has a transition on " + eventId + ".");
			_transition = new Transition<TState, TEvent>();
			_state.Transitions.Add(eventId, _transition);
			return this;
		}

		public IGotoSyntax<TState, TEvent> Goto(TState target)
		{
			_transition.Target = _machine.GetState(target);
			return this;
		}
	}
}
