/*
 * Describes a group of units read from a JSON-style dictionary or given directly. It holds display
 * and animation settings, a direction, flags, the bots in the group, per-wave limits, random-pick
 * switches and three text fields for a Facebook kill post. Two links, the category tag and the
 * drop bonus, are kept as ids and resolved through Storage.Tags and Storage.Bonus on each read,
 * and IsAllLinksValid checks both. Only LocAnimSpeed goes through an IntEx holder; the other
 * scalar values are readonly fields set once in a constructor.
 */
namespace ServerData {
  using System.Collections.Generic;
  using Assets.Plugins.Common;
  using Json = JsonUtils;

  public class UnitsGroup : ServerDataEntry {
    
    /// <summary>
    /// Copies field by field. The bots and wave restriction arrays are shared by reference with the
    /// source, while LocAnimSpeed is copied into this instance's own IntEx holder.
    /// </summary>
    internal UnitsGroup(UnitsGroup other) : base(other.Id) {
      Storage            = other.Storage;
      Title              = other.Title;
      LocAnimName        = other.LocAnimName;
      LocAnimSpeed_countable_helper__.Val = other.LocAnimSpeed_countable_helper__.Val;
      Direction          = other.Direction;
      IsSwfLarge         = other.IsSwfLarge;
      IsMonster          = other.IsMonster;
      IsDominator        = other.IsDominator;
      _Category          = other._Category;
      _Bots              = other._Bots;
      _Drop              = other._Drop;
      _WaveRestrictions  = other._WaveRestrictions;
      RandomUnits        = other.RandomUnits;
      RandomWaves        = other.RandomWaves;
      KillInFacebookTitle = other.KillInFacebookTitle;
      KillInFacebookText = other.KillInFacebookText;
      KillInFacebookUrl  = other.KillInFacebookUrl;
    }

    /// <summary>
    /// Below, text lookups pass string.Empty, flag lookups false and number lookups 0 as their
    /// default arguments.
    /// </summary>
    internal UnitsGroup(int id, Storage storage, Dictionary<string, object> hash) : base(id) {
      this.Storage = storage;
      var getValues = new Json.GetValues(null, hash);

      getValues.Get(out Title, "title", string.Empty);
      getValues.Get(out LocAnimName, "locAnimName", string.Empty);
      LocAnimSpeed_countable_helper__.Val = Json.JsonGetInt("locAnimSpeed", hash, 0);
      // Cast without a range check: a stored 0 yields a DirectionE that is none of NW, NE, SW, SE
      // or None.
      Direction  = (DirectionE)getValues.GetInt("direction", 0);
      getValues.Get(out IsSwfLarge, "isSwfLarge", false);
      getValues.Get(out IsMonster, "isMonster", false);
      getValues.Get(out IsDominator, "isDominator", false);
      getValues.Get(out _Category, "category", 0);
      // Each bots element becomes a UnitInGroup built from its own sub-dictionary, with
      // StorageBase.IsValidVersionFilter handed to GetArray along with that factory.
      _Bots          = getValues.GetArray("bots", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => new UnitInGroup(storage, objHash));
      getValues.Get(out _Drop, "drop", 0);
      // Wave limits are read the same way: one WaveRestrictions per element, each sharing this
      // group's Storage.
      _WaveRestrictions = getValues.GetArray("waveRestrictions", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => new WaveRestrictions(storage, objHash));
      getValues.Get(out RandomUnits, "randomUnits", false);
      getValues.Get(out RandomWaves, "randomWaves", false);
      getValues.Get(out KillInFacebookTitle, "killInFacebookTitle", string.Empty);
      getValues.Get(out KillInFacebookText, "killInFacebookText", string.Empty);
      getValues.Get(out KillInFacebookUrl, "killInFacebookUrl", string.Empty);
    }

