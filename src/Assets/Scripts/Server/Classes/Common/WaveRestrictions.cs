/*
 * Pairs a wave number with a maxCount value, both kept in per-instance IntEx holders; UnitsGroup
 * builds one of these for each element of its waveRestrictions list. It has no id and does not
 * derive from ServerDataEntry.
 */
namespace ServerData {
  using System.Collections.Generic;
  using Assets.Plugins.Common;
  using Json = JsonUtils;

  public class WaveRestrictions {
    
    /// <summary>
    /// Copies the values, not the holders, so the copy and the source stay independent.
    /// </summary>
    internal WaveRestrictions(WaveRestrictions other) {
      Storage       = other.Storage;
      Wave_countable_helper__.Val = other.Wave_countable_helper__.Val;
      MaxCount_countable_helper__.Val = other.MaxCount_countable_helper__.Val;
    }

    internal WaveRestrictions(Storage storage, Dictionary<string, object> hash) {
      this.Storage = storage;
      var getValues = new Json.GetValues(null, hash);
      // Both reads pass 0 as the default argument.
      Wave_countable_helper__.Val = Json.JsonGetInt("wave", hash, 0);
      MaxCount_countable_helper__.Val = Json.JsonGetInt("maxCount", hash, 0);
    }

    internal WaveRestrictions(Storage storage, int Wave_, int MaxCount_) {
      Storage   = storage;
      Wave      = Wave_;
      MaxCount  = MaxCount_;
    }

    internal int MaxCount {
      get { return MaxCount_countable_helper__.Val; }
      private set { MaxCount_countable_helper__.Val = value; }
    }
    
    internal int Wave {
      get { return Wave_countable_helper__.Val; }
      private set { Wave_countable_helper__.Val = value; }
    }
    
    public override string ToString() {
      return string.Format("Wave={0}, MaxCount={1}", Utils.ToString(Wave), Utils.ToString(MaxCount));
    }
    internal readonly Storage Storage;
    private readonly IntEx MaxCount_countable_helper__ = IntEx.Create();
    private readonly IntEx Wave_countable_helper__ = IntEx.Create();
  }

}
