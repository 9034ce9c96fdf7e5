/*
 * Runs callbacks once after a delay, counted down by each call to Update. Events counted down by
 * the frame delta sit in a singly linked list kept sorted by remaining time. Events that bring
 * their own delta function sit in a separate list. Events created while Update runs are parked in
 * _toAdd and scheduled after both lists are walked. Each start method returns the event as an
 * IDisposable, and disposing it or stopping it by name marks it dead so its action is skipped.
 */
using System;
using System.Collections.Generic;
using Evolution.Battle.LocalServer;

internal class TimeEventsQueue : IDisposable
{
	/// <summary>
	/// A dead event stays in its list, with only its action skipped; a sorted node is unlinked once
	/// its time runs out.
	/// </summary>
	class Data : IDisposable
	{
		internal float WaitTime;
		internal Action Action;
		internal Data Next;
		internal bool Dead;
		internal string Name;
		internal UnitBattleData Unit;
		internal Func<float> GetDeltaTime;
		internal DateTime StartDateTime = DateTime.MinValue;

		#region IDisposable implementation
		void IDisposable.Dispose ()
		{
			this.Action = null;
			this.Unit = null;
			this.Dead = true;
			this.GetDeltaTime = null;
		}
		#endregion
	}

	/// <summary>
	/// Head of the sorted list; fired nodes are dropped by moving this past them.
	/// </summary>
	Data _first;
	/// <summary>
	/// While this is true, new events are parked in _toAdd, so actions that schedule more events do
	/// not change the lists being walked.
	/// </summary>
	bool _inUpdate;
	List<Data> _toAdd = new List<Data>();
	List<Data> _changeableTimeLeft = new List<Data>();
	internal void Update(float dt)
	{
		_inUpdate = true;
		var f = _first;
		if (f != null) {
				
			for (; f != null; f = f.Next) {
				// Every node loses the same dt, so the list stays sorted and the nodes at zero or
				// below form a prefix.
				f.WaitTime -= dt;
				
				if (f.WaitTime <= 0 && !f.Dead) {
					f.Action ();
				}
			}
			
			// Moves the head past that prefix, so each expired node fires only once.
			f = _first;
			for (; f != null; f = f.Next) {
				if (f.WaitTime > 0)
					break;
			}		
			
			_first = f;
		}

		if (_changeableTimeLeft.Count > 0) {
			List<Data> toRemove = null;
			foreach (var data in _changeableTimeLeft) {
				if(data.Dead) continue;

				// These events ignore dt and subtract whatever their own function returns.
				data.WaitTime -= data.GetDeltaTime();
				if(data.WaitTime <= 0) {
					// Expired events are removed after the foreach, because a List cannot be
					// changed while it is enumerated.
					if(toRemove == null) toRemove = new List<Data>();
					toRemove.Add(data);
					data.Action();
				}
			}

			if(toRemove != null) {
				foreach (var data in toRemove) {
					_changeableTimeLeft.Remove(data);
				};
			}
		}
	
		// Parked events are scheduled last, so they start counting down on the next Update.
		if (_toAdd.Count > 0) {
			foreach (var ta in _toAdd) {
				StartOneShotTimeEvent (ta);
			}
			_toAdd.Clear ();
		}
		_inUpdate = false;
	}
	
	IDisposable StartOneShotTimeEvent (Data data)
	{
		if (data.GetDeltaTime != null) {
			_changeableTimeLeft.Add (data);
			return data;
		}
		
		if (_first == null) {
			_first = data;
		} else {
			var f = _first;
			Data p = null;
			while (f != null) {
				// Inserts before the first node with a strictly larger wait, so equal times keep
				// their call order. For example, with a list of 1 and 3, a new 3 goes after the
				// existing 3 and a new 2 goes between 1 and 3.
				if (f.WaitTime > data.WaitTime) {
					data.Next = f;
					if (p == null)
						_first = data;
					else
						p.Next = data;
					break;
				} else if (f.Next == null) {
					f.Next = data;
					break;
				}
				p = f;
				f = f.Next;
			}
		}
		
		return data;
	}

	/// <summary>
	/// Overloads without a time use 0, which fires on the next Update for any dt of zero or more.
	/// </summary>
	internal IDisposable StartOneShotTimeEvent(UnitBattleData unit, Action action)
	{
		return this.StartOneShotTimeEvent (unit, null, 0, action);
	}

	internal IDisposable StartOneShotTimeEvent(UnitBattleData unit, float time, Action action)
	{
		return this.StartOneShotTimeEvent (unit, null, time, action);
	}

	internal IDisposable StartOneShotTimeEvent(UnitBattleData unit, float time, Func<float> getDeltaTime, Action action)
	{
		return this.StartOneShotTimeEvent (unit, null, time, getDeltaTime, action);
	}

	internal IDisposable StartOneShotTimeEvent(UnitBattleData unit, string name, Action action)
	{
		return this.StartOneShotTimeEvent (unit, name, 0, action);
	}

	internal IDisposable StartOneShotTimeEvent(UnitBattleData unit, string name, float time, Action action)
	{
		var data = new Data () {
			Name = name,
			WaitTime = time,
			Action = action,
			Unit = unit,
		};
		
		// During Update the event is returned unscheduled and is inserted at the end of that
		// Update.
		if (this._inUpdate) {
			this._toAdd.Add (data);
		} else {
			return this.StartOneShotTimeEvent (data);
		}
		return data;
	}

	internal IDisposable StartOneShotTimeEvent(UnitBattleData unit, string name, float time, Func<float> getDeltaTime, Action action)
	{
		var data = new Data () {
			Name = name,
			WaitTime = time,
			GetDeltaTime = getDeltaTime,
			Action = action,
			Unit = unit,
		};
		
		if (this._inUpdate) {
			this._toAdd.Add (data);
		} else {
			return this.StartOneShotTimeEvent (data);
		}
		return data;
	}


	internal void StopAllWithName(string name)
	{
		foreach (var data in _changeableTimeLeft) {
			if(data.Name == name)
				data.Dead = true;
		}

		var f = _first;
		if(f == null) return;

		for (; f != null; f = f.Next) {
			if(f.Name == name)
				f.Dead = true;
		}
	}

	/// <summary>
	/// Searches only the sorted list, not the events that have their own delta function.
	/// </summary>
	internal void StopFirstWithName(string name)
	{
		var f = _first;
		if(f == null) return;
		
		for (; f != null; f = f.Next) {
			if(f.Name == name)
			{
				f.Dead = true;
				break;
			}
		}
	}


	/// <summary>
	/// Disposes only the delta-function events; sorted nodes and parked events are dropped without
	/// being marked dead.
	/// </summary>
	internal void Clear ()
	{
		_first = null;
		_inUpdate = false;
		_toAdd.Clear ();
		_changeableTimeLeft.CallDisposeForeach();
		_changeableTimeLeft.Clear ();
	}


	#region IDisposable implementation
	/// <summary>
	/// Disposes the events in all three collections, which clears their actions and marks them
	/// dead.
	/// </summary>
	public void Dispose()
	{
		_toAdd.CallDisposeForeach();
		_toAdd.Clear ();

		for (var t = _first; t != null; t = t.Next) {
			var timeEvent = t as IDisposable;
			if (timeEvent != null)
				timeEvent.Dispose ();
		}

		_changeableTimeLeft.CallDisposeForeach();
		_changeableTimeLeft.Clear ();
	}
	#endregion



}
