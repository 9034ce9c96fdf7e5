using System.Diagnostics;

namespace Assets.Plugins.Profiling
{
	// What the device tells of the game's process: its resident memory, in megabytes.
	internal static class ProfileApi
	{
		internal static float GetResidentMemory()
		{
			using (var process = Process.GetCurrentProcess())
				return process.WorkingSet64 / (1024f * 1024f);
		}
	}
}
