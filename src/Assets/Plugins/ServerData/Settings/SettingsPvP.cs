/*
 * Holds the PvP settings read from a server data hash: integer tunables, an arena name, price and
 * drop arrays built against a shared Storage, and one bonus id that is resolved through that
 * Storage on demand. An instance is made in one of three ways: by parsing a JSON-style dictionary,
 * by copying another instance, or from explicit values. After construction, no member can be
 * reassigned from outside the class. Integer tunables live in IntEx wrappers and are read and
 * written only through Val, while the arrays and the arena name are plain references.
 * BonusAllKilled stays an integer id until it is read, and IsAllLinksValid checks that same id
 * against Storage.Bonus.
 */
using Assets.Plugins.Common;

//-------- file Assets/Plugins/ServerData/Settings/SettingsPvP.cs ------------
namespace ServerData
{
    using System.Collections.Generic;

    public class SettingsPvP
    {
        /// <summary>
        /// Read from "arenaName" with string.Empty as the default, and shared by reference with any
        /// copy.
        /// </summary>
        internal readonly string ArenaName;
        /// <summary>
        /// Lookup source handed to every array element built from the hash. BonusAllKilled and
        /// IsAllLinksValid both read Storage.Bonus through it, so it must be set before either is
        /// used.
        /// </summary>
        internal readonly Storage Storage;

        /// <summary>
        /// Raw id of a Bonus record, not the record itself. The BonusAllKilled property turns it
        /// into a Bonus by looking it up in Storage.Bonus on each read.
        /// </summary>
        private readonly int
            _BonusAllKilled;

        /// <summary>
        /// These arrays are not readonly, but only constructors assign them. The getters hand out
        /// the same array instance, so a change to an element is seen by this object and by every
        /// copy made from it.
        /// </summary>
        private ItemCount[]
            _ExplorePrice;

        private CapturePriceInfo[]
            _ItemsDrop;

        private ItemProb[]
            _ItemsProb;

        private ItemCount[]
            _RevengePrice;

        private PriceCount[]
            _ScanPrice;

        /// <summary>
        /// Each integer tunable sits in its own IntEx, created when the field is initialized, so
        /// every constructor can write into it through Val. The matching property reads and writes
        /// that same Val.
        /// </summary>
        private readonly IntEx
            BonusAddEnemyDamagePercent_countable_helper__ = IntEx.Create();

        private readonly IntEx
            BonusAddEnemyHealthPercent_countable_helper__ = IntEx.Create();

        private readonly IntEx
            HonorLossInAttack_countable_helper__ = IntEx.Create();

        private readonly IntEx
            HonorLossInDefence_countable_helper__ = IntEx.Create();

        private readonly IntEx
            HonorVictoryInAttack_countable_helper__ = IntEx.Create();

        private readonly IntEx
            HonorVictoryInDefence_countable_helper__ = IntEx.Create();

        private readonly IntEx
            OpponentsListCount_countable_helper__ = IntEx.Create();

        private readonly IntEx
            OpponentsListUpdatePeriod_countable_helper__ = IntEx.Create();

        private readonly IntEx
            OpponentsNearCount_countable_helper__ = IntEx.Create();

        private readonly IntEx
            RadarBonusChance_countable_helper__ = IntEx.Create();

        private readonly IntEx
            ShieldBonusK_countable_helper__ = IntEx.Create();

        private readonly IntEx
            ShieldDuration_countable_helper__ = IntEx.Create();

        private readonly IntEx
            TurretChance_countable_helper__ = IntEx.Create();

