/*
 * Runs a kill-units quest whose settings come from a list of entries keyed by player level range.
 * GetEntry picks the entry for the current player level. Availability and StartImpl then follow
 * the single-setting fight quest: they derive an absolute enemy level range from the entry's
 * offsets and map bot tags to the units of their categories. StartImpl then picks one level, one
 * tag and a random count of units and starts a battle through ModelGame.I. Without a matching
 * entry the quest is neither available nor startable.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using ServerData;
using UnityEngine;

namespace Evolution.GameModel.Quests
{
  internal class ModelQuestFightForLevels : ModelQuestFightBase
  {
    private readonly Quest.KillUnitsGroupForLevels _data;

    internal ModelQuestFightForLevels(Quest data, QuestTypeE questType) : base(data, questType)
    {
      _data = Data.Meta as Quest.KillUnitsGroupForLevels;
    }

    private Quest.KillUnitsGroupForLevels.KillUnitsGroupForLevelsEntry GetEntry()
    {
      IntEx playerLevel = ModelGame.I.Player.Level.CurrentValue;

      // List.Find returns the first match or null, so where ranges overlap the earlier entry wins.
      return _data.Data.Find(x => Utils.InRange(playerLevel, x.PlayerLevel.Min, x.PlayerLevel.Max));
    }

    protected override bool IsAvailableImpl()
    {
      Quest.KillUnitsGroupForLevels.KillUnitsGroupForLevelsEntry entry = GetEntry();
      if (entry == null) return false;

      int enemyLevelMin = 0;
      int enemyLevelMax = 0;
      if (!GetEnemiesLevels(entry, ref enemyLevelMin, ref enemyLevelMax)) return false;

      Dictionary<BotTag, List<Unit>> units = CollectUnits(entry, enemyLevelMin, enemyLevelMax);
      return units.Count > 0;
    }

    internal override Unit UnitForPreview
    {
      get
      {
        // Always uses the first entry, whatever the player level, and passes its EnemiesLevel
        // bounds without adding the player level; the list must not be empty.
        int enemyLevelMin = _data.Data[0].EnemiesLevel.Min;
        int enemyLevelMax = _data.Data[0].EnemiesLevel.Max;

        Dictionary<BotTag, List<Unit>> units = ModelQuestFight.CollectUnits(enemyLevelMin, enemyLevelMax);
        // Returns the first unit of whichever tag the dictionary enumerates first, or null when no
        // tag has units.
        foreach (var pair in units)
        {
          return pair.Value[0];
        }

        return null;
      }
    }

    public static Dictionary<BotTag, List<Unit>> CollectUnits(Quest.KillUnitsGroupForLevels.KillUnitsGroupForLevelsEntry data, int enemyLevelMin, int enemyLevelMax)
    {
      var units = new Dictionary<BotTag, List<Unit>>();
      // Each bot tag valid for the range is linearized into a category list and paired with every
      // unit whose Category is in it. Tags with no units are dropped, so no list in the result is
      // empty.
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

    protected override bool StartImpl()
    {
      Quest.KillUnitsGroupForLevels.KillUnitsGroupForLevelsEntry data = GetEntry();
      if (data == null) return false;

      int enemyLevelMin = 0;
      int enemyLevelMax = 0;
      if (!GetEnemiesLevels(data, ref enemyLevelMin, ref enemyLevelMax))
      {
        Utils.Log("Quest.Start", Data.Id, "no levels", enemyLevelMin, enemyLevelMax);
        return false;
      }

      int enemyLevel = Utils.Random(enemyLevelMin, enemyLevelMax + 1);
      Utils.Log("Quest.Start", Data.Id, enemyLevelMin, enemyLevelMax, enemyLevel);

      Dictionary<BotTag, List<Unit>> units = CollectUnits(data, enemyLevel, enemyLevel);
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

      // The count comes from the entry, not the quest. Below one, the method reports success
      // without starting a battle; otherwise units are drawn with replacement from the chosen tag.
      int count = Utils.Random(data.EnemiesCount.Min, data.EnemiesCount.Max);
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

    private bool GetEnemiesLevels(Quest.KillUnitsGroupForLevels.KillUnitsGroupForLevelsEntry data, ref int enemyLevelMin, ref int enemyLevelMax)
    {
      IntEx playerLevel = ModelGame.I.Player.Level.CurrentValue;
      if (!Utils.InRange(playerLevel, data.PlayerLevel.Min, data.PlayerLevel.Max)) return false;

      // Lifts a negative minimum to zero and keeps the maximum at least the minimum. Player level
      // 10 with offsets -3 and 2 gives 7 to 12; a maximum of zero or less fails.
      enemyLevelMin = Mathf.Clamp(playerLevel + data.EnemiesLevel.Min, 0, playerLevel + data.EnemiesLevel.Min);
      enemyLevelMax = Mathf.Clamp(playerLevel + data.EnemiesLevel.Max, enemyLevelMin, playerLevel + data.EnemiesLevel.Max);
      if (enemyLevelMax <= 0) return false;

      return true;
    }
  }
}
