/*
 * Defines data records that are each built in one of three ways: from a string-keyed dictionary,
 * by copying another instance, or from explicit arguments. Every record keeps a Storage reference
 * that it uses to turn integer ids into linked records. SettingsTutorials holds seventeen ids into
 * Storage.Dialogs and SkillsUpgrade holds one id into Storage.SkillsArtikuls; both look these ids
 * up again on every property read, and both offer IsAllLinksValid to check the links in one pass.
 * SkillsArtikul and SoundProfile carry an entry id through the ServerDataEntry base. Nested arrays
 * are built element by element from the dictionary and are shared, not duplicated, by the copy
 * constructors.
 */
using System; //Standard Namespace
using System.Collections.Generic; //Standard Namespace
using System.Diagnostics; //Standard Namespace

using UnityEngine; //Standard Namespace


using Assets.Plugins;
using Assets.Plugins.Common; //Used for type IntEx in expression: 'public IntEx Val'.


namespace ServerData {
    //Tutorial Class Start.
    public class SettingsTutorials {
        /// <summary>
        /// Shared reference passed on unchanged by the copy constructor. Every Dialog property
        /// below reads Storage.Dialogs through it at the moment of the call, so a result reflects
        /// whatever that collection holds then.
        /// </summary>
        internal readonly Storage Storage;
        
        /// <summary>
        /// Each of these seventeen ints is an id into Storage.Dialogs, not a Dialog. The matching
        /// internal property turns it into a Dialog on demand. The fields are readonly, so pointing
        /// a tutorial at another dialog means building a new instance.
        /// </summary>
        private readonly int _DialogTutoriaFirstEnterOnMap;
        private readonly int _DialogTutorial4Level;
        private readonly int _DialogTutorialChangeWeapon;
        private readonly int _DialogTutorialFirstBossTarget;
        private readonly int _DialogTutorialFirstGrenade;
        private readonly int _DialogTutorialPistolPuton;
        private readonly int _DialogTutorialReload;
        private readonly int _DialogTutorialRessurect;
        private readonly int _DialogTutorialSearchIron;
        private readonly int _DialogTutorialShoot;
        private readonly int _DialogTutorialSit;
        private readonly int _DialogTutorialStandup;
        private readonly int _DialogTutorialTeraforming;
        private readonly int _TutorialChangeTarget;
        private readonly int _TutorialGlobusTrackShow;
        private readonly int _TutorialSniperShoot;
        private readonly int _TutorialThrowGrenade;

        /// <summary>
        /// Field-for-field copy of the ids and the Storage reference, so both instances resolve to
        /// the same dialogs through the same Storage. A new id field must be added here as well;
        /// otherwise copies keep the int default of 0 for it.
        /// </summary>
        internal SettingsTutorials(SettingsTutorials other) {
            Storage = other.Storage;
            _DialogTutorialSearchIron=other._DialogTutorialSearchIron;
            _DialogTutorialFirstGrenade=other._DialogTutorialFirstGrenade;
            _DialogTutorialTeraforming=other._DialogTutorialTeraforming;
            _DialogTutorial4Level=other._DialogTutorial4Level;
            _DialogTutoriaFirstEnterOnMap=other._DialogTutoriaFirstEnterOnMap;
            _DialogTutorialPistolPuton=other._DialogTutorialPistolPuton;
            _DialogTutorialFirstBossTarget=other._DialogTutorialFirstBossTarget;
            _DialogTutorialSit=other._DialogTutorialSit;
            _DialogTutorialStandup=other._DialogTutorialStandup;
            _DialogTutorialShoot=other._DialogTutorialShoot;
            _DialogTutorialChangeWeapon=other._DialogTutorialChangeWeapon;
            _DialogTutorialReload=other._DialogTutorialReload;
            _TutorialGlobusTrackShow=other._TutorialGlobusTrackShow;
            _TutorialSniperShoot=other._TutorialSniperShoot;
            _TutorialChangeTarget=other._TutorialChangeTarget;
            _TutorialThrowGrenade=other._TutorialThrowGrenade;
            _DialogTutorialRessurect=other._DialogTutorialRessurect;
        }

