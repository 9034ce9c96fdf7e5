/*
 * Stores far, middle and near accuracy numbers for one weapon type, read from a JSON-style
 * dictionary or given directly. The three numbers use per-instance IntEx holders behind private
 * setters, and the weapon type is a readonly enum field. With no id and no links, nothing here is
 * resolved through Storage.
 */
namespace ServerData {
  using System.Collections.Generic;
  using Assets.Plugins.Common;
  using Json = JsonUtils;

  public class WeaponAccuracy {
    
    /// <summary>
    /// Transfers each number into this instance's own holder and leaves the source's holders
    /// untouched.
    /// </summary>
    internal WeaponAccuracy(WeaponAccuracy other) {
      Storage         = other.Storage;
      WeaponType      = other.WeaponType;
      Far_countable_helper__.Val = other.Far_countable_helper__.Val;
      Middle_countable_helper__.Val = other.Middle_countable_helper__.Val;
      Near_countable_helper__.Val = other.Near_countable_helper__.Val;
    }

    internal WeaponAccuracy(Storage storage, Dictionary<string, object> hash) {
      this.Storage = storage;
      var getValues = new Json.GetValues(null, hash);
      // The int is cast without checking, so a stored 0 gives a WeaponTypeE with no named member;
      // None is int.MaxValue, not 0.
      WeaponType = (WeaponTypeE)getValues.GetInt("weaponType", 0);
      Far_countable_helper__.Val = Json.JsonGetInt("far", hash, 0);
      Middle_countable_helper__.Val = Json.JsonGetInt("middle", hash, 0);
      Near_countable_helper__.Val = Json.JsonGetInt("near", hash, 0);
    }

    internal WeaponAccuracy(Storage storage, WeaponTypeE WeaponType_, int Far_, int Middle_, int Near_) {
      Storage   = storage;
      WeaponType = WeaponType_;
      Far       = Far_;
      Middle    = Middle_;
      Near      = Near_;
    }

    internal int Far {
      get { return Far_countable_helper__.Val; }
      private set { Far_countable_helper__.Val = value; }
    }
    
    internal int Middle {
      get { return Middle_countable_helper__.Val; }
      private set { Middle_countable_helper__.Val = value; }
    }
    
    internal int Near {
      get { return Near_countable_helper__.Val; }
      private set { Near_countable_helper__.Val = value; }
    }
    
    public override string ToString() {
      return string.Format("WeaponType={0}, Far={1}, Middle={2}, Near={3}", 
        Utils.ToString((object)WeaponType), Utils.ToString(Far), Utils.ToString(Middle), Utils.ToString(Near));
    }
    public enum WeaponTypeE {
      Pistol = 1,
      MachineGun = 2,
      Shotgun = 3,
      Heavygun = 4,
      None = int.MaxValue,
    }
    internal readonly Storage Storage;
    internal readonly WeaponTypeE WeaponType;
    private readonly IntEx Far_countable_helper__ = IntEx.Create();
    private readonly IntEx Middle_countable_helper__ = IntEx.Create();
    private readonly IntEx Near_countable_helper__ = IntEx.Create();
  }

}
