// Stand-in for Appccelerate.StateMachine.Machine.Events (the Appccelerate library, not served by NuGet
// here): the arguments of the machine's transition events.
using System;

namespace Appccelerate.StateMachine.Machine.Events
{
	public class TransitionEventArgs<TState, TEvent> : EventArgs
	{
		/// <summary>
		/// Takes the state, event and argument directly, where Appccelerate's constructor takes a
		/// transition context; this stub also has no Context property.
		/// </summary>
		public TransitionEventArgs(TState stateId, TEvent eventId, object eventArgument)
		{
			StateId = stateId;
			EventId = eventId;
			EventArgument = eventArgument;
		}

		/// <summary>The state the transition starts from.</summary>
		public TState StateId { get; private set; }
		public TEvent EventId { get; private set; }
		public object EventArgument { get; private set; }
	}

	public class TransitionCompletedEventArgs<TState, TEvent> : TransitionEventArgs<TState, TEvent>
	{
		public TransitionCompletedEventArgs(TState newStateId, TState stateId, TEvent eventId, object eventArgument)
			: base(stateId, eventId, eventArgument)
		{
			NewStateId = newStateId;
		}

		public TState NewStateId { get; private set; }
	}

	public class TransitionExceptionEventArgs<TState, TEvent> : TransitionEventArgs<TState, TEvent>
	{
		public TransitionExceptionEventArgs(TState stateId, TEvent eventId, object eventArgument, Exception exception)
			: base(stateId, eventId, eventArgument)
		{
			Exception = exception;
		}

		public Exception Exception { get; private set; }
	}
}
