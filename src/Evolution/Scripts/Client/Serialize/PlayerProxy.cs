/*
 * Serializes the local player's profile (identity, best pistol and main weapon with skill
 * upgrades, grenades and heal potions, allies, turrets, countable items and radar) into JSON for
 * the set_user_data request. It handles the reply by syncing the valour rating and flagging new
 * PVP fights. In the other direction, static helpers parse the same JSON shape into a UserData
 * describing another player. ReadUserData builds that Player through CreateOpponentPlayer, the
 * allies through CreateOpponentAlly, and a randomly chosen turret through ReadTurretsData.
 * WriteItem/ReadItem and WriteTurretsData/ReadTurretsData are paired, so keys written on one side
 * must match those read on the other. All game state comes from the ModelGame.I singleton.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Common;
using static Assets.Plugins.GameModel.ModelWarehouse;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.PVP;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Collections;

#endregion

namespace Evolution.Client
{
    public class PlayerProxy : EntityProxy
    {
        /// <summary>
        /// Result of ReadUserData: the rebuilt player plus the extras parsed alongside it. AllyList
        /// and Turrets are only ever appended to, so a reused instance keeps entries from earlier
        /// reads.
        /// </summary>
        public class UserData
        {
            public String Name;
            public Player Player;
            public readonly List<Tuple<Player, PlayerRank>> AllyList = new List<Tuple<Player, PlayerRank>>();
            public int FlagId;
            public bool Radar;
            /// <summary>
            /// Read from the outer JSON object's enemy_shield_time rather than the nested user
            /// data, and fed into the turret chance roll.
            /// </summary>
            public int ShieldTime;
            /// <summary>
            /// Receives at most one turret unit per ReadUserData call, picked at random from the
            /// parsed turret list.
            /// </summary>
            public readonly List<Unit> Turrets = new List<Unit>();
        }

        /// <summary>
        /// Pairs of building id and zone name, in the shape written by WriteTurretsData and read
        /// back by ReadTurretsData.
        /// </summary>
        public class TurretsData
        {
            public readonly List<Tuple<int, string>> Turrets = new List<Tuple<int, string>>();
        }

        #region Constants

        public const string cReqTypePostPlayer = "set_user_data";
        /// <summary>
        /// Key of the list holding every ally; the firstAlly/secondAlly keys are written alongside
        /// it and serve as the fallback when reading.
        /// </summary>
        private const string JSON_KEY_ALL_ALLIES = "all_allies";
        private const string JSON_KEY_ALLY_ID = "allyId";
        private const string JSON_KEY_ALLY_RANK = "allyRank";

        #endregion

        #region Fields

        /// <summary>
        /// When true, ReadTurretsData ignores the JSON and collects every built turret on the local
        /// maps, and ReadUserData skips the chance roll so a turret is always attempted.
        /// </summary>
        private static readonly bool ForceTurret = false;

        #endregion

        #region Methods

        public PlayerProxy(GameClient client)
            : base(client)
        {
            Subscriptions.Add(CommandsStreams.Main.Subscribe<PlayerLevelChanged>(OnPlayerLevelChanged));
        }

        private void OnPlayerLevelChanged(PlayerLevelChanged msg)
        {
        }

        /// <summary>
        /// Handles the set_user_data reply. On success the response carries the player's rating and
        /// latest fight id. Either way a ModelPVPResponse is published on the client stream with
        /// the success flag, so listeners hear about failures too.
        /// </summary>
        protected override void OnPostFinished(ServerCommand cmd)
        {
            if (cmd.State == ServerCommand.StateE.Successs)
            {
                var json = cmd.ResponseData;
                // A missing rating reads as 0 and a missing fightId as -1.
                var newRating = JsonUtils.JsonGetInt("rating", json, 0);
                int fightId = JsonUtils.JsonGetInt("fightId", json, -1);
                if (ModelGame.I.Player.Valour.CurrentValue != newRating)
                    ModelGame.I.Player.SetValour(newRating);
                // A changed fight id means a fight happened since the last reply, and -1 marks
                // that no id has been seen yet. Example: stored 5 with reply 7 raises the news
                // flag, while stored -1 with reply 7 only records 7.
                if (Client.PVP.LastFightId != fightId && Client.PVP.LastFightId != -1)
                    ModelGame.I.NewsInPVP.OnNext(true);
                // Stored even when unchanged, so it becomes the baseline for the next reply.
                Client.PVP.LastFightId = fightId;
            }
            CommandsStreams.Client.OnNext(new ModelPVPResponse(Client.PVP, ModelPVPResponse.EventTypeE.PlayerProxyPost,
                                                               cmd.State == ServerCommand.StateE.Successs, null, 0,
                                                               string.Empty));
        }

        /// <summary>
        /// Writes the item id under name. When the warehouse knows a unique instance of the item,
        /// it also writes a name_skills dictionary of code/level pairs; ReadItem parses this back
        /// into an id and an upgrade list.
        /// </summary>
        private void WriteItem(String name, JsonSaver save, Item item)
        {
            save.Add(name, item.Id);
            var uitem = ModelGame.I.Warehouse.GetUniqueItem(item);
            if (uitem != null)
            {
                var skills = save.AddDict(name + "_skills");
                foreach (var upgrade in uitem.SkillUpgrades)
                {
                    var skillLevel = skills.AddDictElement();
                    skillLevel.Add("code", upgrade.Key);
                    skillLevel.Add("level", upgrade.Value.Level);
                }
            }
        }

        protected override void Write(JsonSaver save)
        {
            save.Add("id", ModelGame.I.Player.Id);
            // The name is URL-escaped here, and ReadUserData reverses it with Utils.UnEscape.
            save.Add("name", WWW.EscapeURL(ModelGame.I.Player.Name));
            save.Add("level", ModelGame.I.Player.Level.CurrentValue);
            save.Add("health", ModelGame.I.MaxHealth.CurrentValue.Val);
            save.Add("rank", ModelGame.I.Player.Rank.Id);
            save.Add("armorId", ModelGame.I.Player.BodyArmor.Id);
            save.Add("flag", Client.UserFlagId);
            Item bestPistol = null;
            Item bestMain = null;
            // Finds the highest-level pistol and the highest-level other weapon in the bag. The
            // strict comparison keeps the first one found on a level tie. Example: pistols of
            // level 3, 5 and 5 leave the first level-5 pistol.
            foreach (var element in ModelGame.I.Warehouse.Bag)
            {
                if (element.Item.Type != Item.TypeE.Weapon)
                    continue;
                if (element.Item.IsPistol())
                {
                    if (bestPistol == null || bestPistol.Level < element.Item.Level)
                        bestPistol = element.Item;
                }
                else
                {
                    if (bestMain == null || bestMain.Level < element.Item.Level)
                        bestMain = element.Item;
                }
            }
            // firstWeaponId holds the pistol and secondWeaponId the main weapon. Either key is
            // omitted when the bag has no such weapon, and ReadItem then reads it as -1.
            if (bestPistol != null)
                WriteItem("firstWeaponId", save, bestPistol);
            if (bestMain != null)
                WriteItem("secondWeaponId", save, bestMain);
            {
                var bag = save.AddDict("bag");
                foreach (var element in ModelGame.I.Warehouse.Bag)
                {
                    // Only grenades and heal potions go into bag, each with its stack count.
                    if (element.Item.Type == Item.TypeE.Grenade || element.Item.Type == Item.TypeE.HealPotion)
                    {
                        var element2 = bag.AddDictElement();
                        element2.Add("id", element.Item.Id);
                        element2.Add("count", element.Count);
                    }
                }
                {
                    // Every ally is listed here; the two picks below are also written separately
                    // under the firstAlly and secondAlly keys.
                    var listAlliesTmp = save.AddList(JSON_KEY_ALL_ALLIES);
                    foreach (var unit in ModelGame.I.Allies.Units)
                    {
                        var allyUnit = listAlliesTmp.AddListElement();
                        allyUnit.Add(JSON_KEY_ALLY_ID, unit.Id);
                        allyUnit.Add(JSON_KEY_ALLY_RANK, unit.Rank.Id);
                    }
                    var firstAlly = (ModelUnit) null;
                    var secondAlly = (ModelUnit) null;
                    // Picks two allies in one pass. A unit takes the first slot if it is in the
                    // squad, if the slot is empty, or if the current holder is out of the squad
                    // with a lower rank order (or equal order and lower player level). Whoever
                    // loses the first slot competes for the second by rank order, then level,
                    // ignoring squad status.
                    foreach (var unit in ModelGame.I.Allies.Units)
                    {
                        // Example: A (order 2), B (order 3) and C (order 1, in squad), in that
                        // order. A takes first; B displaces A, which takes second; C displaces B
                        // as an in-squad unit, and B beats A for second, leaving C first and B
                        // second.
                        var rejected = (ModelUnit) null;
                        if (unit.SquadStatus == SquadMemberStatus.InSquad || firstAlly == null ||
                            (firstAlly.SquadStatus != SquadMemberStatus.InSquad &&
                             (firstAlly.Rank.Order < unit.Rank.Order ||
                              (firstAlly.Rank.Order == unit.Rank.Order &&
                               firstAlly.GetPlayer().Level < unit.GetPlayer().Level))))
                        {
                            rejected = firstAlly;
                            firstAlly = unit;
                        }
                        else
                            rejected = unit;
                        if (rejected != null)
                        {
                            if (secondAlly == null || secondAlly.Rank.Order < rejected.Rank.Order ||
                                (secondAlly.Rank.Order == rejected.Rank.Order &&
                                 secondAlly.GetPlayer().Level < rejected.GetPlayer().Level))
                                secondAlly = rejected;
                        }
                    }
                    // Absent keys mean no ally for that slot when the data is read back.
                    if (firstAlly != null)
                    {
                        save.Add("firstAllyId", firstAlly.Id);
                        save.Add("firstAllyRank", firstAlly.Rank.Id);
                    }
                    if (secondAlly != null)
                    {
                        save.Add("secondAllyId", secondAlly.Id);
                        save.Add("secondAllyRank", secondAlly.Rank.Id);
                    }
                    // Turret buildings are stored as persist id and zone name.
                    var turretsBuildings = ModelGame.I.GetTurrets(true);
                    var turretsData = new TurretsData();
                    foreach (var turret in turretsBuildings)
                        turretsData.Turrets.Add(Tuple.Create(turret.PersistId, turret.ZoneName));
                    WriteTurretsData("turrets", save, turretsData);
                    save.Add("device_id", UnityApi.DeviceId);
                    {
                        // Countable items are written with their current count value.
                        var countable = save.AddDict("countable");
                        foreach (var item in ModelGame.I.Warehouse.CountableItems)
                        {
                            var element = countable.AddDictElement();
                            element.Add("id", item.Item.Id);
                            element.Add("count", item.Count.CurrentValue);
                        }
                    }
                    var radar = ModelGame.I.GetRadar(true);
                    // Only the presence of a radar building is sent, as a bool.
                    save.Add("radar", radar == null ? false : true);
                }
            }
        }

        protected override void Read(Dictionary<string, object> json)
        {
        }

        /// <summary>
        /// Posts with the incomeUrl argument and the set_user_data request type.
        /// </summary>
        public void Post()
        {
            Post("incomeUrl", cReqTypePostPlayer);
        }

        /// <summary>
        /// Rebuilds an opponent Player from the server template for id, overriding level, weapon
        /// and armor with the posted values. If the weapon exists in the server items, its skills
        /// are copied, and each skill with a matching upgrade code takes the upgraded value. The
        /// difference from the base value is also collected into WeaponPvPSkillsUpgrades. If the
        /// weapon id is unknown, the template's own weapon id is used instead and skills stay null.
        /// </summary>
        private static Player CreateOpponentPlayer(int id, int level, int weaponId, List<Tuple<string, int>> upgrades,
                                                   int armorId)
        {
            var unitData = ModelGame.I.ServerData.Players[id];
            Item itemData;
            ModelGame.I.ServerData.Items.TryGetValue(weaponId, out itemData);
            Skill[] newSkills = null;
            List<Skill> pvpSkills = null;
            if (itemData != null)
            {
                newSkills = new Skill[itemData.Skills.Length];
                // Copying into a new array means the replacements below leave the server item's
                // own Skills array untouched.
                for (int i = 0; i < newSkills.Length; i++)
                    newSkills[i] = itemData.Skills[i];
                for (int i = 0; i < newSkills.Length; i++)
                {
                    Skill newSkill = newSkills[i];
                    string value = newSkill.Value;
                    // The original string is kept so the upgrade delta can be computed after value
                    // is replaced.
                    string pvpValue = value;
                    Tuple<string, int> currentUpgrade =
                        upgrades.Find(
                            delegate(Tuple<string, int> newItem) { return newItem.Item1 == newSkill.SkillCode; });
                    Upgrade upgrade = null;
                    if (currentUpgrade != null)
                        upgrade = itemData.CreateUpgrade(currentUpgrade.Item1, currentUpgrade.Item2);
                    if (upgrade != null)
                    {
                        int val2 = upgrade.GetCurrentValue();
                        value = val2.ToString();
                    }
                    newSkills[i] = GeneratorUtils.CreateSkill(new Skill(newSkill.Storage, newSkill.SkillCode, value,
                                                                        newSkill.ValueHidden));
                    if (upgrade != null)
                    {
                        if (pvpSkills == null)
                            pvpSkills = new List<Skill>();
                        // Both values must parse as integers, with Int32.MinValue marking a failed
                        // parse; otherwise no delta is recorded. Example: base 10 upgraded to 14
                        // gives a skill value of 14 and a PvP delta skill of 4.
                        int base_val = Utils.TryParseAsInt(pvpValue, Int32.MinValue);
                        int val = Utils.TryParseAsInt(value, Int32.MinValue);
                        if (base_val != Int32.MinValue && val != Int32.MinValue)
                            pvpSkills.Add(GeneratorUtils.CreateSkill(new Skill(newSkill.Storage, newSkill.SkillCode,
                                                                               (val - base_val).ToString(),
                                                                               String.Empty)));
                    }
                }
            }
            else if (unitData.Weapon != null)
                weaponId = unitData.Weapon.Id;
            // A template without a PvP bag gets an empty one.
            var bag = unitData.BagInPvP ?? new BagElement[0];
            var result = new Player(ModelGame.I.ServerData, id, unitData.Title, unitData.Picture,
                                    unitData.Npc == null ? -1 : unitData.Npc.Id, fakePlayer: true, special: false,
                                    level: level, model: unitData.Model, swfName: unitData.SwfName,
                                    dialogId: unitData.Dialog == null ? -1 : unitData.Dialog.Id, weaponId: weaponId,
                                    armorUpId: unitData.ArmorUpId, armorId: armorId,
                                    soundProfile:
                                        ModelGame.I.ServerData.SoundProfiles.FindKey(unitData.SoundProfile), bag: bag,
                                    skills: newSkills, head: unitData.Head, hair: unitData.Hair,
                                    rankPricePercentsK: unitData.RankPricePercentsK, desc: unitData.Desc,
                                    meleeWeaponId: unitData.MeleeWeaponInPvP == null ? 0 : unitData.MeleeWeaponInPvP.Id,
                                    armored: unitData.Armored, healInPvP: unitData.HealInPvP);
            // Null rather than an empty array when no upgrade produced a numeric delta.
            result.WeaponPvPSkillsUpgrades = pvpSkills == null || pvpSkills.Count <= 0 ? null : pvpSkills.ToArray();
            return result;
        }

        /// <summary>
        /// Builds an ally Player purely from the server template at level 1, with the template's
        /// weapon, armor and skills, and pairs it with the rank looked up by rank id.
        /// </summary>
        private static Tuple<Player, PlayerRank> CreateOpponentAlly(int id, int rank)
        {
            var unitData = ModelGame.I.ServerData.Players.GetFrom(id, "CreateOpponentAlly");
            var skills = unitData.Skills;
            var bag = unitData.BagInPvP ?? new BagElement[0];
            var result = new Player(ModelGame.I.ServerData, id, unitData.Title, unitData.Picture,
                                    unitData.Npc == null ? -1 : unitData.Npc.Id, fakePlayer: false, special: false,
                                    level: 1, model: unitData.Model, swfName: unitData.SwfName,
                                    dialogId: unitData.Dialog == null ? -1 : unitData.Dialog.Id,
                                    weaponId: unitData.Weapon.Id, armorUpId: unitData.ArmorUpId,
                                    armorId: unitData.ArmorId, soundProfile: ModelGame.I.ServerData.SoundProfiles.FindKey(
                                        unitData.SoundProfile), bag: bag, skills: skills, head: unitData.Head,
                                    hair: unitData.Hair, rankPricePercentsK: unitData.RankPricePercentsK,
                                    desc: unitData.Desc,
                                    meleeWeaponId: unitData.MeleeWeaponInPvP == null ? 0 : unitData.MeleeWeaponInPvP.Id,
                                    armored: unitData.Armored, healInPvP: unitData.HealInPvP);
            return Tuple.Create(result, ModelGame.I.ServerData.PlayerRanks[rank]);
        }

        /// <summary>
        /// Builds a Player from a unit definition at level 1. A missing weapon, armor-up, armor or
        /// melee weapon reference becomes -1, and the unit's bag is passed in both bag positions.
        /// </summary>
        private static Player CreateOpponentBot(Unit unitData, int rank)
        {
            var skills = unitData.Skills;
            var bag = unitData.Bag;
            var result = new Player(ModelGame.I.ServerData, unitData.Id, unitData.Title, unitData.Preview, -1,
                                    false, false, 1, unitData.Model,
                                    String.Empty, -1,
                                    unitData.Weapon == null ? -1 : unitData.Weapon.Id,
                                    (unitData.ArmorUp == null ? -1 : unitData.ArmorUp.Id),
                                    (unitData.Armor == null ? -1 : unitData.Armor.Id), -1,
                                    bag, skills, unitData.Head, unitData.Hair, new Dictionary<int, int>(), 1, String.Empty,
                                    unitData.MeleeWeapon == null ? -1 : unitData.MeleeWeapon.Id, bag,
                                    unitData.Armored, false);
            return result;
        }

        /// <summary>
        /// Inverse of WriteItem. weaponId falls back to -1 when name is absent, and each entry of
        /// name_skills appends a (code, level) pair to upgrades. Without a skills dictionary,
        /// upgrades is left as passed.
        /// </summary>
        private static void ReadItem(String name, Dictionary<String, object> json, out int weaponId,
                                     List<Tuple<string, int>> upgrades)
        {
            weaponId = JsonUtils.JsonGetInt(name, json, -1);
            var weaponSkills = JsonUtils.JsonGetHashtableNT(name + "_skills", json);
            if (weaponSkills == null)
                return;
            foreach (Dictionary<string, object> skill in weaponSkills.Values)
            {
                string code = JsonUtils.JsonGetString("code", skill);
                int level = JsonUtils.JsonGetInt("level", skill);
                upgrades.Add(Tuple.Create(code, level));
            }
        }

        /// <summary>
        /// Fills userData from user-data JSON. With a name, json[name] must hold a string of nested
        /// JSON, which is parsed first; an empty or missing string returns false and leaves
        /// userData untouched. With a null name, json itself is read. Returns true once the player,
        /// turret and ally steps have run.
        /// </summary>
        public static bool ReadUserData(string name, Dictionary<string, object> json, UserData userData,
                                        bool addAllAllies)
        {
            Dictionary<string, object> inner = null;
            if (name != null)
            {
                var innerJson = JsonUtils.JsonGetString(name, json, String.Empty);
                if (innerJson == String.Empty)
                    return false;
                inner = GameClient.GetInput(innerJson);
            }
            else
                inner = json;
            userData.Name = Utils.UnEscape(JsonUtils.JsonGetString("name", inner, String.Empty));
            int firstWeaponId;
            var firstWeaponUpgrades = new List<Tuple<string, int>>();
            ReadItem("firstWeaponId", inner, out firstWeaponId, firstWeaponUpgrades);
            int secondWeaponId;
            var secondWeaponUpgrades = new List<Tuple<string, int>>();
            ReadItem("secondWeaponId", inner, out secondWeaponId, secondWeaponUpgrades);
            userData.FlagId = JsonUtils.JsonGetInt("flag", inner, -1);
            // The main weapon wins over the pistol, together with its own upgrades; the pistol is
            // used only when no secondWeaponId was sent. A missing id or armorId falls back to the
            // local player's value.
            userData.Player = CreateOpponentPlayer(
                JsonUtils.JsonGetInt("id", inner, ModelGame.I.Player.Id),
                JsonUtils.JsonGetInt("level", inner),
                secondWeaponId == -1 ? firstWeaponId : secondWeaponId,
                secondWeaponId == -1 ? firstWeaponUpgrades : secondWeaponUpgrades,
                JsonUtils.JsonGetInt("armorId", inner, ModelGame.I.Player.BodyArmor.Id));
            var turretsData = new TurretsData();
            userData.Radar = JsonUtils.JsonGetBool("radar", inner, false);
            userData.ShieldTime = JsonUtils.JsonGetInt("enemy_shield_time", json, 0);
            {
                bool has = ForceTurret;
                // The turret list is read before the roll because the chance depends on its count.
                // Random.value times 100 lies between 0 and 100, so a chance of 30 succeeds about
                // 30% of the time. An absent turrets key fails without rolling.
                if (!has)
                    has = ReadTurretsData("turrets", inner, turretsData) &&
                          UnityEngine.Random.value * 100f <
                          ModelGame.I.Client.PVP.GetTurretsChance(turretsData.Turrets.Count, userData.Radar,
                                                                  userData.ShieldTime);
                else
                    has = ReadTurretsData("turrets", inner, turretsData);
                if (has)
                {
                    // An empty list can pass the roll but adds nothing.
                    if (turretsData.Turrets.Count > 0)
                    {
                        // One turret is chosen uniformly. Its id is looked up in the server
                        // buildings, and only a Turel meta with a unit contributes.
                        var index = UnityEngine.Random.Range(0, turretsData.Turrets.Count);
                        var turret = turretsData.Turrets[index];
                        var building = ModelGame.I.ServerData.Buildings.GetValueAlways(turret.Item1);
                        if (building != null && building.Meta != null)
                        {
                            var turretMeta = building.Meta as Building.Turel;
                            if (turretMeta != null && turretMeta.Unit != null)
                                userData.Turrets.Add(turretMeta.Unit);
                        }
                    }
                }
            }
            {
                var allAlliesAdded = false;
                // With addAllAllies, every all_allies entry whose id is not -1 becomes an ally.
                if (addAllAllies && inner.ContainsKey(JSON_KEY_ALL_ALLIES))
                {
                    var allAllies = inner[JSON_KEY_ALL_ALLIES] as System.Collections.IList;
                    if (allAllies != null && allAllies.Count > 0)
                    {
                        foreach (Dictionary<string, object> cell in allAllies)
                        {
                            var allyId = JsonUtils.JsonGetInt(JSON_KEY_ALLY_ID, cell);
                            if (allyId != -1)
                            {
                                var allyRank = JsonUtils.JsonGetInt(JSON_KEY_ALLY_RANK, cell);
                                var ally = CreateOpponentAlly(allyId, allyRank);
                                userData.AllyList.Add(ally);
                                allAlliesAdded = true;
                            }
                        }
                    }
                }
                // Falls back to the two picked allies when all_allies was not requested, was
                // missing or empty, or held no usable id, so payloads with only the first/second
                // keys still load.
                if (!allAlliesAdded)
                {
                    var firstAllyId = JsonUtils.JsonGetInt("firstAllyId", inner, -1);
                    if (firstAllyId != -1)
                    {
                        var ally = CreateOpponentAlly(firstAllyId, JsonUtils.JsonGetInt("firstAllyRank", inner));
                        userData.AllyList.Add(ally);
                    }
                    var secondAllyId = JsonUtils.JsonGetInt("secondAllyId", inner, -1);
                    if (secondAllyId != -1)
                    {
                        var ally = CreateOpponentAlly(secondAllyId, JsonUtils.JsonGetInt("secondAllyRank", inner));
                        userData.AllyList.Add(ally);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes each id/zone pair as a dictionary element under the turrets key.
        /// </summary>
        public static void WriteTurretsData(string name, JsonSaver save, TurretsData turretsData)
        {
            var turrets = save.AddDict("turrets");
            foreach (var turrent in turretsData.Turrets)
            {
                var turrentJson = turrets.AddDictElement();
                turrentJson.Add("id", turrent.Item1);
                turrentJson.Add("zone", turrent.Item2);
            }
        }

        /// <summary>
        /// Fills turretsData and reports whether turret data was found. Normally it reads the name
        /// dictionary and returns false only when that is absent; an empty dictionary returns true
        /// with no turrets. With ForceTurret it scans every map location for turret buildings that
        /// have a current level, and always returns true.
        /// </summary>
        public static bool ReadTurretsData(String name, Dictionary<String, object> json, TurretsData turretsData)
        {
            if (ForceTurret)
            {
                foreach (var map in ModelGame.I.Maps)
                    foreach (var loc in map.Locations)
                        foreach (var building in loc.Builder.Buildings)
                            if (building.BuildingType == BuildingType.Turel && building.CurrentLevel != null)
                                turretsData.Turrets.Add(Tuple.Create(building.PersistId, building.ZoneName));
                return true;
            }
            else
            {
                var turrets = JsonUtils.JsonGetHashtableNT(name, json);
                if (turrets == null)
                    return false;
                foreach (Dictionary<string, object> turret in turrets.Values)
                {
                    int id = JsonUtils.JsonGetInt("id", turret);
                    String zone = JsonUtils.JsonGetString("zone", turret);
                    turretsData.Turrets.Add(Tuple.Create(id, zone));
                }
                return true;
            }
        }

        #endregion
    }
}
