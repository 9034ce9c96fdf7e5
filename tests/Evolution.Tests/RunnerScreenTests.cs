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
	/// The runner minigame as the player reaches it: the host (the built Host.dll) in a process of its own, a new game with a
	/// fresh save folder and the server stand-in on a free port, typed lines from the main menu to the runner and back.
	/// </summary>
	public class RunnerScreenTests : IDisposable
	{
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-runner-" + Guid.NewGuid().ToString("N"));
		const string Camera = "UI Root/Camera/";
		const string Point = Camera + "LocationMap(Clone)/Panel/Map/Explorer/LocationTrashGamePoint(Clone)#2/";
		/// <summary>A swipe on the HUD: a drag from its missile button (a click on it too).</summary>
		const string Swipe = Camera + "RunnerHud(Clone)/BottomLeft/Missile/ButtonMissile";

		public void Dispose()
		{
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		/// <summary>
		/// A minute after the new game (the quest manager's assault period, on the device's clock) the runner quest starts and its
		/// point shows on the location; its tap loads the "runner" scene, whose HUD shows the intro and the run. A swipe (a drag,
		/// the device's touch) steers the robodog: swiped into the right lane it never has the spider in its sights, the spider gets
		/// away (RunnerLose with its fail text) and the close goes back to the location; run again and swiped into the left lane,
		/// where the spider runs, it shoots the spider down (RunnerWin with the run's stats), and Continue goes back to the
		/// location without the quest's point.
		/// </summary>
		[Fact]
		public void TheRunnerQuestsPointRunsTheRunnerSteeredBySwipesToALossThenAWin()
		{
			// The first script runs before the minute has passed; the runner quest's point shows
			// only in the second.
			var screens = HostProcess.PlayAMinuteLater(_data, "frames 60\ntap " + Camera + "MainMenu(Clone)/StartGame\nframes 30\ntype " + Camera + "UsernameScreen(Clone)/Input Rex\n"
				+ "tap " + Camera + "UsernameScreen(Clone)/Continue\nframes 30\ntap " + Camera + "DialogBubbleLeft(Clone)/BgRoot\nframes 30\n"
				+ "tap " + Camera + "DialogBubbleRight(Clone)/BgRoot\nframes 30\nscreens\n",
				"frames 4\nscreens\n" + Run("drag " + Swipe + " 200 0\nframes 170\nscreens\nframes 1000\nscreens\ntap " + Camera + "WindowExit(Clone)\nframes 60\nscreens\n")
				+ Run("drag " + Swipe + " -200 0\nframes 600\nscreens\ntap " + Camera + "RunnerWin(Clone)/Data/Continue\nframes 60\nscreens\n"));

			// Dump [1] is taken before the minute, so the point is not on the map yet.
			Assert.DoesNotContain(Point, screens[1]);
			Assert.Contains(Point + "Image  sprite   [button]", screens[2]);
			// Logged by Run's taps, which follow the "frames 4" dump.
			Assert.Contains("[scene] loaded runner", screens[2]);
			Assert.Contains(Camera + "RunnerHud(Clone)/Messages/Label  \"Runner intro phrase", screens[3]);
			Assert.Contains(Camera + "RunnerLose(Clone)/FailText  \"Runner lose text2\"", screens[4]);
			Assert.Contains("GUI After Switch  RunnerLose  >>  Location", screens[4]);
			Assert.Contains(Point + "Image  sprite   [button]", screens[5]);
			Assert.Contains(Camera + "RunnerWin(Clone)/Title/Text  \"Runner win text\"", screens[6]);
			Assert.Contains(Camera + "RunnerWin(Clone)/Data/Obstacles/Text  \"0\"", screens[6]);
			Assert.Contains(Camera + "RunnerWin(Clone)/Data/Continue  [button]", screens[6]);
			Assert.Contains("GUI After Switch  RunnerWin  >>  Location", screens[6]);
			Assert.DoesNotContain(Point, screens[7]);
		}

		/// <summary>The lines that run the runner from its point on the location, the swipe's lines first.</summary>
		static string Run(string lines)
		{
			// Two taps 30 frames apart, on the point's image and then on its frame. The given
			// lines run after these, once the runner scene is loaded.
			return "tap " + Point + "Image\nframes 30\ntap " + Point + "FrameRoot/Frame\nframes 30\n" + lines;
		}
	}
}
