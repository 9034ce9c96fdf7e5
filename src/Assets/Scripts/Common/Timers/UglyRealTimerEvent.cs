/*
 * Keeps a countdown as start and end instants on DateTime.UtcNow plus a running flag, and works
 * out TimeLeft, TimeElapsed and Progress01 from them on every read instead of ticking a counter.
 * Pause freezes the clock at _pausedAt, and unpausing moves start and end forward by the paused
 * span, so Period stays the same. Update is the polling point: it turns an expired countdown into
 * done and returns true on that call only. The NotificationBase push is cancelled on pause, finish
 * and restart, and is scheduled again with the remaining time.
 */
using System;
using System.Globalization;
using Yarx.Subjects;

namespace Assets.Plugins.TimeEvents
{
	/// <summary>
	/// A countdown on the real clock (UTC), so that it runs on while the game is closed; internet
	/// tells whether it was asked for on the internet time. Serialized as
	/// "startTicks;endTicks;pausedAtTicks" plus the notification id.
	/// </summary>
	class UglyRealTimerEvent : NotificationBase, ITimeEventWithPause
	{
		readonly bool _internet;
		readonly UnityBehavior<TimeSpan> _timeLeftChan = new UnityBehavior<TimeSpan>(TimeSpan.Zero);
		DateTime _start;
		DateTime _end;
		/// <summary>
		/// DateTime.MinValue means not paused; any other value is the instant the pause began.
		/// </summary>
		DateTime _pausedAt;
		/// <summary>
		/// Stamped only when a running countdown finishes; TimeElapsed and TimeGoneFromLastDone
		/// read it after that.
		/// </summary>
		DateTime _doneAt;
		bool _running;

		public UglyRealTimerEvent(bool internet)
		{
			_internet = internet;
		}

		static DateTime Now { get { return DateTime.UtcNow; } }

		public bool Done { get { return !_running; } }
		public TimeSpan Period { get { return _end - _start; } }
		public DateTime EndTime { get { return _end; } }

		public TimeSpan TimeGoneFromLastDone { get { return _running ? TimeSpan.Zero : Now - _doneAt; } }
		public IUnityReadonlyBehavior<TimeSpan> TimeLeftChan { get { return _timeLeftChan; } }

		/// <summary>The clock as the countdown sees it: stopped while paused.</summary>
		DateTime Clock { get { return Pause ? _pausedAt : Now; } }

		public TimeSpan TimeLeft
		{
			get
			{
				if (!_running) return TimeSpan.Zero;
				// While paused, Clock is _pausedAt, so the value stands still: end at 10:00 and a
				// pause at 09:58 give 2 minutes until the pause is lifted.
				var left = _end - Clock;
				return left > TimeSpan.Zero ? left : TimeSpan.Zero;
			}
		}

		/// <summary>The time since the start; once done, up to when it was found done (a mine gets the hours the game was closed).</summary>
		public TimeSpan TimeElapsed { get { return _running ? Period - TimeLeft : _doneAt - _start; } }

		public float Progress01
		{
			get
			{
				// A zero or negative period counts as complete, which also keeps the division
				// below from dividing by zero.
				if (!_running || Period <= TimeSpan.Zero) return 1f;
				return (float)Math.Min(1.0, TimeElapsed.TotalSeconds / Period.TotalSeconds);
			}
		}

		public float GetProgress01(double periodInSec)
		{
			if (periodInSec <= 0) return 1f;
			// Measured against an outside period that ends at _end: 30 s left of a 120 s period
			// gives 1 - 30/120 = 0.75, clamped to 0 when TimeLeft is longer than periodInSec.
			return (float)Math.Max(0.0, Math.Min(1.0, 1.0 - TimeLeft.TotalSeconds / periodInSec));
		}

