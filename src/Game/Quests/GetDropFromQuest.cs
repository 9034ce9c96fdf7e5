/*
 * Pairs a ModelQuest with its drop as item-count tuples, keeping the same array the caller passed.
 */
using Evolution.GameModel;
using Evolution.GameModel.Quests;
using Evolution.Protocols;
using ServerData;
using System;

namespace Evolution.Protocols.Game
{
    sealed class GetDropFromQuest : Command
    {

        public GetDropFromQuest(ModelQuest quest, Tuple<Item, int>[] drop)
        {
            Quest = quest;
            Drop = drop;
        }

        public readonly ModelQuest Quest;
        public readonly Tuple<Item, int>[] Drop;
    }
}
