/*
 * Five commands about player levels. One is a level change with the old and new level, a bonus and
 * experience. The other four each wrap one changed object: an ally Player, a Building, an Item or
 * a Tech.
 */
using Evolution.Protocols;
using ServerData;

namespace Evolution.Protocols
{
    public sealed class PlayerLevelAllyChanged : Command
    {
        public PlayerLevelAllyChanged(Player ally)
        {
            Item = ally;
        }
        public readonly Player Item;
    }

    /// <summary>
    /// This class has no access modifier, so it is internal and usable only in this assembly,
    /// unlike its public neighbours; the same applies to PlayerLevelTechChanged.
    /// </summary>
    sealed class PlayerLevelBuildingsChanged : Command
    {
        public PlayerLevelBuildingsChanged(Building b)
        {
            Item = b;
        }
        public readonly Building Item;
    }

    public sealed class PlayerLevelChanged : Command
    {
        /// <summary>
        /// The bonus parameter is stored as LevelBonus, and exp is stored unchanged as Exp.
        /// </summary>
        public PlayerLevelChanged(int lastLevel, int newLevel, Bonus bonus, int exp)
        {
            LastLevel = lastLevel;
            NewLevel = newLevel;
            LevelBonus = bonus;
            Exp = exp;
        }
        public readonly int LastLevel;
        public readonly int NewLevel;
        public readonly Bonus LevelBonus;
        public readonly int Exp;
    }

    public sealed class PlayerLevelItemChanged : Command
    {
        public PlayerLevelItemChanged(Item item)
        {
            Item = item;
        }
        public readonly Item Item;
    }

    sealed class PlayerLevelTechChanged : Command
    {
        public PlayerLevelTechChanged(Evolution.GameModel.Technologies.Tech t)
        {
            Tech = t;
        }
        public readonly Evolution.GameModel.Technologies.Tech Tech;
    }
}
