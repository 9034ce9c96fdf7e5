// Stands in for the publisher SDK's storage object that the activity hands out (getStorage): it keeps the
// achievements the game reports, one a line, in a file of the device's storage folder.
using System.IO;

namespace UnityEngine.StandIn.Device
{
	public sealed class DeviceStorage
	{
		internal static string Folder
		{
			get
			{
				var folder = Path.Combine(Application.persistentDataPath, "device");
				Directory.CreateDirectory(folder);
				return folder;
			}
		}

		public void ReportAchievement(string identifier)
		{
			var file = Path.Combine(Folder, "achievements.txt");
			if (File.Exists(file) && System.Array.IndexOf(File.ReadAllLines(file), identifier) >= 0)
				return;
			File.AppendAllText(file, identifier + "\n");
		}
	}
}
