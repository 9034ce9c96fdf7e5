using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>
	/// The game's start as the player has it: `dotnet run --project host` (the built Host.dll), in a process of its
	/// own, with a fresh save folder and the game-server stand-in on a free port, fed typed lines.
	/// </summary>
	public class StartTests : IDisposable
	{
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-start-" + Guid.NewGuid().ToString("N"));
		const string Menu = "UI Root/Camera/MainMenu(Clone)/";
		const string Name = "UI Root/Camera/UsernameScreen(Clone)/";
		/// <summary>
		/// Unlike the other classes' new game, this one has no leading frames and no dump.
		/// </summary>
		const string NewGame = "tap " + Menu + "StartGame\nframes 30\ntype " + Name + "Input Rex\ntap " + Name + "Continue\nframes 30\n";

		public void Dispose()
		{
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		/// <summary>Runs the game on the lines; returns what each "screens" line printed, in turn (after the part before the first).</summary>
		string[] Play(string lines)
		{
			return HostProcess.Play(_data, lines);
		}

		/// <summary>
		/// KillemAll builds the content database and Storage from the shipped data and adds ModelGame, which loads
		/// "game_startup"; GameController starts a new game at the start menu, goes to "farm" and pushes the main menu
		/// over the location map, with no error box on the way.
		/// </summary>
		[Fact]
		public void TheStartComesToTheMainMenu()
		{
			var screens = Play("frames 60\nscreens\n");

			// The content database is written into the save folder, under ServerData/evodata.
			Assert.True(File.Exists(Path.Combine(_data, "ServerData", "evodata")));
			Assert.Contains("[scene] loaded farm", screens[0]);
			Assert.Contains(Menu + "StartGame  [button]", screens[1]);
			Assert.Contains(Menu + "StartGame/Label  \"New game\"", screens[1]);
			Assert.Contains("LocationMap(Clone)/Panel/Map/Location  sprite loc1", screens[1]);
			Assert.DoesNotContain("Modal(Clone)", screens[1]);
		}

		/// <summary>A new game asks the player's name (an empty one gets the message box) and comes to the location and its top panel.</summary>
		[Fact]
		public void ANewGameTakesTheNameAndComesToTheLocation()
		{
			// Continue with an empty name raises the message box; Button1 closes it before the
			// name is typed.
			var screens = Play("frames 60\ntap " + Menu + "StartGame\nframes 30\ntap " + Name + "Continue\nframes 5\nscreens\n"
				+ "tap UI Root/Camera/Modal(Clone)/Button1\nframes 5\ntype " + Name + "Input Rex\ntap " + Name + "Continue\nframes 30\nscreens\n");

			Assert.Contains("UI Root/Camera/Modal(Clone)/Text  \"User name screen warning\"", screens[1]);
			Assert.DoesNotContain("UsernameScreen(Clone)", screens[2]);
			Assert.DoesNotContain("Modal(Clone)", screens[2]);
			Assert.Contains("TopPanel(Clone)/Energy/Label  \"120/120\"", screens[2]); // the commander's 100 and his field armour's 20
			Assert.Contains("TopPanel(Clone)/Exp/Level  \"1\"", screens[2]);
		}

		/// <summary>Leaving the game saves it; the next start offers to continue, and goes on at the location.</summary>
		[Fact]
		public void TheNextStartContinuesTheSavedGame()
		{
			// The first process plays a new game and exits, which saves it. The second Play is a
			// new process on the same folder.
			Play("frames 60\n" + NewGame);

			var screens = Play("frames 60\nscreens\ntap " + Menu + "StartGame\nframes 60\nscreens\n");
			Assert.Contains(Menu + "StartGame/Label  \"Continue\"", screens[1]);
			Assert.DoesNotContain("MainMenu(Clone)", screens[2]);
			Assert.Contains("TopPanel(Clone)/Exp/Level  \"1\"", screens[2]);
		}
	}
}
