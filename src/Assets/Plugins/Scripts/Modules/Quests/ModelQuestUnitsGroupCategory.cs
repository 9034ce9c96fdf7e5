/*
 * Models a fight quest against one units group drawn at random from a category chosen by player
 * level. Group caches its pick in _group. StartImpl starts the battle with that group and then
 * clears the cache, unless this quest is the capture quest named in server settings. Ordinary
 * quests therefore draw a new group on the next access, while the capture quest keeps its group
 * until ManualGroupReset.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Common;
using ServerData;

namespace Evolution.GameModel.Quests
{
  internal class ModelQuestUnitsGroupCategory : ModelQuestFightBase
  {
    private readonly Quest.KillUnitsGroupsFromCategory _data;
    private UnitsGroup _group;

    internal ModelQuestUnitsGroupCategory(Quest data, QuestTypeE questType) : base(data, questType)
    {
      _data = Data.Meta as Quest.KillUnitsGroupsFromCategory;
    }

    internal override UnitsGroup Group
    {
      get
      {
        // The first entry whose level range matches and whose categories hold any group is used.
        // If none qualifies, _group stays null and the search runs again on the next access.
        if (_group == null)
        {
          IntEx playerLevel = ModelGame.I.Player.Level.CurrentValue;
          // select data by player level
          foreach (Quest.KillUnitsGroupsFromCategory.KillUnitsGroupFromCategoryEntry entry in _data.Data)
          {
            if (Utils.InRange(playerLevel, entry.PlayerLevel.Min, entry.PlayerLevel.Max))
            {
              // select randomly group from selected category
              var cats = new List<Tag>();
              entry.Category.Linearize(cats);
              List<KeyValuePair<int, UnitsGroup>> groups =
                ModelGame.I.ServerData.UnitsGroups.Where(x => x.Value.Category != null && cats.Contains(x.Value.Category)).MakeList();

              if (groups.Count > 0)
              {
                _group = groups[Utils.Random(0, groups.Count)].Value;
                break;
              }
            }
          }
        }

        return _group;
      }
    }

    internal override Unit UnitForPreview
    {
      get
      {
        // Needs a non-null Group with at least one bot; it prefers a boss, then a captain, then
        // the first bot.
        UnitInGroup[] unitInGroups = Group.Bots;
        UnitInGroup unit = unitInGroups.Find(x => x.Type == UnitInGroup.TypeE.Boss);
        if (unit == null)
        {
          unit = unitInGroups.Find(x => x.Type == UnitInGroup.TypeE.Capitan);
        }

        return unit == null ? unitInGroups[0].Bot : unit.Bot;
      }
    }

    protected override bool StartImpl()
    {
      // Read into a local before the cache is cleared, so the battle uses the group already
      // chosen.
      UnitsGroup group = Group;
      if (Data != null && ModelGame.I.ServerData.SettingsCapture.Quest.Id == Data.Id)
      {
        // do nothing
      }
      else
        _group = null;

      return ModelGame.I.StartBattle(ModelGame.I.CurrentLocation, group, this, group.WaveRestrictions);
    }

    protected override void DestroyImpl()
    {
      // nothing
    }

    internal override void ManualGroupReset()
    {
      base.ManualGroupReset();
      _group = null;
    }
  }
}
