/*
 * Builds one unit definition from server data and answers tech-tree queries about it. The parsing
 * constructor reads a string-keyed dictionary into plain fields, into integer ids for other
 * entries, and into arrays of nested entries built with the same Storage. Id fields stay as
 * numbers and are looked up in Storage tables each time a getter runs, so IsAllLinksValid can
 * check them before those getters are used. The two bonus queries scan the global tech tree for
 * completed analytical-center techs tied to this unit's Kind. Level, Scale and
 * RewardTacticalPoints live in IntEx holders that are read and written only through Val.
 */
using Assets.Plugins.Common;
using System;
using System.Collections.Generic;

namespace ServerData
{
  public class Unit : ServerDataEntry
  {
    internal readonly bool Armored;
    internal readonly bool DontHeal;
    internal readonly string Hair;
    internal readonly string Head;
    internal readonly bool Immortal;
    internal readonly string Model;
    internal readonly bool OutlineDisabled;
    internal readonly string Preview;
    internal readonly bool Sintetic;
    internal readonly string SoundDeath;
    internal readonly string SoundSupershot;
    /// <summary>
    /// Shared lookup source: every id-based getter and every nested element built while parsing
    /// reads its tables.
    /// </summary>
    internal readonly Storage Storage;
    internal readonly string Title;
    /// <summary>
    /// The six private ints below are raw ids into Storage tables; the matching getters resolve
    /// them on each access.
    /// </summary>
    private readonly int _Armor;
    private readonly int _ArmorUp;
    private readonly int _Category;
    private readonly int _Kind;
    private readonly int _MeleeWeapon;
    private readonly int _Weapon;
    /// <summary>
    /// Not readonly, but only the constructors assign these arrays.
    /// </summary>
    private BagElement[] _Bag;
    private Skill[] _Skills;
    private SummonedBotData[] _SummonedBots;
    private WeaponForBot[] _Weapons;
    /// <summary>
    /// The initializer is replaced by every constructor, so a Unit never keeps this empty list.
    /// </summary>
    internal readonly List<object> Ai = new List<object>();
    /// <summary>
    /// Each Unit gets its own IntEx holders; constructors copy or set only Val, never swap the
    /// instances.
    /// </summary>
    private readonly IntEx Level_countable_helper__ = IntEx.Create();
    private readonly IntEx RewardTacticalPoints_countable_helper__ = IntEx.Create();
    private readonly IntEx Scale_countable_helper__ = IntEx.Create();

    /// <summary>
    /// Copy constructor. The arrays and the Ai list are reference types, so the copy shares them
    /// with other, while the IntEx values are copied into this unit's own holders.
    /// </summary>
    internal Unit(Unit other)
        : base( other.Id )
    {
      Storage = other.Storage;
      Preview = other.Preview;
      Title = other.Title;
      Level_countable_helper__.Val = other.Level_countable_helper__.Val;
      _Category = other._Category;
      _Kind = other._Kind;
      Model = other.Model;
      _Weapon = other._Weapon;
      _MeleeWeapon = other._MeleeWeapon;
      _Weapons = other._Weapons;
      _ArmorUp = other._ArmorUp;
      _Armor = other._Armor;
      _Bag = other._Bag;
      Head = other.Head;
      Hair = other.Hair;
      Scale_countable_helper__.Val = other.Scale_countable_helper__.Val;
      SoundDeath = other.SoundDeath;
      SoundSupershot = other.SoundSupershot;
      OutlineDisabled = other.OutlineDisabled;
      Armored = other.Armored;
      Immortal = other.Immortal;
      Sintetic = other.Sintetic;
      DontHeal = other.DontHeal;
      RewardTacticalPoints_countable_helper__.Val = other.RewardTacticalPoints_countable_helper__.Val;
      _Skills = other._Skills;
      Ai = other.Ai;
      _SummonedBots = other._SummonedBots;
    }

