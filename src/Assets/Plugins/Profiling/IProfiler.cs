namespace Assets.Plugins.Profiling
{
	// Takes the game's performance samples (memory, fps) under a sample name.
	public interface IProfiler
	{
		void AddSample(string sampleName, float timeSeconds);
	}
}
