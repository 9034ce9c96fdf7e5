/*
 * Wraps generic Skill records from server data in typed subclasses chosen by skill code, and gives
 * goods in a Storage that carry a positive BonusTime skill a local timer that is already finished.
 * It also reports elements that could not be built and checks links on objects and lists.
 * CreateSkill(storage, objHash) builds the base Skill and passes it to CreateSkill(skill) for
 * wrapping. PostCreateStorage reads storage.StoreGoods, so it has an effect only once those goods
 * are filled in.
 */
namespace ServerData
{
  internal static class GeneratorUtils
  {
    /// <summary>
    /// AsIntWithLimits and AsDouble are empty, so their branches in CreateSkill never match as
    /// written.
    /// </summary>
    private static string[] AsIntWithLimits = new string[0];
    private static string[] AsInt = new string[37]
    {
      "AddHP",
      "AddHPInPercent",
      "DamTypeChemical",
      "DamTypeFire",
      "Damage",
      "DamTypeSpecial",
      "DamageTypeCombastion",
      "DamageBonus",
      "DamTypeFireBonus",
      "DamTypeSpecialBonus",
      "DamTypeChemicalBonus",
      "Armor",
      "MaxAccuracyBonus",
      "WeaponAimTime",
      "WeaponReloadTime",
      "GroupSize",
      "RegenAcceleration",
      "Bullets",
      "GrowDamagePercents",
      "BonusTime",
      "Skill",
      "BonusBullets",
      "Luck",
      "Exp",
      "GrowDamageAbs",
      "SniperTargetName",
      "TotalMaxAmmoHeavygun",
      "TotalMaxAmmoMachinegun",
      "TotalMaxAmmoShotgun",
      "FreezeTime",
      "FreezeSpeed",
      "IntroTime",
      "SummonedIntroTime",
      "GrenadeDamagePistolPercent",
      "GrenadeDamageMaxHealthPercent",
      "WingsDamage",
      "TapDamageBonusPercentAdd"
    };
    /// <summary>
    /// "Skill" and "Luck" are also in AsInt, which is checked first, so they become SkillInt. Only
    /// "Accuracy" and "Endurance" reach SkillIntHidden.
    /// </summary>
    private static string[] AsIntHidden = new string[4]
    {
      "Skill",
      "Luck",
      "Accuracy",
      "Endurance"
    };
    private static string[] AsDouble = new string[0];

    /// <summary>
    /// The lists are checked in a fixed order and the first match wins. A code found in none of
    /// them returns the same Skill instance unchanged.
    /// </summary>
    public static Skill CreateSkill(Skill skill)
    {
      if (Utils.IndexOf<string>(GeneratorUtils.AsInt, skill.SkillCode) >= 0)
        return (Skill) new SkillInt(skill);
      if (Utils.IndexOf<string>(GeneratorUtils.AsIntHidden, skill.SkillCode) >= 0)
        return (Skill) new SkillIntHidden(skill);
      if (Utils.IndexOf<string>(GeneratorUtils.AsDouble, skill.SkillCode) >= 0)
        return (Skill) new SkillDouble(skill);
      if (Utils.IndexOf<string>(GeneratorUtils.AsIntWithLimits, skill.SkillCode) >= 0)
        return (Skill) new SkillIntWithLimits(skill);
      return skill;
    }

    public static Skill CreateSkill(Storage storage, System.Collections.Generic.Dictionary<string, object> objHash)
    {
      Skill skill = new Skill(storage, objHash);
      return GeneratorUtils.CreateSkill(skill);
    }

    public static void PostCreateStorage(Storage storage)
    {
      System.Collections.Generic.Dictionary<int, StoreGood>.ValueCollection.Enumerator enumerator = storage.StoreGoods.Values.GetEnumerator();
      try
      {
        while (enumerator.MoveNext())
        {
          StoreGood current = enumerator.Current;
          // Goods whose item lacks BonusTime (null here) or has a value of zero or less keep their
          // existing Timer.
          SkillInt skillNt = current.Item.GetSkillNT<SkillInt>("BonusTime");
          if (skillNt != null && skillNt.ValueAsInt > 0)
          {
            // The timer is created and then forced done straight away, so the good starts with its
            // bonus timer already completed.
            current.Timer = Assets.Plugins.TimeEvents.Main.CreateNonInternetTimeEvent();
            current.Timer.ForceDone();
          }
        }
      }
      finally
      {
        enumerator.Dispose();
      }
    }

    /// <summary>
    /// Throws for every object type except MoveRules, which only logs a warning. In the message,
    /// format slot {2} holds the object's type name even though it is the last argument.
    /// </summary>
    internal static void CantCreateJBuilderElement(object obj, string name, string type, System.Collections.Generic.Dictionary<string, object> c)
    {
      bool flag = true;
      if (obj is MoveRules)
        flag = false;
      if (flag)
        throw new System.Exception(Utils.F("CantCreateJBuilderElement failed objType: {2} name:{0} type:{1}", new object[3]
        {
          (object) name,
          (object) type,
          (object) ((System.Reflection.MemberInfo) obj.GetType()).Name
        }));
      Utils.LogWarning(new object[1]
      {
        (object) Utils.F("CantCreateJBuilderElement failed objType: {2} name:{0} type:{1}", new object[3]
        {
          (object) name,
          (object) type,
          (object) ((System.Reflection.MemberInfo) obj.GetType()).Name
        })
      });
    }

    internal static bool IsAllLinksValid(object obj)
    {
      // Objects that do not implement IIsAllLinksValid count as valid.
      IIsAllLinksValid isAllLinksValid = obj as IIsAllLinksValid;
      if (isAllLinksValid != null && !isAllLinksValid.IsAllLinksValid())
        return false;
      return true;
    }

    /// <summary>
    /// Stops at the first element that reports invalid links. An empty list, or one with no
    /// IIsAllLinksValid elements, returns true.
    /// </summary>
    internal static bool IsAllLinksValid(System.Collections.Generic.List<object> list)
    {
      System.Collections.Generic.List<object>.Enumerator enumerator = list.GetEnumerator();
      try
      {
        while (enumerator.MoveNext())
        {
          object current = enumerator.Current;
          IIsAllLinksValid isAllLinksValid = current as IIsAllLinksValid;
          if (isAllLinksValid != null && !isAllLinksValid.IsAllLinksValid())
            return false;
        }
      }
      finally
      {
        enumerator.Dispose();
      }
      return true;
    }
  }
}
