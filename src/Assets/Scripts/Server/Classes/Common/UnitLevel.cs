/*
 * Holds one unit level record, read from a JSON-style dictionary or given directly. It covers the
 * level number, unit type, skills, experience, skill point, gold and PvP health values, plus a
 * numeric id into the storage's Bonus table. The numbers live in per-instance IntEx holders behind
 * properties with private setters, so all three constructors fill the same holders. The bonus link
 * is kept as a raw id and resolved through Storage on every read, and IsAllLinksValid checks that
 * it resolves.
 */
namespace ServerData {
  using System.Collections.Generic;
  using Assets.Plugins.Common;
  using Json = JsonUtils;

  public class UnitLevel : ServerDataEntry {
    
    /// <summary>
    /// Copies values, not holders: each IntEx field was created for this instance, so only .Val is
    /// transferred and the two objects keep separate holders. The skills array is assigned by
    /// reference, so both copies share one array.
    /// </summary>
    internal UnitLevel(UnitLevel other) : base(other.Id) {
      Storage         = other.Storage;
      Level_countable_helper__.Val = other.Level_countable_helper__.Val;
      Type            = other.Type;
      _Skills         = other._Skills;
      NeedExp_countable_helper__.Val = other.NeedExp_countable_helper__.Val;
      GiveSkillPoints_countable_helper__.Val = other.GiveSkillPoints_countable_helper__.Val;
      WinExp_countable_helper__.Val = other.WinExp_countable_helper__.Val;
      Gold_countable_helper__.Val = other.Gold_countable_helper__.Val;
      _Bonus          = other._Bonus;
      BonusHealthPvPEnemy_countable_helper__.Val = other.BonusHealthPvPEnemy_countable_helper__.Val;
    }

    /// <summary>
    /// Each lookup passes 0 as its default argument. Skills are built by GeneratorUtils.CreateSkill
    /// from each element's own sub-dictionary, with StorageBase.IsValidVersionFilter handed to
    /// GetArray.
    /// </summary>
    internal UnitLevel(int id, Storage storage, Dictionary<string, object> hash) : base(id) {
      this.Storage = storage;
      var getValues = new Json.GetValues(null, hash);
      Level_countable_helper__.Val = Json.JsonGetInt("level", hash, 0);
      // A plain enum cast does not check the number, so a stored 0 gives a TypeE value that
      // matches no named member.
      Type  = (TypeE)getValues.GetInt("type", 0);
      _Skills = getValues.GetArray("skills", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => GeneratorUtils.CreateSkill(storage, objHash));
      NeedExp_countable_helper__.Val = Json.JsonGetInt("needExp", hash, 0);
      GiveSkillPoints_countable_helper__.Val = Json.JsonGetInt("giveSkillPoints", hash, 0);
      WinExp_countable_helper__.Val = Json.JsonGetInt("winExp", hash, 0);
      Gold_countable_helper__.Val = Json.JsonGetInt("gold", hash, 0);
      // Only the bonus id is kept here; the Bonus object is looked up later through Storage.
      getValues.Get(out _Bonus, "bonus", 0);
      BonusHealthPvPEnemy_countable_helper__.Val = Json.JsonGetInt("bonusHealthPvPEnemy", hash, 0);
    }

    /// <summary>
    /// Goes through the private setters, which write into the same IntEx holders the other
    /// constructors fill directly.
    /// </summary>
    internal UnitLevel(Storage storage, int id, int Level_, TypeE Type_, Skill[] Skills_, int NeedExp_, int GiveSkillPoints_, int WinExp_, int Gold_, int Bonus_, int BonusHealthPvPEnemy_) : base(id) {
      Storage = storage;
      Level = Level_;
      Type  = Type_;
      _Skills = Skills_;
      NeedExp = NeedExp_;
      GiveSkillPoints = GiveSkillPoints_;
      WinExp = WinExp_;
      Gold  = Gold_;
      _Bonus  = Bonus_;
      BonusHealthPvPEnemy = BonusHealthPvPEnemy_;
    }

    public override bool IsHasMinMaxVersions { get { return true; }}
    
    internal Bonus Bonus {
      // Resolves the stored id against Storage.Bonus on every access rather than caching it.
      get { return Utils.GetFrom(this, Storage.Bonus, _Bonus, "Bonus"); }
    }
    
    internal int BonusHealthPvPEnemy {
      get { return BonusHealthPvPEnemy_countable_helper__.Val; }
      private set { BonusHealthPvPEnemy_countable_helper__.Val = value; }
    }
    
    internal int GiveSkillPoints {
      get { return GiveSkillPoints_countable_helper__.Val; }
      private set { GiveSkillPoints_countable_helper__.Val = value; }
    }
    
    internal int Gold {
      get { return Gold_countable_helper__.Val; }
      private set { Gold_countable_helper__.Val = value; }
    }
    
    internal int Level {
      get { return Level_countable_helper__.Val; }
      private set { Level_countable_helper__.Val = value; }
    }
    
    internal int NeedExp {
      get { return NeedExp_countable_helper__.Val; }
      private set { NeedExp_countable_helper__.Val = value; }
    }
    
    internal Skill[] Skills {
      get { return _Skills; }
    }
    
    internal int WinExp {
      get { return WinExp_countable_helper__.Val; }
      private set { WinExp_countable_helper__.Val = value; }
    }
    
    public override string ToString() {
      // Prints the raw bonus id rather than the resolved Bonus, so formatting does no Storage
      // lookup.
      return string.Format("Level={0}, Type={1}, Skills={2}, NeedExp={3}, GiveSkillPoints={4}, WinExp={5}, Gold={6}, Bonus={7}, BonusHealthPvPEnemy={8}", 
        Utils.ToString(Level), Utils.ToString((object)Type), Utils.ToString(_Skills), Utils.ToString(NeedExp), Utils.ToString(GiveSkillPoints), Utils.ToString(WinExp), Utils.ToString(Gold), Utils.ToString(_Bonus), Utils.ToString(BonusHealthPvPEnemy));
    }
    /// <summary>
    /// Checks the only link this record holds, the bonus id, against the same Storage.Bonus table
    /// the Bonus getter reads.
    /// </summary>
    internal bool IsAllLinksValid() {
      if (!Utils.IsGetFromValid(Storage.Bonus, _Bonus, "Bonus")) return false;
      return true;
    }
    public enum TypeE {
      Bot = 1,
      Boss = 2,
      Player = 3,
      None = int.MaxValue,
    }
    internal readonly Storage Storage;
    internal readonly TypeE Type;
    private readonly int _Bonus;
    private Skill[] _Skills;
    private readonly IntEx BonusHealthPvPEnemy_countable_helper__ = IntEx.Create();
    private readonly IntEx GiveSkillPoints_countable_helper__ = IntEx.Create();
    private readonly IntEx Gold_countable_helper__ = IntEx.Create();
    private readonly IntEx Level_countable_helper__ = IntEx.Create();
    private readonly IntEx NeedExp_countable_helper__ = IntEx.Create();
    private readonly IntEx WinExp_countable_helper__ = IntEx.Create();
  }

}
