namespace Assets.Plugins.Profiling
{
	// A series of samples of one measure (e.g. the battle's frame rate), started on a profiler.
	public interface ISamples
	{
	}
}
