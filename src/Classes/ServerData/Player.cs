/*
 * Holds one player or opponent record from server data, with links to items, dialogs, NPCs and
 * sound profiles stored as raw ids. It can be built from a JSON hash, from explicit values, as a
 * PvP opponent, or as a copy of another instance. Link properties resolve those ids through the
 * shared Storage on every access, and IsAllLinksValid checks that the single-id links resolve.
 * Level and RankPricePercentsK are kept in IntEx helpers instead of plain ints.
 */
using System.Collections.Generic;

using System;

namespace ServerData
{
    public class Player : ServerDataEntry
    {
        /// <summary>
        /// No constructor here assigns this field, so it stays null until something outside the
        /// class sets it.
        /// </summary>
        internal Skill[] WeaponPvPSkillsUpgrades;

        /// <summary>
        /// Shared with whoever passed it in; every link property and IsAllLinksValid read their
        /// collections from it.
        /// </summary>
        internal readonly Storage Storage;

        /// <summary>
        /// Copies field by field. Bag, Skills, BagInPvP and the price dictionary are reference
        /// types, so the copy shares those objects with the source instead of getting its own. The
        /// IntEx helpers are not shared: only their Val is copied into this instance's own helpers.
        /// </summary>
        internal Player(Player other)
            : base(other.Id)
        {
            Storage = other.Storage;
            Title = other.Title;
            Picture = other.Picture;
            _Npc = other._Npc;
            IsPlayer = other.IsPlayer;
            InStartGroup = other.InStartGroup;
            Level_countable_helper__.Val = other.Level_countable_helper__.Val;
            Model = other.Model;
            SwfName = other.SwfName;
            _Dialog = other._Dialog;
            _Weapon = other._Weapon;
            _ArmorUp = other._ArmorUp;
            _Armor = other._Armor;
            _SoundProfile = other._SoundProfile;
            _Bag = other._Bag;
            _Skills = other._Skills;
            Head = other.Head;
            Hair = other.Hair;
            _Price = other._Price;
            RankPricePercentsK_countable_helper__.Val = other.RankPricePercentsK_countable_helper__.Val;
            Desc = other.Desc;
            _MeleeWeaponInPvP = other._MeleeWeaponInPvP;
            _BagInPvP = other._BagInPvP;
            Armored = other.Armored;
            HealInPvP = other.HealInPvP;
            FacebookTitle = other.FacebookTitle;
            FacebookText = other.FacebookText;
            FacebookUrl = other.FacebookUrl;
        }

        internal Player(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;

            // Most fields fall back to the given default when their key is absent, for example an
            // empty title or id 0.
            var values = new JsonUtils.GetValues(null, hash);
            values.Get(out Title, "title", string.Empty);
            values.Get(out Picture, "picture", string.Empty);
            values.Get(out _Npc, "npc", 0);
            values.Get(out IsPlayer, "isPlayer", false);
            values.Get(out InStartGroup, "inStartGroup", false);
            // Level and rankPricePercentsK are read with JsonGetInt and written straight into the
            // IntEx helpers, not through values.Get.
            Level_countable_helper__.Val = JsonUtils.JsonGetInt("level", hash);
            values.Get(out Model, "model", string.Empty);
            values.Get(out SwfName, "swfName", string.Empty);
            values.Get(out _Dialog, "dialog", 0);
            values.Get(out _Weapon, "weapon", 0);
            values.Get(out _ArmorUp, "armorUp", 0);
            values.Get(out _Armor, "armor", 0);
            values.Get(out _SoundProfile, "soundProfile", 0);
            // Each array element must pass IsValidVersionFilter before the factory turns its hash
            // into a BagElement bound to the same storage.
            _Bag = values.GetArray("bag",
                StorageBase.IsValidVersionFilter,
                objHash => new BagElement(storage, objHash)
            );
            _Skills = values.GetArray("skills",
                StorageBase.IsValidVersionFilter,
                objHash => GeneratorUtils.CreateSkill(storage, objHash)
            );
            values.Get(out Head, "head", string.Empty);
            values.Get(out Hair, "hair", string.Empty);
            // The price dictionary from the field initializer is handed to Get as is, with no out
            // and no default.
            values.Get(_Price, "price");
            RankPricePercentsK_countable_helper__.Val = JsonUtils.JsonGetInt("rankPricePercentsK", hash);
            values.Get(out Desc, "desc", string.Empty);
            values.Get(out _MeleeWeaponInPvP, "meleeWeaponInPvP", 0);
            _BagInPvP = values.GetArray("bagInPvP",
                StorageBase.IsValidVersionFilter,
                objHash => new BagElement(storage, objHash)
            );
            values.Get(out Armored, "armored", false);
            values.Get(out HealInPvP, "healInPvP", false);
            values.Get(out FacebookTitle, "facebookTitle", string.Empty);
            values.Get(out FacebookText, "facebookText", string.Empty);
            values.Get(out FacebookUrl, "facebookUrl", string.Empty);
        }

