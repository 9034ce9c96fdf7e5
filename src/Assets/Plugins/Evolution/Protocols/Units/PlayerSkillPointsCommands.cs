/*
 * Records skill points spent on one skill and the number of points left.
 */
namespace Evolution.Protocols.Game
{
    sealed class PlayerSkillPointsApplied : Command
    {
        /// <summary>
        /// Health is pinned to 1, so Luck is 2, Skill is 3 and 0 matches no member.
        /// </summary>
        public enum SkillE { Health = 1, Luck, Skill }
        public PlayerSkillPointsApplied(int skillPointsSpended, int skillPointsLeft, SkillE skill)
        {
            SkillPointsSpended = skillPointsSpended;
            SkillPointsLeft = skillPointsLeft;

            Skill = skill;
        }

        public readonly int SkillPointsSpended;
        public readonly int SkillPointsLeft;

        public readonly SkillE Skill;
    }
}
