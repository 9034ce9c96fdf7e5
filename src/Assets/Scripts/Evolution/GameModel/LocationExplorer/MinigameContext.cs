/*
 * Bundles what started a minigame: a game point, a quest assault unit, or a trader purchase with
 * its good and price. Each constructor fills only its own fields and leaves the others null.
 * LastGame is a plain flag that callers set after construction.
 */
using System.Collections.Generic;
using Evolution.GameModel.Quests;
using ServerData;
using System;

namespace Evolution.GameModel.LocationExplorer
{
    public class MinigameContext
    {
        public readonly GamePoint GamePoint;
        public readonly QuestAssaultUnit QuestUnit;
        public readonly ModelTrader Trader;
        public readonly StoreGood Good;
        public readonly IEnumerable<Tuple<Item, int>> Price;

        bool _lastGame;

        public MinigameContext(ModelTrader trader, StoreGood good, IEnumerable<Tuple<Item, int>> price)
        {
            Trader = trader;
            Good = good;
            Price = price;
        }

        public MinigameContext(QuestAssaultUnit questUnit)
        {
            QuestUnit = questUnit;
        }

        public MinigameContext(GamePoint gamePoint)
        {
            GamePoint = gamePoint;
        }

        public bool LastGame
        {
            get { return _lastGame; }
            set { _lastGame = value; }
        }
    }
}
