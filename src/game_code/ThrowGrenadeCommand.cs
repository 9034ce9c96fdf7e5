using ServerData;

namespace Evolution.Protocols.Battle
{
	/// <summary>A grenade is thrown from a side: the view plays the throw and the explosion of its kind;
	/// the damage comes ApplyDamageTimeout ms later.</summary>
	public sealed class ThrowGrenadeCommand : Command
	{
		public enum GrenadeTypeE
		{
			Common,
			Freeze,
			Combastion,
			Nuke,
		}

		public readonly ArenaSideE Side;
		public readonly Item Item;
		public readonly float Cooldown;
		public readonly int Count;
		public readonly int ApplyDamageTimeout;
		public readonly int GrenadeId;
		public readonly GrenadeTypeE GrenadeType;

		/// <summary>The unit that throws.</summary>
		public int UnitId;

		public ThrowGrenadeCommand(ArenaSideE side, Item item, float cooldown, int count, int applyDamageTimeout, int grenadeId)
		{
			Side = side;
			Item = item;
			Cooldown = cooldown;
			Count = count;
			ApplyDamageTimeout = applyDamageTimeout;
			GrenadeId = grenadeId;

			if (item.IsFreezeGrenade())
				GrenadeType = GrenadeTypeE.Freeze;
			else if (item.GetSkillNT<SkillInt>(SkillsLiterals.DamageTypeCombastion) != null)
				GrenadeType = GrenadeTypeE.Combastion;
			else
				GrenadeType = GrenadeTypeE.Common;
		}
	}
}
