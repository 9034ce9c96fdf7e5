/*
 * Carries the battle scene's loaded content timings in a Command as four dictionaries of float
 * values, three keyed by int and one by string.
 */
using System.Collections.Generic;

namespace Evolution.Protocols.BattleOut
{
	/// <summary>The battle scene has loaded its content; carries the timings read from the loaded animations.</summary>
	public sealed class ContentLoaded : Command
	{
		public readonly Dictionary<int, float> SupershotDamageDelays;
		public readonly Dictionary<int, float> SupershotAnimationLengths;
		public readonly Dictionary<int, float> MeleeTimers;
		public readonly Dictionary<string, float> SummonedMeleeAttacks;

		public ContentLoaded(Dictionary<int, float> supershotDamageDelays, Dictionary<int, float> supershotAnimationLengths, Dictionary<int, float> meleeTimers, Dictionary<string, float> summonedMeleeAttacks)
		{
			// The dictionaries are stored, not copied, so the caller's later changes show through.
			// Readonly only fixes which dictionary each field refers to.
			SupershotDamageDelays = supershotDamageDelays;
			SupershotAnimationLengths = supershotAnimationLengths;
			MeleeTimers = meleeTimers;
			SummonedMeleeAttacks = summonedMeleeAttacks;
		}
	}
}