        /// <summary>
        /// Reads each id from the hash under a camelCase key that mirrors the field name, with 0 as
        /// the default argument. The keys are spelled exactly as shown, including
        /// dialogTutoriaFirstEnterOnMap and dialogTutorialRessurect. Changing a key string changes
        /// which hash entry feeds the field.
        /// </summary>
        internal SettingsTutorials(Storage storage, Dictionary<string, object> hash) {
            Storage = storage;

            // GetValues is given null and the hash, and all of the Get calls that follow read from
            // that one hash.
            JsonUtils.GetValues j = new JsonUtils.GetValues(null, hash);
            j.Get(out _DialogTutorialSearchIron, "dialogTutorialSearchIron", 0);
            j.Get(out _DialogTutorialFirstGrenade, "dialogTutorialFirstGrenade", 0);
            j.Get(out _DialogTutorialTeraforming, "dialogTutorialTeraforming", 0);
            j.Get(out _DialogTutorial4Level, "dialogTutorial4Level", 0);
            j.Get(out _DialogTutoriaFirstEnterOnMap, "dialogTutoriaFirstEnterOnMap", 0);
            j.Get(out _DialogTutorialPistolPuton, "dialogTutorialPistolPuton", 0);
            j.Get(out _DialogTutorialFirstBossTarget, "dialogTutorialFirstBossTarget", 0);
            j.Get(out _DialogTutorialSit, "dialogTutorialSit", 0);
            j.Get(out _DialogTutorialStandup, "dialogTutorialStandup", 0);
            j.Get(out _DialogTutorialShoot, "dialogTutorialShoot", 0);
            j.Get(out _DialogTutorialChangeWeapon, "dialogTutorialChangeWeapon", 0);
            j.Get(out _DialogTutorialReload, "dialogTutorialReload", 0);
            j.Get(out _TutorialGlobusTrackShow, "tutorialGlobusTrackShow", 0);
            j.Get(out _TutorialSniperShoot, "tutorialSniperShoot", 0);
            j.Get(out _TutorialChangeTarget, "tutorialChangeTarget", 0);
            j.Get(out _TutorialThrowGrenade, "tutorialThrowGrenade", 0);
            j.Get(out _DialogTutorialRessurect, "dialogTutorialRessurect", 0);
        }

        /// <summary>
        /// Takes the ids by position, in the same order that the hash constructor reads them and
        /// ToString prints them, which is not the field declaration order. Every parameter is an
        /// int, so swapping two arguments still compiles and silently links the wrong dialogs.
        /// </summary>
        internal SettingsTutorials(Storage storage,int DialogTutorialSearchIron_, 
                                                   int DialogTutorialFirstGrenade_, 
                                                   int DialogTutorialTeraforming_, 
                                                   int DialogTutorial4Level_, 
                                                   int DialogTutoriaFirstEnterOnMap_, 
                                                   int DialogTutorialPistolPuton_, 
                                                   int DialogTutorialFirstBossTarget_, 
                                                   int DialogTutorialSit_, 
                                                   int DialogTutorialStandup_, 
                                                   int DialogTutorialShoot_, 
                                                   int DialogTutorialChangeWeapon_,
                                                   int DialogTutorialReload_,
                                                   int TutorialGlobusTrackShow_,
                                                   int TutorialSniperShoot_,
                                                   int TutorialChangeTarget_,
                                                   int TutorialThrowGrenade_,
                                                   int DialogTutorialRessurect_) {
            Storage = storage;
            _DialogTutorialSearchIron=DialogTutorialSearchIron_;
            _DialogTutorialFirstGrenade=DialogTutorialFirstGrenade_;
            _DialogTutorialTeraforming=DialogTutorialTeraforming_;
            _DialogTutorial4Level=DialogTutorial4Level_;
            _DialogTutoriaFirstEnterOnMap=DialogTutoriaFirstEnterOnMap_;
            _DialogTutorialPistolPuton=DialogTutorialPistolPuton_;
            _DialogTutorialFirstBossTarget=DialogTutorialFirstBossTarget_;
            _DialogTutorialSit=DialogTutorialSit_;
            _DialogTutorialStandup=DialogTutorialStandup_;
            _DialogTutorialShoot=DialogTutorialShoot_;
            _DialogTutorialChangeWeapon=DialogTutorialChangeWeapon_;
            _DialogTutorialReload=DialogTutorialReload_;
            _TutorialGlobusTrackShow=TutorialGlobusTrackShow_;
            _TutorialSniperShoot=TutorialSniperShoot_;
            _TutorialChangeTarget=TutorialChangeTarget_;
            _TutorialThrowGrenade=TutorialThrowGrenade_;
            _DialogTutorialRessurect=DialogTutorialRessurect_;
        }