    /// <summary>
    /// Parses one entry. Storage is assigned first because CreateAi, called near the end, passes
    /// this.Storage to every ThrowGrenade it builds.
    /// </summary>
    internal Unit(int id, Storage storage, Dictionary<string, object> hash)
        : base( id )
    {
      Storage = storage;

      // Wraps the hash so each field can be read by key with the fallback given in that call.
      var values = new JsonUtils.GetValues( null, hash );
      values.Get( out Preview, "preview", string.Empty );
      values.Get( out Title, "title", string.Empty );
      // A property cannot be passed as an out argument, so the IntEx-backed values are read with
      // JsonGetInt and stored in Val directly.
      Level_countable_helper__.Val = JsonUtils.JsonGetInt( "level", hash, 0 );
      values.Get( out _Category, "category", 0 );
      values.Get( out _Kind, "kind", 0 );
      values.Get( out Model, "model", string.Empty );
      values.Get( out _Weapon, "weapon", 0 );
      values.Get( out _MeleeWeapon, "meleeWeapon", 0 );
      // Array fields keep only entries that pass StorageBase.IsValidVersionFilter, and each kept
      // element is built from its own sub-dictionary with the same storage.
      _Weapons = values.GetArray<WeaponForBot, Dictionary<string, object>>( "weapons", StorageBase.IsValidVersionFilter, objHash => new WeaponForBot( storage, objHash ) );
      values.Get( out _ArmorUp, "armorUp", 0 );
      values.Get( out _Armor, "armor", 0 );
      _Bag = values.GetArray<BagElement, Dictionary<string, object>>( "bag", StorageBase.IsValidVersionFilter, objHash => new BagElement( storage, objHash ) );
      values.Get( out Head, "head", string.Empty );
      values.Get( out Hair, "hair", string.Empty );
      Scale_countable_helper__.Val = JsonUtils.JsonGetInt( "scale", hash, 0 );
      values.Get( out SoundDeath, "soundDeath", string.Empty );
      values.Get( out SoundSupershot, "soundSupershot", string.Empty );
      values.Get( out OutlineDisabled, "outlineDisabled", false );
      values.Get( out Armored, "armored", false );
      values.Get( out Immortal, "immortal", false );
      values.Get( out Sintetic, "sintetic", false );
      values.Get( out DontHeal, "dontHeal", false );
      RewardTacticalPoints_countable_helper__.Val = JsonUtils.JsonGetInt( "rewardTacticalPoints", hash, 0 );
      // Skills go through GeneratorUtils.CreateSkill rather than a constructor, so that helper
      // picks the concrete Skill built from each sub-dictionary.
      _Skills = values.GetArray<Skill, Dictionary<string, object>>( "skills", StorageBase.IsValidVersionFilter, objHash => GeneratorUtils.CreateSkill( storage, objHash ) );
      Dictionary<string, object> ai;
      // The "ai" sub-dictionary is passed straight to CreateAi, which calls ContainsKey on it, so
      // the parse depends on that value being a dictionary.
      values.Get( out ai, "ai" );
      Ai = CreateAi( ai );
      _SummonedBots = values.GetArray<SummonedBotData, Dictionary<string, object>>( "summonedBots", StorageBase.IsValidVersionFilter, objHash => new SummonedBotData( storage, objHash ) );
    }

