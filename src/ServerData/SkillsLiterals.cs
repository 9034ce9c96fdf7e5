namespace ServerData
{
    internal static partial class SkillsLiterals
    {
        #region Literal Constants 1

        // skill codes of the artikuls (SkillsArtikul.Code) that the item descriptions show with a symbol
        internal const string Damage = "Damage", DamageBonus = "DamageBonus";
        internal const string DamTypeChemical = "DamTypeChemical", DamTypeChemicalBonus = "DamTypeChemicalBonus";
        internal const string DamTypeSpecial = "DamTypeSpecial", DamTypeSpecialBonus = "DamTypeSpecialBonus";
        internal const string DamTypeFire = "DamTypeFire", DamTypeFireBonus = "DamTypeFireBonus";
        /// <summary>
        /// Critical uses the same code "Skill" as SkillLevel and BonusCrit in the other part of
        /// this class.
        /// </summary>
        internal const string Critical = "Skill", Life = "Life", HpPercent = "HpPercent", Exp = "Exp";

        #endregion
    }
}
