/*
 * Builds read-only records from server data. Each class takes a parsed JSON dictionary, a copy of
 * another instance, or explicit values; it keeps strings, flags and link ids in readonly fields,
 * and keeps integer amounts in Common.IntEx holders reached through private-set properties. Links
 * to other records are stored only as integer ids, and properties such as UnitGroup, Npc, Reward,
 * Bot, Tag and Item resolve them through Utils.GetFrom against the shared Storage on each read.
 * Instances nests a mission chain: MissionsList holds Missions, each Mission holds ConditionBind
 * entries, and each ConditionBind sets at most one condition object, chosen by its "choice"
 * string.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Common = Assets.Plugins.Common;

namespace ServerData {
  //********
  // Instances
  public class Instances: ServerDataEntry {
    /// <summary>
    /// Shared lookup source for the id-based link properties; every nested object this class builds
    /// receives this same Storage.
    /// </summary>
    internal readonly Storage Storage;
    internal readonly string Title;
    internal readonly string Picture;
    /// <summary>
    /// Each integer value is exposed through a property that reads and writes its own Common.IntEx
    /// holder; the setter is private, so only this class's constructors change it.
    /// </summary>
    internal int MinLevel { get { return MinLevel_countable_helper__.Val; } private set { MinLevel_countable_helper__.Val = value; } }
    internal int MaxLevelWithoutPenalty { get { return MaxLevelWithoutPenalty_countable_helper__.Val; } private set { MaxLevelWithoutPenalty_countable_helper__.Val = value; } }
    internal int Cooldown { get { return Cooldown_countable_helper__.Val; } private set { Cooldown_countable_helper__.Val = value; } }
    internal int DiffLevel { get { return DiffLevel_countable_helper__.Val; } private set { DiffLevel_countable_helper__.Val = value; } }
    /// <summary>
    /// Holders are created per instance in field initializers, which run before any constructor
    /// body, so every constructor can assign Val directly.
    /// </summary>
    readonly Common.IntEx MinLevel_countable_helper__ = Common.IntEx.Create();
    readonly Common.IntEx MaxLevelWithoutPenalty_countable_helper__ = Common.IntEx.Create();
    readonly Common.IntEx Cooldown_countable_helper__ = Common.IntEx.Create();
    readonly Common.IntEx DiffLevel_countable_helper__ = Common.IntEx.Create();
    /// <summary>
    /// Raw unit group id as read from data or passed in; parsing stores 0 when the key is absent.
    /// </summary>
    readonly int _UnitGroup;
    /// <summary>
    /// Resolved by Utils.GetFrom from Storage.UnitsGroups on every read; this class caches nothing,
    /// so the result follows whatever Storage holds at the time.
    /// </summary>
    internal UnitsGroup UnitGroup { get { return Utils.GetFrom(this, Storage.UnitsGroups, _UnitGroup, "UnitGroup"); } }
    readonly int _Npc;
    internal Npc Npc { get { return Utils.GetFrom(this, Storage.Npcs, _Npc, "Npc"); } }
    internal readonly string Info;
    internal readonly string Arena;
    internal readonly string QuestListPicture;
    /// <summary>
    /// Built eagerly from the missionChain sub-dictionary during parsing; the copy constructor
    /// shares the same MissionsList object rather than duplicating it.
    /// </summary>
    internal readonly MissionsList MissionChain;

    /// <summary>
    /// Copies field by field. Each IntEx value is copied into this instance's own holder, so the
    /// two objects never share holders, while Storage and MissionChain are shared references.
    /// </summary>
    internal Instances(Instances other): base(other.Id) {
      Storage = other.Storage;
      Title = other.Title;
      Picture = other.Picture;
      MinLevel_countable_helper__.Val = other.MinLevel_countable_helper__.Val;
      MaxLevelWithoutPenalty_countable_helper__.Val = other.MaxLevelWithoutPenalty_countable_helper__.Val;
      Cooldown_countable_helper__.Val = other.Cooldown_countable_helper__.Val;
      DiffLevel_countable_helper__.Val = other.DiffLevel_countable_helper__.Val;
      _UnitGroup = other._UnitGroup;
      _Npc = other._Npc;
      Info = other.Info;
      Arena = other.Arena;
      QuestListPicture = other.QuestListPicture;
      MissionChain = other.MissionChain;
    }

    /// <summary>
    /// Parses one record from a JSON object, with the last argument of each read as the fallback:
    /// empty string for text, 0 for numbers and link ids. Example: a hash holding only title and
    /// minLevel 5 yields MinLevel 5, Cooldown 0 and UnitGroup id 0.
    /// </summary>
    internal Instances(
        int id, Storage storage, Dictionary<string, object> hash
    ):
        base(id)
    {
      Storage = storage;
      var vs = new JsonUtils.GetValues(null, hash);
      vs.Get(out Title, "title", string.Empty);
      vs.Get(out Picture, "picture", string.Empty);
      // Counted values go through JsonUtils.JsonGetInt straight into the holders, because a
      // property cannot be passed as an out argument the way the readonly fields are above.
      MinLevel_countable_helper__.Val = JsonUtils.JsonGetInt("minLevel", hash, 0);
      MaxLevelWithoutPenalty_countable_helper__.Val = JsonUtils.JsonGetInt("maxLevelWithoutPenalty", hash, 0);
      Cooldown_countable_helper__.Val = JsonUtils.JsonGetInt("cooldown", hash, 0);
      DiffLevel_countable_helper__.Val = JsonUtils.JsonGetInt("diffLevel", hash, 0);
      vs.Get(out _UnitGroup, "unitGroup", 0);
      vs.Get(out _Npc, "npc", 0);
      vs.Get(out Info, "info", string.Empty);
      vs.Get(out Arena, "arena", string.Empty);
      vs.Get(out QuestListPicture, "questListPicture", string.Empty);
      // The missionChain value is handed to MissionsList, whose constructor calls ContainsKey on
      // it, so parsing depends on this key yielding a dictionary.
      Dictionary<string, object> z;
      vs.Get(out z, "missionChain");
      MissionChain = new MissionsList(storage, z);
    }

    /// <summary>
    /// Builds a record from explicit values; UnitGroup_ and Npc_ are raw ids stored without any
    /// check, and only IsAllLinksValid tests whether they resolve.
    /// </summary>
    internal Instances(
        Storage storage, int id, string Title_, string Picture_, int MinLevel_, int MaxLevelWithoutPenalty_, int Cooldown_, int DiffLevel_, int UnitGroup_, int Npc_, string Info_, string Arena_, string QuestListPicture_, MissionsList MissionChain_
    ):
        base(id)
    {
      Storage = storage;
      Title = Title_;
      Picture = Picture_;
      MinLevel = MinLevel_;
      MaxLevelWithoutPenalty = MaxLevelWithoutPenalty_;
      Cooldown = Cooldown_;
      DiffLevel = DiffLevel_;
      _UnitGroup = UnitGroup_;
      _Npc = Npc_;
      Info = Info_;
      Arena = Arena_;
      QuestListPicture = QuestListPicture_;
      MissionChain = MissionChain_;
    }

    /// <summary>
    /// Prints the stored ids for UnitGroup and Npc instead of the resolved objects, so formatting
    /// does no Storage lookup; the cast on MissionChain selects the object overload of
    /// Utils.ToString.
    /// </summary>
    public override string ToString() {
      return string.Format(
        "Title={0}, Picture={1}, MinLevel={2}, MaxLevelWithoutPenalty={3}, Cooldown={4}, DiffLevel={5}, UnitGroup={6}, Npc={7}, Info={8}, Arena={9}, QuestListPicture={10}, MissionChain={11}"
        , Utils.ToString(Title), Utils.ToString(Picture), Utils.ToString(MinLevel), Utils.ToString(MaxLevelWithoutPenalty), Utils.ToString(Cooldown), Utils.ToString(DiffLevel), Utils.ToString(_UnitGroup), Utils.ToString(_Npc), Utils.ToString(Info), Utils.ToString(Arena), Utils.ToString(QuestListPicture), Utils.ToString((object)MissionChain)
      );
    }

    /// <summary>
    /// Checks the unit group before the npc and returns false at the first id that Storage cannot
    /// resolve; the mission chain is not visited here.
    /// </summary>
    internal bool IsAllLinksValid() {
      if (!Utils.IsGetFromValid(Storage.UnitsGroups, _UnitGroup, "UnitGroup")) return false;
      if (!Utils.IsGetFromValid(Storage.Npcs, _Npc, "Npc")) return false;
      return true;
    }

    /// <summary>
    /// Ordered list of the missions of one chain, together with the Storage their links resolve
    /// against.
    /// </summary>
    internal class MissionsList {
      internal readonly Storage Storage;
      internal readonly List<Mission> Missions = new List<Mission>();

      /// <summary>
      /// Builds one Mission from each value of the missions dictionary. The keys are discarded, and
      /// the order is the dictionary's enumeration order. Without a missions key the list stays
      /// empty. The value must be a dictionary, because the as cast gives null for any other type
      /// and the foreach then fails.
      /// </summary>
      internal MissionsList(
          Storage storage, Dictionary<string, object> data
      ) {
        Storage = storage;
        Missions = new List<Mission>();
        if (data.ContainsKey("missions")) {
          foreach (var row in (data["missions"] as Dictionary<string, object>)) {
            Missions.Add(new Mission(storage, row.Value as Dictionary<string, object>));
          }
        }
      }

      /// <summary>
      /// Keeps the given list object itself, so later changes the caller makes to that list show up
      /// in Missions.
      /// </summary>
      internal MissionsList(
          Storage storage, List<Mission> missions
      ) {
        Storage = storage;
        Missions = missions;
      }

      /// <summary>
      /// One mission: its list of conditions, a reward item id, and a count range read from
      /// minCount and maxCount.
      /// </summary>
      internal class Mission: IIsAllLinksValid {
        internal readonly Storage Storage;
        internal readonly List<ConditionBind> Conditions = new List<ConditionBind>();
        internal int MaxCount { get { return MaxCount_countable_helper__.Val; } private set { MaxCount_countable_helper__.Val = value; } }
        internal int MinCount { get { return MinCount_countable_helper__.Val; } private set { MinCount_countable_helper__.Val = value; } }
        readonly Common.IntEx MaxCount_countable_helper__ = Common.IntEx.Create();
        readonly Common.IntEx MinCount_countable_helper__ = Common.IntEx.Create();
        readonly int _Reward;
        /// <summary>
        /// Resolves the reward id against Storage.Items on every read, passing "Instances" as the
        /// label to Utils.GetFrom.
        /// </summary>
        internal Item Reward { get { return Utils.GetFrom(Storage.Items, _Reward, "Instances"); } }

        /// <summary>
        /// Conditions are built from the values of the conditions dictionary before the reward and
        /// counts are read. A missing conditions key leaves the list empty, and missing numbers
        /// become 0.
        /// </summary>
        internal Mission(
            Storage storage, Dictionary<string, object> data
        ) {
          Storage = storage;
          Conditions = new List<ConditionBind>();
          if (data.ContainsKey("conditions")) {
            foreach (var row in (data["conditions"] as Dictionary<string, object>)) {
              Conditions.Add(new ConditionBind(storage, row.Value as Dictionary<string, object>));
            }
          }
          _Reward = JsonUtils.JsonGetInt("reward", data, 0);
          MinCount_countable_helper__.Val = JsonUtils.JsonGetInt("minCount", data, 0);
          MaxCount_countable_helper__.Val = JsonUtils.JsonGetInt("maxCount", data, 0);
        }

        /// <summary>
        /// A null reward is stored as id 0; the conditions list is kept by reference, not copied.
        /// </summary>
        internal Mission(
            Storage storage, List<ConditionBind> conditions, Item reward, int minCount, int maxCount
        ) {
          Storage = storage;
          Conditions = conditions;
          _Reward = reward == null ? 0 : reward.Id;
          MinCount_countable_helper__.Val = minCount;
          MaxCount_countable_helper__.Val = maxCount;
        }

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an IIsAllLinksValid
        /// reference; it checks the reward id alone.
        /// </summary>
        bool IIsAllLinksValid.IsAllLinksValid() {
          if (!Utils.IsGetFromValid(Storage.Items, _Reward, "Instances")) return false;
          return true;
        }


        /// <summary>
        /// Holds one condition as a set of seven nullable fields; when built from data, at most one
        /// field is set, and the rest stay null.
        /// </summary>
        internal class ConditionBind {
          internal readonly Storage Storage;
          internal readonly ConditionKillBot CondKillBot;
          internal readonly ConditionKillTagBot CondKillTagBot;
          internal readonly ConditionKillSniperShot CondKillSniperShot;
          internal readonly ConditionKillPsyShot CondKillPsyShot;
          internal readonly ConditionWave CondWave;
          internal readonly ConditionKillWeapon CondKillWeapon;
          internal readonly ConditionKillWeaponTag CondKillWeaponTag;

          /// <summary>
          /// Compares data["choice"] against each known name in turn and builds only the matching
          /// condition, from the same dictionary. The dictionary indexer throws
          /// KeyNotFoundException when choice is absent, and an unknown choice leaves every field
          /// null. Example: choice "condWave" with count 3 gives CondWave.Count 3, with the other
          /// six fields null.
          /// </summary>
          internal ConditionBind(
              Storage storage, Dictionary<string, object> data
          ) {
              Storage = storage;
            if (data["choice"].ToString() == "condKillBot")
              CondKillBot = new ConditionKillBot(storage, data);
            if (data["choice"].ToString() == "condKillTagBot")
              CondKillTagBot = new ConditionKillTagBot(storage, data);
            if (data["choice"].ToString() == "condKillSniperShot")
              CondKillSniperShot = new ConditionKillSniperShot(storage, data);
            if (data["choice"].ToString() == "condKillPsyShot")
              CondKillPsyShot = new ConditionKillPsyShot(storage, data);
            if (data["choice"].ToString() == "condWave")
              CondWave = new ConditionWave(storage, data);
            if (data["choice"].ToString() == "condKillWeapon")
              CondKillWeapon = new ConditionKillWeapon(storage, data);
            if (data["choice"].ToString() == "condKillWeaponTag")
              CondKillWeaponTag = new ConditionKillWeaponTag(storage, data);
          }

          /// <summary>
          /// Takes already built conditions as given; this constructor does not require that only
          /// one of them be non-null.
          /// </summary>
          internal ConditionBind(
              Storage storage, ConditionKillBot condKillBot, ConditionKillTagBot condKillTagBot, ConditionKillSniperShot condKillSniperShot, ConditionKillPsyShot condKillPsyShot, ConditionWave condWave, ConditionKillWeapon condKillWeapon, ConditionKillWeaponTag condKillWeaponTag
          ) {
            Storage = storage;
            CondKillBot = condKillBot;
            CondKillTagBot = condKillTagBot;
            CondKillSniperShot = condKillSniperShot;
            CondKillPsyShot = condKillPsyShot;
            CondWave = condWave;
            CondKillWeapon = condKillWeapon;
            CondKillWeaponTag = condKillWeaponTag;
          }

          /// <summary>
          /// Holds a unit id resolved against Storage.Units, a count, and the snipeShot flag.
          /// </summary>
          internal class ConditionKillBot: IIsAllLinksValid {
            internal readonly Storage Storage;
            internal int Count { get { return Count_countable_helper__.Val; } private set { Count_countable_helper__.Val = value; } }
            readonly Common.IntEx Count_countable_helper__ = Common.IntEx.Create();
            internal readonly bool SnipeShot;
            readonly int _Bot;
            internal Unit Bot { get { return Utils.GetFrom(Storage.Units, _Bot, "Instances"); } }

            /// <summary>
            /// A missing bot or count becomes 0, and a missing snipeShot becomes false.
            /// </summary>
            internal ConditionKillBot(
                Storage storage, Dictionary<string, object> data
            ) {
              Storage = storage;
                _Bot = JsonUtils.JsonGetInt("bot", data, 0);
              Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
                SnipeShot = JsonUtils.JsonGet<bool>("snipeShot", data, false);
            }

            /// <summary>
            /// A null bot is stored as id 0.
            /// </summary>
            internal ConditionKillBot(
                Storage storage, Unit bot, int count, bool snipeShot
            ) {
              Storage = storage;
              _Bot = bot == null ? 0 : bot.Id;
              Count_countable_helper__.Val = count;
              SnipeShot = snipeShot;
            }

            /// <summary>
            /// Valid only when the bot id resolves in Storage.Units.
            /// </summary>
            bool IIsAllLinksValid.IsAllLinksValid() {
              if (!Utils.IsGetFromValid(Storage.Units, _Bot, "Instances")) return false;
              return true;
            }

          }

          /// <summary>
          /// Same shape as ConditionKillBot, but its id points into Storage.BotTags instead of
          /// Storage.Units.
          /// </summary>
          internal class ConditionKillTagBot: IIsAllLinksValid {
            internal readonly Storage Storage;
            internal int Count { get { return Count_countable_helper__.Val; } private set { Count_countable_helper__.Val = value; } }
            readonly Common.IntEx Count_countable_helper__ = Common.IntEx.Create();
            internal readonly bool SnipeShot;
            readonly int _Tag;
            internal BotTag Tag { get { return Utils.GetFrom(Storage.BotTags, _Tag, "Instances"); } }

            /// <summary>
            /// Reads the tag id, count and snipeShot, with fallbacks of 0, 0 and false.
            /// </summary>
            internal ConditionKillTagBot(
                Storage storage, Dictionary<string, object> data
            ) {
              Storage = storage;
              _Tag = JsonUtils.JsonGetInt("tag", data, 0);
              Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
                SnipeShot = JsonUtils.JsonGet<bool>("snipeShot", data, false);

            }

            /// <summary>
            /// A null tag is stored as id 0.
            /// </summary>
            internal ConditionKillTagBot(
                Storage storage, BotTag tag, int count, bool snipeShot
            ) {
              Storage = storage;
              _Tag = tag == null ? 0 : tag.Id;
              Count_countable_helper__.Val = count;
              SnipeShot = snipeShot;
            }

            /// <summary>
            /// Valid only when the tag id resolves in Storage.BotTags.
            /// </summary>
            bool IIsAllLinksValid.IsAllLinksValid() {
              if (!Utils.IsGetFromValid(Storage.BotTags, _Tag, "Instances")) return false;
              return true;
            }

          }

          /// <summary>
          /// Carries only a count, so it has no links to check and does not implement
          /// IIsAllLinksValid.
          /// </summary>
          internal class ConditionKillSniperShot {
            internal readonly Storage Storage;
            internal int Count { get { return Count_countable_helper__.Val; } private set { Count_countable_helper__.Val = value; } }
            readonly Common.IntEx Count_countable_helper__ = Common.IntEx.Create();

            internal ConditionKillSniperShot(
                Storage storage, Dictionary<string, object> data
            ) {
              Storage = storage;
              // A missing count becomes 0.
              Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionKillSniperShot(
                Storage storage, int count
            ) {
              Storage = storage;
              Count_countable_helper__.Val = count;
            }
          }

          /// <summary>
          /// Count-only condition like ConditionKillSniperShot, with no links to check.
          /// </summary>
          internal class ConditionKillPsyShot {
            internal readonly Storage Storage;
            internal int Count { get { return Count_countable_helper__.Val; } private set { Count_countable_helper__.Val = value; } }
            readonly Common.IntEx Count_countable_helper__ = Common.IntEx.Create();

            internal ConditionKillPsyShot(
                Storage storage, Dictionary<string, object> data
            ) {
              Storage = storage;
              Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionKillPsyShot(
                Storage storage, int count
            ) {
              Storage = storage;
              Count_countable_helper__.Val = count;
            }
          }

          /// <summary>
          /// Count-only condition; the count falls back to 0 when absent from data.
          /// </summary>
          internal class ConditionWave {
            internal readonly Storage Storage;
            internal int Count { get { return Count_countable_helper__.Val; } private set { Count_countable_helper__.Val = value; } }
            readonly Common.IntEx Count_countable_helper__ = Common.IntEx.Create();

            internal ConditionWave(
                Storage storage, Dictionary<string, object> data
            ) {
              Storage = storage;
              Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionWave(
                Storage storage, int count
            ) {
              Storage = storage;
              Count_countable_helper__.Val = count;
            }
          }

          /// <summary>
          /// Holds an item id, resolved against Storage.Items, and a count.
          /// </summary>
          internal class ConditionKillWeapon: IIsAllLinksValid {
            internal readonly Storage Storage;
            internal int Count { get { return Count_countable_helper__.Val; } private set { Count_countable_helper__.Val = value; } }
            readonly Common.IntEx Count_countable_helper__ = Common.IntEx.Create();
            readonly int _Item;
            internal Item Item { get { return Utils.GetFrom(Storage.Items, _Item, "Instances"); } }

            internal ConditionKillWeapon(
                Storage storage, Dictionary<string, object> data
            ) {
              Storage = storage;
              _Item = JsonUtils.JsonGetInt("item", data, 0);
              Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionKillWeapon(
                Storage storage, Item item, int count
            ) {
              Storage = storage;
              // A null item is stored as id 0.
              _Item = item == null ? 0 : item.Id;
              Count_countable_helper__.Val = count;
            }

            /// <summary>
            /// Valid only when the item id resolves in Storage.Items.
            /// </summary>
            bool IIsAllLinksValid.IsAllLinksValid() {
              if (!Utils.IsGetFromValid(Storage.Items, _Item, "Instances")) return false;
              return true;
            }

          }

          /// <summary>
          /// Uses a weapon category enum instead of an id, so there is nothing to resolve in
          /// Storage.
          /// </summary>
          internal class ConditionKillWeaponTag {
            /// <summary>
            /// None is the first member, so it is the enum's default value.
            /// </summary>
            public enum WeaponTypeE {
              None, Pistol, MachineGun, Shotgun, Heavygun,
            }
            internal readonly Storage Storage;
            internal int Count { get { return Count_countable_helper__.Val; } private set { Count_countable_helper__.Val = value; } }
            readonly Common.IntEx Count_countable_helper__ = Common.IntEx.Create();
            internal readonly WeaponTypeE Tag;

            internal ConditionKillWeaponTag(
                Storage storage, Dictionary<string, object> data
            ) {
              Storage = storage;
              // The tag string is matched case-sensitively against four names, and any other value
              // leaves Tag at its default, None. Example: "Shotgun" gives Shotgun, while "shotgun"
              // gives None.
              var h = JsonUtils.JsonGet<string>("tag", data);
              if (h == "Pistol") Tag = WeaponTypeE.Pistol;
              if (h == "MachineGun") Tag = WeaponTypeE.MachineGun;
              if (h == "Shotgun") Tag = WeaponTypeE.Shotgun;
              if (h == "Heavygun") Tag = WeaponTypeE.Heavygun;
              Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal ConditionKillWeaponTag(
                Storage storage, WeaponTypeE tag, int count
            ) {
              Storage = storage;
              Tag = tag;
              Count_countable_helper__.Val = count;
            }
          }
        }
      }
    }
  }

  //********
  // ItemCount
  public class ItemCount {
    /// <summary>
    /// Pairs an item id with a count; Storage is needed only to resolve the item.
    /// </summary>
    internal readonly Storage Storage;
    internal int Count { get { return Count_countable_helper__.Val; } private set { Count_countable_helper__.Val = value; } }
    readonly Common.IntEx Count_countable_helper__ = Common.IntEx.Create();
    readonly int _Item;
    /// <summary>
    /// Looked up in Storage.Items on each read; only the id is kept.
    /// </summary>
    internal Item Item { get { return Utils.GetFrom(Storage.Items, _Item, "Item"); } }

    /// <summary>
    /// Copies the item id, and copies the count value into this object's own holder; Storage is
    /// shared.
    /// </summary>
    internal ItemCount(ItemCount other) {
      Storage = other.Storage;
      _Item = other._Item;
      Count_countable_helper__.Val = other.Count_countable_helper__.Val;
    }

    /// <summary>
    /// Reads item and count, each falling back to 0 when absent.
    /// </summary>
    internal ItemCount(
        Storage storage, Dictionary<string, object> hash
    ) {
      Storage = storage;
      var vs = new JsonUtils.GetValues(null, hash);
      vs.Get(out _Item, "item", 0);
      Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", hash, 0);
    }

    /// <summary>
    /// Item_ is a raw id stored without a check; Count_ goes through the private property setter
    /// into the holder.
    /// </summary>
    internal ItemCount(
        Storage storage, int Item_, int Count_
    ) {
      Storage = storage;
      _Item = Item_;
      Count = Count_;
    }

    /// <summary>
    /// Shows the raw item id rather than the resolved item, so no lookup happens.
    /// </summary>
    public override string ToString() {
      return string.Format("Item={0}, Count={1}", Utils.ToString(_Item), Utils.ToString(Count));
    }

    /// <summary>
    /// True only when the item id resolves in Storage.Items.
    /// </summary>
    internal bool IsAllLinksValid() {
      if (!Utils.IsGetFromValid(Storage.Items, _Item, "Item")) return false;
      return true;
    }
  }

  //********
  // ItemCountMinMax
  public class ItemCountMinMax {
    /// <summary>
    /// Item id with a minimum and maximum count; the bounds are stored as given, and nothing here
    /// requires MinCount to be at most MaxCount.
    /// </summary>
    internal readonly Storage Storage;
    internal int MaxCount { get { return MaxCount_countable_helper__.Val; } private set { MaxCount_countable_helper__.Val = value; } }
    internal int MinCount { get { return MinCount_countable_helper__.Val; } private set { MinCount_countable_helper__.Val = value; } }
    readonly Common.IntEx MaxCount_countable_helper__ = Common.IntEx.Create();
    readonly Common.IntEx MinCount_countable_helper__ = Common.IntEx.Create();
    readonly int _Item;
    internal Item Item { get { return Utils.GetFrom(Storage.Items, _Item, "Item"); } }

    /// <summary>
    /// Copies the id, and copies both bounds into this object's own holders.
    /// </summary>
    internal ItemCountMinMax(ItemCountMinMax other) {
      Storage = other.Storage;
      _Item = other._Item;
      MinCount_countable_helper__.Val = other.MinCount_countable_helper__.Val;
      MaxCount_countable_helper__.Val = other.MaxCount_countable_helper__.Val;
    }

    /// <summary>
    /// A missing item, minCount or maxCount becomes 0. Example: a hash with item 7 and maxCount 4
    /// gives MinCount 0 and MaxCount 4.
    /// </summary>
    internal ItemCountMinMax(
        Storage storage, Dictionary<string, object> hash
    ) {
      Storage = storage;
      var vs = new JsonUtils.GetValues(null, hash);
      vs.Get(out _Item, "item", 0);
      MinCount_countable_helper__.Val = JsonUtils.JsonGetInt("minCount", hash, 0);
      MaxCount_countable_helper__.Val = JsonUtils.JsonGetInt("maxCount", hash, 0);
    }

    internal ItemCountMinMax(
        Storage storage, int Item_, int MinCount_, int MaxCount_
    ) {
      Storage = storage;
      _Item = Item_;
      MinCount = MinCount_;
      MaxCount = MaxCount_;
    }

    public override string ToString() {
      return string.Format("Item={0}, MinCount={1}, MaxCount={2}", Utils.ToString(_Item), Utils.ToString(MinCount), Utils.ToString(MaxCount));
    }

    /// <summary>
    /// True only when the item id resolves in Storage.Items.
    /// </summary>
    internal bool IsAllLinksValid() {
      if (!Utils.IsGetFromValid(Storage.Items, _Item, "Item")) return false;
      return true;
    }
  }

  //********
  // ItemProb
  public class ItemProb {
    /// <summary>
    /// Item id paired with an integer read from the prob key; the value is kept without any range
    /// check.
    /// </summary>
    internal readonly Storage Storage;
    internal int Prob { get { return Prob_countable_helper__.Val; } private set { Prob_countable_helper__.Val = value; } }
    readonly Common.IntEx Prob_countable_helper__ = Common.IntEx.Create();
    readonly int _Item;
    internal Item Item { get { return Utils.GetFrom(Storage.Items, _Item, "Item"); } }

    internal ItemProb(ItemProb other) {
      Storage = other.Storage;
      _Item = other._Item;
      Prob_countable_helper__.Val = other.Prob_countable_helper__.Val;
    }

    internal ItemProb(
        Storage storage, Dictionary<string, object> hash
    ) {
      Storage = storage;
      var vs = new JsonUtils.GetValues(null, hash);
      vs.Get(out _Item, "item", 0);
      // A missing prob becomes 0.
      Prob_countable_helper__.Val = JsonUtils.JsonGetInt("prob", hash, 0);
    }

    internal ItemProb(
        Storage storage, int Item_, int Prob_
    ) {
      Storage = storage;
      _Item = Item_;
      Prob = Prob_;
    }

    public override string ToString() {
      return string.Format("Item={0}, Prob={1}", Utils.ToString(_Item), Utils.ToString(Prob));
    }

    /// <summary>
    /// True only when the item id resolves in Storage.Items.
    /// </summary>
    internal bool IsAllLinksValid() {
      if (!Utils.IsGetFromValid(Storage.Items, _Item, "Item")) return false;
      return true;
    }
  }

  //********
  // KeyInt
  public class KeyInt {
    /// <summary>
    /// Wraps a single integer key kept in a holder like the other counted values; it has no links,
    /// so it has no IsAllLinksValid.
    /// </summary>
    internal readonly Storage Storage;
    internal int Key { get { return Key_countable_helper__.Val; } private set { Key_countable_helper__.Val = value; } }
    readonly Common.IntEx Key_countable_helper__ = Common.IntEx.Create();

    internal KeyInt(KeyInt other) {
      Storage = other.Storage;
      Key_countable_helper__.Val = other.Key_countable_helper__.Val;
    }

    internal KeyInt(
        Storage storage, Dictionary<string, object> hash
    ) {
      Storage = storage;
      var vs = new JsonUtils.GetValues(null, hash);
      // A missing key becomes 0.
      Key_countable_helper__.Val = JsonUtils.JsonGetInt("key", hash, 0);
    }

    internal KeyInt(
        Storage storage, int Key_
    ) {
      Storage = storage;
      Key = Key_;
    }

    public override string ToString() {
      return string.Format("Key={0}", Utils.ToString(Key));
    }
  }

  //********
  // KeyValueInt
  public class KeyValueInt {
    /// <summary>
    /// Pair of integers read from the key and value entries, each kept in its own holder.
    /// </summary>
    internal readonly Storage Storage;
    internal int Key { get { return Key_countable_helper__.Val; } private set { Key_countable_helper__.Val = value; } }
    internal int Value { get { return Value_countable_helper__.Val; } private set { Value_countable_helper__.Val = value; } }
    readonly Common.IntEx Key_countable_helper__ = Common.IntEx.Create();
    readonly Common.IntEx Value_countable_helper__ = Common.IntEx.Create();

    /// <summary>
    /// Copies both values into this object's own holders; Storage is shared.
    /// </summary>
    internal KeyValueInt(KeyValueInt other) {
      Storage = other.Storage;
      Key_countable_helper__.Val = other.Key_countable_helper__.Val;
      Value_countable_helper__.Val = other.Value_countable_helper__.Val;
    }

    internal KeyValueInt(
        Storage storage, Dictionary<string, object> hash
    ) {
      Storage = storage;
      var vs = new JsonUtils.GetValues(null, hash);
      // Each value falls back to 0 when its key is absent.
      Key_countable_helper__.Val = JsonUtils.JsonGetInt("key", hash, 0);
      Value_countable_helper__.Val = JsonUtils.JsonGetInt("value", hash, 0);
    }

    internal KeyValueInt(
        Storage storage, int Key_, int Value_
    ) {
      Storage = storage;
      Key = Key_;
      Value = Value_;
    }

    public override string ToString() {
      return string.Format("Key={0}, Value={1}", Utils.ToString(Key), Utils.ToString(Value));
    }
  }

}
