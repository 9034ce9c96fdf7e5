using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>
	/// The runner minigame (J47) as the player reaches it: the host (the built Host.dll) in a process of its own, a new game with a
	/// fresh save folder and the server stand-in on a free port, typed lines from the main menu to the runner and back.
	/// </summary>
	public class RunnerScreenTests : IDisposable
	{
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-runner-" + Guid.NewGuid().ToString("N"));
		const string Camera = "UI Root/Camera/";
		const string Point = Camera + "LocationMap(Clone)/Panel/Map/Explorer/LocationTrashGamePoint(Clone)#2/";

		public void Dispose()
		{
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		/// <summary>
		/// A minute after the new game (the quest manager's assault period, on the device's clock) the runner quest starts and its
		/// point shows on the location; its tap loads the "runner" scene, whose HUD shows the intro and the run; the spider, out
		/// of the robodog's lane, gets away (RunnerLose with its fail text), and the close goes back to the location.
		/// </summary>
		[Fact]
		public void TheRunnerQuestsPointRunsTheRunnerAndComesBackToTheLocation()
		{
			var screens = HostProcess.PlayAMinuteLater(_data, "frames 60\ntap " + Camera + "MainMenu(Clone)/StartGame\nframes 30\ntype " + Camera + "UsernameScreen(Clone)/Input Rex\n"
				+ "tap " + Camera + "UsernameScreen(Clone)/Continue\nframes 30\ntap " + Camera + "DialogBubbleLeft(Clone)/BgRoot\nframes 30\n"
				+ "tap " + Camera + "DialogBubbleRight(Clone)/BgRoot\nframes 30\nscreens\n",
				"frames 4\nscreens\ntap " + Point + "Image\nframes 30\ntap " + Point + "FrameRoot/Frame\nframes 200\nscreens\nframes 1000\nscreens\n"
				+ "tap " + Camera + "WindowExit(Clone)\nframes 60\nscreens\n");

			Assert.DoesNotContain(Point, screens[1]);
			Assert.Contains(Point + "Image  sprite   [button]", screens[2]);
			Assert.Contains("[scene] loaded runner", screens[2]);
			Assert.Contains(Camera + "RunnerHud(Clone)/Messages/Label  \"Runner intro phrase", screens[3]);
			Assert.Contains(Camera + "RunnerLose(Clone)/FailText  \"Runner lose text2\"", screens[4]);
			Assert.Contains("GUI After Switch  RunnerLose  >>  Location", screens[4]);
			Assert.Contains(Point + "Image  sprite   [button]", screens[5]);
		}
	}
}
