using System.Collections.Generic;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using UnityEngine;
using Yarx;

/// <summary>
/// Вид боя на сцене боя: стороны (PlayerController слева и справа) с видами юнитов, точки арены,
/// эффекты, последний подстреленный бот и итоги боя для экранов победы и поражения.
/// Юниты появляются на арене с началом интро (StartIntro) и по сообщению модели AddNewUnitToBattle; с началом боя (StartBattle) уходит экран загрузки,
/// гибель игрока открывает окно воскрешения, конец боя - экран победы или поражения.
/// </summary>
public class BattleController : MonoBehaviour
{
	internal static BattleController I { get; private set; }

	private const string UnitPrefabPath = "Characters/UnitPrefab";

	public FxManager FxManager;
	public ArenaPivots2 UnitedArenaPivots;

	internal readonly Dictionary<ArenaSideE, PlayerController> Players = new Dictionary<ArenaSideE, PlayerController>();

	/// <summary>Куда пришёлся последний выстрел по боту (камера победы и поражения)</summary>
	internal Transform LastShotBotPos;

	/// <summary>Итог боя (FinishBattle)</summary>
	internal FinishBattle BattleStats { get; private set; }

	internal global::BattleStats Stats
	{
		get { return BattleStats == null ? null : BattleStats.Stats; }
	}

	internal global::BattleStats NearestStats
	{
		get { return BattleStats == null ? null : BattleStats.NearestStats; }
	}

	/// <summary>Идёт появление босса: от BossIncome до BossIntroFinished</summary>
	internal bool IsBossIncome { get; private set; }

	/// <summary>Открыто окно воскрешения (ShowRessurectionWindow), закрывает GUIController</summary>
	internal bool IsRessurectionMode;

	/// <summary>Цена воскрешения в открытом окне (окно снова после банка)</summary>
	private int _ressurectionPrice;

	private CompositeDisposable _subscriptions;

	/// <summary>Вид юнита игрока</summary>
	internal UnitController Player
	{
		get
		{
			PlayerController left;
			if (!Players.TryGetValue(ArenaSideE.Left, out left))
			{
				return null;
			}
			return left.Units.Find(x => x.Role == ModelUnit.RoleE.Player);
		}
	}

	private void Awake()
	{
		I = this;
		if (FxManager == null)
		{
			FxManager = GetComponentInChildren<FxManager>();
		}
		if (FxManager == null)
		{
			FxManager = gameObject.AddComponent<FxManager>();
		}
		if (UnitedArenaPivots == null)
		{
			UnitedArenaPivots = FindObjectOfType<ArenaPivots2>();
		}
		foreach (PlayerController player in GetComponentsInChildren<PlayerController>(true))
		{
			Players[player.ArenaSide] = player;
		}
		AddSide(ArenaSideE.Left);
		AddSide(ArenaSideE.Right);
	}

	private void AddSide(ArenaSideE side)
	{
		if (Players.ContainsKey(side))
		{
			return;
		}
		GameObject go = new GameObject("Player" + side);
		go.transform.parent = transform;
		go.AddComponent<PlayMakerFSM>();
		PlayerController player = go.AddComponent<PlayerController>();
		player.ArenaSide = side;
		Players.Add(side, player);
	}

