using Assets.Plugins.GameModel;
using Evolution.GameModel;
using Evolution.Protocols;

namespace Evolution.Protocols
{
    sealed class ItemPutOn : Command
    {
        public ItemPutOn(ModelWarehouse.UniqueItem item, bool isFictivePut = false)
        {
            Item = item;
            IsFictivePut = isFictivePut;
        }

        /// <summary>Запись о предмете из склада, того юнита на которого одевается предмет</summary>
        public readonly ModelWarehouse.UniqueItem Item;
        /// <summary>Это нефактическое надевание - для префаба</summary>
        public readonly bool IsFictivePut;
    }
}
