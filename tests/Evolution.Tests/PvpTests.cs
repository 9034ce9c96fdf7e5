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
	/// <summary>The PvP window (J37) from the game's start under the host, against the game-server stand-in on a free port.</summary>
	public class PvpTests : IDisposable
	{
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-pvp-" + Guid.NewGuid().ToString("N"));
		readonly StringWriter _out = new StringWriter();
		readonly GameHost _host;
		readonly GameServer _server;
		readonly Assets.Plugins.Pathes _pathes = ModelGame.Pathes;

		public PvpTests()
		{
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", _data);
			_host = new GameHost { Out = _out };
			_server = ProfileTests.StartServer(_data);
		}

		public void Dispose()
		{
			ModelGame.Pathes = _pathes;
			_server.Dispose();
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", null);
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		string Screens()
		{
			_out.GetStringBuilder().Clear();
			_host.Execute("screens");
			return _out.ToString();
		}

		/// <summary>Another player's game asks the server (signed in by its device), as ServerInterface posts it.</summary>
		JsonNode Post(string path, string name, string body)
		{
			using (var http = new HttpClient())
				return JsonNode.Parse(http.PostAsync(_server.Url + path, new StringContent("{\"auth\": {\"guid\": {\"device_id\": \"" + name + "\"}}" + body + "}")).Result.Content.ReadAsStringAsync().Result);
		}

		/// <summary>
		/// Once the airport has its helicopter the location's rating button opens the PvP window: Bob, another player of the
		/// server who beat Ann's defence, stands in the rating, and the fight log holds the lost defence with its revenge
		/// button. With the server gone, the window gives the code's connection message.
		/// </summary>
		[Fact]
		public void TheRatingButtonShowsTheServersRatingAndFightLogAndTheConnectionMessageWhenTheServerIsDown()
		{
			ProfileTests.ToLocation(_host);
			var game = ModelGame.I;
			for (var i = 0; i < 300 && game.Client.State != Evolution.Client.GameClient.StateE.Connected; i++) _host.Execute("frames 1");
			// Bob's game signs in, posts its squad and wins a fight against Ann.
			Post("friends/", "Bob", "");
			var bob = (string)Post("friends/", "Bob", ", \"action\": \"register\", \"country\": \"DE\"")["users"]["guid"]["uid"];
			var squad = JsonNode.Parse(game.Client.Player.WriteToText());
			squad["name"] = "Bob";
			Post("pvp/&act=set_user_data", "Bob", ", \"uid\": \"" + bob + "\", \"user_data\": " + squad.ToJsonString());
			var fight = (int)Post("pvp/&act=start_fight&opponentId=" + game.AuthServer.UserId, "Bob", ", \"uid\": \"" + bob + "\"")["fight_id"];
			Post("pvp/&act=fight_result&winner=1&fight_id=" + fight, "Bob", ", \"uid\": \"" + bob + "\"");

			// The airport stands built (as a save restores it), with its helicopter; the panel shows it at the next screen switch.
			Assert.True(game.CurrentLocation.Builder.GetBuilding(BuildingType.Airport, false).SetCurrentLevel(1));
			MapLeftBottomPanelController.I.Invalidate();

			_host.Execute("tap UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Rating");
			for (var i = 0; i < 300 && !Screens().Contains("World/List/Grid/entry0/Nickname  \"Nickname pvp: Bob 1\""); i++) _host.Execute("frames 1");
			var window = Screens();
			Assert.Contains("World/List/Grid/entry0/Nickname  \"Nickname pvp: Bob 1\"", window);
			Assert.Contains("World/UserEntry/Nickname  \"Nickname pvp: Ann 1\"", window);
			Assert.Contains("FightLog/List/Entries/entry0/Nickname  \"Nickname pvp: Bob 1\"", window);
			Assert.Contains("FightLog/List/Entries/entry0/Attack  [button]", window);

			_host.Execute("tap UI Root/Camera/WindowPVP(Clone)/Close");
			_host.Execute("frames 30");
			Assert.DoesNotContain("WindowPVP(Clone)/", Screens());

			_server.Dispose();
			_host.Execute("tap UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Rating");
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
			Post("friends/", "Bob", "");
			var bob = (string)Post("friends/", "Bob", ", \"action\": \"register\", \"country\": \"DE\"")["users"]["guid"]["uid"];
			var squad = JsonNode.Parse(game.Client.Player.WriteToText());
			squad["name"] = "Bob";
			Post("pvp/&act=set_user_data", "Bob", ", \"uid\": \"" + bob + "\", \"user_data\": " + squad.ToJsonString());
			var fight = (int)Post("pvp/&act=start_fight&pvp_rating=1&opponentId=" + game.AuthServer.UserId, "Bob", ", \"uid\": \"" + bob + "\"")["fight_id"];
			Post("pvp/&act=fight_result&winner=1&pvp_rating=1&fight_id=" + fight, "Bob", ", \"uid\": \"" + bob + "\"");

			WindowForceOutPVPRating.Show();
			for (var i = 0; i < 300 && !Screens().Contains("Rating/List/Grid/entry0/Nickname"); i++) _host.Execute("frames 1");
			var window = Screens();
			Assert.Contains("Rating/List/Grid/entry0/Nickname  \"Nickname pvp: Bob 1\"", window);
			Assert.Contains("Rating/List/Grid/entry0/Bonus/Label  \"100\"", window);
			Assert.Contains("Rating/List/Grid/entry1/Nickname  \"Nickname pvp: Ann 1\"", window);
			Assert.Contains("Rating/List/Grid/entry1/Place  \"2-10\"", window);
			Assert.Contains("Info/Root/Panel/Text  \"Win a fight", window);
			Assert.Contains("FightLog/List/Entries/entry0/Nickname  \"Nickname pvp: Bob 1\"", window);

			_host.Execute("tap UI Root/Camera/WindowForceOutPVP(Clone)/Close");
			_host.Execute("frames 30");
			Assert.DoesNotContain("WindowForceOutPVP(Clone)/", Screens());
		}
	}
}
