/*
 * Wraps an Appccelerate passive state machine, mirrors its current and previous state from the
 * TransitionCompleted event, and adds a timed or predicate-based wait that fires an event once it
 * ends. The owner drives it by calling Update each frame, which first advances any pending wait
 * and then runs the subclass hook UpdateImpl. Subclasses start waits with WaitTime or WaitUntil,
 * typically from the TransitionCompleted override. Only one wait can be pending, because it is
 * held in the single _waitData field, and StopWait drops it without firing anything.
 */
using System;
using System.Text;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.Machine.Events;


namespace Assets.Plugins.Common
{
	public class StateMachineDataBase<TState, TEvent> : IDisposable 
		where TState: IComparable 
		where TEvent : IComparable 
	{
		public readonly string Name = string.Empty;
		PassiveStateMachine<TState, TEvent> _stateMachine;

		public StateMachineDataBase(PassiveStateMachine<TState, TEvent> stateMachine, TEvent finishedEvent, string name = "")
		{
			Name = name;
			_finisheEvent = finishedEvent;
			_stateMachine = stateMachine;
			// These subscriptions are what keep _currentState and _previousState in step with the
			// machine; without them CurrentState would stay at default(TState).
			this._stateMachine.TransitionBegin += this._stateMachine_TransitionBegin;
			this._stateMachine.TransitionCompleted += this._stateMachine_TransitionCompleted;
		}

		public TState CurrentState { get { return _currentState; } }
		internal TState _currentState = default(TState);
		TState _previousState = default(TState);
		/// <summary>
		/// The default event fired by FireFinish, by the one-argument WaitUntil and by
		/// WaitTime(time).
		/// </summary>
		readonly TEvent _finisheEvent;

		public int LogLinesCount { get; private set; }
		StringBuilder _log = new StringBuilder(1024 * 16);
		public string LogText { get { return _log.ToString(); } }

		/// <summary>
		/// The wait is advanced before UpdateImpl, so any event a finished wait fires this frame
		/// has already been passed to Fire by the time UpdateImpl runs.
		/// </summary>
		public void Update(float deltaTime)
		{
			UpdateWaitData(deltaTime);
			UpdateImpl(deltaTime);

		}

		public void FireFinish()
		{
			this._stateMachine.Fire (this._finisheEvent);
		}

		public void Fire (TEvent anEvent)
		{
			this._stateMachine.Fire (anEvent);
		}

		public void Fire (TEvent anEvent, object eventArgument)
		{
			this._stateMachine.Fire (anEvent, eventArgument);
		}

		protected float WaitTimeStart { get { return this._waitData.StartWait; } }
		protected float WaitTimeLeft { get { return this._waitData.WaitTimeLeft; } }
		/// <summary>
		/// Elapsed time of a countdown wait; after WaitTime(3) and deltas totalling 1.2,
		/// WaitTimeLeft is 1.8 and WaitTimeDone is 1.2. Predicate waits store zero for both, so
		/// this reads 0 for them; all three properties are meaningful only while a wait is pending,
		/// since _waitData is null otherwise.
		/// </summary>
		protected float WaitTimeDone {get { return this._waitData.StartWait - this._waitData.WaitTimeLeft; } }

		protected virtual void UpdateImpl(float deltaTime) {}
		protected void WaitUntil(FuncD<float, bool> waitUntil)
		{
			WaitUntil (waitUntil, this._finisheEvent);
		}
		/// <summary>
		/// The predicate is first called with 0; if it already returns true the event fires at once
		/// and no wait is stored, otherwise UpdateWaitData calls it again every frame with that
		/// frame's deltaTime.
		/// </summary>
		protected void WaitUntil(FuncD<float, bool> waitUntil, TEvent finishEvent)
		{
			Invs.Inv(this._waitData == null, "_waitData == null until", this.Name);
			Log ("WAIT until", Name, finishEvent);

			if (waitUntil(0))
				this._stateMachine.Fire (finishEvent);
			else 
				this._waitData = new WaitData (finishEvent, waitUntil);
		}

		protected void WaitTime(float time)
		{
			WaitTime (time, this._finisheEvent, (Action)null, null);
		}

		/// <summary>
		/// A time of zero or less runs finishAction and fires finishEvent synchronously without
		/// calling updateAction; a positive time stores a countdown that UpdateWaitData finishes.
		/// </summary>
		protected void WaitTime(float time, TEvent finishEvent, Action finishAction, Action<float> updateAction)
		{
			Invs.Inv (this._waitData == null, "_waitData == null", this._currentState);
			
			Log ("start WAIT", Name, time, finishEvent);
			
			if (time > 0) {
				this._waitData = new WaitData (finishEvent, time, finishAction, updateAction);
			}else {
				if (finishAction != null)
					finishAction ();
				
				this._stateMachine.Fire (finishEvent);
			}
		}



		/// <summary>
		/// Cancels the pending wait without firing its event or running its FinishAction.
		/// </summary>
		public void StopWait()
		{
			_waitData = null;
		}

		/// <summary>
		/// Holds either a countdown (WaitUntil is null and WaitTimeLeft counts down) or a predicate
		/// wait (WaitUntil is set and both times are 0).
		/// </summary>
		class WaitData 
		{
			internal readonly TEvent Event;
			internal float WaitTimeLeft;
			internal readonly float StartWait;
			internal FuncD<float, bool> WaitUntil;
			internal readonly Action FinishAction;
			internal readonly Action<float> UpdateAction;
			internal WaitData(TEvent eventE, float wait, 
			                  Action finishAction = null, Action<float> updateAction = null)
			{
				Event = eventE; 
				WaitTimeLeft = wait;
				StartWait = wait;
				FinishAction = finishAction;
				UpdateAction = updateAction;
			}
			
			internal WaitData(TEvent eventE, FuncD<float, bool> waitUntil)
			{
				Event = eventE; 
				WaitTimeLeft = 0f;
				StartWait = 0f; 
				WaitUntil = waitUntil;
			}
		}

		WaitData _waitData;
		protected virtual void TransitionCompleted(TState oldState, TState newState, TEvent anEvent){}

		protected void Log(params object[] args)
		{
			if (!IsLogEnabled)
				return;
		}
		
		protected virtual bool IsLogEnabled {get {return true;}}
		internal TState PreviousState {get { return this._previousState; } }
		/// <summary>
		/// State fields are updated before the TransitionCompleted hook, so an override already
		/// sees the new CurrentState and the old PreviousState.
		/// </summary>
		void _stateMachine_TransitionCompleted(object sender, TransitionCompletedEventArgs<TState, TEvent> e)
		{
			Log ("TRANSITION COMPLETE", Name, e.StateId, e.EventId, ">>", e.NewStateId);
			this._previousState = e.StateId;
			this._currentState = e.NewStateId;
			this.TransitionCompleted (e.StateId, e.NewStateId, e.EventId);
		}
		

		void _stateMachine_TransitionBegin(object sender, TransitionEventArgs<TState, TEvent> e)
		{
			Log (string.Empty);
			Log ("TRANSITION BEGIN", Name,  e.StateId, e.EventId);
		}

		/// <summary>
		/// _waitData is cleared before FinishAction and Fire run, so a new wait started from either
		/// of them is kept. For example, WaitTime(1) with deltas of 0.4 leaves 0.6, then 0.2, then
		/// -0.2, and fires on the third Update; UpdateAction runs on all three frames, including
		/// the last one.
		/// </summary>
		void UpdateWaitData(float deltaTime)
		{
			var wd = _waitData;
			if (wd != null) {
				if (wd.WaitUntil != null) {
					if (wd.WaitUntil(deltaTime)) {
						_waitData = null;
						_stateMachine.Fire (wd.Event);
					}
				} else {
					wd.WaitTimeLeft -= deltaTime;
					if (wd.UpdateAction != null)
						wd.UpdateAction (deltaTime);
						
					if (wd.WaitTimeLeft <= 0) {
						Log ("WAIT EXIT", Name, wd.Event, _currentState);

						_waitData = null;

						if (wd.FinishAction != null) {
							wd.FinishAction ();
						}
						_stateMachine.Fire (wd.Event);
					}
				}
			}
		}	
		#region disposable
		/// <summary>
		/// An explicit interface implementation, so it can only be called through IDisposable; it
		/// releases the reference to the wrapped machine.
		/// </summary>
		void IDisposable.Dispose()
		{
			this._stateMachine = null;
		}

		#endregion
	}


}