	private void OnEnable()
	{
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<AddNewUnitToBattle>(OnAddNewUnitToBattle));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<StartIntro>(OnStartIntro));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<StartBattle>(x => GUIController.I.SceneLoaderHide()));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<BossIncome>(x => IsBossIncome = true));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<BossIntroFinished>(x => IsBossIncome = false));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ShowRessurectionWindow>(OnShowRessurectionWindow));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<RessurectionShowBank>(x => IsRessurectionMode = true));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
	}

	private void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _subscriptions);
	}

	private void OnDestroy()
	{
		if (I == this)
		{
			I = null;
		}
	}

	/// <summary>
	/// Бой окончен: экран победы (в инстансе - победы в инстансе, в PvP - PvP) или поражения поверх боя
	/// </summary>
	private void OnFinishBattle(FinishBattle msg)
	{
		BattleStats = msg;
		GUIType gui;
		if (msg.IsPVPBattle)
		{
			gui = msg.IsWin ? GUIType.BattleWinPVP : GUIType.BattleLosePVP;
		}
		else if (msg.IsWin)
		{
			gui = msg.AdvInstance != null ? GUIType.BattleWinInst : GUIType.BattleWin;
		}
		else
		{
			gui = GUIType.BattleLose;
		}
		GUIController.I.Switch(gui, false);
	}

	/// <summary>
	/// Игрок погиб: окно воскрешения за цену (или бесплатно); ответ уходит модели
	/// </summary>
	private void OnShowRessurectionWindow(ShowRessurectionWindow msg)
	{
		IsRessurectionMode = true;
		_ressurectionPrice = msg.Price;
		GUIController.I.ShowMessageBoxText(
			ModelGame.I.ServerData.GetPhrase("RessurectionWindowText").F(msg.Price),
			ModelGame.I.ServerData.GetPhrase("RessurectionWindowOk"),
			ModelGame.I.ServerData.GetPhrase("RessurectionWindowCancel"),
			() => Answer(GUIShowRessurectionWindowResult.ResultE.Ressurect),
			() => Answer(GUIShowRessurectionWindowResult.ResultE.Cancel),
			true, false);
	}

	/// <summary>
	/// Банк закрыт (кристаллов на воскрешение не хватило, RessurectionShowBank): окно воскрешения снова
	/// </summary>
	private void OnGUISwitch(GUISwitch msg)
	{
		if (msg.Current == GUIType.Bank && IsRessurectionMode)
		{
			OnShowRessurectionWindow(new ShowRessurectionWindow(_ressurectionPrice));
		}
	}

	private void Answer(GUIShowRessurectionWindowResult.ResultE result)
	{
		IsRessurectionMode = false;
		CommandsStreams.Main.OnNext(new GUIShowRessurectionWindowResult(result));
	}

	internal PlayerController GetOpponent(PlayerController player)
	{
		PlayerController opponent;
		Players.TryGetValue(player.ArenaSide == ArenaSideE.Left ? ArenaSideE.Right : ArenaSideE.Left, out opponent);
		return opponent;
	}

	/// <summary>
	/// Начало интро: на арену выходят первые юниты (игрок, союзники и первый бот); остальные придут с AddNewUnitToBattle
	/// </summary>
	private void OnStartIntro(StartIntro msg)
	{
		foreach (int id in msg.UnitIds)
		{
			OnAddNewUnitToBattle(new AddNewUnitToBattle(id, ModelGame.I.BattleData.GetSlot(id), 0));
		}
	}

	/// <summary>
	/// Модель ввела юнита в бой: его вид встаёт в слот своей стороны
	/// </summary>
	private void OnAddNewUnitToBattle(AddNewUnitToBattle msg)
	{
		Evolution.Battle.LocalServer.UnitBattleData unitData = ModelGame.I.BattleData.GetUnitData(msg.Id);
		if (unitData == null)
		{
			return;
		}
		ModelUnit model = unitData.Model;
		PlayerController owner = Players[model.Side];
		UnitController existing = owner.Units.Find(x => x.Id == msg.Id);
		if (existing != null)
		{
			existing.SlotId = msg.Slot;
			return;
		}
		GameObject go = Utils.MakeGameObj((GameObject)Resources.Load(UnitPrefabPath), owner.transform, "unit_" + msg.Id, true);
		go.transform.position = SlotPosition(owner, msg.Slot, model.Distance);
		UnitController unit = go.GetComponent<UnitController>();
		unit.SlotId = msg.Slot;
		unit.Init(owner, msg.SummonedInfo ?? new BattleUnitInfo(model), model);
		unit.PrepareForBattle();
		owner.Units.Add(unit);
	}

	private Vector3 SlotPosition(PlayerController owner, int slot, MoveToDistance.DistanceE distance)
	{
		if (UnitedArenaPivots == null)
		{
			return owner.transform.position;
		}
		if (owner.ArenaSide == ArenaSideE.Left)
		{
			Transform[] slots = UnitedArenaPivots.PlayerSlots;
			return slots != null && slot < slots.Length ? slots[slot].position : owner.transform.position;
		}
		Transform[] enemySlots = distance == MoveToDistance.DistanceE.Near ? UnitedArenaPivots.EnemySlotsNear
			: (distance == MoveToDistance.DistanceE.Middle ? UnitedArenaPivots.EnemySlotsMiddle : UnitedArenaPivots.EnemySlotsFar);
		return enemySlots != null && slot < enemySlots.Length ? enemySlots[slot].position : owner.transform.position;
	}
}