        /// <summary>
        /// Copies each integer tunable by value into this instance's own IntEx fields, while
        /// Storage, ArenaName and the five arrays are taken as the same references that other
        /// holds. Example: if other.ShieldDuration is 30, the copy's ShieldDuration is also 30 in a
        /// separate IntEx, but the copy's ScanPrice returns the very array that other.ScanPrice
        /// returns.
        /// </summary>
        internal SettingsPvP(SettingsPvP other)
        {
            Storage = other.Storage;

            // Only the id is copied. The Bonus it names is looked up again on read, through the
            // Storage that both instances share.
            _BonusAllKilled = other._BonusAllKilled;

            OpponentsListUpdatePeriod_countable_helper__.Val = other.OpponentsListUpdatePeriod_countable_helper__.Val;
            OpponentsListCount_countable_helper__.Val = other.OpponentsListCount_countable_helper__.Val;
            OpponentsNearCount_countable_helper__.Val = other.OpponentsNearCount_countable_helper__.Val;
            _ItemsProb = other._ItemsProb;
            _ItemsDrop = other._ItemsDrop;
            HonorVictoryInAttack_countable_helper__.Val = other.HonorVictoryInAttack_countable_helper__.Val;
            HonorVictoryInDefence_countable_helper__.Val = other.HonorVictoryInDefence_countable_helper__.Val;
            HonorLossInAttack_countable_helper__.Val = other.HonorLossInAttack_countable_helper__.Val;
            HonorLossInDefence_countable_helper__.Val = other.HonorLossInDefence_countable_helper__.Val;
            _ScanPrice = other._ScanPrice;
            ArenaName = other.ArenaName;
            BonusAddEnemyHealthPercent_countable_helper__.Val = other.BonusAddEnemyHealthPercent_countable_helper__.Val;
            BonusAddEnemyDamagePercent_countable_helper__.Val = other.BonusAddEnemyDamagePercent_countable_helper__.Val;

            _ExplorePrice = other._ExplorePrice;

            TurretChance_countable_helper__.Val = other.TurretChance_countable_helper__.Val;

            _RevengePrice = other._RevengePrice;

            ShieldDuration_countable_helper__.Val = other.ShieldDuration_countable_helper__.Val;
            RadarBonusChance_countable_helper__.Val = other.RadarBonusChance_countable_helper__.Val;
            ShieldBonusK_countable_helper__.Val = other.ShieldBonusK_countable_helper__.Val;
        }

        /// <summary>
        /// Integers are read with 0 passed as the default and the arena name with string.Empty.
        /// Each array is read from its key through GetArray, which receives
        /// StorageBase.IsValidVersionFilter and a lambda that builds one element from one element
        /// dictionary with the same storage.
        /// </summary>
        internal SettingsPvP(Storage storage, Dictionary<string, object> hash)
        {
            Storage = storage;
            // The getter serves the bonus id, the arrays and the arena name, while the other
            // integers are read straight from hash with JsonUtils.JsonGetInt. Both paths read the
            // same dictionary.
            var jsonGetter = new JsonUtils.GetValues(null, hash);

            // Keeps only the id. Whether it names an existing Bonus is checked later by
            // IsAllLinksValid, not here.
            jsonGetter.Get(out _BonusAllKilled, "bonusAllKilled", 0);

            OpponentsListUpdatePeriod_countable_helper__.Val = JsonUtils.JsonGetInt("opponentsListUpdatePeriod", hash, 0);
            OpponentsListCount_countable_helper__.Val = JsonUtils.JsonGetInt("opponentsListCount", hash, 0);
            OpponentsNearCount_countable_helper__.Val = JsonUtils.JsonGetInt("opponentsNearCount", hash, 0);
            // The element lambdas capture the storage parameter. It is the same object as
            // this.Storage, which was assigned just above.
            _ItemsProb = jsonGetter.GetArray<ItemProb, Dictionary<string, object>>("itemsProb", StorageBase.IsValidVersionFilter,
                objHash => new ItemProb(storage, objHash));
            _ItemsDrop = jsonGetter.GetArray<CapturePriceInfo, Dictionary<string, object>>("itemsDrop", StorageBase.IsValidVersionFilter,
                objHash => new CapturePriceInfo(storage, objHash));
            HonorVictoryInAttack_countable_helper__.Val = JsonUtils.JsonGetInt("honorVictoryInAttack", hash, 0);
            HonorVictoryInDefence_countable_helper__.Val = JsonUtils.JsonGetInt("honorVictoryInDefence", hash, 0);
            HonorLossInAttack_countable_helper__.Val = JsonUtils.JsonGetInt("honorLossInAttack", hash, 0);
            HonorLossInDefence_countable_helper__.Val = JsonUtils.JsonGetInt("honorLossInDefence", hash, 0);
            _ScanPrice = jsonGetter.GetArray<PriceCount, Dictionary<string, object>>("scanPrice", StorageBase.IsValidVersionFilter,
                objHash => new PriceCount(storage, objHash));

            jsonGetter.Get(out ArenaName, "arenaName", string.Empty);

            BonusAddEnemyHealthPercent_countable_helper__.Val = JsonUtils.JsonGetInt("bonusAddEnemyHealthPercent", hash, 0);
            BonusAddEnemyDamagePercent_countable_helper__.Val = JsonUtils.JsonGetInt("bonusAddEnemyDamagePercent", hash, 0);

            _ExplorePrice = jsonGetter.GetArray<ItemCount, Dictionary<string, object>>("explorePrice", StorageBase.IsValidVersionFilter,
                objHash => new ItemCount(storage, objHash));

            TurretChance_countable_helper__.Val = JsonUtils.JsonGetInt("turretChance", hash, 0);

            _RevengePrice = jsonGetter.GetArray<ItemCount, Dictionary<string, object>>("revengePrice", StorageBase.IsValidVersionFilter,
                objHash => new ItemCount(storage, objHash));

            ShieldDuration_countable_helper__.Val = JsonUtils.JsonGetInt("shieldDuration", hash, 0);
            RadarBonusChance_countable_helper__.Val = JsonUtils.JsonGetInt("radarBonusChance", hash, 0);
            ShieldBonusK_countable_helper__.Val = JsonUtils.JsonGetInt("shieldBonusK", hash, 0);
        }

