using System;
using System.Collections.Generic;

namespace Assets.Plugins.Profiling
{
	// What is profiled: the fights against the bot groups listed in the ini file (PROFILE_FIGHTS, group ids
	// separated by commas) have their frame rate and memory sampled.
	internal class ProfilingSettings
	{
		public readonly HashSet<int> FightsWithGroups = new HashSet<int>();

		public void AddFormXCodeIniFile()
		{
			var text = XCodeIniFile.I.GetValue(XCodeIniFile.KeyProfileFights, null);
			if (string.IsNullOrEmpty(text))
				return;
			foreach (var part in text.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int id;
				if (int.TryParse(part, out id))
					FightsWithGroups.Add(id);
			}
		}
	}
}
