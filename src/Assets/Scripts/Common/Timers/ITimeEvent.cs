using System;
using Yarx.Subjects;

namespace Assets.Plugins.TimeEvents
{
	/// <summary>
	/// A countdown of the game model (building, research, cooldown): started for a period, polled by
	/// Update, shortened by EatTime, kept in the save as its serialization string.
	/// </summary>
	public interface ITimeEvent
	{
		/// <summary>Not running: never started, finished or forced done.</summary>
		bool Done { get; }
		TimeSpan TimeLeft { get; }
		TimeSpan TimeElapsed { get; }
		TimeSpan Period { get; }
		/// <summary>When the countdown ends (or ended), on the real clock (UTC).</summary>
		DateTime EndTime { get; }
		/// <summary>The time since the countdown ended.</summary>
		TimeSpan TimeGoneFromLastDone { get; }
		/// <summary>The part of the period gone, 1 when done.</summary>
		float Progress01 { get; }
		/// <summary>The part gone of a period of periodInSec ending with this countdown.</summary>
		float GetProgress01(double periodInSec);
		/// <summary>The time left, renewed on each Update while running.</summary>
		IUnityReadonlyBehavior<TimeSpan> TimeLeftChan { get; }

		void Start(TimeSpan period);
		/// <summary>Starts and schedules a local push with message for its end.</summary>
		void Start(TimeSpan period, string notificationId, string message);
		void ForceDone();
		/// <summary>True once, on the call that finds the countdown ended.</summary>
		bool Update();
		/// <summary>
		/// Shortens the countdown by time. When that ends it: with isFaster it is done at once and
		/// the call returns true (the caller completes it); else (as callers that ignore the answer need) the next Update reports the end.
		/// </summary>
		bool EatTime(TimeSpan time, bool isFaster = false);
		string GetSerializationString();
		/// <summary>Restores a countdown from GetSerializationString (done when empty); for a string about the work its push is scheduled again.</summary>
		void StartFromSerializationString(string data, bool isSerializationStringAboutTheWork = true);
		/// <summary>Forgets its push: none is scheduled for it from now on.</summary>
		void RemoveNotificationData();
	}
}
