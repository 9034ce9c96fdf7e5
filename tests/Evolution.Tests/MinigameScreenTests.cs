using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>
	/// The minigames as the player reaches them: the host (the built Host.dll) in a process of its own, a new game
	/// (main menu, a name, the location) with a fresh save folder and the server stand-in on a free port, then typed lines
	/// on the location's minigame and search points, each answered before the next is typed.
	/// </summary>
	public class MinigameScreenTests : IDisposable
	{
		const string Map = "UI Root/Camera/LocationMap(Clone)/Panel/Map/";
		/// <summary>
		/// A save folder of its own for each test instance, deleted in Dispose.
		/// </summary>
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-minigames-" + Guid.NewGuid().ToString("N"));
		Process _game;
		int _marks;

		public MinigameScreenTests()
		{
			var port = HostProcess.FreePort();
			var start = HostProcess.StartInfo(_data, port);
			_game = Process.Start(start);
			// The new game: start, a name, then past both dialogue bubbles, with frames for each
			// screen to come up.
			Run("frames 60", "tap UI Root/Camera/MainMenu(Clone)/StartGame", "frames 30", "type UI Root/Camera/UsernameScreen(Clone)/Input Ann",
				"tap UI Root/Camera/UsernameScreen(Clone)/Continue", "frames 30",
				"tap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot", "frames 30", "tap UI Root/Camera/DialogBubbleRight(Clone)/BgRoot", "frames 30");
		}

		public void Dispose()
		{
			Quit();
			// A folder the host still holds is left behind rather than failing the test.
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		void Quit()
		{
			// quit, then stdin is closed and the rest of the output is read. Reading before
			// WaitForExit keeps a full output pipe from stopping the host before it exits.
			_game.StandardInput.Write("quit\n");
			_game.StandardInput.Close();
			_game.StandardOutput.ReadToEnd();
			_game.WaitForExit(60000);
			_game.Dispose();
		}

		/// <summary>The player leaves the game and starts it again: the main menu's start continues the saved game.</summary>
		void Continue()
		{
			Quit();
			// The same save folder on a new port, so the saved game is the one continued.
			_game = Process.Start(HostProcess.StartInfo(_data, HostProcess.FreePort()));
			Run("frames 60", "tap UI Root/Camera/MainMenu(Clone)/StartGame", "frames 60");
		}

		/// <summary>Types the lines; what the game printed for them (up to a tap on a path that is not there, its end mark).</summary>
		string Run(params string[] lines)
		{
			// A new mark for each call, so that an earlier call's mark can never end this call's
			// reading.
			var mark = "end-of-lines-" + ++_marks;
			_game.StandardInput.Write(string.Join("\n", lines) + "\ntap " + mark + "\n");
			_game.StandardInput.Flush();
			var text = new StringBuilder();
			// Reading stops at the host's line for the tap on the mark's path. A null line means
			// the host has exited.
			for (var line = _game.StandardOutput.ReadLine(); line != null && !line.StartsWith("no active object at '" + mark); line = _game.StandardOutput.ReadLine())
				text.Append(line).Append('\n');
			return text.ToString();
		}

		/// <summary>
		/// The laboratory hack on the location's first minigame point. Its start takes the start price (a disc); the player
		/// joins each colour's heads (a head's colour is in its name, Head0_C, the heads made row by row over the cells shown as
		/// HeadTailBack) by drags from cell to cell (at most four cells a drag, a cell is 96 screen pixels; a line goes on from its
		/// last cell); once every pair is joined the game is won, its screen closes, the point is gone and its drop is collected.
		/// </summary>
		[Fact]
		public void TheHackOnTheLocationsMinigamePointIsWonByJoiningEveryPairOfHeads()
		{
			const string Board = "UI Root/Camera/MiniGame(Clone)/Board/";
			var game = Run("tap " + Map + "Explorer/LocationGamePoint(Clone)/Frame", "frames 20", "screens");
			Assert.Contains("MiniGame(Clone)/StartButton/Label  \"Breaking game start text1\"", game);
			var board = Run("tap UI Root/Camera/MiniGame(Clone)/StartButton", "frames 20", "screens");
			Assert.Contains("MiniGame(Clone)/Messages/Label  \"Mini game start alert\"", board);

			// the heads: the cells shown as a head's back, row by row, and the heads' colours in the order they were made
			var cells = Regex.Matches(board, Regex.Escape(Board) + @"Backs/Cell(\d)x(\d)  sprite HeadTailBack").Cast<Match>()
				.Select(m => new[] { int.Parse(m.Groups[2].Value), int.Parse(m.Groups[1].Value) }).ToList();
			var colours = Regex.Matches(board, Regex.Escape(Board) + @"Heads/Head\d_(\d)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
			// The i-th head back belongs to the i-th head, so the counts must agree.
			Assert.Equal(cells.Count, colours.Count);
			var heads = colours.Distinct().ToDictionary(c => c, c => cells.Where((p, i) => colours[i] == c).ToList());

			foreach (var path in Paths(heads))
				for (var from = 0; from < path.Count - 1;)
				{
					var to = from + 1;
					// A drag goes on while the steps keep one direction, up to four cells. A
					// straight run of six steps, for example, becomes drags of 4 and 2.
					while (to + 1 < path.Count && to - from < 4 && path[to + 1][0] - path[to][0] == path[from + 1][0] - path[from][0]
						&& path[to + 1][1] - path[to][1] == path[from + 1][1] - path[from][1]) to++;
					// 96 screen pixels a cell, and screen y runs upward. Two cells down, for
					// example, is "0 -192".
					Run("drag " + Board + "Backs/Cell" + path[from][1] + "x" + path[from][0] + " " + 96 * (path[to][0] - path[from][0]) + " " + -96 * (path[to][1] - path[from][1]));
					from = to;
				}
			var won = Run("frames 300", "screens");
			Assert.DoesNotContain("MiniGame(Clone)", won);
			// With one point gone, no third LocationGamePoint is listed.
			Assert.DoesNotContain("Explorer/LocationGamePoint(Clone)#3", won);
			Assert.Contains("TopPanel(Clone)/Money/Gold/Count  \"30\"", won);
		}

		/// <summary>
		/// Lines that join each colour's two heads without crossing: the shortest way round the other heads and the lines already
		/// drawn, the colours taken in the first order where every line finds its way.
		/// </summary>
		static List<List<int[]>> Paths(Dictionary<int, List<int[]>> heads)
		{
			foreach (var order in Orders(heads.Keys.ToList()))
			{
				// Every head starts out taken. A head is entered only as the end of its own
				// colour's line.
				var taken = new HashSet<int>(heads.Values.SelectMany(h => h).Select(p => p[1] * 7 + p[0]));
				var paths = new List<List<int[]>>();
				foreach (var colour in order)
				{
					var a = heads[colour][0];
					var b = heads[colour][1];
					var back = new Dictionary<int, int> { { a[1] * 7 + a[0], -1 } };
					var queue = new Queue<int>(new[] { a[1] * 7 + a[0] });
					while (queue.Count > 0 && !back.ContainsKey(b[1] * 7 + b[0]))
					{
						var p = queue.Dequeue();
						foreach (var d in new[] { new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, 1 }, new[] { 0, -1 } })
						{
							int x = p % 7 + d[0], y = p / 7 + d[1], n = y * 7 + x;
							if (x < 0 || y < 0 || x > 6 || y > 6 || back.ContainsKey(n) || (taken.Contains(n) && n != b[1] * 7 + b[0])) continue;
							back[n] = p;
							queue.Enqueue(n);
						}
					}
					// One colour without a way ends this order, and the next order is tried.
					if (!back.ContainsKey(b[1] * 7 + b[0])) break;
					var path = new List<int[]>();
					for (var p = b[1] * 7 + b[0]; p != -1; p = back[p])
					{
						path.Insert(0, new[] { p % 7, p / 7 });
						// A line's cells stay taken for the colours that come after it.
						taken.Add(p);
					}
					paths.Add(path);
				}
				if (paths.Count == order.Count) return paths;
			}
			throw new InvalidOperationException("no way to join the heads");
		}

		static IEnumerable<List<int>> Orders(List<int> items)
		{
			// Every order of the colours, each listed once. Four colours give 24 orders.
			if (items.Count <= 1) { yield return items; yield break; }
			foreach (var first in items)
				foreach (var rest in Orders(items.Where(i => i != first).ToList()))
					yield return new[] { first }.Concat(rest).ToList();
		}

		/// <summary>
		/// Pairs on the location's second minigame point. The start takes a disk (the start price), the cards show and hide;
		/// a game lost by its time goes back by the fail box's X (its Close answer), and the point offers a new game (full time, the start on);
		/// a wrong pair costs one more, a right pair stays open, and once every pair is open the game is won, closes and the point is gone.
		/// </summary>
		[Fact]
		public void PairsOnTheLocationsMinigamePointCostADiskForAWrongPairAndAreWonWhenAllAreOpen()
		{
			const string Grid = "UI Root/Camera/PairGame(Clone)/Grid/";
			const string Point = "tap " + Map + "Explorer/LocationGamePoint(Clone)#2/Frame";
			Run(Point, "frames 20", "tap UI Root/Camera/PairGame(Clone)/StartButton");
			// 2000 frames let the one-minute game run out before the fail box's Close is tapped.
			var again = Run("frames 2000", "tap UI Root/Camera/Modal(Clone)/Close", "frames 60", Point, "frames 20", "screens");
			Assert.Contains("PairGame(Clone)/Timer/Label  \"00:01:00\"", again);
			Assert.Contains("PairGame(Clone)/StartButton  [button]\n", again);
			Run("tap UI Root/Camera/PairGame(Clone)/StartButton");
			var shown = Run("frames 150", "screens");
			// 5 discs at first, with one taken by each of the two starts, leaves 3.
			Assert.Contains("PairGame(Clone)/Disks/Label  \"3\"", shown);
			// Only the dealt pairs list their A card as a button.
			var pairs = Enumerable.Range(0, 6).Where(i => shown.Contains(Grid + "P" + i + "/A  [button]\n")).ToList();
			Assert.Equal(5, pairs.Count);

			var wrong = Run("tap " + Grid + "P" + pairs[0] + "/A", "tap " + Grid + "P" + pairs[1] + "/A", "frames 10", "screens");
			Assert.Contains("PairGame(Clone)/Disks/Label  \"2\"", wrong);
			Run(pairs.SelectMany(i => new[] { "tap " + Grid + "P" + i + "/A", "tap " + Grid + "P" + i + "/B", "frames 10" }).ToArray());
			var won = Run("frames 100", "screens");
			Assert.DoesNotContain("PairGame(Clone)", won);
			Assert.DoesNotContain("Explorer/LocationGamePoint(Clone)#3", won);
		}

		/// <summary>
		/// A minute into the game (the offer group's delay, on the device's clock) the gold mine, a match-3 offer, joins the
		/// starter pack: the offer button lists both, the mine's window takes it and its match-3 board starts (tiles of the data's
		/// one colour, a bonus in the top row). A drag from the tile under the bonus down its column (a tile is 78 board units,
		/// 74.7 screen pixels) chains five tiles: they fall, the bonus reaches the bottom and is collected; at the time's end
		/// the collected gold is paid into the warehouse and the game goes back.
		/// </summary>
		[Fact]
		public void TheMatch3OffersChainsMakeTilesFallAndItsEndPaysTheCollectedBonus()
		{
			const string Game = "UI Root/Camera/Match3Game(Clone)/";
			// 61 seconds of real time pass, so the offer group's one-minute delay has passed on
			// the device's clock.
			Thread.Sleep(61000);
			Run("tap UI Root/Camera/RightMenu(Clone)/Grid/Offer", "frames 30", "tap UI Root/Camera/OfferList(Clone)/Content/Panel/Grid/entry_00999997", "frames 30");
			var board = Run("tap UI Root/Camera/OfferWindow(Clone)/BuyButton2", "frames 90", "screens");
			// The bonus is in the top row, so the tile under it is the bonus index plus 6.
			var bonus = int.Parse(Regex.Match(board, Regex.Escape(Game) + @"Tile(\d+)  sprite bonus_frame").Groups[1].Value);
			Assert.True(bonus < 6);

			// 298.8 is 4 * 74.7, so the drag reaches four tiles down, and five tiles are chained
			// in all.
			var fallen = Run("drag " + Game + "Tile" + (bonus + 6) + " 0 -298.8", "frames 60", "screens");
			Assert.Contains(Game + "Gui/Gold/Count  \"50\"", fallen);
			Assert.Contains(Game + "Fx(Clone)#5", fallen);
			// 600 frames for the time to end, then the offer list that comes back is closed.
			var paid = Run("frames 600", "screens", "tap UI Root/Camera/OfferList(Clone)/Close", "frames 30", "screens");
			Assert.DoesNotContain("Match3Game(Clone)", paid);
			Assert.Contains("ItemPopup(Clone)/Count  \"+ 50\"", paid);
			Assert.Contains("TopPanel(Clone)/Money/Gold/Count  \"50\"", paid);
		}

		/// <summary>
		/// The puzzle on the location's third minigame point (its data cuts the field into one figure). The field's sprite
		/// shows its side (GameBack: the corner on the left, GameBackRight: on the right); the piece, taken from the desk and
		/// dragged about 297, -268 screen pixels, a little toward the side of the field's cut (293 on the left, 302 on the right),
		/// lands on the field's corner, where it sits; with every piece sitting the puzzle is solved: help is off and the win group
		/// shows the drop; the close goes back to the location, the point is gone and its drop is collected.
		/// </summary>
		[Fact]
		public void ThePuzzleIsSolvedOnceItsPiecesAreDraggedToTheirPlaces()
		{
			const string Game = "UI Root/Camera/PuzzleGame(Clone)/";
			var field = Run("tap " + Map + "Explorer/LocationGamePoint(Clone)#3/Frame", "frames 20", "screens");
			// The cut's side decides the drag: 302 pixels when the corner is on the right, 293
			// when it is on the left.
			var dx = field.Contains(Game + "Field  sprite GameBackRight") ? 302 : 293;
			var solved = Run("drag " + Game + "Puzzle_00_0/Puzzle " + dx + " -268", "frames 200", "screens");
			Assert.Contains(Game + "Help  [button, disabled]", solved);
			Assert.Matches(Regex.Escape(Game) + @"Win/Grid/LootCounter\(Clone\)\S*/Count  ""30""", solved);
			var back = Run("tap UI Root/Camera/WindowExit(Clone)", "frames 300", "screens");
			Assert.DoesNotContain("PuzzleGame(Clone)", back);
			Assert.DoesNotContain("Explorer/LocationGamePoint(Clone)#3", back);
			Assert.Contains("TopPanel(Clone)/Money/Gold/Count  \"30\"", back);
		}

		/// <summary>
		/// The location's second search point, not opened yet: its search is paid (a disc) and runs with a squad (its timer and
		/// the hurry button show); the point tapped again shows the extra search progress (fights still to win) and opens for its price.
		/// Its time passed, the search window comes with its loot (the point's drop, the revolver); the first point then shows its own
		/// state. Its search, started, runs on after a continue (its point is on the map) and gives its loot (the rifle).
		/// </summary>
		[Fact]
		public void ASearchIsPaidAndRunsAndAnUnopenedPointOpensForItsPriceAndASearchGivesItsLoot()
		{
			const string Search = "UI Root/Camera/SearchWindow(Clone)/CanFind/";
			const string Discs = "TopPanel(Clone)/Resources/List/Grid/ordeal_00999999#9/Count  \"";
			Assert.Contains(Discs + "5\"", Run("screens"));
			var window = Run("tap " + Map + "Mobs/search_point_button(Clone)#2", "frames 20", "screens");
			Assert.Contains(Search + "SearchButton/Label  \"Start search\"", window);
			var running = Run("tap " + Search + "SearchButton", "frames 10", "screens");
			// The timer shows less than ten seconds left.
			Assert.Contains(Search + "Timer/Label  \"00:00:0", running);
			Assert.Contains(Search + "SearchButton/Label  \"Search dont wait", running);

			var extra = Run("tap UI Root/Camera/WindowExit(Clone)", "frames 10", "screens", "tap " + Map + "Mobs/search_point_button(Clone)#2", "frames 20", "screens");
			Assert.Contains(Discs + "4\"", extra);
			// The extra search asks for 5 fights still to be won.
			Assert.Contains("ExtraSearch(Clone)/Info/Text  \"Extra search condition text: 5", extra);
			var opened = Run("tap UI Root/Camera/ExtraSearch(Clone)/ButtonOpen", "frames 20", "screens", "tap UI Root/Camera/WindowExit(Clone)", "frames 10", "screens");
			Assert.Contains("ExtraSearch(Clone)/Opened/Congrats  sprite (none)\n", opened);
			// The start and the opening each took one disc, so 5 becomes 3.
			Assert.Contains(Discs + "3\"", opened);

			// Three seconds of real time, so the search's time has passed.
			Thread.Sleep(3000);
			Assert.Contains("SearchWindow(Clone)/Loot/Info  \"Search complete item Revolver\"", Run("frames 30", "screens"));
			var first = Run("tap UI Root/Camera/WindowExit(Clone)", "frames 10", "tap " + Map + "Mobs/search_point_button(Clone)", "frames 20", "screens");
			Assert.Contains(Search + "SearchButton/Label  \"Start search\"", first);
			Run("tap " + Search + "SearchButton", "frames 10");
			// After restarting, the started search must still be running from the save.
			Continue();
			Assert.Contains(Map + "Mobs/search_point_button(Clone)  sprite search_search", Run("screens"));
			Thread.Sleep(3000);
			Assert.Contains("SearchWindow(Clone)/Loot/Info  \"Search complete item Assault rifle\"", Run("frames 30", "screens"));
		}
	}
}
