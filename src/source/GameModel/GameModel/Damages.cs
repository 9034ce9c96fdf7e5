/*
 * Builds a list of typed damage amounts for a grenade or ability item, then turns that list into a
 * hit value against a target unit. Four static factories feed one private constructor. The
 * constructor gathers base damage from the unit's main damage or from the item's damage skills,
 * lets grenade rules replace that list, scales every entry by a percent, and reads the freeze
 * settings. CalculateDamage adds up the entries after crit and immunity changes, using battle
 * settings from the global ModelGame.
 */
using System;
using System.Collections.Generic;
using Evolution.Battle.LocalServer;
using Evolution.GameModel;
using ServerData;
using Yarx.Collections;
using Assets.Plugins.Common;

namespace Assets.Plugins.GameModel
{
	class Damages
	{
		public readonly Item Item;
		public readonly List<DamageAndType> DamagesList;
		public int FreezeTime { get; private set; }
		public int FreezeSpeedPercent { get; private set; }


		/// <summary>
		/// Order matters: player grenade scaling uses the first skill in this order whose value is
		/// positive.
		/// </summary>
		public static readonly string[] _damageSkillsNames = new string[] { SkillNames.DamTypeChemical, SkillNames.DamTypeSpecial, SkillNames.DamTypeFire, SkillNames.Damage, SkillNames.DamageTypeCombastion };


		/// <summary>
		/// When playerUnit is given, the item's damage skills are ignored and a single Damage entry
		/// takes the second element of FirstNonZeroMainDamage.
		/// </summary>
		private Damages(Item item, int percent, bool isPlayer, ModelUnit playerUnit = null)
		{
			DamagesList = new List<DamageAndType>();
			Item = item;


			if(playerUnit != null)
			{
				var damage = playerUnit.FirstNonZeroMainDamage();

				DamagesList.Add(new DamageAndType(SkillNames.Damage, damage.Item2));
			}
			else
			{
				foreach(string skillName in _damageSkillsNames)
				{
					SkillInt skillData = item.GetSkillNT<SkillInt>(skillName);

					if(skillData != null)
					{
						if(skillData.ValueAsInt > 0)
						{
							// If a skill name appeared twice in the array, its values would be
							// summed into one entry instead of being added twice.
							var dd = DamagesList.Find(x => x.Type == skillName);

							if(dd == null)
								DamagesList.Add(new DamageAndType(skillName, skillData.ValueAsInt));
							else
								dd.Damage += skillData.ValueAsInt;
						}
					}
				}
			}


			if(item.Type == Item.TypeE.Grenade)
			{
				if(isPlayer)
				{
					// The level table percent is applied to the item's first positive damage
					// skill, since the tuple hands back the same item it was given.
					Tuple<Item, int> pgd = PlayerGrenadePercentDamage(item);

					if(pgd.Item1 != null)
					{
						Item hi = pgd.Item1;
						int hv = 0;

						foreach(string sn in _damageSkillsNames)
						{
							SkillInt si = hi.GetSkillNT<SkillInt>(sn);

							if(si != null && si.ValueAsInt > 0)
							{
								hv = pgd.Item2.GetPercent(si.ValueAsInt);
								break;
							}
						}

						// A positive result replaces the whole list, even the unit-based entry.
						// The new entry takes the first DotDamage type the item carries, or
						// DamTypeSpecial if it carries none.
						if(hv > 0)
						{
							DamagesList.Clear();

							string dt = SkillNames.DamTypeSpecial;

							foreach(string sn in UnitBattleData.DotDamage.DamageTypes)
							{
								if(item.GetSkillNT(sn) != null)
								{
									dt = sn;
									break;
								}
							}

							DamagesList.Add(new DamageAndType(dt, hv));
						}
					}
				}
			}

			// Bot grenades with a positive max-health percent skill replace the list with one
			// Damage entry sized from the global MaxHealth value.
			if(item.Type == Item.TypeE.Grenade && !isPlayer)
			{
				SkillInt dmPercSkillData = item.GetSkillNT<SkillInt>(SkillNames.GrenadeDamageMaxHealthPercent);

				if(dmPercSkillData != null && dmPercSkillData.ValueAsInt > 0)
				{
					DamagesList.Clear();
					DamagesList.Add(new DamageAndType(SkillNames.Damage, ModelGame.I.MaxHealth.CurrentValue.GetPercent(dmPercSkillData.ValueAsInt)));
				}
			}


			// The percent is applied after any grenade replacement, so it scales whichever list
			// survived.
			foreach(DamageAndType d in DamagesList)
				d.Damage = d.Damage.GetPercent(percent);


			// The defaults -1 and 100 mean no freeze. Both skills must be present and positive to
			// override them.
			FreezeTime = -1;
			FreezeSpeedPercent = 100;

			SkillInt freezeTimeSkillData = item.GetSkillNT<SkillInt>(SkillNames.FreezeTime);
			SkillInt freezeSpeedSkillData = item.GetSkillNT<SkillInt>(SkillNames.FreezeSpeed);

			if(freezeSpeedSkillData != null && freezeTimeSkillData != null)
			{
				if(freezeTimeSkillData.ValueAsInt > 0 && freezeSpeedSkillData.ValueAsInt > 0)
				{
					FreezeTime = freezeTimeSkillData.ValueAsInt;
					FreezeSpeedPercent = freezeSpeedSkillData.ValueAsInt;
				}
			}
		}


