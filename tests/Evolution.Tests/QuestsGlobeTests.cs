using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>
	/// The ordeals and instances that the globe opens, in a new game under the host (the built Host.dll in a process
	/// of its own, a fresh save folder, the game-server stand-in on a free port), reached as a player types it:
	/// main menu, name, the first dialog, the quest button, the radio call, then the map button to the globe.
	/// </summary>
	public class QuestsGlobeTests : IDisposable
	{
		/// <summary>
		/// A fresh save folder per test, so each run starts a new game.
		/// </summary>
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-quests-globe-" + Guid.NewGuid().ToString("N"));

		const string Camera = "UI Root/Camera/";
		const string Globe = Camera + "GlobeUI(Clone)/";
		/// <summary>
		/// Each tap is followed by frames so that the next screen exists before it is tapped. The
		/// name typed is Rex.
		/// </summary>
		const string ToGlobe = "frames 60\ntap " + Camera + "MainMenu(Clone)/StartGame\nframes 30\ntype " + Camera + "UsernameScreen(Clone)/Input Rex\n"
			+ "tap " + Camera + "UsernameScreen(Clone)/Continue\nframes 60\n"
			+ "tap " + Camera + "DialogBubbleLeft(Clone)/BgRoot\nframes 30\ntap " + Camera + "DialogBubbleRight(Clone)/BgRoot\nframes 30\n"
			+ "tap " + Camera + "RightMenu(Clone)/Grid/Tasks\nframes 30\ntap " + Camera + "QuestList(Clone)/Back\nframes 30\n"
			+ "tap " + Camera + "GoalPanel(Clone)/Income\nframes 30\ntap " + Camera + "DialogBubbleLeft(Clone)/BgRoot\nframes 30\n"
			+ "tap " + Camera + "MapLeftBottomPanel(Clone)/Buttons/Map\nframes 30\n";

		public void Dispose()
		{
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		/// <summary>Runs the game on the lines; returns what each "screens" line printed, in turn (after the part before the first).</summary>
		string[] Play(string lines)
		{
			var output = HostProcess.Run(_data, lines);
			// An exception logged anywhere in the run fails the test, even if the screens match.
			Assert.DoesNotContain("[Exception]", output);
			// Element 0 is the output before the first dump. Two "screens" lines give three parts,
			// and the dumps are [1] and [2].
			return output.Split("> screens");
		}

		/// <summary>
		/// A drag brings the Signal tower, closed by its ordeal, into the globe's target; a tap there starts the
		/// ordeal in its window (the location, the three aims and the condition, the location's reward); the complete
		/// button pays its price (a disc of the start bonus's five) and completes it, and the window closes to the globe, where the Signal tower is open.
		/// </summary>
		[Fact]
		public void AnOrdealOnTheGlobeStartsAndIsCompletedForItsPrice()
		{
			const string window = Camera + "OrdealWindow(Clone)/";
			var screens = Play(ToGlobe + "drag " + Globe + "Target/Tap -20 -5\nframes 90\nscreens\ntap " + Globe + "Target/Tap\nframes 30\nscreens\n"
				+ "tap " + window + "Cond/Complete\nframes 30\nscreens\ntap " + window + "Close\nframes 30\nscreens\n");

			Assert.Contains(Globe + "Title  \"Signal tower\"", screens[1]);
			// The newline makes the match end at the node's own name, so a longer path or a
			// labelled line does not count.
			Assert.Contains(Globe + "Radar/Ordeal\n", screens[1]);
			Assert.Contains(window + "Header  \"Signal tower\"", screens[2]);
			Assert.Contains(window + "Aims/Aim3\n", screens[2]);
			Assert.DoesNotContain(window + "Aims/Aim4", screens[2]);
			Assert.Contains(window + "Cond/Progress  \"Extra search condition text: 3 Extra search condition text accuracy >= 50\"", screens[2]);
			Assert.Contains(window + "Cond/Complete/Label  \"Extra search button open: 1\"", screens[2]);
			Assert.Contains(window + "Rewards/ordeal_00999998/Label  \"Gearwheel\"", screens[2]);
			// One disc is taken from the start bonus's five, which leaves four.
			Assert.Contains("Warehouse.Take Disc 1 4", screens[2]);
			Assert.Contains(window + "Completed\n", screens[3]);
			Assert.DoesNotContain(window + "Cond", screens[3]);
			Assert.DoesNotContain("OrdealWindow(Clone)", screens[4]);
			Assert.Contains(Globe + "Title  \"Signal tower\"", screens[4]);
			Assert.Contains(Globe + "Stars/GlobeStar(Clone)  sprite star_green", screens[4]);
			// Once the ordeal is completed, its radar mark is gone from the globe.
			Assert.DoesNotContain("Radar/Ordeal", screens[4]);
		}
	}
}