		public bool Pause
		{
			get { return _pausedAt != DateTime.MinValue; }
			set
			{
				if (value == Pause) return;
				if (value)
				{
					_pausedAt = Now;
					CancelNotification();
				}
				else
				{
					// A 5 minute pause with 10 minutes left moves both ends 5 minutes later, so
					// TimeLeft is 10 minutes again.
					var stood = Now - _pausedAt;
					_start += stood;
					_end += stood;
					_pausedAt = DateTime.MinValue;
					if (_running) PushNotification(TimeLeft);
				}
			}
		}

		public void Start(TimeSpan period)
		{
			Start(period, null, null);
		}

		public void Start(TimeSpan period, string notificationId, string message)
		{
			CancelNotification();
			// Uses Clock, so a countdown started while paused begins at the pause instant and does
			// not run until the pause is lifted.
			_start = Clock;
			_end = _start + period;
			_running = true;
			SetNotificationData(notificationId, message);
			if (!Pause) PushNotification(period);
			_timeLeftChan.OnNext(TimeLeft);
		}

		public void ForceDone()
		{
			var wasRunning = _running;
			Finish();
			if (wasRunning) _timeLeftChan.OnNext(TimeSpan.Zero);
		}

		void Finish()
		{
			// The done time is taken only on the change from running, so repeated Finish or
			// ForceDone calls keep the first stamp.
			if (_running) _doneAt = Now;
			_running = false;
			CancelNotification();
		}

		public bool Update()
		{
			if (!_running) return false;
			var left = TimeLeft;
			if (left > TimeSpan.Zero)
			{
				_timeLeftChan.OnNext(left);
				return false;
			}
			Finish();
			_timeLeftChan.OnNext(TimeSpan.Zero);
			return true;
		}

		public bool EatTime(TimeSpan time, bool isFaster = false)
		{
			if (!_running) return false;
			// Moving both ends back keeps Period and cuts TimeLeft; if this reaches zero without
			// isFaster, the countdown keeps running until the next Update reports it.
			_start -= time;
			_end -= time;
			if (TimeLeft > TimeSpan.Zero)
			{
				PushNotification(TimeLeft);
				_timeLeftChan.OnNext(TimeLeft);
				return false;
			}
			if (!isFaster) return false;
			ForceDone();
			return true;
		}

		public string GetSerializationString()
		{
			// A finished countdown is written as empty, and StartFromSerializationString reads
			// that back as done.
			if (!_running) return string.Empty;
			return _start.Ticks.ToString(CultureInfo.InvariantCulture) + ";" + _end.Ticks.ToString(CultureInfo.InvariantCulture) + ";"
				+ _pausedAt.Ticks.ToString(CultureInfo.InvariantCulture) + GetNotificationSerializationData();
		}

		public void StartFromSerializationString(string data, bool isSerializationStringAboutTheWork = true)
		{
			// Clears the old state and cancels its push first, so empty data leaves the countdown
			// done and not paused.
			Finish();
			_pausedAt = DateTime.MinValue;
			if (string.IsNullOrEmpty(data)) return;
			// Text after the first ':' goes to the notification base; text before it holds the
			// three semicolon-separated tick counts.
			var colon = data.IndexOf(':');
			SetNotificationSerializationData(colon < 0 ? null : data.Substring(colon + 1));
			var parts = (colon < 0 ? data : data.Substring(0, colon)).Split(';');
			_start = new DateTime(long.Parse(parts[0], CultureInfo.InvariantCulture), DateTimeKind.Utc);
			_end = new DateTime(long.Parse(parts[1], CultureInfo.InvariantCulture), DateTimeKind.Utc);
			_pausedAt = new DateTime(long.Parse(parts[2], CultureInfo.InvariantCulture), DateTimeKind.Utc);
			_running = true;
			if (isSerializationStringAboutTheWork && !Pause) PushNotification(TimeLeft);
			_timeLeftChan.OnNext(TimeLeft);
		}

		public void RemoveNotificationData()
		{
			SetNotificationData(null, null);
		}

		public override string ToString()
		{
			return string.Format("{0}Timer done={1} left={2} period={3} pause={4}", _internet ? "Internet" : "", Done, TimeLeft, Period, Pause);
		}
	}
}