    /// <summary>
    /// Builds a unit from given values. Level, Scale and RewardTacticalPoints go through their
    /// private setters into the IntEx holders; arrays and the list are stored as given, not copied.
    /// </summary>
    internal Unit(Storage storage, int id, string Preview_, string Title_, int Level_, int Category_, int Kind_, string Model_, int Weapon_, int MeleeWeapon_, WeaponForBot[] Weapons_, int ArmorUp_, int Armor_, BagElement[] Bag_, string Head_, string Hair_, int Scale_, string SoundDeath_, string SoundSupershot_, bool OutlineDisabled_, bool Armored_, bool Immortal_, bool Sintetic_, bool DontHeal_, int RewardTacticalPoints_, Skill[] Skills_, List<object> Ai_, SummonedBotData[] SummonedBots_)
        : base( id )
    {
      Storage = storage;
      Preview = Preview_;
      Title = Title_;
      Level = Level_;
      _Category = Category_;
      _Kind = Kind_;
      Model = Model_;
      _Weapon = Weapon_;
      _MeleeWeapon = MeleeWeapon_;
      _Weapons = Weapons_;
      _ArmorUp = ArmorUp_;
      _Armor = Armor_;
      _Bag = Bag_;
      Head = Head_;
      Hair = Hair_;
      Scale = Scale_;
      SoundDeath = SoundDeath_;
      SoundSupershot = SoundSupershot_;
      OutlineDisabled = OutlineDisabled_;
      Armored = Armored_;
      Immortal = Immortal_;
      Sintetic = Sintetic_;
      DontHeal = DontHeal_;
      RewardTacticalPoints = RewardTacticalPoints_;
      _Skills = Skills_;
      Ai = Ai_;
      _SummonedBots = SummonedBots_;
    }

    /// <summary>
    /// Starts all three outputs at zero, then checks every tech. A completed FromAnalyticalCenter
    /// tech whose bot kind is the very same instance as Kind sets one output to its battle-settings
    /// percent. With a null Kind, or no match, all three stay zero. Several matching techs of one
    /// type write the same value again, so only which types are present matters.
    /// </summary>
    public void GetAnalyticsCenterBonuses(out int addCritProbabilityPercent, out int sniperShotDamagePercent, out int botDamageAddPercent)
    {
      addCritProbabilityPercent = 0;
      sniperShotDamagePercent = 0;
      botDamageAddPercent = 0;
      // Kind runs a Storage lookup on each read, so it is checked once here before the loop
      // compares references.
      if( Kind != null )
      {
        foreach( var tech in ModelGame.I.TechTree.Techs.Values )
        {
          if( tech.Type == Evolution.GameModel.Technologies.Tech.TypeE.FromAnalyticalCenter && tech.Completed && ReferenceEquals( Kind, tech.AnalyticalCenterBotKind ) )
          {
            var type = tech.AnalyticalCenterTech;
            if( type == Technology.DiscoveryAnalyticalCenter.TechTypeE.critUpgrade )
              addCritProbabilityPercent = ModelGame.I.ServerData.SettingsBattle.AnalyticalCenterCritAddPercent;
            else if( type == Technology.DiscoveryAnalyticalCenter.TechTypeE.sniperShotDamage )
              sniperShotDamagePercent = ModelGame.I.ServerData.SettingsBattle.AnalyticalCenterSniperDamagePercent;
            else if( type == Technology.DiscoveryAnalyticalCenter.TechTypeE.botKindDamage )
              botDamageAddPercent = ModelGame.I.ServerData.SettingsBattle.AnalyticalCenterDamageAddPercent;
          }
        }
      }
    }

    /// <summary>
    /// Returns the highest tier among matching completed techs: critUpgrade gives 1,
    /// sniperShotDamage gives 2, botKindDamage gives 3. Example: with critUpgrade and
    /// sniperShotDamage both completed, Math.Max yields 2 in either order. No match or null Kind
    /// gives 0.
    /// </summary>
    public int ShowBloodDropsCount
    {
      get
      {
        var result = 0;
        if( Kind != null )
        {
          foreach( var tech in ModelGame.I.TechTree.Techs.Values )
          {
            if( tech.Type == Evolution.GameModel.Technologies.Tech.TypeE.FromAnalyticalCenter && tech.Completed && ReferenceEquals( Kind, tech.AnalyticalCenterBotKind ) )
            {
              var type = tech.AnalyticalCenterTech;
              if( type == Technology.DiscoveryAnalyticalCenter.TechTypeE.critUpgrade )
                result = Math.Max( result, 1 );
              else if( type == Technology.DiscoveryAnalyticalCenter.TechTypeE.sniperShotDamage )
                result = Math.Max( result, 2 );
              else if( type == Technology.DiscoveryAnalyticalCenter.TechTypeE.botKindDamage )
              {
                // 3 is the top tier, so the loop stops here because later techs cannot raise the
                // result.
                result = 3;
                break;
              }
            }
          }
        }
        return result;
      }
    }

