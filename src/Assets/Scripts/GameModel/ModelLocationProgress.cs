/*
 * Builds one win reward for each item in the location's base reward list, each tied to a
 * percentage of the location's bots that must be killed. Rewards complete as kills are reported
 * and can then be taken once into the warehouse. Each stage publishes a ModelLocationProgressEvent
 * on the main command stream. Completion and taken flags are saved as a list and restored by
 * position, so the order from Invalidate's sort must be the same when saving and when loading.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.GameModel;
using UnityEngine;

namespace Evolution.GameModel
{
    /// <summary>
    /// Carries the progress model, the stage reached and the reward concerned; Reward publishes it
    /// on CommandsStreams.Main.
    /// </summary>
    public sealed class ModelLocationProgressEvent : Protocols.Command
    {
        public enum EventTypeE
        {
            RewardCompleted,
            RewardTaken,
            RewardProgressRefresh
        }

        public ModelLocationProgressEvent(ModelLocationProgress model, EventTypeE eventType, ModelLocationProgress.Reward reward)
        {
            Model = model;
            EventType = eventType;
            Reward = reward;
        }

        internal ModelLocationProgress Model { get; private set; }
        public EventTypeE EventType { get; private set; }
        public ModelLocationProgress.Reward Reward { get; private set; }
    }


    public class ModelLocationProgress
    {
        public readonly List<Reward> Rewards = new List<Reward>();
        internal readonly ModelLocation Location;

        internal ModelLocationProgress(ModelLocation location)
        {
            Location = location;
            Invalidate();
        }

        /// <summary>
        /// Rebuilds all rewards and drops any completion or taken state. Reward i takes its
        /// threshold from the Key of the i-th LocationWinsReward setting, and any reward past that
        /// array's end gets 100. For example, settings keyed 30 and 60 with three base rewards give
        /// 30, 60 and 100. RefreshCondition runs on each new reward, so rewards that are already
        /// met complete at once and publish RewardCompleted.
        /// </summary>
        public void Invalidate()
        {
            Rewards.Clear();
            var ws = ModelGame.I.ServerData.Settings.LocationWinsReward;
            for (int i = 0; i < Location.BaseData.WinsReward.Length; i++)
            {
                var is100 = i >= ws.Length;
                var reward = new Reward(this, Location.BaseData.WinsReward[i], is100 ? 100 : ws[i].Key);
                reward.RefreshCondition();
                Rewards.Add(reward);
            }


            // Ascending percent order lets GetActiveReward return the lowest untaken reward. Read
            // also maps saved entries onto this sorted order.
            Rewards.Sort((a, b) => a.Percent.CompareTo(b.Percent));
        }

        public void Restart()
        {
            Invalidate();
        }

        /// <summary>
        /// Returns the first untaken reward by percent, which may not be completed yet; returns
        /// null once every reward is taken.
        /// </summary>
        public Reward GetActiveReward()
        {
            return Rewards.Find(a => !a.Taken);
        }



        /// <summary>
        /// Each reward rechecks itself against the location's total kill count; the list passed in
        /// is not read by Reward.
        /// </summary>
        internal void OnUnitsKilled(List<ModelLocation.UnitGroupData> units)
        {
            foreach (var reward in Rewards)
                reward.OnUnitDead(units);
        }

        public ServerData.Npc Npc { get { return Utils.FirstOrDefaultValue(ModelGame.I.ServerData.Npcs); } }
        public ServerData.ItemCount[] WinsReward { get { return Location.BaseData.WinsReward; } }
        public ServerData.ItemCount[] ItemsReward { get { return Location.BaseData.ItemsReward; } }
        /// <summary>
        /// Converts each reward item into a PriceCount that keeps its storage, item id and count.
        /// </summary>
        public ServerData.PriceCount[] PricesReward { get { return Utils.ConvertAll(ItemsReward, a => new ServerData.PriceCount(a.Storage, a.Item.Id, a.Count)); } }
        public ServerData.BuildingCount[] BuildingItems {
            get
            {
                var items = new List<ServerData.BuildingCount>();
                foreach (var b in Location.Buildings)
                    items.Add(new ServerData.BuildingCount(Location.BaseData.Storage, b.Building == null ? -1 : b.Building.Id, 0));
                return items.ToArray();
            }
        }
        public ServerData.Player[] NpcList
        {
            get
            {
                var items = new List<ServerData.Player>();
                foreach (var i in Location.Data.NpcList)
                    if (i.Player != null)
                        items.Add(i.Player);
                return items.ToArray();
            }
        }

        public void Write(JsonSaver save)
        {
            var s = save.AddList("rewards");
            foreach (var reward in Rewards)
            {
                var js = s.AddListElement();
                reward.Write(js);
            }
        }

        /// <summary>
        /// Saved entries are matched to rewards by index, and extra saved entries are skipped.
        /// RefreshCondition after each read lets a reward saved as incomplete complete now if
        /// current kills already meet its threshold.
        /// </summary>
        public void Read(Dictionary<string, object> json)
        {
            if (json == null)
                return;

            var jrs = JsonUtils.GetList(json, "rewards");
            int id = 0;
            if (jrs != null)
                foreach (Dictionary<string, object> jr in jrs)
                {
                    var r = id >= Rewards.Count ? null : Rewards[id];
                    if (r != null)
                    {
                        r.Read(jr);
                        r.RefreshCondition();
                    }
                    id++;
                }
        }

        public class Reward
        {
            public readonly ModelLocationProgress Owner;
            public readonly ServerData.ItemCount Data;

            public Reward(ModelLocationProgress owner, ServerData.ItemCount data, int percent)
            {
                Owner = owner;
                Data = data;
                Percent = percent;
                IsCompleted = false;
                Taken = false;
            }
            public int Percent { get; private set; }

            /// <summary>
            /// Only incomplete rewards recheck. A reward that completes here publishes
            /// RewardCompleted from Complete and then RewardProgressRefresh.
            /// </summary>
            internal void OnUnitDead(List<ModelLocation.UnitGroupData> units)
            {
                if (!IsCompleted)
                {
                    RefreshCondition();
                    CommandsStreams.Main.OnNext(new ModelLocationProgressEvent(Owner, ModelLocationProgressEvent.EventTypeE.RewardProgressRefresh, this));
                }
            }

            public void RefreshCondition()
            {
                if (!IsCompleted && UnitsKilled >= UnitsTotal)
                    Complete();
            }
            /// <summary>
            /// A terraformed location counts as fully killed. Otherwise kills are capped at
            /// UnitsTotal, so progress never passes the target.
            /// </summary>
            public int UnitsKilled { get { return Owner.Location.IsTerraformed ? UnitsTotal : Mathf.Min(Owner.Location.GetUnitKilledCount(), UnitsTotal); } }
            /// <summary>
            /// The target is the Percent share of the location's bot count, as computed by
            /// Utils.GetPercent.
            /// </summary>
            public int UnitsTotal { get { return Utils.GetPercent(Owner.Location.BaseData.Bots.Length, Percent); } }
            public void Complete()
            {
                if (IsCompleted)
                    return;
                IsCompleted = true;
                CommandsStreams.Main.OnNext(new ModelLocationProgressEvent(Owner, ModelLocationProgressEvent.EventTypeE.RewardCompleted, this));
            }
            public bool IsCompleted { get; private set; }

            /// <summary>
            /// The guard makes the grant happen at most once and only after completion. The
            /// warehouse total is read after adding, so the popup shows the new amount at the
            /// sender's screen point.
            /// </summary>
            public void Take(Transform sender)
            {
                if (Taken || !IsCompleted)
                    return;
                Taken = true;
                ModelGame.I.Warehouse.AddResources(Data.Item, Data.Count, "");
                var totalCount = ModelGame.I.Warehouse.GetTotalCount(Data.Item);
                GUIController.I.ShowItemPopup(Data.Item, Data.Count, totalCount, false, GUIController.CalculateScreenPoint(sender), false);

                CommandsStreams.Main.OnNext(new ModelLocationProgressEvent(Owner, ModelLocationProgressEvent.EventTypeE.RewardTaken, this));
            }
            public bool Taken { get; private set; }

            public void Write(JsonSaver save)
            {
                save.Add("isCompleted", IsCompleted);
                save.Add("taken", Taken);
            }

            /// <summary>
            /// Both flags are overwritten from the save entry, using JsonGetBool's result when a
            /// key is absent.
            /// </summary>
            public void Read(Dictionary<string, object> json)
            {
                IsCompleted = JsonUtils.JsonGetBool("isCompleted", json);
                Taken = JsonUtils.JsonGetBool("taken", json);
            }
        }
    }
}