        /// <summary>
        /// Resolves the stored id against Storage.Dialogs on each read, with no caching. The string
        /// argument is the property's own name, passed to Utils.GetFrom with the id. The sixteen
        /// properties after this one follow the same pattern, each with its own field and name.
        /// </summary>
        internal Dialog DialogTutoriaFirstEnterOnMap {
            get {
                return Utils.GetFrom(Storage.Dialogs, _DialogTutoriaFirstEnterOnMap, "DialogTutoriaFirstEnterOnMap");
            }
        }
        internal Dialog DialogTutorial4Level {
            get {
                return Utils.GetFrom(Storage.Dialogs, _DialogTutorial4Level, "DialogTutorial4Level");
            }
        }
        internal Dialog DialogTutorialChangeWeapon {
            get {
                return Utils.GetFrom(Storage.Dialogs, _DialogTutorialChangeWeapon, "DialogTutorialChangeWeapon");
            }
        }
        internal Dialog DialogTutorialFirstBossTarget {
            get {
                return Utils.GetFrom(Storage.Dialogs, _DialogTutorialFirstBossTarget, "DialogTutorialFirstBossTarget");
            }
        }
        internal Dialog DialogTutorialFirstGrenade {
            get {
                return Utils.GetFrom(Storage.Dialogs, _DialogTutorialFirstGrenade, "DialogTutorialFirstGrenade");
            }
        }
        internal Dialog DialogTutorialPistolPuton {
            get {
                return Utils.GetFrom(Storage.Dialogs, _DialogTutorialPistolPuton, "DialogTutorialPistolPuton");
            }
        }
        internal Dialog DialogTutorialReload {
            get {
                return Utils.GetFrom(Storage.Dialogs, _DialogTutorialReload, "DialogTutorialReload");
            }
        }
        internal Dialog DialogTutorialRessurect {
            get {
                return Utils.GetFrom(Storage.Dialogs, _DialogTutorialRessurect, "DialogTutorialRessurect");
            }
        }
        internal Dialog DialogTutorialSearchIron {
            get {
                return Utils.GetFrom(Storage.Dialogs, _DialogTutorialSearchIron, "DialogTutorialSearchIron");
            }
        }
        internal Dialog DialogTutorialShoot {
            get {
                return Utils.GetFrom(Storage.Dialogs, _DialogTutorialShoot, "DialogTutorialShoot");
            }
        }
        internal Dialog DialogTutorialSit {
            get {
                return Utils.GetFrom(Storage.Dialogs, _DialogTutorialSit, "DialogTutorialSit");
            }
        }
        internal Dialog DialogTutorialStandup {
            get {
                return Utils.GetFrom(Storage.Dialogs, _DialogTutorialStandup, "DialogTutorialStandup");
            }
        }
        internal Dialog DialogTutorialTeraforming {
            get {
                return Utils.GetFrom(Storage.Dialogs, _DialogTutorialTeraforming, "DialogTutorialTeraforming");
            }
        }
        /// <summary>
        /// Like the other three properties whose names start with Tutorial rather than
        /// DialogTutorial, this one still resolves into Storage.Dialogs, the same collection the
        /// rest use.
        /// </summary>
        internal Dialog TutorialChangeTarget {
            get {
                return Utils.GetFrom(Storage.Dialogs, _TutorialChangeTarget, "TutorialChangeTarget");
            }
        }
        internal Dialog TutorialGlobusTrackShow {
            get {
                return Utils.GetFrom(Storage.Dialogs, _TutorialGlobusTrackShow, "TutorialGlobusTrackShow");
            }
        }
        internal Dialog TutorialSniperShoot {
            get {
                return Utils.GetFrom(Storage.Dialogs, _TutorialSniperShoot, "TutorialSniperShoot");
            }
        }
        internal Dialog TutorialThrowGrenade {
            get {
                return Utils.GetFrom(Storage.Dialogs, _TutorialThrowGrenade, "TutorialThrowGrenade");
            }
        }