        /// <summary>
        /// Builds settings from values already in memory. Integer tunables go through the private
        /// setters into the IntEx fields. Arrays, the arena name and the bonus id are stored as
        /// given, with no copying and no check of the id against Storage.
        /// </summary>
        internal SettingsPvP(Storage storage, int BonusAllKilled_, int OpponentsListUpdatePeriod_, int OpponentsListCount_, int OpponentsNearCount_, ItemProb[] ItemsProb_, CapturePriceInfo[] ItemsDrop_, int HonorVictoryInAttack_, int HonorVictoryInDefence_, int HonorLossInAttack_, int HonorLossInDefence_, PriceCount[] ScanPrice_, string ArenaName_, int BonusAddEnemyHealthPercent_, int BonusAddEnemyDamagePercent_, ItemCount[] ExplorePrice_, int TurretChance_, ItemCount[] RevengePrice_, int ShieldDuration_, int RadarBonusChance_, int ShieldBonusK_)
        {
            Storage = storage;
            _BonusAllKilled = BonusAllKilled_;
            OpponentsListUpdatePeriod = OpponentsListUpdatePeriod_;
            OpponentsListCount = OpponentsListCount_;
            OpponentsNearCount = OpponentsNearCount_;
            _ItemsProb = ItemsProb_;
            _ItemsDrop = ItemsDrop_;
            HonorVictoryInAttack = HonorVictoryInAttack_;
            HonorVictoryInDefence = HonorVictoryInDefence_;
            HonorLossInAttack = HonorLossInAttack_;
            HonorLossInDefence = HonorLossInDefence_;
            _ScanPrice = ScanPrice_;
            ArenaName = ArenaName_;
            BonusAddEnemyHealthPercent = BonusAddEnemyHealthPercent_;
            BonusAddEnemyDamagePercent = BonusAddEnemyDamagePercent_;
            _ExplorePrice = ExplorePrice_;
            TurretChance = TurretChance_;
            _RevengePrice = RevengePrice_;
            ShieldDuration = ShieldDuration_;
            RadarBonusChance = RadarBonusChance_;
            ShieldBonusK = ShieldBonusK_;
        }

        /// <summary>
        /// The private setter is called only by the explicit-value constructor. The other
        /// constructors write the IntEx field directly, which has the same effect; every integer
        /// property below follows this pattern.
        /// </summary>
        internal int BonusAddEnemyDamagePercent
        {
            private set { BonusAddEnemyDamagePercent_countable_helper__.Val = value; }
            get { return BonusAddEnemyDamagePercent_countable_helper__.Val; }
        }

        internal int BonusAddEnemyHealthPercent
        {
            private set { BonusAddEnemyHealthPercent_countable_helper__.Val = value; }
            get { return BonusAddEnemyHealthPercent_countable_helper__.Val; }
        }