        /// <summary>
        /// Each argument is assigned directly with no lookup or validation. The three Facebook
        /// strings are optional and default to empty.
        /// </summary>
        internal Player(Storage storage, int id,
            // Parameters taken from json
            string Title_,
            string Picture_,
            int Npc_,
            bool IsPlayer_,
            bool InStartGroup_,
            int Level_,
            string Model_,
            string SwfName_,
            int Dialog_,
            int Weapon_,
            int ArmorUp_,
            int Armor_,
            int SoundProfile_,
            BagElement[] Bag_,
            Skill[] Skills_,
            string Head_,
            string Hair_,
            Dictionary<int, int> Price_,
            int RankPricePercentsK_,
            string Desc_,
            int MeleeWeaponInPvP_,
            BagElement[] BagInPvP_,
            bool Armored_,
            bool HealInPvP_,
            string FacebookTitle_ = "",
            string FacebookText_ = "",
            string FacebookUrl_ = ""
            )
            :
            base(id)
        {
            Storage = storage;

            // Init parameters taken from json
            Title = Title_;
            Picture = Picture_;
            _Npc = Npc_;
            IsPlayer = IsPlayer_;
            InStartGroup = InStartGroup_;
            Level = Level_;
            Model = Model_;
            SwfName = SwfName_;
            _Dialog = Dialog_;
            _Weapon = Weapon_;
            _ArmorUp = ArmorUp_;
            _Armor = Armor_;
            _SoundProfile = SoundProfile_;
            _Bag = Bag_;
            _Skills = Skills_;
            Head = Head_;
            Hair = Hair_;
            _Price = Price_;
            RankPricePercentsK = RankPricePercentsK_;
            Desc = Desc_;
            _MeleeWeaponInPvP = MeleeWeaponInPvP_;
            _BagInPvP = BagInPvP_;
            Armored = Armored_;
            HealInPvP = HealInPvP_;
            FacebookTitle = FacebookTitle_;
            FacebookText = FacebookText_;
            FacebookUrl = FacebookUrl_;
        }

        // A PvP opponent: no price, its bag is also its bag in PvP, no Facebook post.
        internal Player(Storage storage, int id, string title, string picture, int npcId, bool fakePlayer, bool special, int level, string model, string swfName, int dialogId, int weaponId, int armorUpId, int armorId, int soundProfile, BagElement[] bag, Skill[] skills, string head, string hair, int rankPricePercentsK, string desc, int meleeWeaponId, bool armored, bool healInPvP)
            : this(storage, id, title, picture, npcId, fakePlayer, special, level, model, swfName, dialogId, weaponId, armorUpId, armorId, soundProfile, bag, skills, head, hair, new Dictionary<int, int>(), rankPricePercentsK, desc, meleeWeaponId, bag, armored, healInPvP)
        {
        }

        /// <summary>
        /// These return the raw stored ids without any Storage lookup, unlike Armor and ArmorUp
        /// below.
        /// </summary>
        internal int ArmorUpId { get { return _ArmorUp; } }
        internal int ArmorId { get { return _Armor; } }

        /// <summary>
        /// _Skills is passed by ref, so the helper may replace the array. That is why _Skills,
        /// unlike the id fields, is not readonly.
        /// </summary>
        internal void MergeSkills(Skill[] skills)
        {
            ServerDataExtensions.MergeSkills(ref _Skills, skills);
        }

        #region Links

        /// <summary>
        /// Each link property calls GetFrom on every read and caches nothing, so its result follows
        /// the current contents of Storage.
        /// </summary>
        internal Item Armor { get { return (this as ServerDataEntry).GetFrom(Storage.Items, _Armor, "Armor"); } }

        internal Item ArmorUp { get { return (this as ServerDataEntry).GetFrom(Storage.Items, _ArmorUp, "ArmorUp"); } }

        BagElement[] _Bag;
        internal BagElement[] Bag { get { return _Bag; } }

        BagElement[] _BagInPvP;
        internal BagElement[] BagInPvP { get { return _BagInPvP; } }

        internal Dialog Dialog { get { return (this as ServerDataEntry).GetFrom(Storage.Dialogs, _Dialog, "Dialog"); } }

        /// <summary>
        /// The field is readonly, but its Val still changes: the private Level setter writes into
        /// it, and only the constructors use that setter.
        /// </summary>
        readonly Assets.Plugins.Common.IntEx Level_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        internal int Level { get { return Level_countable_helper__.Val; } private set { Level_countable_helper__.Val = value; } }

        internal Item MeleeWeaponInPvP { get { return (this as ServerDataEntry).GetFrom(Storage.Items, _MeleeWeaponInPvP, "MeleeWeaponInPvP"); } }

        internal Npc Npc { get { return (this as ServerDataEntry).GetFrom(Storage.Npcs, _Npc, "Npc"); } }

