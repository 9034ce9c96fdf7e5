/*
 * Holds one row of a damage-type by armor-type table: a damage type kept as an id into
 * Storage.SkillsArtikuls, the armor type and a percent. The percent lives in an IntEx helper and
 * is reached only through the Percent property, whose setter is private, so no shown code changes
 * a row after construction. Rows are built by copying, from a JSON hash, or from explicit values;
 * IsAllLinksValid checks that the damage-type id resolves.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Percent of a damage type that passes armor (armored or not).
    /// </summary>
    public class EtDamageTypeArmorType
    {
        internal readonly Storage Storage;
        private readonly int _DamageType;
        internal readonly ArmorTypeE ArmorType;
        private readonly IntEx Percent_countable_helper__ = IntEx.Create();

        internal EtDamageTypeArmorType(EtDamageTypeArmorType other)
        {
            Storage = other.Storage;
            _DamageType = other._DamageType;
            ArmorType = other.ArmorType;
            // Copies the value out of the other row's helper; each row keeps the IntEx its own
            // field initializer created, so the two do not share one.
            Percent_countable_helper__.Val = other.Percent_countable_helper__.Val;
        }

        internal EtDamageTypeArmorType(Storage storage, Dictionary<string, object> hash)
        {
            Storage = storage;
            var getValues = new JsonUtils.GetValues(null, hash);
            getValues.Get(out _DamageType, "damageType", 0);
            // A missing "armorType" key gives 0, which is neither Armored, NoArmor nor None.
            ArmorType = (ArmorTypeE)Enum.ToObject(typeof(ArmorTypeE), getValues.GetInt("armorType", 0));
            // The percent is read with JsonUtils.JsonGetInt straight from the hash, not through
            // getValues, and defaults to 0.
            Percent_countable_helper__.Val = JsonUtils.JsonGetInt("percent", hash, 0);
        }

        internal EtDamageTypeArmorType(
            Storage storage,
            int DamageType_,
            ArmorTypeE ArmorType_,
            int Percent_)
        {
            Storage = storage;
            _DamageType = DamageType_;
            ArmorType = ArmorType_;
            Percent = Percent_;
        }

        internal SkillsArtikul DamageType
        {
            get { return Utils.GetFrom(Storage.SkillsArtikuls, _DamageType, "DamageType"); }
        }

        internal int Percent
        {
            get { return Percent_countable_helper__.Val; }
            private set { Percent_countable_helper__.Val = value; }
        }

        public override string ToString()
        {
            return string.Format("DamageType={0}, ArmorType={1}, Percent={2}"
                , Utils.ToString(_DamageType)
                , Utils.ToString((object)ArmorType)
                , Utils.ToString(Percent)
                );
        }

        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid(Storage.SkillsArtikuls, _DamageType, "DamageType")) return false;
            return true;
        }

        public enum ArmorTypeE
        {
            Armored = 1,
            NoArmor = 2,
            None = int.MaxValue
        }
    }
}
