namespace Assets.Plugins.Profiling
{
	// The names of the samples taken and the profiler the game uses.
	internal static class Main
	{
		internal const string IdAfterIntroVideo = "AfterIntroVideo";
		internal const string IdBase = "BaseMemory";
		internal const string IdMainMenuMemory = "MainMenuMemory";
		internal const string IdMainMenuMemorySecond = "MainMenuMemorySecond";
		internal const string IdBattleMemory = "BattleMemory";
		internal const string IdBattleFps = "BattleFps";

		internal static readonly IProfiler DefaultProfiler = new ProfilerBase();

		internal static readonly ProfilingSettings Settings = new ProfilingSettings();
	}
}
