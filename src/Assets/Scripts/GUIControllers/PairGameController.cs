/*
 * Runs a memory pair mini-game: pairs are laid out by difficulty, the player pays a start price,
 * every card is shown for ShowTime seconds and then hidden, and a countdown runs while cards are
 * opened two at a time. GUI switches, resource changes and cancelled partial buys arrive through
 * CommandsStreams subscriptions made in OnEnable. ProcessCells keeps open cards on the static
 * State stack; a match leaving every card visible wins, a mismatch spends one start-price item,
 * and timing out opens a dialog to close or buy the win. GameCleanup resets the progress flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Evolution.Util;
using Assets.Plugins.GameModel;
using static Assets.Plugins.GameModel.ModelWarehouse;
using Evolution.GameModel.LocationExplorer;
using Evolution.Protocols;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Random = UnityEngine.Random;

public class PairGameController : MonoBehaviour {
	/// <summary>
	/// Overlay sprite names: orange marks the first opened card, green a matched pair and red a
	/// mismatched pair.
	/// </summary>
	public const string ORANGE = "o_orange";
	public const string GREEN = "o_green";
	public const string RED = "o_red";

	private const int TIMES_TO_FLASH_AT_WIN = 2;
	private const string WIN_MESSAGE = "MiniGameNumbersGameWin";
	private const string BEFORE_SHOW = "PairGameMessageBeforeShow";
	private const string AFTER_SHOW = "PairGameMessageAfterShow";
	private const string BUTTON_LABEL = "BreakingGameStartText";
	private const string OUT_OF_TIME = "VzlomTimeout";
	private const string OPEN_FOR_MONEY = "MiniGameContinueText";

	public const float FADE_IN_OUT_TICK = 0.3f;
	public static PairGameController I;
	/// <summary>
	/// Static round inputs: difficulty and time limit are read when the GUI opens, ShowTime by the
	/// preview and ExpContext when the game is won.
	/// </summary>
	public static ServerData.MiniGame.PairGameDifficultyE ContextDifficulty;
	public static int GameTimeLimit;
	public static float ShowTime;
	public static MinigameContext ExpContext;

	/// <summary>
	/// Cards currently face up and unresolved, holding zero, one or two buttons; static, so it is
	/// shared and is emptied in GameCleanup.
	/// </summary>
	private static readonly Stack<PairGameButton> State = new Stack<PairGameButton>();
	/// <summary>
	/// Cached waits of 0.3, 0.6 and 0.9 seconds, reused by the coroutines so that no new wait
	/// object is built per use.
	/// </summary>
	public static readonly WaitForSeconds Tick1 = new WaitForSeconds(FADE_IN_OUT_TICK);
	public static readonly WaitForSeconds Tick2 = new WaitForSeconds(FADE_IN_OUT_TICK * 2);
	public static readonly WaitForSeconds Tick3 = new WaitForSeconds(FADE_IN_OUT_TICK * 3);

	/// <summary>
	/// _gameStarted stops the field being rebuilt on later switches into this GUI; _tryBuyResources
	/// marks a paid win that has not completed; _noDiskToContinue marks a countdown stopped for
	/// lack of items.
	/// </summary>
	private bool _gameStarted;
	private bool _tryBuyResources;
	private bool _noDiskToContinue;
	private float _lastTickTime;

	/// <summary>
	/// These are defaults only; Awake replaces all three with the curves set in the inspector.
	/// </summary>
	public static AnimationCurve OUT_CURVE = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	public static AnimationCurve IN_CURVE_LEAN =
		AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	public static AnimationCurve IN_CURVE =
		AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

	public AnimationCurve InCurve;
	public AnimationCurve InCurveLean;
	public AnimationCurve OutCurve;

	private CompositeDisposable _subscriptions;

	public UIPanel Grid;
	public GameObject PairGameCellPairProto;
	public PairGameCellPair[] Cells;

	public UILabel TimerLabel;
	public UISlider Timer;

	public UIButton StartButton;

	public UISprite StartButtonBack;
	public UILabel StartButtonLabel;

	public UISprite DiskIndicatorIcon;
	public UILabel DiskIndicatorLabel;

	public BattleMessageController Messages;

	/// <summary>
	/// Card positions are consumed two per pair, so these 24 points place 12 pairs; each game
	/// shuffles the list in place.
	/// </summary>
	private static readonly List<Vector3> Coords24 = new List<Vector3> {
		new Vector3(-232f, -226f, 0f),
		new Vector3(+232f, -226f, 0f),
		new Vector3(-232f, +226f, 0f),
		new Vector3(+232f, +226f, 0f),
		new Vector3(-090f, -240f, 0f),
		new Vector3(+090f, -240f, 0f),
		new Vector3(-090f, +240f, 0f),
		new Vector3(+090f, +240f, 0f),
		new Vector3(-146f, -142f, 0f),
		new Vector3(+146f, -142f, 0f),
		new Vector3(-146f, +142f, 0f),
		new Vector3(+146f, +142f, 0f),
		new Vector3(-243f, -085f, 0f),
		new Vector3(+243f, -085f, 0f),
		new Vector3(-243f, +085f, 0f),
		new Vector3(+243f, +085f, 0f),
		new Vector3(-060f, -060f, 0f),
		new Vector3(+060f, -060f, 0f),
		new Vector3(-060f, +060f, 0f),
		new Vector3(+060f, +060f, 0f),
		new Vector3(-158f, 000f, 0f),
		new Vector3(+158f, 000f, 0f),
		new Vector3(000f, -162f, 0f),
		new Vector3(000f, +162f, 0f)
	};

	private static readonly List<Vector3> Coords18 = new List<Vector3> {
		new Vector3(-235f, -215f, 0f),
		new Vector3(+235f, -215f, 0f),
		new Vector3(-235f, +215f, 0f),
		new Vector3(+235f, +215f, 0f),
		new Vector3(-117f, -160f, 0f),
		new Vector3(+117f, -160f, 0f),
		new Vector3(-117f, +160f, 0f),
		new Vector3(+117f, +160f, 0f),
		new Vector3(-208f, -059f, 0f),
		new Vector3(+208f, -059f, 0f),
		new Vector3(-208f, +059f, 0f),
		new Vector3(+208f, +059f, 0f),
		new Vector3(000f, -237f, 0f),
		new Vector3(000f, +237f, 0f),
		new Vector3(000f, -104f, 0f),
		new Vector3(000f, +104f, 0f),
		new Vector3(-081f, 000f, 0f),
		new Vector3(+081f, 000f, 0f)
	};

	private static readonly List<Vector3> Coords14 = new List<Vector3> {
		new Vector3(-144f, -224f, 0f),
		new Vector3(+144f, -224f, 0f),
		new Vector3(-144f, +224f, 0f),
		new Vector3(+144f, +224f, 0f),
		new Vector3(-197f, -089f, 0f),
		new Vector3(+197f, -089f, 0f),
		new Vector3(-197f, +089f, 0f),
		new Vector3(+197f, +089f, 0f),
		new Vector3(-066f, -066f, 0f),
		new Vector3(+066f, -066f, 0f),
		new Vector3(-066f, +066f, 0f),
		new Vector3(+066f, +066f, 0f),
		new Vector3(000f, -180f, 0f),
		new Vector3(000f, +180f, 0f)
	};

	private static readonly List<Vector3> Coords10 = new List<Vector3> {
		new Vector3(-215f, -113f, 0f),
		new Vector3(+215f, -113f, 0f),
		new Vector3(-215f, +113f, 0f),
		new Vector3(+215f, +113f, 0f),
		new Vector3(000f, -223f, 0f),
		new Vector3(000f, +223f, 0f),
		new Vector3(000f, -083f, 0f),
		new Vector3(000f, +083f, 0f),
		new Vector3(-120f, 000f, 0f),
		new Vector3(+120f, 000f, 0f)
	};

	/// <summary>
	/// Zero-length timer, so Update has something to tick before OnGuiSwitch creates the game
	/// timer.
	/// </summary>
	private EggTimer _eggTimer = EggTimer.Create(0f);
	/// <summary>
	/// Key watched in OnResourceChange; System.Tuple compares by value, so a fresh
	/// Tuple.Create(type) still finds the matching dictionary entry.
	/// </summary>
	private Tuple<ServerData.Item.TypeE> _virusType = Tuple.Create(ServerData.Item.TypeE.Disc);

	private void StartBreakingButton(GameObject sender) {
		// Only the button named StartButton starts a round, using the first MiniGameStartPrice
		// entry as the cost; if that cannot be taken, nothing changes.
		if (sender.name == "StartButton") {

			var priceCount = ModelGame.I.ServerData.Settings.MiniGameStartPrice[0];

			TakeResourceTransaction transaction = ModelGame.I.Warehouse.QueryTakeResources(
				priceCount.Item.Type,
				priceCount.Count,
				"miniGameStart",
				sender.transform);

			if (transaction.IsCanBeDone) {
				transaction.Take();
				// Disable and grey out the start button and hide the exit window while the preview
				// and round run.
				StartButton.isEnabled = false;
				Utils.SetSprite(StartButtonBack, "button_gray");
				StartButtonLabel.color = (Color) Constants.ColorsValues[Constants.ColorsNames.ButtonGrayText];
				ShowOrHideExitButton(false);
				MessageBeforeShow();
				StartCoroutine(ShowAllThenStartGame(0.5f));
			}
		}
	}

	private void OnResourceChange(Dictionary<Tuple<ServerData.Item.TypeE>, Tuple<int, int>> message) {
		if (_virusType == null) {
			return;
		}
		// Item1 is shown as the current count, and a null value shows 0.
		if (message.ContainsKey(_virusType)) {
			var fake = message[_virusType];
			DiskIndicatorLabel.text = "" + (fake != null ? fake.Item1 : 0);

			// A countdown stopped for lack of items resumes once the count turns positive: with
			// grace 2, the coroutine waits 1 s, shows the after-show message, waits 1 s more, then
			// takes an item.
			if (fake != null && fake.Item1 > 0 && _noDiskToContinue) {
				_noDiskToContinue = false;
				StopCoroutine("GraceSecCoro");
				StartCoroutine(GraceSecCoro(2f));
			}
		}
	}

	private IEnumerator GraceSecCoro(float grace) {
		yield return new WaitForSeconds(grace / 2);
		MessageAfterShow();
		yield return new WaitForSeconds(grace / 2);
		TakeDisk();
	}

	private void OnCancel(PartialBuyCancelled partialBuyCancelled) {
		OnFail();
	}

	private void OnGuiSwitch(GUISwitch guiSwitch) {
		// Reacts only to a switch into PairGame from another GUI; after this return, the next
		// check reduces to Current != PairGame.
		if (guiSwitch.Next != GUIType.PairGame) {
			return;
		}
		if (guiSwitch.Current != GUIType.PairGame && guiSwitch.Next == GUIType.PairGame) {
			// Returning while out of items retries the charge, and returning after an uncompleted
			// paid win reopens the fail dialog. Otherwise a fresh round is set up, but only once.
			if (_noDiskToContinue) {
				TakeDisk();
			} else if (!_tryBuyResources) {
				if (!_gameStarted) {
					_gameStarted = true;
					_eggTimer = EggTimer.Create(
						GameTimeLimit,
						OnEggCreate,
						OnEggTick,
						OnEggComplete
					);
					StartButton.isEnabled = true;
					InitGameField(DificultyToCoords(ContextDifficulty));
					GameInitialization();
				}
			} else {
				OnFail();
			}
		}
	}

	private void Awake() {
		// Copy the inspector curves into the static fields, overriding the EaseInOut defaults.
		OUT_CURVE = OutCurve;
		IN_CURVE_LEAN = InCurveLean;
		IN_CURVE = InCurve;
	}

	private void OnEnable() {
		// Registers as the singleton and subscribes; OnDisable disposes all three subscriptions
		// and clears I.
		I = this;
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGuiSwitch));
		_subscriptions.Add(CommandsStreams.ResChan.Subscribe(OnResourceChange));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<PartialBuyCancelled>(OnCancel));
	}

	private void OnDisable() {
		_subscriptions.Dispose();
		I = null;
	}

	private void Start() {
		Grid.Refresh();
	}

	private void Update() {
		_eggTimer.Tick();
	}

	private void OnEggCreate(float period) {
		UpdateTimerLabel(period);
		Timer.sliderValue = 1f;
		_lastTickTime = 0f;
	}

	private void OnEggTick(float period, float left) {
		var roundedLeft = Mathf.RoundToInt(left);
		// In the last five rounded seconds, a tick plays at most once per real second; for
		// example, left 4.6 rounds to 5 and sounds.
		if (roundedLeft >= 0 && roundedLeft <= 5 && Time.realtimeSinceStartup - _lastTickTime >= 1f) {
			SoundController.I.PlayGUISound("tick8");
			_lastTickTime = Time.realtimeSinceStartup;
		}
		UpdateTimerLabel(roundedLeft);
		// The slider shows the remaining fraction, so 30 of 60 seconds gives 0.5.
		Timer.sliderValue = Mathf.Clamp01(left / period);
	}

	private void OnEggComplete() {
		OnFail();
	}

	private void UpdateTimerLabel(float time) {
		// Seconds become an hh:mm:ss label, so 125 gives 00:02:05.
		var timeSpan = new TimeSpan(0, 0, MathUtil.RoundToInt(time));
		TimerLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
	}

	private void GameInitialization() {
		if (ModelGame.I != null && ModelGame.I.ServerData != null) {
			var priceCount = ModelGame.I.ServerData.Settings.MiniGameStartPrice[0];
			var type = priceCount.Item.Type;
			// Replace the watched key and the indicator icon only when the start-price item type
			// differs.
			if (_virusType == null || _virusType.Item1 != type) {
				_virusType = Tuple.Create(type);
				DiskIndicatorIcon.spriteName = ResourceCounterController.GetItemIcon(type);
			}


			// The label is the localized phrase followed by the price item's icon and count.
			StartButtonLabel.text = ModelGame.I.ServerData.GetPhrase(BUTTON_LABEL) +
			                        ResourceCounterController.GetItemIcon(priceCount.Item) + priceCount.Count;
			Utils.SetSprite(StartButtonBack, "button_green");
			StartButtonLabel.color = (Color) Constants.ColorsValues[Constants.ColorsNames.ButtonGreenText];
			var autoSize = StartButton.GetComponent<ButtonAutoSize>();
			if (autoSize) {
				autoSize.Resize();
			}
		}
	}

	private void GameCleanup() {
		_eggTimer.Stop();
		_gameStarted = false;
		_tryBuyResources = false;
		_noDiskToContinue = false;
		State.Clear();
	}

	private void OnFail() {
		GameCleanup();
		SoundController.I.PlayGUISound("Vzlom_Fail");
		ShowFailDialog();
	}

	private void OnWin() {
		// Report the win only when a context was supplied; false here contrasts with the paid win
		// in ShowFailDialog, which passes true.
		if (ExpContext != null)
			LocationExplorer.WinGame(ExpContext, false);
		GameCleanup();
		ShowOrHideExitButton(true);
		StartCoroutine(OnWinCoro());
	}

	private IEnumerator OnWinCoro() {
		// This is a lazy LINQ query, so each foreach below evaluates it again against the cells'
		// current state.
		var cells = (from x in Cells where x.IsBothOpened() select x);
		foreach (var pairGameCellPair in cells) {
			pairGameCellPair.SetAllGreen();
		}
		// Cards stay green for 0.9 s, then flash twice 0.6 s apart, then the level-up sound plays
		// and the screen is left.
		yield return Tick3;
		for (var i = 0; i < TIMES_TO_FLASH_AT_WIN; i++) {
			foreach (var pairGameCellPair in cells) {
				pairGameCellPair.FlashOverlay();
			}
			yield return Tick2;
		}
		SoundController.I.PlayGUISound("LevelUp");
		GUIController.I.Back(false);
	}

	private void ShowOrHideExitButton(bool show) {
		// The exit window is searched for under the UI root; if it is absent, nothing is shown or
		// hidden.
		var windowExit = GUIController.I.UIRoot.transform.GetComponentInChildren<WindowExit>();
		if (windowExit != null) {
			if (show) {
				GUIController.I.ShowGUIPart(windowExit.gameObject, true);
			} else {
				GUIController.I.HideGUIPart(windowExit.gameObject, false);
			}
		}
	}

	private void ShowFailDialog() {
		// The red button closes the game, and the green one pays the first MiniGameHackPrice entry
		// to win outright.
		var price = ModelGame.I.ServerData.Settings.MiniGameHackPrice[0];

		GUIController.I.ShowMessageBoxText(
			ModelGame.I.ServerData.GetPhrase(OUT_OF_TIME),
			ModelGame.I.ServerData.GetPhrase("Close"),
			Utils.F(ModelGame.I.ServerData.GetPhrase(OPEN_FOR_MONEY),
				ResourceCounterController.GetItemIcon(price.Item), price.Count),
			() => {
				ShowOrHideExitButton(true);
				GUIController.I.Back(false);
			},
			() => {
				ShowOrHideExitButton(true);
				// This is set before the query and cleared only on success, so a later switch back
				// into this GUI goes to OnFail and shows this dialog again.
				_tryBuyResources = true;
				var transaction = ModelGame.I.Warehouse.QueryTakeResources(
					price.Item.Type,
					price.Count,
					"miniGameMoneyWin"
				);
				if (transaction.IsCanBeDone) {
					_tryBuyResources = false;
					transaction.Take();
					// Announce the paid win with the items actually taken, then report it and
					// leave the screen.
					CommandsStreams.Main.OnNext(new MiniGameBuyed(MiniGameBuyed.MiniGameTypeE.Pair,
						MiniGameBuyed.BuyKindE.Win, transaction.OriginalTakeTupleArray));
					LocationExplorer.WinGame(ExpContext, true);
					GUIController.I.Back(false);
				}
			},
			GUIController.ButtonColor.Red,
			GUIController.ButtonColor.Green
		);
	}

	private void MessageBeforeShow() {
		Messages.ShowText(ModelGame.I.ServerData.GetPhrase(BEFORE_SHOW));
		BattleMessageController.I.LabelMessage.color = (Color) Constants.ColorsValues[Constants.ColorsNames.ButtonOrangeText];
		BattleMessageController.I.LabelMessage.effectColor = Color.black;
	}

	private void MessageAfterShow() {
		Messages.ShowText(ModelGame.I.ServerData.GetPhrase(AFTER_SHOW));
		BattleMessageController.I.LabelMessage.color = (Color) Constants.ColorsValues[Constants.ColorsNames.ButtonGreenText];
		BattleMessageController.I.LabelMessage.effectColor = Color.black;
	}

	public void TakeDisk(int count = 1) {
		// Charges count units of the start-price item: success starts the countdown, while failure
		// stops it and sets _noDiskToContinue so that OnResourceChange or OnGuiSwitch can retry.
		var priceCount = ModelGame.I.ServerData.Settings.MiniGameStartPrice[0];

		TakeResourceTransaction transaction = ModelGame.I.Warehouse.QueryTakeResources(
			priceCount.Item.Type,
			count,
			"miniGameContinue",
			transform);

		if (transaction.IsCanBeDone) {
			transaction.Take();
			_eggTimer.Start();
		} else {
			_noDiskToContinue = true;
			_eggTimer.Stop();
		}
	}

	public static float GetTime() {
		return Time.realtimeSinceStartup;
	}

	public void ProcessCells(PairGameButton button) {
		// Clicks count only while the countdown runs, which also ignores them during the preview
		// and after cleanup.
		if (!_eggTimer.IsRunning) {
			return;
		}
		// The loop runs at most twice: a third click first clears the two open cards, then loops
		// round to open the clicked card as a new first card.
		while (true) {
			if (State.Count == 0) {
				// A first card is shown with an orange overlay; the Count == 1 check below then
				// finds the same button and breaks.
				State.Push(button);
				button.Show();
				button.SetOverlay(ORANGE);
			}
			if (State.Count == 1) {
				var firstButton = State.Peek();
				// Clicking the card that is already open does nothing.
				if (firstButton == button) {
					break;
				}
				State.Push(button);
				button.Show();
				// A matching Id keeps both cards open and turns them green; if no card is then
				// hidden anywhere, overlays are cleared and the game is won.
				if (firstButton.Id == button.Id) {
					firstButton.OpenForever();
					button.OpenForever();
					PlayPositiveSound();
					if (CheckForWinCondition()) {
						firstButton.Clear();
						button.Clear();
						OnWin();
						break;
					}
					firstButton.SetOverlay(GREEN);
					button.SetOverlay(GREEN);
				} else {
					// On a mismatch, both cards turn red and one item is charged; they stay up
					// until the next click clears them.
					button.SetOverlay(RED);
					firstButton.SetOverlay(RED);
					TakeDisk();
				}
				break;
			} else if (State.Count == 2) {
				// The clicked button is skipped, so it is not cleared or hidden before being
				// reopened as the new first card.
				foreach (var pairGameButton in State) {
					if (pairGameButton != button) {
						pairGameButton.Clear();
						pairGameButton.Hide();
					}
				}
				State.Clear();
			} else {
				break;
			}
		}
	}

	private void PlayPositiveSound() {
		StartCoroutine(PlayPositiveSoundCoro());
	}

	private IEnumerator PlayPositiveSoundCoro() {
		yield return Tick2;
		SoundController.I.PlayGUISound("Vzlom_Connect");
	}

	private bool CheckForWinCondition() {
		// The game is won when no card in any pair is hidden.
		return Cells.All(pair => pair.IsBothNotHidden());
	}

	private IEnumerator ShowAllThenStartGame(float wait) {
		// Wait, show every card, then wait one frame before timing ShowTime seconds in real time.
		yield return new WaitForSeconds(wait);
		foreach (var pair in Cells) {
			pair.ShowBoth();
		}
		yield return null;
		var start = GetTime();
		float maxSec = ShowTime;
		while (GetTime() < start + ShowTime) {
			var dt = GetTime() - start;
			var left = MathUtil.RoundToInt(ShowTime - dt);
			if (left < maxSec) {
				maxSec = left;
			}
			yield return null;
		}
		// Hide the cards over four rounds 0.3 s apart: in rounds one to three, each shown card
		// hides when MathUtil.Dice0(3) is true, and round four hides all that remain.
		var loop = 0;
		do {
			loop++;
			foreach (var pair in Cells) {
				for (var i = 0; i < pair.Pair.Length; i++) {
					var cell = pair.Pair[i];
					if (cell.State == PairGameButton.StateE.Showed) {
						if (loop == 4 || MathUtil.Dice0(3)) {
							cell.Hide();
						}
					}
				}
			}
			yield return Tick1;
		} while (loop < 4);
		MessageAfterShow();
		yield return new WaitForSeconds(0.5f);
		// The countdown starts only now, so clicks are accepted from this point.
		_eggTimer.Start();
	}

	private void InitGameField(IList<Vector3> coords) {
		// Shuffle the pairs and the shared coordinate list, then give pair n points 2n and 2n+1;
		// Easy's ten points place pairs 0 to 4, and later pairs go to ToHell.
		Cells.ShuffleInPlace();
		coords.ShuffleInPlace();
		for (var cellNum = 0; cellNum < Cells.Length; cellNum++) {
			if (cellNum < coords.Count / 2) {
				Cells[cellNum].SetCell(coords[2*cellNum], coords[2*cellNum+1]);
			} else {
				Cells[cellNum].ToHell();
			}
		}
		Grid.Refresh();
	}

	private IList<Vector3> DificultyToCoords(ServerData.MiniGame.PairGameDifficultyE contextDifficulty) {
		// Easy, Normal, Hard and Impossible map to 5, 7, 9 and 12 pairs; any other value uses the
		// Easy layout.
		switch (contextDifficulty) {
			case ServerData.MiniGame.PairGameDifficultyE.Easy:
				return Coords10;
			case ServerData.MiniGame.PairGameDifficultyE.Normal:
				return Coords14;
			case ServerData.MiniGame.PairGameDifficultyE.Hard:
				return Coords18;
			case ServerData.MiniGame.PairGameDifficultyE.Impossible:
				return Coords24;
			default:
				return Coords10;
		}
	}

	private void RecreateGridInEditor() {
		// Editor-only rebuild: one pair per atlas sprite named t plus a digit, with both buttons
		// showing that sprite and the pair Id set to its name.
		if (!Application.isEditor) {
			return;
		}
		if (Cells != null) {
			foreach (var pair in Cells) {
				if (pair != null) {
					DestroyImmediate(pair);
				}
			}
		}
		// The array has a fixed size of 33, and entries beyond the number of matching sprites stay
		// null.
		Cells = new PairGameCellPair[33];
		{
			var i = 0;
			var atlas = PairGameCellPairProto.GetComponent<PairGameCellPair>().Pair[0].Icon.atlas;
			foreach (var spriteName in atlas.GetListOfSprites()) {
				if (spriteName.StartsWith("t") && Utils.IsNumber(spriteName[1])) {
					var proto = (GameObject) Instantiate(PairGameCellPairProto);
					proto.name = spriteName + "_pair";
					proto.transform.parent = Grid.transform;
					var pair = proto.GetComponent<PairGameCellPair>();
					foreach (var button in pair.Pair) {
						var pairGameButton = button.GetComponent<PairGameButton>();
						pairGameButton.Icon.spriteName = spriteName;
					}
					Cells[i++] = pair;
					pair.Id = spriteName;
				}
			}
		}
	}
}
