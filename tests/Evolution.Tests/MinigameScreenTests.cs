using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Host;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The minigames (J45-J50) from the game's start under the host: the player's typed lines on the location's points.</summary>
	public class MinigameScreenTests : IDisposable
	{
		const string Map = "UI Root/Camera/LocationMap(Clone)/Panel/Map/";
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-minigames-" + Guid.NewGuid().ToString("N"));
		readonly StringWriter _out = new StringWriter();
		readonly GameHost _host;

		/// <summary>A new game (main menu, a name, the location), its server setting on a free port where nothing answers.</summary>
		public MinigameScreenTests()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", _data);
			Environment.SetEnvironmentVariable("EVOLUTION_SERVER", "http://127.0.0.1:" + port + "/");
			_host = new GameHost { Out = _out };
			_host.Start();
			Run("frames 60", "tap UI Root/Camera/MainMenu(Clone)/StartGame", "frames 10", "type UI Root/Camera/UsernameScreen(Clone)/Input Ann",
				"tap UI Root/Camera/UsernameScreen(Clone)/Continue", "frames 30");
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", null);
			Environment.SetEnvironmentVariable("EVOLUTION_SERVER", null);
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		/// <summary>
		/// J50: the laboratory hack on the location's first minigame point. Its start takes the start price; the player draws each
		/// colour's line from head to head (drags of at most four cells; a cell is 96 screen pixels; a line goes on from its last
		/// cell); once every pair is joined the game is won, its screen closes and the point's reward is paid.
		/// </summary>
		[Fact]
		public void TheHackOnTheLocationsMinigamePointIsWonByJoiningEveryPairOfHeads()
		{
			var game = Run("tap " + Map + "Explorer/LocationGamePoint(Clone)/Frame", "frames 20", "screens");
			Assert.Contains("MiniGame(Clone)/StartButton/Label  \"Breaking game start text1\"", game);
			var gold = ModelGame.I.Warehouse.GetTotalCount(ModelGame.I.ServerData.Items[1]);
			Run("tap UI Root/Camera/MiniGame(Clone)/StartButton", "frames 20");

			// the board as the player sees it: where each colour's heads are and the way between them
			var screen = UnityEngine.Object.FindObjectOfType<MiniGameController>();
			var board = (MiniGameGenerator.GeneratedTable)typeof(MiniGameController)
				.GetField("_board", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(screen);
			for (var colour = 0; colour < MiniGameController.ColorsCount; colour++)
			{
				var path = Solution(board, colour);
				for (var from = 0; from < path.Count - 1;)
				{
					var to = from + 1;
					while (to + 1 < path.Count && to - from < 4 && path[to + 1].x - path[to].x == path[from + 1].x - path[from].x
						&& path[to + 1].y - path[to].y == path[from + 1].y - path[from].y) to++;
					Run("drag UI Root/Camera/MiniGame(Clone)/Board/Backs/Cell" + path[from].y + "x" + path[from].x + " "
						+ 96 * (path[to].x - path[from].x) + " " + -96 * (path[to].y - path[from].y));
					from = to;
				}
			}
			var won = Run("frames 300", "screens");
			Assert.DoesNotContain("MiniGame(Clone)", won);
			Assert.DoesNotContain("Explorer/LocationGamePoint(Clone)#3", won);
			Assert.True(ModelGame.I.Warehouse.GetTotalCount(ModelGame.I.ServerData.Items[1]) > gold);
		}

		/// <summary>
		/// J46: pairs on the location's second minigame point. The start takes a disk (the start price), the cards show and hide;
		/// a wrong pair costs one more, a right pair stays open, and once every pair is open the game is won and closes.
		/// </summary>
		[Fact]
		public void PairsOnTheLocationsMinigamePointCostADiskForAWrongPairAndAreWonWhenAllAreOpen()
		{
			const string Grid = "UI Root/Camera/PairGame(Clone)/Grid/";
			Run("tap " + Map + "Explorer/LocationGamePoint(Clone)#2/Frame", "frames 20", "tap UI Root/Camera/PairGame(Clone)/StartButton");
			var shown = Run("frames 150", "screens");
			Assert.Contains("PairGame(Clone)/Disks/Label  \"4\"", shown);
			var pairs = Enumerable.Range(0, 6).Where(i => shown.Contains(Grid + "P" + i + "/A  [button]\n")).ToList();
			Assert.Equal(5, pairs.Count);

			var wrong = Run("tap " + Grid + "P" + pairs[0] + "/A", "tap " + Grid + "P" + pairs[1] + "/A", "frames 10", "screens");
			Assert.Contains("PairGame(Clone)/Disks/Label  \"3\"", wrong);
			foreach (var i in pairs) Run("tap " + Grid + "P" + i + "/A", "tap " + Grid + "P" + i + "/B", "frames 10");
			var won = Run("frames 100", "screens");
			Assert.DoesNotContain("PairGame(Clone)", won);
			Assert.DoesNotContain("Explorer/LocationGamePoint(Clone)#3", won);
		}

		/// <summary>
		/// J49: the location's second search point, not opened yet: its search is paid (an energy) and runs with a squad (its timer and
		/// the hurry button show); the point tapped again shows the extra search progress (fights still to win) and opens for its price.
		/// </summary>
		[Fact]
		public void ASearchIsPaidAndRunsAndAnUnopenedPointOpensForItsPrice()
		{
			const string Search = "UI Root/Camera/SearchWindow(Clone)/CanFind/";
			var window = Run("tap " + Map + "Mobs/search_point_button(Clone)#2", "frames 20", "screens");
			Assert.Contains(Search + "SearchButton/Label  \"Start search\"", window);
			var energy = ModelGame.I.Warehouse.GetTotalCount(ModelGame.I.ServerData.Items[3]);
			var running = Run("tap " + Search + "SearchButton", "frames 10", "screens");
			Assert.Contains(Search + "Timer/Label  \"00:00:0", running);
			Assert.Contains(Search + "SearchButton/Label  \"Search dont wait", running);
			Assert.Equal(energy - 1, ModelGame.I.Warehouse.GetTotalCount(ModelGame.I.ServerData.Items[3]));

			var extra = Run("tap UI Root/Camera/WindowExit(Clone)", "frames 10", "tap " + Map + "Mobs/search_point_button(Clone)#2", "frames 20", "screens");
			Assert.Contains("ExtraSearch(Clone)/Info/Text  \"Extra search condition text: 5", extra);
			var opened = Run("tap UI Root/Camera/ExtraSearch(Clone)/ButtonOpen", "frames 20", "screens");
			Assert.Contains("ExtraSearch(Clone)/Opened/Congrats  sprite (none)\n", opened);
			Assert.Equal(energy - 2, ModelGame.I.Warehouse.GetTotalCount(ModelGame.I.ServerData.Items[3]));
		}

		/// <summary>The cells of a colour's line from one head to the other, as the board was drawn.</summary>
		static List<MiniGameGenerator.Point> Solution(MiniGameGenerator.GeneratedTable board, int colour)
		{
			var ends = new List<MiniGameGenerator.Point>();
			for (var y = 0; y < 7; y++)
				for (var x = 0; x < 7; x++)
					if (board.OnlyHeads[y][x] == colour) ends.Add(new MiniGameGenerator.Point(x, y));
			var back = new Dictionary<string, MiniGameGenerator.Point> { { ends[0].ToString(), null } };
			var queue = new Queue<MiniGameGenerator.Point>(new[] { ends[0] });
			while (queue.Count > 0)
			{
				var p = queue.Dequeue();
				foreach (var d in new[] { new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, 1 }, new[] { 0, -1 } })
				{
					var n = new MiniGameGenerator.Point(p.x + d[0], p.y + d[1]);
					if (n.x < 0 || n.y < 0 || n.x > 6 || n.y > 6 || board.WithLines[n.y][n.x] != colour || back.ContainsKey(n.ToString())) continue;
					back[n.ToString()] = p;
					queue.Enqueue(n);
				}
			}
			var path = new List<MiniGameGenerator.Point>();
			for (var p = ends[1]; p != null; p = back[p.ToString()]) path.Insert(0, p);
			return path;
		}

		/// <summary>Runs the lines; what they printed.</summary>
		string Run(params string[] lines)
		{
			var from = _out.GetStringBuilder().Length;
			foreach (var line in lines) _host.Execute(line);
			return _out.ToString().Substring(from);
		}
	}
}
