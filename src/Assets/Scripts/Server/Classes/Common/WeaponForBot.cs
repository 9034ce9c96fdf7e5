/*
 * Names one item for a bot by keeping its id and resolving it from Storage.Items on demand.
 * IsAllLinksValid reports whether that id resolves.
 */
namespace ServerData {
  using System.Collections.Generic;
  using Assets.Plugins.Common;
  using Json = JsonUtils;

  public class WeaponForBot {
    
    internal WeaponForBot(WeaponForBot other) {
      Storage       = other.Storage;
      _Item         = other._Item;
    }

    internal WeaponForBot(Storage storage, Dictionary<string, object> hash) {
      this.Storage = storage;
      var getValues = new Json.GetValues(null, hash);
      getValues.Get(out _Item, "item", 0);
    }

    internal WeaponForBot(Storage storage, int Item_) {
      Storage   = storage;
      _Item     = Item_;
    }

    internal Item Item {
      // Unlike the ServerDataEntry types, this passes no owner to Utils.GetFrom, only the table,
      // the id and the field name.
      get { return Utils.GetFrom(Storage.Items, _Item, "Item"); }
    }
    
    public override string ToString() {
      // Prints the id, not the resolved item.
      return string.Format("Item={0}", Utils.ToString(_Item));
    }
    internal bool IsAllLinksValid() {
      if (!Utils.IsGetFromValid(Storage.Items, _Item, "Item")) return false;
      return true;
    }
    internal readonly Storage Storage;
    private readonly int _Item;
  }

}
