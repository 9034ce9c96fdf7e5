namespace Assets.Plugins.Profiling
{
	// A profiler's measures: a value written under an id is a sample of it; a series of samples is named
	// by its id.
	public static class ProfilerExtensions
	{
		private sealed class Samples : ISamples
		{
			private readonly string _id;

			public Samples(string id)
			{
				_id = id;
			}

			public override string ToString()
			{
				return "Samples " + _id;
			}
		}

		public static void WriteData(this IProfiler profiler, string id, double value)
		{
			profiler.AddSample(id, (float)value);
		}

		public static ISamples StartSamples(this IProfiler profiler, string id)
		{
			return new Samples(id);
		}
	}
}
