/*
 * Holds what fight quests share: the quest type given at construction, the arena name from the
 * quest data, and a flag set by ManualGroupReset.
 */
using ServerData;

namespace Evolution.GameModel.Quests
{
  internal abstract class ModelQuestFightBase : ModelQuest
  {
    private readonly QuestTypeE _questType;
    protected bool _manualGroupReset;

    internal ModelQuestFightBase(Quest data, QuestTypeE questType) : base(data)
    {
      _questType = questType;
    }

    public override QuestTypeE Type { get { return _questType; } }

    internal string ArenaName
    {
      get { return Data.ArenaName; }
    }

    internal virtual void ManualGroupReset()
    {
      _manualGroupReset = true;
    }
  }
}