        /// <summary>
        /// Because the getter uses yield, it runs lazily. Each enumeration looks up every price key
        /// in Storage.Items at that moment and pairs the item with its dictionary value.
        /// </summary>
        internal IEnumerable<Tuple<Item, int>> Price
        {
            get
            {
                foreach (var pair in _Price) yield return Tuple.Create(Storage.Items[pair.Key], pair.Value);
            }
        }

        readonly Assets.Plugins.Common.IntEx RankPricePercentsK_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        internal int RankPricePercentsK { get { return RankPricePercentsK_countable_helper__.Val; } private set { RankPricePercentsK_countable_helper__.Val = value; } }

        Skill[] _Skills;
        internal Skill[] Skills { get { return _Skills; } }

        internal SoundProfile SoundProfile { get { return (this as ServerDataEntry).GetFrom(Storage.SoundProfiles, _SoundProfile, "SoundProfile"); } }

        internal Item Weapon { get { return (this as ServerDataEntry).GetFrom(Storage.Items, _Weapon, "Weapon"); } }

        #endregion

        #region Collapse from extra Get calls

        /// <summary>
        /// These ids are set once in a constructor and read by the link properties, ToString and
        /// IsAllLinksValid.
        /// </summary>
        readonly int _Armor;
        readonly int _ArmorUp;
        readonly int _Dialog;
        /// <summary>
        /// The initializer gives the JSON constructor an empty dictionary to fill. The PvP path
        /// passes a new empty one, and the copy constructor replaces it with the source's instance.
        /// </summary>
        readonly Dictionary<int, int> _Price = new Dictionary<int, int>();
        readonly int _Weapon;
        readonly int _MeleeWeaponInPvP;
        readonly int _Npc;
        readonly int _SoundProfile;

        #endregion

        #region Other simple(typed) fields

        internal readonly bool Armored;

        internal readonly string Desc;

        internal readonly string FacebookText;

        internal readonly string FacebookTitle;

        internal readonly string FacebookUrl;

        internal readonly string Hair;

        internal readonly string Head;

        internal readonly bool HealInPvP;

        internal readonly bool InStartGroup;

        internal readonly bool IsPlayer;

        internal readonly string Model;

        internal readonly string Picture;

        internal readonly string SwfName;

        internal readonly string Title;

        #endregion

        /// <summary>
        /// Link fields are printed as their raw ids, so this does not resolve Npc, Dialog or the
        /// item links through Storage.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Title={0}, Picture={1}, Npc={2}, IsPlayer={3}, InStartGroup={4}, Level={5}, Model={6}, SwfName={7}, Dialog={8}, Weapon={9}, ArmorUp={10}, Armor={11}, SoundProfile={12}, Bag={13}, Skills={14}, Head={15}, Hair={16}, Price={17}, RankPricePercentsK={18}, Desc={19}, MeleeWeaponInPvP={20}, BagInPvP={21}, Armored={22}, HealInPvP={23}, FacebookTitle={24}, FacebookText={25}, FacebookUrl={26}",
                Utils.ToString(Title),
                Utils.ToString(Picture),
                Utils.ToString(_Npc),
                Utils.ToString(IsPlayer),
                Utils.ToString(InStartGroup),
                Utils.ToString(Level),
                Utils.ToString(Model),
                Utils.ToString(SwfName),
                Utils.ToString(_Dialog),
                Utils.ToString(_Weapon),
                Utils.ToString(_ArmorUp),
                Utils.ToString(_Armor),
                Utils.ToString(_SoundProfile),
                Utils.ToString(_Bag),
                Utils.ToString(_Skills),
                Utils.ToString(Head),
                Utils.ToString(Hair),
                Utils.ToString(_Price),
                Utils.ToString(RankPricePercentsK),
                Utils.ToString(Desc),
                Utils.ToString(_MeleeWeaponInPvP),
                Utils.ToString(_BagInPvP),
                Utils.ToString(Armored),
                Utils.ToString(HealInPvP),
                Utils.ToString(FacebookTitle),
                Utils.ToString(FacebookText),
                Utils.ToString(FacebookUrl)
            );
        }

        /// <summary>
        /// Checks seven single-id links in a fixed order and returns false at the first one that
        /// fails, so later links are not checked. Bag, Skills and Price entries are not checked
        /// here.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid(Storage.Npcs, _Npc, "Npc")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _Dialog, "Dialog")) return false;
            if (!Utils.IsGetFromValid(Storage.Items, _Weapon, "Weapon")) return false;
            if (!Utils.IsGetFromValid(Storage.Items, _ArmorUp, "ArmorUp")) return false;
            if (!Utils.IsGetFromValid(Storage.Items, _Armor, "Armor")) return false;
            if (!Utils.IsGetFromValid(Storage.SoundProfiles, _SoundProfile, "SoundProfile")) return false;
            if (!Utils.IsGetFromValid(Storage.Items, _MeleeWeaponInPvP, "MeleeWeaponInPvP")) return false;

            return true;
        }
    }
}
