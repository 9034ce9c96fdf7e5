/*
 * ModelGame is the single session object: Awake stores it in the static I, and the rest of the
 * game reaches player, warehouse, allies, maps and the sub-models through it. Start subscribes to
 * command streams, creates Allies, Warehouse and Client, then starts the server-data download;
 * ServerDataUpdated installs the storage and can call RestartGame to build a fresh game, while
 * LoadGame rebuilds one from a save through LoadImpl. A battle starts in two steps: a StartBattle
 * overload stores enemies, drop and BattleData in fields and switches scene, then
 * BattleSceneLoaded runs a coroutine that builds LoadContent from those fields. Saving goes
 * through ISaveable.Save into nested JSON, with SaveGame(lite) only arming a timer that Update
 * turns into a full save about 30 seconds later. Update drives health regeneration from
 * HealthTimer and the per-frame ticking of every sub-model.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using ServerData;
using System.Linq;
using Evolution.GameModel;
using Func = System.Func<ServerData.Storage>;
using Yarx;
using Yarx.Collections;
using System;
using HutongGames.PlayMaker;
using Assets.Plugins.Common;
using Evolution.GameModel.LocationExplorer;
using Yarx.Subjects;
using Evolution.GameModel.Quests;
using Evolution.Client;
using Evolution.GameModel.Technologies;
using Evolution.GameModel.Offers;
using Assets.Plugins.GameModel;
using Evolution.Protocols.Game;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Locations;
using Assets.Plugins.GameModel.DailyBonuses;
using Evolution.Protocols.External;
using Assets.Plugins.Evolution.Protocols;
using System.Text;
using Assets.Plugins.TiledLocation;
using Assets.Plugins.Evolution;
using Assets.Plugins.Evolution.Logging;
using System.Threading;
using Evolution.GameModel.Ordeals;
using Evolution.GameModel.Instances;
using Evolution.Battle.LocalServer;
using Assets.Plugins.GameModel.Buildings;
using Assets.Plugins.GameModel.Bank;
using Assets.Plugins.TimeEvents;
using Assets.Plugins.SocialAspect;

/// <summary>
/// содержит данные о текущей сессии
/// </summary>
class ModelGame : MonoBehaviour, ISaveable
{
    #region Константы
    /// <summary>
    /// When DebugFlags contains this name, IsCanSaveGame returns false, so neither an explicit full
    /// save nor a deferred lite save reaches storage.
    /// </summary>
    public const string DebugFlagNameDontSaveGame = "dontsavegame";
    private const int KeyVersion = 1;
    private const int KeyPlayer = 1;
    private const int KeyWarehouse = 2;
    private const int KeyMyUnits = 3;
    private const int KeyQuests = 4;
    private const int KeyMaps = 5;

    /// <summary>
    /// These keys are shared by ISaveable.Save and LoadImpl; renaming one side stops existing saves
    /// from loading that field.
    /// </summary>
    internal const string _jsonFieldNameGame = "game";
    internal const string _jsonFieldNameDate = "date";
    internal const string _jsonFieldNamePlayer = "player";
    internal const string _jsonFieldNameWarehouse = "warehouse";

    internal const string _jsonFieldNameSocialTakenWins = "socialTakenWins";

    
    internal const string _jsonFieldNameTotalGoldBuyed = "totalGoldBuyed";
    internal const string _jsonFieldNameTotalDiamondBuyed = "totalDiamondBuyed";
    internal const string _jsonFieldNameVipLevel = "vipLevel";
    internal const string _jsonKeyMetricsCounter = "metricsCounter";
    internal const string _jsonFieldNameSupportHasNewMessages = "supportHasNewMessages";
    internal const string _jsonFieldNameSearchSquadCount = "searchSquadCount";
    internal const string _jsonFieldNameBuildSquadCount = "buildSquadCount";
    internal const string _jsonFieldNameDailyBonuses = "dailyBonuses";

    /// <summary>
    /// Followed by an item id, this prefix names the Values entry that SetNamedValuesForSave fills
    /// with a running shop timer's serialization string.
    /// </summary>
    private const string _baffTimerPrefix = "baff_timer_ss:";

    /// <summary>
    /// A Values key is this prefix plus an item id, and its value is the craft count; LoadCraftItem
    /// parses the id back from the key suffix, so "craft_list:12" restores item 12.
    /// </summary>
    private const string _craftListSaveGamePrefix = "craft_list:";
    private const string _helicopterListSaveGamePrefix = "craft_list:";
    /// <summary>
    /// Followed by an item id, this prefix names a 1/0 flag mirroring UniqueItem.IsNew; on load a
    /// missing key (read as -1) counts as new.
    /// </summary>
    private const string _invShopSaveGamePrefix = "inv_shop:";
    /// <summary>
    /// PlayVideoOnce appends the video name to this prefix and stores a bool under the result, so
    /// each named video plays only on its first request.
    /// </summary>
    private const string _playVideoOnceVarName = "play_video_once_";
    #endregion

    #region Private data fields
    /// <summary>
    /// Only replaced with an empty list in BattleClear and counted in its log message.
    /// </summary>
    private List<GameObject> _battleModelObjects;
    /// <summary>
    /// State machines ticked in LateUpdate and UpdateBattleData, but only while _battleData is
    /// non-null; the battle coroutine replaces the list with a fresh empty one.
    /// </summary>
    private List<Fsm> _battleFsms;
    /// <summary>
    /// The live battle: while non-null, Update ticks it, health regeneration is suspended, cloud
    /// sync is skipped and application pause forces a battle pause.
    /// </summary>
    BattleData _battleData;
    /// <summary>
    /// Carries the wave restrictions chosen by a StartBattle overload over to BattleSceneLoaded,
    /// which passes them into the coroutine.
    /// </summary>
    ServerData.WaveRestrictions[] _waveRestrictions;

    class LoadContext
    {
        public ModelGame Game;
    }

    #endregion

    #region Core

    #region Constructor

    /// <summary>
    /// Only sets up state that does not need server data; Allies, Warehouse and Client are created
    /// in Start, and Globe, TechTree, QuestManager and the other sub-models in RestartGame.
    /// </summary>
    public ModelGame()
    {
        Fps = new FpsCounter();
        DebugFlags = new NamedValues();
        Quests = new List<ModelQuest>();
        Mines = new List<Mine>();
        CraftList = new Dictionary<ServerData.Item, int>();
        PurchasesManager = new AppStorePurchasesManager();
        BankDiscounts = new BankDiscounts();
        FactoryDiscounts = new FactoryDiscounts();

        // The first callback only deactivates an object; the second makes its FSM restart when
        // next enabled, stops it and deactivates its GameObject, leaving it inactive and ready to
        // restart.
        FsmResourcesCache = new FsmCache("Gameplay/ModelLocal/Unit",
                    (x) =>
                    {
                        x.SetActive(false);
                    },
                    (x) =>
                    {
                        x.Fsm.RestartOnEnable = true;
                        x.Fsm.Stop();
                        x.gameObject.SetActive(false);
                    }
                );
        // Exposed as read-only behaviors, but SetHealth, SetMaxHealth and RecalculateMaxHealth
        // cast them back to UnityBehavior to change the IntEx value in place and push it to
        // subscribers.
        Health = new UnityBehavior<IntEx>(IntEx.Create());
        MaxHealth = new UnityBehavior<IntEx>(IntEx.Create());
        _subscriptions = new CompositeDisposable();
        Values = new NamedValues();
        // Starts at one squad; BuyBuildSquad reads the price at index count-1, so the first
        // purchase uses SecondBuildGroupPrice[0].
        _buildSquadCount = 1;
        LocationMasks = new Dictionary<int, List<MaskData>>();
        MapMasks = new Dictionary<int, List<MaskData>>();
        _maps = new List<ModelMap>();
        TopPanelSelectedResource = global::ServerData.Item.TypeE.None;
        InternetTime = new InternetTimeManagerFile();
        // Starting the accumulator at its limit makes the first qualifying Update publish internet
        // time at once instead of after a second.
        _internetTimeUpdateAccum = _internetTimeAccumMax;
        _addedActions = new List<ActionD>();
        // MinValue lets any cloud save with a real creation date count as newer in
        // OnCloudDataIncome until a save or load sets this.
        CreatedDate = DateTime.MinValue;
        Facebook = new FacebookAspect();
        PromoCodes = new PromoCodesManager();
        SupportHasNewMessages = new UnityBehavior<bool>(false);
        AdManManager = new AdManManager();

        _battleModelObjects = new List<GameObject>();
        _battleFsms = new List<Fsm>();
    }
    #endregion

    internal static Assets.Plugins.Profiling.IProfiler Profiler = Assets.Plugins.Profiling.Main.DefaultProfiler;
    internal readonly FpsCounter Fps;
    public GoalsController Goals;
    public readonly NamedValues DebugFlags;
    public readonly List<ModelQuest> Quests;

    #region Quests
    public ModelQuest CurrentQuest;

    #endregion

    public List<Mine> Mines;

    #region SearchQuads
    private Evolution.GameModel.ModelSearchQuads _modelSearchQuads = null;
    #endregion

    public Dictionary<ServerData.Item, int> CraftList;
    private PlayerActionsLog _playerActionsLog = null;

    #region Shop
    private ModelShop _shop = null;
    #endregion

    internal readonly AppStorePurchasesManager PurchasesManager;
    internal readonly BankDiscounts BankDiscounts;
    /// <summary>
    /// Static, so it survives instances of ModelGame; LoadImpl refills it from Values and Update
    /// ticks it only in the Normal state.
    /// </summary>
    internal static MrgsBonusManager MrgsBonusManager = new MrgsBonusManager();
    internal readonly FactoryDiscounts FactoryDiscounts;

    internal readonly FsmCache FsmResourcesCache;
    ModelBuilding _currentShownBuilding;
    /// <summary>
    /// Pending navigation target recorded by GoToLazy; RestartGame clears it, and it holds either a
    /// building or a mine.
    /// </summary>
    internal GoToLazyData _gotoLazy;
    internal class GoToLazyData
    {
        internal ModelBuilding Building;
        internal Mine Mine;
    }
    #endregion

    #region text static

    /// <summary>
    /// A pool for the whole squad: RecalculateMaxHealth sets the maximum to the player's maximum
    /// plus that of the first in-squad ally.
    /// </summary>
    internal readonly IUnityReadonlyBehavior<IntEx> Health;
    internal readonly IUnityReadonlyBehavior<IntEx> MaxHealth;
    /// <summary>
    /// Largest RegenerationSpeedPercent upgrade from the tech tree; every rate calculation passes
    /// it with HpRegenPerMinute into Utils.AddPercent.
    /// </summary>
    private int _regenHealthBonusPercent;
    /// <summary>
    /// Time.timeScale remembered on application pause so a sniper-mode resume can restore it.
    /// </summary>
    float _timeScaleBeforeOnApplicationPause;
    /// <summary>
    /// Whether the battle was already paused before the application paused; resume logic only
    /// touches the battle when it was not.
    /// </summary>
    bool _prevPauseState;
    /// <summary>
    /// Written into every save and compared with Settings.MinExeVersion in Update; LoadImpl returns
    /// the stored value so Load can run extra steps for saves from build 7 or lower.
    /// </summary>
    public static readonly int BuildVersion = 36;
    internal static Assets.Plugins.Pathes Pathes = Assets.Plugins.Pathes.AppStore;

    #endregion

    #region ISaveable
    /// <summary>
    /// Writes the whole game as one JSON dict. The helpers that copy runtime state into Values must
    /// run before the loop over Values, otherwise this save would hold the previous save's values.
    /// It ends by posting state to the client unless a battle is running.
    /// </summary>
    void ISaveable.Save(JsonSaver save)
    {
        // Refreshed on every save; OnCloudDataIncome compares incoming cloud saves against it.
        CreatedDate = DateTime.Now;
        save.Add(_jsonFieldNameDate, CreatedDate.ToString());
        save.Add("id", CurrentMap.Id);
        save.Add("ownerId", _ownerId);
        save.Add("guid", _gameGuid);
        save.Add("buildVersion", BuildVersion);
        save.Add("currentLocation", CurrentLocation.PersistId);
        // -1 stands for no previous location; LoadImpl looks the id up and simply gets null.
        save.Add("previousLocation", PreviousLocation == null ? -1 : PreviousLocation.PersistId);
        save.Add("health", Health.CurrentValue);
        save.Add("maxHealth", MaxHealth.CurrentValue);
        save.Add("healthTimer", HealthTimer.GetSerializationString());
        save.Add("onLocation", GameController.I.IsOnLocation);
        save.Add(_jsonFieldNameSearchSquadCount, SearchQuads.SearchSquadCount);
        save.Add(_jsonFieldNameBuildSquadCount, _buildSquadCount);
        save.Add(_jsonFieldNameTotalDiamondBuyed, TotalDiamondBought.CurrentValue);
        save.Add(_jsonFieldNameTotalGoldBuyed, TotalGoldBought.CurrentValue);
        save.Add(_jsonFieldNameVipLevel, VipLevel.CurrentValue);
        save.Add(_jsonKeyMetricsCounter, UnityApi._metricsCounter);
        save.Add(_jsonFieldNameSupportHasNewMessages, I.SupportHasNewMessages.CurrentValue);
        var authServer = AuthServer;
        if (authServer != null)
            save.Add(_jsonFieldNameSocialTakenWins, authServer.SerializationString());

        // The discount managers write into Values here, so they must run before the values dict is
        // built.
        BankDiscounts.SaveToNamedValues();
        FactoryDiscounts.SaveToNamedValues();

        Client.Write(save.AddDict("gameClient"));
        ModelGlobe.Write(save.AddDict("globe"), Globe);
        Baffs.Write(save.AddDict("baffs"));
        ModelOrdeals.Write(save.AddDict("ordeals"), Ordeals);
        ModelTechTree.Write(save.AddDict("techTree"), TechTree);
        global::GameStory.Write(save.AddDict("story"), this.GameStory);
        Offers.Write(save.AddDict("offers"));
        Instances.Write(save.AddDict("instances"));

        // Copies flags, tutorials, dialogs, goals, shop timers and item flags into Values;
        // Facebook.SaveDataToValues does the same for its own state.
        SetNamedValuesForSave();
        Facebook.SaveDataToValues();
        var values = save.AddDict("values");
        // WriteNamedValue handles only int, long, string, float, double and bool; entries of any
        // other type are left out of the save.
        foreach (var kvp in Values)
        {
            WriteNamedValue(values, kvp.Key, kvp.Value);
        }

        // Player and warehouse become nested dicts; allies and maps become lists in which each
        // element writes itself through ISaveable.
        SaveSingle(save, _jsonFieldNamePlayer, Player);
        SaveSingle(save, _jsonFieldNameWarehouse, Warehouse);
        this.Save(save, "myUnits", Allies.Units);
        this.Save(save, "maps", Maps);
        QuestManager.Write(save.AddDict("questManager"), QuestManager);
        DailyBonuses.Save(save.AddDict(_jsonFieldNameDailyBonuses));
        TopPanelController.Write(save.AddDict("topPanel"));

        // Outside battle the saved state is also posted through the game client.
        if (State != StateE.InBattle)
            Client.PostState();
    }
    #endregion

    #region EVENT'S Handlers
    /// <summary>
    /// Only a real win (not a test battle) counts a fight; the group is marked killed only when
    /// _battleGroup is set, which just the location-group overload of StartBattle does. Both fields
    /// are cleared whatever the outcome.
    /// </summary>
    void OnFinishBattle(FinishBattle msg)
    {
        if (msg.IsWin && !msg.IsTestBattle)
        {
            FightsCount++;
            Utils.Log("OnFinishBattle");

            if (_battleGroup != null)
                _battleLocation.UnitsKilled(_battleGroup, ModelLocation.UnitGroupData.DieReasonE.InBattle, false, null);
        }

        _battleLocation = null;
        _battleGroup = null;
    }

    #endregion

    #region IS BATTLE VARS

    /// <summary>
    /// Read-only view of _battleData; DoSaveGameImpl and Update use it to tell whether a battle is
    /// running.
    /// </summary>
    public BattleData BattleData
    {
        get
        {
            return _battleData;
        }
    }

    internal ModelLocation _battleLocation = null;
    List<ModelLocation.UnitGroupData> _battleGroup = null;
    ServerData.Bonus _battleDrop = null;
    List<BattleUnitInfo> _battleEnemies = null;
    private BattleData _startBattleData = null;
    /// <summary>
    /// Replacing the value destroys the old BattleData; assigning the same instance does nothing,
    /// and assigning null destroys the current one.
    /// </summary>
    internal BattleData StartBattleData
    {
        get
        {
            return _startBattleData;
        }
        set
        {
            if (_startBattleData == value)
                return;

            if (_startBattleData != null)
                _startBattleData.Destroy();

            _startBattleData = value;
        }
    }

    /// <summary>
    /// Set by every battle-starting overload that uses it and cleared one frame into the battle
    /// coroutine; while true, further battle requests return false.
    /// </summary>
    public bool IsBattleLoadStarted = false;
	public bool OneShotKill = false;
	
    /// <summary>
    /// Builds a battle against the given group on the current location and tags its BattleData with
    /// the test weapon; the coroutine swaps that weapon in for the battle and records what it
    /// replaced.
    /// </summary>
    internal void StartTestWeaponBattle(ServerData.Item testWeaponItem, ServerData.UnitsGroup unitsGroup)
    {
        StartBattle(I.CurrentLocation, unitsGroup, unitsGroup.WaveRestrictions,
            () =>
            {
                var res = new BattleData(
                    this.ServerData,
                    null,
                    null,
                    unitsGroup,
                    false,
                    null,
                    false,
                    null,
                    null
                    );
                res.TestWeaponItem = testWeaponItem;
                return res;
            }
        );
    }

    /// <summary>
    /// Battle against a group standing on a location. It also requires both the current and the
    /// next GUI to allow battle and checks health through TryEnterBattle. It is the only overload
    /// that sets _battleGroup, which lets OnFinishBattle kill the group after a win.
    /// </summary>
    internal bool StartBattle(ModelLocation location, ModelLocation.UnitGroupData group)
    {
        Utils.LogWarning("SSSSSSSSSSSSSSSSSSSSSSS", location.PersistId, location.Title, group.UnitsGroup.GroupId.Title, group.UnitsGroup.GroupId.Id);
        if (location == null || group == null || IsBattleLoadStarted)
            return false;

        // Checking NextGUI too blocks a battle while a switch to a screen that does not allow one
        // is still pending.
        if (!GUIController.IsGUIAllowBattle(GUIController.I.CurrentGUI) ||
            !GUIController.IsGUIAllowBattle(GUIController.I.NextGUI))
        {
            Debug.LogWarning("GUI \"" + GUIController.I.CurrentGUI + "\" or \"" + GUIController.I.NextGUI + "\" not allowed battle!");

            return false;
        }
        // TryEnterBattle itself opens the energy-restore screen when health is too low.
        if (!TryEnterBattle())
            return false;

        IsBattleLoadStarted = true;
        IsInBattle = true;
        var enemies = new List<BattleUnitInfo>();
        foreach (var x in group.UnitsGroup.GroupId.Bots)
        {
            // Passing -1 as the wave keeps each bot's own wave from the group data (see
            // GenerateParams).
            enemies.Add(GenerateParams(ArenaSideE.Right, x, -1));
        }
        _waveRestrictions = group.UnitsGroup.GroupId.WaveRestrictions;
        _battleGroup = new List<ModelLocation.UnitGroupData>() { group };
        _battleDrop = group.UnitsGroup.GroupId.Drop;
        StartBattleData = new BattleData(ServerData, null, group, null, false, null, false, null, null);
        _battleEnemies = enemies;
        _battleLocation = location;
        // Only switches scenes here; BattleSceneLoaded later reads _battleEnemies, _battleDrop and
        // _waveRestrictions to finish setup.
        GameController.I.GotoBattle(false);
        return true;
    }

    /// <summary>
    /// Health is compared as a percentage of the maximum: health / (max / 100). With health 30 and
    /// max 200 that is 30 / 2 = 15, so against a threshold of 20 the energy-restore screen is
    /// pushed and false is returned. The check is strict, so being exactly at the threshold also
    /// fails.
    /// </summary>
    public bool TryEnterBattle()
    {
        var enough = ((int)I.Health.CurrentValue / ((int)I.MaxHealth.CurrentValue / 100f)) > this.ServerData.Settings.HpRegenPercentWhenGotoRefill;
        if (!enough)
        {
            GUIController.I.Push(GUIType.EnergyRestore);
            return false;
        }
        return true;
    }
	 
    /// <summary>
    /// Shared path for group battles built from a BattleData factory. The factory is called only
    /// after both guards pass, so no BattleData is created for a refused battle. _battleGroup is
    /// cleared so a win here kills nothing on the location, and a test battle gets no drop.
    /// </summary>
    bool StartBattle(ModelLocation location, ServerData.UnitsGroup group, WaveRestrictions[] waveRestrictions, System.Func<BattleData> getBattleData)
    {
        if (IsBattleLoadStarted)
            return false;

        if (!TryEnterBattle())
            return false;

        IsInBattle = true;
        IsBattleLoadStarted = true;
        var enemies = new List<BattleUnitInfo>();
        foreach (var x in group.Bots)
        {
            enemies.Add(GenerateParams(ArenaSideE.Right, x, -1));
        }

        StartBattleData = getBattleData();
        _waveRestrictions = waveRestrictions;
        _battleGroup = null;
        _battleEnemies = enemies;

        if (!StartBattleData.IsTestBattle)
            _battleDrop = group.Drop;

        _battleLocation = location;
        // Test battles tell GotoBattle so through its flag; the other overloads always pass false.
        GameController.I.GotoBattle(StartBattleData.IsTestBattle);
        return true;
    }

    /// <summary>
    /// Instance battles always use the current location and hand the level name, the instance and
    /// its mission points to BattleData, with the seventh argument set to true.
    /// </summary>
    internal bool StartBattleInInstance(Instance instance, ServerData.UnitsGroup group, string levelName, WaveRestrictions[] waveRestrictions, int[] missionPoints)
    {
        return StartBattle(I.CurrentLocation, group, waveRestrictions, () => new BattleData(
            this.ServerData,
            null,
            null,
            group,
            false,
            levelName,
            true,
            instance,
            missionPoints
            ));
    }

    /// <summary>
    /// Quest battles keep the quest in BattleData; the coroutine then charges no energy for them.
    /// </summary>
    internal bool StartBattle(ModelLocation location, ServerData.UnitsGroup group, ModelQuest quest, WaveRestrictions[] waveRestrictions)
    {
        return StartBattle(location, group, waveRestrictions, () => new BattleData(
            this.ServerData,
            quest,
            null,
            group,
            false,
            null,
            false,
            null,
            null
            ));
    }

    /// <summary>
    /// Battle against a plain list of units: each one is wrapped into a size-1 ordinary UnitInGroup
    /// at the given level, and the drop is used exactly as given.
    /// </summary>
    internal bool StartBattle(ModelLocation location, List<ServerData.Unit> enemies, ServerData.Bonus drop, int level, ModelQuest quest, WaveRestrictions[] waveRestrictions = null)
    {
        if (IsBattleLoadStarted)
            return false;

        if (!TryEnterBattle())
            return false;

        IsBattleLoadStarted = true;
        IsInBattle = true;
        var enemies_ = new List<BattleUnitInfo>();
        foreach (var x in enemies)
        {
            // The -1 wave keeps the wave stored in the temporary UnitInGroup.
            enemies_.Add(GenerateParams(ArenaSideE.Right, new UnitInGroup(ServerData, x.Id, level, 1, UnitInGroup.TypeE.Ordinary, false, 1, false), -1));
        }
        StartBattleData = new BattleData(
            ServerData,
            quest,
            null,
            null,
            false,
            null,
            false,
            null,
            null
            );

        _waveRestrictions = waveRestrictions;
        _battleGroup = null;
        _battleEnemies = enemies_;
		_battleDrop = drop;
        _battleLocation = location;
        GameController.I.GotoBattle(false);
        return true;
    }

	/// <summary>
	/// Sets up a PvP fight without the health and load guards used by the other overloads. The
	/// enemy side is built in order: turrets in waves 1, 2, 3 and so on, then the opponent player
	/// and every ally together in the next wave. shuffle can then reorder the whole list.
	/// </summary>
	internal void StartPvPFight(ModelLocation location, ServerData.Player player, List<Tuple<ServerData.Player, ServerData.PlayerRank>> allies, List<ServerData.Unit> turrets, ServerData.Item dropItem, int dropCount, string opponentName, int opponentLevel, string pvpCountry, int pvpFlag, int pvpUid, string pvpOpponentCountry, int pvpOpponentUid, int pvpOpponentFlag, bool isForceOutPVP = false, bool shuffle = false, ServerData.ForceOutPVPBonus forceOutPVPBonus = null, int forceOutPlace = 0, bool giveForceOutBonus = false)
    {
        var s = I.ServerData;
        StartBattleData = new BattleData(
            ServerData,
            null,
            null,
            null,
            true,
            null,
            false,
            null,
            null
            );


        // PvPDrop holds the full dropCount at chance 100, or no elements when there is no drop
        // item.
        var bonusElements = dropItem != null ? new ServerData.BonusElement[] { new ServerData.BonusElement(s, 100, dropItem.Id, dropCount, true, false) } : new ServerData.BonusElement[0];
        StartBattleData.PvPDrop = new ServerData.Bonus(s, -1, bonusElements, true, 1);

		StartBattleData.PVPOpponentName = opponentName;
		StartBattleData.PVPOpponentLevel = opponentLevel;
		StartBattleData.PVPCountry = pvpCountry;
		StartBattleData.PVPFlag = pvpFlag;
		StartBattleData.PVPUid = pvpUid;
		StartBattleData.PVPOpponentCountry = pvpOpponentCountry;
		StartBattleData.PVPOpponentUid = pvpOpponentUid;
		StartBattleData.PVPOpponentFlag = pvpOpponentFlag;
		StartBattleData.IsForceOutPVP = isForceOutPVP;
        StartBattleData.ForceOutPVPBonus = forceOutPVPBonus;
        _battleGroup = null;
        _waveRestrictions = null;

        // With two turrets the waves run 1 and 2, and the player plus all allies get wave 3;
        // without turrets they get wave 1.
        var wave = 1;
        var enemies = new List<BattleUnitInfo>();

        if (turrets != null)
        {
            foreach (var turret in turrets)
            {
                // Turrets are built with ignorePvpBonuses set and are flagged so no rank shows for
                // them in battle.
                var unit = GenerateParamsForPvPEnemies(ArenaSideE.Right, turret, wave, true);
                enemies.Add(unit);
                unit.Unit.IsShowRankInBattle = false;
                wave++;
                unit.Unit.IsTurretInPVP = true;
            }
        }

        // A null rank makes the opponent a TypeE.InPVP unit rather than an ally (see
        // GenerateParamsForPvPEnemies).
        enemies.Add(GenerateParamsForPvPEnemies(ArenaSideE.Right, Tuple.Create(player, (PlayerRank)null), wave));
        if (allies != null)
        {
            foreach (var ally in allies)
            {
                var unit = GenerateParamsForPvPEnemies(ArenaSideE.Right, ally, wave);
                enemies.Add(unit);
            }
        }

        if (shuffle)
        {
            Utils.ShuffleInPlace(enemies);
        }
        _battleEnemies = enemies;

        var drops = new List<ServerData.BonusElement>();
        if (dropItem != null)
        {
            // Unlike PvPDrop, the battle drop is capped by the current helicopter capacity:
            // dropCount 50 with capacity 30 gives 30.
            drops.Add(new ServerData.BonusElement(s, 100, dropItem.Id, Mathf.Min(dropCount, I.Client.PVP.CurrentHelicopter.Capacity), true, false));
            Utils.LogWarning("ADD BONUS PVP", drops[0].Item.Title, drops[0].Count);
        }
        // When a force-out bonus exists for the place, it replaces both drops with a single
        // element and disables the helicopter cap; if GetPVPBonusForPlace returns null, the normal
        // drop stays.
        if (giveForceOutBonus)
        {
            var forceOutBonus = I.Client.ForceOutPVP.GetPVPBonusForPlace(forceOutPlace);
            Utils.LogWarning("forceOutPlace", forceOutPlace, "forceOutBonus", forceOutBonus);
            if (forceOutBonus != null)
            {
                var extraBonusElement = new ServerData.BonusElement(s, 100, forceOutBonus.Item1.Id, forceOutBonus.Item2, true, false);
                drops.Clear();
                drops.Add(extraBonusElement);
                StartBattleData.PvPDrop = new ServerData.Bonus(s, -1, new ServerData.BonusElement[] { extraBonusElement }, true, 1);
                StartBattleData.DontUseHelicopterCapacity = true;
            }
        }

        // Reset first so a fight with nothing to drop carries a null drop rather than one left by
        // an earlier battle.
        _battleDrop = null;
        if (drops.Count > 0)
        {
            _battleDrop = new ServerData.Bonus(s, -1, drops.ToArray(), true, drops.Count);
        }

        _battleLocation = location;
        GameController.I.GotoBattle(false);
    }

    /// <summary>
    /// Runs once the battle scene is up: stands the player up and continues setup in the coroutine,
    /// using the fields stored by the StartBattle overload.
    /// </summary>
    internal void BattleSceneLoaded()
    {
        Player.Pose = ChangePose.PoseE.StandUp;
        StartCoroutine(StartBattle(_battleEnemies, _battleDrop, _waveRestrictions));
    }

    /// <summary>
    /// Assigns _state directly, bypassing the State setter, so no ModelGameStateChanged is
    /// published and the lite-save window is not touched when entering battle.
    /// </summary>
    IEnumerator StartBattle(List<BattleUnitInfo> opponents, ServerData.Bonus drop, ServerData.WaveRestrictions[] waveRestrictions)
    {
        _state = StateE.InBattle;
        var lastBattleData = StartBattleData;
        var isPvp = false;
        // isPvp is always false here, so energy is free only when the battle carries a quest;
        // every other battle costs Settings.EnergyCostFight.
        var energySpend = (lastBattleData.Quest != null || isPvp) ? 0 : ServerData.Settings.EnergyCostFight;
        CommandsStreams.Main.OnNext(new BattleStarted(
            energySpend,
            _battleLocation,
            StartBattleData.Quest,
            StartBattleData.StartBattleUnitsGroup,
            null
            ));

        if (StartBattleData.IsTestBattle)
        {
            // The test weapon is fully upgraded, and the weapon it replaced is kept in BattleData
            // for restoring later.
            StartBattleData.WeaponBeforeTestWeapon = Player.ChangePlayerWeapon(StartBattleData.TestWeaponItem, (x) =>
                {
                    x.UpgradeAll();
                }
            );
        }

        var players = new List<BattleUnitInfo>();
        var units = Allies.GetInSquadUnits();
        Player.ResetCurrentInBattleWeapon();
        Player.RecalculateSkills();

        players.Add(GenerateParamsForPlayer(Player, StartBattleData.IsTestBattle));
        if (StartBattleData.IsTestBattle)
        {
            // For a test weapon that uses ammo, the current ammo count is recorded and then topped
            // up by the maximum ammo for that weapon type, so the test does not depend on the
            // player's stock.
            var ammoType = StartBattleData.TestWeaponItem.GetWeaponAmmoType();
            if (ammoType != global::ServerData.Item.TypeE.None)
            {
                StartBattleData.AmmoBeforeTestWeapon = Warehouse.GetCountableCountByType(ammoType);
                Warehouse.AddResources(ammoType, Warehouse.GetMaxAmmo(StartBattleData.TestWeaponItem.GetWeaponType(), Player));
            }
        }

        //forceOutPVP
        if (StartBattleData.ForceOutPVPBonus != null && (StartBattleData.ForceOutPVPBonus.BonusType == global::ServerData.ForceOutPVPBonus.BonusTypeE.DontUseAlly || StartBattleData.ForceOutPVPBonus.BonusType == global::ServerData.ForceOutPVPBonus.BonusTypeE.DontUseGrenadesAndAlly))
        {
            // юниты союзников не добавляются
        } else
        {
            // Squad allies are added only when no force-out bonus forbids them, that is unless it
            // is DontUseAlly or DontUseGrenadesAndAlly.
            for (var i = 0; i < units.Count; i++)
            {
                players.Add(GenerateAllyParams(units[i]));
            }
        }

        var fsms = new List<Fsm>();
        // The load message carries both sides and the wave limits; its caches are computed from
        // the waves BattleData already holds.
        var msg = new LoadContent(players.ToArray(), opponents.ToArray(), waveRestrictions);
        var data = StartBattleData;
        data.LoadDataCommand = msg;
        msg.CalculateCaches(StartBattleData._waves.ToArray());

        I.Player.ReloadWeapons();

        data.Opponents = opponents;
        data.Drop = drop;
        this._battleData = data;
        // BattleData gets the total unit count of both sides, for example 1 player + 1 ally + 4
        // enemies = 6.
        this._battleData.StartBattle(this.ServerData, players.Count + opponents.Count);

        // Waiting one frame keeps IsBattleLoadStarted true until the next frame, so a second start
        // request in the same frame is still refused.
        yield return null;
        _battleFsms = fsms;
        this.IsBattleLoadStarted = false;

        // Forcing the regeneration timer to finish while in battle; UpdateHealth does not
        // regenerate while _battleData exists.
        HealthTimer.ForceDone();

        Utils.Log("ModelGame send msg");
    }

    /// <summary>
    /// Merges bag slots of the same ability item into one count, skipping empty and non-ability
    /// slots: two grenade slots of 2 and 3 become one entry of 5.
    /// </summary>
    private BattleUnitInfo.AbilityInfo[] GenerateAbilitiesArray(ServerData.BagElement[] bag)
    {
        var d = new Dictionary<ServerData.Item, int>();
        foreach (var v in bag)
        {
            if (v.Count > 0 && v.Item.Type.IsAbility())
            {
                int c = 0;
                if (d.TryGetValue(v.Item, out c))
                    d[v.Item] += v.Count;
                else
                    d.Add(v.Item, v.Count);
            }
        }
        return GenerateAbilitiesArray(d);
    }

    /// <summary>
    /// Keeps positive ability entries and drops any item for which isIgnore returns true; with no
    /// filter every such entry is kept.
    /// </summary>
    private BattleUnitInfo.AbilityInfo[] GenerateAbilitiesArray(Dictionary<ServerData.Item, int> abilities, FuncD<ServerData.Item, bool> isIgnore = null)
    {
        var list = new List<BattleUnitInfo.AbilityInfo>();

        foreach (var v in abilities)
        {
            if (v.Value > 0 && v.Key.Type.IsAbility())
            {
                if (isIgnore != null && isIgnore(v.Key))
                    continue;
                list.Add(new BattleUnitInfo.AbilityInfo(v.Key, v.Value));
            }
        }

        return list.ToArray();
    }

    /// <summary>
    /// A wave of -1 means use the unit's own wave; any other value overrides it.
    /// </summary>
    internal BattleUnitInfo GenerateParams(ArenaSideE side, UnitInGroup unitInfo, int wave)
    {
        return new BattleUnitInfo(
            new ModelUnit(unitInfo.Size, wave != -1 ? wave : unitInfo.Wave, unitInfo, side),
            GenerateAbilitiesArray(unitInfo.Bot.Bag)
            );
    }

    /// <summary>
    /// Builds battle info straight from a server player record, with abilities taken from its bag.
    /// </summary>
    BattleUnitInfo GenerateParams(ArenaSideE side, ServerData.Player unitInfo)
    {
        return new BattleUnitInfo(
            new ModelUnit(unitInfo, true, false, UnitInGroup.TypeE.Ordinary),
            GenerateAbilitiesArray(unitInfo.Bag)
            );
    }

    /// <summary>
    /// Server units (for example PvP turrets) are wrapped into a temporary size-1 UnitInGroup,
    /// always placed on the right side and given no abilities; the wave is set again on the unit
    /// itself after construction.
    /// </summary>
    internal BattleUnitInfo GenerateParamsForPvPEnemies(ArenaSideE side, ServerData.Unit unitInfo, int wave, bool ignorePvpBonuses = false)
    {
        var tempUnitInGroup = new UnitInGroup(ModelGame.I.ServerData, unitInfo.Id, unitInfo.Level, 1, UnitInGroup.TypeE.Ordinary, false, wave, false);
        var res = new BattleUnitInfo(
            new ModelUnit(1, wave, tempUnitInGroup, ArenaSideE.Right, ignorePvpBonuses),
            new BattleUnitInfo.AbilityInfo[0]
            );
        res.Unit.Wave = wave;
        return res;
    }

    /// <summary>
    /// A rank marks the player as a PvP ally (TypeE.Ally) and is copied onto the unit; without one
    /// the unit is the PvP opponent itself (TypeE.InPVP).
    /// </summary>
    internal BattleUnitInfo GenerateParamsForPvPEnemies(ArenaSideE side, Tuple<ServerData.Player, ServerData.PlayerRank> unitInfo, int wave)
    {
        var res = new BattleUnitInfo(
            new ModelUnit(unitInfo.Item1, true, true, unitInfo.Item2 != null ? UnitInGroup.TypeE.Ally : UnitInGroup.TypeE.InPVP),
            GenerateAbilitiesArray(unitInfo.Item1.Bag)
            );
        res.Unit.Wave = wave;
        if (unitInfo.Item2 != null)
        {
            res.Unit.Rank = unitInfo.Item2;
        }
        return res;
    }

    /// <summary>
    /// A force-out bonus can filter grenades or heal potions out of an ally's abilities. The checks
    /// run in sequence, and no bonus type matches both, so at most one filter applies.
    /// </summary>
    BattleUnitInfo GenerateAllyParams(ModelUnit unit)
    {
        FuncD<ServerData.Item, bool> ignoreFunc = null;
        var forceOutPVPBonus = StartBattleData.ForceOutPVPBonus;
        if (forceOutPVPBonus != null)
        {
            if (forceOutPVPBonus.BonusType == global::ServerData.ForceOutPVPBonus.BonusTypeE.DontUseGrenades || forceOutPVPBonus.BonusType == global::ServerData.ForceOutPVPBonus.BonusTypeE.DontUseGrenadesAndAlly)
            {
                ignoreFunc = (item) => { return item.Type == global::ServerData.Item.TypeE.Grenade; };
            }
            if (forceOutPVPBonus.BonusType == global::ServerData.ForceOutPVPBonus.BonusTypeE.DontUseMedpacks)
            {
                ignoreFunc = (item) => { return item.Type == global::ServerData.Item.TypeE.HealPotion; };
            }
        }

        var abilities = GenerateAbilitiesArray(unit.Bag, ignoreFunc);
        return new BattleUnitInfo(unit, abilities);
    }

    //forceOutPVP
    BattleUnitInfo GenerateParamsForPlayer(ModelUnit unit, bool dontGetRashodka = false)
    {
        var forceOutBonusType = StartBattleData.ForceOutPVPBonus == null ? global::ServerData.ForceOutPVPBonus.BonusTypeE.None : StartBattleData.ForceOutPVPBonus.BonusType;

        var abilities = new List<BattleUnitInfo.AbilityInfo>();
        foreach (var v in I.Warehouse.Bag)
        {
            if (v.Item.Type.IsRashodkaInBattle() && v.Count > 0)
            {
                if (v.Item.Type == global::ServerData.Item.TypeE.Grenade)
                {
                    if (dontGetRashodka)
                        continue;
                    if (forceOutBonusType == global::ServerData.ForceOutPVPBonus.BonusTypeE.DontUseGrenades || forceOutBonusType == global::ServerData.ForceOutPVPBonus.BonusTypeE.DontUseGrenadesAndAlly)
                        continue;
                }

                if (v.Item.Type == global::ServerData.Item.TypeE.HealPotion)
                {
                    if (dontGetRashodka)
                        continue;
                    if (forceOutBonusType == global::ServerData.ForceOutPVPBonus.BonusTypeE.DontUseMedpacks)
                        continue;
                }
                abilities.Add(new BattleUnitInfo.AbilityInfo(v.Item, v.Count));
            }
        }
        return new BattleUnitInfo(unit, abilities.ToArray());
    }

    #endregion

    /// <summary>
    /// Releases per-battle data: every enemy info is disposed and the start data destroyed. It
    /// dereferences _battleEnemies and StartBattleData, so a battle must have been prepared first.
    /// </summary>
    internal void BattleClear()
    {
        Debug.Log("[BATTLE FSMS[Enemeies, Models] COUNT]" + _battleFsms.Count + "/" + _battleEnemies.Count + "/" + _battleModelObjects.Count);

        _battleModelObjects = new List<GameObject>();

        _battleFsms.Clear();
        foreach (var unitInfo in _battleEnemies)
        {
            unitInfo.Dispose();
        }
        _battleEnemies.Clear();

        this.StartBattleData.Destroy();
        this.StartBattleData = null;
    }

    /// <summary>
    /// Keys are unique-item ids and values the amounts used; each known item loses that many parts
    /// and is removed from the warehouse at zero, while unknown ids are skipped.
    /// </summary>
    internal void SpendInBattleAbilities(Dictionary<int, int> usedAbilities)
    {
        var w = Warehouse;
        foreach (var kvp in usedAbilities)
        {
            var item = w.GetUniqueItemById(kvp.Key);
            if (item != null)
            {
                item.AddParts(-kvp.Value);
                if (item.Count == 0)
                {
                    w.RemoveUniqueItem(item);
                }
            }
        }
    }

    /// <summary>
    /// After this, Update, pause handling and health regeneration treat the game as out of battle.
    /// </summary>
    internal void DisposeAndSetNullBattleData()
    {
        Utils.DisposeAndSetNull(ref _battleData);
    }

    /// <summary>
    /// A win copies the player's in-battle health into the pool, at least 1. A loss changes health
    /// only when HpClearAfterFail is on: Utils.GetPercent of the maximum with
    /// HpDecrementPercentAfterLose is subtracted, and the result is again kept at 1 or above.
    /// </summary>
    internal void BattleFinished(bool isWin)
    {
        if (isWin)
        {
            var health = Mathf.Max(1, Player._unitBattleData.InBattleHealth);
            SetHealth(health);
        }
        else if (ServerData.Settings.HpClearAfterFail)
        {
            var hp = Utils.GetPercent(MaxHealth.CurrentValue.Val, I.ServerData.Settings.HpDecrementPercentAfterLose);
            SetHealth(Mathf.Max(1, (int)Health.CurrentValue - hp));
        }
        Player.RecalculateMaxHealth(false);
    }

    /// <summary>
    /// Blocks battle for a save flagged as cheater (stored in Values) and explains why with a
    /// message.
    /// </summary>
    public bool IsAllowBattleIfNotCheater()
    {
        if (IsCheater)
        {
            GUIController.I.ShowSimpleMessage("MsgYouCheater");
            return false;
        }
        return true;
    }

    #region PVP
    public GameClient Client { get; private set; }
    #endregion

    #region Search Quads
    /// <summary>
    /// Created on first use; LoadImpl feeds it the saved search-squad count through LoadGame.
    /// </summary>
    public Evolution.GameModel.ModelSearchQuads SearchQuads
    {
        get
        {
            if (_modelSearchQuads == null)
                _modelSearchQuads = new Evolution.GameModel.ModelSearchQuads();

            return _modelSearchQuads;
        }
    }
    #endregion

    #region Dialogs
    DialogsController _dialogs;

    /// <summary>
    /// Awake takes the component from the same GameObject; a scene-wide search is used only when
    /// that was null.
    /// </summary>
    public DialogsController Dialogs
    {
        get {
            if (_dialogs == null)
            {
                _dialogs = Utils.FindObject<DialogsController>();
            }
            return _dialogs;
        }
    }
    #endregion

    #region Baffs
    public ModelBaffs Baffs
    {
        get;
        private set;
    }
    #endregion

    #region Player actions
    internal PlayerActionsLog PlayerActionsLog
    {
        get
        {
            if (_playerActionsLog == null)
                _playerActionsLog = new PlayerActionsLog();
            
            return _playerActionsLog;
        }
    }
    #endregion

    #region SHOP
    public ModelShop Shop
    {
        get
        {
            if (_shop == null)
                _shop = new ModelShop();

            return _shop;
        }
    }

    
    #endregion

    #region Globe
    public ModelGlobe Globe
    {
        get;
        private set;
    }
    #endregion

    #region Ordeals
    public  ModelOrdeals Ordeals
    {
        get;
        private set;
    }
    #endregion

    #region GameStory
    public GameStory GameStory
    {
        get;
        private set;
    }
    #endregion

    #region TechTree
    public ModelTechTree TechTree
    {
        get;
        private set;
    }
    #endregion

    #region Offers
    public ModelOffers Offers
    {
        get;
        private set;
    }
    #endregion

    #region Instances
    public ModelInstances Instances
    {
        get;
        private set;
    }
    #endregion

    #region Quests

    public QuestManager QuestManager
    {
        get;
        private set;
    }

    #endregion

    /// <summary>
    /// Looks up the KillemAll object on every access and returns its data manager, with no caching.
    /// </summary>
    internal DataManagerSqlite DataManager
    {
        get
        {
            var x = Utils.FindObject<KillemAll>();
            return x._dataManager;
        }
    }

    #region SAVE & LOAD
    internal ModelMap CurrentMap { get; private set; }
    internal ModelLocation CurrentLocation { get; private set; }
    internal ModelLocation PreviousLocation { get; private set; }
    internal Mine CurrentShownMine { get; set; }
    /// <summary>
    /// Returns the shown mine and clears it, so a mine is handed out only once.
    /// </summary>
    internal Mine TakeCurrentMine()
    {
        var res = CurrentShownMine;
        CurrentShownMine = null;
        return res;
    }

    /// <summary>
    /// A change is published as LocationCurrentBuildingChange; setting the same building again
    /// stays silent.
    /// </summary>
    internal ModelBuilding CurrentShownBuilding
    {
        get
        {
            return _currentShownBuilding;
        }
        set
        {
            if (_currentShownBuilding != value)
            {
                _currentShownBuilding = value;
                CommandsStreams.Main.OnNext(new LocationCurrentBuildingChange() { Building = value });
            }
        }
    }

    /// <summary>
    /// Indexes _maps directly, so the index must be valid. On the first visit it sets the map's
    /// first location without updating PreviousLocation, then moves to the map with no location
    /// argument.
    /// </summary>
    internal void GoToMap(int mapIndex)
    {
        var map = _maps[mapIndex];

        if (CurrentLocation == null) //если первый заход на карту, то на первую локацию
            CurrentLocation = map.FirstLocation();

        GoTo(map, null, null, null);
    }
    internal void GoTo(ModelLocation location)
    {
        GoTo(location.Map, location, null, null);
    }

    internal void GoTo(ModelLocation location, Tuple<int, int> coord)
    {
        GoTo(location.Map, location, null, null, coord);
    }

    internal void GoTo(ModelLocation location, string zoneName)
    {
        GoTo(location.Map, location, null, null, null, zoneName);
    }
    
    internal void GoTo(Mine mine)
    {
        GoTo(mine.Location.Map, mine.Location, mine, null);
    }

    /// <summary>
    /// Clearing the shown building first makes GoTo see a change, so the place-change message is
    /// sent even when the same building is shown again.
    /// </summary>
    internal void GoTo(ModelBuilding building)
    {
        var loc = building.Location;
        CurrentShownBuilding = null;
        GoTo(loc.Map, loc, null, building);
    }

    /// <summary>
    /// Also finds buildings that are not constructed yet; does nothing when there is none of that
    /// type.
    /// </summary>
    internal void GoTo(BuildingType type)
    {
        var b = I.GetBuilding(type, false);
        if (b != null)
            I.GoTo(b);
    }

    /// <summary>
    /// Marks the building as shown at once (publishing that change) and records it as the pending
    /// target in _gotoLazy.
    /// </summary>
    internal void GoToLazy(ModelBuilding building)
    {
        Debug.Log("________________________ GoToLazy::ModelBuilding ->  " + building);
        CurrentShownBuilding = building;
        _gotoLazy = new GoToLazyData() { Building = building };
    }

    internal void GoToLazy(Mine mine)
    {
        _gotoLazy = new GoToLazyData() { Mine = mine };
    }

    /// <summary>
    /// Central navigation: each non-null argument replaces its current value and notes whether it
    /// changed, and PreviousLocation moves only when the location really changes. No message is
    /// sent when dontSendMessages is set or the state is InRestart, as during RestartGame.
    /// Otherwise one CurrentPlaceChanged is published, choosing between three cases below.
    /// </summary>
    void GoTo(ModelMap map, ModelLocation location, Mine mine, ModelBuilding building, Tuple<int, int> coord = null, string zoneName = null, bool dontSendMessages = false)
    {
        var isMapChanged = false;
        var isLocationChanged = false;
        var isMineChanged = false;
        var isBuildingChanged = false;

        if (map != null)
        {
            isMapChanged = CurrentMap != map;
            CurrentMap = map;
        }

        if (location != null)
        {
            isLocationChanged = CurrentLocation != location;
            if (isLocationChanged)
                PreviousLocation = CurrentLocation;
            CurrentLocation = location;
        }

        if (mine != null)
        {
            isMineChanged = CurrentShownMine != mine;
            CurrentShownMine = mine;
        }

        if (building != null)
        {
            isBuildingChanged = CurrentShownBuilding != building;
            CurrentShownBuilding = building;
        }

        if (!dontSendMessages && State != StateE.InRestart)
        {
            if (isMapChanged || isLocationChanged || isMineChanged || isBuildingChanged)
            {
                // Map and location appear only when they changed, while mine and building are
                // passed as given, so receivers can tell a new map or location from a focus
                // change.
                var m = new CurrentPlaceChanged(
                    !isMapChanged ? null : CurrentMap, 
                    !isLocationChanged ? null : CurrentLocation, 
                    mine, 
                    building, 
                    coord, 
                    zoneName);
                CommandsStreams.Main.OnNext(m);
            }
            else if (mine != null && isMapChanged == false && isLocationChanged == false && isBuildingChanged == false)
            {
                // Reached when a mine was given but equals the current one and nothing else
                // changed; the message carries only that mine, plus any coordinate and zone.
                var m = new CurrentPlaceChanged(null, null, mine, null, coord, zoneName);
                CommandsStreams.Main.OnNext(m);
            }
            else if (location != null && GameController.I != null)
            {
                // Same location again: a message is sent only when the location view is not open
                // yet or a coordinate or zone was asked for, with its final flag set to true.
                if (GameController.I.IsOnLocation == false || coord != null || zoneName != null)
                {
                    var m = new CurrentPlaceChanged(null, null, null, null, coord, zoneName, true);
                    CommandsStreams.Main.OnNext(m);
                }
            }
        }
    }
    #endregion

    #region HEALTH

    /// <summary>
    /// A non-internet time event created in Awake; its length is always set to the time needed to
    /// reach full health at the current rate.
    /// </summary>
    internal ITimeEvent HealthTimer { get; private set; }

    /// <summary>
    /// Only a tech that carries a RegenerationSpeedPercent upgrade recalculates the bonus and
    /// restarts the timer at the new rate.
    /// </summary>
    void HealthProcessTechComplete(Tech tech)
    {
        var upgrades = tech.GetDiscoveryList<DiscoveryUpgrade>(DiscoveryType.Upgrade, (x) =>x.UpgradeType == global::ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE.RegenerationSpeedPercent);
        if (upgrades.Count > 0)
        {
            RecalculateRegenHealthBonusPercent();
            StartRegenTimer();
        }
    }

    /// <summary>
    /// Defaults to 0 when no tech grants the upgrade.
    /// </summary>
    private void RecalculateRegenHealthBonusPercent()
    {
        _regenHealthBonusPercent = TechTree.GetMaxUpgradeValue(global::ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE.RegenerationSpeedPercent, 0);
    }

    /// <summary>
    /// время до конца восстановления жизней
    /// </summary>
    /// <returns></returns>
    internal TimeSpan RestoreHealthTimeLeft()
    {
        // Seconds = missing health / rate per minute * 60. Missing 30 at a boosted rate of 15 per
        // minute gives 30 / 15 * 60 = 120 seconds.
        var healthNeed = (int)MaxHealth.CurrentValue - (int)Health.CurrentValue;
        var secondsNeed = Mathf.RoundToInt((float)healthNeed / Utils.AddPercent(ServerData.Settings.HpRegenPerMinute, _regenHealthBonusPercent) * 60);
        var tss = new TimeSpan(0, 0, secondsNeed);
        return tss;
    }

    /// <summary>
    /// Runs only while health is below the maximum. When Update reports the timer finishing, health
    /// is filled and the timer restarted. Otherwise health is rebuilt from the time left: max minus
    /// floor(secondsLeft * perSecond). The clamp keeps it between current health and the maximum,
    /// so regeneration never lowers health. With max 100, 0.1 per second and 300 seconds left the
    /// target is 70, so health 75 stays 75.
    /// </summary>
    private void RegenHealth(double deltaTime)
    {
        if ((int)Health.CurrentValue < (int)MaxHealth.CurrentValue)
        {
            if (HealthTimer.Update())
            {
                SetHealth((int)MaxHealth.CurrentValue);
                StartRegenTimer();
            }
            else
            {
                var healthPerSec = Utils.AddPercent(ServerData.Settings.HpRegenPerMinute, _regenHealthBonusPercent) / 60f;
                if (HealthTimer.Done)
                {
                    // When the timer already reads done without Update reporting it, it is
                    // restarted for the current deficit first, and health is derived from the
                    // fresh time left.
                    StartRegenTimer();
                    var timeFromStarted = HealthTimer.TimeLeft;
                    var addHealth = Mathf.FloorToInt((float)timeFromStarted.TotalSeconds * healthPerSec);
                    SetHealth(Utils.Clamp((int)MaxHealth.CurrentValue - addHealth, (int)Health.CurrentValue, (int)MaxHealth.CurrentValue));
                }
                else
                {
                    var addHealth = Mathf.FloorToInt((float)(HealthTimer.TimeLeft.TotalSeconds) * healthPerSec);
                    SetHealth(Utils.Clamp((int)MaxHealth.CurrentValue - addHealth, (int)Health.CurrentValue, (int)MaxHealth.CurrentValue));
                }
            }
        }
    }

    /// <summary>
    /// Fills health to the maximum and recomputes the regeneration bonus (0 while TechTree does not
    /// exist yet); the timer itself is not started here.
    /// </summary>
    public void ResetHealthTimer(bool forceDone = false)
    {
        SetHealth((int)MaxHealth.CurrentValue);
        _regenHealthBonusPercent = TechTree != null ? TechTree.GetMaxUpgradeValue(global::ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE.RegenerationSpeedPercent, 0) : 0;
    }

    internal void StartRegenTimer()
    {
        var max = MaxHealth.CurrentValue;
        var cur = Health.CurrentValue;
        var healthNeed = (int)max - (int)cur;
        // Timer length equals the time to full health, for example 40 missing at 20 per minute
        // gives 120 seconds; at full health it is 0.
        var secondsNeed = Mathf.RoundToInt((float)healthNeed / Utils.AddPercent(I.ServerData.Settings.HpRegenPerMinute, _regenHealthBonusPercent) * 60);
        HealthTimer.Start(new TimeSpan(0, 0, secondsNeed));
    }

    /// <summary>
    /// Caps the value at the maximum but sets no lower bound; subscribers are told only on a real
    /// change, while restartRegen restarts the timer in every case.
    /// </summary>
    internal void SetHealth(int value, bool restartRegen = false)
    {
        value = Math.Min(value, (int)MaxHealth.CurrentValue);
        if ((int)Health.CurrentValue != value)
        {
            // The IntEx is changed in place and the same instance is pushed again, so subscribers
            // must read the value rather than compare references.
            var sub = (UnityBehavior<IntEx>)Health;
            sub.CurrentValue.Val = value;
            sub.OnNext(sub.CurrentValue);
        }

        if (restartRegen)
            StartRegenTimer();
    }

    /// <summary>
    /// The first HpRegenPrice entry gives the currency and the price per 100 health; count = max(1,
    /// floor(health / 100 * price)). For 35 health at 20 that is 7, and 2 health still costs 1.
    /// Both assertions fail for non-positive health or a missing price.
    /// </summary>
    internal Tuple<ServerData.Item, int> HealthPrice(int health)
    {
        Invs.Inv(health > 0, "HealthPrice: health > 0");
        var priceCount = ServerData.Settings.HpRegenPrice.FirstOrDefault();
        Invs.Inv(priceCount != null, "HealthPrice: price != null");
        var count = System.Math.Max(1, (int)((double)health / 100.0 * priceCount.Item2));
        return Tuple.Create(priceCount.Item1, count);
    }

    /// <summary>
    /// Price per health is price / 100, so 15 diamonds at 20 per 100 health buy floor(15 / 0.2) =
    /// 75 health; with no countable of that type the answer is 0.
    /// </summary>
    internal int HowMuchHealthICanBuy
    {
        get
        {
            var priceCount = ServerData.Settings.HpRegenPrice.FirstOrDefault();
            Invs.Inv(priceCount != null, "HealthPrice: price != null");
            var diamonds = Warehouse.GetCountableByType(priceCount.Item1.Type);
            if (diamonds == null)
            {
                return 0;
            }
            var diamondsperhealth = priceCount.Item2 / 100.0f;
            return Mathf.FloorToInt(diamonds.Count.CurrentValue / diamondsperhealth);
        }
    }

    /// <summary>
    /// First tries to buy the whole deficit, allowing payment in time markers; if that fails, buys
    /// as much as the balance allows at the regular price. Each success records a metric with the
    /// amount spent and the player level.
    /// </summary>
    internal bool BuyAllHealth()
    {
        var howMuchNeed = ((int)MaxHealth.CurrentValue - (int)Health.CurrentValue);
        if (howMuchNeed <= 0)
        {
            return false;
        }
        int spended = 0;
        if (BuyHealth(howMuchNeed, out spended, true))
        {
            UnityApi.AddMetricWithId(305, System.Math.Max(0, spended), (int)Player.Level.CurrentValue, 0);
            return true;
        }
        var maxBuy = HowMuchHealthICanBuy;
        if (maxBuy > 0 && BuyHealth(maxBuy, out spended, false))
        {
            UnityApi.AddMetricWithId(305, System.Math.Max(0, spended), (int)Player.Level.CurrentValue, 0);
            return true;
        }
        return false;
    }

    /// <summary>
    /// With allowSpendTime, the price comes from the remaining regeneration time when the player
    /// holds enough time markers; otherwise it is the per-health price for count. On success
    /// resources are taken, health raised and capped at the maximum, the timer restarted and
    /// BuyedHealthRestore published.
    /// </summary>
    private bool BuyHealth(int count, out int spended, bool allowSpendTime)
    {
        Tuple<ServerData.Item, int> price = null;
        if (allowSpendTime)
        {
            var timeLeft = RestoreHealthTimeLeft();
            var timeinitems = GetTimeCostInTimeOrDiamonds(timeLeft);
            if (timeinitems.Item1.Type == global::ServerData.Item.TypeE.MarkerForDaysPrize)
            {
                price = timeinitems;
            }
        }
        if (price == null)
        {
            price = HealthPrice(count);
        }
        spended = 0;
        var trt = Warehouse.QueryTakeResources(price, "BuyAllHealth");
        if (trt.IsCanBeDone)
        {
            spended = price.Item2;
            trt.Take();
            SetHealth((int)Health.CurrentValue + count, true);
            CommandsStreams.Main.OnNext(new BuyedHealthRestore(trt.OriginalTakeTupleArray, count));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Always notifies and does not cap current health; RecalculateMaxHealth is the path that
    /// re-applies the cap.
    /// </summary>
    internal void SetMaxHealth(int value)
    {
        var sub = (UnityBehavior<IntEx>)MaxHealth;
        sub.CurrentValue.Val = value;
        sub.OnNext(sub.CurrentValue);
    }

    /// <summary>
    /// The maximum is the player's maximum plus that of the first in-squad ally, each recalculated
    /// first; a change is published. With updateHealth the current value goes through SetHealth
    /// again so it is capped at the new maximum.
    /// </summary>
    internal void RecalculateMaxHealth(bool updateHealth = true)
    {
        var total = 0;
        if (Player != null)
        {
            Player.RecalculateMaxHealth(false);
            total += Player.MaxHealth.CurrentValue;
        }

        var ally = Allies.GetFirstUnitInSquad();
        if (ally != null)
        {
            ally.RecalculateMaxHealth(false);
            total += ally.MaxHealth.CurrentValue;
        }

        if ((int)MaxHealth.CurrentValue != total)
        {
            Utils.LogWarning("MODELGAME.RecalculateMaxHealth", total);
            var sub = (UnityBehavior<IntEx>)MaxHealth;
            sub.CurrentValue.Val = total;
            sub.OnNext(sub.CurrentValue);
        }

        if (updateHealth)
            SetHealth((int)Health.CurrentValue);
    }

    /// <summary>
    /// Recomputes the pool, then gives the player unit the pooled current health before a battle.
    /// </summary>
    internal void PrepareHealthForBattle()
    {
        RecalculateMaxHealth();
        Player.RecalculateMaxHealth(true);
        Player.SetHealth((int)Health.CurrentValue);
    }

    #endregion

    #region Android Focus
    /// <summary>
    /// When the app pauses: remember the time scale, pause a running battle while recording whether
    /// it was already paused, pause the runner, schedule exit notifications, then save at once.
    /// DoSaveGameImpl skips this save on the match-3 screen. A cloud copy is pushed only in the
    /// Normal or InBattle state.
    /// </summary>
    void OnApplicationPauseTrue()
    {
        _timeScaleBeforeOnApplicationPause = Time.timeScale;

        if (_battleData != null)
        {
            _prevPauseState = _battleData.IsBattleInPause;

        
            if (!_battleData.IsBattleInPause)
            {
                _battleData.ForcePause();
            }
        }

        if (RunnerController.I != null)
        {
            RunnerTopRightController.I.ForcePause();
        }

        PushExitNotifications();
        SaveGame(false, GameSaveContextE.OnApplicationPauseTrue);

        var game = ModelGame.I;
        if (game != null)
        {
            if (game.State == StateE.Normal || game.State == StateE.InBattle)
            {
                PutSaveToCloud(false);
            }
            if (game.State == StateE.InBattle && UnityApi.IsScreenRecordingAvailable)
            {
                UnityApi.StopScreenRecording();
            }
        }
    }
    /// <summary>
    /// On resume the battle is handled only if it was not paused before the app paused. Sniper mode
    /// with a zero time scale resumes and restores the old scale. A paused battle outside the boss
    /// intro stays paused unless the player's health is at or below zero. Otherwise, with the
    /// player alive and no dialog, a boss intro resumes and anything else is paused. Outside
    /// battle, pending external notifications are handled.
    /// </summary>
    void OnApplicationPauseFalse()
    {
        if (!_prevPauseState && _battleData != null)
        {
            if (_battleData.IsBattleInPause && _battleData.PlayerUnit.IsInSniperShotMode && Time.timeScale == 0.0f)
            {
                _battleData.OnApplicationPauseFalse();
                Time.timeScale = _timeScaleBeforeOnApplicationPause;
            }
            else if (_battleData.IsBattleInPause && _battleData._bossIncome != BattleData.BossIncomeStateE.ShownMessage && _battleData._bossIncome != BattleData.BossIncomeStateE.Run)
            {
                _prevPauseState = false;
                if (_battleData.PlayerUnit.HealthPercent <= 0)
                {
                    _battleData.OnApplicationPauseFalse();
                    _prevPauseState = false;
                }
            }
            else if (I.Player.Health.CurrentValue > 0 
                && !GUIController.I.IsDialogVisible
            )
            {
                if (_battleData._bossIncome == BattleData.BossIncomeStateE.ShownMessage
                    || _battleData._bossIncome == BattleData.BossIncomeStateE.Run)
                {
                    _battleData.OnApplicationPauseFalse();
                }
                else
                {
                    _battleData.ForcePause();
                }
            }
        }

        if (_battleData == null)
        {
            CheckExternalNotifications();
        }
    }
    /// <summary>
    /// Internet time is reset on both pause and resume before the specific handler runs.
    /// </summary>
    public void OnApplicationPause(bool pause)
    {
        if (InternetTime != null)
        {
            InternetTime.Reset();
        }
        else
        {
            Debug.LogWarning("InternetTime is null");
        }

        if (pause)
        {
            OnApplicationPauseTrue();
        }
        else
        {
            OnApplicationPauseFalse();
        }
    }

    public void OnApplicationFocus(bool focus)
    {
    }

    public void OnApplicationQuit()
    {
        PushExitNotifications();
    }

    /// <summary>
    /// For each configured exit notification with a positive key, the push named "onExit" plus its
    /// index is cancelled and rescheduled with the key multiplied by 3600, so 24 becomes 86400.
    /// </summary>
    private void PushExitNotifications()
    {
        if (ServerData != null)
        {
            var nots = ServerData.Settings.ExitNotifications;
            for (var i = 0; i < nots.Length; i++)
            {
                var time = nots[i].Key;
                if (time > 0)
                {
                    var key = "onExit" + i.ToString();
                    UnityApi.CancelLocalPush(key);
                    UnityApi.ShowLocalPush(ServerData.GetPhrase("NotificationExit"), key, time * 60 * 60);
                }
            }
        }
    }

    /// <summary>
    /// Cancels max(4, configured count) keys, so onExit0 to onExit3 are always cleared even when
    /// fewer are configured.
    /// </summary>
    internal static void CancelExitNotifications()
    {
        if (I != null && I.ServerData != null)
        {
            var nots = I.ServerData.Settings.ExitNotifications;
            for (var i = 0; i < Math.Max(4, nots.Length); i++)
            {
                var key = "onExit" + i.ToString();
                UnityApi.CancelLocalPush(key);
            }
        }
    }
    #endregion

    #region Notifications
    internal void CheckExternalNotifications()
    {
        // The pending notification is taken and cleared, so it is handled only once.
        var notification = Utils.TakeAndSetNull(ref IOSCallbacks._externalNotification);
        if (!string.IsNullOrEmpty(notification))
        {
            // Every branch first sets the Normal state and backs out of the main menu; the energy
            // and health ids then continue the game, building ids go to that building, and all
            // others go to Notifications.Goto.
            if (notification.StartsWith("restore_full_energy") || notification.StartsWith("healthrestore"))
            {

                I.State = StateE.Normal;
                if (GUIController.I.CurrentGUI == GUIType.MainMenu)
                {
                    GUIController.I.Back(false);
                }
                I.ContinueGameFromMainMenu();
            }
            else if (notification.StartsWith("building.full_resources."))
            {
                I.State = StateE.Normal;
                if (GUIController.I.CurrentGUI == GUIType.MainMenu)
                {
                    GUIController.I.Back(false);
                }
                CheckExternalNotificationFullResources(notification, true);
            }
            else
            {
                I.State = StateE.Normal;
                if (GUIController.I.CurrentGUI == GUIType.MainMenu)
                {
                    GUIController.I.Back(false);
                }
                Notifications.Goto(notification);
            }
        }
    }

    /// <summary>
    /// Unlike CheckExternalNotifications, this only looks at the pending notification and leaves it
    /// in place.
    /// </summary>
    internal bool IsHasGoToByExternalNotification()
    {
        var notification = IOSCallbacks._externalNotification;
        if (!string.IsNullOrEmpty(notification))
        {
            var id = Utils.Find(Constants.AllNotificationIds, x => notification.StartsWith(x));
            if (id != null)
            {
                return true;
            }
            else
            {
                return Notifications.IsHasGoToByExternalNotification(notification);
            }
        }
        return false;
    }

    /// <summary>
    /// Expects dot-separated text with map, location and building persist ids at positions 2, 3 and
    /// 4: "building.full_resources.3.17.5" gives map 3, location 17, building 5. Fewer than five
    /// parts, a parse failure or any failed lookup returns false. With realGo the build timer is
    /// forced done and the building becomes the lazy target.
    /// </summary>
    bool CheckExternalNotificationFullResources(string notification, bool realGo)
    {
        var ary = notification.Split('.');
        if (ary.Length < 5)
        {
            return false;
        }

        var mapId = -1;
        var locId = -1;
        var bldId = -1;
        if (!(int.TryParse(ary[2], out mapId) && int.TryParse(ary[3], out locId) && int.TryParse(ary[4], out bldId)))
        {
            return false;
        }

        var map = Maps.Find(x => x.Id == mapId);
        if (map == null)
        {
            return false;
        }

        var location = map.GetLocation(locId);
        if (location == null)
        {
            return false;
        }

        var building = location.Builder.GetBuildingByPersistId(bldId);
        if (building == null)
        {
            return false;
        }

        if (realGo)
        {
            building.BuildTimer.ForceDone();
            GoToLazy(building);
        }

        return true;
    }

    /// <summary>
    /// Same parsing and lookups as the full-resources case, but realGo only sets the lazy target
    /// without touching the build timer.
    /// </summary>
    bool CheckExternalNotificationsBuildingBuild(string notification, bool realGo)
    {
        var ary = notification.Split('.');
        if (ary.Length < 5)
        {
            return false;
        }

        var mapId = -1;
        var locId = -1;
        var bldId = -1;
        if (!(int.TryParse(ary[2], out mapId) && int.TryParse(ary[3], out locId) && int.TryParse(ary[4], out bldId)))
        {
            return false;
        }

        var map = Maps.Find(x => x.Id == mapId);
        if (map == null)
        {
            return false;
        }

        var location = map.GetLocation(locId);
        if (location == null)
        {
            return false;
        }

        var building = location.Builder.GetBuildingByPersistId(bldId);
        if (building == null)
        {
            return false;
        }

        if (realGo)
        {
            GoToLazy(building);
        }

        return true;
    }

    /// <summary>
    /// Position 4 holds the search point id; with realGo the point becomes both the shown mine and
    /// the lazy target.
    /// </summary>
    bool CheckExternalNotificationsSearchPoint(string notification, bool realGo)
    {
        var ary = notification.Split('.');
        if (ary.Length < 5)
        {
            return false;
        }

        var mapId = -1;
        var locId = -1;
        var pntId = -1;

        if (!(int.TryParse(ary[2], out mapId) && int.TryParse(ary[3], out locId) && int.TryParse(ary[4], out pntId)))
        {
            return false;
        }

        var map = Maps.Find(x => x.Id == mapId);
        if (map == null)
        {
            return false;
        }

        var location = map.GetLocation(locId);
        if (location == null)
        {
            return false;
        }

        var point = location.GetSearchPointById(pntId);
        if (point == null)
        {
            return false;
        }

        if (realGo)
        {
            I.CurrentShownMine = point;
            GoToLazy(point);
        }

        return true;
    }
    #endregion

    #region LocalizeText
    public string GetNotificationMsgById(string notificationId)
    {
        return Utils.F("Notification {0}", notificationId);
    }
    #endregion

    internal PlayerInfoViewerData InfoViewerData;

    /// <summary>
    /// Alternates between two actions: with no stored viewer data it builds player and squad info
    /// and publishes it; with stored data it publishes that data once and clears the field.
    /// </summary>
    internal void StartPlayerInfoViewer()
    {
        if (InfoViewerData == null)
        {
            var players = new List<BattleUnitInfo>();
            var units = Allies.GetInSquadUnits();
            Player.ResetCurrentInBattleWeapon();
            Player.RecalculateSkills();

            players.Add(GenerateParamsForPlayer(Player));
            for (var i = 0; i < units.Count; i++)
            {
                players.Add(GenerateAllyParams(units[i]));
            }

            var data = new PlayerInfoViewerData(players.ToArray());
            CommandsStreams.Main.OnNext(data);
        }
        else
        {
            var data = Utils.TakeAndSetNull(ref InfoViewerData);
            CommandsStreams.Main.OnNext(data);
        }
    }

    #region Runner
    /// <summary>
    /// True only while the game controller's state machine is in the Runner state; false when there
    /// is no controller or state machine.
    /// </summary>
    internal bool IsInRunner
    {
        get
        {
            var con = GameController.I;
            return con != null && con._stateMachineData != null && con._stateMachineData.CurrentState == GameController.StateMachineStateE.Runner;
        }
    }

    #region RunnerProps

    internal ServerData.Quest.RunnerGame RunnerData;
    internal ModelQuestRunner RunnerQuest;
    internal ModelLocation RunnerQuestLocation;
    internal string RunnerQuestZoneName;
    internal bool RunnerQuestIsWin = false;

    /// <summary>
    /// Resets every runner field so no quest, data or win flag carries over into another run.
    /// </summary>
    private void ClearRunnerData()
    {
        RunnerQuest = null;
        RunnerData = null;
        RunnerQuestLocation = null;
        RunnerQuestZoneName = null;
        RunnerQuestIsWin = false;
    }

    /// <summary>
    /// The drop spawns only for a won quest run, and the data is cleared right after so it cannot
    /// be paid twice.
    /// </summary>
    internal void TryShowRunnerReward()
    {
        if (RunnerQuest != null && RunnerQuestIsWin)
        {
            RunnerQuest.AssaultUnit.Owner.SpawnDrop(false);
            ClearRunnerData();
        }
    }

    #endregion

    /// <summary>
    /// Runner data comes from the attached quest, or else from the first server quest whose Meta is
    /// a RunnerGame. The win flag is cleared, and the start message carries the quest data or null.
    /// </summary>
    public void StartRunner()
    {
        if (RunnerQuest != null)
        {
            RunnerData = RunnerQuest.RunnerData;
        } else
        {
            ServerData.Quest quest = Utils.FirstOrDefaultValue(ServerData.Quests, (x) => x.Meta is ServerData.Quest.RunnerGame);
            if (quest != null)
            {
                RunnerData = (ServerData.Quest.RunnerGame) quest.Meta;
            }
        }
        RunnerQuestIsWin = false;
        var msg = new StartRunner(RunnerQuest != null ? RunnerQuest.Data : null);
        CommandsStreams.Main.OnNext(msg);
    }
    #endregion

    #region SaveGame

    /// <summary>
    /// The root dict gets one "game" entry filled by ISaveable.Save through SaveSingle, then
    /// MiniJSON turns it into text.
    /// </summary>
    internal string SaveGameJsonText()
    {
        var rootSave = new Dictionary<string, object>();
        var resS = JsonSaver.CreateRoot(rootSave);

        SaveSingle(resS, _jsonFieldNameGame, this);
        var str = Json.Serialize(rootSave);

        return str;
    }

    public void SaveGameToServer()
    {
        try
        {
        }
        catch (Exception ex)
        {
            Utils.LogWarning("SAVEGAME json failed", Utils.MessageAndStacktraceWithInners(ex));
        }

    }

    /// <summary>
    /// The first letter of the key records the value type for ReadNamedValue: an int 5 stored as
    /// "FightsCount" becomes "iFightsCount". Unsupported types return false and are left out.
    /// </summary>
    private bool WriteNamedValue(JsonSaver json, string name, object value)
    {
        if (value is int)
        {
            json.Add("i" + name, value);
        }
        else if (value is long)
        {
            json.Add("l" + name, value);
        }
        else if (value is string)
        {
            json.Add("s" + name, value);
        }
        else if (value is float)
        {
            json.Add("f" + name, value);
        }
        else if (value is double)
        {
            json.Add("d" + name, value);
        }
        else if (value is bool)
        {
            json.Add("b" + name, value);
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Every element is cast to ISaveable by the foreach, so any other element type throws
    /// InvalidCastException.
    /// </summary>
    private void Save(JsonSaver save, string key, System.Collections.IEnumerable objs)
    {
        var json = save.AddList(key);
        foreach (ISaveable saveable in objs)
        {
            var item = json.AddListElement();
            saveable.Save(item);
        }
    }

    /// <summary>
    /// Adds a "type" id to each element so the ReadList overload with getTypeFromId can pick the
    /// concrete type on load.
    /// </summary>
    public static void Save(JsonSaver save, string key, System.Collections.IEnumerable objs, FuncD<object, int> getTypeId)
    {
        var json = save.AddList(key);
        foreach (object obj in objs)
        {
            var item = json.AddListElement();
            item.Add("type", getTypeId(obj));
            ((ISaveable)obj).Save(item);
        }
    }

    private void SaveSingle(JsonSaver save, string key, object obj)
    {
        var json = save.AddDict(key);
        (((ISaveable)obj)).Save(json);
    }

    /// <summary>
    /// When the terraformed location exists and all its enemies are dead, the globe point of the
    /// other location is opened.
    /// </summary>
    void OpenLocationIfOtherLocationTerramorfed(int locationId, int terrafomedId)
    {
        var terraformedLocation = GetLocation(terrafomedId);
        if (terraformedLocation != null && terraformedLocation.IsAllDead)
        {
            var myLocation = GetLocation(locationId);
            if (myLocation != null)
            {
                var point = Globe.GetGeoPoint(myLocation);
                if (point != null)
                {
                    point.Open();
                }
            }
        }
    }

    /// <summary>
    /// IsInLoadGame stays true for the whole load and command streams are paused while LoadImpl
    /// runs; both are undone in finally blocks even when loading throws. Saves whose stored build
    /// version is 7 or lower get two extra location-opening checks.
    /// </summary>
    void Load(Dictionary<string, object> json)
    {
        try
        {
            this.IsInLoadGame = true;
            var jgame = JsonUtils.JsonGetHashtable(_jsonFieldNameGame, json);
            CommandsStreams.PauseAll();
            try
            {
                var loadingVersion = LoadImpl(jgame);
				Utils.LogWarning("HHHHHHHHHHHHHHHHHH---------HHHHHHHHHHHHHHH", loadingVersion);

                if (loadingVersion <= 7)
                {
                    OpenLocationIfOtherLocationTerramorfed(281, 3052);
                    OpenLocationIfOtherLocationTerramorfed(946, 3251);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                CommandsStreams.UnpauseAll();
            }
        }
        finally
        {
            this.IsInLoadGame = false;
        }
    }

    /// <summary>
    /// Builds T through its (dictionary, postLoad) constructor, which may append actions to run
    /// after all objects exist. A missing key throws KeyNotFoundException.
    /// </summary>
    private T ReadSingle<T>(Dictionary<string, object> json, string key, List<ActionD> postLoad)
    {
        Dictionary<string, object> dict = (Dictionary<string, object>)json[key];
        return (T)Activator.CreateInstance(typeof(T), dict, postLoad);
    }

    /// <summary>
    /// With canIngoreElement, an element whose constructor throws is logged and left out, so the
    /// rest of the list still loads.
    /// </summary>
    private List<T> ReadList<T>(Dictionary<string, object> json, string key, List<ActionD> postLoad, bool canIngoreElement = false)
    {
        var jsonList = (List<object>)json[key];
        var list = new List<T>();

        foreach (Dictionary<string, object> jsonItem in jsonList)
        {
            if (canIngoreElement)
            {
                try
                {
                    var item = (T)Activator.CreateInstance(typeof(T), jsonItem, postLoad);
                    list.Add(item);
                }
                catch (Exception ex)
                {
                    Utils.Log("Cant load list element", typeof(T).Name, Utils.MessageAndStacktraceWithInners(ex));
                }
            }
            else
            {
                var item = (T)Activator.CreateInstance(typeof(T), jsonItem, postLoad);
                list.Add(item);
            }
        }

        return list;
    }

    /// <summary>
    /// The "type" field of each element picks its concrete class; an unknown id fails the
    /// assertion.
    /// </summary>
    public static List<T> ReadList<T>(Dictionary<string, object> json, string key, List<ActionD> postLoad, FuncD<int, Type> getTypeFromId)
    {
        var jsonList = (List<object>)json[key];
        var list = new List<T>();

        foreach (Dictionary<string, object> jsonItem in jsonList)
        {
            var objType = getTypeFromId(JsonUtils.JsonGetInt("type", jsonItem));
            Invs.Inv(objType != null, Utils.F("objType != null typeid=", JsonUtils.JsonGetInt("type", jsonItem)));
            var item = (T)Activator.CreateInstance(objType, jsonItem, postLoad);
            list.Add(item);
        }

        return list;
    }

    /// <summary>
    /// The first character chooses the type and the rest is the name. MiniJSON parses whole numbers
    /// as long and other numbers as double, which is why ints go through long and floats accept
    /// either. Unknown prefixes are ignored, and an empty name throws from Substring.
    /// </summary>
    private void ReadNamedValue(NamedValues values, string name, object value)
    {
        var ty = name.Substring(0, 1);
        name = name.Substring(1);
        switch (ty)
        {
            case "i":
                values.Set(name, (int)(long)value);
                break;
            case "l":
                values.Set(name, (long)value);
                break;
            case "s":
                values.Set(name, (string)value);
                break;
            case "f":
                if (value.GetType() == typeof(long))
                {
                    values.Set(name, (float)((long)value));
                }
                else if (value.GetType() == typeof(double))
                {
                    values.Set(name, (float)((double)value));
                }
                else
                {
                    values.Set(name, (float)value);
                }
                break;
            case "d":
                values.Set(name, (double)value);
                break;
            case "b":
                values.Set(name, (bool)value);
                break;
        }
    }

    /// <summary>
    /// Plain fields are read first, then the sub-models, then Values into a temporary set. Player,
    /// allies, warehouse and maps are constructed next, collecting postLoad actions that run only
    /// after all of them exist. Then Values are swapped in and derived state is restored from them.
    /// Finally health, location, globe, client and quests are applied, and the stored build version
    /// is returned.
    /// </summary>
    int LoadImpl(Dictionary<string, object> json)
    {
        var currentMapId = JsonUtils.JsonGetInt("id", json);
        // A save without a guid gets a new one, and the user is registered or logged in with it.
        var gid = JsonUtils.JsonTryGet("guid", json, (string)null);
        if (gid == null)
        {
            gid = UnityApi.GenGUID();
        }
        _gameGuid = gid;
        UnityApi.RegisterOrLoginUserWithId(gid);

        var ownerId = JsonUtils.JsonTryGet("ownerId", json, string.Empty);
        _ownerId = ownerId;

        // Saves without a build version count as version 1.
        var buildVersion = JsonUtils.JsonGetInt("buildVersion", json, 1);
        var currentLocationId = JsonUtils.JsonGetInt("currentLocation", json);
        var previousLocationId = JsonUtils.JsonGetInt("previousLocation", json);
        var healthTimerStr = JsonUtils.JsonTryGet("healthTimer", json, string.Empty);
        var onLocation = JsonUtils.JsonGetBool("onLocation", json, false);

        var searchSquadCount = JsonUtils.JsonGetInt(_jsonFieldNameSearchSquadCount, json);
        var buildSquadCount = JsonUtils.JsonGetInt(_jsonFieldNameBuildSquadCount, json);
		var health = JsonUtils.JsonGetInt("health", json, (int)0);

        {
            // An unparsable or missing date leaves CreatedDate at MinValue.
            var dateString = JsonUtils.JsonGetString(_jsonFieldNameDate, json, DateTime.MinValue.ToString());
            var dt = DateTime.MinValue;
            if (dateString != null)
                try
                {
                    dt = DateTime.Parse(dateString);
                }
                catch (Exception)
                {
                }
            CreatedDate = dt;
        }

        var metricsCounter = JsonUtils.JsonGetInt(_jsonKeyMetricsCounter, json, 0);
        var tdBought = JsonUtils.JsonGetInt(_jsonFieldNameTotalDiamondBuyed, json, 0);
        var tgBought = JsonUtils.JsonGetInt(_jsonFieldNameTotalGoldBuyed, json, 0);
        var vLevel = JsonUtils.JsonGetInt(_jsonFieldNameVipLevel, json, 0);
        var supportNew = JsonUtils.JsonGetBool(_jsonFieldNameSupportHasNewMessages, json, false);
        var socialTakenWinsStr = JsonUtils.JsonTryGet(_jsonFieldNameSocialTakenWins, json, string.Empty);
        if (AuthServer != null)
            AuthServer.SetSerializationString(socialTakenWinsStr);

        Baffs.Read(JsonUtils.JsonGetHashtableNT("baffs", json));
        ModelOrdeals.Read(JsonUtils.JsonGetHashtable("ordeals", json), Ordeals);
        ModelTechTree.Read(JsonUtils.JsonGetHashtable("techTree", json), TechTree);
        GameStory.Read(JsonUtils.JsonGetHashtable("story", json), this.GameStory);
        Offers.Read(JsonUtils.JsonGetHashtableNT("offers", json));
        Instances.Read(JsonUtils.JsonGetHashtableNT("instances", json));
        var values = new NamedValues();
        foreach (var kvp in JsonUtils.JsonGetHashtable("values", json))
        {
            ReadNamedValue(values, kvp.Key, kvp.Value);
        }

        var postLoad = new List<ActionD>();

        var player = ReadSingle<ModelUnit>(json, _jsonFieldNamePlayer, postLoad);
        // The previous player is destroyed only after the new one has been read, so a read failure
        // leaves the old player in place.
        if (Player != null)
        {
            Player.Destroy();
        }
        Player = player;



        // Allies are read with canIngoreElement, so one broken ally entry does not abort the load.
        var myUnits = ReadList<ModelUnit>(json, "myUnits", postLoad, true);
        Allies = new ModelAllies(myUnits);

        var warehouse = ReadSingle<ModelWarehouse>(json, _jsonFieldNameWarehouse, postLoad);
        if (Warehouse != null)
        {
            Warehouse.Destroy();
        }
        this.Warehouse = warehouse;

        var maps = ReadList<ModelMap>(json, "maps", postLoad);


        Utils.Log("Load read success");

        // Runs every action collected by the constructors, now that all loaded objects exist.
        for (var i = 0; i < postLoad.Count; i++)
        {
            postLoad[i].Invoke();
        }

        CommandsStreams.Main.OnNext(new WarehouseBagCreated());

        Player.UpdateWeapon(warehouse);

        // Until this point Values still held the previous session's entries; everything below
        // reads the loaded ones.
        Values.ReplaceFrom(values);

        {
            // Tutorial states are a count plus indexed entries; empty strings are skipped, and
            // every tutorial still marked as started is then finished.
            var ch = new System.Collections.Generic.HashSet<string>();
            var cnt = Values.Get<int>("TutorialsStatesCount", 0);
            for (var i = 0; i < cnt; i++)
            {
                var s = Values.Get("TutorialsState" + i, string.Empty);
                if (s != string.Empty)
                {
                    ch.Add(s);
                }
            }
            TutorialsController.I.LoadStates(ch);
            TutorialsController.I.FinishAllStartedTutorials();
        }

        TutorialsController.I.LearnFigthCount = Values.Get<int>("LearnFigthCount", 0);
        NewsInProfile.OnNext(Values.Get<bool>("NewsInProfile", false));
        ShowProfileButton.OnNext(Values.Get<bool>("ShowProfileButton", false));


        NewsInPVP.OnNext(Values.Get<bool>("NewsInPVP", false));
        IsAllyRankUp = Values.Get<bool>("IsAllyRankUp", false);
        IsItemCrafted = Values.Get<bool>("IsItemCrafted", false);
        BuildSquadInWork = Values.Get<int>("BuildSquadInWork", 0);
        FightsCount = Values.Get<int>("FightsCount", 0);

        foreach (var x in ServerData.AllUniqueItemsInGame)
        {
            var shopIsNew = Values.Get<int>(_invShopSaveGamePrefix + x.Item.Id, -1);
            // Missing (-1) or any non-zero value marks the item as new; only a stored 0 clears the
            // flag.
            x.IsNew = shopIsNew == -1 || (shopIsNew == 0 ? false : true);
        }
        

        // Radio dialog ids are read by index; a missing entry is added as -1.
        var radios = new List<int>();
        var cntRadio = Values.Get<int>("RadioDialogCount", 0);
        for (var i = 0; i < cntRadio; i++)
        {
            var rid = Values.Get<int>("RadioDialog" + i, -1);
            radios.Add(rid);
        }

        if (Goals == null) Goals = new GoalsController();
        Goals.Reset();
        // A missing count (-1) restores no goals, and stored ids with no matching server goal are
        // skipped.
        var goalCount = Values.Get<int>("GoalsCount", -1);
        for (var i = 0; i < goalCount; i++)
        {
            var gId = Values.Get<int>("Goal" + i, -1);
            var gState = Values.Get<int>("GoalState" + gId, (int)GoalsController.GoalState.NotStatred);
            var goal = Utils.FirstOrDefaultValue(ServerData.Goals, x => (x.Id == gId));
            if (goal != null)
                Goals.SetState(gId, (GoalsController.GoalState)gState);
        }

        // Old maps are destroyed before the loaded list replaces them.
        foreach (var x in Maps)
            x.Destroy();
        _maps = maps;

        // Applied here against the old maximum and applied again after RecalculateMaxHealth, with
        // a floor of 1.
        SetHealth(health);

        // The saved timer is restored, and its notification data is dropped.
        HealthTimer.StartFromSerializationString(healthTimerStr, false);
        HealthTimer.RemoveNotificationData();

        // The map is found by saved id. The location is looked for in that map, then in any map by
        // persist id, then as the first available location; the previous location is looked for
        // only in the current map.
        var map = _maps.Find(x => x.Id == currentMapId);
        var location = map.GetLocation(currentLocationId);
        if (location == null)
        {
            location = GetModelLocationById(currentLocationId);
            if (location == null)
                location = GetModelLocation(x => x.IsAvailable);
        }
        var location1 = map.GetLocation(previousLocationId);

        Invs.Inv(location != null, "currentLocation != null");
        Dialogs.Restart();
        for (var i = 0; i < radios.Count; i++) Dialogs.AddDialogById(radios[i]);

        Facebook.AfterLoadGame();


        // The map is set directly, so no place-change message is sent for it.
        CurrentMap = map;
        Globe.Restart();
        ModelGlobe.Read(JsonUtils.JsonGetHashtable("globe", json), Globe);

        Client.Read(JsonUtils.JsonGetHashtableNT("gameClient", json));
        
        QuestManager.Read(JsonUtils.JsonGetHashtable("questManager", json), QuestManager);

        DailyBonuses.Read(JsonUtils.JsonGetHashtableNT(_jsonFieldNameDailyBonuses, json));
        TopPanelController.Read(JsonUtils.JsonGetHashtable("topPanel", json));

        _buildSquadCount = buildSquadCount;
        SearchQuads.LoadGame(searchSquadCount);
        AnomalyTotalCount = Values.Get<int>("AnomalyTotalCount", 0);

        // The craft list is rebuilt from prefixed Values keys; unknown items and zero counts are
        // skipped.
        CraftList.Clear();
        foreach (var kvp in Values)
        {
            if (kvp.Key.StartsWith(_craftListSaveGamePrefix))
            {
                var t2 = LoadCraftItem(kvp.Key);
                if (t2.Item1 != null)
                    CraftList.Add(t2.Item1, t2.Item2);
            }
        }
		
        // Counts buildings that are being built or repaired across all maps, replacing the saved
        // BuildSquadInWork with a fresh count.
        var count =0;
        for (var i = 0; i < Maps.Count; i++)
        {
            for (var j = 0; j < Maps[i].Locations.Count; j++)
            {
                for (var k = 0; k < Maps[i].Locations[j].Builder.Buildings.Count; k++)
                {
                    var building = Maps[i].Locations[j].Builder.Buildings[k];
                    if (building.IsBuildProcess || building.IsRepairState)
                    {
                        count++;
                    }
                }
            }
        }
        BuildSquadInWork = count;

        BankDiscounts.LoadFromNamedValues();
        FactoryDiscounts.LoadFromNamedValues();

        Globe.HackCooldownsFromLoad();
        
        Utils.Log("******************************LOADED");

        CheckDroppedMaps();

        //интерес здесь в свидетельствах, которые могли открыть после загрузки игры тех, у которых условие - открытые свидетельства
        foreach (var kvp in Goals.GetStates())
        {
            // Goals not yet finished are completed when their condition already holds: TechLearned
            // needs the tech completed, TechAvaliable needs it explored.
            if (kvp.Value == GoalsController.GoalState.Finished)
                continue;

            var id = kvp.Key;
            var goal = I.ServerData.Goals[id];
            if (goal == null)
            {
                continue;
            }

            var techln = goal.Condition as ServerData.Goal.TechLearned;
            if (techln != null)
            {
                Tech tech;
                TechTree.Techs.TryGetValue(techln.Technology.Id, out tech);
                if (tech != null && tech.Completed)
                {
                    GoalsController.I.FinishGoal(goal);
                }
            }
            var techavl = goal.Condition as ServerData.Goal.TechAvaliable;
            if (techavl != null)
            {
                Tech tech;
                TechTree.Techs.TryGetValue(techavl.Technology.Id, out tech);
                if (tech != null && tech.IsExplored)
                {
                    GoalsController.I.FinishGoal(goal);
                }
            }
        }

        // For goals not started whose dialog condition is already met, radio dialogs are queued
        // and show-once dialogs are added once to the dangled list.
        Dialogs.DangledDialogs.Clear();
        foreach (var kvp in Goals.GetStates())
        {
            if (kvp.Value == GoalsController.GoalState.NotStatred)
            {
                var goalId = kvp.Key;
                var goal = I.ServerData.Goals[goalId];
                if (goal == null || goal.Dialog == null)
                {
                    continue;
                }
                var dlg = goal.Dialog;
                if (CheckConditionNow(dlg))
                {
                    if (dlg.IsRadio)
                        Dialogs.AddDialogById(dlg.Id);
                    else if (dlg.ShowOnce && !Dialogs.DangledDialogs.Contains(dlg.Id))
                        Dialogs.DangledDialogs.Add(dlg.Id);
                }
            }
        }

        // The maximum is recomputed for the loaded squad, then health is re-applied, with 0 or
        // less raised to 1.
        RecalculateMaxHealth(true);
        SetHealth(health <= 0 ? 1 : health);
        RecalculateRegenHealthBonusPercent();

        MusicController.I.RestoreSettings();
        {
            // One stored volume (default 1) drives both sound and voice.
            var volume = I.Values.Get<float>("sound_volume", 1f);
            SoundController.I.Volume = volume; VoiceController.I.Volume = volume;
        }

        SupportHasNewMessages.OnNext(supportNew);
        TotalGoldBought.OnNext(tgBought);
        TotalDiamondBought.OnNext(tdBought);
        VipLevel.OnNext(vLevel);

        // After switching to Normal, a save taken on a location goes there through GoTo, which
        // publishes the move; otherwise the location is set quietly and the globe is shown.
        this.State = StateE.Normal;
        if (onLocation && location != null)
        {
            GoTo(location);
        }
        else
        {
            CurrentLocation = location;
            GameController.I.SwitchToGlobe();
        }
        // Set after GoTo, so the saved previous location wins over whatever GoTo recorded.
        PreviousLocation = location1;

        MrgsBonusManager.GetDataFromNamedValues();
        
        UnityApi._metricsCounter = metricsCounter;
        Client.ForceOutPVP.ResetFromLoadGame();

        return buildVersion;
    }

    /// <summary>
    /// Mirrors runtime state into Values under the same keys LoadImpl reads back; it runs inside
    /// ISaveable.Save before Values are written.
    /// </summary>
    private void SetNamedValuesForSave()
    {
        Values.Set<bool>("ShowProfileButton", ShowProfileButton.CurrentValue);
        Values.Set<bool>("NewsInProfile", NewsInProfile.CurrentValue);
        Values.Set<bool>("NewsInPVP", NewsInPVP.CurrentValue);
        Values.Set<int>("BuildSquadInWork", BuildSquadInWork);
        Values.Set<int>("FightsCount", FightsCount);

        Values.Set("LearnFigthCount", TutorialsController.I.LearnFigthCount);

        foreach (var kvp in CraftList)
        {
            Values.Set(_craftListSaveGamePrefix + kvp.Key.Id, kvp.Value);
        }

        // Tutorial states are stored as a count plus indexed entries, matching the loop in
        // LoadImpl.
        var states = TutorialsController.I.GetStatesForSave();
        Values.Set("TutorialsStatesCount", states.Count);
        {
            var i = 0;
            foreach (var s in states)
            {
                Values.Set("TutorialsState" + i, s);
                i++;
            }
        }

        Values.Set("RadioDialogCount", Dialogs.RadioDialogs.Count);
        for (var i = 0; i < Dialogs.RadioDialogs.Count; i++)
        {
            Values.Set("RadioDialog" + i, Dialogs.RadioDialogs[i].DialogData.Id);
        }
        // Only running shop timers with time left and a positive period are stored, as
        // serialization strings under the timer prefix plus the item id.
        foreach (var kvp in Shop.Shop)
        {
            if (kvp.Timer != null && !kvp.Timer.Done)
            {
                var tsp = kvp.Timer.TimeLeft;
                if (tsp.TotalSeconds > 0)
                {
                    if (kvp.Timer.Period.TotalSeconds > 0)
                    {
                        Values.Set(ModelGame._baffTimerPrefix + kvp.Item.Id, kvp.Timer.GetSerializationString());
                    }
                }
            }
        }

        Values.Set<int>("AnomalyTotalCount", this.AnomalyTotalCount);
        Values.Set<bool>("IsAllyRankUp", this.IsAllyRankUp);
        Values.Set<bool>("IsItemCrafted", this.IsItemCrafted);
        // "Goal" plus an index stores the goal id, and "GoalState" plus that id stores its state,
        // so the state key follows the id rather than the position.
        if (this.Goals != null)
        {
            var goalStates = this.Goals.GetStates();
            Values.Set<int>("GoalsCount", goalStates.Count);
            var i = 0;
            foreach (var kvp in goalStates)
            {
                Values.Set<int>("Goal" + i, kvp.Key);
                Values.Set<int>("GoalState" + kvp.Key, (int)kvp.Value);
                i++;
            }
        }

        MusicController.I.SaveSettings();
        Values.Set<float>("sound_volume", SoundController.I.Volume);

        // 1 or 0 for each known unique item, read back into IsNew at load.
        foreach (var x in this.ServerData.AllUniqueItemsInGame)
        {
            Values.Set(_invShopSaveGamePrefix + x.Item.Id, x.IsNew ? 1 : 0);
        }
    }

    /// <summary>
    /// The directory is created the first time; the static flag then records whether it exists so
    /// later calls skip creating it.
    /// </summary>
    public static string SaveGameDirectoryPath
    {
        get
        {
            var path = Pathes.SavePath;
            Debug.Log(path);
            if (!_DeviceBasePathExits)
            {
                System.IO.Directory.CreateDirectory(path);
                _DeviceBasePathExits = System.IO.Directory.Exists(path);
            }
			return  path;
        }
    }



    public static string SaveGameFilePath
    {
        get
        {
            // The file name "gs" is appended straight onto the directory path with no separator
            // added.
            return SaveGameDirectoryPath + "gs";
        }
    }

    static bool _DeviceBasePathExits = false;

    
    #region Cloud

    private ICloudManager _cloudManager;
    internal ICloudManager CloudManager
    {
        get
        {
            if (_cloudManager == null)
                _cloudManager = new RealCloudManager();

            return _cloudManager;
        }
    }
    #endregion

    /// <summary>
    /// While false, saves are written as plain bytes by DataManager and loads take the text path
    /// instead of decryption.
    /// </summary>
    internal static readonly bool CryptSaveGame = false;

    /// <summary>
    /// When the current lite-save window began; leaving battle also resets it through the State
    /// setter.
    /// </summary>
    private float _liteSaveGameStartTime;
    private bool _liteSaveGameNeed;

    /// <summary>
    /// Delay between the first lite-save request and the full save that Update makes.
    /// </summary>
    const float _maxSecondsBeforeLightSave = 29.99f;

    /// <summary>
    /// Time left until the pending lite save; it can drop below zero while battle, the runner or a
    /// dialog holds the save back.
    /// </summary>
    public float SecondsUntilAutosaveLeft
    {
        get
        {
            if (_liteSaveGameNeed)
            {
                return _maxSecondsBeforeLightSave - (Time.realtimeSinceStartup - _liteSaveGameStartTime);
            }
            return 0;
        }
    }

    internal float LastSaveTime;
    private bool _loadedFromCloud = false;
    internal static string _lastLoadedGameJson = null;

    /// <summary>
    /// A lite request only arms the timer, and later lite requests do not extend it. A full request
    /// cancels any pending lite save and saves now, returning whether it succeeded.
    /// </summary>
    public bool SaveGame(bool lite = true, GameSaveContextE context = GameSaveContextE.Default)
    {
        if (lite)
        {
            if (!_liteSaveGameNeed)
            {
                _liteSaveGameNeed = true;
                _liteSaveGameStartTime = Time.realtimeSinceStartup;
            }
        }
        else
        {
            _liteSaveGameNeed = false;
            return DoSaveGame(context);
        }
        return true;
    }

    #endregion

    #region GENGINE - UPDATE

    private bool _freeze = false;

    private bool _isUpdateServerDataRestartGame = false;

    public static bool IsModelGameCreated = false;
    public static bool IsInBattle = false;

    #endregion

    #region GENGINE - START & QUIT


	/// <summary>
	/// Clearing the guid makes DoSaveGameImpl create and register a new one for the new game, and
	/// the owner id is refreshed from the platform.
	/// </summary>
	internal void NewGameStarted(string playerName)
	{
		_gameGuid = null;
        _ownerId = UnityApi.GetOwnerId();
        Player.UserName = playerName;
        DoSaveGameImpl(GameSaveContextE.NewGameStarted);
        UnityApi.SocialLogout(UnityApi.SocialNetsName.Facebook);
        UnityApi.FacebookRegistrationComplete();
	}

    /// <summary>
    /// Skips saving on the match-3 screen during an app pause and during any test battle; it does
    /// not run the IsCanSaveGame checks, which only DoSaveGame applies. It creates a guid when none
    /// exists, cancels a pending lite save, and writes the JSON text either encrypted on a worker
    /// thread or as plain bytes.
    /// </summary>
    internal void DoSaveGameImpl(GameSaveContextE context, string contextMessage = "")
    {
        if (context == GameSaveContextE.OnApplicationPauseTrue)
        {
            if (GUIController.I.CurrentGUI == GUIType.Match3Game)
            {
                return;
            }
        }

        if (I != null && I.BattleData != null && I.BattleData.IsTestBattle)
        {
            return;
        }

        if (_gameGuid == null)
        {
            _gameGuid = UnityApi.GenGUID();
            UnityApi.RegisterOrLoginUserWithId(_gameGuid);
        }
        _liteSaveGameNeed = false;
        Utils.LogNoFrameInfo("ModelGame.SaveGame", State);

        GameSaveData gameSaveData = new GameSaveData();
        gameSaveData.SetText(SaveGameJsonText(), null);

        if (gameSaveData.Text != null)
        {
            LastSaveTime = Time.time;

            if (CryptSaveGame)
            {
                CryptAndSave(gameSaveData, CloudManager);
            }
            else
            {
                DataManager.SaveGame(CreateSaveGameBytes(gameSaveData.Text));
            }

            if (CloudManager != null)
                CloudManager.GameSaved();
        }
    }

    /// <summary>
    /// GetBytes and then Apply transform the text bytes in place; CreateSaveGameText reverses this
    /// with UnApply before decoding, so the two must stay symmetric.
    /// </summary>
    public static byte[] CreateSaveGameBytes(string text)
    {
        var gameBuffOrig = text.GetBytes();
        gameBuffOrig.Apply();
        return gameBuffOrig;
    }

    public static string CreateSaveGameText(byte[] bytes)
    {
        bytes.UnApply();
        return bytes.GetString();
    }

    /// <summary>
    /// Decodes base64; an empty string returns null. LZMA-marked data is decompressed, and when
    /// that fails the raw bytes are used. A separate copy of the bytes is handed to SetText with
    /// the text.
    /// </summary>
    public static GameSaveData GetGameSaveData(string data)
    {
        if (data.Length == 0)
            return null;
        var gameBuffOrig = System.Convert.FromBase64String(data);
        Array.Resize(ref gameBuffOrig, gameBuffOrig.Length);
        var orig2 = new byte[gameBuffOrig.Length];
        Array.Copy(gameBuffOrig, orig2, gameBuffOrig.Length);
        var dataForFrom = gameBuffOrig;
        if (gameBuffOrig.IsLzmaBytes())
        {
            try
            {
                dataForFrom = gameBuffOrig.UnApplyLzma();
                orig2 = new byte[dataForFrom.Length];
                Array.Copy(dataForFrom, orig2, dataForFrom.Length);
            }
            catch (Exception)
            {

            }
        }
        var str = CreateSaveGameText(dataForFrom);
        GameSaveData res = new GameSaveData();
        res.SetText(str, orig2);
        res.FillBaseData();

        return res;
    }

    #region Сохранение игры
    /// <summary>
    /// Saving is allowed only in the Normal or InBattle state, while no video is queued, outside
    /// the startup, menu and building-complete screens, and without the no-save debug flag.
    /// </summary>
    internal bool IsCanSaveGame()
    {
        if (State != StateE.Normal && State != StateE.InBattle)
            return false;

        if (IsVideoPlayed)
        {
            return false;
        }

        if (GUIController.I != null)
        {
            var curGui = GUIController.I.CurrentGUI;

            if (curGui == GUIType.MainMenu || curGui == GUIType.StartupMenu || curGui == GUIType.UsernameScreen 
                || curGui == GUIType.BuildingCompletePush || curGui == GUIType.BuildingCompleteSwitch)
                return false;
        }

        if (DebugFlags.Contains(DebugFlagNameDontSaveGame))
            return false;
        
        return true;
    }

    /// <summary>
    /// Any exception is logged and reported as false, so a failed save never reaches the caller as
    /// an exception.
    /// </summary>
    bool DoSaveGame(GameSaveContextE context = GameSaveContextE.Default)
    {
        try
        {
            if (!IsCanSaveGame())
                return false;

            DoSaveGameImpl(context);
            return true;
        }
        catch (Exception ex)
        {
            Utils.Log("SAVEGAME failed", Utils.MessageAndStacktraceWithInners(ex));
            UnityEngine.Debug.LogException(ex);
        }
        return false;
    }

    public static string LastSaveErorrMessage {get; private set;}


    /// <summary>
    /// Encryption, the database write and the cloud upload run on a thread-pool thread; the data
    /// manager is looked up on the calling thread and passed as state. A failure is only recorded
    /// in LastSaveErorrMessage.
    /// </summary>
    static void CryptAndSave(GameSaveData gameSaveData, ICloudManager cloudManager)
    {
        WaitCallback action = delegate(object dataManager)
        {
            try
            {

                gameSaveData.Crypt();

                ((DataManagerSqlite) dataManager).SaveGame(gameSaveData.CryptedBytes);
                if (cloudManager != null)
                    cloudManager.PutData(gameSaveData.CryptedBytes, false, gameSaveData.Level.ToString());
            }
            catch (Exception ex)
            {
                LastSaveErorrMessage = "[SAVE FUCKUP]" + ex.Message;
            }
        };
        ThreadPool.QueueUserWorkItem(action, I.DataManager);

    }

    public void PutSaveToCloud(bool force, string suffix = "")
    {
        if (DataManager != null)
        {
            DataManager.PutSaveToCloud(force, suffix);
        }
    }

    #endregion

    /// <summary>
    /// Static, so the guid and owner id outlive a single ModelGame instance until cleared by a new
    /// game, a game clear or a user reset.
    /// </summary>
    private static string _gameGuid;
    private static string _ownerId = string.Empty;

    internal string GameGuid
    {
        get
        {
            return _gameGuid;
        }
    }

    /// <summary>
    /// Pending cloud data is taken first and wins over the local save, and _loadedFromCloud records
    /// which one was used. On the plain path, an ini setting can name a documents file whose text
    /// replaces the save. _lastLoadedGameJson is kept during Load so HandleErrorLog can report it,
    /// then cleared; on failure the cloud flag is reset, the error logged and the exception
    /// rethrown.
    /// </summary>
    public void LoadGame()
    {
        try
        {
            _lastLoadedGameJson = null;

            var gameSaveData = new GameSaveData();
            byte[] data = null;
            if (DataManager.IsHasCloudData())
            {
                data = DataManager.TakeCloudData();
            }
            if (data == null)
            {
                data = DataManager.GetSaveGameBytes();
                _loadedFromCloud = false;
            } else
            {
                _loadedFromCloud = true;
            }

            if (CryptSaveGame)
            {
                gameSaveData.SetCryptedBytes(data);
                gameSaveData.Encrypt();
            }
            else
            {
                var loadFromFile = XCodeIniFile.I.GetValue(XCodeIniFile.KeyLoadSave);
                if (!string.IsNullOrEmpty(loadFromFile))
                {
                    _lastLoadedGameJson = UnityApi.GetDocumentsFileText(loadFromFile);
                }
                if (string.IsNullOrEmpty(_lastLoadedGameJson))
                {
                    _lastLoadedGameJson = CreateSaveGameText(data);
                }
                gameSaveData.SetText(_lastLoadedGameJson, null);
            }
            Load(gameSaveData.JsonDict);

            _lastLoadedGameJson = null;
            Player.RefreshUserName();
            
        } catch (Exception e)
        {
            _loadedFromCloud = false;
            Utils.LogNoFrameInfoForce("LoadGame error", Utils.MessageAndStacktraceWithInners(e, string.Empty, "\n", string.Empty));
            throw;
        }
    }

    /// <summary>
    /// True also when this session's game came from the cloud, even without a local save.
    /// </summary>
    public bool ExistsSaveGame()
    {
        return DataManager.IsExistsSaveGame() || _loadedFromCloud;
    }

    public bool ExistsLocalSaveGame()
    {
        return DataManager.GetSaveGameBytes() != null;
    }

    private void RemoveSaveGame(bool addBonusAtNextStart = false)
    {
        DataManager.RemoveSaveGame(addBonusAtNextStart);
    }

    internal bool IsInLoadGame { get; private set; }

    #endregion



    #region LOAD GAME - Startup scene

    /// <summary>
    /// Reads the item id from the key suffix; a bad id, an unknown item or a count of 0 or less
    /// gives (null, 0).
    /// </summary>
    private Tuple<ServerData.Item, int> LoadCraftItem(string cKey)
    {
        int id = -1;
        if (int.TryParse(cKey.Substring(_craftListSaveGamePrefix.Length), out id))
        {
            ServerData.Item item = null;
            this.ServerData.Items.TryGetValue(id, out item);

            if (item != null)
            {
                var count = Values.Get<int>(cKey, 0);
                if (count > 0)
                {
                    return Tuple.Create(item, count);
                }
            }
        }
        return Tuple.Create((ServerData.Item)null, 0);
    }

    public void ResetSettings()
    {
        var vVal = VoiceController.I;
        const float sVol = 1f;
        SoundController.I.Volume = sVol;
        vVal.Volume = sVol;
        MusicController.I.Volume = 0.7f;
    }

    #region ICloud
    /// <summary>
    /// Tells the cloud manager the offered save was declined.
    /// </summary>
    internal void CancelLoadGameFromICloud()
    {
        if (CloudData != null)
            CloudManager.LoadCanceled(CloudData.CloudKey);
    }

    /// <summary>
    /// Accepts the offered cloud save: marks it loaded, hands it to the data manager (clearing
    /// CloudData) and reloads the start scene.
    /// </summary>
    internal void LoadGameFromICloud()
    {
        if (CloudData != null)
        {
            CloudManager.LoadLoaded(CloudData.CloudKey);
            DataManager.SaveGameCloud(Utils.TakeAndSetNull(ref CloudData));
            GotoStartMenu();
        }
    }
    #endregion

    #region MergeLoadedGameData

    /// <summary>
    /// Marks Document items as already obtained in UniqueChan from three sources: drops of dead
    /// unit groups, trash-point drops on terraformed locations, and drops of completed explorer
    /// points.
    /// </summary>
    static void CheckDroppedMaps()
    {
        foreach (var map in I.Maps)
        {
            foreach (var loc in map.Locations)
            {
                var unitGroups = loc.UnitGroups;
                foreach (var ugd in unitGroups.Where(ugd => ugd.IsDead))
                {
                    if (ugd.UnitsGroup.GroupId.Drop == null)
                        continue;

                    foreach (var be in ugd.UnitsGroup.GroupId.Drop.Items.Where(be => be.Item.Type == global::ServerData.Item.TypeE.Document))
                    {
                        HackyItemToInique(be.Item);
                    }
                }
            }
        }
        
        foreach (var map in I.Maps)
        {
            foreach (var loc in map.Locations)
            {
                if (loc.IsTerraformed)
                {
                    foreach (var be in loc.BaseData.TrashPoints.Where(tpl => tpl.TraspPoint.Drop != null).SelectMany(tpl => tpl.TraspPoint.Drop.Items).Where(be => be.Item.Type == global::ServerData.Item.TypeE.Document))
                    {
                        HackyItemToInique(be.Item);
                    }
                }
            }
        }

        foreach (var map in I.Maps)
        {
            foreach (var loc in map.Locations)
            {
                foreach (var be in loc.Explorer.GamePoints.Where(gp => gp.IsCompleted && gp.Drop != null).SelectMany(gp => gp.Drop.Items).Where(be => be.Item.Type == global::ServerData.Item.TypeE.Document))
                {
                    HackyItemToInique(be.Item);
                }
            }
        }
    }

    /// <summary>
    /// The key is a one-element tuple of the item id; only a new key changes the shared dict, which
    /// is changed in place and pushed again.
    /// </summary>
    private static void HackyItemToInique(ServerData.Item item)
    {
        var d = CommandsStreams.UniqueChan.CurrentValue;
        var t = Tuple.Create(item.Id);
        if (!d.ContainsKey(t))
        {
            d[t] = 1;
            CommandsStreams.UniqueChan.OnNext(d);
        }
    }

    #endregion

    /// <summary>
    /// Checks whether a dialog's condition already holds. Each known kind gives an answer only when
    /// its location or building is found; otherwise, and for any other kind or no condition, the
    /// result is false.
    /// </summary>
    private bool CheckConditionNow(ServerData.Dialog dialog)
    {
        var goalCond = dialog.Condition;
        if (goalCond == null)
        {
            return false;
        }

        // if we already have item somewhere
        var itemTake = goalCond as ServerData.Dialog.LootItemTake;
        if (itemTake != null)
        {
            var itemId = itemTake.Item.Id;
            foreach (var kvp in CommandsStreams.UniqueChan.CurrentValue)
            {
                if (kvp.Key.Item1 == itemId)
                {
                    return true;
                }
            }
        }

        // liveEnemies
        var liveEnemies = goalCond as ServerData.Dialog.LiveEnemiesOnLocationCount;
        if (liveEnemies != null)
        {
            var locid = liveEnemies.Location.Id;
            // Matches the location either by base id or by the id of its clean version, and
            // compares enemies left with the allowed count.
            var loc = ModelGame.I.FindLocation(x => x.BaseData.Id == locid || (x.CleanData != null && x.CleanData.Id == locid));
            if (loc != null)
            {
                return loc.LeaveCount <= liveEnemies.Count;
            }
        }
        var openZone = goalCond as ServerData.Dialog.OpenZoneOnLocation;
        if (openZone != null)
        {
            var locid = openZone.Location.Id;
            var zname = openZone.ZoneName;
            var loc = ModelGame.I.FindLocation(x => x.PersistId == locid);
            if (loc != null)
            {
                return loc.Explorer.ExpPoints.Any(expp => expp.IsOpen && expp.CoordName == zname);
            }
        }

        // Answers from the first building found with that persist id on any location.
        var buildingBuilded = goalCond as ServerData.Dialog.BuildingComplete;
        if (buildingBuilded != null)
        {
            foreach (var mmap in I.Maps)
            {
                foreach (var mloc in mmap.Locations)
                {
                    var bld = mloc.Builder.GetBuildingByPersistId(buildingBuilded.Building.Id);
                    if (bld != null)
                    {
                        return bld.IsNormal;
                    }
                }
            }
        }
        return false;
    }

    #endregion

    public ServerData.Storage ServerData
    {
        get; protected set;
    }

    /// <summary>
    /// A null storage is ignored. Every store item and its whole Upgrade chain is added to
    /// AllUniqueItemsInGame when missing, marked new. The state becomes InRestart, which keeps GoTo
    /// from publishing while RestartGame runs. Then the change is broadcast and the shop, voice and
    /// game controller are told the data is ready.
    /// </summary>
    internal void ServerDataUpdated(ServerData.Storage storage)
    {
        if (storage == null)
            return;

        ServerData = storage;


        ResetHealthTimer();


        foreach (var x in ServerData.StoreInvs)
        {
            var sItem = x.Value.Item;
            // Walks the upgrade chain: for A upgrading to B and B to C, all three are checked and
            // added.
            while (sItem != null)
            {
                var invItem = ServerData.AllUniqueItemsInGame.Find(y => y.Item.Id == sItem.Id);
                if (invItem == null)
                {
                    invItem = new ModelWarehouse.UniqueItem(sItem);
                    invItem.IsNew = true;
                    ServerData.AllUniqueItemsInGame.Add(invItem);
                }

                sItem = sItem.Upgrade;
            }
        }

        if (Goals == null) Goals = new GoalsController();
        else Goals.Reset();

        State = StateE.InRestart;
		
        if (_isUpdateServerDataRestartGame)
        {
            RestartGame(false);
        }

        CommandsStreams.Main.OnNext(new ServerDataStorageChanged(storage));
        Shop.ServerDataUpdated(storage);

        if (VoiceController.I != null)
        {
            VoiceController.I.Init();
        }
        var gc = Utils.FindObject<GameController>();
        if (gc != null)
        {
            gc.FireServerDataReady();
        } 
    }

	/// <summary>
	/// Waits three frames after the startup scene loads before signalling that server data is
	/// ready.
	/// </summary>
	void OnLevelWasLoaded(int id)
	{
        if (Application.loadedLevelName == "game_startup")
        {
            StartCoroutine(CoroutineFireServerDataReady());
        }
	}

    System.Collections.IEnumerator CoroutineFireServerDataReady()
    {
        yield return null;
        yield return null;
        yield return null;

        var gc = Utils.FindObject<GameController>();
        gc.FireServerDataReady();
    }

    #region Warehouse
    /// <summary>
    /// -1 means no item; any other id is a linear search through all known unique items.
    /// </summary>
    public ModelWarehouse.UniqueItem GetInvUniqueItem(int id)
    {
        if (id == -1)
            return null;

        var item = ServerData.AllUniqueItemsInGame.Find(x => x.Item.Id == id);
        return item;
    }

    public ModelWarehouse.UniqueItem GetInvUniqueItem(ServerData.Item item)
    {
        return GetInvUniqueItem(item.Id);
    }
    #endregion

    /// <summary>
    /// Without the startup object a download is only requested. With it, that object's data manager
    /// already holds data: the restart flag is set, the data is installed synchronously through
    /// DownloadServerDataLoaded, and the startup scene is loaded.
    /// </summary>
    internal void DownloadServerDataInStart()
    {
		var kilam = GameObject.Find("__gameModelDontAddAnythingOLD");
        if (kilam == null)
        {
            _freeze = false;
            DownloadServerData(true, false);
        }
        else
        {
            _freeze = false;
            if (GameController.I != null)
                GameController.I.FireUpdateServerData();
            IsUpdateServerData = true;
            _isUpdateServerDataRestartGame = true;
            var ka = kilam.GetComponent<KillemAll>();
            DownloadServerDataLoaded(ka._dataManager);
			var t = Time.realtimeSinceStartup;
			Utils.LogNoFrameInfoForce("DownloadServerDataInStart", GetHashCode(), t - ka._serverDataDownloadStartTime);
            Application.LoadLevel("game_startup");
        }
    }

    /// <summary>
    /// Only sets flags and fires the controller event; the restart flag decides whether
    /// ServerDataUpdated rebuilds the game.
    /// </summary>
    internal void DownloadServerData(bool restartGame, bool showLoader)
    {
        Utils.LogNoFrameInfo("DownloadServerData", restartGame, showLoader);
        if (showLoader)
        {
            if (GUIController.I != null) GUIController.I.ShowStartup(true);
        }
        if (GameController.I != null)
            GameController.I.FireUpdateServerData();

        IsUpdateServerData = true;
        _isUpdateServerDataRestartGame = restartGame;
    }

    public bool IsUpdateServerData
    {
        get; 
        private set;
    }

    private void DownloadServerDataFailed(ServerDataDownloader2 a)
    {
        IsUpdateServerData = false;
        Debug.Log("Admin data download error " + a.ErrorMsg);
    }

    /// <summary>
    /// Rebuilds the zone masks for every location and map from database bytes, then sets the base
    /// URL and installs the storage. The dictionaries are cleared first, so Add sees each id once.
    /// </summary>
    private void DownloadServerDataLoaded(DataManagerSqlite db)
    {
        try
        {
            IsUpdateServerData = false;
            LocationMasks.Clear();
            MapMasks.Clear();
            foreach (var x in db.Storage.Locations)
            {
                AddMaskData(db, x.Value.Id, LocationMasks);
            }
            foreach (var x in db.Storage.Maps)
            {
                AddMaskData(db, x.Value.Id, MapMasks);
            }
            db.Storage.InitBaseUrl(db.GetTemplateFileUrl);
            ServerDataUpdated(db.Storage);
        }
        finally
        {
        }
    }

    /// <summary>
    /// Same as the database variant, but reads the file named "map_" plus the id from a downloader.
    /// </summary>
    private void AddMaskData(ServerDataDownloader2 a, int id, Dictionary<int, List<MaskData>> dict)
    {
        var bytes = a.GetFileBinaryData("map_" + id.ToString());
        if (bytes != null && bytes.Length > 0)
        {
            var outData = new TileDataParser(bytes);
            dict.Add(id, outData.MaskDatas);
        }
    }

    private void AddMaskData(DataManagerSqlite db, int id, Dictionary<int, List<MaskData>> dict)
    {
        var bytes = db.GetMapBytes(id);
        if (bytes != null && bytes.Length > 0)
        {
            var outData = new TileDataParser(bytes);
            dict.Add(id, outData.MaskDatas);
        }
    }

    internal void StartServerFight()
    {
    }

    #region GENGINE - Standard_Unity_Functions

    internal static ModelGame I { get; private set; }

    /// <summary>
    /// InRestart silences place-change messages in GoTo; only Normal and InBattle allow saving and
    /// run the game part of Update.
    /// </summary>
    public enum StateE
    {
        StartMenu,
        Normal,
        InBattle,
        InRestart,
        None
    }

    #region DeviceGraphicQuality
    internal enum GraphicQuality
    {
        LOW = 1,
        MIDDLE = 16,
        HIGH = 256
    }

    /// <summary>
    /// Always reports MIDDLE.
    /// </summary>
    public static GraphicQuality DeviceGraphicQuality()
    {
        return GraphicQuality.MIDDLE;
    }
    #endregion

    private float _lastTime;
    private float _lastGameTime;
    private CompositeDisposable _subscriptions;
    public readonly NamedValues Values;

    /// <summary>
    /// Sets the singleton first, then creates the notification behaviors and HealthTimer that later
    /// code in Start and ServerDataUpdated expects to exist.
    /// </summary>
    private void Awake()
    {
        I = this;
        RealtimeSinceStartup = Time.realtimeSinceStartup;

        NewsInMenu = new UnityBehavior<bool>(false);
        NewsInBonus = new UnityBehavior<bool>(false);
        NewsInFAQ = new UnityBehavior<bool>(false);
        NewsInPVP = new UnityBehavior<bool>(false);
        NewsInProfile = new UnityBehavior<bool>(false);
        ShowProfileButton = new UnityBehavior<bool>(false);
        TotalDiamondBought = new UnityBehavior<int>(0);
        TotalGoldBought = new UnityBehavior<int>(0);
        VipLevel = new UnityBehavior<int>(0);

        gameObject.AddComponent<SystemLogger>();

        QualitySettings.SetQualityLevel(Utils.IndexOf(QualitySettings.names, "Beautiful"));
        QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
        MovieClipBehaviour.defaultUnityCompat42DrawMeshOverrideEnabled = false;

        _dialogs = GetComponent<DialogsController>();

        HealthTimer = Assets.Plugins.TimeEvents.Main.CreateNonInternetTimeEvent();
    }

    void OnDestroy()
    {
        IsModelGameCreated = false;

        if (Globe != null)
        {
            Globe.Dispose();
            Globe = null;
        }
        if (Ordeals != null)
        {
            Ordeals.Dispose();
            Ordeals = null;
        }
        if (TechTree != null)
        {
            TechTree.Dispose();
            TechTree = null;
        }
        if (Offers != null)
        {
            Offers.Dispose();
            Offers = null;
        }
        if (Instances != null)
        {
            Instances.Dispose();
            Instances = null;
        }
        if (QuestManager != null)
        {
            QuestManager.Dispose();
            QuestManager = null;
        }
        if (DailyBonuses != null)
        {
            DailyBonuses.Dispose();
            DailyBonuses = null;
        }
        if (Goals != null)
        {
            Goals.Dispose();
            Goals = null;
        }
        if (Client != null)
        {
            Client.Dispose();
            Client = null;
        }

        FsmResourcesCache.Clear(true);

        Utils.DisposeAndSetNull(ref _subscriptions);
        
        I = null;
    }

    /// <summary>
    /// Cleared after the first report, so HandleErrorLog sends at most one exception per run.
    /// </summary>
    static bool _sendToMrgs = true;

    public static bool showOurGames = false;

    /// <summary>
    /// For exceptions only: input is locked and the text shown and logged. The first exception is
    /// sent with a hash id made from "UNITY-", the text's hash code and, when known, the player
    /// level; the JSON of a load in progress is sent along.
    /// </summary>
    private void HandleErrorLog(string logString, string stackTrace, UnityEngine.LogType type)
    {
        if (type == LogType.Exception)
        {
            UICamera.LockInput();

            var str = logString + "\n\n" + stackTrace;
            GUIController.I.ShowMessageBoxText(str, "Close");
            Debug.LogError("EVOLUTION HandleErrorLog " + str);

            if (_sendToMrgs)
            {
                _sendToMrgs = false;
                var hash = "UNITY-" + str.GetHashCode();
                if (I != null && I.Player != null)
                {
                    hash += "-L" + I.Player.Level.CurrentValue;
                }
                UnityApi.SendExceptionToServer(str, hash);
                if (!string.IsNullOrEmpty(_lastLoadedGameJson))
                {
                    UnityApi.SendExceptionToServer(_lastLoadedGameJson, "SAVEGAME");
                }
            }
        }
    }

    /// <summary>
    /// Order matters: the subscriptions come before Allies, Warehouse and Client, and those come
    /// before DownloadServerDataInStart, because a restart from server data resets them.
    /// DontDestroyOnLoad keeps this object across the scene loads that follow.
    /// </summary>
    void Start()
    {
        IsModelGameCreated = true;
        Assets.Plugins.Profiling.Main.Settings.AddFormXCodeIniFile();

        Application.RegisterLogCallback(HandleErrorLog);

        RealtimeSinceStartup = Time.realtimeSinceStartup;

        InternetTime.StartUpdateInternetTime();
        // Reading SocialFriends forces the lazy creation of both social servers.
        Utils.DoNothing(SocialFriends);

        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationUnitBattleRequest>(OnLocationUnitBattleRequest));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationUnitBattleConfirm>(OnLocationUnitBattleConfirm));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<AskForBankPrices>(OnAskForBankPrices));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwicth));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<CloudDataIncome>(OnCloudDataIncome));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ModelTechTreeEvent>(OnTechCompleted));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<PlayerLevelChanged>(OnPlayerLevelChanged));
        _subscriptions.Add(CommandsStreams.External.Subscribe<AuthorizationStatusEvent>(OnAuthStatusEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Game.DialogFinished>(OnDialogFinished));

        Allies = new ModelAllies();
        Warehouse = new ModelWarehouse();
        Client = new GameClient();
        DontDestroyOnLoad(gameObject);
        ConsoleCommands.RegisterCommands();

        DownloadServerDataInStart();

        _lastTime = Time.time;
        _lastGameTime = Time.realtimeSinceStartup;

        #region Cloud

        UnityApi.RegisterIcloud();

        UnityApi.UnityReadyToReceiveBonusesFromMRGS();
        // A social connection already present at startup starts cloud sync at once; later
        // connections arrive through OnAuthStatusEvent.
        int cAuthStatus = UnityApi.GetSocialCurrentAuthorizationStatus("gplus");
        if (cAuthStatus == UnityApi.SOCIAL_AUTH_STATUS_CONNECTED)
        {
            CloudManager.OnCloudConnected();
        }
        #endregion
    }

    private void OnAuthStatusEvent(AuthorizationStatusEvent ev)
    {
        // Only events from the one social API checked at startup matter here.
        if (ev.Api != "gplus")
            return;

        if (ev.Status == UnityApi.SOCIAL_AUTH_STATUS_CONNECTED)
        {
            CloudManager.OnCloudConnected();
        }
    }

    private void OnTechCompleted(ModelTechTreeEvent msg)
    {
        if (msg.EventType == ModelTechTreeEvent.EventTypeE.TechCompleted)
        {
            HealthProcessTechComplete(msg.Tech);
        }
    }

    /// <summary>
    /// Starts a queued video and moves its name to _lastPlayedVideoName; since the queue field is
    /// cleared, IsVideoPlayed is true only until this point.
    /// </summary>
    void LateUpdate()
    {
        if (_battleData != null)
        {
            foreach (Fsm fsm in _battleFsms)
            {
                fsm.LateUpdate();
            }
        }

        if (_playVideoName != null)
        {
            _lastPlayedVideoName = _playVideoName;
            var playVideoName = _playVideoName;
            _playVideoName = null;
            UnityApi.PlayMovie(playVideoName);
        }
    }

    void UpdateDevelopersKeys()
    {
    }

    void UpdateTimersNow()
    {
        Assets.Plugins.TimeEvents.Main.Now = System.DateTime.Now;
    }

    /// <summary>
    /// Regeneration runs only outside battle and once server data exists.
    /// </summary>
    void UpdateHealth(float deltaTime)
    {
        if (_battleData == null && ServerData != null)
        {
            RegenHealth(deltaTime);
        }
    }
    
    void UpdateClient(float deltaTime)
    {
        if (Client != null)
        {
            Client.Update(deltaTime);
        }
    }

    void UpdateMaps(float deltaTime)
    {
        foreach (var map in _maps)
        {
            map.Update(deltaTime);
        }
    }

    void UpdateGlobe(float deltaTime)
    {
        if (Globe != null)
            Globe.Update(deltaTime);
    }

    /// <summary>
    /// Iterates a copy, so FSMs may change the list while being updated.
    /// </summary>
    void UpdateBattleData(float deltaTime)
    {
        if (_battleData != null)
        {
            _battleData.Update(deltaTime);

            var fsms = _battleFsms.ToArray();
            foreach (var fsm in fsms)
            {
                fsm.Update();
            }
        }
    }

    /// <summary>
    /// Every frame: audio fade, version gate, rate window, cloud sync and queued actions. In Normal
    /// or InBattle: gifts, the deferred lite save and the battle update. The rest runs on even
    /// frames only, and only in Normal outside the runner.
    /// </summary>
    void Update()
    {
        Fps.Update();

        if (_audioFadeActive)
        {
            // Volume eases toward the target with a 0.1 second smoothing time and snaps to it once
            // within 0.01.
            _audioFadeActive = Mathf.Abs(AudioListener.volume - _targetAudioVolume) > 0.01f;
            if (_audioFadeActive)
            {
                AudioListener.volume = Mathf.SmoothDamp(AudioListener.volume, _targetAudioVolume, ref _audioSpeed, 0.1f);
            }
            else
            {
                AudioListener.volume = _targetAudioVolume;
            }
        }

        // While the build is older than the server minimum, the update box is shown again whenever
        // no modal is visible.
        if (BuildVersion < I.ServerData.Settings.MinExeVersion && !GUIController.I.IsModalVisible)
        {
            string url = I.ServerData.Settings.AndroidRateUrl;
            GUIController.I.ShowMessageBox("NeedAppUpdate", "UpdateApp", () => {
                Application.OpenURL(url);
            });
            
        }

        RealtimeSinceStartup = Time.realtimeSinceStartup;

        // While the rate window is pending and the location screen is open, this frame does
        // nothing else.
        if (UnityApi.ShowRateItWindowCalled)
        {
            //если мы на локации
            if (GUIController.I != null && GUIController.I.CurrentGUI == GUIType.Location)
            {
                UnityApi.ShowRateItWindow();
                return;
            }
        }

        if (IsCanShowCloudSyncWindow() && CloudManager != null && _battleData == null)
        {
            CloudManager.Update();
        }

        ProcessAddedActions();

        if (State == StateE.InBattle || State == StateE.Normal)
        {
            Facebook.Gifts.Update();

            // The lite save fires only outside battle and the runner, with no dialog open, once
            // the 29.99 second window has passed.
            if (_liteSaveGameNeed 
                && BattleData == null  //not in battle
                && !IsInRunner
                && Time.realtimeSinceStartup - _liteSaveGameStartTime >= _maxSecondsBeforeLightSave
                && !GUIController.I.IsDialogVisible
            )
            {
                _liteSaveGameNeed = false;
                SaveGame(false);
            }

            var deltaTime = Time.deltaTime;
            UpdateBattleData(deltaTime);

            GameDT = Time.realtimeSinceStartup - _lastGameTime;
            _lastGameTime = Time.realtimeSinceStartup;

            // Skipping odd frames halves the cost of the model updates; deltaTime is measured from
            // the last update that ran, so it covers both frames.
            if (Time.frameCount % 2 == 1)
                return;

            deltaTime = Time.time - _lastTime;
            _lastTime = Time.time;

            // Everything after this can be skipped in battle mode.
            if (State != StateE.Normal)
                return;
            if (IsInRunner)
                return;

            if (this.State == StateE.Normal)
            {
                MrgsBonusManager.Update();
            }

            // Internet time is published about once per accumulated second: (true, now) for a
            // valid date and (false, now) otherwise.
            _internetTimeUpdateAccum += deltaTime;
            if (_internetTimeUpdateAccum >= _internetTimeAccumMax)
            {
                _internetTimeUpdateAccum = 0.0f;
                var now = InternetTime.Now;
                if (InternetTime.IsValidDate && now != DateTime.MinValue)
                {
                    CommandsStreams.InternetTime.OnNext(System.Tuple.Create(true, now));
                }
                else
                {
                    CommandsStreams.InternetTime.OnNext(System.Tuple.Create(false, now));
                }
            }

            UpdateTimersNow();
            UpdateClient(deltaTime);
            UpdateGlobe(deltaTime);
            if (QuestManager != null)
                QuestManager.Update(deltaTime);
            if (Offers != null)
                Offers.Update(deltaTime);
            if (Instances != null)
                Instances.Update(deltaTime);
            if (_socialFriends != null && _gameGuid != null)
                _socialFriends.Update();

            UpdateHealth(deltaTime);
            UpdateMaps(deltaTime);
        }
    }

    private const float _internetTimeAccumMax = 1f;
    internal readonly IInternetTimeManager InternetTime;
    private float _internetTimeUpdateAccum;

    #region Add / Restore Health

    /// <summary>
    /// On a location in Normal state it kills every group there, optionally sparing bosses, with
    /// the RestoreFromSaveGame reason and posts for each kill. In battle it clears the opponent
    /// queue and issues an ability command for one server item.
    /// </summary>
    internal void KillemAll(bool killBoss = true)
    {
        if (CurrentLocation != null && State == StateE.Normal)
        {
            var killedUnits = new List<ModelLocation.UnitGroupData>();
            var list = new List<ModelLocation.UnitGroupData>(CurrentLocation.UnitGroups);
            if (!killBoss)
            {
                list.RemoveAll(x => x.UnitsGroup.IsBoss);
            }
            CurrentLocation.UnitsKilled(list, ModelLocation.UnitGroupData.DieReasonE.RestoreFromSaveGame, true, killedUnits);
            foreach (var l in killedUnits)
            {
                l.CheckFacebookPostToWallAfterDeath();
            }

            GUIController.I.ShowMessageBoxText("All Bots were killed", "Close", () =>
            {
                I.Dialogs.CheckAllDialogs();
            });
        }

        if (State == StateE.InBattle)
        {
            BattleData.OpponentQueue.Clear();
            CommandsStreams.Main.OnNext(new GUIAbilityCommand(ServerData.Items.FirstOrDefault(x => x.Value.Id == 70).Value));
        }
    }
    #endregion

    private void OnAskForBankPrices(AskForBankPrices obj)
    {
        DoBankPricesAnswerSuccess();
    }

    /// <summary>
    /// Both outcomes of the product-info request are turned into an answer on the main stream.
    /// </summary>
    private void DoBankPricesAnswerSuccess()
    {
        PurchasesManager.GetProductsInfo(() =>
        {
            CommandsStreams.Main.OnNext(new BankPricesAnswerSuccess());
        }, () =>
        {
            CommandsStreams.Main.OnNext(new BankPricesAnswerFail());
        });
    }

    #region State/Freeze
    private StateE _state;

    /// <summary>
    /// A real change is published; leaving InBattle also restarts the lite-save window so the
    /// autosave waits a full period after a battle.
    /// </summary>
    internal StateE State
    {
        get
        {
            return _state;
        }

        set
        {
            if (_state != value)
            {
                var old = _state;
                _state = value;
                if (old == StateE.InBattle)
                {
                    _liteSaveGameStartTime = Time.realtimeSinceStartup;
                }
                CommandsStreams.Main.OnNext(new ModelGameStateChanged(old, value));
            }
        }
    }
    #endregion

    /// <summary>
    /// Shows the startup GUI and loads the "killemall" scene, which leads back into server-data
    /// loading.
    /// </summary>
    internal void GotoStartMenu()
    {
        if (GUIController.I != null)
            GUIController.I.ShowStartup(true);
        UnityEngine.Application.LoadLevel("killemall");
    }
    #endregion

    #region Gameplay

    public int PlayerPosX;
    public int PlayerPosY;
    public bool IsAllyRankUp;
    public int FightsCount;
    public int BuildSquadInWork;
    public bool IsItemCrafted;

    /// <summary>
    /// Deletes the save (optionally granting a bonus at next start), clears the guid, disconnects
    /// from the auth server and returns to the start scene.
    /// </summary>
    public void GameClear(bool addBonusAtNextStart)
    {
        TutorialsController.I.LearnFigthCount = 0;
        _liteSaveGameNeed = false;
        RemoveSaveGame(addBonusAtNextStart);
        _playerActionsLog.OnGameClear();
        _gameGuid = null;
        AuthServer.Disconnect();
        GotoStartMenu();
    }

    /// <summary>
    /// True when the startup-bonus key is already set, or when the meeting location exists and is
    /// terraformed, in which case the key is set first.
    /// </summary>
    internal bool RestartGameClicked()
    {
        if (DataManager.IsGiveBonusAtStartupGameKey())
            return true;

        ModelLocation meeting = null;

        //ищем локацию с метом
        if (ServerData.Settings.MeetingLocation != null)
        {
            meeting = FindLocation(x => x.CompareId(ServerData.Settings.MeetingLocation.Id));
        }

        //если ее нашли и она "положила" базу - то там содержаться конкурсные подарки
        if (meeting != null && meeting.IsTerraformed)
        {
            DataManager.SetGiveBonusAtStartupGameKey();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Clears the pending lite save, guid and owner id, disconnects and returns to the start scene
    /// without deleting the save.
    /// </summary>
    public void ResetUser()
    {
        _liteSaveGameNeed = false;
        _gameGuid = null;
        _ownerId = string.Empty;
        AuthServer.Disconnect();
        GotoStartMenu();
    }
    /// <summary>
    /// Builds a fresh game from ServerData: sub-models are created or reset, Values cleared,
    /// equipment and bag items put into the warehouse and quests recreated. When called from
    /// ServerDataUpdated the state is InRestart, so SetStartGameLocation moves without publishing.
    /// With real, store timers are finished, achievements reset and a lite save armed.
    /// </summary>
    internal void RestartGame(bool real)
    {
        UnityEngine.Debug.LogWarning("****RESTARTGAME" + real);
        AdVideoQuest = null;
        UnityApi.ShowRateItWindowCalled = false;

        Facebook.GameRestarted();
        PromoCodes.GameRestarted();

        _liteSaveGameNeed = false;

        IsAllyRankUp = false;
        PreviousLocation = null;

        ClearRunnerData();

        if (Instances == null)
            Instances = new ModelInstances();
        else
            Instances.Reset();

        CreateMaps();

        // Only the first entry in ServerData.Players is used; the loop breaks after it.
        foreach (var x in ServerData.Players)
        {
            if (Player == null)
            {
                Player = new ModelUnit(x.Value, false, false, UnitInGroup.TypeE.Ordinary, false);
                Player.RestartGame(x.Value);
            }
            else
            {
                Player.RestartGame(x.Value);
            }
            break;
        }

        if (Globe == null)
        {
            ServerData.Map tempMap = null;
            // Picks the map with Order 0; when none has it, tempMap is the last map iterated.
            foreach (var x in ServerData.Maps)
            {
                tempMap = x.Value;
                if (x.Value.Order == 0)
                    break;
            }
            Globe = new ModelGlobe(tempMap);
        }
        else
        {
            Globe.Restart();
        }

        if (GameStory == null) GameStory = new GameStory();
        else GameStory.Reset();

        if (Ordeals == null) Ordeals = new ModelOrdeals();
        else Ordeals.Reset();

        if (TechTree == null) TechTree = new ModelTechTree();
        else TechTree.Restart();

        if (Offers == null) Offers = new ModelOffers();
        else Offers.Reset();

        if (Baffs == null) Baffs = new ModelBaffs();
        else Baffs.Reset();

        if (SocialFriends != null)
            SocialFriends.Restart();

        _gotoLazy = null;
        Values.Clear();

        ResetHealthTimer();

        BankDiscounts.Reset();
        FactoryDiscounts.Reset();

        Client.Reset();


        Warehouse.RestartGame(this);


        ShowProfileButton.OnNext(false);
        AnomalyTotalCount = 0;
        if (Goals == null) Goals = new GoalsController();
        else Goals.Reset();

        if (QuestManager == null) QuestManager = new QuestManager();
        else QuestManager.Restart();

        if (DailyBonuses == null) DailyBonuses = new ModelDailyBonuses();
        else DailyBonuses.Restart();

        NewsInPVP.OnNext(false);
        NewsInProfile.OnNext(false);

        // Worn items are added as unique items marked as put on and not new.
        AddPlayerItemToWarehouse(Player.Weapon);
        AddPlayerItemToWarehouse(Player.BodyArmor);
        AddPlayerItemToWarehouse(Player.HeadArmor);

        // Countable bag items are skipped here; the rest become unique warehouse items.
        foreach (var bi in Player.BagItems)
        {
            if (Warehouse.IsCountable(bi.Item) == false)
            {
                Warehouse.AddUniqueItems(bi.Item, bi.Count);
            }
        }

        Allies.RestartGame();
        

        CraftList.Clear();
        IsItemCrafted = false;

        foreach (var quest in Quests)
        {
            quest.Destroy();
        }
        Quests.Clear();
        foreach (var x in ServerData.Quests.Values)
        {
            var quest = ModelQuest.CreateQuest(x);
            if (quest != null)
                Quests.Add(quest);
        }

        ResetHealthTimer();
        FightsCount = 0;
        SetStartGameLocation(false);
        if (Dialogs != null) Dialogs.Restart();
        if (TutorialsController.I != null) TutorialsController.I.LoadStates(new HashSet<string>());

        BuildSquadInWork = 0;
        BuildSquadCount = 1;


        if (LocationLeftTopPanelController.I != null)
        {
            LocationLeftTopPanelController.I.Restart();
        }

        if (real)
        {
            foreach (var x in ServerData.StoreGoods.Values)
            {
                if (x.Timer != null)
                    x.Timer.ForceDone();
            }

            UnityApi.GetNotificationList();
            UnityApi.ResetAllAchievements();

            SaveGame(true, GameSaveContextE.Default);
        }
    }
    #endregion

    #region Timer

    /// <summary>
    /// cost = ceil(seconds * PriceSearchHour / 3600), at least 1 and capped by MaxTimePrice when
    /// that is positive. At 60 per hour, 90 seconds gives ceil(1.5) = 2.
    /// </summary>
    public int GetTimeCost(int seconds)
    {
        var f = this.ServerData.Settings.PriceSearchHour / 3600f;
        var f2 = seconds * f;
        if (f2 < 1)
            f2 = 1;
        var res = Mathf.CeilToInt(f2);

        var maxtp = ServerData.Settings.MaxTimePrice;
        if (maxtp > 0 && res > maxtp)
        {
            res = maxtp;
        }

        return res;
    }

    /// <summary>
    /// Time markers cost one per started minute, capped like diamonds: 2.5 minutes needs 3. With
    /// enough markers they are the price; otherwise diamonds from GetTimeCost over the remaining
    /// seconds.
    /// </summary>
    public Tuple<ServerData.Item, int> GetTimeCostInTimeOrDiamonds(TimeSpan timeLeft)
    {
        var w = I.Warehouse;
        var diamonds = Mathf.CeilToInt((float)timeLeft.TotalMinutes);
        if (ServerData.Settings.MaxTimePrice > 0)
        {
            diamonds = Mathf.Min(ServerData.Settings.MaxTimePrice, diamonds);
        }
        var timeInDaysCnt = w.GetCountableCountByType(global::ServerData.Item.TypeE.MarkerForDaysPrize);

        if (timeInDaysCnt >= diamonds)
            return Tuple.Create(w.GetCountableByType(global::ServerData.Item.TypeE.MarkerForDaysPrize).Item, diamonds);

        var diamondsDef = I.GetTimeCost(Mathf.CeilToInt((float)timeLeft.TotalSeconds));

        return Tuple.Create(w.GetCountableByType(global::ServerData.Item.TypeE.Diamond).Item, diamondsDef);
    }

    public string GetTimeCostInTimeOrDiamondsText(TimeSpan timeLeft)
    {
        var tuple = GetTimeCostInTimeOrDiamonds(timeLeft);
        // A clock icon for a marker price and the diamond symbol otherwise, followed by the count.
        return string.Empty + (tuple.Item1.Type == global::ServerData.Item.TypeE.MarkerForDaysPrize ? Constants.IconClock : Constants.DiamondSymbol) + tuple.Item2;
    }
    #endregion

    /// <summary>
    /// Adds the icon for the four known currencies only; other item types get no icon before the
    /// count.
    /// </summary>
    public string GetPhraseAndPriceText(string phrase, ServerData.Item item, int count, string textAfterPhrase = " ", string textBeforePriceCount = " ")
    {
        var res = ServerData.GetPhrase(phrase) + textAfterPhrase;
        switch (item.Type)
        {
            case global::ServerData.Item.TypeE.Steklovit:
                res += Constants.IconCrystall;
                break;

            case global::ServerData.Item.TypeE.Diamond:
                res += Constants.IconDiamond;
                break;

            case global::ServerData.Item.TypeE.MarkerForDaysPrize:
                res += Constants.IconClock;
                break;

            case global::ServerData.Item.TypeE.Gold:
                res += Constants.GoldSymbol;
                break;
        }
        return res + textBeforePriceCount + count;
    }

    public string GetPhraseAndPriceText(string phrase, Tuple<ServerData.Item, int> price, string textAfterPhrase = " ", string textBeforePriceCount = " ")
    {
        return GetPhraseAndPriceText(phrase, price.Item1, price.Item2, textAfterPhrase, textBeforePriceCount);
    }

    /// <summary>
    /// Resets the metrics counter and starts the new game at full health.
    /// </summary>
    internal void NewGameStartClicked()
    {
        UnityApi._metricsCounter = 0;
        RecalculateMaxHealth();
        ResetHealthTimer();
    }

    /// <summary>
    /// Saves through DoSaveGameImpl, which skips IsCanSaveGame, then runs the post-to-wall checks
    /// for groups and allies.
    /// </summary>
    internal void ContinueGameFromMainMenu()
    {
        MusicController.I.PlayGameplayTrack(false);

        Facebook.CheckNewItemsPostToWall();
        DoSaveGameImpl(GameSaveContextE.ContinueGameFromMainMenu);

        foreach (var map in I.Maps)
        {
            foreach (var location in map.Locations)
            {
                foreach (var l in location.UnitGroups)
                {
                    l.CheckFacebookPostToWallAfterDeath();
                }
            }
        }

        Allies.CheckFacebookPostToWall();
    }

    public ModelUnit Player { get; private set; }

    internal ModelAllies Allies { get; private set; }

    #region Barracks
    /// <summary>
    /// The price is only queried first; it is taken once the unit was really added, so a refused
    /// add costs nothing.
    /// </summary>
    internal void BuyUnit(ModelBuildingBarracks.BarracksUnit barrackUnit, object extData = null)
    {
        var button = extData as GameObject;
        var transaction = Warehouse.QueryTakeResources(barrackUnit.Unit.Unit.Price, "BuyUnit", button == null ? null : button.transform);
        if (!transaction.IsCanBeDone)
            return;
        var unit = Allies.AddUnitToMyUnits(barrackUnit.Unit.Unit);
        if (unit == null)
            return;
        transaction.Take();
        CommandsStreams.Main.OnNext(new AllyListChangeCommand(unit, AllyListChangeCommand.ChangeReasonE.Buyed, extData));
    }
    #endregion


    public int MaxBuildSquadCount
    {
        get
        {
            return ServerData.Settings.MaxBuildSquadCount;
        }
    }

    private int _buildSquadCount;

    /// <summary>
    /// Values above the server maximum are ignored and leave the count unchanged.
    /// </summary>
    public int BuildSquadCount
    {
        get { return _buildSquadCount; }
        set {
            if (value <= MaxBuildSquadCount)
                _buildSquadCount = value;
        }
    }

    /// <summary>
    /// Price index is the current count minus one: with 1 squad the price is
    /// SecondBuildGroupPrice[0]. Success raises the count and publishes the purchase.
    /// </summary>
    internal bool BuyBuildSquad()
    {
        if (BuildSquadCount < MaxBuildSquadCount)
        {
            var p = I.ServerData.Settings.SecondBuildGroupPrice[BuildSquadCount - 1];
            var r = Warehouse.QueryTakeResources(p.Item.Type, p.Count, string.Empty);
            if (r.IsCanBeDone)
            {
                r.Take();
                BuildSquadCount++;
                CommandsStreams.Main.OnNext(new BuyedBuildSquad(BuildSquadCount, r.OriginalTakeTupleArray));
                return true;
            }
        }
        return false;
    }

    #region LOCATION EVENT HANDLERS

    internal readonly Dictionary<int, List<MaskData>> LocationMasks;
    internal readonly Dictionary<int, List<MaskData>> MapMasks;

    /// <summary>
    /// Returns a new empty list when no masks are known, never null.
    /// </summary>
    internal List<MaskData> GetLocationZonesMasks(int locationId)
    {
        List<MaskData> list = null;
        LocationMasks.TryGetValue(locationId, out list);
        return list == null ? new List<MaskData>() : list;
    }

    /// <summary>
    /// Поступил запрос на начало боя с отрядом из-за клика игрока по модели на локации
    /// </summary>
    void OnLocationUnitBattleRequest(LocationUnitBattleRequest msg)
    {
        CurrentMap.UnitsGroupOnLocationClicked(msg);
    }

    /// <summary>
    /// Игрок подтвердил шо он ПРАВДА хочет в битву с отрядом ботов
    /// </summary>
    void OnLocationUnitBattleConfirm(LocationUnitBattleConfirm msg)
    {
        CurrentMap.BattleConfirmed(msg);
    }

    #endregion

    #region Maps
    /// <summary>
    /// reset - пересоздается полностью модель игры
    /// </summary>
    public void SetStartGameLocation(bool reset)
    {
        if (reset)
        {
            PreviousLocation = null;
            CurrentLocation = null;
            CurrentMap = null;
        }

        if (LocationMapController.I && LocationMapController.I.ZoomClient)
        {
            LocationMapController.I.ZoomClient.Reset();
        }

        var startLocationId = ServerData.Settings.StartLocation.Id;
        var tempMap = Utils.FirstOrDefaultValue(ServerData.Maps, x => (Utils.Find(x.Locations, y => y.Location.Id == startLocationId) != null));
        if (tempMap == null)
        {
            tempMap = _maps[0].Data;
        }

        var map = _maps.Find(x => x.Id == tempMap.Id);
        GoTo(map.GetLocation(startLocationId));
    }

    /// <summary>
    /// Searches maps in order and returns the first match, or null.
    /// </summary>
    internal ModelLocation GetLocation(int locationId)
    {
        foreach (var x in _maps)
        {
            var r = x.GetLocation(locationId);
            if (r != null)
                return r;
        }
        return null;
    }

    internal ModelLocation FindLocation(FuncD<ModelLocation, bool> predicate)
    {
        foreach (var map in _maps)
        {
            foreach (var loc in map.Locations)
            {
                if (predicate(loc))
                {
                    return loc;
                }
            }
        }
        return null;
    }

    internal ModelWarehouse.UniqueItem GetActiveFlag()
    {
        // The active flag is the first flag item that is put on.
        return Warehouse.Bag.FirstOrDefault(ui => ui.Item.Type == global::ServerData.Item.TypeE.Flag && ui.IsPuton);
    }

    internal ServerData.Item GetActiveFlagItem()
    {
        var flags = Warehouse.Bag.FirstOrDefault(ui => ui.Item.Type == global::ServerData.Item.TypeE.Flag && ui.IsPuton);
        return flags == null ? null : flags.Item;
    }

    internal int GetActiveFlagId(int ifNo = -1)
    {
        var f = GetActiveFlag();
        return f == null ? ifNo : f.Item.Id;
    }
    #endregion

    #region Players
    public ModelWarehouse Warehouse { get; private set; }

    /// <summary>
    /// Null slots are skipped.
    /// </summary>
    private void AddPlayerItemToWarehouse(ServerData.Item item)
    {
        if (item == null)
            return;

        var uniqueItem = Warehouse.AddUniqueItem(item);
        uniqueItem.IsPuton = true;
        uniqueItem.IsNew = false;
    }

    #endregion

    #region MAPS

    private List<ModelMap> _maps;

    /// <summary>
    /// Old maps are destroyed before new ones are built from every server map.
    /// </summary>
    void CreateMaps()
    {
        foreach (var map in _maps)
            map.Destroy();

        _maps.Clear();

        foreach (var x in ServerData.Maps)
        {
            var modelMap = new ModelMap(x.Value);
            _maps.Add(modelMap);
        }
    }

    public ModelMap GetMapById(int id)
    {
        return _maps.Find(item => item.Id == id);
    }

    public int GetMapCount()
    {
        return _maps.Count;
    }

    /// <summary>
    /// -1 when there is no current map or it is not in the list.
    /// </summary>
    public int CurrentMapIndex
    {
        get
        {
            return _maps.IndexOf(CurrentMap);
        }
    }

    public List<ModelMap> Maps
    {
        get { return _maps; }
    }


    /// <summary>
    /// Возвращает локацию из Maps, если не найдено - null
    /// </summary>
    public ModelLocation GetModelLocationById(int id)
    {
        return GetModelLocation(x => x.PersistId == id);
    }

    public ModelLocation GetModelLocation(FuncD<ModelLocation, bool> cond)
    {
        foreach (var m in Maps)
        {
            foreach (var l in m.Locations)
            {
                if (cond(l))
                {
                    return l;
                }
            }
        }
        return null;
    }

    #endregion

    /// <summary>
    /// Entering the runner win or lose screen publishes the result for the current runner quest.
    /// </summary>
    private void OnGUIAfterSwitch(GUIAfterSwitch obj)
    {
        if (obj.Next == GUIType.RunnerWin)
        {
            CommandsStreams.Main.OnNext(new RunnerResult(RunnerQuest, true));
        }
        if (obj.Next == GUIType.RunnerLose)
        {
            CommandsStreams.Main.OnNext(new RunnerResult(RunnerQuest, false));
        }
    }

    private void OnGUISwicth(GUISwitch ev)
    {

        if (ev.Next == GUIType.MainMap)
        {
            I.Dialogs.CheckDialogsLocationUnlockCondition((int)Player.Level.CurrentValue, false);
        }

        if (ev.Next == GUIType.MainMenu)
        {
            UnityApi.CompleteAdManLazyInit();
        }
    }

    #region Buildings
    /// <summary>
    /// Returns the first match in map and location order; onlyConstructed is passed through to each
    /// location's builder.
    /// </summary>
    public ModelBuilding GetBuilding(BuildingType type, bool onlyConstructed = true)
    {
        foreach (var map in I.Maps)
        {
            foreach (var loc in map.Locations)
            {
                var res = loc.Builder.GetBuilding(type, onlyConstructed);
                if (res != null)
                {
                    return res;
                }
            }
        }
        return null;
    }

    public ModelBuildingBase GetMainBase(bool onlyConstructed = true)
    {
        return GetBuilding(BuildingType.Main, onlyConstructed) as ModelBuildingBase;
    }

    public ModelBuildingZrk GetZrk(bool onlyConstructed = true)
    {
        return GetBuilding(BuildingType.Zrk, onlyConstructed) as ModelBuildingZrk;
    }

    public ModelBuildingSupply GetSupply(bool onlyConstructed = true)
    {
        return GetBuilding(BuildingType.Supply, onlyConstructed) as ModelBuildingSupply;
    }

    public ModelBuildingRadar GetRadar(bool onlyConstructed = true)
    {
        return GetBuilding(BuildingType.Radar, onlyConstructed) as ModelBuildingRadar;
    }

    /// <summary>Получить турели. Радар для доступа к турелям НЕ НУЖЕН!</summary>
    public List<ModelBuildingTurel> GetTurrets(bool onlyConstructed = true)
    {
        // A turret counts as constructed when it has a current level; without that filter every
        // turret is returned.
        var res = new List<ModelBuildingTurel>();
        foreach (var map in I.Maps)
            foreach (var loc in map.Locations)
                foreach (var bld in loc.Builder.Buildings)
                {
                    if (bld.BuildingType == BuildingType.Turel)
                    {
                        if (!onlyConstructed || bld.CurrentLevel != null)
                        {
                            res.Add(bld as ModelBuildingTurel);
                        }
                    }
                }
        return res;
    }

    public ModelBuildingAirport Airoport
    {
        get
        {
            return GetBuilding(BuildingType.Airport) as ModelBuildingAirport;
        }
    }
    #endregion

    #region Video
    private string _playVideoName = null;
    private ActionD _callAfterVideo = null;
    private float _timeScale = 0;
    private float _savedAudioVolume = 1;
    private bool _audioFadeActive = false;
    private float _targetAudioVolume = 0;
    private float _audioSpeed = 0;

    /// <summary>
    /// True only between PlayVideo and the next LateUpdate, which starts the movie and clears the
    /// queued name.
    /// </summary>
    public bool IsVideoPlayed { get { return !string.IsNullOrEmpty(_playVideoName); } }

    /// <summary>
    /// Disables UI input, fades the listener volume toward 0 and queues the video for LateUpdate;
    /// the callback runs in ResumeUnityAfterVideo.
    /// </summary>
    public void PlayVideo(string name, ActionD callAfter = null)
    {
        Utils.Log("****PLAYVIDEO", name);
        _callAfterVideo = callAfter;
        UICamera.disableInput = true;
        _savedAudioVolume = AudioListener.volume;
        _targetAudioVolume = 0.0f;
        _audioFadeActive = true;
        _playVideoName = name;
    }
    
    /// <summary>
    /// The flag is stored in Values, so the video plays once per saved game.
    /// </summary>
    public void PlayVideoOnce(string name)
    {
        var playOnce = _playVideoOnceVarName + name;
        var value = Values.Get(playOnce, false);
        if (!value)
        {
            Values.Set(playOnce, true);
            PlayVideo(name);
        }
    }

    /// <summary>
    /// Re-enables input, fades back to the saved volume, runs the callback once and reports the
    /// finished video by the name LateUpdate recorded.
    /// </summary>
    public void ResumeUnityAfterVideo()
    {
        _playVideoName = null;
        UICamera.disableInput = false;
        _targetAudioVolume = _savedAudioVolume;
        _savedAudioVolume = 0.0f;
        _audioFadeActive = true;

        var ca = Utils.TakeAndSetNull(ref _callAfterVideo);
        if (ca != null)
            ca();

        if (_lastPlayedVideoName != null)
        {
            CommandsStreams.Main.OnNext(new VideoPlayFinished(Utils.TakeAndSetNull(ref _lastPlayedVideoName)));
        }
    }
    #endregion

    #region Notification Properties
    public UnityBehavior<bool> NewsInMenu { get; set; }
    public UnityBehavior<bool> NewsInPVP { get; set; }

    public UnityBehavior<bool> NewsInProfile { get; set; }
    public UnityBehavior<bool> ShowProfileButton { get; set; }
    public UnityBehavior<bool> NewsInFAQ {get; set;}
    public UnityBehavior<bool> NewsInBonus {get; set;}

    internal UnityBehavior<int> VipLevel;
    internal UnityBehavior<int> TotalDiamondBought;
    internal UnityBehavior<int> TotalGoldBought;

	/// <summary>
	/// Turns on the profile button and its news marker; an item chooses the tab when none is given
	/// and becomes the inventory scroll target.
	/// </summary>
	public void SetProfileNews(ModelWarehouse.UniqueItem item = null, ProfileTab tabType = ProfileTab.None)
	{
		ShowProfileButton.OnNext(true);
		NewsInProfile.OnNext(true);
        if (item != null)
        {
            if (tabType == ProfileTab.None)
            {
                tabType = ProfileController2.ItemToProfileTab(item.Item);
            }
            InventoryController2.ScrollTarget = item;
        }
        if (tabType != ProfileTab.None)
        {
            ((UnityBehavior<ProfileTab>)ProfileController2.CurrentTab).OnNext(tabType);
        }
	}
    #endregion

    #region Other Stuff
    public ServerData.Item.TypeE TopPanelSelectedResource;
    internal readonly FacebookAspect Facebook;
    internal readonly PromoCodesManager PromoCodes;
    internal UnityBehavior<bool> SupportHasNewMessages;
    internal AdManManager AdManManager;

    /// <summary>
    /// Every assignment, including the one during load, rechecks anomaly-count dialogs.
    /// </summary>
    public int AnomalyTotalCount
    {
        get { return _anomalyTotalCount; }
        set
        {
            _anomalyTotalCount = value;
            if (Dialogs != null)
            {
                Dialogs.CheckDialogsAnomalyCount();
            }
        }
    }

    private int _anomalyTotalCount = 0;

    private FriendsWinsServer _friendsWinsServer;
    private SocialFriendsManager _socialFriends;
    
    /// <summary>
    /// Creates whichever of the two social servers is missing; both getters call it lazily.
    /// </summary>
    private void InitSocialServers()
    {
        if (_friendsWinsServer == null)
            _friendsWinsServer = new FriendsWinsServer();
        if (_socialFriends == null)
            _socialFriends = new SocialFriendsManager();

    }
    
    internal FriendsWinsServer AuthServer
    {
        get
        {
            if (_friendsWinsServer == null)
                InitSocialServers();
            return _friendsWinsServer;
        }
    }

    internal SocialFriendsManager SocialFriends
    {
        get
        {
            if (_socialFriends == null)
                InitSocialServers();
            return _socialFriends;
        }
    }

    public float RealtimeSinceStartup { get; private set; }
    public float GameDT { get; private set; }
    #endregion

    #region Actions
    private List<ActionD> _addedActions;

    /// <summary>
    /// Thread-safe queue for work that must run on the main thread; ProcessAddedActions runs it
    /// from Update.
    /// </summary>
    public void AddAction(ActionD action)
    {
        lock (_addedActions)
        {
            _addedActions.Add(action);
        }
    }

    /// <summary>
    /// The count is read without the lock as a quick check; the list is copied and cleared under
    /// the lock, so actions queued while these run wait for the next frame.
    /// </summary>
    void ProcessAddedActions()
    {
        if (_addedActions.Count > 0)
        {
            List<ActionD> copy = null;
            lock (_addedActions)
            {
                copy = new List<ActionD>(_addedActions);
                _addedActions.Clear();
            }
            foreach (var x in copy)
            {
                x();
            }
        }
    }

    #endregion

    #region Cloud


    public GameSaveData CloudData = null;
    internal DateTime CreatedDate;

    /// <summary>
    /// A non-forced cloud save is ignored when its level is not above the player's and it is not
    /// newer than CreatedDate; otherwise it is kept and the cloud window opened. Level 7 against
    /// player level 7 with an older date is dropped, while a newer date is shown.
    /// </summary>
    void OnCloudDataIncome(CloudDataIncome msg)
    {
        if (Player != null)
        {
            if (!msg.bForce && msg.Data.Level <= (int)Player.Level.CurrentValue)
            {
                if (msg.Data.CreateDate <= CreatedDate)
                    return;
            }
        }


        CloudData = msg.Data;
        GUIController.I.Push(GUIType.iCloudWindow);
    }


    /// <summary>
    /// Allowed only with no dialog or modal open, and either on the main menu in StartMenu state or
    /// on the map or location screen in Normal state.
    /// </summary>
    public static bool IsCanShowCloudSyncWindow()
    {
        var t = ModelGame.I;
        var gc = GUIController.I;
        if (gc != null)
        {
            if (gc.IsDialogVisible || gc.IsModalVisible)
                return false;
        }

        if (gc != null && t != null)
        {
            var ng = gc.CurrentGUI;
            if (t.State == ModelGame.StateE.StartMenu && ng == GUIType.MainMenu)
            {
                return true;
            }
            if (t.State == ModelGame.StateE.Normal)
            {
                if (ng == GUIType.MainMap || ng == GUIType.Location)
                {
                    return true;
                }
            }
        }
        return false;
    }

    #endregion

    #region Dialogs

    private void OnDialogFinished(DialogFinished msg)
    {
    }
    #endregion


    #region PlayVideoFinished

    string _lastPlayedVideoName = null;

    #endregion

    #region Player Level

    void OnPlayerLevelChanged(PlayerLevelChanged msg)
    {
        // FAQ news is raised exactly when the new level equals ShowFaqLevel.
        if (msg.NewLevel == ServerData.Settings.ShowFaqLevel)
        {
            NewsInFAQ.OnNext(true);
        }
    }

    #endregion

    #region Cheater calc
    const string VALUE_KEY_CHEATER = "IsCheater";

    /// <summary>
    /// Stored in Values, so the flag is saved with the game.
    /// </summary>
    internal bool IsCheater
    {
        get
        {
            return Values.Get<bool>(VALUE_KEY_CHEATER, false);
        }
        set
        {
            Values.Set<bool>(VALUE_KEY_CHEATER, value);
        }
    }

    private const string VALUE_ScreenRecordingEnabled = "screenRecordingEnabled";

    /// <summary>
    /// Reads true only when the platform supports screen recording and the saved setting is on.
    /// </summary>
    public bool IsScreenRecordingEnabled
    {
        get
        {
            return UnityApi.IsScreenRecordingAvailable && Values.Get<bool>(VALUE_ScreenRecordingEnabled, false);
        }
        set
        {
            Values.Set<bool>(VALUE_ScreenRecordingEnabled, value);
            Utils.LogWarning("SSSSSS", value, Values.Get<bool>(VALUE_ScreenRecordingEnabled, false));
        }
    }
    #endregion

    #region Daily Bonuses
    internal ModelDailyBonuses DailyBonuses
    {
        get;
        private set;
    }
    #endregion

    #region Video Ad
    public AssaultQuest AdVideoQuest;
    private float _videoAdSoundVolumeBackup;

    /// <summary>
    /// Pauses music and remembers the sound volume; UnmuteSoundAndMusic restores both.
    /// </summary>
    public void MuteSoundAndMusic()
    {
        MusicController.I.Pause = true;
        _videoAdSoundVolumeBackup = SoundController.I.Volume;
    }

    void UnmuteSoundAndMusic()
    {
        MusicController.I.Pause = false;
        SoundController.I.Volume = _videoAdSoundVolumeBackup;
    }

    /// <summary>
    /// The quest is taken once, so the reward cannot be given twice: its drop spawns, it ends and
    /// the game is saved.
    /// </summary>
    public void AddAdVideoPrize()
    {
        UnmuteSoundAndMusic();
        GUIController.I.HideWaitScreen();
        var quest = Utils.TakeAndSetNull(ref AdVideoQuest);
        if (quest != null)
        {
            quest.SpawnDrop(true);
            quest.End();
            DoSaveGameImpl(GameSaveContextE.AdVideo);
        }
    }

    /// <summary>
    /// Same cleanup as a reward, but without the drop.
    /// </summary>
    public void AdVideoError(string errorMessage)
    {
        UnmuteSoundAndMusic();
        GUIController.I.HideWaitScreen();
        var quest = Utils.TakeAndSetNull(ref AdVideoQuest);
        if (quest != null)
        {
            quest.End();
            DoSaveGameImpl(GameSaveContextE.AdVideo);
        }
    }

    /// <summary>
    /// Ends the quest without a drop and saves, like the error case.
    /// </summary>
    public void VideoAdNoPrize()
    {
        UnmuteSoundAndMusic();
        GUIController.I.HideWaitScreen();
        var quest = Utils.TakeAndSetNull(ref AdVideoQuest);
        if (quest != null)
        {
            quest.End();
            DoSaveGameImpl(GameSaveContextE.AdVideo);
        }
    }
    #endregion

    /// <summary>
    /// Needs the static switch on and at least 3 fights.
    /// </summary>
    public bool OurGamesNotificationAvailable()
    {
        return showOurGames && FightsCount >= 3;
    }
}
