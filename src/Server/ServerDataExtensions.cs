/*
 * Extension helpers over the server data model. They sort item types into groups (abilities,
 * resources, countable, consumable, bullets), find unit levels and skills in a Storage, and read
 * skill values as ints. They also merge skill arrays, build and cap drop lists of (item, count)
 * pairs, pick random bonus elements, map types and skill artikuls to icons, symbols and sound
 * names, and flatten tag include graphs. The level lookups chain together: the typed GetSkill
 * steps down levels through GetLevel(…, false), which calls GetLevelNT. GetBotLevel falls back to
 * GetMaxLevel. GetBotLevel and GetNextRank read the global ModelGame.I.ServerData instead of a
 * passed storage, so that storage must be loaded first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Plugins.GameModel;
using Evolution.GameModel.Ordeals;
using UnityEngine;

// Extension methods for Server Data
internal static class ServerDataExtensions
{
    // Item types used as abilities
    public static readonly HashSet<ServerData.Item.TypeE> Abilities = new HashSet<ServerData.Item.TypeE>
    {
        ServerData.Item.TypeE.Ammo,
        ServerData.Item.TypeE.Grenade,
        ServerData.Item.TypeE.HealPotion,
        ServerData.Item.TypeE.Airstrike,
        ServerData.Item.TypeE.AmmoHeavygun,
        ServerData.Item.TypeE.AmmoMachinegun,
        ServerData.Item.TypeE.AmmoShotgun
    };

    // Item types that are resources
    public static readonly HashSet<ServerData.Item.TypeE> Resources = new HashSet<ServerData.Item.TypeE>
    {
        ServerData.Item.TypeE.Gold,
        ServerData.Item.TypeE.Diamond,
        ServerData.Item.TypeE.Disc,
        ServerData.Item.TypeE.Energy,
        ServerData.Item.TypeE.Exp,
        ServerData.Item.TypeE.Gearwheel,
        ServerData.Item.TypeE.Magmatit,
        ServerData.Item.TypeE.MagmatitDust,
        ServerData.Item.TypeE.Medal,
        ServerData.Item.TypeE.Metal,
        ServerData.Item.TypeE.Mineral,
        ServerData.Item.TypeE.Steel,
        ServerData.Item.TypeE.Steklovit,
        ServerData.Item.TypeE.SteklovitCore,
        ServerData.Item.TypeE.Valour,
        ServerData.Item.TypeE.Time,
        ServerData.Item.TypeE.TacticalPoints
    };

    // for Items that used as gifts in talk
    public static Ordeal GetOrdeal(this Assets.Plugins.GameModel.ModelWarehouse.UniqueItem item)
    {
        return null;
    }

    // Search Point
    public static bool IsNoneOpenCondition(this ServerData.SearchPoint spoint)
    {
        // The `is` test is true when OpenCondition is an instance of SearchPoint.None or a type
        // derived from it; a null OpenCondition gives false.
        return spoint.OpenCondition is ServerData.SearchPoint.None;
    }

    // Global Items

    // Items that you can count
    internal static bool IsCountable(this ServerData.Item.TypeE value)
    {
		// This set is close to the Resources field but not the same: Valour is a resource but not
		// countable, while the three bullet ammo types, Reputation and MarkerForDaysPrize are
		// countable but not resources.
		return (
			 value == ServerData.Item.TypeE.Diamond
			|| value == ServerData.Item.TypeE.Energy
			|| value == ServerData.Item.TypeE.Gold
			|| value == ServerData.Item.TypeE.Metal
			|| value == ServerData.Item.TypeE.Mineral
			|| value == ServerData.Item.TypeE.Disc
			|| value == ServerData.Item.TypeE.Exp
			|| value == ServerData.Item.TypeE.Gearwheel
			|| value == ServerData.Item.TypeE.Magmatit
			|| value == ServerData.Item.TypeE.MagmatitDust
			|| value == ServerData.Item.TypeE.Medal
			|| value == ServerData.Item.TypeE.Steel
			|| value == ServerData.Item.TypeE.Steklovit
			|| value == ServerData.Item.TypeE.SteklovitCore
			|| value == ServerData.Item.TypeE.Time
			|| value == ServerData.Item.TypeE.AmmoHeavygun
			|| value == ServerData.Item.TypeE.AmmoMachinegun
			|| value == ServerData.Item.TypeE.AmmoShotgun
			|| value == ServerData.Item.TypeE.Reputation
			|| value == ServerData.Item.TypeE.TacticalPoints
			|| value == ServerData.Item.TypeE.MarkerForDaysPrize
            );
	}

    // Items we will use as ability
    internal static bool IsAbility(this ServerData.Item.TypeE value)
    {
        // Covers only Airstrike, Grenade, HealPotion and Ammo; the Abilities field also holds the
        // three typed bullet ammo kinds, so the two can give different answers for those types.
        return (
            value == ServerData.Item.TypeE.Airstrike
            || value == ServerData.Item.TypeE.Grenade
            || value == ServerData.Item.TypeE.HealPotion
            || value == ServerData.Item.TypeE.HealPotion
            || value == ServerData.Item.TypeE.Ammo
            );
    }

    // when actualize, must update
    internal static bool IsRashodka(this ServerData.Item.TypeE value)
    {
        // The same four types as IsAbility, plus Stimulator.
        return value == ServerData.Item.TypeE.Ammo
            || value == ServerData.Item.TypeE.Airstrike
            || value == ServerData.Item.TypeE.Grenade
            || value == ServerData.Item.TypeE.HealPotion
            || value == ServerData.Item.TypeE.Stimulator;
    }

    // Only for battle (HAND-MADE)
    internal static bool IsRashodkaInBattle(this ServerData.Item.TypeE value)
    {
        // Same as IsRashodka except Stimulator, which is excluded here.
        return value == ServerData.Item.TypeE.Ammo
            || value == ServerData.Item.TypeE.Airstrike
            || value == ServerData.Item.TypeE.Grenade
            || value == ServerData.Item.TypeE.HealPotion;
    }

    // when actualize, must update
    internal static bool IsBullets(this ServerData.Item.TypeE value)
    {
        // These three types are the same ones that IsCountable and the Abilities field list as
        // ammo.
        return value == ServerData.Item.TypeE.AmmoHeavygun
            || value == ServerData.Item.TypeE.AmmoMachinegun
            || value == ServerData.Item.TypeE.AmmoShotgun;
    }

    // Storage getters

    // Level by Level Number
    internal static ServerData.UnitLevel GetLevel(this ServerData.Storage storage, int levelNumber)
    {
        // Matches on Level only and ignores the level Type, so when player, bot and boss levels
        // share a number, whichever comes first in dictionary enumeration is returned;
        // Enumerable.First throws InvalidOperationException when no level has that number.
        ServerData.UnitLevel ret = storage.UnitLevels.Values.First(x => x.Level == levelNumber);
        if (ret == null)
        {
            throw new Exception(Utils.F("Can't find levelNumber {0} . All levels {1}", levelNumber, Utils.ToString(storage.UnitLevels)));
        }
        return ret;
    }

    // Level by Level Number
    internal static ServerData.UnitLevel GetLevel(this ServerData.Storage storage, int levelNumber, ServerData.UnitLevel.TypeE type, bool throwException = true)
    {
        // GetLevelNT does the lookup; with throwException false a missing level comes back as
        // null, which the stepping GetSkill and GetBotLevel rely on.
        ServerData.UnitLevel ret = storage.GetLevelNT(levelNumber, type);
        if (ret == null && throwException)
        {
                    // Placeholder order differs from argument order: {0} is levelNumber, {1} the
                    // dump of all levels and {2} the type.
                    throw new Exception(Utils.F("Can't find levelNumber {0} type {2}. All levels {1}",
                        levelNumber, Utils.ToString(storage.UnitLevels), type));
        }
        return ret;
    }

    // Level by Level Number
    internal static ServerData.UnitLevel GetLevelNT(this ServerData.Storage storage, int levelNumber, ServerData.UnitLevel.TypeE type)
    {
        // A level matches only when both its Type and its Level number equal the arguments.
        return Utils.FirstOrDefaultValue(storage.UnitLevels, x => x.Type == type && x.Level == levelNumber);
    }

    // Maximum for Level Type
    internal static int GetMaxLevel(this ServerData.Storage storage, ServerData.UnitLevel.TypeE type)
    {
        // Starts at -1, so -1 is returned when no level has that type; for Bot levels numbered 1,
        // 3 and 2 the result is 3.
        int max = -1;
        foreach (var lvl in storage.UnitLevels.Values)
        {
            if (lvl.Type == type && max < lvl.Level)
            {
                max = lvl.Level;
            }
        }
        return max;
    }

    // Skill by Level Number
    internal static ServerData.Skill GetSkill(this ServerData.Storage storage, int levelNumber, string skillName)
    {
        // Uses the type-agnostic GetLevel, so the skill comes from whichever level with this
        // number is found first, whatever its type.
        ServerData.UnitLevel level = storage.GetLevel(levelNumber);
        // Enumerable.First throws when the level has no skill with this code.
        ServerData.Skill ret = level.Skills.First(x => x.SkillCode == skillName);
        if (ret == null)
        {
            throw new Exception(Utils.F("Can't find skill {0} in levelNumber {1}", skillName, levelNumber));
        }
        return ret;
    }

    // Int Value of a Skill by Level Number
    internal static int GetValueInt(this ServerData.Storage storage, int levelNumber, string skillName)
    {
        // The skill value must parse as an int: "12" returns 12, while an empty value or "1.5"
        // gives null from GetValueIntNT and this method throws.
        ServerData.Skill skill = storage.GetSkill(levelNumber, skillName);
        int? value = skill.GetValueIntNT();
        if (value == null)
        {
            throw new Exception(Utils.F("Can't get skill value ={0}= in skill {1} in levelNumber {2}", skill.Value, skillName, levelNumber));
        }
        return value.Value;
    }

    internal static void Posload(this ServerData.Storage storage)
    {
    }

    // Post Getters

    // Item by Type
    internal static ServerData.Item GetItemByType(this ServerData.Storage storage, ServerData.Item.TypeE type)
    {
        // Linear scan that returns the first item of the type in dictionary enumeration order, or
        // null; when several items share a type, which one is returned depends on that order.
        foreach (ServerData.Item item in storage.Items.Values)
        {
            if (item.Type == type)
            {
                return item;
            }
        }
        return null;
    }
    // StoreGood by Item Type
    internal static ServerData.StoreGood StoreGoodByType(this ServerData.Storage storage, ServerData.Item.TypeE type)
    {
        // Returns the first good whose item has this type, in enumeration order, or null when no
        // good matches.
        foreach (ServerData.StoreGood goods in storage.StoreGoods.Values)
        {
            if (goods.Item.Type == type)
            {
                return goods;
            }
        }
        return null;
    }

    // Post Skill Getters

    // Skill by Level Type and Skill Name (on lower levels)
    internal static ServerData.Skill GetSkill(this ServerData.Storage storage, int levelNumber, ServerData.UnitLevel.TypeE type, string skillName)
    {
        // Walks down from levelNumber toward 1 until a level of this type that holds the skill is
        // found. With levelNumber 5: if level 5 lacks the skill and level 4 is missing, the skill
        // is taken from level 3. It returns null when no level down to 1 has the skill, or when
        // levelNumber starts at 0 or below.
        ServerData.UnitLevel level = null;
        ServerData.Skill skill = null;

        // The loop keeps running while level is null; resetting level to null when the skill is
        // absent is what moves the search one level lower.
        while (level == null && levelNumber > 0)
        {
            level = storage.GetLevel(levelNumber, type, false);
            // The decrement comes before the check, so the next pass already looks one level
            // lower; level 0 is never inspected because the loop requires levelNumber > 0.
            levelNumber--;
            if (level != null)
            {
                skill = level.GetSkillNT<ServerData.Skill>(skillName);
                if (skill == null)
                {
                    level = null;
                }
            }
        }

        return skill;
    }

    // Skill by Name
    internal static T GetSkillNT<T>(this ServerData.UnitLevel level, string skillName) where T : ServerData.Skill
    {
        // The `as T` cast turns a found skill of another type into null, so a skill that exists
        // but is not a T looks the same as a missing one.
        return level.Skills.Find(x => x.SkillCode == skillName) as T;
    }

    // Artikul by Code
    internal static ServerData.SkillsArtikul GetArtikul(this ServerData.Skill skill)
    {
        // Uses the skill's own Storage rather than the global one and matches the artikul whose
        // Code equals the skill's SkillCode.
        return Utils.FirstOrDefaultValue(skill.Storage.SkillsArtikuls, x => x.Code == skill.SkillCode);
    }

    // Int Value of a Skill
    internal static int GetValueInt(this ServerData.Skill skill)
    {
        // Strict parse: a null, empty or non-integer value such as "abc" throws; int.TryParse
        // accepts a leading sign and surrounding whitespace, so " -4 " returns -4.
        if (!string.IsNullOrEmpty(skill.Value))
        {
            int value = 0;
            if (int.TryParse(skill.Value, out value))
            {
                return value;
            }
        }
        throw new Exception(Utils.F("Skill.GetValueInt failed for skill {0} and value {1}", skill.SkillCode, skill.Value));
    }

    // Nullabele Int Value of a Skill
    internal static int? GetValueIntNT(this ServerData.Skill skill)
    {
        // Never throws on the value: "7" gives 7, while "" and "x" both give null.
        int value;
        if (string.IsNullOrEmpty(skill.Value))
        {
            return null;
        }
        if (int.TryParse(skill.Value, out value))
        {
            return value;
        }
        return null;
    }

    // Nullabele Deffault Int Value of a Skill
    internal static int? GetValueInt(this ServerData.Skill skill, int defaultValue)
    {
        // An empty value yields defaultValue, but a non-empty value that does not parse yields
        // null: with default 5, "" gives 5, "3" gives 3 and "x" gives null.
        if (string.IsNullOrEmpty(skill.Value))
        {
            return defaultValue;
        }
        int value = 0;
        if (int.TryParse(skill.Value, out value))
        {
            return value;
        }
        return null;
    }

    // Int skill by Code from skill array
    internal static int GetSkillInt(this ServerData.Skill[] skills, string skillCode, int defaultValue = 0)
    {
        // A null array or a missing skill code yields defaultValue; a found skill's text is handed
        // to Utils.TryParseAsInt together with the same default.
        if (skills != null)
        {
            ServerData.Skill skill = skills.Find(x => x.SkillCode == skillCode);
            if (skill != null)
            {
                return Utils.TryParseAsInt(skill.Value, defaultValue);
            }
        }
        return defaultValue;
    }

    // Merge two arrays of Skills
    internal static void MergeSkills(ref ServerData.Skill[] mergeInSkills, ServerData.Skill[] skills)
    {
        // Only incoming skills whose value parses to a positive int are merged, so zero, negative
        // and non-numeric entries are skipped. For example, merging {hp:"5", luck:"2", armor:"0"}
        // into {hp:"10"} gives {hp:"15", luck:"2"}, provided both hp values parse.
        foreach (var sk in skills)
        {
            var skill = sk;
            int value = 0;
            if (int.TryParse(skill.Value, out value) && value > 0)
            {
                int index = mergeInSkills.IndexOf(x => x.SkillCode == skill.SkillCode);
                if (index == -1)
                {
                    index = mergeInSkills.Length;
                    // Array.Resize allocates a larger array and copies into it; because the
                    // parameter is ref, the caller's variable now points to the new array, while
                    // other references to the old array do not see the added skill.
                    Array.Resize(ref mergeInSkills, mergeInSkills.Length + 1);
                    mergeInSkills[index] = new ServerData.Skill(skill.Storage, skill.SkillCode, skill.Value, skill.ValueHidden);
                }
                else
                {
                    // The existing entry is replaced with a new Skill object that holds the summed
                    // value, takes its Storage from the incoming skill and has an empty
                    // ValueHidden.
                    mergeInSkills[index] = new ServerData.Skill(skill.Storage, skill.SkillCode, (mergeInSkills[index].Value.TryParseAsInt(0) + skill.Value.TryParseAsInt(0)).ToString(), string.Empty);
                }
            }
        }
    }

    // type of Artikul
    internal static bool IsCrit(this ServerData.SkillsArtikul sa)
    {
        // Like the other artikul type checks below, this gives false for a null or invisible
        // artikul before it tests the code against a SkillsLiterals set.
        return sa != null && sa.Visible && ServerData.SkillsLiterals.Critical.Contains(sa.Code);
    }

    // type of Artikul
    internal static bool IsBonusDamage(this ServerData.SkillsArtikul sa)
    {
        return sa != null && sa.Visible && ServerData.SkillsLiterals.BonusDamages.Contains(sa.Code);
    }

    // type of Artikul
    internal static bool IsDamage(this ServerData.SkillsArtikul sa)
    {
        return sa != null && sa.Visible && ServerData.SkillsLiterals.Damages.Contains(sa.Code);
    }

    // type of Artikul
    internal static bool IsBullets(this ServerData.SkillsArtikul sa)
    {
        // Unlike the other checks, this compares against a single code, so only the Bullets code
        // qualifies.
        return sa != null && sa.Visible && ServerData.SkillsLiterals.Bullets == sa.Code;
    }

    // type of Artikul
    internal static bool IsImmunity(this ServerData.SkillsArtikul sa)
    {
        return sa != null && sa.Visible && ServerData.SkillsLiterals.Immunities.Contains(sa.Code);
    }

    // type of Artikul
    internal static bool IsArmor(this ServerData.SkillsArtikul sa)
    {
        return sa != null && sa.Visible && sa.Code == ServerData.SkillsLiterals.Armor;
    }

    // symbol of Artikul
    public static string GetSymbol(this ServerData.SkillsArtikul sa)
    {
        // Switch case labels must be constants, so these SkillsLiterals members are const strings.
        // Each damage code and its bonus variant share a symbol, and Bullets and BonusBullets both
        // map to the clip symbol.
        switch (sa.Code)
        {
            case ServerData.SkillsLiterals.Damage:
            case ServerData.SkillsLiterals.DamageBonus:
                {
                    return Constants.BulletSymbol;
                }
            case ServerData.SkillsLiterals.DamTypeChemical:
            case ServerData.SkillsLiterals.DamTypeChemicalBonus:
                {
                    return Constants.CorrosionSymbol;
                }
            case ServerData.SkillsLiterals.DamTypeSpecial:
            case ServerData.SkillsLiterals.DamTypeSpecialBonus:
                {
                    return Constants.EnergySymbol;
                }
            case ServerData.SkillsLiterals.DamTypeFire:
            case ServerData.SkillsLiterals.DamTypeFireBonus:
                {
                    return Constants.ExplosionFireSymbol;
                }
            case ServerData.SkillsLiterals.DamageTypeCombastion:
                {
                    return Constants.CombustionFireSymbol;
                }
            case ServerData.SkillsLiterals.BonusBullets:
                {
                    return Constants.ClipSymbol;
                }
            case ServerData.SkillsLiterals.Armor:
                {
                    // Armor deliberately maps to the same empty string that codes with no case
                    // receive.
                    return string.Empty;
                }
            case ServerData.SkillsLiterals.ImmNormal:
                {
                    return Constants.ArmorBulletSymbol;
                }
            case ServerData.SkillsLiterals.ImmChemical:
                {
                    return Constants.ArmorHazardSymbol;
                }
            case ServerData.SkillsLiterals.ImmEnergy:
                {
                    return Constants.ArmorEnergySymbol;
                }
            case ServerData.SkillsLiterals.ImmFire:
                {
                    return Constants.ArmorFireSymbol;
                }
            case ServerData.SkillsLiterals.Critical:
                {
                    return Constants.IconAccuracy;
                }
            case ServerData.SkillsLiterals.Life:
            case ServerData.SkillsLiterals.AddHP:
            case ServerData.SkillsLiterals.HpPercent:
                {
                    return Constants.IconLife;
                }
            case ServerData.SkillsLiterals.Luck:
                {
                    return Constants.IconLuck;
                }
            case ServerData.SkillsLiterals.Bullets:
                {
                    return Constants.ClipSymbol;
                }
            case ServerData.SkillsLiterals.Exp:
                {
                    return Constants.StarSymbol;
                }
        }
        return string.Empty;
    }


    // Drop Utils

    internal static void AddToDrop(this List<Tuple<ServerData.Item, int>> drop, List<ServerData.BonusElement> bonus)
    {
        // This overload and the other list and array overloads below all feed each entry through
        // the single (item, count) overload, so every entry is merged the same way.
        foreach (ServerData.BonusElement element in bonus)
        {
            AddToDrop(drop, element.Item, element.Count);
        }
    }

    internal static void AddToDrop(this List<Tuple<ServerData.Item, int>> drop, ServerData.BonusElement[] bonus)
    {
        foreach (ServerData.BonusElement element in bonus)
        {
            AddToDrop(drop, element.Item, element.Count);
        }
    }

    /// <summary>
    /// Entries are merged by item Type, not by Item identity. Adding (GoldB, 5) to [(GoldA, 10)]
    /// gives [(GoldA, 15)], keeping the first Item object. Tuples are immutable, so the entry is
    /// replaced rather than changed in place.
    /// </summary>
    internal static void AddToDrop(this List<Tuple<ServerData.Item, int>> drop, ServerData.Item item, int count)
    {
        int index = drop.IndexOf(x => x.Item1.Type == item.Type);
        if (index >= 0)
        {
            drop[index] = Tuple.Create(drop[index].Item1, drop[index].Item2 + count);
        }
        else
        {
            drop.Add(Tuple.Create(item, count));
        }
    }

    /// <summary>
    /// Merging entry by entry also collapses duplicate types inside the added list itself.
    /// </summary>
    internal static void AddToDrop(this List<Tuple<ServerData.Item, int>> drop, List<Tuple<ServerData.Item, int>> list)
    {
        foreach (Tuple<ServerData.Item, int> element in list)
        {
            AddToDrop(drop, element.Item1, element.Item2);
        }
    }

    internal static void AddToDrop(this List<Tuple<ServerData.Item, int>> drop, Tuple<ServerData.Item, int>[] list)
    {
        foreach (Tuple<ServerData.Item, int> element in list)
        {
            AddToDrop(drop, element.Item1, element.Item2);
        }
    }


    // Bot Tags

    // is equal or inherits from category tag
    internal static bool IsInCategory(this ServerData.Unit unit, ServerData.BotTag category)
    {

        // A unit with no category belongs to no category at all.
        if (unit.Category == null)
        {
            return false;
        }
        List<ServerData.BotTag> list = new List<ServerData.BotTag>();
        // Linearize gathers the category plus every tag reachable through include lists. If A
        // includes B and B includes C, a unit whose category is C is in category A.
        category.Linearize(list);
        return list.Contains(unit.Category);
    }


    // is bot boss
    internal static ServerData.UnitLevel.TypeE LevelType(this ServerData.UnitInGroup unit, ArenaSideE side)
    {
        // Units on the left side always use Player levels whatever their type; on the right, only
        // Boss units use Boss levels and all others use Bot levels.
        if (side == ArenaSideE.Left)
        {
            return ServerData.UnitLevel.TypeE.Player;
        }
        return (unit.Type != ServerData.UnitInGroup.TypeE.Boss) ? ServerData.UnitLevel.TypeE.Bot : ServerData.UnitLevel.TypeE.Boss;
    }

    // units in list
    internal static List<Tuple<int, ServerData.UnitLevel.TypeE>> GetUnitsLevelsList(this ServerData.UnitsGroup unitsGroup)
    {
        // Each bot's level is resolved through GetBotLevel, so the result keeps the Bots order as
        // (level number, level type) pairs.
        var units = unitsGroup.Bots;
        return new List<Tuple<int, ServerData.UnitLevel.TypeE>>(
            units.ConvertAll(x =>
                {
                    ServerData.UnitLevel level = x.GetBotLevel();
                    return Tuple.Create(level.Level, level.Type);
                }
            ));
    }


    // unit in group
    internal static ServerData.UnitLevel GetBotLevel(this ServerData.UnitInGroup bot)
    {
        // Reads the global storage, so this works only after ModelGame's server data is loaded.
        ServerData.Storage storage = ModelGame.I.ServerData;

        // Bots are always treated as right-side units, which gives the Boss or Bot level type.
        ServerData.UnitLevel.TypeE levelType = bot.LevelType(ArenaSideE.Right);
        ServerData.UnitLevel level = storage.GetLevel(bot.Bot.Level, levelType, false);

        if (level == null)
        {
            // When the exact level is missing, the highest level of the type is used: a bot at
            // level 40 with Bot levels only up to 30 gets level 30. If no level of the type
            // exists, GetMaxLevel gives -1 and GetLevel throws.
            level = storage.GetLevel(storage.GetMaxLevel(levelType), levelType);
        }
        return level;
    }


    // group
    internal static ServerData.Unit UnitForPreview(this ServerData.UnitsGroup group)
    {
        ServerData.UnitInGroup[] units = group.Bots;

        // The first boss in the group is preferred; otherwise the first unit is used, and an empty
        // Bots array throws IndexOutOfRangeException at units[0].
        ServerData.UnitInGroup bot = units.Find(x => x.Type == ServerData.UnitInGroup.TypeE.Boss);
        return bot == null ? units[0].Bot : bot.Bot;
    }

    internal static List<ServerData.BonusElement> GetRandomElements(this ServerData.Bonus bonus, int count, Predicate<ServerData.BonusElement> ignoreIfTrue = null)
    {
        List<ServerData.BonusElement> outsArray = new List<ServerData.BonusElement>();

        if (bonus.Items.Length > 0)
        {
            // Working on a copy keeps the removals below from touching bonus.Items.
            List<ServerData.BonusElement> copy = new List<ServerData.BonusElement>(bonus.Items);

            if (ignoreIfTrue != null)
            {
                copy.RemoveAll(ignoreIfTrue);
            }

            // With DropAll, count and GiveAlways are ignored and every element that survives the
            // filter is returned.
            if (bonus.DropAll)
            {
                outsArray.AddRange(copy);
            }
            else
            {
                // The RemoveAll predicate has a side effect: it moves GiveAlways elements into the
                // result while count allows. With count 3 and two GiveAlways elements, both are
                // taken and one slot is left for the random pick. GiveAlways elements beyond count
                // stay in copy and can still be picked at random.
                copy.RemoveAll(x =>
                {
                    if (x.GiveAlways && count > 0)
                    {
                        outsArray.Add(x);
                        count--;
                        return true;
                    }
                    return false;
                });

                if (count > 0)
                {
                    // The callback's j indexes into copy after the GiveAlways removal, so the
                    // picked elements come from the reduced list, weighted through each element's
                    // Prob.
                    copy.Random(a => a.Prob, count, false, (i, j) =>
                        {
                            ServerData.BonusElement e = copy[j];
                            outsArray.Add(e);
                        }
                    );
                }
            }


        }

        return outsArray;
    }

    internal static List<ServerData.BonusElement> GetFightDrop(this ServerData.Bonus bonus, System.Predicate<ServerData.BonusElement> ignoreIfTrue = null)
    {
        // The number of elements drawn is the bonus's own GiveCount.
        return bonus.GetRandomElements(bonus.GiveCount, ignoreIfTrue);
    }

    // Icons

    // icon name stem
    public static string IconNameStem(this ServerData.Item.TypeE type)
    {
        // Several types share a stem: Gold and Magmatit use GemStone, Metal and Steel use Steel,
        // and Energy and Reputation use Energy. Equipment, consumables, Exp, Time, Gearwheel and
        // None fall back to Star. Any TypeE value without a case throws, so each new enum member
        // needs a case here.
        switch (type)
        {
            case ServerData.Item.TypeE.Gold:
                return "GemStone";
            case ServerData.Item.TypeE.Diamond:
                return "Diamond";
            case ServerData.Item.TypeE.Mineral:
                return "Battery";
            case ServerData.Item.TypeE.Energy:
                return "Energy";
            case ServerData.Item.TypeE.Metal:
                return "Steel";
            case ServerData.Item.TypeE.Steklovit:
                return "Crystall";
            case ServerData.Item.TypeE.SteklovitCore:
                return "Stick";
            case ServerData.Item.TypeE.Magmatit:
                return "GemStone";
            case ServerData.Item.TypeE.MagmatitDust:
                return "Gems";
            case ServerData.Item.TypeE.Steel:
                return "Steel";
            case ServerData.Item.TypeE.Medal:
                return "Medal";
            case ServerData.Item.TypeE.Disc:
                return "LaserDisc";
            case ServerData.Item.TypeE.Valour:
                return "Valour";
            case ServerData.Item.TypeE.AmmoHeavygun:
                return "Ammo_Heavygun";
            case ServerData.Item.TypeE.AmmoMachinegun:
                return "Ammo_Machinegun";
            case ServerData.Item.TypeE.AmmoShotgun:
                return "Ammo_Shotgun";
            case ServerData.Item.TypeE.Technology:
                return "Technology";
            case ServerData.Item.TypeE.Reputation:
                return "Energy";
            case ServerData.Item.TypeE.Document:
                return "Document";
            case ServerData.Item.TypeE.TacticalPoints:
                return "TPoints";
            case ServerData.Item.TypeE.MarkerForDaysPrize:
                return "Clock";
            case ServerData.Item.TypeE.Weapon:
            case ServerData.Item.TypeE.Armor:
            case ServerData.Item.TypeE.Helm:
            case ServerData.Item.TypeE.Grenade:
            case ServerData.Item.TypeE.HealPotion:
            case ServerData.Item.TypeE.Stimulator:
            case ServerData.Item.TypeE.Airstrike:
            case ServerData.Item.TypeE.Ammo:
            case ServerData.Item.TypeE.Equipment:
            case ServerData.Item.TypeE.Exp:
            case ServerData.Item.TypeE.Time:
            case ServerData.Item.TypeE.Gearwheel:
            case ServerData.Item.TypeE.None:
                return "Star";
            default:
                throw new ArgumentOutOfRangeException("type");
        }
    }

    internal static string IconName(this ServerData.Item.TypeE type)
    {
        // Prefixes the type stem, for example Diamond becomes "Icon_Diamond".
        return "Icon_" + type.IconNameStem();
    }

    public static string IconNameStem(this ServerData.Item item)
    {
        // Grenades, heal potions and stimulators take their icon from the item's Picture path. If
        // the path is empty or does not match, the stem is "" and IconName returns just "Icon_".
        switch (item.Type)
        {
            case ServerData.Item.TypeE.Grenade:
            case ServerData.Item.TypeE.HealPotion:
            case ServerData.Item.TypeE.Stimulator:
                return item.Picture.GetIconNameFromGarbage();
            default:
                return item.Type.IconNameStem();
        }
    }

    // string name of icon
    internal static string IconName(this ServerData.Item item)
    {
        return "Icon_" + item.IconNameStem();
    }

    // returns array of sound file names for item type
    internal static List<string> BonusSoundNames(this ServerData.Item.TypeE type)
    {

        // Builds numbered names from a base name and a count: Gold gives Coin1, Coin2 and Coin3,
        // and Exp gives only Experience1. Every case, including the default, sets a non-empty
        // name.
        List<string> ret = new List<string>();

        string name = string.Empty;
        int maxID = 0;

        switch (type)
        {
            case ServerData.Item.TypeE.Gold:
                name = "Coin";
                maxID = 3;
                break;
            case ServerData.Item.TypeE.Exp:
                name = "Experience";
                maxID = 1;
                break;
            case ServerData.Item.TypeE.Metal:
                name = "Iron";
                maxID = 3;
                break;
            case ServerData.Item.TypeE.Mineral:
                name = "Battery";
                maxID = 3;
                break;
            case ServerData.Item.TypeE.Disc:
                name = "LaserDisc";
                maxID = 1;
                break;
            case ServerData.Item.TypeE.Technology:
                name = "Coin";
                maxID = 3;
                break;
            case ServerData.Item.TypeE.AmmoShotgun:
            case ServerData.Item.TypeE.AmmoMachinegun:
            case ServerData.Item.TypeE.AmmoHeavygun:
                name = "Ammo";
                maxID = 1;
                break;
            case ServerData.Item.TypeE.Document:
                name = "Ammo";
                maxID = 1;
                break;
            default:
                name = "Coin";
                maxID = 3;
                break;
        }

        if (name != string.Empty)
        {
            for (int i = 1; i <= maxID; i++)
            {
                ret.Add(name + i);
            }
        }

        return ret;
    }

    public static string GetIconNameFromGarbage(this string garbage, string notFound = "")
    {
        if (string.IsNullOrEmpty(garbage))
        {
            return notFound;
        }
        Match match = System.Text.RegularExpressions.Regex.Match(garbage, @"^.*/(.*)\.(png|jpg|jpeg).*$");
        return match.Success ? match.Groups[1].Value : notFound;
    }

    // BotTag

    // is valid for this level
    public static bool IsValidLevel(this ServerData.BotTag tag, int level)
    {
        // Passes the level and the tag's LevelMin and LevelMax to Utils.InRange.
        return Utils.InRange(level, tag.LevelMin, tag.LevelMax);
    }

    // is valid for this range of values
    public static bool IsValidLevel(this ServerData.BotTag tag, int levelMin, int levelMax)
    {
        // Tries each level from levelMin upward and returns true on the first valid one, checking
        // at most 1001 values. A tag for 10..20 with a range of 15..30 succeeds at 15, while a
        // range that starts above levelMax never enters the loop and gives false.
        for (int i = levelMin; i <= System.Math.Min(levelMax, levelMin + 1000); i++)
        {
            if (tag.IsValidLevel(i))
            {
                return true;
            }
        }

        return false;
    }

    // add to the list including someone from includelist
    public static void Linearize(this ServerData.BotTag tag, List<ServerData.BotTag> list)
    {
        // The fresh tags list records which tags have been expanded, so each tag's includes are
        // walked once and a cycle such as A including B including A ends.
        List<ServerData.BotTag> tags = new List<ServerData.BotTag>();
        Linearize(tag, list, tags);
    }

    private static void Linearize(ServerData.BotTag tag, List<ServerData.BotTag> list, List<ServerData.BotTag> tags)
    {
        // The tag goes into the result before the visited check, so tags already in the list when
        // the call starts still have their includes expanded.
        list.AddUnique(tag);
        if (!tags.Contains(tag))
        {
            tags.Add(tag);
            if (tag._IncludeList.Count > 0)
            {
                foreach (ServerData.BotTag cat in tag.IncludeList)
                {
                    Linearize(cat, list, tags);
                }
            }
        }
    }

    public static void Linearize(this ServerData.Tag tag, List<ServerData.Tag> list)
    {
        LinearizeImpl(tag, list);
    }

    private static void LinearizeImpl(ServerData.Tag tag, List<ServerData.Tag> list)
    {
        // Here the result list doubles as the visited set, so a tag already in the list before the
        // call is skipped along with its includes; the BotTag version above expands such tags.
        if (list.Contains(tag))
            return;

        list.Add(tag);
        if (tag._IncludeList.Count == 0)
            return;

        foreach (ServerData.Tag incTag in tag.IncludeList)
            LinearizeImpl(incTag, list);
    }

    // SearchPoint

    // If is not 0, item will be presented on map at specified time
    public static int TimeoutInSeconds(this ServerData.SearchPoint point)
    {
        // The Time-type element in the price holds the delay as its Count; when there is none, 0
        // is returned.
        ServerData.BagElement timeout = Utils.Find(point.Price, x => x.Item.Type == ServerData.Item.TypeE.Time);

        if (timeout == null)
        {
            return 0;
        }
        else
        {
            return timeout.Count;
        }
    }

    public static int TimeoutInSeconds(this ServerData.SearchPointOnLocation point)
    {
        // Delegates to the underlying search point's price.
        return TimeoutInSeconds(point.Point);
    }

    // PlayerRank 
    // actual if "ServerData.PlayerRanks" not changed

    public static ServerData.PlayerRank GetNextRank(this ServerData.PlayerRank current)
    {
        // Sorts the global ranks by Order and returns the rank whose Order is exactly one higher.
        // With orders 1, 2 and 4, the next rank after 2 is not found, so the current rank itself
        // is returned, as it also is for the top rank.
        ServerData.PlayerRank ret = current;
        List<ServerData.PlayerRank> ranks = new List<ServerData.PlayerRank>(ModelGame.I.ServerData.PlayerRanks.Values);
        ranks.Sort((x, y) => x.Order.CompareTo(y.Order));

        foreach (ServerData.PlayerRank r in ranks)
        {
            if (r.Order == ret.Order + 1)
            {
                ret = r;
                break;
            }
        }

        return ret;
    }

    // max value for experience item every increase
    internal static List<Tuple<ServerData.Item, int>> ReduceExp(this List<Tuple<ServerData.Item, int>> drop, int maxExp)
    {
        // A maxExp of 0 or below means no cap. Every Exp entry is capped on its own and the list
        // is changed in place: with a cap of 300, [(Exp, 500), (Gold, 20)] becomes [(Exp, 300),
        // (Gold, 20)]. The same list is returned for chaining.
        if (maxExp > 0)
        {
            for (int i = 0; i < drop.Count; i++)
            {
                Tuple<ServerData.Item, int> pair = drop[i];
                if (pair.Item1.Type == ServerData.Item.TypeE.Exp)
                {
                    drop[i] = Tuple.Create(pair.Item1, System.Math.Min(pair.Item2, maxExp));
                }
            }
        }
        return drop;
    }

    internal static string ListToString(this List<Tuple<ServerData.Item, int>> list)
    {
        // Each entry is formatted as "<Title;count>" and a single space is passed as the
        // separator, so titles Gold and Exp could render as "<Gold;15> <Exp;300>".
        return Utils.ParamsToString(list, x => "<" + x.Item1.Title + ";" + x.Item2 + ">", " ");
    }

} // ServerDataExtensions
