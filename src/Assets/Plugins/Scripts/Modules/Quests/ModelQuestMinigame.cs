/*
 * Models a minigame quest: starting always succeeds with no further work, and MinigamePoint
 * exposes the minigame from the quest data.
 */
using ServerData;

namespace Evolution.GameModel.Quests
{
  internal class ModelQuestMinigame : ModelQuest
  {
    public ModelQuestMinigame(Quest data) : base(data)
    {
    }

    protected override void DestroyImpl()
    {
      // nop
    }

    protected override bool StartImpl()
    {
      return true;
    }

    public override QuestTypeE Type { get { return QuestTypeE.Minigame; } }

    internal MiniGame MinigamePoint
    {
      get { return Data.MiniGamePoint; }
    }
  }
}
