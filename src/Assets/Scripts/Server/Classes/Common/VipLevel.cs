/*
 * Holds one VIP level: its level number, a crystalsBuyed count and an array of day rewards, read
 * from a JSON-style dictionary or given directly. The two numbers sit in per-instance IntEx
 * holders reached through properties with private setters. It keeps no links, so it has no link
 * check, and it does not override IsHasMinMaxVersions.
 */
namespace ServerData {
  using System.Collections.Generic;
  using Assets.Plugins.Common;
  using Json = JsonUtils;

  public class VipLevel : ServerDataEntry {
    
    /// <summary>
    /// Copies the two numbers into this instance's own holders and shares the day rewards array by
    /// reference.
    /// </summary>
    internal VipLevel(VipLevel other) : base(other.Id) {
      Storage           = other.Storage;
      Level_countable_helper__.Val = other.Level_countable_helper__.Val;
      CrystalsBuyed_countable_helper__.Val = other.CrystalsBuyed_countable_helper__.Val;
      _DayRewards       = other._DayRewards;
    }

    internal VipLevel(int id, Storage storage, Dictionary<string, object> hash) : base(id) {
      this.Storage = storage;
      var getValues = new Json.GetValues(null, hash);
      Level_countable_helper__.Val = Json.JsonGetInt("level", hash, 0);
      CrystalsBuyed_countable_helper__.Val = Json.JsonGetInt("crystalsBuyed", hash, 0);
      // Each reward element becomes an ItemCount built from its sub-dictionary with this level's
      // Storage.
      _DayRewards = getValues.GetArray("dayRewards", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => new ItemCount(storage, objHash));
    }

    internal VipLevel(Storage storage, int id, int Level_, int CrystalsBuyed_, ItemCount[] DayRewards_) : base(id) {
      Storage = storage;
      Level   = Level_;
      CrystalsBuyed = CrystalsBuyed_;
      _DayRewards = DayRewards_;
    }

    internal int CrystalsBuyed {
      get { return CrystalsBuyed_countable_helper__.Val; }
      private set { CrystalsBuyed_countable_helper__.Val = value; }
    }
    
    internal ItemCount[] DayRewards {
      get { return _DayRewards; }
    }
    
    internal int Level {
      get { return Level_countable_helper__.Val; }
      private set { Level_countable_helper__.Val = value; }
    }
    
    public override string ToString() {
      return string.Format("Level={0}, CrystalsBuyed={1}, DayRewards={2}", Utils.ToString(Level), Utils.ToString(CrystalsBuyed), Utils.ToString(_DayRewards));
    }
    internal readonly Storage Storage;
    private ItemCount[] _DayRewards;
    private readonly IntEx CrystalsBuyed_countable_helper__ = IntEx.Create();
    private readonly IntEx Level_countable_helper__ = IntEx.Create();
  }

}
