using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Evolution.StandIn;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>
	/// The common screens (the credits among them) and the start's data and server link
	/// as the player has them: the host in a process of its own (as StartTests runs it), a new game, typed taps.
	/// </summary>
	public class UiCommonTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets a directory of its own.
		/// </summary>
		readonly string _data = GameDataTests.TempDir("ui");
		const string Menu = "UI Root/Camera/GameMenu(Clone)/Panel/Grid/";
		const string Options = "UI Root/Camera/OptionsMenu(Clone)/Entries/Grid/";
		/// <summary>
		/// Base is tapped twice in a row by the admin test. Each tap is followed by 30 frames.
		/// </summary>
		const string Base = "tap UI Root/Camera/LocationMap(Clone)/Panel/Map/Buildings/BuildingFx(Clone)\nframes 30\n";
		const string StartGame = "tap UI Root/Camera/MainMenu(Clone)/StartGame\n";
		const string Named = "frames 30\ntype UI Root/Camera/UsernameScreen(Clone)/Input Ann\ntap UI Root/Camera/UsernameScreen(Clone)/Continue\nframes 30\n"
			+ "tap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot\nframes 30\ntap UI Root/Camera/DialogBubbleRight(Clone)/BgRoot\nframes 30\n";
		const string Location = StartGame + Named;
		const string GameMenu = "tap UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Menu\nframes 10\n";
		/// <summary>
		/// The first 60 frames give the main menu time to appear before StartGame is tapped.
		/// </summary>
		const string NewGame = "frames 60\n" + Location + GameMenu;

		public void Dispose()
		{
			// Only an IOException is swallowed. A directory that cannot be removed is left behind
			// instead of failing the test.
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		/// <summary>Runs the game on the lines (with a stand-in of its own unless one listens at the port); returns its output split at each "screens".</summary>
		string[] Play(string lines, int port = 0)
		{
			return HostProcess.Play(_data, lines, port);
		}


		/// <summary>
		/// At the start the content database takes the newer items table that the server serves; the new game
		/// registers and logs in at the friends server and posts the player to the PvP server, whose answer comes back.
		/// </summary>
		[Fact]
		public void TheStartTakesTheServersNewerDataAndANewGameSignsInThere()
		{
			var port = HostProcess.FreePort();
			var copy = GameDataTests.ServerCopyWithNewerItems();
			// The copy gets an English config and an "en" folder that both come from the Russian
			// data.
			File.Copy(Path.Combine(copy, "config_ru.json.txt"), Path.Combine(copy, "config_en.json.txt"));
			Directory.CreateSymbolicLink(Path.Combine(copy, "en"), Path.Combine(copy, "ru"));
			using (var server = new GameServer("http://127.0.0.1:" + port + "/", copy) { Log = x => { } })
			{
				server.Start();
				// The lines contain no "screens", so the whole run's output is the first and only
				// piece.
				var output = Play(NewGame + "frames 60\n", port)[0];
				Assert.Contains("NeedDownload shr/je/items.json", output);
				Assert.Contains("CreateContentFromInternet success", output);
				Assert.Contains("\"action\" : \"login\",  \"uid\" : \"1\"", output);
				Assert.Contains("requestType=set_user_data response={\"status\":1", output);
			}
		}

		/// <summary>
		/// The location's menu, then its settings: the sound volume dragged down is kept for the next start; a
		/// promo code that the server knows (its setting: WELCOME pays bonus 5, 40 gold) pays its bonus once; sent again, the
		/// server's "used" comes back as the code's message box, which its button closes; restart, confirmed in its message
		/// box, starts the game over at the main menu with a new game.
		/// </summary>
		[Fact]
		public void OptionsKeepTheVolumeAndAPromoCodeGetsTheServersAnswer()
		{
			const string Code = "tap " + Options + "PromoCode\nframes 5\ntype UI Root/Camera/PromoCodePopup(Clone)/Code WELCOME\n"
				+ "tap UI Root/Camera/PromoCodePopup(Clone)/Send\nframes 90\nscreens\n";
			var port = HostProcess.FreePort();
			string[] screens;
			using (var server = new GameServer("http://127.0.0.1:" + port + "/", Path.Combine(UnityEngine.Resources.Root, "ServerData")) { Log = x => { } })
			{
				server.Players.PromoCodes = "WELCOME=5";
				server.Start();
				// Code is sent twice. screens[1] follows the first send, screens[2] the second,
				// and screens[3] follows closing the box.
				screens = Play(NewGame + "tap " + Menu + "Settings\nframes 10\ndrag " + Options + "Sound/Bar/Thumb -20 0\n"
					+ Code + Code + "tap UI Root/Camera/Modal(Clone)/Button1\nframes 5\nscreens\n", port);
			}
			Assert.Contains("Money/Gold/Count  \"40\"", screens[1]);
			Assert.DoesNotContain("Modal(Clone)", screens[1]);
			Assert.Contains("Modal(Clone)/Text  \"Promo code error used promo code\"", screens[2]);
			// Gold is still 40 after the second send, so the bonus was paid only once.
			Assert.Contains("Money/Gold/Count  \"40\"", screens[2]);
			Assert.DoesNotContain("Modal(Clone)", screens[3]);
			Assert.Contains("Sound/Bar  scroll 0.59", screens[3]);

			// No port is given, and the run uses the same _data as the first run. The volume
			// asserted below can therefore only come from what the first run saved. No name is
			// typed this time.
			var again = Play("frames 60\ntap UI Root/Camera/MainMenu(Clone)/StartGame\nframes 30\ntap UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Menu\nframes 10\n"
				+ "tap " + Menu + "Settings\nframes 10\nscreens\ntap " + Options + "Restart\nframes 5\nscreens\n"
				+ "tap UI Root/Camera/Modal(Clone)/Button2\nframes 120\nscreens\n");
			// again[1] is the settings screen, again[2] follows the Restart tap, and again[3]
			// follows confirming with Button2 and waiting 120 frames.
			Assert.Contains("Sound/Bar  scroll 0.59", again[1]);
			Assert.Contains("Modal(Clone)/Text  \"Restart game confirm\"", again[2]);
			Assert.Contains("[scene] loaded killemall", again[2]);
			Assert.Contains("MainMenu(Clone)/StartGame/Label  \"New game\"", again[3]);
		}

		/// <summary>
		/// The game menu's FAQ shows the questions of the data and closes back to the menu; the options'
		/// developers show the credits; not signed in, the options have no cloud button and their old-save restore gets the
		/// device's "not signed in" (no window); the top panel's energy opens the restore window (health full: its buttons are off).
		/// </summary>
		[Fact]
		public void TheMenuShowsTheFaqAndTheCreditsAndTheEnergyItsRestoreWindow()
		{
			var screens = Play(NewGame + "tap " + Menu + "FAQ\nframes 10\nscreens\ntap UI Root/Camera/FAQ(Clone)/Close\nframes 10\n"
				+ "tap " + Menu + "Settings\nframes 10\ntap " + Options + "Developers\nframes 10\nscreens\n"
				+ "tap UI Root/Camera/Developers(Clone)/Close\nframes 10\ntap " + Options + "Drive\nframes 30\nscreens\n"
				+ "tap UI Root/Camera/TopPanel(Clone)/Energy\nframes 10\nscreens\n");
			Assert.Contains("FAQ(Clone)/Root/Panel/Text  \"How do I get gold?", screens[1]);
			Assert.Contains("Developers(Clone)/Root/Panel/Text  \"Game design\\nThe Evolution team", screens[2]);
			Assert.Contains("GoogleDrive Query save: not signed in to Google", screens[2]);
			Assert.Contains("UI Root/Camera/OptionsMenu(Clone)", screens[3]);
			Assert.DoesNotContain("Entries/Grid/Cloud", screens[3]);
			Assert.Contains("EnergyRestore(Clone)/Count  \"120/120\"", screens[4]); // the commander's 100 and his field armour's 20
			Assert.Contains("EnergyRestore(Clone)/FullRestore  [button, disabled]", screens[4]);
		}

		/// <summary>
		/// An admin (the server's user flags 0x10) sees the frame counter and the game menu's console, where a
		/// command that no one registered gets "unknown command"; the main menu's and the location's music play, the computer's
		/// voice tells of the new mission, the base's window plays its building sound and its collected resource a coin's.
		/// </summary>
		[Fact]
		public void AnAdminOpensTheConsoleAndTheGameSoundsItsEvents()
		{
			var port = HostProcess.FreePort();
			using (var server = new GameServer("http://127.0.0.1:" + port + "/", Path.Combine(UnityEngine.Resources.Root, "ServerData")) { Log = x => { } })
			{
				// "16" is the flags value 0x10 that makes the player an admin.
				server.Players.Flags = "16";
				server.Start();
				// Nothing is split off before the console, so every audio line from the start
				// through the base's window lands in screens[0].
				var screens = Play("frames 60\n" + Location + Base + Base + "tap UI Root/Camera/BuildingBase(Clone)/Close\nframes 10\n" + GameMenu
					+ "tap " + Menu + "Console\nframes 10\ntype UI Root/Camera/DebugConsole(Clone)/Input help\nframes 5\nscreens\n", port);
				Assert.Contains("[audio] Sound plays mainmenu", screens[0]);
				Assert.Contains("[audio] Sound plays gameplay", screens[0]);
				Assert.Contains("[audio] Sound plays computer_mission", screens[0]);
				Assert.Contains("[audio] plays Coin", screens[0]);
				Assert.Contains("[audio] Sound plays buildingsound_reactor", screens[0]);
				Assert.Contains("FpsCounter  \"30.0 min", screens[1]);
				Assert.Contains("DebugConsole(Clone)/Lines/Text  \"> help\\nunknown command: help\"", screens[1]);
			}
		}

		/// <summary>
		/// Not signed in, the main menu shows the Google+ sign-in instead of the cloud storage and stays so when it
		/// is tapped; a new game's start shows the wait screen, a battle's load the scene loader with a hint, until the battle
		/// starts; in the battle, the camera post-processes its frames and the units cast their shadows (the shadow camera
		/// renders) on the renderer stand-in without an error.
		/// </summary>
		[Fact]
		public void TheMainMenuAsksForTheSignInTheLoadsShowTheirScreensAndABattleRendersItsEffects()
		{
			const string group = "UI Root/Camera/LocationMap(Clone)/Panel/Map/Mobs/_1_0/";
			// "frames 8" is kept short so that screens[2] catches the wait screen before it
			// closes. "frames 3" after the battle tap does the same for the scene loader in
			// screens[3]. "tree" comes after the last "screens", so its component lists land in
			// screens[4].
			var screens = Play("frames 60\ntap UI Root/Camera/MainMenu(Clone)/StorageDisable/GooglePlus\nframes 10\nscreens\n" + StartGame + "frames 8\nscreens\n" + Named
				+ "tap " + group + "CrossHairRoot/CrossHair\nframes 30\ntap " + group + "CrossHairFrameRoot/CrossHairFrame\nframes 3\nscreens\nframes 200\nscreens\ntree\n");
			Assert.Contains("MainMenu(Clone)/StorageDisable/GooglePlus  [button]", screens[1]);
			Assert.DoesNotContain("MainMenu(Clone)/StorageEnable", screens[1]);
			Assert.Contains("UI Root/Camera/WaitScreen/Text  \"Profile waiting message\"", screens[2]);
			Assert.DoesNotContain("UI Root/Camera/WaitScreen", screens[3]);
			Assert.Contains("UI Root/Camera/SceneLoader/Hint  \"", screens[3]);
			Assert.DoesNotContain("UI Root/Camera/SceneLoader/Hint", screens[4]);
			Assert.Contains("Camera [Camera, PostProcessor, PostProcessorFinalBlit]", screens[4]);
			Assert.Contains("UnitView(Clone) [PlayMakerFSM, UnitView, Animation, UnitAnimationController, ShadowCaster]", screens[4]);
			Assert.Contains("ShadowCamera [Camera, ShadowCameraHelper]", screens[4]);
			// The check covers every piece, so an exception thrown at any step fails the test.
			Assert.DoesNotContain("Exception", string.Join("", screens));
		}

		/// <summary>
		/// The back key (GUIController.ProcessBack) leaves the quest list for the location, and on the location asks
		/// whether to leave the game; "No" closes the box.
		/// </summary>
		[Fact]
		public void TheBackKeyGoesBackAndOnTheLocationAsksToLeave()
		{
			// screens[1] follows the first Escape, screens[2] the second, and screens[3] the "No"
			// button (Button1).
			var screens = Play("frames 60\n" + Location + "tap UI Root/Camera/RightMenu(Clone)/Grid/Tasks\nframes 30\nkey Escape\nframes 30\nscreens\n"
				+ "key Escape\nframes 30\nscreens\ntap UI Root/Camera/Modal(Clone)/Button1\nframes 10\nscreens\n");
			Assert.DoesNotContain("QuestList(Clone)", screens[1]);
			Assert.DoesNotContain("Modal(Clone)", screens[1]);
			Assert.Contains("Modal(Clone)/Text  \"Leave the game?\"", screens[2]);
			Assert.DoesNotContain("Modal(Clone)", screens[3]);
		}
	}
}
