using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Assets.Plugins.Common;
using Evolution.GameModel;
using Evolution.StandIn;
using Host;
using UnityEngine.StandIn.Device;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The profile, its rank list, the level-up boxes and the Facebook login box, from the game's start under the host.</summary>
	public class ProfileTests : IDisposable
	{
		/// <summary>
		/// A fresh directory per test keeps the server data of tests apart.
		/// </summary>
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-profile-" + Guid.NewGuid().ToString("N"));
		readonly StringWriter _out = new StringWriter();
		readonly GameHost _host;
		readonly GameServer _server;
		/// <summary>
		/// The static server setting is kept here because StartServer replaces it; Dispose puts it
		/// back.
		/// </summary>
		readonly Assets.Plugins.Pathes _pathes = ModelGame.Pathes;

		public ProfileTests()
		{
			// Environment variables outlive the test, so Dispose clears it again.
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", _data);
			_host = new GameHost { Out = _out };
			_server = StartServer(_data);
		}

		public void Dispose()
		{
			ModelGame.Pathes = _pathes;
			_server.Dispose();
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", null);
			// A failed or missing delete raises an IOException, which is ignored so Dispose still
			// ends.
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		/// <summary>The game-server stand-in on a free 127.0.0.1 port, the game's server setting pointing at it.</summary>
		internal static GameServer StartServer(string data)
		{
			var url = "http://127.0.0.1:" + HostProcess.FreePort() + "/";
			var server = new GameServer(url, Path.Combine(data, "server")) { Log = x => { } };
			server.Start();
			// The setting points at the server only once it is started.
			ModelGame.Pathes = new Assets.Plugins.Pathes(url);
			return server;
		}

		/// <summary>The main menu's new game, a name, and the location with its first dialog and tutorial hint done.</summary>
		internal static void ToLocation(GameHost host)
		{
			host.Start();
			// The input lock is static and may be left set by an earlier start or test.
			UICamera.ResetInputLock();
			// The frames between the taps let each screen open before the next tap finds it.
			foreach (var line in new[] { "frames 60", "tap UI Root/Camera/MainMenu(Clone)/StartGame", "frames 30",
				"type UI Root/Camera/UsernameScreen(Clone)/Input Ann", "tap UI Root/Camera/UsernameScreen(Clone)/Continue", "frames 60",
				// The first dialog, and its tutorial hint passed by the quest button.
				"tap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot", "frames 30", "tap UI Root/Camera/DialogBubbleRight(Clone)/BgRoot", "frames 30",
				"tap UI Root/Camera/RightMenu(Clone)/Grid/Tasks", "frames 30", "tap UI Root/Camera/QuestList(Clone)/Back", "frames 30" })
				host.Execute(line);
		}

		string Screens()
		{
			// The output is cleared first, so the text returned is this one listing only.
			_out.GetStringBuilder().Clear();
			_host.Execute("screens");
			return _out.ToString();
		}

		/// <summary>
		/// The pairs game won on the location's second minigame point brings the experience of a level (its drop): the new
		/// level's box, then the box of the item it opens; the location's profile button then shows (the level's profile news),
		/// opens the profile with the player's rank and stats, whose rank opens the rank list; back returns to the profile and
		/// to the location.
		/// </summary>
		[Fact]
		public void ALevelUpShowsItsBoxesAndTheProfileButtonOpensTheProfileAndItsRankList()
		{
			ToLocation(_host);
			// Before the level up the location has no profile button.
			Assert.DoesNotContain("Buttons/Profile", Screens());

			const string Grid = "UI Root/Camera/PairGame(Clone)/Grid/";
			foreach (var line in new[] { "tap UI Root/Camera/LocationMap(Clone)/Panel/Map/Explorer/LocationGamePoint(Clone)#2/Frame", "frames 20",
				"tap UI Root/Camera/PairGame(Clone)/StartButton", "frames 150" })
				_host.Execute(line);
			var shown = Screens();
			// Six pairs P0 to P5: each pair still listed as a button is tapped A then B.
			foreach (var i in System.Linq.Enumerable.Range(0, 6))
				if (shown.Contains(Grid + "P" + i + "/A  [button]\n"))
					foreach (var line in new[] { "tap " + Grid + "P" + i + "/A", "tap " + Grid + "P" + i + "/B", "frames 10" })
						_host.Execute(line);
			// The frames let the won game give its experience and open the new level's box.
			_host.Execute("frames 150");
			Assert.Contains("NewLevelScreenModal(Clone)/Level  \"2\"", Screens());
			_host.Execute("tap UI Root/Camera/NewLevelScreenModal(Clone)/Ok");
			_host.Execute("frames 30");
			Assert.Contains("NewLevelItemModal(Clone)/Title  \"Assault rifle\"", Screens());
			_host.Execute("tap UI Root/Camera/NewLevelItemModal(Clone)/Ok");
			_host.Execute("frames 30");

			_host.Execute("tap UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Profile");
			_host.Execute("frames 30");
			var profile = Screens();
			Assert.Contains("Summary/Rank/Title  \"Private\"", profile);
			Assert.Contains("Stats/Health/Counter  \"120\"", profile); // his 100 and the field armour's endurance 20
			Assert.Contains("Stats/Damage/Counter  \"10\"", profile);
			ModelGame.I.Player.AddValour(25); // half of the Corporal's 50, as kills in battle add it: the rank bar fills half
			var bar = UnityEngine.Object.FindObjectOfType<RankProgressBar>();
			// The bar's width is compared to three decimals, half of the background's.
			Assert.Equal(bar.Bg.transform.localScale.x / 2, bar.Fg.transform.localScale.x, 3);

			_host.Execute("tap UI Root/Camera/Profile(Clone)/Scroll/Screens/Summary/Rank");
			_host.Execute("frames 30");
			var ranks = Screens();
			Assert.Contains("Grid/RankItem(Clone)#2/Title  \"Corporal\"", ranks);
			Assert.Contains("RankValour(Clone)/Label  \"50\"", ranks);

			_host.Execute("tap UI Root/Camera/RankList(Clone)/Back");
			_host.Execute("frames 30");
			_host.Execute("tap UI Root/Camera/Profile(Clone)/Back");
			_host.Execute("frames 30");
			var back = Screens();
			Assert.DoesNotContain("Profile(Clone)/", back);
			Assert.Contains("MapLeftBottomPanel(Clone)/Buttons/Profile", back);
		}

		/// <summary>
		/// The embassy, built from the base's window (its time passes on the clock), asks at its tap on the location for the
		/// Facebook login first: the box offers the login reward; a tap asks the device's sign-in, which is not signed in, so
		/// the box stays. The windows of a signed-in player open when the device's answers come, here handed to the
		/// game by the test as a signed-in device sends them: the Facebook sign-in opens the embassy (its friend requests still
		/// get the stand-in's "not connected"); the Google+ sign-in lets the cloud look for saves, and its save of a level 5
		/// commander opens the cloud window; the main menu then offers the cloud storage, whose window shows the linked account.
		/// </summary>
		[Fact]
		public void TheEmbassyAsksForTheFacebookLoginAndTheSignedInWindowsOpenOnTheDevicesAnswer()
		{
			ToLocation(_host);
			const string Buildings = "tap UI Root/Camera/LocationMap(Clone)/Panel/Map/Buildings/BuildingFx(Clone)";
			foreach (var line in new[] { Buildings, "frames 30", Buildings, "frames 30",
				"tap UI Root/Camera/BuildingBase(Clone)/items/list/grid/BuildingItem(Clone)#16/build", "frames 30" })
				_host.Execute(line);
			// The build time passes on the real clock, so the test waits for it.
			System.Threading.Thread.Sleep(9000); // the embassy's build time
			foreach (var line in new[] { "frames 30", "tap UI Root/Camera/BuildingComplete(Clone)/Close", "frames 30", Buildings + "#17", "frames 30" })
				_host.Execute(line);
			Assert.Contains("FacebookLogin(Clone)/Continue/Label  \"Embassy login: 10\"", Screens());

			_host.Execute("tap UI Root/Camera/FacebookLogin(Clone)/Continue");
			_host.Execute("frames 30");
			// The box is still listed after the tap, as the device is not signed in.
			Assert.Contains("FacebookLogin(Clone)/Continue/Label", Screens());
			Assert.False(ModelGame.I.Facebook.Logged.CurrentValue);

			// The device signs in (as a signed-in device answers the sign-in, then the user id): the box opens the embassy.
			UnityPlayer.UnitySendMessage("__ioscallbacks", "IOSCallNetworkAuthorization", "{\"socialId\":\"Facebook\",\"data\":true}");
			// The sign-in is answered first and the user id two frames later, in a signed-in
			// device's order.
			_host.Execute("frames 2");
			UnityPlayer.UnitySendMessage("__ioscallbacks", "IOSCallNetworkUserId", "{\"socialId\":\"Facebook\",\"data\":\"100001\"}");
			_host.Execute("frames 60");
			var embassy = Screens();
			Assert.DoesNotContain("FacebookLogin(Clone)/", embassy);
			Assert.Contains("UI Root/Camera/BuildingEmbassy(Clone)/Loader", embassy);
			Assert.Contains("Modal(Clone)/Text  \"Your friends could not be loaded\"", embassy); // the device's friend requests: not connected
			foreach (var line in new[] { "tap UI Root/Camera/Modal(Clone)/Button1", "frames 30", "tap UI Root/Camera/WindowExit(Clone)", "frames 30" })
				_host.Execute(line);

			// Google+: the cloud lists its saves (the device answers the keys), then reads the newest (its bytes, as saved).
			UnityPlayer.UnitySendMessage("__ioscallbacks", "IOSCallSocialAuthorizationStatusChanged", "gplus=2");
			_host.Execute("frames 5");
			UnityPlayer.UnitySendMessage("__ioscallbacks", "IcloudCallback", "{\"keys\":[\"save_5\"]}");
			_host.Execute("frames 5");
			var save = "{\"game\": {\"date\": \"2026-01-02 03:04:05\", \"player\": {\"level\": 5, \"userName\": \"Zed\"}}}".GetBytes();
			save.Apply();
			// The save is handed back as Base64 in the callback's data field.
			UnityPlayer.UnitySendMessage("__ioscallbacks", "IcloudCallback", "{\"data\":\"" + Convert.ToBase64String(save) + "\"}");
			_host.Execute("frames 30");
			var cloud = Screens();
			Assert.Contains("iCloudWindow(Clone)/Cloud/Name  \"Zed\"", cloud);
			// The match stops after "5 " so the date text that follows is not fixed.
			Assert.Contains("iCloudWindow(Clone)/Cloud/Date  \"Level save date label: 5 ", cloud);
			Assert.Contains("iCloudWindow(Clone)/Device/Name  \"Ann\"", cloud);

			foreach (var line in new[] { "tap UI Root/Camera/iCloudWindow(Clone)/Device", "frames 30", "tap UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Menu", "frames 10",
				"tap UI Root/Camera/GameMenu(Clone)/Panel/Grid/Settings", "frames 10", "tap UI Root/Camera/OptionsMenu(Clone)/Entries/Grid/MainMenu", "frames 60",
				"tap UI Root/Camera/MainMenu(Clone)/StorageEnable/MailStorage", "frames 30" })
				_host.Execute(line);
			var storage = Screens();
			// The Google+ sign-in made earlier shows here as a sign-out entry.
			Assert.Contains("StorageWindow(Clone)/Grid/GooglePlus/SignOut  \"GooglePlus: sign out\"", storage);
			Assert.Contains("StorageWindow(Clone)/Grid/Facebook/SignIn", storage);
			Assert.Contains("StorageWindow(Clone)/Load  [button]", storage);
		}
	}
}