        /// <summary>
        /// Prints the raw ids, not the resolved dialogs, so it never reads Storage.Dialogs.
        /// Placeholders {0} to {16} match the arguments in order, so a new field needs both a new
        /// placeholder and a matching argument in the same position.
        /// </summary>
        public override string ToString() {
            return String.Format("DialogTutorialSearchIron={0}, DialogTutorialFirstGrenade={1}, DialogTutorialTeraforming={2}, DialogTutorial4Level={3}, DialogTutoriaFirstEnterOnMap={4}, DialogTutorialPistolPuton={5}, DialogTutorialFirstBossTarget={6}, DialogTutorialSit={7}, DialogTutorialStandup={8}, DialogTutorialShoot={9}, DialogTutorialChangeWeapon={10}, DialogTutorialReload={11}, TutorialGlobusTrackShow={12}, TutorialSniperShoot={13}, TutorialChangeTarget={14}, TutorialThrowGrenade={15}, DialogTutorialRessurect={16}", Utils.ToString(_DialogTutorialSearchIron), Utils.ToString(_DialogTutorialFirstGrenade), Utils.ToString(_DialogTutorialTeraforming), Utils.ToString(_DialogTutorial4Level), Utils.ToString(_DialogTutoriaFirstEnterOnMap), Utils.ToString(_DialogTutorialPistolPuton), Utils.ToString(_DialogTutorialFirstBossTarget), Utils.ToString(_DialogTutorialSit), Utils.ToString(_DialogTutorialStandup), Utils.ToString(_DialogTutorialShoot), Utils.ToString(_DialogTutorialChangeWeapon), Utils.ToString(_DialogTutorialReload), Utils.ToString(_TutorialGlobusTrackShow), Utils.ToString(_TutorialSniperShoot), Utils.ToString(_TutorialChangeTarget), Utils.ToString(_TutorialThrowGrenade), Utils.ToString(_DialogTutorialRessurect));
        }
        /// <summary>
        /// Checks the seventeen ids one at a time, in the constructors' read order, and returns
        /// false at the first one that Utils.IsGetFromValid rejects. The remaining ids are left
        /// unchecked. For example, if _DialogTutorialTeraforming fails, the checks from
        /// _DialogTutorial4Level onward never run. True means all seventeen passed.
        /// </summary>
        internal bool IsAllLinksValid() {
            if (!Utils.IsGetFromValid(Storage.Dialogs, _DialogTutorialSearchIron, "DialogTutorialSearchIron")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _DialogTutorialFirstGrenade, "DialogTutorialFirstGrenade")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _DialogTutorialTeraforming, "DialogTutorialTeraforming")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _DialogTutorial4Level, "DialogTutorial4Level")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _DialogTutoriaFirstEnterOnMap, "DialogTutoriaFirstEnterOnMap")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _DialogTutorialPistolPuton, "DialogTutorialPistolPuton")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _DialogTutorialFirstBossTarget, "DialogTutorialFirstBossTarget")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _DialogTutorialSit, "DialogTutorialSit")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _DialogTutorialStandup, "DialogTutorialStandup")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _DialogTutorialShoot, "DialogTutorialShoot")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _DialogTutorialChangeWeapon, "DialogTutorialChangeWeapon")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _DialogTutorialReload, "DialogTutorialReload")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _TutorialGlobusTrackShow, "TutorialGlobusTrackShow")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _TutorialSniperShoot, "TutorialSniperShoot")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _TutorialChangeTarget, "TutorialChangeTarget")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _TutorialThrowGrenade, "TutorialThrowGrenade")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _DialogTutorialRessurect, "DialogTutorialRessurect")) return false;
            return true;
        }
    }
    //Tutorial Class End.

    //Skill Class Start.
    public class Skill {
        /// <summary>
        /// No member of Skill reads this reference, because its three strings are used as they are
        /// rather than resolved into linked records.
        /// </summary>
        internal readonly Storage Storage;
        
        /// <summary>
        /// Value and ValueHidden are readonly and set once by whichever constructor runs.
        /// </summary>
        internal readonly string Value;
        internal readonly string ValueHidden;
        
        /// <summary>
        /// Writable, unlike its two neighbours, so it alone can change after construction. It is a
        /// plain string rather than an id resolved through Storage, and Skill has no
        /// IsAllLinksValid.
        /// </summary>
        internal string SkillCode;

        internal Skill(Skill other) {
            Storage = other.Storage;
            SkillCode=other.SkillCode;
            Value=other.Value;
            ValueHidden=other.ValueHidden;
        }

        /// <summary>
        /// Each of the three strings is read with string.Empty as the default argument.
        /// </summary>
        internal Skill(Storage storage, Dictionary<string, object> hash) {
            Storage = storage;

            JsonUtils.GetValues j = new JsonUtils.GetValues(null, hash);
            j.Get(out SkillCode, "skillCode", string.Empty);
            j.Get(out Value, "value", string.Empty);
            j.Get(out ValueHidden, "valueHidden", string.Empty);
        }

        /// <summary>
        /// Assigns the arguments directly with no checks, so a null passed here stays null.
        /// </summary>
        internal Skill(Storage storage,string SkillCode_,
                                       string Value_,
                                       string ValueHidden_) {
            Storage = storage;
            SkillCode=SkillCode_;
            Value=Value_;
            ValueHidden=ValueHidden_;
        }

        public override string ToString() {
            return String.Format("SkillCode={0}, Value={1}, ValueHidden={2}", Utils.ToString(SkillCode), Utils.ToString(Value), Utils.ToString(ValueHidden));
        }
    }
    //Skill Class End.

    //SkillsArtikul Class Start.
    public class SkillsArtikul : ServerDataEntry {
        /// <summary>
        /// Code, Title and the three flags are readonly. The entry's id is held by the
        /// ServerDataEntry base, not by a field in this class.
        /// </summary>
        internal readonly string Code;
        
        internal readonly bool Comparable;
        
        internal readonly Storage Storage;
        internal readonly string Title;
        
        internal readonly bool Visible;
        internal readonly bool VisibleExt;
        /// <summary>
        /// Order is stored in this IntEx rather than in a plain int. The field initializer runs
        /// before every constructor body, so the helper already exists when a constructor assigns
        /// Order or Val. Each instance creates its own helper, so copies never share one.
        /// </summary>
        private readonly IntEx Order_countable_helper__ = IntEx.Create();

        /// <summary>
        /// base(other.Id) keeps the source's entry id. Order is copied by value into the copy's own
        /// helper; the helper object itself is not shared.
        /// </summary>
        internal SkillsArtikul(SkillsArtikul other) : base(other.Id) {
            Storage = other.Storage;
            Code=other.Code;
            Title=other.Title;
            Order_countable_helper__.Val=other.Order_countable_helper__.Val;
            Visible=other.Visible;
            VisibleExt=other.VisibleExt;
            Comparable=other.Comparable;
        }

        /// <summary>
        /// The id arrives as a separate argument and is not read from the hash. Order is read into
        /// the helper's Val through JsonUtils.JsonGetInt with 0 as the default argument, while the
        /// strings and flags go through j.Get.
        /// </summary>
        internal SkillsArtikul(int id, Storage storage, Dictionary<string, object> hash) : base(id) {
            Storage = storage;

            JsonUtils.GetValues j = new JsonUtils.GetValues(null, hash);
            j.Get(out Code, "code", string.Empty);
            j.Get(out Title, "title", string.Empty);
            Order_countable_helper__.Val = JsonUtils.JsonGetInt("order", hash, 0);
            j.Get(out Visible, "visible", false);
            j.Get(out VisibleExt, "visibleExt", false);
            j.Get(out Comparable, "comparable", false);
        }

        /// <summary>
        /// Parameters run (storage, id, ...), while the hash constructor runs (id, storage, hash);
        /// the differing parameter types keep the two overloads apart. Order is set through the
        /// private setter, which writes into the helper that already exists.
        /// </summary>
        internal SkillsArtikul(Storage storage, int id, string Code_,
                                                  string Title_,
                                                  int Order_,
                                                  bool Visible_,
                                                  bool VisibleExt_,
                                                  bool Comparable_) : base(id) {
            Storage = storage;
            Code=Code_;
            Title=Title_;
            Order=Order_;
            Visible=Visible_;
            VisibleExt=VisibleExt_;
            Comparable=Comparable_;
        }
        /// <summary>
        /// Reads and writes pass straight through to the helper's Val. The setter is private, so
        /// code outside the class can only read Order.
        /// </summary>
        internal int Order {
            get {
                return Order_countable_helper__.Val;
            }
            private set {
                Order_countable_helper__.Val = value;
            }
        }

        /// <summary>
        /// Order is read through the property here, so the printed value is the helper's current
        /// Val.
        /// </summary>
        public override string ToString() {
            return String.Format("Code={0}, Title={1}, Order={2}, Visible={3}, VisibleExt={4}, Comparable={5}", Utils.ToString(Code), Utils.ToString(Title), Utils.ToString(Order), Utils.ToString(Visible), Utils.ToString(VisibleExt), Utils.ToString(Comparable));
        }
    }
    //SkillsArtikul Class End.

    //SkillsUpgrade Class Start.
    public class SkillsUpgrade {
        /// <summary>
        /// Read only by the SkillCode property and IsAllLinksValid, to look up the skill id in
        /// Storage.SkillsArtikuls.
        /// </summary>
        internal readonly Storage Storage;
        
        /// <summary>
        /// _SkillCode is an id that the SkillCode property exposes as a SkillsArtikul.
        /// </summary>
        private readonly int _SkillCode;
        /// <summary>
        /// Not readonly, and Price returns this same array object. Writing into its elements
        /// therefore changes this record and every copy that shares the array.
        /// </summary>
        private ItemCountMinMax[] _Price;
        /// <summary>
        /// Each of these four helpers backs one int property below. Field initializers create them,
        /// so constructors only write their Val.
        /// </summary>
        private readonly IntEx ETime_countable_helper__ = IntEx.Create();
        private readonly IntEx LevelCount_countable_helper__ = IntEx.Create();
        private readonly IntEx MaxValue_countable_helper__ = IntEx.Create();
        private readonly IntEx STime_countable_helper__ = IntEx.Create();

        /// <summary>
        /// The four IntEx values are copied by value into the new object's own helpers. _Price is
        /// copied by reference, so the source and the copy share one ItemCountMinMax array and its
        /// elements.
        /// </summary>
        internal SkillsUpgrade(SkillsUpgrade other) {
            Storage = other.Storage;
            _SkillCode=other._SkillCode;
            MaxValue_countable_helper__.Val=other.MaxValue_countable_helper__.Val;
            LevelCount_countable_helper__.Val=other.LevelCount_countable_helper__.Val;
            _Price=other._Price;
            STime_countable_helper__.Val=other.STime_countable_helper__.Val;
            ETime_countable_helper__.Val=other.ETime_countable_helper__.Val;
        }

        /// <summary>
        /// Reads skillCode with j.Get, the four helper-backed values with JsonUtils.JsonGetInt and
        /// a default argument of 0, and price as an array.
        /// </summary>
        internal SkillsUpgrade(Storage storage, Dictionary<string, object> hash) {
            Storage = storage;

            JsonUtils.GetValues j = new JsonUtils.GetValues(null, hash);
            j.Get(out _SkillCode, "skillCode", 0);
            MaxValue_countable_helper__.Val = JsonUtils.JsonGetInt("maxValue", hash, 0);
            LevelCount_countable_helper__.Val = JsonUtils.JsonGetInt("levelCount", hash, 0);
            // Builds the price array one element at a time. GetArray takes the dictionaries under
            // price, applies StorageBase.IsValidVersionFilter, and turns each one into an
            // ItemCountMinMax through the lambda. The lambda captures the same storage that this
            // record keeps.
            _Price=j.GetArray<ItemCountMinMax, Dictionary<string, object>>("price", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => { return new ItemCountMinMax(storage, objHash);});
            STime_countable_helper__.Val = JsonUtils.JsonGetInt("sTime", hash, 0);
            ETime_countable_helper__.Val = JsonUtils.JsonGetInt("eTime", hash, 0);
        }

        /// <summary>
        /// MaxValue, LevelCount, STime and ETime are set through their private setters, which write
        /// into the helpers the field initializers already created. Price_ is stored as passed, not
        /// copied.
        /// </summary>
        internal SkillsUpgrade(Storage storage,int SkillCode_,
                                              int MaxValue_,
                                              int LevelCount_,
                                              ItemCountMinMax[] Price_,
                                              int STime_,
                                              int ETime_) {
            Storage = storage;
            _SkillCode=SkillCode_;
            MaxValue=MaxValue_;
            LevelCount=LevelCount_;
            _Price=Price_;
            STime=STime_;
            ETime=ETime_;
        }
        /// <summary>
        /// Like LevelCount, MaxValue and STime below, this property forwards to its helper's Val
        /// and can only be set from inside the class.
        /// </summary>
        internal int ETime {
            get {
                return ETime_countable_helper__.Val;
            }
            private set {
                ETime_countable_helper__.Val = value;
            }
        }
        internal int LevelCount {
            get {
                return LevelCount_countable_helper__.Val;
            }
            private set {
                LevelCount_countable_helper__.Val = value;
            }
        }
        internal int MaxValue {
            get {
                return MaxValue_countable_helper__.Val;
            }
            private set {
                MaxValue_countable_helper__.Val = value;
            }
        }
        /// <summary>
        /// Returns the stored array itself, not a copy.
        /// </summary>
        internal ItemCountMinMax[] Price {
            get {
                return _Price;
            }
        }
        /// <summary>
        /// Looks up _SkillCode in Storage.SkillsArtikuls on each read, so the result follows the
        /// current contents of that collection. The constructor parameter SkillCode_ and the hash
        /// key skillCode hold the int id; only this property yields the SkillsArtikul record.
        /// </summary>
        internal SkillsArtikul SkillCode {
            get {
                return Utils.GetFrom(Storage.SkillsArtikuls, _SkillCode, "SkillCode");
            }
        }
        internal int STime {
            get {
                return STime_countable_helper__.Val;
            }
            private set {
                STime_countable_helper__.Val = value;
            }
        }

        /// <summary>
        /// Prints the raw _SkillCode id rather than the resolved SkillsArtikul. The Price array
        /// goes through the generic Utils.ToString overload for ItemCountMinMax.
        /// </summary>
        public override string ToString() {
            return String.Format("SkillCode={0}, MaxValue={1}, LevelCount={2}, Price={3}, STime={4}, ETime={5}", Utils.ToString(_SkillCode), Utils.ToString(MaxValue), Utils.ToString(LevelCount), Utils.ToString<ItemCountMinMax>(_Price), Utils.ToString(STime), Utils.ToString(ETime));
        }
        /// <summary>
        /// There is only one link here, so the result is exactly whether Utils.IsGetFromValid
        /// accepts _SkillCode against Storage.SkillsArtikuls. The price entries are not checked.
        /// </summary>
        internal bool IsAllLinksValid() {
            if (!Utils.IsGetFromValid(Storage.SkillsArtikuls, _SkillCode, "SkillCode")) return false;
            return true;
        }
    }
    //SkillsUpgrade Class End.

    //SoundProfile Class Start.
    public class SoundProfile : ServerDataEntry {
        /// <summary>
        /// Passed to every SoundProfileEntry that the hash constructor builds; SoundProfile itself
        /// does not otherwise read it.
        /// </summary>
        internal readonly Storage Storage;
        
        internal readonly string Title;
        
        /// <summary>
        /// Returned as it is by Sounds and shared with copies, so a change to one of its elements
        /// shows through every SoundProfile that holds the array.
        /// </summary>
        private SoundProfileEntry[] _Sounds;

        /// <summary>
        /// Keeps the source's id and Title and shares the same _Sounds array instance with it.
        /// </summary>
        internal SoundProfile(SoundProfile other) : base(other.Id) {
            Storage = other.Storage;
            Title=other.Title;
            _Sounds=other._Sounds;
        }

        /// <summary>
        /// The id comes in as an argument rather than from the hash. The sounds entries are built
        /// one per dictionary by the lambda, with StorageBase.IsValidVersionFilter passed to
        /// GetArray as its filter.
        /// </summary>
        internal SoundProfile(int id, Storage storage, Dictionary<string, object> hash) : base(id) {
            Storage = storage;

            JsonUtils.GetValues j = new JsonUtils.GetValues(null, hash);
            j.Get(out Title, "title", string.Empty);
            _Sounds=j.GetArray<SoundProfileEntry, Dictionary<string, object>>("sounds", StorageBase.IsValidVersionFilter, (Dictionary<string, object> objHash) => { return new SoundProfileEntry(storage, objHash);});
        }

        internal SoundProfile(Storage storage, int id, string Title_,
                                       SoundProfileEntry[] Sounds_) : base(id) {
            // Sounds_ is stored as passed, so the caller's array becomes this profile's array.
            Storage = storage;
            Title=Title_;
            _Sounds=Sounds_;
        }
        internal SoundProfileEntry[] Sounds {
            get {
                return _Sounds;
            }
        }

        public override string ToString() {
            return String.Format("Title={0}, Sounds={1}", Utils.ToString(Title), Utils.ToString<SoundProfileEntry>(_Sounds));
        }
    }
    //SoundProfile Class End.

    //SoundProfileEntry Class Start.
    public class SoundProfileEntry {
        /// <summary>
        /// Stored as the enum but read from the hash as an integer and converted, so it can hold a
        /// number that has no named member.
        /// </summary>
        internal readonly EventE Event;
        
        internal readonly bool PlayAlways;
        
        internal readonly Storage Storage;
        
        /// <summary>
        /// Writable, while Event and PlayAlways are readonly.
        /// </summary>
        internal string SoundName;

        internal SoundProfileEntry(SoundProfileEntry other) {
            Storage = other.Storage;
            SoundName=other.SoundName;
            Event=other.Event;
            PlayAlways=other.PlayAlways;
        }

        internal SoundProfileEntry(Storage storage, Dictionary<string, object> hash) {
            Storage = storage;

            JsonUtils.GetValues j = new JsonUtils.GetValues(null, hash);
            j.Get(out SoundName, "soundName", string.Empty);
            // Enum.ToObject converts the integer without checking it against the named members. A
            // value such as 0 or 41 therefore becomes an EventE equal to none of them, and every
            // comparison against a named member is false. EventE.None matches only Int32.MaxValue.
            Event = (EventE)Enum.ToObject(typeof (EventE), j.GetInt("event", 0));
            j.Get(out PlayAlways, "playAlways", false);
        }

        /// <summary>
        /// Takes the enum directly, so no integer conversion happens on this path.
        /// </summary>
        internal SoundProfileEntry(Storage storage, string SoundName_,
                                                    EventE Event_,
                                                    bool PlayAlways_) {
            Storage = storage;
            SoundName=SoundName_;
            Event=Event_;
            PlayAlways=PlayAlways_;
        }

        public override string ToString() {
            return String.Format("SoundName={0}, Event={1}, PlayAlways={2}", Utils.ToString(SoundName), Utils.ToString((object)Event), Utils.ToString(PlayAlways));
        }

        /// <summary>
        /// The numbers are explicit and run without gaps from 1 to 40. Because the hash supplies
        /// the integer, these numbers, not the member order, define the mapping. Changing an
        /// existing number changes how stored events are read; reordering the lines does not.
        /// </summary>
        public enum EventE : int {
            NearDeath = 1,
            Reload = 2,
            Crit = 3,
            EnemyDodge = 4,
            NearVictory = 5,
            KillEnemy = 6,
            Grenade = 7,
            HelloInBattle = 8,
            Win = 9,
            ReloadHit = 10,
            ReloadMiss = 11,
            HelloInPolygon = 12,
            TechCompleted = 13,
            BuildingRepair = 14,
            BaseAttacked = 15,
            ArsenalProductCompleted = 16,
            PolygonTrainCompleted = 17,
            BuildingBroken = 18,
            FactoryItemImprove = 19,
            RocketCreated = 20,
            ReactorFull = 21,
            IronMineFull = 22,
            MagmatitMineFull = 23,
            MineCaptured = 24,
            DominatorStart = 25,
            TraderStart = 26,
            AnomalyStart = 27,
            GameMissionUpdated = 28,
            NewAssaultQuest = 29,
            FriendHasBonus = 30,
            GeoPointUnlocked = 31,
            LocationIsClear = 32,
            ResourceLimitReached = 33,
            BuildingNowAvailable = 34,
            SecondWeaponAmmoMissingAfterBattle = 35,
            GrenadeMissingAfterBattle = 36,
            MedpackMissingAfterBattle = 37,
            AllyThrowGrenade = 38,
            OverlordStart = 39,
            KristalitMineFull = 40,
            /// <summary>
            /// Int32.MaxValue keeps None clear of the contiguous range above, so events appended
            /// after 40 do not collide with it.
            /// </summary>
            None = Int32.MaxValue
        }
    }
    //SoundProfileEntry Class End.
}
