using System.Diagnostics;

// What the device tells of the game's process: its resident memory, in megabytes, and a line of memory
// figures for the loading log.
public static class ProfileApi
{
	/// <summary>
	/// Bytes to megabytes: a working set of 268435456 bytes gives 256.
	/// </summary>
	public static float GetResidentMemory()
	{
		// The Process handle is disposed right after the read.
		using (var process = Process.GetCurrentProcess())
			return process.WorkingSet64 / (1024f * 1024f);
	}

	public static string IosMemStat()
	{
		using (var process = Process.GetCurrentProcess())
			return string.Format("resident={0:F1}MB managed={1:F1}MB", process.WorkingSet64 / (1024f * 1024f), System.GC.GetTotalMemory(false) / (1024f * 1024f));
	}
}