    /// <summary>
    /// Each getter resolves its id through Utils.GetFrom on every call, passing this unit and the
    /// field name, so the result is not cached.
    /// </summary>
    internal Item Armor { get { return Utils.GetFrom( this, Storage.Items, _Armor, "Armor" ); } }
    internal Item ArmorUp { get { return Utils.GetFrom( this, Storage.Items, _ArmorUp, "ArmorUp" ); } }
    internal BagElement[] Bag { get { return _Bag; } }
    internal BotTag Category { get { return Utils.GetFrom( this, Storage.BotTags, _Category, "Category" ); } }
    internal BotKind Kind { get { return Utils.GetFrom( this, Storage.BotKinds, _Kind, "Kind" ); } }
    /// <summary>
    /// The private setters are used only by the value constructor; the other constructors write Val
    /// directly.
    /// </summary>
    internal int Level { get { return Level_countable_helper__.Val; } private set { Level_countable_helper__.Val = value; } }
    internal Item MeleeWeapon { get { return Utils.GetFrom( this, Storage.Items, _MeleeWeapon, "MeleeWeapon" ); } }
    internal int RewardTacticalPoints { get { return RewardTacticalPoints_countable_helper__.Val; } private set { RewardTacticalPoints_countable_helper__.Val = value; } }
    internal int Scale { get { return Scale_countable_helper__.Val; } private set { Scale_countable_helper__.Val = value; } }
    internal Skill[] Skills { get { return _Skills; } }
    internal SummonedBotData[] SummonedBots { get { return _SummonedBots; } }
    internal Item Weapon { get { return Utils.GetFrom( this, Storage.Items, _Weapon, "Weapon" ); } }
    internal WeaponForBot[] Weapons { get { return _Weapons; } }

    /// <summary>
    /// Link fields print their raw ids, not resolved entries, so this string can be built without a
    /// Storage lookup.
    /// </summary>
    public override string ToString()
    {
      return string.Format("Preview={0}, Title={1}, Level={2}, Category={3}, Kind={4}, Model={5}, Weapon={6}, MeleeWeapon={7}, Weapons={8}, ArmorUp={9}, Armor={10}, Bag={11}, Head={12}, Hair={13}, Scale={14}, SoundDeath={15}, SoundSupershot={16}, OutlineDisabled={17}, Armored={18}, Immortal={19}, Sintetic={20}, DontHeal={21}, RewardTacticalPoints={22}, Skills={23}, Ai={24}, SummonedBots={25}", ( Utils.ToString( Preview ) ), ( Utils.ToString( Title ) ), ( Utils.ToString( Level ) ), ( Utils.ToString( _Category ) ), ( Utils.ToString( _Kind ) ), ( Utils.ToString( Model ) ), ( Utils.ToString( _Weapon ) ), ( Utils.ToString( _MeleeWeapon ) ), ( Utils.ToString<WeaponForBot>( _Weapons ) ), ( Utils.ToString( _ArmorUp ) ), ( Utils.ToString( _Armor ) ), ( Utils.ToString<BagElement>( _Bag ) ), ( Utils.ToString( Head ) ), ( Utils.ToString( Hair ) ), ( Utils.ToString( Scale ) ), ( Utils.ToString( SoundDeath ) ), ( Utils.ToString( SoundSupershot ) ), ( Utils.ToString( OutlineDisabled ) ), ( Utils.ToString( Armored ) ), ( Utils.ToString( Immortal ) ), ( Utils.ToString( Sintetic ) ), ( Utils.ToString( DontHeal ) ), ( Utils.ToString( RewardTacticalPoints ) ), ( Utils.ToString<Skill>( _Skills ) ), ( Utils.ToString<object>( Ai ) ), ( Utils.ToString<SummonedBotData>( _SummonedBots ) ));
    }

