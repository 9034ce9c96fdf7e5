using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Evolution.Protocols.Game;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The minigames, on their screens as the GUI holds them, in the game that KillemAll starts.</summary>
	public class MinigameRulesTests
	{
		/// <summary>A screen part as its prefab holds it (fields left unset get blank placeholders), made live.</summary>
		static GameObject Part(string json)
		{
			// A fresh name for each part, so parts written by one test never overwrite those of
			// another.
			var file = Path.Combine(GameDataTests.TempDir("parts"), Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(file, json);
			return (GameObject)UnityEngine.Object.Instantiate(Prefab.Read(file));
		}

		/// <summary>
		/// Runs the body in a new model game whose data folder is a temporary one; the earlier
		/// EVOLUTION_DATA is put back even when the body throws, and a null earlier value removes
		/// the variable again.
		/// </summary>
		static void InGame(Action<ModelGame> body)
		{
			var data = Environment.GetEnvironmentVariable("EVOLUTION_DATA");
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", GameDataTests.TempDir("minigames"));
			try
			{
				CommandsStreams.ResetChans();
				var game = CoreTests.StartModelGame();
				// Ten engine steps before the body, so that the body starts on a loaded level.
				Engine.Steps(10); // the game's first level is loaded
				body(game);
			}
			finally
			{
				Environment.SetEnvironmentVariable("EVOLUTION_DATA", data);
			}
		}

		/// <summary>The screen's message line (a label with its animation).</summary>
		const string Messages = "{ \"name\": \"Messages\", \"components\": [ { \"type\": \"BattleMessageController\", \"fields\": { "
			+ "\"LabelRoot\": \"Messages/Label\", \"LabelMessage\": \"Messages/Label\", \"SecondaryLabelRoot\": \"Messages/Label\", \"SecondaryMessageLabel\": \"Messages/Label\", \"AlphaAnimation\": { \"keys\": [ { \"time\": 0, \"value\": 1 }, { \"time\": 1, \"value\": 0 } ] } } } ], "
			+ "\"children\": [ { \"name\": \"Label\", \"components\": [ { \"type\": \"Animation\" }, { \"type\": \"UILabel\" } ] } ] }";

		/// <summary>The match-3 board: 6x6 tiles, the fake bonus tiles of each column, a particle for each colour, its message line.</summary>
		static MineGameController MineBoard()
		{
			new GameObject("FxManager").AddComponent<FxManager>();
			// 36 tiles for the 6x6 board. TileVector lists them in name order T0..T35.
			var tiles = Enumerable.Range(0, 36).Select(i => "{ \"name\": \"T" + i + "\", \"components\": [ { \"type\": \"MineTileController\" } ] }");
			var fakes = Enumerable.Range(0, 6).Select(i => "{ \"name\": \"F" + i + "\", \"components\": [ { \"type\": \"FakeTileController\" } ] }");
			// Seven particles, one for each colour, all made inactive.
			var fx = Enumerable.Range(0, 7).Select(i => "{ \"name\": \"Fx" + i + "\", \"active\": false }");
			var json = "{ \"name\": \"Match3\", \"components\": [ { \"type\": \"MineGameController\", \"fields\": { "
				+ "\"TileVector\": [" + string.Join(",", Enumerable.Range(0, 36).Select(i => "\"T" + i + "\"")) + "], "
				+ "\"BonusFx\": [" + string.Join(",", Enumerable.Range(0, 6).Select(i => "\"F" + i + "\"")) + "], "
				+ "\"Fx\": [" + string.Join(",", Enumerable.Range(0, 7).Select(i => "\"Fx" + i + "\"")) + "], \"Messages\": \"Messages\" } } ], "
				+ "\"children\": [" + string.Join(",", tiles.Concat(fakes).Concat(fx).Concat(new[] { Messages })) + "] }";
			var board = Part(json).GetComponent<MineGameController>();
			// The label's Animation is made without a clip; one is given here before the board is
			// used.
			board.Messages.LabelRoot.animation.clip = new AnimationClip();
			return board;
		}

		/// <summary>
		/// The match-3 offer's game (four colours, a bonus of 5 gold, at most one on the board) opened for its seconds:
		/// once the game has begun, columns of colours 2 and 3 (moves are left).
		/// </summary>
		static MineGameController StartMatch3(ModelGame game, int seconds)
		{
			var storage = game.ServerData;
			var colours = Enumerable.Range(0, 4).Select(i => new ServerData.SpecialOffers.ColorData(storage, 1)).ToList();
			var gold = new ServerData.SpecialOffers.ResourceData(storage, storage.Items[1], 1, 5);
			// Zeroed before the board starts, so that the touches that follow the start come in
			// under a zero LockInputTimer.
			MineGameController.LockInputTimer = 0f;
			// _data is static. Every test that calls this keeps the earlier value and puts it back
			// in its finally.
			MineGameController._data = new ServerData.SpecialOffers.Match3Mine(storage, seconds, 0, 1, colours, new List<ServerData.SpecialOffers.ResourceData> { gold });
			var board = MineBoard();
			CommandsStreams.Main.OnNext(new GUISwitch(GUIType.None, GUIType.Match3Game));
			// 60 steps, so that the game has begun before the colours are overwritten.
			Engine.Steps(60);
			// Columns alternate between colours 2 and 3. For example, column 0 is 2 and column 1
			// is 3, so side-by-side tiles always differ, and any chain of another colour is one
			// the test has drawn itself.
			foreach (var t in board.TileVector) t.Color = t.X % 2 == 0 ? 2 : 3;
			return board;
		}

		static MineTileController Tile(MineGameController board, int x, int y)
		{
			// Throws unless exactly one tile is at (x, y), so a tile that has fallen is looked up
			// by its new place.
			return board.TileVector.Single(t => t.X == x && t.Y == y);
		}

		/// <summary>The finger on the middle of a tile, as UICamera delivers it to the board.</summary>
		static void Touch(MineGameController board, string message, int x, int y)
		{
			// A tile is 78 board units, and the point is the middle of one; y grows down the
			// board, so it is negated. For example, (1, 4) becomes (117, -351).
			UICamera.lastHit = new RaycastHit { point = new Vector3(x * 78 + 39, -(y * 78 + 39), 0f) };
			// A release is sent as OnPress(false), as UICamera delivers it; any other message gets
			// a drag delta of Vector2.one.
			if (message == "OnPress") board.SendMessage(message, true);
			else if (message == "OnRelease") board.SendMessage("OnPress", false);
			else board.SendMessage(message, Vector2.one);
		}

		[Fact]
		public void AMatch3ChainOfThreeNeighboursOfOneColourIsTakenAndTheTilesAboveFallWhileAShorterChainIsGivenBack()
		{
			InGame(game =>
			{
				var saved = MineGameController._data;
				try
				{
					var board = StartMatch3(game, 60);
					// a chain of colour 0 drawn over a tile of colour 1
					Tile(board, 0, 5).Color = 0;
					// Together with (0, 5) and (2, 4), this makes a chain of three tiles of colour
					// 0, where the step from (0, 5) to (1, 4) is diagonal.
					Tile(board, 1, 4).Color = 0;
					Tile(board, 2, 5).Color = 1;
					Tile(board, 2, 4).Color = 0;

					// two tiles are given back: nothing falls
					Touch(board, "OnPress", 0, 5);
					// Only two tiles are in this chain, so the board gives them back.
					Touch(board, "OnDrag", 1, 4);
					Touch(board, "OnRelease", 1, 4);
					Assert.Equal(4, Tile(board, 1, 4).Y);
					Assert.False(Tile(board, 0, 5).Taken);

					var first = Tile(board, 0, 5);
					var above = Tile(board, 0, 4);
					var other = Tile(board, 2, 5);
					Touch(board, "OnPress", 0, 5);
					Touch(board, "OnDrag", 1, 4);
					// The drag passes over a tile of colour 1, which does not join the chain.
					Touch(board, "OnDrag", 2, 5);
					Touch(board, "OnDrag", 2, 4);
					Touch(board, "OnRelease", 2, 4);
					// 30 steps, so that the taken tiles can go and the ones above can fall.
					Engine.Steps(30);

					// the taken tile comes in anew at the top, the one above it falls into its place; the tile of colour 1 stays
					Assert.Equal(0, first.Y);
					Assert.Equal(5, above.Y);
					// TileVector is indexed row by row, at y * 6 + x. The bottom-left place is 5 *
					// 6 + 0 = 30.
					Assert.Same(above, board.TileVector[5 * 6 + 0]);
					Assert.Equal(5, other.Y);
					Assert.Equal(1, other.Color);
					Assert.False(first.Taken);
				}
				finally
				{
					MineGameController._data = saved;
				}
			});
		}

		[Fact]
		public void AMatch3BonusThatFallsToTheBottomRowIsCollectedAndTheCollectedGoldGoesToTheWarehouseWhenTheTimeIsOut()
		{
			InGame(game =>
			{
				var saved = MineGameController._data;
				try
				{
					var gold = game.ServerData.Items[1];
					var before = game.Warehouse.GetTotalCount(gold);
					var results = new List<Match3Result>();
					// Subscribed before the start, so the result sent at the time's end is seen.
					CommandsStreams.Main.Subscribe<Match3Result>(results.Add);
					// Three seconds only, so the time runs out within the 120 steps below.
					var board = StartMatch3(game, 3);
					var bonus = Tile(board, 3, 4);
					bonus.Color = (int)MineTileController.TileColor.BONUS;
					// This key is the one that MineBonusChan is read by below.
					bonus.BonusType = Tuple.Create(gold.Type);
					bonus.BonusCount = 5;
					Tile(board, 3, 5).Color = 0;
					Tile(board, 4, 5).Color = 0;
					// Taking (3, 5), (4, 5) and (4, 4) clears the place under the bonus, so it
					// falls into the bottom row.
					Tile(board, 4, 4).Color = 0;

					Touch(board, "OnPress", 3, 5);
					Touch(board, "OnDrag", 4, 5);
					Touch(board, "OnDrag", 4, 4);
					Touch(board, "OnRelease", 4, 4);
					Engine.Steps(30);

					// the bonus fell to the bottom row and was taken off the board
					Assert.Equal(5, MineGameController.MineBonusChan.CurrentValue[Tuple.Create(gold.Type)]);
					// The bottom place of column 3 is 5 * 6 + 3 = 33. The bonus no longer holds it
					// once it has been collected.
					Assert.NotSame(bonus, board.TileVector[5 * 6 + 3]);
					// The gold is collected on the board and not yet paid into the warehouse.
					Assert.Equal(before, game.Warehouse.GetTotalCount(gold));

					Engine.Steps(120);
					Assert.Equal(before + 5, game.Warehouse.GetTotalCount(gold));
					// Paid only once, when the time is out.
					Assert.Single(results);
				}
				finally
				{
					MineGameController._data = saved;
				}
			});
		}

		const string Curves = "\"InCurve\": { \"keys\": [ { \"time\": 0, \"value\": 1 }, { \"time\": 1, \"value\": 0 } ] }, "
			+ "\"InCurveLean\": { \"keys\": [ { \"time\": 0, \"value\": 0 }, { \"time\": 1, \"value\": 1 } ] }, "
			+ "\"OutCurve\": { \"keys\": [ { \"time\": 0, \"value\": 0 }, { \"time\": 1, \"value\": 1 } ] }";

		/// <summary>The pairs screen: six pairs of cards (each card tells its pair of a tap), the start button, its message line.</summary>
		static PairGameController PairBoard()
		{
			// Each cell has two cards, A and B. Each card's UIButtonMessage calls ClickHandler on
			// its own cell, which is how the cell hears of a tap on either card.
			var cells = Enumerable.Range(0, 6).Select(i => "{ \"name\": \"P" + i + "\", \"components\": [ { \"type\": \"PairGameCellPair\", \"fields\": { \"Id\": \"t" + i
				+ "\", \"Pair\": [ \"P" + i + "/A\", \"P" + i + "/B\" ] } } ], \"children\": ["
				+ string.Join(",", new[] { "A", "B" }.Select(n => "{ \"name\": \"" + n + "\", \"components\": [ { \"type\": \"BoxCollider\" }, { \"type\": \"PairGameButton\" }, "
					+ "{ \"type\": \"UIButtonMessage\", \"fields\": { \"target\": \"P" + i + "\", \"functionName\": \"ClickHandler\" } } ] }")) + "] }");
			var json = "{ \"name\": \"PairGame\", \"components\": [ { \"type\": \"PairGameController\", \"fields\": { "
				+ "\"Cells\": [" + string.Join(",", Enumerable.Range(0, 6).Select(i => "\"P" + i + "\"")) + "], \"StartButton\": \"StartButton\", \"Messages\": \"Messages\", " + Curves + " } } ], "
				+ "\"children\": [" + string.Join(",", cells) + ", { \"name\": \"StartButton\", \"components\": [ { \"type\": \"BoxCollider\" }, { \"type\": \"UIButton\" }, "
				+ "{ \"type\": \"UIButtonMessage\", \"fields\": { \"target\": \"\", \"functionName\": \"StartBreakingButton\" } } ] }, " + Messages + "] }";
			var board = Part(json).GetComponent<PairGameController>();
			board.Messages.LabelRoot.animation.clip = new AnimationClip();
			return board;
		}

		[Fact]
		public void PairsCostADiskForEachWrongPairAndAreWonWhenEveryPairIsOpen()
		{
			InGame(game =>
			{
				var limit = PairGameController.GameTimeLimit;
				var show = PairGameController.ShowTime;
				var difficulty = PairGameController.ContextDifficulty;
				try
				{
					// On easy, five of the six pairs are dealt.
					PairGameController.ContextDifficulty = ServerData.MiniGame.PairGameDifficultyE.Easy;
					PairGameController.GameTimeLimit = 60;
					// Half a second of showing, so the cards are hidden again within the 100 steps
					// below.
					PairGameController.ShowTime = 0.5f;
					var disk = game.ServerData.Settings.MiniGameStartPrice[0].Item;
					game.Warehouse.AddItem(disk, 5);
					var disks = game.Warehouse.GetTotalCount(disk);
					var board = PairBoard();
					CommandsStreams.Main.OnNext(new GUISwitch(GUIType.None, GUIType.PairGame));
					board.StartButton.SendMessage("OnClick");
					// The start alone takes one disk.
					Assert.Equal(disks - 1, game.Warehouse.GetTotalCount(disk));
					Engine.Steps(100); // all cards shown, then hidden again: the time runs

					// five pairs are dealt (easy), the sixth is put away
					var pairs = board.Cells.Where(c => c.Pair[0].State != PairGameButton.StateE.Inactive).ToList();
					Assert.Equal(5, pairs.Count);
					Assert.All(pairs.SelectMany(c => c.Pair), b => Assert.Equal(PairGameButton.StateE.Hidden, b.State));

					// two cards of two pairs: a disk is taken, and they are hidden at the next tap
					pairs[0].Pair[0].SendMessage("OnClick");
					pairs[1].Pair[0].SendMessage("OnClick");
					Assert.Equal(disks - 2, game.Warehouse.GetTotalCount(disk));
					// The next tap is what hides the wrong pair, not the passing of time.
					Engine.Steps(10);
					pairs[2].Pair[0].SendMessage("OnClick");
					Assert.Equal(PairGameButton.StateE.Hidden, pairs[0].Pair[0].State);
					Assert.Equal(PairGameButton.StateE.Hidden, pairs[1].Pair[0].State);

					// the two cards of a pair stay open, for no disk
					pairs[2].Pair[1].SendMessage("OnClick");
					Assert.Equal(PairGameButton.StateE.Open, pairs[2].Pair[0].State);
					Assert.Equal(PairGameButton.StateE.Open, pairs[2].Pair[1].State);
					Assert.Equal(disks - 2, game.Warehouse.GetTotalCount(disk));

					// The pair already opened is skipped, and two steps pass between pairs.
					foreach (var pair in pairs.Where(c => !c.IsBothOpened()))
					{
						Engine.Steps(2);
						pair.Pair[0].SendMessage("OnClick");
						pair.Pair[1].SendMessage("OnClick");
					}
					Engine.Steps(30);
					// won: every card is open and turns green
					Assert.All(pairs.SelectMany(c => c.Pair), b => Assert.Equal("o_green", b.Overlay.spriteName));
				}
				finally
				{
					PairGameController.GameTimeLimit = limit;
					PairGameController.ShowTime = show;
					PairGameController.ContextDifficulty = difficulty;
				}
			});
		}

		/// <summary>
		/// The laboratory hack screen: a 7x7 grid of cell backs and one of line pieces (100 apart), the head and the light of a line,
		/// a touch area that tells the screen of the finger going down and up, the start button, the message line.
		/// </summary>
		static MiniGameController HackBoard()
		{
			// 49 cells of 100 units. Each cell is named Cell{n / 7}x{n % 7}, so n = 10 gives
			// Cell1x3.
			Func<string, string> grid = name => "{ \"name\": \"" + name + "\", \"components\": [ { \"type\": \"UIGrid\", \"fields\": { \"cellWidth\": 100, \"cellHeight\": 100 } } ], \"children\": ["
				+ string.Join(",", Enumerable.Range(0, 49).Select(n => "{ \"name\": \"Cell" + n / 7 + "x" + n % 7 + "\", \"components\": [ { \"type\": \"UISprite\" } ] }")) + "] }";
			Func<string, string, string, string> message = (trigger, function, name) => "{ \"type\": \"UIButtonMessage\", \"fields\": { \"target\": \"\", \"trigger\": \"" + trigger
				+ "\", \"functionName\": \"" + function + "\" } }";
			// Eight colours that differ in their red channel only: 0, 0.125 and so on up to 0.875.
			var colours = string.Join(",", Enumerable.Range(0, 8).Select(i => "[" + i / 8f + ", 0, 0]"));
			var json = "{ \"name\": \"MiniGame\", \"components\": [ { \"type\": \"MiniGameController\", \"fields\": { "
				+ "\"LinesBackGridObject\": \"Backs\", \"LinesBackGrid\": \"Backs\", \"LinesGridObject\": \"Lines\", \"LinesGrid\": \"Lines\", "
				+ "\"Heads\": \"Heads\", \"HeadPrefab\": \"Head\", \"LightPrefab\": \"Light\", \"StartButton\": \"StartButton\", \"Colors\": [" + colours + "] } } ], "
				+ "\"children\": [" + grid("Backs") + ", " + grid("Lines") + ", { \"name\": \"Heads\" }, "
				+ "{ \"name\": \"Head\", \"components\": [ { \"type\": \"UISprite\" }, { \"type\": \"UISpriteAnimation\" } ] }, "
				+ "{ \"name\": \"Light\", \"components\": [ { \"type\": \"UISprite\" }, { \"type\": \"UISpriteAnimation\" } ] }, "
				+ "{ \"name\": \"Touch\", \"components\": [ { \"type\": \"BoxCollider\" }, " + message("OnPress", "OnPointerDown", "") + ", " + message("OnRelease", "OnPointerUp", "") + " ] }, "
				+ "{ \"name\": \"StartButton\", \"components\": [ { \"type\": \"BoxCollider\" }, { \"type\": \"UIButton\" }, " + message("OnClick", "HackMiniGame", "") + " ] }, " + Messages + "] }";
			var board = Part(json).GetComponent<MiniGameController>();
			UnityEngine.Object.FindObjectOfType<BattleMessageController>().LabelRoot.animation.clip = new AnimationClip();
			return board;
		}

		/// <summary>The finger on a cell of the hack board.</summary>
		static void Point(int x, int y)
		{
			// 100 units a cell, matching the grids' cellWidth and cellHeight; y is negated, as on
			// the board.
			UICamera.lastHit = new RaycastHit { point = new Vector3(x * 100, -y * 100, 0f) };
		}

		/// <summary>The cells of a colour's line from one head to the other, as the board was generated (its solution).</summary>
		static List<MiniGameGenerator.Point> Solution(MiniGameGenerator.GeneratedTable board, int colour)
		{
			var cells = new List<MiniGameGenerator.Point>();
			for (var y = 0; y < 7; y++)
				for (var x = 0; x < 7; x++)
					if (board.OnlyHeads[y][x] == colour) cells.Add(new MiniGameGenerator.Point(x, y));
			// A breadth-first walk from the first head over the cells that WithLines gives this
			// colour.
			var from = new Dictionary<string, MiniGameGenerator.Point> { { cells[0].ToString(), null } };
			var queue = new Queue<MiniGameGenerator.Point>(new[] { cells[0] });
			while (queue.Count > 0)
			{
				var p = queue.Dequeue();
				foreach (var d in new[] { new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, 1 }, new[] { 0, -1 } })
				{
					var n = new MiniGameGenerator.Point(p.x + d[0], p.y + d[1]);
					if (n.x < 0 || n.y < 0 || n.x > 6 || n.y > 6 || board.WithLines[n.y][n.x] != colour || from.ContainsKey(n.ToString())) continue;
					from[n.ToString()] = p;
					queue.Enqueue(n);
				}
			}
			var path = new List<MiniGameGenerator.Point>();
			// This walks back from the second head until it reaches the first head's null. If the
			// second head is not reached, the lookup throws.
			for (var p = cells[1]; p != null; p = from[p.ToString()]) path.Insert(0, p);
			return path;
		}

		/// <summary>A finger drawn over the cells, a frame at each.</summary>
		static void Draw(GameObject touch, IEnumerable<MiniGameGenerator.Point> cells)
		{
			// The finger goes down on the first cell only, one step passes on each cell, and it
			// goes up after the last.
			var first = true;
			foreach (var cell in cells)
			{
				Point(cell.x, cell.y);
				if (first) touch.SendMessage("OnPress", true);
				first = false;
				Engine.Step();
			}
			touch.SendMessage("OnPress", false);
		}

		[Fact]
		public void TheLaboratoryHackIsWonWhenEveryPairOfHeadsIsJoinedByItsLine()
		{
			InGame(game =>
			{
				var context = MiniGameController.ExpContext;
				try
				{
					// The hack is run with a context whose GamePoint is null.
					MiniGameController.ExpContext = new Evolution.GameModel.LocationExplorer.MinigameContext((Evolution.GameModel.LocationExplorer.GamePoint)null);
					var wins = new List<MiniGameWin>();
					CommandsStreams.Main.Subscribe<MiniGameWin>(wins.Add);
					var price = game.ServerData.Settings.MiniGameStartPrice[0];
					game.Warehouse.AddItem(price.Item, 5);
					var count = game.Warehouse.GetTotalCount(price.Item);
					var screen = HackBoard();
					var touch = screen.transform.Find("Touch").gameObject;
					screen.StartButton.SendMessage("OnClick");
					Assert.Equal(count - price.Count, game.Warehouse.GetTotalCount(price.Item));
					Engine.Steps(20);

					// _board is read through reflection because it is a private instance field.
					var board = (MiniGameGenerator.GeneratedTable)typeof(MiniGameController)
						.GetField("_board", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(screen);
					// a line that stops short of its other head joins nothing: the game goes on
					Draw(touch, Solution(board, 0).Take(Solution(board, 0).Count - 1));
					Assert.Empty(wins);
					// Every colour is drawn in full, colour 0 again too. The win must come only
					// once.
					for (var colour = 0; colour < MiniGameController.ColorsCount; colour++)
						Draw(touch, Solution(board, colour));
					Assert.Single(wins);
				}
				finally
				{
					MiniGameController.ExpContext = context;
				}
			});
		}

		[Fact]
		public void ASearchIsPaidForWhenItStartsBusiesASquadAndIsHurriedForCrystals()
		{
			InGame(game =>
			{
				// a search point of the location, as the location makes its mines of its data
				var point = game.ServerData.SearchPoints[1];
				// The mine is made from the second search point's data, as the location makes its
				// mines.
				var mine = new Assets.Plugins.GameModel.Mine(game.CurrentLocation, new ServerData.SearchPointOnLocation(game.ServerData, point.Id, "start"));
				var price = point.Price[0];
				game.Warehouse.AddItem(price.Item, 3);
				var count = game.Warehouse.GetTotalCount(price.Item);
				var squads = game.SearchQuads.InWorkCount;

				Assert.True(mine.StartSearch());
				Assert.Equal(Assets.Plugins.GameModel.Mine.StateE.InProgress, mine.State);
				Assert.Equal(count - price.Count, game.Warehouse.GetTotalCount(price.Item));
				Assert.Equal(squads + 1, game.SearchQuads.InWorkCount);
				// a search under way is not started again
				Assert.False(mine.StartSearch());
				Assert.Equal(count - price.Count, game.Warehouse.GetTotalCount(price.Item));

				// hurried only when the crystals are there
				var crystals = game.ServerData.Items.Values.First(i => i.Type == mine.BuyTimeMoneyType);
				while (game.Warehouse.GetTotalCount(crystals) > 0) game.Warehouse.QueryTakeResources(crystals.Type, game.Warehouse.GetTotalCount(crystals), "test").Take();
				Assert.False(mine.BuySearchTime());
				Assert.Equal(Assets.Plugins.GameModel.Mine.StateE.InProgress, mine.State);
				var cost = mine.BuyTimePrice;
				// Exactly the price is added, so after the purchase the count is back to zero.
				game.Warehouse.AddItem(crystals, cost);
				Assert.True(mine.BuySearchTime());
				Assert.Equal(Assets.Plugins.GameModel.Mine.StateE.Done, mine.State);
				Assert.Equal(0, game.Warehouse.GetTotalCount(crystals));
				// Hurrying the search frees its squad again.
				Assert.Equal(squads, game.SearchQuads.InWorkCount);

				// the loot taken, the point waits for the next search
				mine.GiveLoot();
				Assert.Equal(Assets.Plugins.GameModel.Mine.StateE.Wait, mine.State);
			});
		}
	}
}
