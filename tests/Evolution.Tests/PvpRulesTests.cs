using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using Assets.Plugins.GameModel.PVP;
using Evolution.Client;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.StandIn;
using UnityEngine.StandIn;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>PvP and the server link's request queue, against the game-server stand-in on a free port.</summary>
	public class PvpRulesTests
	{
		/// <summary>A new game whose server setting points at a game-server stand-in on a free 127.0.0.1 port, signed in there by its device.</summary>
		static void InConnectedGame(Action<ModelGame, GameServer> body)
		{
			var url = "http://127.0.0.1:" + HostProcess.FreePort() + "/";
			var server = new GameServer(url, GameDataTests.TempDir("pvp")) { Log = x => { } };
			// The static server setting is kept and put back in finally, even when the body fails.
			var pathes = ModelGame.Pathes;
			ModelGame.Pathes = new Assets.Plugins.Pathes(url);
			try
			{
				server.Start();
				BuildingRulesTests.InNewGame((game, builder) =>
				{
					game.NewGameStarted("Ann");
					// At most 20 frames for the farm level to load; the state is set either way.
					for (var i = 0; i < 20 && UnityEngine.Application.loadedLevelName != "farm"; i++) Engine.Step();
					game.State = ModelGame.StateE.Normal; // the main menu's continue (MainMenuController.SwitchScreen)
					// PvP needs both the sign-in and the game client connected before the body
					// runs.
					Until(() => game.AuthServer.State == FriendsWinsServer.StateE.Connected && game.Client.State == GameClient.StateE.Connected);
					body(game, server);
				});
			}
			finally
			{
				ModelGame.Pathes = pathes;
				server.Dispose();
			}
		}

		/// <summary>Frames pass (the server answers on its own threads) until the condition holds.</summary>
		static void Until(Func<bool> done)
		{
			// At most 3000 frames with a 1 ms sleep each; the assert after makes a timeout fail
			// the test instead of hanging it.
			for (var i = 0; i < 3000 && !done(); i++)
			{
				Engine.Step();
				Thread.Sleep(1);
			}
			Assert.True(done());
		}

		/// <summary>
		/// Another player of the stand-in, as their game would sign in (by device) and post its squad: the given game's own
		/// posted data under another name. Returns the new player's uid.
		/// </summary>
		static int OtherPlayer(GameServer server, ModelGame game, string name)
		{
			// The first post signs the device in; the second registers it and answers with the new
			// uid.
			Post(server, "friends/", "{\"auth\": " + Auth(name) + "}");
			var users = JsonNode.Parse(Post(server, "friends/", "{\"action\": \"register\", \"country\": \"DE\", \"auth\": " + Auth(name) + "}"));
			var uid = int.Parse((string)users["users"]["guid"]["uid"]);
			var data = JsonNode.Parse(game.Client.Player.WriteToText());
			data["name"] = name;
			Act(server, name, uid, "set_user_data", ", \"user_data\": " + data.ToJsonString());
			return uid;
		}

		/// <summary>The other player's game asks the PvP server (as ServerInterface posts it).</summary>
		static JsonNode Act(GameServer server, string name, int uid, string query, string content = "")
		{
			// The query is appended after "&act=" in the path, as the game posts it.
			return JsonNode.Parse(Post(server, "pvp/&act=" + query, "{\"uid\": \"" + uid + "\", \"auth\": " + Auth(name) + content + "}"));
		}

		static string Auth(string name)
		{
			return "{\"guid\": {\"device_id\": \"" + name + "\"}}";
		}

		static string Post(GameServer server, string path, string body)
		{
			// The blocking Result keeps the test thread until the server has answered.
			using (var http = new HttpClient())
				return http.PostAsync(server.Url + path, new StringContent(body)).Result.Content.ReadAsStringAsync().Result;
		}

		[Fact]
		public void ARequestIsSentAgainUntilTheServerAnswersGivesUpAfterItsAttemptsAndWaitsNoLongerThanItsQueueTimeout()
		{
			InConnectedGame((game, server) =>
			{
				var link = game.Client.Server;
				// The server is gone before the request, so every attempt fails.
				server.Dispose();
				// 3 attempts and a 600 second queue timeout far above the test's wait, so the
				// request fails by its attempts.
				var lost = link.RequestPost("incomeUrl", ModelPVP.cReqTypeRaiting, null, null, x => { }, 3, 1f, 600f);
				Until(() => lost.State != ServerCommand.StateE.Queued && lost.State != ServerCommand.StateE.Executing);
				Assert.Equal(ServerCommand.StateE.Failed, lost.State);
				Assert.Equal(3, lost.AttemptCount);

				// The server comes back between two attempts: the second gets its answer.
				var retried = link.RequestPost("incomeUrl", ModelPVP.cReqTypeRaiting, null, null, x => { }, 3, 1f, 600f);
				// After the first failed attempt the request is queued again, so the restarted
				// server on the same URL and data gets the second.
				Until(() => retried.AttemptCount == 1 && retried.State == ServerCommand.StateE.Queued);
				using (var again = new GameServer(server.Url, server.DataPath) { Log = x => { } })
				{
					again.Start();
					Until(() => retried.State != ServerCommand.StateE.Queued && retried.State != ServerCommand.StateE.Executing);
					Assert.Equal(ServerCommand.StateE.Successs, retried.State);
					Assert.Equal(2, retried.AttemptCount);
				}

				// Signed out of the server (it is gone): a request is not sent, and fails when its queue timeout is up.
				game.AuthServer.Disconnect();
				Until(() => game.Client.State == GameClient.StateE.Disconnected);
				// A queue timeout of 5 seconds, which ends the wait here.
				var waiting = link.RequestPost("incomeUrl", ModelPVP.cReqTypeRaiting, null, null, x => { }, 3, 1f, 5f);
				// 120 frames leave it queued and never sent while signed out.
				Engine.Steps(120);
				Assert.Equal(ServerCommand.StateE.Queued, waiting.State);
				Until(() => waiting.State != ServerCommand.StateE.Queued);
				Assert.Equal(ServerCommand.StateE.Failed, waiting.State);
				Assert.Equal(0, waiting.AttemptCount);
				// A request that timed out leaves the queue.
				Assert.DoesNotContain(waiting, link.CommandQueue);
			});
		}

		[Fact]
		public void AScanListsTheOtherPlayersAndAnEarlierScanIsPaidForOnlyWhenItsAccelerationPriceIsHeld()
		{
			InConnectedGame((game, server) =>
			{
				var bob = OtherPlayer(server, game, "Bob");
				var pvp = game.Client.PVP;
				// The list comes anew each scan period; a scan before then costs the acceleration price.
				Assert.True(pvp.ScanTimer.TimeLeft > TimeSpan.Zero);
				var price = pvp.GetScanAccelerationPrice();
				var held = game.Warehouse.GetTotalCount(price.Item1);
				// Whatever is held of the price item is taken, so the first early scan cannot be
				// paid.
				if (held > 0) game.Warehouse.QueryTakeResources(Tuple.Create(price.Item1, held)).Take();
				// An unpaid scan fails without loading anything.
				Assert.False(pvp.ScanOpponents());
				Assert.False(pvp.OpponentsLoading);
				game.Warehouse.AddItem(price.Item1, price.Item2);
				Assert.True(pvp.ScanOpponents());
				Until(() => !pvp.OpponentsLoading);
				Assert.Equal(0, game.Warehouse.GetTotalCount(price.Item1));
				var opponent = Assert.Single(pvp.Opponents);
				Assert.Equal(bob, opponent.Id);
				Assert.Equal("Bob", opponent.Nickname);
			});
		}

		[Fact]
		public void ARadarBuysShieldTimeFromTheServerForItsPriceWhichStaysWhenTheServerFails()
		{
			InConnectedGame((game, server) =>
			{
				var radar = (ModelBuildingRadar)game.CurrentLocation.Builder.GetBuilding(BuildingType.Radar);
				// 200 gold to build the radar; 120 seconds of game time finish it.
				game.Warehouse.AddItem(game.ServerData.Items[1], 200);
				Assert.True(radar.StartBuild(null));
				CommandsStreams.Main.OnNext(new IncreaseGameTime(TimeSpan.FromSeconds(120)));
				Assert.True(radar.IsNormal);
				// The radar asks the server its shield time once the internet time is known.
				Until(() => radar.IsCanInteractWithUser);

				var price = radar.ShieldPrice;
				// Without the shield price the purchase fails at once.
				Assert.False(radar.BuyShieldTime(null));
				game.Warehouse.AddItem(price.Item1, price.Item2);
				Assert.True(radar.BuyShieldTime(null));
				Until(() => radar.IsCanInteractWithUser);
				Assert.True(radar.IsShieldEnabled);
				Assert.Equal(0, game.Warehouse.GetTotalCount(price.Item1));
				// The shield time bought is the radar's product time, within a minute either way.
				Assert.InRange(radar.TimeLeft, radar.ProductTime - TimeSpan.FromMinutes(1), radar.ProductTime + TimeSpan.FromMinutes(1));

				// The server is gone: the purchase fails, its price stays in the warehouse and the radar can be asked again.
				server.Dispose();
				// The price is added again so only the failing server can make this purchase fail.
				game.Warehouse.AddItem(price.Item1, price.Item2);
				var left = radar.TimeLeft;
				Assert.True(radar.BuyShieldTime(null));
				Assert.False(radar.IsCanInteractWithUser);
				Until(() => radar.IsCanInteractWithUser);
				Assert.Equal(price.Item2, game.Warehouse.GetTotalCount(price.Item1));
				// The shield time is not extended by the failed purchase.
				Assert.True(radar.TimeLeft <= left);
			});
		}

		[Fact]
		public void ALostDefenceComesInTheFightLogAndIsRevengedOnlyForTheRevengePrice()
		{
			InConnectedGame((game, server) =>
			{
				var pvp = game.Client.PVP;
				// Attacks fly by the airport's helicopter.
				game.Warehouse.AddItem(game.ServerData.Items[1], 200);
				Assert.True(game.CurrentLocation.Builder.GetBuilding(BuildingType.Airport).StartBuild(null));
				CommandsStreams.Main.OnNext(new IncreaseGameTime(TimeSpan.FromSeconds(120)));
				Assert.True(pvp.IsAvailable);
				// Ann's state is posted and the queue emptied before Bob attacks her.
				game.Client.PostState();
				Until(() => game.Client.Server.CommandQueue.Count == 0);
				var bob = OtherPlayer(server, game, "Bob");
				// Bob's game starts and reports a fight against Ann, as it would post them.
				var fight = (int)Act(server, "Bob", bob, "start_fight&opponentId=" + game.AuthServer.UserId)["fight_id"];
				Act(server, "Bob", bob, "fight_result&winner=1&fight_id=" + fight);

				pvp.GetRaiting();
				Until(() => !pvp.RaitingLoading);
				var lost = Assert.Single(pvp.FightLog);
				Assert.Equal(PVPLogRecord.ResultE.Lose, lost.Result);
				Assert.False(lost.Attacker);
				Assert.Equal(bob, lost.UId);
				Assert.Equal("Bob", lost.Nickname);
				Assert.Equal(bob, pvp.WorldRaiting[0].UId);

				var price = game.ServerData.SettingsPvP.RevengePrice[0];
				// Without the revenge price nothing is queued for the server.
				Assert.False(pvp.RevengeOpponent(lost.UId, lost.Id, null));
				Assert.Empty(game.Client.Server.CommandQueue);
				game.Warehouse.AddItem(price.Item, price.Count);
				Assert.True(pvp.RevengeOpponent(lost.UId, lost.Id, null));
				Until(() => game.Client.Server.CommandQueue.Count == 0);
				Assert.Equal(0, game.Warehouse.GetTotalCount(price.Item));
				// The revenge starts the fight after Bob's, so its id is one higher.
				Assert.Equal(fight + 1, pvp.LastFightId);
				Assert.Equal(bob, game.StartBattleData.PVPOpponentUid);
			});
		}

		[Fact]
		public void TheRatingPvpPlacesThePlayersByTheirWinsNamesTheOneAboveAsTheNextOpponentAndLogsTheFights()
		{
			InConnectedGame((game, server) =>
			{
				var forceOut = game.Client.ForceOutPVP;
				game.Client.PostState();
				Until(() => game.Client.Server.CommandQueue.Count == 0);
				var ann = int.Parse(game.AuthServer.UserId);
				var bob = OtherPlayer(server, game, "Bob");
				// pvp_rating=1 marks this as a rating fight.
				var fight = (int)Act(server, "Bob", bob, "start_fight&pvp_rating=1&opponentId=" + ann)["fight_id"];
				Act(server, "Bob", bob, "fight_result&winner=1&pvp_rating=1&fight_id=" + fight);

				forceOut.UpdateRatingEntries();
				Until(() => forceOut.UpdateRatingEntriesState.CurrentValue != UpdateStateE.InProcess);
				Assert.Equal(new[] { bob, ann }, forceOut.RatingEntries.Take(2).Select(x => x.Uid));
				Assert.Equal(1, forceOut.RatingEntries[0].Count);
				// The places below the players are held by the proxy opponent, down to the last place.
				Assert.Equal(game.ServerData.SettingsPvpRating.RatingPvpMaxPlace, forceOut.RatingEntries.Count);
				// Places after the two players hold the proxy opponent, up to RatingPvpMaxPlace
				// entries.
				Assert.False(forceOut.RatingEntries[2].IsRealPlayer);

				forceOut.UpdateNextFightData();
				Until(() => forceOut.UpdateNextFightDataState.CurrentValue != UpdateStateE.InProcess);
				var next = forceOut.EnemyData.CurrentValue;
				// Ann is second, and Bob, one place above her, is her next opponent.
				Assert.Equal(2, next.MyPlace);
				Assert.Equal(bob, next.EnemyUid);
				Assert.Equal(1, next.EnemyPlace);
				Assert.Equal("Bob", next.EnemyName);

				forceOut.UpdateFightsLog();
				Until(() => forceOut.UpdateFightsLogState.CurrentValue != UpdateStateE.InProcess);
				var lost = Assert.Single(forceOut.FightsLog);
				Assert.Equal(PVPLogRecord.ResultE.Lose, lost.Result);
				Assert.False(lost.Attacker);
				Assert.Equal(bob, lost.UId);
			});
		}
	}
}
