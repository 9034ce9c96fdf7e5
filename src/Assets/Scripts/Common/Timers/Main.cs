/*
 * Factory and extension helpers for timers. All four creators return an UglyRealTimerEvent,
 * passing true for the internet variants and false for the others, whether or not the pause
 * interface is requested. The extensions split the time left into parts or whole seconds.
 */
using Assets.Plugins.Common;
using System;
using UnityEngine;

namespace Assets.Plugins.TimeEvents
{
    internal static class Main
    {

        /// <summary>
        /// Set once, when the type is first initialised, and public and writable from outside.
        /// </summary>
        public static DateTime Now = DateTime.Now;

        internal static readonly System.DateTime StartTimeNonValue = System.DateTime.MinValue.ToUniversalTime();
        public static ITimeEvent CreateNonInternetTimeEvent()
        {
            return new UglyRealTimerEvent(false);
        }
        public static ITimeEvent CreateInternetTimeEvent()
        {
            return new UglyRealTimerEvent(true);
        }
        public static ITimeEventWithPause CreateNonInternetTimeEventWithPause()
        {
            return new UglyRealTimerEvent(false);
        }
        public static ITimeEventWithPause CreateInternetTimeEventWithPause()
        {
            return new UglyRealTimerEvent(true);
        }
        /// <summary>
        /// Each value is a component, not a total, so a time left of 1 day 2 hours gives hours = 2.
        /// </summary>
        public static void GetTimeToEnd(this ITimeEvent timeEvent, out int hours, out int minuts, out int seconds)
        {
            var timeSpan = timeEvent.TimeLeft;
            hours = timeSpan.Hours;
            minuts = timeSpan.Minutes;
            seconds = timeSpan.Seconds;
        }
        /// <summary>
        /// The cast truncates, so 90.9 seconds gives 90.
        /// </summary>
        public static int TimeToEndInSec(this ITimeEvent timeEvent)
        {
            return (int)timeEvent.TimeLeft.TotalSeconds;
        }
    }
}
