/*
 * Two immutable message objects for the inventory GUI: one pairs a tag with an optional item type,
 * the other carries a single unique item. Each sets its fields only in the constructor, exposes
 * them read-only, and formats them as text in ToString.
 */
using ServerData;
using static Assets.Plugins.GameModel.ModelWarehouse;

namespace Assets.Plugins.Evolution.GUI.Inventory
{
    public class InventoryControllerMessage
    {
        private readonly Item.TypeE _itemType;
        private readonly TagE _tag;

        /// <summary>
        /// When no type is passed, it defaults to Item.TypeE.None.
        /// </summary>
        public InventoryControllerMessage(TagE tag, Item.TypeE type = Item.TypeE.None)
        {
            _tag = tag;
            _itemType = type;
        }

        public TagE Tag
        {
            get { return _tag; }
        }

        public Item.TypeE ItemType
        {
            get { return _itemType; }
        }

        public override string ToString()
        {
            return string.Format("Tag: {0}, ItemType: {1}",_tag,_itemType);
        }

        public enum TagE
        {
            Debug,
            RefreshEntrysOfType,
            UpdateTopNews,
            ChangeInventoryFiltration,
            SelectFilterButton,
            ShowItem
        }
    }

    public class ShowItemMessage
    {
        /// <summary>
        /// Set once from the constructor argument. If that argument is null, ToString prints an
        /// empty value for it.
        /// </summary>
        private readonly UniqueItem _uitem;

        public ShowItemMessage(UniqueItem uitem)
        {
            _uitem = uitem;
        }

        public UniqueItem Uitem
        {
            get { return _uitem; }
        }

        public override string ToString()
        {
            return string.Format("{0}, Uitem: {1}", "ShowItemMessage", _uitem);
        }        
    }
}