    /// <summary>
    /// Checks the six id links and then the Ai list, returning false at the first one that fails;
    /// true means every one of them passed.
    /// </summary>
    internal bool IsAllLinksValid()
    {
      if( !Utils.IsGetFromValid( Storage.BotTags, _Category, "Category" ) )
        return false;
      if( !Utils.IsGetFromValid( Storage.BotKinds, _Kind, "Kind" ) )
        return false;
      if( !Utils.IsGetFromValid( Storage.Items, _Weapon, "Weapon" ) )
        return false;
      if( !Utils.IsGetFromValid( Storage.Items, _MeleeWeapon, "MeleeWeapon" ) )
        return false;
      if( !Utils.IsGetFromValid( Storage.Items, _ArmorUp, "ArmorUp" ) )
        return false;
      if( !Utils.IsGetFromValid( Storage.Items, _Armor, "Armor" ) )
        return false;
      // The Ai entries are checked as a group through GeneratorUtils; the other array fields are
      // not visited here.
      if( !GeneratorUtils.IsAllLinksValid( Ai ) )
        return false;
      return true;
    }

    /// <summary>
    /// Gives an empty list when data has no "rules". Otherwise each value of rules must be a
    /// dictionary, because the foreach cast throws on anything else. The keys are ignored and
    /// result follows the dictionary's enumeration order.
    /// </summary>
    private List<object> CreateAi(Dictionary<string, object> data)
    {
      var result = new List<object>();
      if( !data.ContainsKey( "rules" ) )
        return result;

      var rules = JsonUtils.JsonGet<Dictionary<string, object>>( "rules", data );
      foreach( Dictionary<string, object> rule in rules.Values )
      {
        var choice = JsonUtils.JsonGet<string>( "choice", rule );
        // Only "throwGrenade" becomes an element; any other choice is reported through
        // CantCreateJBuilderElement and left out of the result.
        if( choice == "throwGrenade" )
          result.Add( new ThrowGrenade( Storage, rule ) );
        else
          GeneratorUtils.CantCreateJBuilderElement( this, "Ai", choice, rule );
      }
      return result;
    }

    /// <summary>
    /// One AI rule holding three integers, hpMore, hpLess and prob, each read as 0 when missing
    /// from its dictionary.
    /// </summary>
    internal class ThrowGrenade
    {
      internal readonly Storage Storage;
      private readonly IntEx HpLess_countable_helper__ = IntEx.Create();
      private readonly IntEx HpMore_countable_helper__ = IntEx.Create();
      private readonly IntEx Prob_countable_helper__ = IntEx.Create();

      internal ThrowGrenade(Storage storage, Dictionary<string, object> data)
      {
        Storage = storage;
        HpMore_countable_helper__.Val = JsonUtils.JsonGetInt( "hpMore", data, 0 );
        HpLess_countable_helper__.Val = JsonUtils.JsonGetInt( "hpLess", data, 0 );
        Prob_countable_helper__.Val = JsonUtils.JsonGetInt( "prob", data, 0 );
      }

      /// <summary>
      /// Sets the three values directly for a rule built without a dictionary.
      /// </summary>
      internal ThrowGrenade(Storage storage, int hpMore, int hpLess, int prob)
      {
        Storage = storage;
        HpMore_countable_helper__.Val = hpMore;
        HpLess_countable_helper__.Val = hpLess;
        Prob_countable_helper__.Val = prob;
      }

      internal int HpLess { get { return HpLess_countable_helper__.Val; } private set { HpLess_countable_helper__.Val = value; } }
      internal int HpMore { get { return HpMore_countable_helper__.Val; } private set { HpMore_countable_helper__.Val = value; } }
      internal int Prob { get { return Prob_countable_helper__.Val; } private set { Prob_countable_helper__.Val = value; } }
    }
  }
}