    /// <summary>
    /// Takes every value directly. LocAnimSpeed goes through its private setter into the IntEx
    /// holder, and both arrays are stored as passed.
    /// </summary>
    internal UnitsGroup(Storage storage, int id, string Title_, string LocAnimName_, int LocAnimSpeed_, DirectionE Direction_, bool IsSwfLarge_, bool IsMonster_, bool IsDominator_, int Category_, UnitInGroup[] Bots_, int Drop_, WaveRestrictions[] WaveRestrictions_, bool RandomUnits_, bool RandomWaves_, string KillInFacebookTitle_, string KillInFacebookText_, string KillInFacebookUrl_) : base(id) {
      Storage   = storage;
      Title     = Title_;
      LocAnimName = LocAnimName_;
      LocAnimSpeed = LocAnimSpeed_;
      Direction = Direction_;
      IsSwfLarge = IsSwfLarge_;
      IsMonster = IsMonster_;
      IsDominator = IsDominator_;
      _Category = Category_;
      _Bots     = Bots_;
      _Drop     = Drop_;
      _WaveRestrictions = WaveRestrictions_;
      RandomUnits = RandomUnits_;
      RandomWaves = RandomWaves_;
      KillInFacebookTitle = KillInFacebookTitle_;
      KillInFacebookText = KillInFacebookText_;
      KillInFacebookUrl = KillInFacebookUrl_;
    }

    public override bool IsHasMinMaxVersions { get { return true; }}
    
    internal UnitInGroup[] Bots {
      get { return _Bots; }
    }
    
    internal Tag Category {
      // Looked up from Storage.Tags by id on each access, not cached.
      get { return Utils.GetFrom(this, Storage.Tags, _Category, "Category"); }
    }
    
    internal Bonus Drop {
      // The drop is a Bonus looked up by id in Storage.Bonus, the same table UnitLevel uses for
      // its bonus.
      get { return Utils.GetFrom(this, Storage.Bonus, _Drop, "Drop"); }
    }
    
    internal int LocAnimSpeed {
      get { return LocAnimSpeed_countable_helper__.Val; }
      private set { LocAnimSpeed_countable_helper__.Val = value; }
    }
    
    internal WaveRestrictions[] WaveRestrictions {
      get { return _WaveRestrictions; }
    }
    
    public override string ToString() {
      // Category and Drop are printed as raw ids, so formatting never touches Storage.
      return string.Format("Title={0}, LocAnimName={1}, LocAnimSpeed={2}, Direction={3}, IsSwfLarge={4}, IsMonster={5}, IsDominator={6}, Category={7}, Bots={8}, Drop={9}, WaveRestrictions={10}, RandomUnits={11}, RandomWaves={12}, KillInFacebookTitle={13}, KillInFacebookText={14}, KillInFacebookUrl={15}", 
        Utils.ToString(Title), Utils.ToString(LocAnimName), Utils.ToString(LocAnimSpeed), Utils.ToString((object)Direction), Utils.ToString(IsSwfLarge), Utils.ToString(IsMonster), Utils.ToString(IsDominator), Utils.ToString(_Category), Utils.ToString(_Bots), Utils.ToString(_Drop), Utils.ToString(_WaveRestrictions), Utils.ToString(RandomUnits), Utils.ToString(RandomWaves), Utils.ToString(KillInFacebookTitle), Utils.ToString(KillInFacebookText), Utils.ToString(KillInFacebookUrl));
    }
    /// <summary>
    /// Returns false at the first unresolved link, checking the category tag before the drop bonus.
    /// The bots and wave restriction arrays are not checked here.
    /// </summary>
    internal bool IsAllLinksValid() {
      if (!Utils.IsGetFromValid(Storage.Tags, _Category, "Category")) return false;
      if (!Utils.IsGetFromValid(Storage.Bonus, _Drop, "Drop")) return false;
      return true;
    }
    public enum DirectionE {
      NW = 1,
      NE = 2,
      SW = 3,
      SE = 4,
      None = int.MaxValue,
    }
    internal readonly Storage Storage;
    internal readonly DirectionE Direction;
    internal readonly bool IsDominator;
    internal readonly bool IsMonster;
    internal readonly bool IsSwfLarge;
    internal readonly string KillInFacebookText;
    internal readonly string KillInFacebookTitle;
    internal readonly string KillInFacebookUrl;
    internal readonly string LocAnimName;
    internal readonly bool RandomUnits;
    internal readonly bool RandomWaves;
    internal readonly string Title;
    private readonly int _Category;
    private readonly int _Drop;
    private UnitInGroup[] _Bots;
    private WaveRestrictions[] _WaveRestrictions;
    private readonly IntEx LocAnimSpeed_countable_helper__ = IntEx.Create();
  }

}
