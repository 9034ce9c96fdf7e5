using System;

namespace Assets.Plugins.TimeEvents
{
	// The time from the internet (timers that must not follow the device clock): Now is valid once an
	// answer came (IsValidDate); StartUpdateInternetTime asks again; Reset forgets it.
	internal interface IInternetTimeManager
	{
		DateTime Now { get; }
		bool IsValidDate { get; }
		void StartUpdateInternetTime();
		void Reset();
	}
}
