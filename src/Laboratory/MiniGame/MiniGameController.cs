/*
 * Runs a timed puzzle on a 7 by 7 grid in which the player drags a line from each coloured head to
 * its matching head. A paid start generates the board and begins a real-time countdown; pointer
 * down, frame-by-frame dragging in Update and pointer up edit one OneLine per colour. Each OneLine
 * draws into sprite grids shared by all lines. A round ends either when every line is complete,
 * which plays light runs and head burn animations and then closes the window, or when time runs
 * out, which opens a dialog offering a paid win. _stopTimer gates input and the countdown, and the
 * static _isStarted decides whether a re-enabled window resets its board.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.GameModel;
using static Assets.Plugins.GameModel.ModelWarehouse;
using Evolution.GameModel.LocationExplorer;
using Evolution.Protocols;
using Evolution.Util;
using UnityEngine;

public class MiniGameController : MonoBehaviour
{
	/// <summary>
	/// Passed unchanged to LocationExplorer when a round starts, when it is won and when a win is
	/// bought, so it must be set before a round begins.
	/// </summary>
	public static MinigameContext ExpContext;
	public Transform PointerObject;

	public UISprite Pointer;
	public Transform LinesBackGridObject;
	public UIGrid LinesBackGrid;
	public Transform LinesGridObject;
	public UIGrid LinesGrid;
	public GameObject Heads;
	public GameObject HeadPrefab;
	public GameObject LightPrefab;

	public UILabel TimerLabel;
	public UISlider Timer;
	/// <summary>
	/// Number of colours per round; it sizes _heads and the _lines dictionary, so Colors must hold
	/// at least this many entries.
	/// </summary>
	public static int ColorsCount = 8;
	/// <summary>
	/// Round length in seconds, measured against real time, so a pause of scaled game time does not
	/// stop the countdown.
	/// </summary>
	public static float TimeoutInSec = 20;

	public UIButton StartButton;
	public UILabel StartButtonLabel;
	public UISprite StartButtonBack;

	/// <summary>
	/// Indexed by colour id taken from the generated board, so the order here fixes which colour
	/// each id shows.
	/// </summary>
	public Color[] Colors;

	/// <summary>
	/// WithLines gives a colour for every used cell and BlockColor for unused ones; OnlyHeads keeps
	/// the colour only on head cells. Both are indexed [row][column].
	/// </summary>
	private MiniGameGenerator.GeneratedTable _board;
	/// <summary>
	/// Back and line sprites per cell, indexed [row][column]; the same arrays are handed to every
	/// OneLine, so lines draw over each other where they cross.
	/// </summary>
	private UISprite[][] _cellBacks;
	private UISprite[][] _cellLines;
	/// <summary>
	/// Two head objects per colour; the first head found in a row-by-row scan fills slot 0.
	/// </summary>
	private GameObject[][] _heads;
	private bool _isPressed;
	private float _startTime;
	/// <summary>
	/// Counts finished head burn animations after a win; Update closes the window once it reaches
	/// two per colour, e.g. 16 for 8 colours.
	/// </summary>
	private int _burnedTotalCount;
	/// <summary>
	/// Stays true when the paid win from the fail dialog could not be paid; OnEnable then reopens
	/// that dialog instead of resetting the board.
	/// </summary>
	private bool _tryBuyResources;
	/// <summary>
	/// Static, so it outlives the instance; while true, a re-enable keeps the current board and
	/// OnDisable skips disposing the lines.
	/// </summary>
	private static bool _isStarted = false;
	private float _tickDelta;

	/// <summary>
	/// Colour being dragged, or -1 when no line is held.
	/// </summary>
	private int _currentColor = -1;
	/// <summary>
	/// Last cell Update handled, so a line changes only when the pointer enters a new cell; it is
	/// reset to negative so the first cell after a press always counts.
	/// </summary>
	private MiniGameGenerator.Point currentPoint = MiniGameGenerator.Point.negative;
	/// <summary>
	/// False only while a round runs; when true, pointer input and the countdown are ignored.
	/// </summary>
	private bool _stopTimer = true;

	/// <summary>
	/// Keyed 0 to ColorsCount-1; OnDisable and OnWin index it by position up to Count, which relies
	/// on these contiguous keys.
	/// </summary>
	private Dictionary<int, OneLine> _lines = new Dictionary<int, OneLine>();


	public static MiniGameController I { get; private set; }
	private int BoardSize = 7;

	private void Awake()
	{
		// Child names are "Cell{row}x{column}", so Cell2x5 is row 2, column 5, in both grids; a
		// missing child throws here.
		I = this;
		_cellBacks = new UISprite[BoardSize][];
		_cellLines = new UISprite[BoardSize][];

		for (int j = 0; j < BoardSize; j++)
		{
			_cellBacks[j] = new UISprite[BoardSize];
			_cellLines[j] = new UISprite[BoardSize];

			for (int i = 0; i < BoardSize; i++)
			{
				string name = "Cell" + j + "x" + i;
				_cellBacks[j][i] = Utils.FindChildByName(LinesBackGridObject, name).GetComponent<UISprite>();
				_cellLines[j][i] = Utils.FindChildByName(LinesGridObject, name).GetComponent<UISprite>();
			}
		}
	}

	private void OnDestroy()
	{
		I = null;
	}

	private void OnEnable()
	{
		// When a paid win failed earlier, reopening the window brings back the fail dialog and
		// leaves the board as it was.
		if (!_tryBuyResources)
		{
			if (!_isStarted)
			{
				_stopTimer = true;
				_isStarted = true;
				Init();
			}
		}
		else
		{
			ShowFailDialog();
		}
	}

	private void OnDisable()
	{
		// Lines are disposed only when no round is marked as running; the flag is then cleared
		// either way, so the next OnEnable calls Init.
		if (!_isStarted)
		{
			for (int i = 0; i < _lines.Count; i++)
			{
				if (_lines[i] != null)
					_lines[i].Dispose();
				_lines[i] = null;
			}
			_lines.Clear();
		}
		_isStarted = false;
	}

	public void Hide()
	{
		// Closes the window through the GUI back stack.
		GUIController.I.Back();
	}

	private void Init()
	{
		_stopTimer = true;
		_burnedTotalCount = 0;
		ClearBoard();
	}

	/// <summary>
	/// Returns the window to its pre-start state: heads removed, all cell sprites hidden, lines
	/// disposed, full time shown and the start button enabled with its price.
	/// </summary>
	private void ClearBoard()
	{
		// The loop ends only if Eliminate takes the child out of Heads.
		while (Heads.transform.childCount > 0)
			Heads.transform.GetChild(0).Eliminate();

		for (int j = 0; j < BoardSize; j++)
		{
			for (int i = 0; i < BoardSize; i++)
			{
				_cellLines[j][i].enabled = false;
				_cellBacks[j][i].enabled = false;
			}
		}
		_isPressed = false;
		Pointer.enabled = false;

		if (_lines != null)
		{
			foreach (var p in _lines)
				p.Value.Dispose();
			_lines.Clear();
		}

		// Inner arrays stay null until StartMiniGame fills them; Update's burn check reads only
		// the outer Length.
		_heads = new GameObject[ColorsCount][];

		// With the default of 20 seconds, the label reads 00:00:20.
		int sec = Mathf.RoundToInt(TimeoutInSec);
		if (sec < 0)
			sec = 0;
		TimeSpan time = new TimeSpan(0, 0, sec);
		TimerLabel.text = time.Hours.ToString("D2") + ":" + time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2");
		Timer.sliderValue = 0;

		StartButton.isEnabled = true;
		Utils.SetSprite(StartButtonBack, "button_green");
		StartButtonLabel.color = (Color)Constants.ColorsValues[Constants.ColorsNames.ButtonGreenText];
		// Only the first entry of the start price is shown; HackMiniGame charges the same entry.
		var price = ModelGame.I.ServerData.Settings.MiniGameStartPrice[0];
		StartButtonLabel.text = ModelGame.I.ServerData.GetPhrase("BreakingGameStartText") + ResourceCounterController.GetItemIcon(price.Item) + price.Count;
	}

	private void Update()
	{
		// Dragging counts only while the pointer is held, a colour is chosen and the round is
		// running.
		if (_isPressed && _currentColor != -1 && !_stopTimer)
		{
			MiniGameGenerator.Point point = ScreenToBoard();
			// The pointer sprite follows the raw hit point even between cells.
			PointerObject.localPosition = transform.InverseTransformPoint(UICamera.lastHit.point);
			// Off the board, this return also skips the countdown and the light updates below for
			// this frame.
			if (point.x < 0 || point.y < 0 || point.x >= BoardSize || point.y >= BoardSize)
				return;

			if (!MiniGameGenerator.Point.IsEqual(point, currentPoint))
			{
				currentPoint = point;

				// Moving back onto the line's previous cell shortens the line instead of extending
				// it.
				if (!_lines[_currentColor].IsPreLastCell(point))
				{
					// Other lines are redrawn first so that the held line, drawn last, ends on top
					// where lines cross in the shared grids.
					foreach (var line in _lines)
					{
						if (line.Value.Color != _currentColor)
							line.Value.UpdateLine();
					}

					// A rejected cell still redraws the held line, restoring its sprites after the
					// other lines were redrawn above.
					if (!_lines[_currentColor].AddCell(point))
						_lines[_currentColor].UpdateLine();
				}
				else
				{
					_lines[_currentColor].RemoveLast();
					foreach (var line in _lines)
					{
						if (line.Value.Color != _currentColor)
							line.Value.UpdateLine();
					}
					_lines[_currentColor].UpdateLine();
				}
			}
		}

		if (!_stopTimer)
		{
			// Remaining whole seconds, e.g. 7.3 s elapsed of 20 gives RoundToInt(12.7) = 13;
			// rounding means the fail fires from about 19.5 s.
			int sec = Mathf.RoundToInt(TimeoutInSec - (Time.realtimeSinceStartup - _startTime));

			if (sec < 0)
				sec = 0;
			TimeSpan t = new TimeSpan(0, 0, sec);

			// Plays at most one tick per real second during the last five seconds.
			if (sec >= 0 && sec <= 5 && (Time.realtimeSinceStartup - _tickDelta >= 1))
			{
				SoundController.I.PlayGUISound("tick8");
				_tickDelta = Time.realtimeSinceStartup;
			}

			TimerLabel.text = t.Hours.ToString("D2") + ":" + t.Minutes.ToString("D2") + ":" + t.Seconds.ToString("D2");
			// Fraction of time left for the slider, e.g. 5 s elapsed of 20 gives 0.75.
			float val = 1 - Mathf.Clamp01((Time.realtimeSinceStartup - _startTime) / TimeoutInSec);
			Timer.sliderValue = val;

			if (sec <= 0)
			{
				_stopTimer = true;
				OnFail();
			}
		}
		else
		{
			// Runs only while the timer is stopped; the counter is zeroed so DelayedHide starts
			// once.
			if (_burnedTotalCount >= _heads.Length * 2)
			{
				_burnedTotalCount = 0;
				StartCoroutine("DelayedHide");
			}
		}

		if (_lines != null)
		{
			// Drives the light movers of every line each frame, including after a win when the
			// timer is stopped.
			foreach (var line in _lines)
			{
				if (line.Value != null)
					line.Value.DoUpdate();
			}
		}
	}

	private IEnumerator DelayedHide()
	{
		// Short pause so the last burn frame is seen, then the exit button is restored and the
		// window is closed.
		yield return new WaitForSeconds(0.5f);

		var exitBtn = GUIController.I.UIRoot.transform.GetComponentInChildren<WindowExit>();
		if (exitBtn != null)
			GUIController.I.ShowGUIPart(exitBtn.gameObject, false, 0.5f);

		GUIController.I.Back();
	}

	private IEnumerator StartMiniGame(float time)
	{
		// The delay lets the start alert from HackMiniGame show before the board appears.
		yield return new WaitForSeconds(time);

		currentPoint = MiniGameGenerator.Point.negative;
		_currentColor = -1;
		_burnedTotalCount = 0;
		_isPressed = false;
		Pointer.enabled = false;

		// A fresh random board every round; both grids come back indexed [row][column].
		_board = MiniGameGenerator.Generate(BoardSize, BoardSize, ColorsCount);
		while (Heads.transform.childCount > 0)
			Heads.transform.GetChild(0).Eliminate();

		_heads = new GameObject[ColorsCount][];
		for (int i = 0; i < ColorsCount; i++)
			_heads[i] = new GameObject[2];

		for (int j = 0; j < BoardSize; j++)
		{
			for (int i = 0; i < BoardSize; i++)
			{
				_cellLines[j][i].enabled = false;
				Utils.SetSprite(_cellBacks[j][i], "CellBack");

				if (_board.WithLines[j][i] == MiniGameGenerator.BlockColor)
				{
					// Unused cells keep no back sprite.
					_cellBacks[j][i].enabled = false;
					continue;
				}

				Color c = Colors[_board.WithLines[j][i]];
				// Backs start hidden; OneLine enables and colours them when a line is finished.
				_cellBacks[j][i].enabled = false;

				if (_board.OnlyHeads[j][i] != MiniGameGenerator.BlockColor)
				{
					GameObject obj = Utils.MakeGameObj(HeadPrefab);
					int colId = _board.OnlyHeads[j][i];
					// A colour with a third head would overwrite slot 1.
					if (_heads[colId][0] == null)
					{
						obj.name = "Head0_" + colId;
						_heads[colId][0] = obj;
					}
					else
					{
						obj.name = "Head1_" + colId;
						_heads[colId][1] = obj;
					}
					obj.transform.parent = Heads.transform;
					obj.transform.localScale = Vector3.one;
					obj.transform.localPosition = _cellBacks[j][i].transform.localPosition;
					var sp = obj.GetComponentInChildren<UISprite>();
					sp.color = c;

					// Only the sprite name changes here; the back stays hidden until a line
					// covering this head is finished.
					Utils.SetSprite(_cellBacks[j][i], "HeadTailBack");
				}
			}
		}

		if (_lines != null)
		{
			foreach (var p in _lines)
				p.Value.Dispose();
			_lines.Clear();
		}
		else
			_lines = new Dictionary<int, OneLine>(ColorsCount);

		// Each line gets the heads-only grid, so it knows only head cells and treats every other
		// cell as free.
		for (int i = 0; i < ColorsCount; i++)
			_lines.Add(i, new OneLine(_board.OnlyHeads, _cellBacks, _cellLines, Colors, LightPrefab, i, this));

		// Input and the countdown start only from here, after the board is fully built.
		_startTime = Time.realtimeSinceStartup;
		_stopTimer = false;

		LocationExplorer.StartGame(ExpContext);
	}


	private MiniGameGenerator.Point ScreenToBoard()
	{
		// Row is taken from negative local y because the grid grows downward, e.g. with 100 unit
		// cells a hit at (230, -160) gives column 2, row 2.
		var localMousePos = LinesBackGridObject.InverseTransformPoint(UICamera.lastHit.point);
		var rowcol = new Vector2(Mathf.RoundToInt(localMousePos.x / LinesBackGrid.cellWidth),
			Mathf.RoundToInt(-localMousePos.y / LinesBackGrid.cellHeight));
		var p = new MiniGameGenerator.Point(rowcol);
		return p;
	}

	private void OnPointerDown()
	{
		if (!_stopTimer)
		{
			var p = ScreenToBoard();
			if (p.x >= 0 && p.x < BoardSize && p.y >= 0 && p.y < BoardSize)
			{
				// OnlyHeads holds a colour only on head cells, so pressing a head selects that
				// colour.
				_currentColor = _board.OnlyHeads[p.y][p.x];
				if (_currentColor != MiniGameGenerator.BlockColor)
				{
					Pointer.enabled = true;
					// SetHead clears that colour's previous line and starts again from the pressed
					// head, which may be either of the pair.
					_lines[_currentColor].SetHead(p);
					foreach (KeyValuePair<int, OneLine> line in _lines)
					{
						if (line.Key != _currentColor)
							line.Value.UpdateLine();
					}
					_isPressed = true;
					Pointer.color = Colors[_currentColor];
				}
				else
				{
					// Pressing a non-head cell resumes the first line that passes through it; if
					// none does, nothing is held.
					foreach (KeyValuePair<int, OneLine> line in _lines)
					{
						if (line.Value.HasPoint(p))
						{
							_isPressed = true;
							_currentColor = line.Value.Color;
							Pointer.color = Colors[_currentColor];
							// TrimTo drops the pressed cell as well; the next Update adds it back,
							// since the cell differs from the reset currentPoint.
							line.Value.TrimTo(p);
							line.Value.IsDrawNow = true;
							Pointer.enabled = true;
							break;
						}
					}
				}
			}
		}
	}

	private void OnPointerUp()
	{
		if (!_stopTimer)
		{
			// -1 is never a key, so a release without a held line skips straight to the reset and
			// the win check.
			if (_lines.ContainsKey(_currentColor))
			{
				bool connected = false;
				// Any other line sharing a cell with the held line is cleared; a line that was
				// complete makes this an unconnect.
				for (int i = 0; i < _lines[_currentColor].Line.Count; i++)
				{
					var p = _lines[_currentColor].Line[i];
					foreach (KeyValuePair<int, OneLine> line in _lines)
					{
						if (line.Value.Color != _currentColor && line.Value.HasPoint(p))
						{
							if (line.Value.IsComplete)
								connected = true;
							line.Value.Reset();
						}
					}
				}
				// Must follow the resets: Reset hides shared sprites, and turning drawing off
				// redraws the held line with filled backs over them.
				_lines[_currentColor].IsDrawNow = false;

				if (connected)
					SoundController.I.PlayGUISound("Vzlom_UnConnect");
				else if (_lines[_currentColor].IsComplete)
					SoundController.I.PlayGUISound("Vzlom_Connect");
			}

			_isPressed = false;
			_currentColor = -1;
			Pointer.enabled = false;
			currentPoint = MiniGameGenerator.Point.negative;
			int filledWhenWin;
			// The full board is not required; all colours complete is enough to win.
			if (CheckWin(false, out filledWhenWin))
			{
				_stopTimer = true;
				OnWin(filledWhenWin);
			}
		}
	}

	private bool CheckWin(bool checkFullBoard, out int filled)
	{
		// Sums cells over all lines and ANDs completion, e.g. eight complete lines covering 45
		// cells win unless checkFullBoard demands 49.
		int filledCount = 0;
		bool isAllComplete = true;
		foreach (KeyValuePair<int, OneLine> line in _lines)
		{
			filledCount += line.Value.Line.Count;
			isAllComplete &= line.Value.IsComplete;
		}

		filled = filledCount;

		if (isAllComplete)
		{
			if (checkFullBoard)
				isAllComplete = filledCount == BoardSize * BoardSize;
		}

		return isAllComplete;
	}

	private void HackMiniGame(GameObject sender)
	{
		var price = ModelGame.I.ServerData.Settings.MiniGameStartPrice[0];
		// The sender's transform is passed along with the request; nothing changes unless the
		// price can be paid.
		TakeResourceTransaction transaction = ModelGame.I.Warehouse.QueryTakeResources(price.Item.Type, price.Count, "miniGameStart", sender.transform);
		if (transaction.IsCanBeDone)
		{
			// After paying, the start button is greyed and the exit button hidden so the round
			// cannot be restarted or left mid-game.
			transaction.Take();
			StartButton.isEnabled = false;
			Utils.SetSprite(StartButtonBack, "button_gray");
			StartButtonLabel.color = (Color)Constants.ColorsValues[Constants.ColorsNames.ButtonGrayText];
			var exitBtn = GUIController.I.UIRoot.transform.GetComponentInChildren<WindowExit>();
			if (exitBtn != null)
				GUIController.I.HideGUIPart(exitBtn.gameObject, false);
			BattleMessageController.I.ShowText(ModelGame.I.ServerData.GetPhrase("MiniGameStartAlert"), true, false);
			BattleMessageController.I.LabelMessage.color = (Color)Constants.ColorsValues[Constants.ColorsNames.ButtonOrangeText];
			BattleMessageController.I.LabelMessage.effectColor = Color.black;

			// Waits 0.5 s so the start alert shows before the board appears.
			StartCoroutine(StartMiniGame(0.5f));
		}
	}

	/// <summary>
	/// Second of four win animation steps chained by callbacks: three lights at speed 10, then 20,
	/// then 30, then both heads burn, each after a short pause.
	/// </summary>
	private IEnumerator AnimStep2(OneLine line)
	{
		yield return new WaitForSeconds(0.2f);

		line.StartLight(3, true, true, 20, () =>
		{
			StartCoroutine(AnimStep3(line));
		});
	}

	private IEnumerator AnimStep3(OneLine line)
	{
		yield return new WaitForSeconds(0.1f);

		line.StartLight(3, true, true, 30, () =>
		{
			StartCoroutine(AnimStep4(line));
		});
	}

	/// <summary>
	/// Plays the burn animation on head i of the line; each head counts one burn when its animation
	/// finishes.
	/// </summary>
	private void BurnMe(OneLine line, int i)
	{
		UISprite sp = _heads[line.Color][i].GetComponentInChildren<UISprite>();
		UISpriteAnimation spA = _heads[line.Color][i].GetComponentInChildren<UISpriteAnimation>();
		SoundController.I.PlayGUISound("Vzlom_Burnout");
		if (i == 0)
		{
			// The first head also removes the lights and redraws the line with burn sprites, so
			// this happens once per line.
			spA.OnFinish = () =>
			{
				sp.color = Colors[line.Color];
				spA.enabled = false;
				line.StopLights();
				line.UpdateLine(true);
				_burnedTotalCount++;
			};
		}
		else
		{
			spA.OnFinish = () =>
			{
				spA.enabled = false;
				sp.color = Colors[line.Color];
				_burnedTotalCount++;
			};
		}
		// The head shows white while burning, and its colour is restored when the animation ends.
		sp.color = Color.white;
		spA.enabled = true;
		spA.Reset();
	}

	private IEnumerator AnimStep4(OneLine line)
	{
		yield return new WaitForSeconds(0.05f);

		for (int i = 0; i < 2; i++)
			BurnMe(line, i);
	}

	private void OnWin(int filledCount, bool IsMoney = false)
	{
		SoundController.I.PlayGUISound("LevelUp");
		// Light runs and burns start only when the lines hold cells; only the burns lead Update to
		// close the window.
		if (filledCount > 0)
		{
			// Runs on every line at once; each line carries on through its own AnimStep chain.
			for (int i = 0; i < _lines.Count; i++)
			{
				var line = _lines[i];
				line.StartLight(3, true, true, 10, () =>
					{
						StartCoroutine(AnimStep2(line));
					});
			}
		}

		// The win is reported right away; the animations that follow only close the window.
		_isStarted = false;
		LocationExplorer.WinGame(ExpContext, IsMoney);
	}

	private void OnFail()
	{
		// Cleared so a later OnEnable resets the board instead of keeping the failed one.
		_isStarted = false;
		SoundController.I.PlayGUISound("Vzlom_Fail");

		ShowFailDialog();
	}

	private void ShowFailDialog()
	{
		// Cleared here and set again only by a paid attempt that cannot be paid.
		_tryBuyResources = false;
		// A paid win uses the first entry of the hack price, which differs from the start price.
		var price = ModelGame.I.ServerData.Settings.MiniGameHackPrice[0];
		ActionD actionCallback = null;

		GUIController.I.ShowMessageBoxText(ModelGame.I.ServerData.GetPhrase("VzlomTimeout"),
			ModelGame.I.ServerData.GetPhrase("Close"),
			Utils.F(ModelGame.I.ServerData.GetPhrase("MiniGameContinueText"),
			ResourceCounterController.GetItemIcon(price.Item), price.Count),
			actionCallback ?? (actionCallback = new ActionD(() =>
			{
				// Close restores the exit button and leaves the window.
				var exitBtn = GUIController.I.UIRoot.transform.GetComponentInChildren<WindowExit>();
				if (exitBtn != null)
					GUIController.I.ShowGUIPart(exitBtn.gameObject);
				GUIController.I.Back();
			})),
			new ActionD(() =>
			{
				var exitBtn = GUIController.I.UIRoot.transform.GetComponentInChildren<WindowExit>();
				if (exitBtn != null)
					GUIController.I.ShowGUIPart(exitBtn.gameObject);
				// Set before the payment check so that, if payment fails, reopening the window
				// brings this dialog back.
				_tryBuyResources = true;
				TakeResourceTransaction transaction = ModelGame.I.Warehouse.QueryTakeResources(price.Item.Type, price.Count, "miniGameMoneyWin");
				if (transaction.IsCanBeDone)
				{
					_tryBuyResources = false;
					transaction.Take();
					// Reports the purchase with the resources actually taken, then records the win
					// as bought and closes the window.
					CommandsStreams.Main.OnNext(new MiniGameBuyed(MiniGameBuyed.MiniGameTypeE.Wires, MiniGameBuyed.BuyKindE.Win,
						transaction.OriginalTakeTupleArray));
					LocationExplorer.WinGame(ExpContext, true);
					GUIController.I.Back();
				}
			}), GUIController.ButtonColor.Red, GUIController.ButtonColor.Green);
	}

	//отдельная линия
	public class OneLine : IDisposable
	{
		/// <summary>
		/// First cell of the line, or Point.negative when the line is empty.
		/// </summary>
		public MiniGameGenerator.Point Head;
		/// <summary>
		/// Cells in drawing order; while not empty, Line[0] is the head.
		/// </summary>
		public List<MiniGameGenerator.Point> Line;

		/// <summary>
		/// Heads-only grid [row][column]; the value -1 or BlockColor marks a cell free to draw on.
		/// </summary>
		private int[][] _board;
		private GameObject _lightPrefab;
		/// <summary>
		/// Shared with the controller and with every other line.
		/// </summary>
		private UISprite[][] _backs;
		private UISprite[][] _lines;
		private Color[] _colors;
		/// <summary>
		/// Lights currently running along this line; entries stay null until their staggered start.
		/// </summary>
		private LightMover[] _lightMovers;
		private MiniGameController _owner;
		private int _color;
		private bool _isDrawNow;
		private bool _disposed;

		public OneLine(int[][] board, UISprite[][] backs, UISprite[][] lines, Color[] colors, GameObject lightPrefab, int selfColor, MiniGameController owner)
		{
			Head = MiniGameGenerator.Point.negative;
			_owner = owner;
			_board = board;
			_backs = backs;
			_lines = lines;
			_colors = colors;
			_lightPrefab = lightPrefab;
			Line = new List<MiniGameGenerator.Point>();
			_color = selfColor;
			IsComplete = false;
		}

		/// <summary>
		/// True only for orthogonal neighbours, e.g. (2,3) and (2,4); the diagonal pair (2,3) and
		/// (3,4) is false.
		/// </summary>
		private bool IsNear(MiniGameGenerator.Point p1, MiniGameGenerator.Point p2)
		{
			if (p1 == null)
				return false;
			if (p2 == null)
				return false;
			if (p1 == p2)
				return false;

			if (p1.x == p2.x)
				return (Mathf.Abs(p1.y - p2.y) == 1);
			if (p1.y == p2.y)
				return (Mathf.Abs(p1.x - p2.x) == 1);

			return false;
		}

		/// <summary>
		/// For a diagonal neighbour, returns the vertical step cell first, then the horizontal one;
		/// e.g. from (2,3) to (3,4) it gives (2,4) and (3,3). Returns null for any other cell.
		/// </summary>
		private MiniGameGenerator.Point[] GetDiagonal(MiniGameGenerator.Point p1, MiniGameGenerator.Point p2)
		{
			if (p1 == null)
				return null;
			if (p2 == null)
				return null;
			if (p1 == p2)
				return null;

			if (p2.IsEqual(new MiniGameGenerator.Point(p1.x + 1, p1.y + 1)))
				return new[] { new MiniGameGenerator.Point(p1.x, p1.y + 1), new MiniGameGenerator.Point(p1.x + 1, p1.y) };
			if (p2.IsEqual(new MiniGameGenerator.Point(p1.x - 1, p1.y + 1)))
				return new[] { new MiniGameGenerator.Point(p1.x, p1.y + 1), new MiniGameGenerator.Point(p1.x - 1, p1.y) };
			if (p2.IsEqual(new MiniGameGenerator.Point(p1.x - 1, p1.y - 1)))
				return new[] { new MiniGameGenerator.Point(p1.x, p1.y - 1), new MiniGameGenerator.Point(p1.x - 1, p1.y) };
			if (p2.IsEqual(new MiniGameGenerator.Point(p1.x + 1, p1.y - 1)))
				return new[] { new MiniGameGenerator.Point(p1.x, p1.y - 1), new MiniGameGenerator.Point(p1.x + 1, p1.y) };

			return null;
		}

		/// <summary>
		/// Screen directions; Down means y grows, since rows grow downward.
		/// </summary>
		private enum Direction
		{
			None,
			Down,
			Left,
			Up,
			Right
		}

		/// <summary>
		/// Direction of the step from prev to curr; None for equal or non-adjacent-in-line cells.
		/// </summary>
		private static Direction GetDirection(MiniGameGenerator.Point prev, MiniGameGenerator.Point curr)
		{
			if (prev == null)
				return Direction.None;
			if (curr == null)
				return Direction.None;
			if (prev == curr)
				return Direction.None;
			if (prev.IsEqual(curr))
				return Direction.None;

			if (prev.x == curr.x)
			{
				if (prev.y < curr.y)
					return Direction.Down;

				return Direction.Up;
			}

			if (prev.y == curr.y)
			{
				if (prev.x < curr.x)
					return Direction.Right;

				return Direction.Left;
			}

			return Direction.None;
		}

		public int Color
		{
			get { return _color; }
		}

		/// <summary>
		/// Changing the value redraws at once; while drawing, cells show no filled back.
		/// </summary>
		public bool IsDrawNow
		{
			get
			{
				return _isDrawNow;
			}
			set
			{
				if (_isDrawNow != value)
				{
					_isDrawNow = value;
					UpdateLine();
				}
			}
		}

		/// <summary>
		/// Set when the line reaches its other head; cleared by Reset, RemoveLast and Dispose.
		/// </summary>
		public bool IsComplete { get; private set; }

		public bool HasPoint(MiniGameGenerator.Point cell)
		{
			for (var i = 0; i < Line.Count; i++)
			{
				if (MiniGameGenerator.Point.IsEqual(Line[i], cell))
					return true;
			}

			return false;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only a direct Dispose clears lights and cells; the finalizer path only marks the line
		/// disposed.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// Освобождаем управляемые ресурсы
					if (_lightMovers != null)
					{
						for (int i = 0; i < _lightMovers.Length; i++)
						{
							_lightMovers[i].DestroyLights();
							_lightMovers[i] = null;
						}
						_lightMovers = null;
					}
					Line.Clear();
					Line = null;
					_board = null;
					IsComplete = false;
				}
				_disposed = true;
			}
		}

		~OneLine()
		{
			Dispose(false);
		}

		/// <summary>
		/// Starts a one-cell line at the cell and takes the line's colour from the grid there.
		/// </summary>
		public void SetHead(MiniGameGenerator.Point cell)
		{
			Reset();
			_isDrawNow = true;
			Head = cell;
			_color = _board[cell.y][cell.x];
			Line.Add(cell);
		}

		/// <summary>
		/// Hides this line's sprites even where another line drew over them, so callers redraw the
		/// other lines after it.
		/// </summary>
		public void Reset()
		{
			for (int i = 0; i < Line.Count; i++)
			{
				MiniGameGenerator.Point item = Line[i];
				_backs[item.y][item.x].enabled = false;
				_lines[item.y][item.x].enabled = false;
			}

			Head = MiniGameGenerator.Point.negative;
			Line.Clear();
			IsComplete = false;
		}

		/// <summary>
		/// True when the cell is the one before the last, which Update reads as the pointer moving
		/// back.
		/// </summary>
		public bool IsPreLastCell(MiniGameGenerator.Point cell)
		{
			if (Line.Count > 1)
			{
				MiniGameGenerator.Point lastPoint = Line[Line.Count - 2];
				return MiniGameGenerator.Point.IsEqual(cell, lastPoint);
			}
			return false;
		}

		public bool IsLastCell(MiniGameGenerator.Point cell)
		{
			if (Line.Count > 1)
			{
				MiniGameGenerator.Point lastPoint = Line[Line.Count - 1];
				return MiniGameGenerator.Point.IsEqual(cell, lastPoint);
			}
			return false;
		}

		/// <summary>
		/// Extends the line with the cell when allowed and returns whether the line changed. A
		/// diagonal jump is bridged through one of its two corner cells, without further recursion.
		/// </summary>
		public bool AddCell(MiniGameGenerator.Point cell, bool checkDiagonals = true)
		{
			if (IsComplete)
				return false;
			if (cell == null)
				return false;
			if (MiniGameGenerator.Point.IsEqual(cell, MiniGameGenerator.Point.negative))
				return false;
			if (MiniGameGenerator.Point.IsEqual(Head, MiniGameGenerator.Point.negative))
			{
				SetHead(cell);

				return true;
			}

			// Accepts free cells and the other head of this colour; heads of other colours and
			// this line's own head are refused.
			if (_board[cell.y][cell.x] == -1 || _board[cell.y][cell.x] == MiniGameGenerator.BlockColor || (_board[cell.y][cell.x] == _color && !MiniGameGenerator.Point.IsEqual(cell, Head)))
			{
				if (_board[cell.y][cell.x] == -1 || _board[cell.y][cell.x] == MiniGameGenerator.BlockColor || _board[cell.y][cell.x] == _color)
				{
					// Re-entering a cell already in the line cuts the line back to it; TrimTo
					// drops the cell, so it is added again.
					if (HasPoint(cell))
					{
						TrimTo(cell);
						Line.Add(cell);
						UpdateLine();
						return true;
					}
					// Jumps farther than one cell are refused unless they are diagonal and a
					// corner cell can be added first.
					if (!IsNear(Line[Line.Count - 1], cell))
					{
						if (checkDiagonals)
						{
							var oneOrTwoPoints = GetDiagonal(Line[Line.Count - 1], cell);
							if (oneOrTwoPoints != null)
							{
								// Tries the vertical corner, then the horizontal one; only if one
								// of them is added is the target tried.
								if (!AddCell(oneOrTwoPoints[0], false))
								{
									if (!AddCell(oneOrTwoPoints[1], false))
										return false;
									return AddCell(cell, false);
								}
								return AddCell(cell, false);
							}
							return false;
						}
						return false;
					}

					// Reaching a head of this colour here can only be the other head, which
					// completes the line.
					if (_board[cell.y][cell.x] == _color)
						IsComplete = true;

					Line.Add(cell);
					UpdateLine();

					return true;
				}

				return false;
			}
			return false;
		}



		/// <summary>
		/// Picks each cell's sprite from its neighbours: the head and the tail get end pieces
		/// pointing into the line, and middle cells get straight or corner pieces. Burn mode
		/// appends "Burn" to every name.
		/// </summary>
		public void UpdateLine(bool isBurn = false)
		{
			for (int i = 0; i < Line.Count; i++)
			{
				var cell = Line[i];
				string postfix = isBurn ? "Burn" : string.Empty;
				string spriteName = "HorLine" + isBurn;
				if (MiniGameGenerator.Point.IsEqual(cell, Head))
				{
					// A head alone has no piece; its line sprite is hidden but still given the
					// colour.
					if (Line.Count > 1)
					{
						Direction d = GetDirection(cell, Line[i + 1]);
						switch (d)
						{
							case Direction.Down:
								spriteName = "HeadBottomLine";
								break;
							case Direction.Up:
								spriteName = "HeadTopLine";
								break;
							case Direction.Left:
								spriteName = "HeadLeftLine";
								break;
							case Direction.Right:
								spriteName = "HeadRightLine";
								break;
						}
					}
					else
					{
						_lines[cell.y][cell.x].enabled = false;
						_lines[cell.y][cell.x].color = _colors[_color];
						continue;
					}
				}
				else
				{
					// The tail points back the way it came, e.g. after a step Down it shows
					// HeadTopLine.
					if (i == Line.Count - 1)
					{
						Direction d = GetDirection(Line[i - 1], cell);

						switch (d)
						{
							case Direction.Down:
								spriteName = "HeadTopLine";
								break;
							case Direction.Up:
								spriteName = "HeadBottomLine";
								break;
							case Direction.Left:
								spriteName = "HeadRightLine";
								break;
							case Direction.Right:
								spriteName = "HeadLeftLine";
								break;
						}
					}
					else
					{
						// The incoming direction picks straight or corner, and the outgoing one
						// picks which corner, e.g. in Down and out Right gives LeftBottomCorner.
						Direction p = GetDirection(Line[i - 1], cell);
						Direction n = i + 1 >= Line.Count ? Direction.None : GetDirection(cell, Line[i + 1]);

						switch (p)
						{
							case Direction.Down:
								spriteName = "VertLine";
								switch (n)
								{
									case Direction.Left:
										spriteName = "RightBottomCorner";
										break;
									case Direction.Right:
										spriteName = "LeftBottomCorner";
										break;
								}
								break;
							case Direction.Up:
								spriteName = "VertLine";
								switch (n)
								{
									case Direction.Left:
										spriteName = "RightTopCorner";
										break;
									case Direction.Right:
										spriteName = "LeftTopCorner";
										break;
								}
								break;
							case Direction.Left:
								spriteName = "HorLine";
								switch (n)
								{
									case Direction.Up:
										spriteName = "LeftBottomCorner";
										break;
									case Direction.Down:
										spriteName = "LeftTopCorner";
										break;
								}
								break;
							case Direction.Right:
								spriteName = "HorLine";
								switch (n)
								{
									case Direction.Up:
										spriteName = "RightBottomCorner";
										break;
									case Direction.Down:
										spriteName = "RightTopCorner";
										break;
								}
								break;
						}
					}
				}
				// A finished line fills its backs with its colour; while drawing, only backs
				// already in this colour are hidden, so backs of other colours stay.
				if (!_isDrawNow)
				{
					_backs[cell.y][cell.x].enabled = true;
					_backs[cell.y][cell.x].color = _colors[_color];
				}
				else
				{
					if (_backs[cell.y][cell.x].color == _colors[_color])
						_backs[cell.y][cell.x].enabled = false;
				}

				_lines[cell.y][cell.x].enabled = true;
				_lines[cell.y][cell.x].color = _colors[_color];
				Utils.SetSprite(_lines[cell.y][cell.x], spriteName + postfix);
			}
		}

		/// <summary>
		/// Removes the tail cell and its sprites; the line is no longer complete afterwards.
		/// </summary>
		public bool RemoveLast(bool useUpdate = true)
		{
			if (Line.Count > 0)
			{
				var cell = Line[Line.Count - 1];
				_backs[cell.y][cell.x].enabled = false;
				_lines[cell.y][cell.x].enabled = false;
				Line.RemoveAt(Line.Count - 1);
				IsComplete = false;
				if (useUpdate)
					UpdateLine();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Removes cells from the end up to and including the given cell but never the head, e.g.
		/// A,B,C,D trimmed to B leaves A; a cell not in the line trims it to the head.
		/// </summary>
		public void TrimTo(MiniGameGenerator.Point cell)
		{
			if (cell == null)
				return;
			if (MiniGameGenerator.Point.IsEqual(cell, MiniGameGenerator.Point.negative))
				return;
			while (Line.Count > 1)
			{
				var lastCell = Line[Line.Count - 1];
				if (!MiniGameGenerator.Point.IsEqual(cell, lastCell))
					RemoveLast(false);
				else
				{
					RemoveLast(false);
					break;
				}
			}
			UpdateLine();
		}

		public void StopLights()
		{
			if (_lightMovers != null)
			{
				for (int i = 0; i < _lightMovers.Length; i++)
				{
					_lightMovers[i].DestroyLights();
					_lightMovers[i] = null;
				}
				_lightMovers = null;
			}
		}

		public void StartLight(int n, bool fromHead, bool oneShot, float lightSpeed, ActionD onFinish)
		{
			// Any running lights are removed first, so only one set exists per line.
			StopLights();
			_lightMovers = new LightMover[n];
			for (int i = 0; i < n; i++)
				_owner.StartCoroutine(AddLight(i, fromHead, oneShot, lightSpeed, i + 1 == n ? onFinish : null));
		}

		private IEnumerator AddLight(int i, bool fromHead, bool oneShot, float lightSpeed, ActionD onFinish)
		{
			// Staggers movers by four frames each: starts at frames 0, 4 and 8 for three lights.
			for (int x = 0; x < i * 4; x++)
				yield return new WaitForEndOfFrame();
			_lightMovers[i] = new LightMover();
			_lightMovers[i].StartLight(fromHead, oneShot, lightSpeed, _lightPrefab, _lines, Line, onFinish);
		}

		public void DoUpdate()
		{
			if (_lightMovers != null)
			{
				for (int i = 0; i < _lightMovers.Length; i++)
				{
					if (_lightMovers[i] != null)
						_lightMovers[i].DoUpdate();
				}
			}
		}

		/// <summary>
		/// Moves a group of light sprites along a line cell by cell, one waypoint at a time.
		/// </summary>
		private class LightMover
		{
			private bool _fromHead;
			private bool _oneShot;
			private ActionD _onFinish;
			private bool _isLightStarted;
			private int _currnetLightCell;
			private List<UnityEngine.Vector3> _pos;
			private List<int> _rot;
			private List<GameObject> _lights = new List<GameObject>();
			private float _lastLightShow;
			private float _lightSpeed;
			private GameObject _lightPrefab;
			private UISprite[][] _lines;
			private List<MiniGameGenerator.Point> _line;

			public void StartLight(bool fromHead, bool oneShot, float lightSpeed, GameObject lightPrefab, UISprite[][] lines, List<MiniGameGenerator.Point> line, ActionD onFinish)
			{
				_fromHead = fromHead;
				_oneShot = oneShot;

				_onFinish = onFinish;
				_isLightStarted = true;
				_currnetLightCell = 0;
				_rot = new List<int>();
				_pos = new List<UnityEngine.Vector3>();
				DestroyLights();
				_lights = new List<GameObject>();

				_lightSpeed = lightSpeed;
				_lightPrefab = lightPrefab;
				_lines = lines;
				_line = line;

				if (_fromHead)
				{
					// Three lights start on the head cell at half scale, with animation offsets 0,
					// 2 and 4 so they flicker out of step.
					for (int i = 0; i < 3; i++)
					{
						GameObject l = Utils.MakeGameObj(_lightPrefab);
						l.transform.parent = _lines[_line[0].y][_line[0].x].transform.parent;
						l.transform.localScale = new UnityEngine.Vector3(0.5f, 0.5f, 0.5f);
						l.transform.localPosition = _lines[_line[0].y][_line[0].x].transform.localPosition;
						UISpriteAnimation a = l.GetComponentInChildren<UISpriteAnimation>();
						a.StartIndex = i * 2;
						a.Reset();
						_lights.Add(l);
					}

					for (int i = 0; i < _line.Count; i++)
					{
						MiniGameGenerator.Point cell = _line[i];
						UnityEngine.Vector3 lp = _lines[cell.y][cell.x].transform.localPosition;

						// The first and last cells compare against themselves and get None, so
						// they take the straight branch.
						Direction d = GetDirection(i == 0 ? cell : _line[i - 1], cell);
						Direction n = GetDirection(cell, i == _line.Count - 1 ? cell : _line[i + 1]);

						// Straight cells and ends repeat the previous rotation; the first cell
						// uses its outgoing direction. Turns use the outgoing direction in degrees
						// about z: Down 0, Right 90, Up 180, Left 270.
						if (d == n || d == Direction.None || n == Direction.None)
						{
							if (_rot.Count > 0)
								_rot.Add(_rot[_rot.Count - 1]);
							else
							{
								switch (n)
								{
									case Direction.Down:
										_rot.Add(0);
										break;
									case Direction.Up:
										_rot.Add(180);
										break;
									case Direction.Left:
										_rot.Add(270);
										break;
									case Direction.Right:
										_rot.Add(90);
										break;
								}
							}

							_pos.Add(lp);
						}
						else
						{
							switch (n)
							{
								case Direction.Down:
									_rot.Add(0);
									break;
								case Direction.Up:
									_rot.Add(180);
									break;
								case Direction.Left:
									_rot.Add(270);
									break;
								case Direction.Right:
									_rot.Add(90);
									break;
							}

							_pos.Add(lp);
						}
					}
				}
			}

			public void DoUpdate()
			{
				if (_isLightStarted && _oneShot)
				{
					for (int i = 0; i < _lights.Count; i++)
					{
						GameObject l = _lights[i];
						// Speed is a local distance per frame, not per second.
						l.transform.localPosition = UnityEngine.Vector3.MoveTowards(l.transform.localPosition, _pos[_currnetLightCell], _lightSpeed);
						// Each light faces the rotation of the waypoint it just left; none has
						// been left before the first.
						l.transform.localRotation = UnityEngine.Quaternion.Euler(0, 0, _currnetLightCell <= 0 ? 0 : _rot[_currnetLightCell - 1]);
						if (UnityEngine.Vector3.Distance(l.transform.localPosition, _pos[_currnetLightCell]) < 0.2f)
						{
							// All lights share one waypoint index, so the first light to arrive
							// moves the target for all of them.
							_currnetLightCell++;
							if (_currnetLightCell == _pos.Count)
							{
								_isLightStarted = false;
								// Clearing the lights ends this loop, and the callback runs once.
								DestroyLights();

								if (_onFinish != null)
									_onFinish();
							}
						}
					}
				}
			}

			/// <summary>
			/// Destroys the light objects and empties the list, which stops DoUpdate from moving
			/// them.
			/// </summary>
			public void DestroyLights()
			{
				if (_lights != null)
				{
					for (int i = 0; i < _lights.Count; i++)
						UnityEngine.Object.Destroy(_lights[i]);
					_lights.Clear();
				}
			}
		}
	}
}
