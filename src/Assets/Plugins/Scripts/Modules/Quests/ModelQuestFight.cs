/*
 * Runs a kill-units quest. GetEnemiesLevels turns the player level and the EnemiesLevel offsets
 * into an absolute enemy level range. CollectUnits maps each bot tag valid for a range to the
 * units of its categories. StartImpl picks one level, one tag and a random number of that tag's
 * units, then passes them to ModelGame.I.StartBattle. The quest is available when the player level
 * is in range and at least one tag has units; every step reads the ModelGame.I singleton at call
 * time.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using ServerData;
using UnityEngine;

namespace Evolution.GameModel.Quests
{
  internal class ModelQuestFight : ModelQuestFightBase
  {
    private readonly Quest.KillUnitsGroup _data;

    internal ModelQuestFight(Quest data, QuestTypeE questType) : base(data, questType)
    {
      // Null when Meta is not a KillUnitsGroup, because as does not throw; every later member
      // reads _data without a check.
      _data = Data.Meta as Quest.KillUnitsGroup;
    }

    protected override bool IsAvailableImpl()
    {
      if (!Utils.InRange(ModelGame.I.Player.Level.CurrentValue, _data.PlayerLevel.Min, _data.PlayerLevel.Max)) return false;

      int enemyLevelMin = 0;
      int enemyLevelMax = 0;
      if (!GetEnemiesLevels(ref enemyLevelMin, ref enemyLevelMax)) return false;

      Dictionary<BotTag, List<Unit>> units = CollectUnits(enemyLevelMin, enemyLevelMax);
      return units.Count > 0;
    }

    public static Dictionary<BotTag, List<Unit>> CollectUnits(int enemyLevelMin, int enemyLevelMax)
    {
      var units = new Dictionary<BotTag, List<Unit>>();
      // Only tags whose categories match at least one unit are added, so every list in the result
      // holds at least one unit.
      foreach (BotTag tag in ModelGame.I.ServerData.BotTags.Values)
      {
        if (tag.IsValidLevel(enemyLevelMin, enemyLevelMax))
        {
          var cats = new List<BotTag>();
          tag.Linearize(cats);
          var tmpList = new List<Unit>();
          foreach (Unit unit in ModelGame.I.ServerData.Units.Values)
          {
            if (unit.Category != null && cats.Contains(unit.Category))
              tmpList.Add(unit);
          }

          if (tmpList.Count > 0)
            units.Add(tag, tmpList);
        }
      }

      return units;
    }

    internal override Unit UnitForPreview
    {
      get
      {
        // These are the raw EnemiesLevel bounds, without the player level that GetEnemiesLevels
        // adds.
        int enemyLevelMin = _data.EnemiesLevel.Min;
        int enemyLevelMax = _data.EnemiesLevel.Max;

        Dictionary<BotTag, List<Unit>> units = CollectUnits(enemyLevelMin, enemyLevelMax);
        foreach (var pair in units)
        {
          return pair.Value[0];
        }

        return null;
      }
    }

    protected override bool StartImpl()
    {
      int enemyLevelMin = 0;
      int enemyLevelMax = 0;
      if (!GetEnemiesLevels(ref enemyLevelMin, ref enemyLevelMax))
      {
        Utils.Log("Quest.Start", Data.Id, "no levels", enemyLevelMin, enemyLevelMax);
        return false;
      }

      int enemyLevel = Utils.Random(enemyLevelMin, enemyLevelMax + 1);
      Utils.Log("Quest.Start", Data.Id, enemyLevelMin, enemyLevelMax, enemyLevel);

      // Passing the chosen level as both bounds keeps only tags valid for that exact level.
      Dictionary<BotTag, List<Unit>> units = CollectUnits(enemyLevel, enemyLevel);
      if (units.Count == 0)
      {
        Utils.Log("Quest.Start", Data.Id, "no enemies", enemyLevelMin, enemyLevelMax, enemyLevel);
        return false;
      }

      int tagIndex = Random.Range(0, units.Count);
      KeyValuePair<BotTag, List<Unit>> tagged = units.GetElement(tagIndex);
      if (Equals(tagged.Value, null))
      {
        Utils.Log("Quest.Start", Data.Id, "no element", tagIndex, units.Count);
        return false;
      }

      // A count below one returns true with no battle started; otherwise units are drawn with
      // replacement, so one unit can appear several times.
      int count = Utils.Random(_data.EnemiesCount.Min, _data.EnemiesCount.Max);
      if (count < 1) return true;

      var botList = new List<Unit>();
      for (int i = 0; i < count; i++)
      {
        int index = Random.Range(0, tagged.Value.Count);
        Unit bot = tagged.Value[index];
        botList.Add(bot);
      }

      return ModelGame.I.StartBattle(ModelGame.I.CurrentLocation, botList, Data.Drop, enemyLevel, this);
    }

    protected override void DestroyImpl()
    {
      // nothing
    }

    private bool GetEnemiesLevels(ref int enemyLevelMin, ref int enemyLevelMax)
    {
      IntEx playerLevel = ModelGame.I.Player.Level.CurrentValue;
      if (!Utils.InRange(playerLevel, _data.PlayerLevel.Min, _data.PlayerLevel.Max)) return false;

      // Clamp with the value itself as upper bound only lifts a negative result to zero, and the
      // maximum is lifted to at least the minimum. Player level 5 with offsets -7 and -2 gives 0
      // to 3; offsets -10 and -6 give 0 to 0, and the method returns false.
      enemyLevelMin = Mathf.Clamp(playerLevel + _data.EnemiesLevel.Min, 0, playerLevel + _data.EnemiesLevel.Min);
      enemyLevelMax = Mathf.Clamp(playerLevel + _data.EnemiesLevel.Max, enemyLevelMin, playerLevel + _data.EnemiesLevel.Max);
      if (enemyLevelMax <= 0) return false;

      return true;
    }
  }
}
