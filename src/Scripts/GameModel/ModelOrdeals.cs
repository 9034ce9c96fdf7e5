/*
 * Tracks per-player challenges built from server search-point data: each ordeal opens at a player
 * level, must be accepted, and completes after enough battles meet a stat threshold or by paying a
 * price. ModelOrdeals listens on CommandsStreams.Main for finished battles and level changes,
 * forwards battle results to every active ordeal, and keeps a news flag for the UI. Ordeal state
 * changes are announced by posting ModelOrdealsEvent back onto the same stream. Progress
 * (accepted, completed, iteration count) and the news flag round-trip through JSON or binary,
 * matched to freshly built ordeals by id, so Invalidate must run before any Read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Plugins.Common;
using Assets.Plugins.GameModel;
using Evolution.GameModel;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Game;
using Yarx;
using Yarx.Collections;
using UnityEngine;

public class ModelOrdeals : IDisposable
{
    /// <summary>
    /// One challenge wrapping a ServerData.SearchPoint; it holds only the mutable progress and
    /// reads everything else from the server record.
    /// </summary>
    public class Ordeal
    {
        private ServerData.SearchPoint _data;
        /// <summary>
        /// Null when the search point's OpenCondition is not a FightResult; such an ordeal
        /// completes on its first qualifying battle, and its texts are empty and its TotalIter is
        /// 0.
        /// </summary>
        private readonly ServerData.SearchPoint.FightResult _openCondition;
        private int _numIter;
        private ServerData.Item _reward;

        public Ordeal(ModelOrdeals model, ServerData.SearchPoint data)
        {
            Model = model;
            _data = data;
            _openCondition = data.OpenCondition as ServerData.SearchPoint.FightResult;
            _numIter = 0;
            IsCompleted = false;
            IsAccepted = false;
        }

        /// <summary>
        /// Applies the configured comparison with the battle value on the left; an operation
        /// outside the five handled ones yields false, so the ordeal can never pass.
        /// </summary>
        private bool CmpValue(float curValue, float testValue, ServerData.SearchPoint.FightResult.OpTypeE op)
        {
            switch (op)
            {
                case ServerData.SearchPoint.FightResult.OpTypeE.Less:
                    return curValue < testValue;
                case ServerData.SearchPoint.FightResult.OpTypeE.LessOrEqual:
                    return curValue <= testValue;
                case ServerData.SearchPoint.FightResult.OpTypeE.Equal:
                    return curValue == testValue;
                case ServerData.SearchPoint.FightResult.OpTypeE.Greater:
                    return curValue > testValue;
                case ServerData.SearchPoint.FightResult.OpTypeE.GreaterOrEqual:
                    return curValue >= testValue;
            }
            return false;
        }

        /// <summary>
        /// Keeps whichever candidate lies closer to target, with -1 in near meaning no candidate
        /// yet; ties keep near. Example: current 500, near 1200, target 1000 gives 200 &lt; 500, so
        /// 1200 is kept.
        /// </summary>
        private float NearValue(float current, float near, float target)
        {
            if (near == -1f)
                return current;
            if (Mathf.Abs(target - current) < Mathf.Abs(target - near))
                return current;
            return near;
        }

        /// <summary>
        /// Integer form computed through the float overload and cast back, truncating toward zero.
        /// </summary>
        private int NearValue(int current, int near, int target)
        {
            return (int)NearValue((float)current, (float)near, (float)target);
        }
        
        public int LevelReq
        {
            get { return _data.LevelReq; }
        }

        public bool IsOpened
        {
            // Compares against the live player level on each read, so it changes as soon as the
            // level does.
            get { return ModelGame.I.Player.Level.CurrentValue >= LevelReq; }
        }

        public bool IsActive
        {
            get { return IsOpened && IsAccepted; }
        }

        /// <summary>
        /// Idempotent: the Accept event is posted only on the first call.
        /// </summary>
        public void Accept()
        {
            if (IsAccepted)
                return;
            IsAccepted = true;
            CommandsStreams.Main.OnNext(new ModelOrdealsEvent(Model, ModelOrdealsEvent.EventTypeE.Accept, this));
        }

        public bool IsAccepted
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Idempotent: the Completed event is posted once, carrying the paid price when called from
        /// CompleteForMoney and null otherwise.
        /// </summary>
        public void Complete(Tuple<ServerData.Item, int>[] forMoneyPrice = null)
        {
            if(IsCompleted)
                return;
            IsCompleted = true;
            CommandsStreams.Main.OnNext(new ModelOrdealsEvent(Model, ModelOrdealsEvent.EventTypeE.Completed, this, forMoneyPrice));
        }

        /// <summary>
        /// Returns true once the ordeal is completed. Without a condition one call completes it;
        /// otherwise the counter rises up to Count and completion happens when it reaches Count.
        /// Example with Count 3: calls return false, false, then true. A Count of 0 completes on
        /// the first call without incrementing.
        /// </summary>
        public bool CompleteIteration()
        {
            if (IsCompleted) 
                return true;
            var count = _openCondition != null ? _openCondition.Count : 1;
            if (_numIter < count)
            {
                _numIter++;
            }
            if (_openCondition == null || _numIter >= _openCondition.Count)
            {
                Complete();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false if already completed or the warehouse transaction cannot be done;
        /// resources are taken before Complete runs, and when Price is null the ordeal completes
        /// for free.
        /// </summary>
        public bool CompleteForMoney(Transform sender)
        {
            if (IsCompleted) 
                return false;
            if (Price != null)
            {
                // Unity's bool conversion turns a destroyed Transform into a real null here.
                var tx = ModelGame.I.Warehouse.QueryTakeResources(Price, string.Empty, sender ? sender : null);
                if (!tx.IsCanBeDone)
                    return false;
                tx.Take();
            }
            Complete(Price != null ? new[]{Price} : null);
            return true;
        }

        /// <summary>
        /// Folds this ordeal's threshold into the matching NearStats field if it is closer to the
        /// target than what the field already holds; the field written depends on the condition
        /// parameter.
        /// </summary>
        public void GetNearStats(ref NearStats stats, NearStats targetStats)
        {
            if (_openCondition == null) 
                return;
            switch (_openCondition.Param)
            {
                case ServerData.SearchPoint.FightResult.ParamTypeE.Accuracy:
                    stats.PsyShotAddedHealth = NearValue(_openCondition.Value, stats.PsyShotAddedHealth, targetStats.PsyShotAddedHealth);
                    break;
                case ServerData.SearchPoint.FightResult.ParamTypeE.ShieldDmgAbsorbed:
                    stats.ShieldAbsorbed = NearValue(_openCondition.Value, stats.ShieldAbsorbed, targetStats.ShieldAbsorbed);
                    break;
                case ServerData.SearchPoint.FightResult.ParamTypeE.DamagePerSecond:
                    stats.DamagePerSecond = NearValue(_openCondition.Value, stats.DamagePerSecond, targetStats.DamagePerSecond);
                    break;
                case ServerData.SearchPoint.FightResult.ParamTypeE.Survival:
                    stats.Survival = NearValue(_openCondition.Value, stats.Survival, targetStats.Survival);
                    break;
                case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamage:
                    stats.TotalDamages = NearValue(_openCondition.Value, stats.TotalDamages, targetStats.TotalDamages);
                    break;
                case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamagePlayer:
                    stats.TotalDamagesPlayer = NearValue(_openCondition.Value, stats.TotalDamagesPlayer, targetStats.TotalDamagesPlayer);
                    break;
                case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamageAlly:
                    stats.TotalDamagesAlly = NearValue(_openCondition.Value, stats.TotalDamagesAlly, targetStats.TotalDamagesAlly);
                    break;
                default:
                    return;
            }
        }
        
        /// <summary>
        /// Ignored when the battle carries no stats, the ordeal is already completed, or it is not
        /// both opened and accepted.
        /// </summary>
        public void OnFinishBattle(FinishBattle msg)
        {
            if(msg.Stats == null || IsCompleted || !IsActive)
                return;
            if (_openCondition == null)
            {
                // Without a condition every battle qualifies, and CompleteIteration then completes
                // the ordeal immediately.
                Model._finishedOrdeals.Add(this);
                CompleteIteration();
                return;
            }

            var stats = msg.Stats;
            var check = false;
            switch (_openCondition.Param)
            {
                case ServerData.SearchPoint.FightResult.ParamTypeE.Accuracy:
                    check = CmpValue(stats.PsyShotAddedHealth, _openCondition.Value, _openCondition.Operation);
                    break;
                case ServerData.SearchPoint.FightResult.ParamTypeE.ShieldDmgAbsorbed:
                    check = CmpValue(stats.TotalAbsorbedDamages, _openCondition.Value, _openCondition.Operation);
                    break;
                case ServerData.SearchPoint.FightResult.ParamTypeE.DamagePerSecond:
                    check = CmpValue(stats.DamagePerSecond, _openCondition.Value, _openCondition.Operation);
                    break;
                case ServerData.SearchPoint.FightResult.ParamTypeE.Survival:
                    check = CmpValue(stats.SurvivalPercent, _openCondition.Value, _openCondition.Operation);
                    break;
                case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamage:
                    check = CmpValue(stats.TotalDamages, _openCondition.Value, _openCondition.Operation);
                    break;
                case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamagePlayer:
                    check = CmpValue(stats.TotalDamagesPlayer, _openCondition.Value, _openCondition.Operation);
                    break;
                case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamageAlly:
                    check = CmpValue(stats.TotalDamagesAlly, _openCondition.Value, _openCondition.Operation);
                    break;
                default:
                    return;
            }
            // The ordeal is appended to the finished list on every qualifying battle, so it can
            // appear there more than once before it completes.
            if (check)
            {
                CompleteIteration();
                Model._finishedOrdeals.Add(this);
        
            }
        }

        /// <summary>
        /// Less and Greater come from localized phrases, the other operations are literal symbols,
        /// and anything else is empty.
        /// </summary>
        public string OpenConditionOpText
        {
            get
            {
                if (_openCondition == null)
                    return string.Empty;
                switch (_openCondition.Operation)
                {
                    case ServerData.SearchPoint.FightResult.OpTypeE.Less:
                        return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextLess");
                    case ServerData.SearchPoint.FightResult.OpTypeE.LessOrEqual:
                        return "<=";
                    case ServerData.SearchPoint.FightResult.OpTypeE.Equal:
                        return "==";
                    case ServerData.SearchPoint.FightResult.OpTypeE.Greater:
                        return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextMore");
                    case ServerData.SearchPoint.FightResult.OpTypeE.GreaterOrEqual:
                        return ">=";                    
                }
                return string.Empty;                
            }
        }

        public string OpenConditionParamText
        {
            get
            {
                if (_openCondition == null)
                    return string.Empty;
                switch (_openCondition.Param)
                {
                    case ServerData.SearchPoint.FightResult.ParamTypeE.Accuracy:
                        return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextAccuracy");
                    case ServerData.SearchPoint.FightResult.ParamTypeE.ShieldDmgAbsorbed:
                        return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextCrits");
                    case ServerData.SearchPoint.FightResult.ParamTypeE.DamagePerSecond:
                        return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextDamagePerSecond");
                    case ServerData.SearchPoint.FightResult.ParamTypeE.Survival:
                        return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextSurvival");
                    case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamage:
                        return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextDamage");
                    case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamagePlayer:
                        return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextDamagePlayer");
                    case ServerData.SearchPoint.FightResult.ParamTypeE.TotalDamageAlly:
                        return ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionTextDamageAlly");
                }
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Passes the required battle count, parameter text, operation text and threshold to
        /// Utils.F with the ExtraSearchConditionText phrase.
        /// </summary>
        public string ProgressText
        {
            get
            {
                if (_openCondition == null)
                    return string.Empty;
                return Utils.F(ModelGame.I.ServerData.GetPhrase("ExtraSearchConditionText"),
                    this.TotalIter, OpenConditionParamText, OpenConditionOpText, _openCondition.Value);
            }
        }
        
        public bool IsCompleted
        {
            get;
            private set;
        }

        public int NumIter
        {
            get { return _numIter; }
        }

        public int TotalIter
        {
            get { return _openCondition != null ? _openCondition.Count : 0; }
        }
        
        public ModelOrdeals Model
        {
            get;
            private set;
        }

        /// <summary>
        /// The first entry of the search point's price, scaled by the share of iterations still
        /// missing using integer division. Example: 100 coins, TotalIter 3, NumIter 1 gives 100 * 2
        /// / 3 = 66. With no condition the full amount is charged; with no price entries it is
        /// null.
        /// </summary>
        public Tuple<ServerData.Item, int> Price
        {
            get
            {
                var money = (_data.Price != null && _data.Price.Length > 0) ? _data.Price[0] : null;
                return
                    money == null ? 
                        null : 
                        Tuple.Create(money.Item, 
                                     TotalIter > 0 ? (money.Count * (TotalIter - NumIter)) / TotalIter : money.Count);
            }
        }
        
        public ServerData.Location Location
        {
            get { return _data.Location; }
        }
        
        public string Title
        {
            get { return _data.Title; }    
        }

        public int Id
        {
            get { return _data.Id; }    
        }

        public static void Write(JsonSaver save, Ordeal ordeal)
        {
            save.Add("completed", ordeal.IsCompleted);
            save.Add("accepted", ordeal.IsAccepted);
            save.Add("numIter", ordeal.NumIter);
        }

        /// <summary>
        /// Sets the fields directly rather than through Accept or Complete, so loading posts no
        /// events.
        /// </summary>
        public static void Read(Dictionary<string, object> json, Ordeal ordeal)
        {
            if (ordeal == null)
                return;
            ordeal.IsCompleted = JsonUtils.JsonGetBool("completed", json, false);
            ordeal.IsAccepted = JsonUtils.JsonGetBool("accepted", json, false);
            ordeal._numIter = JsonUtils.JsonGetInt("numIter", json);
        }

        public static void Write(BinaryWriter sw, Ordeal ordeal)
        {
            sw.Write(ordeal.IsCompleted);
            sw.Write(ordeal.IsAccepted);
            sw.Write(ordeal.NumIter);
        }
        
        /// <summary>
        /// All three fields are read even when ordeal is null so the stream stays positioned at the
        /// next record.
        /// </summary>
        public static void Read(BinaryReader sr, Ordeal ordeal)
        {
            bool isCompleted = sr.ReadBoolean();
            bool isAccepted = sr.ReadBoolean();
            int numIter = sr.ReadInt32();
            if (ordeal != null)
            {
                ordeal.IsCompleted = isCompleted;
                ordeal.IsAccepted = isAccepted;
                ordeal._numIter = numIter;
            }
        }
    }

    /// <summary>
    /// Closest thresholds per battle stat, filled by GetNearStats; -1 in a field means no active
    /// ordeal constrains it.
    /// </summary>
    public struct NearStats
    {
        public float Survival;
        public float DamagePerSecond;
        public int ShieldAbsorbed;
        public int TotalDamages;
        public int TotalDamagesPlayer;
        public int TotalDamagesAlly;
        public int PsyShotAddedHealth;
    }
    
    private CompositeDisposable _subscriptions;
    /// <summary>
    /// Ordeals that passed a battle, appended by Ordeal.OnFinishBattle and exposed through
    /// FinishedOrdeals.
    /// </summary>
    private List<Ordeal> _finishedOrdeals = new List<Ordeal>();

    /// <summary>
    /// Ordeals are built before subscribing so the handlers always see a populated list.
    /// </summary>
    public ModelOrdeals()
    {
        Ordeals = new List<Ordeal>();
        Invalidate();

        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.PlayerLevelChanged>(OnPlayerLevelChanged));
    }

    public void Dispose()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }
    
    /// <summary>
    /// Active ordeals are copied first, so the dispatch loop does not walk Ordeals itself while
    /// ordeals post events and change state.
    /// </summary>
    private void OnFinishBattle(FinishBattle msg)
    {
        var active = new List<Ordeal>();
        foreach (var ordeal in Ordeals)
        {
            if (ordeal.IsActive)
                active.Add(ordeal);
        }
        foreach (var ordeal in active)
        {
            ordeal.OnFinishBattle(msg);
        }
    }    
    
    /// <summary>
    /// Raises news once if any ordeal's level requirement falls in the inclusive range from the old
    /// to the new level. Example: moving from 4 to 6 matches requirements 4, 5 and 6.
    /// </summary>
    private void OnPlayerLevelChanged(Evolution.Protocols.PlayerLevelChanged msg)
    {
        foreach (var ordeal in Ordeals)
        {
            if (ordeal.LevelReq >= msg.LastLevel && ordeal.LevelReq <= msg.NewLevel)
            {   
                NewsUpdated();
                break;
            }
        }
    }
    
    public void Reset()
    {
        Invalidate();
    }

    /// <summary>
    /// Discards all progress and rebuilds one fresh ordeal per server search point. HasNews is set
    /// directly, so no News event is posted.
    /// </summary>
    public void Invalidate()
    {
        Ordeals.Clear();
        HasNews = true;
        foreach (var kv in ModelGame.I.ServerData.SearchPoints)
        {
            Ordeals.Add(new Ordeal(this, kv.Value));
        }
    }
    
    /// <summary>
    /// First ordeal with the id, or null when none matches.
    /// </summary>
    public Ordeal GetOrdeal(int id)
    {
        return Ordeals.Find((item) => item.Id == id);
    }

    internal Ordeal GetOrdealByLocation(ModelLocation loca)
    {
        // Ordeals without a location are skipped; matching is delegated to the location's
        // CompareId.
        return Ordeals.Find((item) => item.Location != null && loca.CompareId(item.Location.Id));
    }

    internal ModelLocation GetLocationByOrdeal(Ordeal ordeal)
    {
        return ordeal.Location != null ? ModelGame.I.Globe.Map.GetLocation(ordeal.Location.Id) : null;
    }

    /// <summary>
    /// Opened and not completed, whether or not accepted, which is broader than Ordeal.IsActive.
    /// </summary>
    public List<Ordeal> GetActiveOrdeals()
    {
        var result = new List<Ordeal>();
        foreach (var ordeal in Ordeals)
        {
            if (ordeal.IsOpened && !ordeal.IsCompleted)
                result.Add(ordeal);
        }
        return result;
    }

    public List<Ordeal> Ordeals
    {
        get;
        private set;
    }

    public List<Ordeal> FinishedOrdeals
    {
        get { return _finishedOrdeals; }
    }
    
    /// <summary>
    /// Posts the News event only when the flag goes from false to true.
    /// </summary>
    public void NewsUpdated()
    {
        if (HasNews)
            return;
        HasNews = true;
        CommandsStreams.Main.OnNext(new ModelOrdealsEvent(this, ModelOrdealsEvent.EventTypeE.News, null));
    }

    /// <summary>
    /// Posts NewsAccepted only when the flag goes from true to false.
    /// </summary>
    public void NewsAccepted()
    {
        if (!HasNews)
            return;
        HasNews = false;
        CommandsStreams.Main.OnNext(new ModelOrdealsEvent(this, ModelOrdealsEvent.EventTypeE.NewsAccepted, null));
    }

    public bool HasNews
    {
        get;
        private set;
    }

    /// <summary>
    /// Every field starts at the -1 sentinel, which also satisfies the out parameter before it is
    /// passed by ref. Each opened, uncompleted and accepted ordeal then folds in its threshold.
    /// Example for TotalDamages with target 1000 and thresholds 500 then 1200: -1 becomes 500, then
    /// 1200 because it is 200 away versus 500.
    /// </summary>
    public void GetNearStats(out NearStats stats, NearStats target)
    {
        stats.ShieldAbsorbed = -1;
        stats.Survival = -1;
        stats.DamagePerSecond = -1;
        stats.TotalDamages = -1;
        stats.TotalDamagesPlayer = -1;
        stats.TotalDamagesAlly = -1;
        stats.PsyShotAddedHealth = -1;
        var ordeals = GetActiveOrdeals();
        foreach (var ordeal in ordeals)
        {
            if (ordeal.IsActive)
            {
                ordeal.GetNearStats(ref stats, target);
            }
        }
    }
    
    /// <summary>
    /// Each ordeal is saved as its id plus its progress fields, so loading can match records to
    /// ordeals by id.
    /// </summary>
    public static void Write(JsonSaver save, ModelOrdeals model)
    {
        save.Add("hasNews", model.HasNews);
        var list = save.AddList("ordeals");
        foreach (var item in model.Ordeals)
        {
            var ls = list.AddListElement();
            ls.Add("id", item.Id);
            Ordeal.Write(ls, item);
        }
    }

    public static void Read(Dictionary<string, object> json, ModelOrdeals model)
    {
        if (model == null) return;
        var hasNews = JsonUtils.JsonGetBool("hasNews", json, false);
        // Records whose id has no ordeal get a null ordeal and are skipped by Ordeal.Read.
        foreach (Dictionary<string, object> item in (List<object>)json["ordeals"])
        {
            var id = JsonUtils.JsonGetInt("id", item);
            var ordeal = model != null ? model.GetOrdeal(id) : null;
            Ordeal.Read(item, ordeal);
        }
        // The news flag is applied after the ordeal records, set directly without posting an
        // event.
        model.HasNews = hasNews;
    }

    /// <summary>
    /// Layout: news flag, record count, then for each ordeal its id followed by the three fields
    /// that Ordeal.Write emits.
    /// </summary>
    public static void Write(BinaryWriter sw, ModelOrdeals model)
    {
        sw.Write(model.HasNews);
        sw.Write(model.Ordeals.Count);
        for (int i = 0; i < model.Ordeals.Count; i++)
        {
            var item = model.Ordeals[i];
            sw.Write(item.Id);
            Ordeal.Write(sw, item);
        }
    }

    /// <summary>
    /// Consumes the whole block even when model is null or an id is unknown, keeping the reader
    /// aligned for whatever follows.
    /// </summary>
    public static void Read(BinaryReader sr, ModelOrdeals model)
    {
        bool hasNews = sr.ReadBoolean();
        int cnt = sr.ReadInt32();
        for (int i = 0; i < cnt; i++)
        {
            var id = sr.ReadInt32();
            var ordeal = model != null ? model.GetOrdeal(id) : null;
            Ordeal.Read(sr, ordeal);
        }
        if (model != null)
            model.HasNews = hasNews;
    }
}
