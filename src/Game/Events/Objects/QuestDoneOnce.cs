/*
 * Wraps the ModelQuest in a readonly field set by the constructor.
 */
using Evolution.GameModel.Quests;
using Evolution.Protocols;

namespace Evolution.Protocols.Game
{
    /// <summary>Квест выполнен</summary>
    sealed class QuestDoneOnce: Command
    {
        public QuestDoneOnce(ModelQuest quest)
        {
            Quest = quest;
        }
        public readonly ModelQuest Quest;
    }
}