        /// <summary>
        /// Resolves the stored id through Utils.GetFrom on every read, so the result reflects
        /// whatever Storage.Bonus holds at that moment. "BonusAllKilled" is the label passed along
        /// with the lookup.
        /// </summary>
        internal Bonus BonusAllKilled
        {
            get { return Utils.GetFrom(Storage.Bonus, _BonusAllKilled, "BonusAllKilled"); }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy; the same holds for the other array getters.
        /// </summary>
        internal ItemCount[] ExplorePrice
        {
            get { return _ExplorePrice; }
        }

        internal int HonorLossInAttack
        {
            private set { HonorLossInAttack_countable_helper__.Val = value; }
            get { return HonorLossInAttack_countable_helper__.Val; }
        }

        internal int HonorLossInDefence
        {
            private set { HonorLossInDefence_countable_helper__.Val = value; }
            get { return HonorLossInDefence_countable_helper__.Val; }
        }

        internal int HonorVictoryInAttack
        {
            private set { HonorVictoryInAttack_countable_helper__.Val = value; }
            get { return HonorVictoryInAttack_countable_helper__.Val; }
        }

        internal int HonorVictoryInDefence
        {
            private set { HonorVictoryInDefence_countable_helper__.Val = value; }
            get { return HonorVictoryInDefence_countable_helper__.Val; }
        }

        internal CapturePriceInfo[] ItemsDrop
        {
            get { return _ItemsDrop; }
        }

        internal ItemProb[] ItemsProb
        {
            get { return _ItemsProb; }
        }

        internal int OpponentsListCount
        {
            private set { OpponentsListCount_countable_helper__.Val = value; }
            get { return OpponentsListCount_countable_helper__.Val; }
        }

        internal int OpponentsListUpdatePeriod
        {
            private set { OpponentsListUpdatePeriod_countable_helper__.Val = value; }
            get { return OpponentsListUpdatePeriod_countable_helper__.Val; }
        }

        internal int OpponentsNearCount
        {
            private set { OpponentsNearCount_countable_helper__.Val = value; }
            get { return OpponentsNearCount_countable_helper__.Val; }
        }

        internal int RadarBonusChance
        {
            private set { RadarBonusChance_countable_helper__.Val = value; }
            get { return RadarBonusChance_countable_helper__.Val; }
        }

        internal ItemCount[] RevengePrice
        {
            get { return _RevengePrice; }
        }

        internal PriceCount[] ScanPrice
        {
            get { return _ScanPrice; }
        }

        internal int ShieldBonusK
        {
            private set { ShieldBonusK_countable_helper__.Val = value; }
            get { return ShieldBonusK_countable_helper__.Val; }
        }

        internal int ShieldDuration
        {
            private set { ShieldDuration_countable_helper__.Val = value; }
            get { return ShieldDuration_countable_helper__.Val; }
        }

        internal int TurretChance
        {
            private set { TurretChance_countable_helper__.Val = value; }
            get { return TurretChance_countable_helper__.Val; }
        }

        /// <summary>
        /// Prints _BonusAllKilled as the raw id, so no bonus lookup happens here. The twenty values
        /// go through Utils.ToString in the same order as placeholders 0 to 19.
        /// </summary>
        public override string ToString()
        {
            return string.Format("BonusAllKilled={0}, OpponentsListUpdatePeriod={1}, OpponentsListCount={2}, OpponentsNearCount={3}, ItemsProb={4}, ItemsDrop={5}, HonorVictoryInAttack={6}, HonorVictoryInDefence={7}, HonorLossInAttack={8}, HonorLossInDefence={9}, ScanPrice={10}, ArenaName={11}, BonusAddEnemyHealthPercent={12}, BonusAddEnemyDamagePercent={13}, ExplorePrice={14}, TurretChance={15}, RevengePrice={16}, ShieldDuration={17}, RadarBonusChance={18}, ShieldBonusK={19}", Utils.ToString(_BonusAllKilled), Utils.ToString(OpponentsListUpdatePeriod), Utils.ToString(OpponentsListCount), Utils.ToString(OpponentsNearCount), Utils.ToString(_ItemsProb), Utils.ToString(_ItemsDrop), Utils.ToString(HonorVictoryInAttack), Utils.ToString(HonorVictoryInDefence), Utils.ToString(HonorLossInAttack), Utils.ToString(HonorLossInDefence), Utils.ToString(_ScanPrice), Utils.ToString(ArenaName), Utils.ToString(BonusAddEnemyHealthPercent), Utils.ToString(BonusAddEnemyDamagePercent), Utils.ToString(_ExplorePrice), Utils.ToString(TurretChance), Utils.ToString(_RevengePrice), Utils.ToString(ShieldDuration), Utils.ToString(RadarBonusChance), Utils.ToString(ShieldBonusK));
        }

        /// <summary>
        /// Only the bonus link is checked here; the array elements are not validated. Returns false
        /// when the id fails Utils.IsGetFromValid for Storage.Bonus.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid(Storage.Bonus, _BonusAllKilled, "BonusAllKilled")) return false;
            return true;
        }
    }
}
