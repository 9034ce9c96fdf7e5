/*
 * Carries loot taken at a search point: the Mine, the warehouse UniqueItem and a count, all fixed
 * at construction.
 */
using Assets.Plugins.Evolution.Protocols;

namespace Evolution.Protocols.Game
{
    sealed class TakeLootFromSearchPoint : Command
    {
        public readonly Assets.Plugins.GameModel.Mine Mine;
        public readonly Assets.Plugins.GameModel.ModelWarehouse.UniqueItem Item;
        public readonly int Count;

        public TakeLootFromSearchPoint(Assets.Plugins.GameModel.Mine mine, Assets.Plugins.GameModel.ModelWarehouse.UniqueItem item, int count)
        {
            Mine = mine;
            Item = item;
            Count = count;
        }
    }
}
