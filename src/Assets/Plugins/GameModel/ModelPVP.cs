/*
 * Runs the client side of player-versus-player play: it fetches the opponent list, starts fights
 * against opponents (plain, revenge or force-out), reports fight results, and loads ratings, the
 * fight log and other users' data. Each kind of server request keeps one in-flight ServerCommand
 * field. The start method returns early while that field is set, and the completion callback
 * clears it and ignores responses that arrive after it was already cleared, for example after
 * Reset. Every outcome is broadcast as a ModelPVPResponse on CommandsStreams.Client. A scan timer
 * polled from Update triggers periodic rescans. Starting a fight subscribes to FinishBattle
 * messages so the result is posted back once. Write and Read persist the opponent list, the scan
 * timer and the last fight id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Common;
using Assets.Plugins.Evolution.Logging;
using Assets.Plugins.Evolution.Protocols;
using static Assets.Plugins.GameModel.ModelWarehouse;
using Assets.Plugins.TimeEvents;
using Yarx;
using Yarx.Collections;
using Evolution.Client;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Locations;
using Evolution.Protocols.PVP;
using UnityEngine;

namespace Evolution.Client
{
    public class ModelPVP : LogBase, IDisposable
    {
        public class DontShowProxyName
        {
        }

        public const string cReqTypeOpponentList = "get_enemy_list";
        /// <summary>
        /// Pending opponent-list request; non-null means a request is in flight and GetOpponents
        /// will not start another.
        /// </summary>
        private ServerCommand _cmdOpponents;
        /// <summary>
        /// Pending start-fight request, shared by the plain, revenge and force-out attack paths, so
        /// only one attack request can be outstanding.
        /// </summary>
        private ServerCommand _cmdAttack;
        private ServerCommand _cmdFinishBattle;
        public readonly GameClient Client;
        /// <summary>
        /// Server-assigned id of the fight in progress, taken from the start-fight response and
        /// sent back in the fight result request.
        /// </summary>
        private int _curFightId = -1;
        private int _lastFightId = -1;
        /// <summary>
        /// Revenge fight id of the attack in progress, or -1 for a plain attack. Together with
        /// _lastRFTransaction it decides whether the revenge price is charged when the server
        /// confirms the fight.
        /// </summary>
        private int _lastRevengeFightId = -1;
        public readonly List<OpponentPVP> Opponents = new List<OpponentPVP>();
        private ServerCommand _cmdRaiting;
        public readonly List<PVPRaitingRecord> LocalRaiting = new List<PVPRaitingRecord>();
        public readonly List<PVPRaitingRecord> WorldRaiting = new List<PVPRaitingRecord>();
        public readonly List<PVPRaitingRecord> LocalUserRaiting = new List<PVPRaitingRecord>();
        public readonly List<PVPLogRecord> FightLog = new List<PVPLogRecord>();
        private ServerCommand _cmdUserData;
        private Yarx.CompositeDisposable _subscriptions;
        /// <summary>
        /// Subscription to FinishBattle made when a fight starts. While it is non-null, exactly one
        /// result request may still be sent; the finish handlers clear it before posting.
        /// </summary>
        private IDisposable _finishBattle;
        public const string cReqTypeAttackOpponent = "start_fight";
        public const string cReqTypeFinishBattle = "fight_result";
        public const string cReqTypeRaiting = "get_rating";
        public const string cReqTypeUserData = "get_enemy_data";
        private const string cServerSideDmg = "dmg";
        private const string cServerSideTurretId = "turretId";
        /// <summary>
        /// Revenge price reserved by RevengeOpponent. It is taken only after the attack response
        /// succeeds and the enemy data parses, and it is cleared after every attack response.
        /// </summary>
        private TakeResourceTransaction _lastRFTransaction = null;
        /// <summary>
        /// Scan acceleration price reserved by ScanOpponents while the timer is still running. It
        /// is taken only when the opponent list arrives successfully, and it is cleared after every
        /// opponent response.
        /// </summary>
        private TakeResourceTransaction _lastScanTransaction = null;
        private const string JSON_KEY_GIVE_BONUS = "give_bonus";

        public ModelPVP(GameClient client)
        {
            // Logging is never suppressed and every entry is prefixed with the class name.
            _ignoreLogPredicate = () => false;
            _logPrefix = () => "ModelPVP";
            LogAction = Utils.LogNoFrameInfo;

            Client = client;

            ScanTimer = Assets.Plugins.TimeEvents.Main.CreateInternetTimeEvent();

            // The composite owns the building-event subscription and any pending FinishBattle
            // subscription, so Dispose releases both.
            this._subscriptions = new Yarx.CompositeDisposable();
            _subscriptions.Add(
                CommandsStreams.Main.Subscribe<LocationBuildingEvent>(OnLocationBuildingEvent)
                );
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void Update(float deltaTime)
        {
            // Connection counts as available only when internet time exists and holds a valid
            // date. The ConnectionChanged event is sent only on a transition, not on every frame.
            var isConnectionAvailable = ModelGame.I.InternetTime != null && ModelGame.I.InternetTime.IsValidDate;
            if (HasConnection != isConnectionAvailable)
            {
                HasConnection = isConnectionAvailable;
                CommandsStreams.Client.OnNext(new ModelPVPResponse(this, ModelPVPResponse.EventTypeE.ConnectionChanged));
            }

            // When the scan period runs out, this fetches a fresh opponent list and restarts the
            // timer.
            if (ScanTimer.Update())
            {
                DoScanOpponents();
            }
        }

        /// <summary>
        /// Clearing the command fields makes late callbacks for the opponent, attack and result
        /// requests return early. Rating and user-data requests are left untouched. The scan timer
        /// starts again from a full period.
        /// </summary>
        public void Reset()
        {
            _cmdOpponents = null;
            _cmdAttack = null;
            _cmdFinishBattle = null;

            _lastFightId = -1;

            Opponents.Clear();

            HasConnection = false;

            StartScanTimer();
        }

        /// <summary>
        /// Picks a reward in two weighted steps. With rewardId -1, an item id is first drawn from
        /// ItemsProb by Prob. One ItemsDrop entry for that id is then drawn by Prob, and a count is
        /// drawn from its MinCount to MaxCount, with MaxCount + 1 passed as the upper argument. If
        /// the id is not in ServerData.Items, the tuple carries a null item together with the
        /// count.
        /// </summary>
        private Tuple<ServerData.Item, int> GetReward(int rewardId = -1)
        {
            var settings = ModelGame.I.ServerData.SettingsPvP;

            if (rewardId == -1)
            {
                var selectedReward =
                    Utils.RandomSingle(
                        settings.ItemsProb.ToArray(),
                        x => x.Prob
                        );
                rewardId = selectedReward.Item.Id;
            }

            var allRewards = ModelGame.I.ServerData.SettingsPvP.ItemsDrop.Where(x => x.Item.Id == rewardId).ToArray();
            var reward = Utils.RandomSingle(allRewards, x => x.Prob);
            var count = Utils.Random(reward.MinCount, reward.MaxCount + 1);

            ServerData.Item rewardItem = null;
            ModelGame.I.ServerData.Items.TryGetValue(rewardId, out rewardItem);
            return Tuple.Create(rewardItem, count);
        }

        /// <summary>
        /// The guard drops responses that arrive after Reset has cleared the request. On failure
        /// the existing Opponents list is kept and only the failure event is sent.
        /// </summary>
        private void OnOpponentsFinished(ServerCommand cmd)
        {
            if (_cmdOpponents == null)
            {
                return;
            }
            _cmdOpponents = null;

            var isOk = cmd.State == ServerCommand.StateE.Successs;
            if (isOk)
            {
                // The list is rebuilt from scratch. Attacked flags and bonus marks from the
                // previous scan do not carry over.
                Opponents.Clear();


                if (_lastScanTransaction != null)
                {
                    // The acceleration price reserved in ScanOpponents is charged only now that
                    // the scan succeeded, and the purchase is logged as a metric.
                    _lastScanTransaction.Take();
                    PlayerActionsLog.AddMetricBuyTime(PlayerActionsLog.BuyTimeContextE.PvPSearchUpgrade,
                        _lastScanTransaction.OriginalTakeTupleArray, ModelPVPLog.EVENTID_BUYTIME);
                }

                var json = cmd.ResponseData;
                var opponents = JsonUtils.JsonGetHashtableNT("opponents", json);
                if (opponents != null)
                {
                    foreach (Dictionary<string, object> opponent in opponents.Values)
                    {
                        int uid = JsonUtils.JsonGetInt("uid", opponent);
                        bool near = JsonUtils.JsonGetBool("near", opponent, false);
                        // When the server omits dist, a random value in 0..99 is used, so nearness
                        // still gets decided below.
                        var dist = (int)(JsonUtils.JsonGetInt("dist", opponent, UnityEngine.Random.Range(0, 100)));
                        // The nickname arrives URL-escaped and is decoded before display and
                        // storage.
                        string nickname = WWW.UnEscapeURL(JsonUtils.JsonTryGet<string>("name", opponent, string.Empty));
                        int level = JsonUtils.JsonGetInt("level", opponent, 0);
                        int reward = JsonUtils.JsonGetInt("reward", opponent, -1);
                        int rating = JsonUtils.JsonGetInt("rating", opponent, 0);
                        string country = JsonUtils.JsonGetString("country", opponent, string.Empty);
                        int flagId = JsonUtils.JsonGetInt("flag", opponent, -1);
                        bool radar = JsonUtils.JsonGetBool("radar", opponent, false);
                        int shieldTime = JsonUtils.JsonGetInt("shield_time", opponent, 0);

                        var turretsData = new PlayerProxy.TurretsData();
                        PlayerProxy.ReadTurretsData("turrets", opponent, turretsData);

                        // An opponent the server did not mark as near counts as near when the
                        // helicopter range reaches its distance. dist is mapped from 0..99 onto
                        // PVPMinDistance..PVPMaxDistance. Example: dist 33 gives k of about 0.333;
                        // with min 10 and max 100 the threshold is about 40, so a helicopter Speed
                        // of 40 or more makes it near. Without a helicopter MaxDistance is -1, so
                        // it stays far for any non-negative threshold.
                        if (!near)
                        {
                            float k = ((float)dist) / 99f;
                            near = MaxDistance >=
                                   Mathf.Lerp(
                                       ModelGame.I.Globe.PVPMinDistance,
                                       ModelGame.I.Globe.PVPMaxDistance,
                                       k);
                        }

                        var opponent_pvp = new OpponentPVP(
                            this,
                            uid,
                            false,
                            near,
                            nickname,
                            level,
                            GetReward(reward),
                            rating,
                            country,
                            turretsData,
                            flagId,
                            radar, shieldTime
                            );
                        Opponents.Add(opponent_pvp);
                    }

                    // Exactly one opponent in a non-empty list is marked to carry the bonus. The
                    // mark is passed to StartPvPFight when that opponent is attacked.
                    if (Opponents.Count > 0)
                    {
                        OpponentPVP opponentForShowingBonus = Utils.GetRandom(Opponents);
                        opponentForShowingBonus.GiveBonus = true;
                    }

                    // The globe is given the new list so it can place opponents. Read relies on
                    // this same call when saved coordinates do not resolve.
                    ModelGame.I.Globe.SelectOpponents(Opponents);
                }
            }

            _lastScanTransaction = null;
            // Sent on both success and failure so listeners waiting on OpponentsRequest can
            // finish.
            CommandsStreams.Client.OnNext(new ModelPVPResponse(this, ModelPVPResponse.EventTypeE.OpponentsResponse, isOk));
        }
        /// <summary>
        /// Sends the player's current level with the request. It fires OpponentsRequest only when a
        /// request was actually started; a call made while one is pending does nothing.
        /// </summary>
        public void GetOpponents()
        {
            if (_cmdOpponents != null)
            {
                return;
            }

            var args = new[]{
                Tuple.Create("level", ModelGame.I.Player.Level.CurrentValue.ToString()),
            };

            _cmdOpponents = Client.Server.RequestPost(
                "incomeUrl",
                cReqTypeOpponentList,
                args,
                null,
                OnOpponentsFinished);
            CommandsStreams.Client.OnNext(new ModelPVPResponse(this, ModelPVPResponse.EventTypeE.OpponentsRequest));
        }
        public bool OpponentsLoading { get { return _cmdOpponents != null; } }

        /// <summary>
        /// Counts opponents not yet attacked. An opponent is marked attacked when a start-fight
        /// response names it.
        /// </summary>
        public int LiveOpponentCount
        {
            get
            {
                int count = 0;
                Opponents.ForEach(item => { if (!item.Attacked) count++; });
                return count;
            }
        }

        /// <summary>
        /// Returns null when the id is not in the current list. Attack and info-viewer code rely on
        /// that to fall back.
        /// </summary>
        public OpponentPVP GetOpponent(int id)
        {
            return Opponents.Find(a => a.Id == id);
        }

        public ServerData.BonusElement[] PVPBonus
        {
            get
            {
                return ModelGame.I.ServerData.SettingsPvP.BonusAllKilled.Items;
            }
        }

        private void OnFinishBattleResponse(ServerCommand cmd)
        {
            Log("OnFinishBattleResponse", (_cmdFinishBattle != null), cmd.Response);
            if (_cmdFinishBattle == null)
            {
                return;
            }
            _cmdFinishBattle = null;

            var isOk = cmd.State == ServerCommand.StateE.Successs;
            if (isOk)
            {
            }
        }

        /// <summary>
        /// Test battles are never reported. Clearing _finishBattle before posting guarantees one
        /// result request per fight, since any later FinishBattle finds the field null. The
        /// received damage of the player's unit is sent as dmg, along with the turret id and the
        /// win flag.
        /// </summary>
        private void OnFinishBattle(FinishBattle msg)
        {
            if (msg.IsTestBattle)
            {
                return;
            }

            if (_finishBattle != null)
            {
                _subscriptions.Remove(_finishBattle);
                _finishBattle = null;

                Tuple<string, string>[] args = new[]{
                    Tuple.Create("winner", msg.IsWin ? "1" : "0"),
                    Tuple.Create("fight_id", _curFightId.ToString()),
                    Tuple.Create(cServerSideTurretId, msg.TurretId.ToString()),
                    Tuple.Create(cServerSideDmg, ModelGame.I.BattleData.PlayerUnit.ReceivedDamage.ToString())
                };

                _cmdFinishBattle = Client.Server.RequestPost(
                    "incomeUrl",
                    cReqTypeFinishBattle,
                    args,
                    null,
                    OnFinishBattleResponse,
                    20,
                    30f,
                    600f);
            }
        }

        /// <summary>
        /// Result reporting for fights started by the force-out path. It matches OnFinishBattle
        /// except that it also sends pvp_rating "1" and logs whether a subscription was pending.
        /// </summary>
        void OnFinishBattleForceOut(FinishBattle msg)
        {
            if (msg.IsTestBattle)
            {
                return;
            }
            Log("OnFinishBattleForceOut", _finishBattle != null);
            if (_finishBattle != null)
            {
                _subscriptions.Remove(_finishBattle);
                _finishBattle = null;

                Tuple<string, string>[] args = new[]{
                    Tuple.Create("winner", msg.IsWin ? "1" : "0"),
                    Tuple.Create("fight_id", _curFightId.ToString()),
                    Tuple.Create("pvp_rating", "1"),
                    Tuple.Create(cServerSideTurretId, msg.TurretId.ToString()),
                    Tuple.Create(cServerSideDmg, ModelGame.I.BattleData.PlayerUnit.ReceivedDamage.ToString())
                };

                _cmdFinishBattle = Client.Server.RequestPost(
                    "incomeUrl",
                    cReqTypeFinishBattle,
                    args,
                    null,
                    OnFinishBattleResponse,
                    20,
                    30f,
                    600f);
            }
        }

        /// <summary>
        /// Completion of the force-out attack request. On success it records the fight id, hands
        /// the fight start to Client.ForceOutPVP, and subscribes the force-out result handler. The
        /// revenge state is cleared whatever the outcome, and AttackOpponentResponse is always
        /// sent.
        /// </summary>
        void OnAttackOpponentForceOutFinished(ServerCommand cmd)
        {
            Log("OnAttackOpponentForceOutFinished", _cmdAttack == null);
            if (_cmdAttack == null)
            {
                return;
            }
            _cmdAttack = null;

            var isOk = cmd.State == ServerCommand.StateE.Successs;
            Log("OnAttackOpponentForceOutFinished success", isOk);
            if (isOk)
            {
                var json = cmd.ResponseData;

                _curFightId = JsonUtils.JsonGetInt("fight_id", json);
                _lastFightId = _curFightId;
                Client.ForceOutPVP.StartFightImpl(true);
                _finishBattle = CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattleForceOut);
                _subscriptions.Add(_finishBattle);
            }

            _lastRevengeFightId = -1;
            _lastRFTransaction = null;
            CommandsStreams.Client.OnNext(new ModelPVPResponse(this, ModelPVPResponse.EventTypeE.AttackOpponentResponse, isOk));
        }

        /// <summary>
        /// Completion of the plain or revenge attack request. A server success still counts as a
        /// failure in the broadcast event when enemy_data cannot be parsed. In that case no fight
        /// starts and no revenge price is charged.
        /// </summary>
        void OnAttackOpponentFinished(ServerCommand cmd)
        {
            if (_cmdAttack == null)
            {
                return;
            }
            _cmdAttack = null;

            var isOk = cmd.State == ServerCommand.StateE.Successs;

            if (isOk)
            {
                var json = cmd.ResponseData;

                PlayerProxy.UserData enemyData = new PlayerProxy.UserData();
                if (PlayerProxy.ReadUserData("enemy_data", json, enemyData, false))
                {
                    // place defaults to -1 when absent and is passed unchanged to StartPvPFight as
                    // the turret index.
                    var randomTurretIndex = JsonUtils.JsonGetInt("place", json, -1);
                    Utils.LogWarning("------------------FORCEOUTPLACE", randomTurretIndex);
                    int opponentId = JsonUtils.JsonGetInt("enemy", json);
                    string userCountry = JsonUtils.JsonGetString("enemyCountry", json);
                    _curFightId = JsonUtils.JsonGetInt("fight_id", json);
                    _lastFightId = _curFightId;

                    // The revenge price is charged only when this attack was started as a revenge
                    // and a price was reserved. A free revenge, with no price configured, leaves
                    // the transaction null and charges nothing.
                    var isValidRevenge = _lastRevengeFightId != -1 && _lastRFTransaction != null;
                    if (isValidRevenge)
                    {
                        _lastRFTransaction.Take();
                        PlayerActionsLog.AddMetricValue(381, 0);
                    }

                    // A fresh random reward is drawn first. It is replaced by the opponent's
                    // stored reward when the enemy is in the scanned list, so scanned opponents
                    // pay out what was prepared for them.
                    var reward = GetReward();

                    var opponent = GetOpponent(opponentId);
                    if (opponent != null)
                    {
                        opponent.Attacked = true;
                        reward = opponent.Reward;
                    }

                    // PvP weapon skill upgrades of the enemy are dropped before the fight is
                    // built.
                    enemyData.Player.WeaponPvPSkillsUpgrades = null;

                    ModelGame.I.StartPvPFight(
                        ModelGame.I.CurrentLocation,
                        enemyData.Player,
                        enemyData.AllyList,
                        enemyData.Turrets,
                        reward.Item1,
                        reward.Item2,
                        enemyData.Name,
                        enemyData.Player.Level,
                        Client.UserCountry,
                        Client.UserFlagId,
                        Client.UserId,
                        userCountry,
                        opponentId,
                        enemyData.FlagId,
                        false,
                        false,
                        null,
                        randomTurretIndex,
                        (opponent != null && opponent.GiveBonus && ModelGame.I.Client.ForceOutPVP.IsAvailable.CurrentValue)
                        );

                    // The result handler is attached only once a fight has actually started, so a
                    // failed start never posts a result.
                    _finishBattle = CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle);
                    _subscriptions.Add(_finishBattle);
                }
                else
                {
                    isOk = false;
                }
            }

            _lastRevengeFightId = -1;
            _lastRFTransaction = null;
            CommandsStreams.Client.OnNext(new ModelPVPResponse(this, ModelPVPResponse.EventTypeE.AttackOpponentResponse, isOk));
        }

        /// <summary>
        /// Returns false without side effects when an attack request is pending. It also returns
        /// false when ModelGame refuses entry to battle, though the revenge id is not recorded
        /// then. After entry succeeds, it returns true as soon as the request is sent. The
        /// force-out path asks for a rating change, and the other path goes through
        /// AttackOpponentImpl. sendAttackOpponentRequest controls only the broadcast of
        /// AttackOpponentRequest.
        /// </summary>
        public bool AttackOpponent(int id, int revengeFightId = -1, bool isForceOutPVP = false, bool sendAttackOpponentRequest = true)
        {
            if (_cmdAttack != null)
            {
                return false;
            }

            if (!ModelGame.I.TryEnterBattle())
            {
                return false;
            }

            _lastRevengeFightId = revengeFightId;

            Log("isForceOutPVP",isForceOutPVP);
            if (isForceOutPVP)
            {
                Tuple<string, string>[] args = new[]{
                    Tuple.Create("opponentId", id.ToString()),
                    Tuple.Create(cServerSideTurretId, "0"),
                    Tuple.Create("pvp_rating", "1"),
                    Tuple.Create(cServerSideDmg, ModelGame.I.Health.CurrentValue.ToString())
                };

                _cmdAttack = Client.Server.RequestPost(
                    "incomeUrl",
                    cReqTypeAttackOpponent,
                    args,
                    null,
                    OnAttackOpponentForceOutFinished);
            }
            else
            {
                AttackOpponentImpl(id, revengeFightId);
            }

            if (sendAttackOpponentRequest)
            {
                CommandsStreams.Client.OnNext(new ModelPVPResponse(this, ModelPVPResponse.EventTypeE.AttackOpponentRequest));
            }

            return true;
        }

        /// <summary>
        /// Builds the start-fight arguments and sends them. rfid is included only for a
        /// non-negative revenge fight id, so the default -1 sends a plain attack.
        /// </summary>
        void AttackOpponentImpl(int id, int revengeFightId)
        {
            Tuple<string, string>[] args = null;

            if (revengeFightId >= 0)
            {
                args = new[]{
                    Tuple.Create("opponentId", id.ToString()),
                    Tuple.Create("rfid", revengeFightId.ToString()),
                    Tuple.Create(cServerSideTurretId, "0"),
                    Tuple.Create(cServerSideDmg, ModelGame.I.Health.CurrentValue.ToString())
                };
            }
            else
            {
                args = new[]{
                    Tuple.Create("opponentId", id.ToString()),
                    Tuple.Create(cServerSideTurretId, "0"),
                    Tuple.Create(cServerSideDmg, ModelGame.I.Health.CurrentValue.ToString())
                };
            }

            _cmdAttack = Client.Server.RequestPost(
                "incomeUrl",
                cReqTypeAttackOpponent,
                args,
                null,
                OnAttackOpponentFinished);
        }

        /// <summary>
        /// Reserves, without taking, the first configured revenge price item, then starts the
        /// attack with the revenge fight id. Returns false when that price cannot be paid. With no
        /// price configured it attacks without reserving anything. The return value of
        /// AttackOpponent is not passed on.
        /// </summary>
        public bool RevengeOpponent(int id, int rfid, Transform sender)
        {
            var revengePrice = ModelGame.I.ServerData.SettingsPvP.RevengePrice;
            if (revengePrice != null && revengePrice.Length > 0)
            {

                var res = ModelGame.I.Warehouse.QueryTakeResources(
                    revengePrice[0].Item.Type,
                    revengePrice[0].Count,
                    "dontWait",
                    sender);

                if (!res.IsCanBeDone)
                {
                    return false;
                }

                _lastRFTransaction = res;
            }


            AttackOpponent(id, rfid);
            return true;
        }

        public bool AttackLoading { get; private set; }

        public int LastFightId
        {
            get { return _lastFightId; }
            set { _lastFightId = value; }
        }

        /// <summary>
        /// Restarts the scan countdown with the configured period and the notification text shown
        /// when the list refreshes.
        /// </summary>
        private void StartScanTimer()
        {
            ScanTimer.Start(
                ScanPeriod,
                "pvp_list_update",
                ModelGame.I.ServerData.GetPhrase("NotificationPvPListUpdated")
                );
        }

        private void EndScanTimer()
        {
            ScanTimer.ForceDone();
        }

        /// <summary>
        /// The timer is forced done before GetOpponents and restarted after it, so the next full
        /// period counts from this scan. It restarts even when a request was already pending and no
        /// new one was sent. Each scan also hides the explored state again, so exploring must be
        /// paid for anew.
        /// </summary>
        private void DoScanOpponents()
        {
            EndScanTimer();
            GetOpponents();
            StartScanTimer();

            IsOpponentsExplored = false;
        }

        private void OnLocationBuildingEvent(LocationBuildingEvent msg)
        {
            // Building an airport starts the scan timer.
            if (msg.EventType == LocationBuildingEvent.EventE.Constructed && msg.Building.BuildingType == BuildingType.Airport)
            {
                StartScanTimer();
            }
        }

        /// <summary>
        /// A scan before the timer runs out requires paying the acceleration price for the time
        /// left. The price is only reserved here and is taken when the list arrives. Returns false
        /// when it cannot be paid. When the timer is already done the scan is free.
        /// </summary>
        public bool ScanOpponents(Transform button = null)
        {
            if (ScanTimer.TimeLeft.TotalSeconds > 0)
            {
                var res = ModelGame.I.Warehouse.QueryTakeResources(GetScanAccelerationPrice(), "dontWait", button);
                if (!res.IsCanBeDone)
                {
                    return false;
                }

                _lastScanTransaction = res;
            }

            DoScanOpponents();
            return true;
        }

        /// <summary>
        /// Cost of skipping the remaining scan time, computed by ModelGame from TimeLeft.
        /// </summary>
        public Tuple<ServerData.Item, int> GetScanAccelerationPrice()
        {
            return ModelGame.I.GetTimeCostInTimeOrDiamonds(ScanTimer.TimeLeft);
        }

        /// <summary>
        /// Only the first ExplorePrice entry is used. Null means exploring is free.
        /// </summary>
        public Tuple<ServerData.Item, int> GetExplorePrice()
        {
            var settings = ModelGame.I.ServerData.SettingsPvP;
            return (settings.ExplorePrice.Length <= 0) ? null :
                Tuple.Create(settings.ExplorePrice[0].Item, settings.ExplorePrice[0].Count);
        }

        public int GetTurretChance()
        {
            return ModelGame.I.ServerData.SettingsPvP.TurretChance;
        }

        /// <summary>
        /// The chance scales linearly with turret count, gets a flat radar bonus, and is then
        /// multiplied when the enemy shield is still active. Example: 3 turrets at TurretChance 10
        /// give 30, a RadarBonusChance of 5 gives 35, and a ShieldBonusK of 2 gives 70. shieldTime
        /// is a Unix UTC timestamp, so 0 never counts as active while internet time is valid.
        /// </summary>
        public int GetTurretsChance(int turretCount, bool radar, int shieldTime)
        {
            int res = turretCount * GetTurretChance();

            if (radar)
            {
                res = res + ModelGame.I.ServerData.SettingsPvP.RadarBonusChance;
            }

            var isEnemyShieldActive = false;
            var internetTime = ModelGame.I.InternetTime;
            if (internetTime.IsValidDate && shieldTime > Utils.GetUnixTimeStampUtc(internetTime.Now))
            {
                isEnemyShieldActive = true;
            }

            if (isEnemyShieldActive)
            {
                res = res * ModelGame.I.ServerData.SettingsPvP.ShieldBonusK;
            }

            return res;
        }

        /// <summary>
        /// Uses the player's own turrets and radar. Passing shieldTime 0 skips the shield
        /// multiplier inside GetTurretsChance, and the multiplier is applied once here, giving the
        /// shielded maximum. Example: 2 turrets at 10 plus radar bonus 5 with ShieldBonusK 2 gives
        /// 50.
        /// </summary>
        public int GetMaxTurretsChanceWithEnabledRadar()
        {
            var turrets = ModelGame.I.GetTurrets(true);
            var radar = ModelGame.I.GetRadar(true);
            int turretChance = GetTurretsChance(turrets.Count, radar != null, 0);
            int res = turretChance * ModelGame.I.ServerData.SettingsPvP.ShieldBonusK;
            return res;
        }


        public TimeSpan ScanPeriod
        {
            // The TimeSpan arguments are hours, minutes and seconds, so OpponentsListUpdatePeriod
            // is read as minutes; 30 gives a 30-minute scan period.
            get { return new TimeSpan(0, ModelGame.I.ServerData.SettingsPvP.OpponentsListUpdatePeriod, 0); }
        }

        public ITimeEvent ScanTimer { get; private set; }

        /// <summary>
        /// True while the countdown to the next automatic scan is still running.
        /// </summary>
        public bool ScanInProcess { get { return !ScanTimer.Done; } }

        public bool HasConnection { get; private set; }

        /// <summary>
        /// Null when there is no airport or the airport has no helicopter. The range and capacity
        /// below then fall back to -1, and IsAvailable is false.
        /// </summary>
        public ServerData.Helicopters CurrentHelicopter
        {
            get
            {
                var airport = ModelGame.I.Airoport;
                return (airport == null) || (airport.CurrentHelicopter == null) ? null : airport.CurrentHelicopter.Data;
            }
        }

        public int MaxDistance
        {
            // Helicopter Speed serves as the travel range compared against opponent distance in
            // OnOpponentsFinished.
            get { return (CurrentHelicopter == null) ? -1 : CurrentHelicopter.Speed; }
        }

        public int MaxCapacity
        {
            get { return (CurrentHelicopter == null) ? -1 : CurrentHelicopter.Capacity; }
        }

        public bool IsAvailable
        {
            get { return (CurrentHelicopter != null); }
        }

        /// <summary>
        /// Pays the explore price at once, unlike scanning and revenge, which only reserve their
        /// price. It then reveals the current list until the next scan resets the flag. It does
        /// nothing when already explored or when the price cannot be paid. The price sent, possibly
        /// null, lets listeners show what was spent.
        /// </summary>
        public void ExploreOpponents(Transform sender)
        {
            if (IsOpponentsExplored)
            {
                return;
            }

            var price = GetExplorePrice();
            if (price != null)
            {
                var res = ModelGame.I.Warehouse.QueryTakeResources(price, "dontWait", sender);
                if (!res.IsCanBeDone)
                {
                    return;
                }

                res.Take();
            }

            IsOpponentsExplored = true;
            CommandsStreams.Client.OnNext(new ModelPVPResponse(this, ModelPVPResponse.EventTypeE.ExploreOpponents)
            {
                Price = price,
            });
        }

        public bool IsOpponentsExplored { get; private set; }

        /// <summary>
        /// Builds a rating entry from one server record. The name is unescaped; uid defaults to 0
        /// and flag to -1 when absent.
        /// </summary>
        private PVPRaitingRecord CreatePVPRaitingRecord(Dictionary<string, object> recordJson)
        {
            var nickname = JsonUtils.JsonGetString("name", recordJson, string.Empty);

            return new PVPRaitingRecord(
                this,
                null,
                JsonUtils.JsonGetInt("uid", recordJson, 0),
                Utils.UnEscape(nickname),
                JsonUtils.JsonGetInt("level", recordJson),
                JsonUtils.JsonGetInt("rank", recordJson),
                null,
                JsonUtils.JsonGetInt("diff", recordJson),
                JsonUtils.JsonGetInt("rating", recordJson),
                JsonUtils.JsonGetString("country", recordJson, string.Empty),
                JsonUtils.JsonGetInt("flag", recordJson, -1),
                null,
                true);
        }

        /// <summary>
        /// Entries with Place 0 go last and the rest sort ascending by place. Example: places 0, 3,
        /// 1 become 1, 3, 0.
        /// </summary>
        void SortRating(List<PVPRaitingRecord> list)
        {
            list.Sort((a, b) =>
                a.Place == 0 && b.Place != 0 ? 1 :
                b.Place == 0 && a.Place != 0 ? -1 :
                    b.Place == 0 && a.Place == 0 ? 0 :
                        a.Place > b.Place ? 1 :
                        a.Place < b.Place ? -1 : 0);
        }

        /// <summary>
        /// Appends the records under the node, then sorts, even when the node is missing. Callers
        /// clear the list first, so the result holds only the latest response.
        /// </summary>
        void ParseRating(Dictionary<string, object> json, string jsonNodeName, List<PVPRaitingRecord> list)
        {
            var hash = JsonUtils.JsonGetHashtableNT(jsonNodeName, json);
            if (hash != null)
            {
                foreach (Dictionary<string, object> rew in hash.Values)
                {
                    list.Add(CreatePVPRaitingRecord(rew));
                }
            }
            SortRating(list);
        }

        /// <summary>
        /// All rating lists and the fight log are replaced only on success. On failure the previous
        /// data stays visible and only a failed RaitingResponse is sent.
        /// </summary>
        void OnRaitingFinished(ServerCommand cmd)
        {
            if (_cmdRaiting == null)
            {
                return;
            }
            _cmdRaiting = null;

            var isOk = cmd.State == ServerCommand.StateE.Successs;
            if (isOk)
            {
                WorldRaiting.Clear();
                LocalRaiting.Clear();
                LocalUserRaiting.Clear();
                FightLog.Clear();

                var json = cmd.ResponseData;
                ParseRating(json, "globalrating", WorldRaiting);
                ParseRating(json, "localrating", LocalRaiting);
                ParseRating(json, "levelrating", LocalUserRaiting);

                var hashFights = JsonUtils.JsonGetHashtableNT("fights", json);
                if (hashFights != null)
                {
                    foreach (Dictionary<string, object> rew in hashFights.Values)
                    {
                        FightLog.Add(PVPLogRecord.CreateFromJson(WindowPVP.Tab.FightLog, this, rew));
                    }
                }
            }

            CommandsStreams.Client.OnNext(new ModelPVPResponse(this, ModelPVPResponse.EventTypeE.RaitingResponse, isOk));
        }

        /// <summary>
        /// The request carries the device country from UnityApi.Country, which the server response
        /// splits into global, local and level ratings.
        /// </summary>
        public void GetRaiting()
        {
            if (_cmdRaiting != null)
            {
                return;
            }

            var args = new[]{
                Tuple.Create("country", UnityApi.Country)
            };
            _cmdRaiting = Client.Server.RequestPost(
                "incomeUrl",
                cReqTypeRaiting,
                args,
                null,
                OnRaitingFinished);

            CommandsStreams.Client.OnNext(new ModelPVPResponse(this, ModelPVPResponse.EventTypeE.RaitingRequest));
        }
        public bool RaitingLoading { get { return _cmdRaiting != null; } }

        void OnUserDataFinished(ServerCommand cmd, object userData)
        {
            OnUserDataFinished(cmd, ModelPVPResponse.EventTypeE.UserDataResponse, userData);
        }

        void OnFriendDataFinished(ServerCommand cmd)
        {
            OnUserDataFinished(cmd, ModelPVPResponse.EventTypeE.FriendDataResponse, null);
        }

        /// <summary>
        /// Shared completion for the user and friend data requests, which differ only in the event
        /// type they broadcast. userData is null when the request failed or enemy_data could not be
        /// parsed, while userId and country are still filled on a successful request.
        /// </summary>
        void OnUserDataFinished(ServerCommand cmd, ModelPVPResponse.EventTypeE type, object userCallbackData)
        {
            if (_cmdUserData == null)
            {
                return;
            }
            _cmdUserData = null;

            var isOk = cmd.State == ServerCommand.StateE.Successs;
            PlayerProxy.UserData userData = null;
            int userId = 0;
            string userCountry = string.Empty;

            if (isOk)
            {
                var json = cmd.ResponseData;
                userId = JsonUtils.JsonGetInt("enemy", json, 0);
                userCountry = JsonUtils.JsonGetString("enemy_country", json, string.Empty);

                userData = new PlayerProxy.UserData();
                if (!PlayerProxy.ReadUserData("enemy_data", json, userData, false))
                {
                    userData = null;
                }
            }

            CommandsStreams.Client.OnNext(new ModelPVPResponse(this, type, isOk, userData, userId, userCountry)
            {
                UserCallbackData = userCallbackData
            });
        }

        /// <summary>
        /// User and friend data share one pending request field, so only one of either can be in
        /// flight. The caller's object is carried through the lambda and returned in
        /// UserCallbackData.
        /// </summary>
        public void GetUserData(int userId, object userData = null)
        {
            if (_cmdUserData != null)
            {
                return;
            }

            var args = new[]{
                Tuple.Create("opponentId", userId.ToString())
            };
            _cmdUserData = Client.Server.RequestPost(
                "incomeUrl",
                cReqTypeUserData,
                args,
                null,
                x => OnUserDataFinished(x, userData));

            CommandsStreams.Client.OnNext(new ModelPVPResponse(this, ModelPVPResponse.EventTypeE.UserDataRequest));
        }

        public void GetFriendData(int userId)
        {
            if (_cmdUserData != null)
            {
                return;
            }

            var args = new[]{
                Tuple.Create("opponentId", userId.ToString())
            };
            _cmdUserData = Client.Server.RequestPost(
                "incomeUrl",
                cReqTypeUserData,
                args,
                null,
                OnFriendDataFinished);

            CommandsStreams.Client.OnNext(new ModelPVPResponse(this, ModelPVPResponse.EventTypeE.FriendDataRequest));
        }

        /// <summary>
        /// Cancelling clears the pending field so a response that still arrives is ignored by the
        /// completion guard.
        /// </summary>
        public void CancelUserData()
        {
            if (_cmdUserData == null)
            {
                return;
            }

            Client.Server.CancelRequest(_cmdUserData);
            _cmdUserData = null;
        }

        public void StartPVPInfoViewer(PlayerProxy.UserData userData, int uid, string country)
        {
            StartPVPInfoViewer(userData, uid, country, userData.FlagId);
        }

        /// <summary>
        /// Builds the info view from the viewed player as captain, followed by each ally as an
        /// ordinary unit. Damages are recalculated only after all units are built. LastPVPOpponent
        /// becomes null when the uid is not among the scanned opponents.
        /// </summary>
        public void StartPVPInfoViewer(PlayerProxy.UserData userData, int uid, string country, int flagId)
        {
            LastPVPOpponent = GetOpponent(uid);

            var data = new List<BattleUnitInfo>();

            var you = new ModelUnit(userData.Player, true, true, ServerData.UnitInGroup.TypeE.Capitan, true);
            you.ServerUid = uid;
            you.Country = country;
            you._flagId = flagId;
            you.Name = userData.Name;
            you.SetUserName(userData.Name);
            data.Add(new BattleUnitInfo(you));

            foreach (var ally in userData.AllyList)
            {
                var friend = new ModelUnit(ally.Item1, true, true, ServerData.UnitInGroup.TypeE.Ordinary, true);
                if (ally.Item2 != null)
                {
                    // A null rank leaves the unit's own rank in place.
                    friend.Rank = ally.Item2;
                }

                data.Add(new BattleUnitInfo(friend));
            }

            foreach (var item in data)
            {
                item.Unit.RecalculateDamages();
            }

            ModelGame.I.InfoViewerData = new PlayerInfoViewerData(data.ToArray());
            GameController.I.FireGotoPlayerInfoView();
        }

        public void ResetLastPVPOpponent()
        {
            LastPVPOpponent = null;
        }

        public OpponentPVP LastPVPOpponent { get; private set; }

        /// <summary>
        /// Saves each opponent with its attacked, near and bonus flags so a reload does not re-roll
        /// them. A missing reward item is written as -1, and a missing coordinate as an empty zone
        /// string. The scan timer is saved as its own serialization string.
        /// </summary>
        public void Write(JsonSaver save)
        {
            var saveOpps = save.AddList("opponents");
            foreach (var opponent in Opponents)
            {
                var jopp = saveOpps.AddListElement();
                jopp.Add("id", opponent.Id);
                jopp.Add("attacked", opponent.Attacked);
                jopp.Add("near", opponent.Near);
                jopp.Add("nickname", opponent.Nickname);
                jopp.Add("level", opponent.Level);
                jopp.Add("reward",
                    (opponent.Reward == null || opponent.Reward.Item1 == null) ? -1 : opponent.Reward.Item1.Id);
                jopp.Add("rewardCount", (opponent.Reward == null) ? 0 : opponent.Reward.Item2);
                jopp.Add("coord", opponent.Coord == null ? "" : opponent.Coord.Zone);
                jopp.Add("rating", opponent.Rating);
                jopp.Add("country", opponent.Country);
                jopp.Add("flag", opponent.FlagId);
                jopp.Add("radar", opponent.Radar);
                jopp.Add("enemy_shield_time", opponent.ShieldTime);
                jopp.Add(JSON_KEY_GIVE_BONUS, opponent.GiveBonus);

                PlayerProxy.WriteTurretsData("turrets", jopp, opponent.Turrets);
            }

            save.Add("scanTimer", ScanTimer.GetSerializationString());
            save.Add("lastFightId", _lastFightId);
            save.Add("opponentsExplored", IsOpponentsExplored);
        }

        /// <summary>
        /// Restores the state written by Write. Opponents come back with their saved reward item
        /// and count rather than a new draw, and the near flag is not recomputed from distance.
        /// </summary>
        public void Read(Dictionary<string, object> json)
        {
            Opponents.Clear();

            var coordIsNotValid = false;

            var jsonOpponents = JsonUtils.GetList(json, "opponents");
            if (jsonOpponents != null)
            {
                foreach (Dictionary<string, object> jopp in jsonOpponents)
                {
                    var uid = JsonUtils.JsonGetInt("id", jopp);
                    bool attacked = JsonUtils.JsonGetBool("attacked", jopp, false);
                    bool near = JsonUtils.JsonGetBool("near", jopp, false);
                    var nickname = JsonUtils.JsonTryGet<string>("nickname", jopp, string.Empty);
                    int level = JsonUtils.JsonGetInt("level", jopp);
                    int reward = JsonUtils.JsonGetInt("reward", jopp, 0);
                    int rewardCount = JsonUtils.JsonGetInt("rewardCount", jopp, 0);
                    string coord = JsonUtils.JsonGetString("coord", jopp, string.Empty);
                    int rating = JsonUtils.JsonGetInt("rating", jopp, 0);
                    string country = JsonUtils.JsonGetString("country", jopp, string.Empty);
                    int flagId = JsonUtils.JsonGetInt("flag", jopp, -1);
                    bool radar = JsonUtils.JsonGetBool("radar", jopp, false);
                    int shieldTime = JsonUtils.JsonGetInt("enemy_shield_time", jopp, 0);
                    bool giveBonus = JsonUtils.JsonGetBool(JSON_KEY_GIVE_BONUS, jopp, false);

                    var turretsData = new PlayerProxy.TurretsData();
                    PlayerProxy.ReadTurretsData("turrets", jopp, turretsData);

                    ServerData.Item equipDB = null;
                    // A reward id not found in Items leaves the item null while the count is kept.
                    ModelGame.I.ServerData.Items.TryGetValue(reward, out equipDB);
                    var opponent = new OpponentPVP(
                        this,
                        uid,
                        attacked,
                        near,
                        nickname,
                        level,
                        Tuple.Create(equipDB, rewardCount),
                        rating,
                        country,
                        turretsData,
                        flagId,
                        radar,
                        shieldTime)
                    {
                        GiveBonus = giveBonus
                    };

                    opponent.Coord = ModelGame.I.Globe.GetOpponentCoord(coord);
                    // Records whether any saved zone failed to resolve to a globe coordinate.
                    coordIsNotValid |= (opponent.Coord == null);

                    Opponents.Add(opponent);
                }
            }

            var strScanTimerData = JsonUtils.JsonTryGet<string>("scanTimer", json, string.Empty);
            // An empty or missing timer string starts a full new scan period instead of resuming
            // the saved countdown.
            if (strScanTimerData != string.Empty)
            {
                ScanTimer.StartFromSerializationString(strScanTimerData, false);
            }
            else
            {
                StartScanTimer();
            }

            _lastFightId = JsonUtils.JsonGetInt("lastFightId", json, -1);
            IsOpponentsExplored = JsonUtils.JsonGetBool("opponentsExplored", json, false);

            // When any saved coordinate did not resolve, the whole list is passed to the globe
            // again rather than fixing single opponents.
            if (coordIsNotValid)
            {
                ModelGame.I.Globe.SelectOpponents(Opponents);
            }
        }
    }
}
