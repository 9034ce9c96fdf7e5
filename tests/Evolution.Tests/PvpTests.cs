using System;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using Evolution.GameModel;
using Evolution.StandIn;
using Host;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The PvP window, the attack and the player viewer from the game's start under the host, against the game-server stand-in on a free port.</summary>
	public class PvpTests : IDisposable
	{
		/// <summary>
		/// Each test gets a folder of its own, so saves and server data from other tests never mix
		/// in.
		/// </summary>
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-pvp-" + Guid.NewGuid().ToString("N"));
		readonly StringWriter _out = new StringWriter();
		readonly GameHost _host;
		readonly GameServer _server;
		/// <summary>
		/// Read before the host starts, so Dispose can put back the static ModelGame.Pathes that
		/// every later test in the process shares.
		/// </summary>
		readonly Assets.Plugins.Pathes _pathes = ModelGame.Pathes;

		public PvpTests()
		{
			// The variable is process-wide and set before the host and the server are made;
			// Dispose clears it again.
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", _data);
			_host = new GameHost { Out = _out };
			_server = ProfileTests.StartServer(_data);
		}

		public void Dispose()
		{
			ModelGame.Pathes = _pathes;
			// The fact below disposes the server itself, so by the time this runs GameServer has
			// to accept a second Dispose.
			_server.Dispose();
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", null);
			// A folder that is still held open is left behind rather than failing the test.
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		string Screens()
		{
			// Cleared first, so the returned text holds only this one dump and not earlier output.
			_out.GetStringBuilder().Clear();
			_host.Execute("screens");
			return _out.ToString();
		}

		/// <summary>Bob's game signs in at the friends server, posts its squad (Ann's, renamed) and wins a fight against Ann (a rating fight with "&amp;pvp_rating=1"); returns Bob's uid.</summary>
		string BobBeatsAnn(ModelGame game, string rating)
		{
			// Only the register call's answer below is read for Bob's uid.
			Post("friends/", "Bob", "");
			var bob = (string)Post("friends/", "Bob", ", \"action\": \"register\", \"country\": \"DE\"")["users"]["guid"]["uid"];
			// Bob's defending squad is Ann's own player, written out and renamed, so his row shows
			// "Bob" with her units.
			var squad = JsonNode.Parse(game.Client.Player.WriteToText());
			squad["name"] = "Bob";
			Post("pvp/&act=set_user_data", "Bob", ", \"uid\": \"" + bob + "\", \"user_data\": " + squad.ToJsonString());
			// rating is either "" or "&pvp_rating=1" and goes into both calls, so the fight and
			// its result land in the same rating.
			var fight = (int)Post("pvp/&act=start_fight" + rating + "&opponentId=" + game.AuthServer.UserId, "Bob", ", \"uid\": \"" + bob + "\"")["fight_id"];
			// winner=1 records the fight as Bob's win, which is Ann's lost defence in her fight
			// log.
			Post("pvp/&act=fight_result&winner=1" + rating + "&fight_id=" + fight, "Bob", ", \"uid\": \"" + bob + "\"");
			return bob;
		}

		/// <summary>Another player's game asks the server (signed in by its device), as ServerInterface posts it.</summary>
		JsonNode Post(string path, string name, string body)
		{
			// The body is the auth object, then body, then the closing brace, so body must be
			// empty or start with ", ". With name "Bob" and body "" it sends {"auth": {"guid":
			// {"device_id": "Bob"}}}.
			using (var http = new HttpClient())
				return JsonNode.Parse(http.PostAsync(_server.Url + path, new StringContent("{\"auth\": {\"guid\": {\"device_id\": \"" + name + "\"}}" + body + "}")).Result.Content.ReadAsStringAsync().Result);
		}

		/// <summary>
		/// Once the airport has its helicopter the location's rating button opens the PvP window: Bob, another player of the
		/// server who beat Ann's defence, stands in the rating on the first place, and the fight log holds the lost defence with
		/// its revenge button; once Ann's game has taken its revenge (a won fight against Bob for that one, as the game asks it),
		/// the lost defence's revenge button is off. With the server gone, the window gives the code's connection message.
		/// </summary>
		[Fact]
		public void TheRatingButtonShowsTheServersRatingAndFightLogAndTheConnectionMessageWhenTheServerIsDown()
		{
			ProfileTests.ToLocation(_host);
			var game = ModelGame.I;
			// The loop stops quietly after 300 frames; the posts below need Ann's user id, so a
			// client that never connects fails there.
			for (var i = 0; i < 300 && game.Client.State != Evolution.Client.GameClient.StateE.Connected; i++) _host.Execute("frames 1");
			var bob = BobBeatsAnn(game, "");

			// The airport stands built (as a save restores it), with its helicopter; the panel shows it at the next screen switch.
			Assert.True(game.CurrentLocation.Builder.GetBuilding(BuildingType.Airport, false).SetCurrentLevel(1));
			MapLeftBottomPanelController.I.Invalidate();

			_host.Execute("tap UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Rating");
			// The window fills from the server over several frames. Each pass dumps the screens
			// afresh, at most 300 times.
			for (var i = 0; i < 300 && !Screens().Contains("World/List/Grid/entry0/Nickname  \"Nickname pvp: Bob 1\""); i++) _host.Execute("frames 1");
			var window = Screens();
			Assert.Contains("World/List/Grid/entry0/Nickname  \"Nickname pvp: Bob 1\"", window);
			Assert.Contains("World/UserEntry/Nickname  \"Nickname pvp: Ann 1\"", window);
			Assert.Contains("FightLog/List/Entries/entry0/Nickname  \"Nickname pvp: Bob 1\"", window);
			Assert.Contains("World/List/Grid/entry0/Place  \"1\"", window);
			Assert.Contains("FightLog/List/Entries/entry0/Attack  [button]", window);

			_host.Execute("tap UI Root/Camera/WindowPVP(Clone)/Close");
			// The frames let the window close before the rating button is tapped again.
			_host.Execute("frames 30");
			var ann = ", \"uid\": \"" + game.AuthServer.UserId + "\"";
			// Posted the way Ann's game posts a revenge: rfid ties the fight to the lost defence,
			// whose revenge button must then be off.
			var revenge = (int)Post("pvp/&act=start_fight&opponentId=" + bob + "&rfid=1", "Ann", ann)["fight_id"];
			Post("pvp/&act=fight_result&winner=1&fight_id=" + revenge, "Ann", ann);
			_host.Execute("tap UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Rating");
			// A second fight log entry means the revenge fight has arrived.
			for (var i = 0; i < 300 && !Screens().Contains("FightLog/List/Entries/entry1/"); i++) _host.Execute("frames 1");
			window = Screens();
			Assert.Contains("World/List/Grid/entry0/Nickname  \"Nickname pvp: Ann 1\"", window);
			Assert.Contains("World/List/Grid/entry1/Nickname  \"Nickname pvp: Bob 1\"", window); // the row her own was at, last time
			Assert.Contains("Attack  [button, disabled]", window);

			_host.Execute("tap UI Root/Camera/WindowPVP(Clone)/Close");
			_host.Execute("frames 30");
			Assert.DoesNotContain("WindowPVP(Clone)/", Screens());

			// Stopping the server here is what makes the next request fail.
			_server.Dispose();
			_host.Execute("tap UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Rating");
			// The bound is twice the other waits, because the message only comes once the request
			// has failed.
			for (var i = 0; i < 600 && !Screens().Contains("No connection to the PvP server"); i++) _host.Execute("frames 1");
			Assert.Contains("Modal(Clone)/TextRed  \"No connection to the PvP server\"", Screens());
		}

		/// <summary>
		/// The rating PvP window (as the globe's rating button opens it): Bob, who beat Ann in a rating fight, holds the
		/// first place with its bonus, Ann the next; the rules tab and the fight log with the lost fight.
		/// </summary>
		[Fact]
		public void TheRatingPvpWindowShowsThePlacesTheRulesAndTheFightLog()
		{
			ProfileTests.ToLocation(_host);
			var game = ModelGame.I;
			for (var i = 0; i < 300 && game.Client.State != Evolution.Client.GameClient.StateE.Connected; i++) _host.Execute("frames 1");
			BobBeatsAnn(game, "&pvp_rating=1");

			// Opened straight away, not through the globe, so only the window and the server's
			// data are tested.
			WindowForceOutPVPRating.Show();
			for (var i = 0; i < 300 && !Screens().Contains("Rating/List/Grid/entry0/Nickname"); i++) _host.Execute("frames 1");
			var window = Screens();
			Assert.Contains("Rating/List/Grid/entry0/Nickname  \"Nickname pvp: Bob 1\"", window);
			Assert.Contains("Rating/List/Grid/entry0/Bonus/Label  \"100\"", window);
			Assert.Contains("Rating/List/Grid/entry1/Nickname  \"Nickname pvp: Ann 1\"", window);
			// Second place is shown as the range "2-10", not as a single number.
			Assert.Contains("Rating/List/Grid/entry1/Place  \"2-10\"", window);
			Assert.Contains("Info/Root/Panel/Text  \"Win a fight", window);
			Assert.Contains("FightLog/List/Entries/entry0/Nickname  \"Nickname pvp: Bob 1\"", window);

			_host.Execute("tap UI Root/Camera/WindowForceOutPVP(Clone)/Close");
			_host.Execute("frames 30");
			Assert.DoesNotContain("WindowForceOutPVP(Clone)/", Screens());
		}

		/// <summary>
		/// A game of its own on this test's server (a player of its own there), started anew as name, run on the lines; returns
		/// what each "screens" line printed.
		/// </summary>
		string[] Play(string name, string lines)
		{
			// Each name gets its own save folder under _data. Every "Rex" in the new-game script
			// becomes the name, so Play("Bob", …) types Bob and saves to _data/Bob.
			return HostProcess.Play(Path.Combine(_data, name), BuildingScreensTests.NewGame.Replace("Rex", name) + lines, new Uri(_server.Url).Port);
		}

		/// <summary>The base's window builds the airport (as #15 of its list), which stands with its helicopter after its time.</summary>
		const string Airport = "tap " + Buildings + "BuildingFx(Clone)\nframes 30\ntap " + Buildings + "BuildingFx(Clone)\nframes 30\n"
			+ "tap UI Root/Camera/BuildingBase(Clone)/items/list/grid/BuildingItem(Clone)#15/build\nframes 30\nwait 9\nframes 30\n"
			+ "tap UI Root/Camera/BuildingComplete(Clone)/Close\nframes 30\n";
		/// <summary>
		/// Airport above refers to this constant; C# constants may use ones declared after them.
		/// </summary>
		const string Buildings = "UI Root/Camera/LocationMap(Clone)/Panel/Map/Buildings/";
		const string Window = "UI Root/Camera/WindowPVP(Clone)/";

		/// <summary>
		/// Bob's game has started on the server. Ann builds the airport; on the globe (after the radio call) a drag brings Bob
		/// into the target and a tap attacks him: the fight is fought on the arena and won, the PvP win screen names both with
		/// the loot and valour; Continue leads back to the globe, whose rating button opens the PvP window: Ann's won fight in
		/// the fight log and her win in the world rating, as the server holds them.
		/// </summary>
		[Fact]
		public void AnOpponentOnTheGlobeIsAttackedAndTheWonFightIsInTheRatingAndTheFightLog()
		{
			// Bob's game runs once only so that he exists as a player on the server before Ann's
			// game asks for opponents.
			Play("Bob", "frames 30\n");
			// The asserts read screens[1] to screens[3], the three "screens" lines in order.
			var screens = Play("Ann", Airport + "tap UI Root/Camera/GoalPanel(Clone)/Income\nframes 30\ntap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot\nframes 30\n"
				+ "tap UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Map\nframes 60\nwait 1\nframes 60\ndrag UI Root/Camera/GlobeUI(Clone)/Target/Tap -40 -20\nframes 90\nscreens\n"
				+ "tap UI Root/Camera/GlobeUI(Clone)/Target/Tap\nframes 100\nwait 1\nframes 200\nscreens\n"
				+ "tap UI Root/Camera/BattleWinPVP(Clone)/Data/Continue\nframes 200\nwait 1\nframes 100\ntap UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Rating\nframes 60\nwait 1\nframes 60\n"
				+ "tap " + Window + "Tabs/FightLog\nframes 60\nscreens\n");

			Assert.Contains("GlobeUI(Clone)/OpponentRoot/Title  \"Nickname pvp: Bob 1\"", screens[1]);
			Assert.Contains("BattleWinPVP(Clone)/Data/Player  \"Nickname pvp: Ann 1\"", screens[2]);
			Assert.Contains("BattleWinPVP(Clone)/Data/Opponent  \"Nickname pvp: Bob 1\"", screens[2]);
			// The same +10 valour turns up below as Ann's world rating valour and as the fight
			// log's income.
			Assert.Contains("BattleWinPVP(Clone)/Data/Valour/LootCounter(Clone)/Count  \"+10\"", screens[2]);
			Assert.Contains(Window + "Scroll/Screens/World/List/Grid/entry0/Nickname  \"Nickname pvp: Ann 1\"", screens[3]);
			Assert.Contains(Window + "Scroll/Screens/World/List/Grid/entry0/Valour  \"10\"", screens[3]);
			Assert.Contains(Window + "Scroll/Screens/World/List/Grid/entry0/Place  \"1\"", screens[3]);
			Assert.Contains(Window + "Scroll/Screens/FightLog/List/Entries/entry0/Nickname  \"Nickname pvp: Bob 1\"", screens[3]);
			Assert.Contains(Window + "Scroll/Screens/FightLog/List/Entries/entry0/Attacked  \"Pvplog attacker\"", screens[3]);
			Assert.Contains(Window + "Scroll/Screens/FightLog/List/Entries/entry0/Income  \"+10\"", screens[3]);
		}

		/// <summary>
		/// Bob hires the sergeant at his barracks (his next start posts his squad). Ann's PvP window lists Bob; a tap on his
		/// row loads the viewer of his squad, each unit with its info window; its Close leads back to the PvP window. Cid's row
		/// (a player with no ally) shows him alone, as a player.
		/// </summary>
		[Fact]
		public void ARatingRowShowsThePlayersSquadInTheViewerAndCloseReturnsToThePvpWindow()
		{
			// Bob builds the base's item #2, then trains the sergeant at the barracks (BuildingFx
			// #3).
			Play("Bob", "tap " + Buildings + "BuildingFx(Clone)\nframes 30\ntap " + Buildings + "BuildingFx(Clone)\nframes 30\n"
				+ "tap UI Root/Camera/BuildingBase(Clone)/items/list/grid/BuildingItem(Clone)#2/build\nframes 30\nwait 9\nframes 30\n"
				+ "tap UI Root/Camera/BuildingComplete(Clone)/Close\nframes 30\ntap " + Buildings + "BuildingFx(Clone)#3\nframes 30\n"
				+ "tap UI Root/Camera/BuildingBarraks(Clone)/Training/List/Grid/UnitItem1_2/Train\nframes 30\n");
			// Run, not Play: Bob's existing save is started again rather than a new game, and that
			// start is what posts his squad with the sergeant.
			HostProcess.Run(Path.Combine(_data, "Bob"), "frames 60\ntap UI Root/Camera/MainMenu(Clone)/StartGame\nframes 60\nwait 1\nframes 30\n", new Uri(_server.Url).Port);
			// Cid only starts a game, so he has no ally for the viewer to show.
			Play("Cid", "frames 30\n");
			var screens = Play("Ann", Airport + "tap UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Rating\nframes 60\nwait 1\nframes 60\n"
				+ "tap " + Window + "Scroll/Screens/World/List/Grid/entry0\nframes 60\nwait 1\nframes 120\nscreens\n"
				+ "tap UI Root/Camera/PVPUserInfo(Clone)/Close\nframes 60\nwait 1\nframes 120\nscreens\n"
				+ "tap " + Window + "Scroll/Screens/World/List/Grid/entry1\nframes 60\nwait 1\nframes 120\nscreens\n");

			Assert.Contains("UI Root/UnitInfoWindow(Clone)/Name  \"Bob [1]\"", screens[1]);
			Assert.Contains("UI Root/UnitInfoWindow(Clone)/Description/Line1/Col02  \"20\"", screens[1]); // his field armour's endurance
			Assert.Contains("UI Root/UnitInfoWindow(Clone)/Description/Line2/Col02  \"10\"", screens[1]);
			Assert.Contains("UI Root/UnitInfoWindow(Clone)#2/Name  \"Sergeant\"", screens[1]);
			Assert.Contains("UI Root/UnitInfoWindow(Clone)#2/Description/Line1/Col02  \"80\"", screens[1]);
			Assert.Contains("PVPUserInfo(Clone)/Close  [button]", screens[1]);
			Assert.DoesNotContain("UnitInfoWindow", screens[2]);
			Assert.Contains(Window + "Close  [button]", screens[2]);
			Assert.Contains("UI Root/UnitInfoWindow(Clone)/Name  \"Cid [1]\"", screens[3]);
			// A single unit window for Cid: he has no ally.
			Assert.DoesNotContain("UnitInfoWindow(Clone)#2", screens[3]);
		}

		/// <summary>
		/// From the globe: Bob's game has started. After the radio call Ann's globe brings the rating PvP point into the
		/// target: her place and Bob, the next opponent above her; its Attack fights him and wins (the PvP win screen); the
		/// point's Rating then opens the rating PvP window with Ann on the first place and the fight in its log.
		/// </summary>
		[Fact]
		public void TheGlobesRatingPvpPointFightsTheNextOpponentAndOpensTheRatingWithTheFight()
		{
			Play("Bob", "frames 30\n");
			// The same drag is used again after the win, because returning from the battle leaves
			// the point out of the target.
			const string Point = "drag UI Root/Camera/GlobeUI(Clone)/Target/Tap 20 -20\nframes 90\nwait 1\nframes 30\n";
			var screens = Play("Ann", "tap UI Root/Camera/GoalPanel(Clone)/Income\nframes 30\ntap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot\nframes 30\n"
				+ "tap UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Map\nframes 60\nwait 1\nframes 60\n" + Point + "screens\n"
				+ "tap UI Root/Camera/GlobeUI(Clone)/ForceOutPVP/Attack\nframes 100\nwait 1\nframes 200\nscreens\n"
				+ "tap UI Root/Camera/BattleWinPVP(Clone)/Data/Continue\nframes 200\nwait 1\nframes 100\n" + Point
				+ "tap UI Root/Camera/GlobeUI(Clone)/ForceOutPVP/Rating\nframes 60\nwait 1\nframes 60\ntap UI Root/Camera/WindowForceOutPVP(Clone)/Tabs/FightLog\nframes 60\nscreens\n");

			// Place 2, with Bob above her; after the win the rating window puts Ann first.
			Assert.Contains("GlobeUI(Clone)/ForceOutPVP/Place  \"2\"", screens[1]);
			Assert.Contains("GlobeUI(Clone)/ForceOutPVP/Next  \"Bob [1]\"", screens[1]);
			Assert.Contains("BattleWinPVP(Clone)/Data/Opponent  \"Nickname pvp: Bob 1\"", screens[2]);
			Assert.Contains("WindowForceOutPVP(Clone)/Scroll/Screens/Rating/List/Grid/entry0/Nickname  \"Nickname pvp: Ann 1\"", screens[3]);
			Assert.Contains("WindowForceOutPVP(Clone)/Scroll/Screens/FightLog/List/Entries/entry0/Nickname  \"Nickname pvp: Bob 1\"", screens[3]);
		}
	}
}