		public static Damages CreatePlayerGrenade(Item item, int percent = 100)
		{
			return new Damages(item, percent, true, null);
		}


		public static Damages CreatePlayerSecondAbilityGrenade(ModelUnit unit, Item item, int percent = 100)
		{
			return new Damages(item, percent, true, unit);
		}


		public static Damages CreateBotGrenade(Item item)
		{
			return new Damages(item, 100, false, null);
		}


		public static Damages CreateZeroDamages(Item item)
		{
			// Keeps damage types and freeze settings while scaling every amount with a percent of
			// 0.
			return new Damages(item, 0, false, null);
		}


		/// <summary>
		/// Returns the value for an exact level match. Otherwise it returns the value of the
		/// highest key below the level, and failing that the lowest key above it. For keys 1, 5 and
		/// 10, level 7 picks key 5 and level 0 picks key 1. An empty table yields (null, 0), which
		/// makes the constructor skip grenade scaling.
		/// </summary>
		Tuple<Item, int> PlayerGrenadePercentDamage(Item item)
		{
			IntEx playerLevel = ModelGame.I.Player.Level.CurrentValue;

			KeyValueInt[] kvis = ModelGame.I.ServerData.SettingsBattle.TablePlayerLevelGrenadeDamage;

			KeyValueInt closestLess = null;
			KeyValueInt closestMore = null;

			foreach(KeyValueInt kvi in kvis)
			{
				if(playerLevel == kvi.Key)
					return Tuple.Create(item, kvi.Value);
				else if(kvi.Key < playerLevel)
				{
					if(closestLess == null)
						closestLess = kvi;
					else if(closestLess.Key < kvi.Key)
						closestLess = kvi;
				}
				else
				{
					if(closestMore == null)
						closestMore = kvi;
					else if(kvi.Key < closestMore.Key)
						closestMore = kvi;
				}
			}

			if(closestLess != null)
				return Tuple.Create(item, closestLess.Value);
			else if(closestMore != null)
				return Tuple.Create(item, closestMore.Value);
			else
				return Tuple.Create<Item, int>(null, 0);
		}


		public void ReplaceAllDamageType(string damageType)
		{
			// Entries are rebuilt because Type is readonly. The amounts are carried over
			// unchanged.
			for(int i=0; i<DamagesList.Count;i++)
			{
				DamagesList[i] = new DamageAndType(damageType, DamagesList[i].Damage);
			}
		}


		public bool HasDamages
		{
			get
			{ 
				// True only when at least one entry has a positive amount.
				return DamagesList.Count > 0 && DamagesList.IndexOf(x => x.Damage > 0) >= 0;
			}
		}


		public string GetDotDamageType()
		{
			// Chemical is checked before combustion, so an item with both reports chemical. The
			// method returns null when the list has neither.
			if(DamagesList.Find(x => x.Type == SkillNames.DamTypeChemical) != null)
			{
				return SkillNames.DamTypeChemical;
			}
			
			if(DamagesList.Find(x => x.Type == SkillNames.DamageTypeCombastion) != null)
			{
				return SkillNames.DamageTypeCombastion;
			}

			return null;
		}


		public int CalculateDamage(bool isCrit, ModelUnit target)
		{
			int i = 0;

			// Each entry is reduced separately, then summed. An empty list gives 0.
			foreach(DamageAndType dt in DamagesList)
			{
				i += CalculateDamage(isCrit, dt, target);
			}

			return i;
		}


		public int CalculateDamage(bool isCrit, DamageAndType damage, ModelUnit target)
		{
			bool isImm = false;

			// Types outside these five cases never count as immune.
			switch(damage.Type)
			{
			case SkillNames.Damage:
				isImm = target.ImmNormal;
				break;

			case SkillNames.DamTypeFire:
				isImm = target.ImmFire;
				break;

			case SkillNames.DamTypeSpecial:
				isImm = target.ImmEnergy;
				break;

			case SkillNames.DamTypeChemical:
				isImm = target.ImmChemical;
				break;
				
			case SkillNames.DamageTypeCombastion:
				isImm = target.ImmCombastion;
				break;
			}

			// An immune target keeps target.Immunitet percent of the amount.
			return CalculateDamageWithoutArmor(isCrit, damage.Damage, isImm, target.Immunitet);
		}


		int CalculateDamageWithoutArmor(bool isCrit, int damage, bool isImm, int immLeaveDamage)
		{
			// Zero or negative amounts return 0 before any scaling. The crit factor is applied
			// before the immunity reduction.
			if(damage <= 0)
				return 0;

			if(isCrit)
				damage = damage.GetPercent(ModelGame.I.ServerData.SettingsBattle.Crit);

			if(isImm)
				damage = damage.GetPercent(immLeaveDamage);

			return damage;
		}
		

		public override string ToString()
		{
			return DamagesList.ToString<DamageAndType>();
		}


		internal class DamageAndType
		{
			internal readonly string Type;
			/// <summary>
			/// Mutable so the constructor can merge duplicate skills and apply the percent in
			/// place.
			/// </summary>
			internal int Damage;


			internal DamageAndType(string type, int damage)
			{
				Type = type;
				Damage = damage;
			}


			public override string ToString()
			{
				return "<Type=" + Type + " Damage=" + Damage + ">";
			}
		}

	}
}
