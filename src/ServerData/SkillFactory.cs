/*
 * Wraps a generic skill record in typed views by parsing its string Value once, in each
 * constructor. Value can be read as an invariant-culture double, as an int where empty means 0, as
 * an int adjusted by a hidden modifier and floored at 0, or as a min-max range sampled with a
 * random generator. Each constructor catches any exception its parsing throws and rethrows a new
 * Exception that carries the original message and the skill, with the original kept as inner
 * exception. A static class holds the string keys for skill names, plus sets that group the
 * damage, bonus damage and immunity keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Common;
namespace ServerData
{
    internal class SkillDouble : Skill
    {
        /// <summary>
        /// Parsed with invariant culture, so "1.5" reads as 1.5 whatever the machine's locale is.
        /// </summary>
        internal readonly double ValueAsDouble;

        internal SkillDouble(Skill skill)
            : base(skill)
        {
            try
            {
                ValueAsDouble = double.Parse(this.Value, System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            catch (Exception exc)
            {
                // The failing skill goes into the message, and the parse exception is kept as
                // InnerException.
                throw new Exception(Utils.F("SkillDouble(skill) failed. Message={0}. Skill={1}", exc.Message, skill), exc);
            }
        }
    }

    internal class SkillInt : Skill
    {
        protected int _ValueAsInt;

        internal SkillInt(Skill skill)
            : base(skill)
        {
            try
            {
                // A null or empty Value gives 0. Anything else must be an integer, or int.Parse
                // throws and the exception is wrapped below.
                _ValueAsInt = !String.IsNullOrEmpty(this.Value) ? int.Parse(this.Value) : 0;
            }
            catch (Exception exc)
            {
                throw new Exception(Utils.F("SkillInt(skill) failed. Message={0}. Skill={1}", exc.Message, skill), exc);
            }
        }

        internal int ValueAsInt { get { return _ValueAsInt; } }
    }

    internal class SkillIntHidden : SkillInt
    {
        /// <summary>
        /// The base constructor has already parsed Value, so a non-integer Value fails there before
        /// this body runs. This body then overwrites _ValueAsInt.
        /// </summary>
        internal SkillIntHidden(Skill skill)
            : base(skill)
        {
            try
            {
                int basicValue = !String.IsNullOrEmpty(this.Value) ? int.Parse(this.Value) : 0;
                int hiddenChange = 0;
                if (!String.IsNullOrEmpty(this.ValueHidden))
                {
                    // When ValueHidden is not an integer, TryParse leaves hiddenChange at 0, so a
                    // bad hidden value is ignored instead of thrown.
                    int.TryParse(this.ValueHidden, out hiddenChange);
                }
                // The sum is floored at zero: Value "5" with ValueHidden "-8" gives max(0, -3) =
                // 0, while "5" with "2" gives 7.
                this._ValueAsInt = Math.Max(0, basicValue + hiddenChange);
            }
            catch (Exception exc)
            {
                throw new Exception(Utils.F("{2}(skill) failed. Message={0}. Skill={1}", exc.Message, skill, this.GetType().Name), exc);
            }
        }
    }

    internal class SkillIntWithLimits : Skill
    {
        internal readonly int MinValue;
        internal readonly int MaxValue;
        internal readonly int LimitValue;

        internal SkillIntWithLimits(Skill skill)
            : base(skill)
        {
            try
            {
                // Value is either one integer or two integers joined by '-': "3-7" gives MinValue
                // 3 and MaxValue 7, and "5" gives 5 for both.
                int pos = this.Value.IndexOf('-');
                if (pos == -1)
                {
                    MinValue = int.Parse(this.Value);
                    MaxValue = MinValue;
                }
                else
                {
                    MinValue = int.Parse(this.Value.Substring(0, pos));
                    MaxValue = int.Parse(this.Value.Substring(pos + 1));
                }
                // LimitValue stays -1 unless the whole Value is a plain integer. So "5" gives
                // LimitValue 5, while "3-7" fails TryParse and leaves it at -1.
                LimitValue = -1;
                if (!String.IsNullOrEmpty(this.Value))
                {
                    if (!int.TryParse(this.Value, out LimitValue)) LimitValue = -1;
                }
            }
            catch (Exception exc)
            {
                throw new Exception(Utils.F("SkillIntWithLimits(skill) failed. Message={0}. Skill={1}", exc.Message, skill), exc);
            }
        }

        /// <summary>
        /// Passes MinValue and MaxValue + 1 to the generator, then caps the result at LimitValue
        /// when that is positive. A LimitValue of 0 or -1 disables the cap.
        /// </summary>
        internal int NextValue(RandomGenerator g)
        {
            int nextValue = g.Random(MinValue, MaxValue + 1);
            if ((LimitValue > 0) && (nextValue > LimitValue)) nextValue = LimitValue;
            return nextValue;
        }
    }
    
    internal static partial class SkillsLiterals
    {
        #region Literal Constants 2

        /// <summary>
        /// String keys for skill entries. Some keys share their text: BonusLuck equals Luck
        /// ("Luck") and BonusCrit equals SkillLevel ("Skill"), so each pair works as the same key.
        /// </summary>
        internal const string Model = "Model", GrenadeDamagePistolPercent = "GrenadeDamagePistolPercent", GrenadeDamageMaxHealthPercent = "GrenadeDamageMaxHealthPercent";
        internal const string DamageTypeNormal = "Damage", DamageTypeEnergy = "DamTypeSpecial", DamageTypeFire = "DamTypeFire", DamageTypeChemical = "DamTypeChemical", DamageTypeCombastion = "DamageTypeCombastion", DamageTypeWings = "DamageTypeWings";
        internal const string BonusDamageTypeNormal = "DamageBonus", BonusDamageTypeEnergy = "DamTypeSpecialBonus", BonusDamageTypeFire = "DamTypeFireBonus", BonusDamageTypeChemical = "DamTypeChemicalBonus";
        internal const string GrowDamagePercents = "GrowDamagePercents", GrowDamageAbs = "GrowDamageAbs";
        internal const string TotalMaxAmmoMachinegun = "TotalMaxAmmoMachinegun", TotalMaxAmmoShotgun = "TotalMaxAmmoShotgun", TotalMaxAmmoHeavygun = "TotalMaxAmmoHeavygun";
        internal const string FreezeTime = "FreezeTime", FreezeSpeed = "FreezeSpeed";
        internal const string SitProb = "SitProb", ReloadSound = "ReloadSound";
        internal const string TargetsCount = "TargetsCount", Bullets = "Bullets";
        internal const string Endurance = "Endurance", Brave = "Brave", Accuracy = "Accuracy", Armor = "Armor", Luck = "Luck", AddHP = "AddHP", AddHPInPercent = "AddHPInPercent", MaxAccuracyBonus = "MaxAccuracyBonus", SkillLevel = "Skill";
        internal const string WeaponReloadTime = "WeaponReloadTime", WeaponAimTime = "WeaponAimTime", SquadSize = "GroupSize";
        internal const string ImmFire = "ImmFire", ImmEnergy = "ImmEnergy", ImmChemical = "ImmChemical", ImmNormal = "ImmNormal";
        internal const string RegenAcceleration = "RegenAcceleration";
        internal const string BonusTime = "BonusTime", BonusLuck = "Luck", BonusCrit = "Skill", BonusExp = "Exp", BonusBullets = "BonusBullets", BonusExploration = "BonusExploration", BonusShowHealthNumbersInFight = "BonusShowHealthNumbersInFight", BonusDropValourPointsForBaseAttackers = "DropValourPointsForBaseAttackers", TapDamageBonusPercentAdd = "TapDamageBonusPercentAdd";
        internal const string SniperTargetName = "SniperTargetName";
        internal const string IntroTime = "IntroTime", SummonedIntroTime = "SummonedIntroTime";
        internal const string PlayerArmored = "PlayerArmored";

        internal const string PlayerImmortal = "PlayerImmortal";
        internal const string WingsDamage = "WingsDamage";
        #endregion
        /// <summary>
        /// DamageTypeWings is left out of Damages, so a membership check against this set does not
        /// treat it as one of the five damage types listed here.
        /// </summary>
        internal static readonly HashSet<string> Damages = new HashSet<string> { DamageTypeNormal, DamageTypeEnergy, DamageTypeFire, DamageTypeChemical, DamageTypeCombastion };
        internal static readonly HashSet<string> BonusDamages = new HashSet<string> { BonusDamageTypeNormal, BonusDamageTypeEnergy, BonusDamageTypeFire, BonusDamageTypeChemical };
        internal static readonly HashSet<string> Immunities = new HashSet<string> { ImmFire, ImmEnergy, ImmChemical, ImmNormal };
    }

}
