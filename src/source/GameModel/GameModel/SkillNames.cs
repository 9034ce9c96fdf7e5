using ServerData;

namespace Assets.Plugins.GameModel
{
	/// <summary>
	/// Коды навыков урона предметов, как их зовёт расчёт урона (Damages); значения - из SkillsLiterals
	/// </summary>
	internal static class SkillNames
	{
		internal const string Damage = SkillsLiterals.DamageTypeNormal;
		internal const string DamTypeSpecial = SkillsLiterals.DamageTypeEnergy;
		internal const string DamTypeFire = SkillsLiterals.DamageTypeFire;
		internal const string DamTypeChemical = SkillsLiterals.DamageTypeChemical;
		internal const string DamageTypeCombastion = SkillsLiterals.DamageTypeCombastion;
		internal const string FreezeTime = SkillsLiterals.FreezeTime;
		internal const string FreezeSpeed = SkillsLiterals.FreezeSpeed;
		internal const string GrenadeDamageMaxHealthPercent = SkillsLiterals.GrenadeDamageMaxHealthPercent;
	}
}
