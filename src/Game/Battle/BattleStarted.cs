/*
 * Carries the data for the start of a battle as a command whose fields are all set once, in the
 * constructor: energy spent, quest, location, unit group and a string Uid.
 */
using Evolution.GameModel;
using Evolution.GameModel.Quests;
using Evolution.Protocols.Game;
using ServerData;

namespace Evolution.Protocols.Game
{
    /// <summary>Начало поединка</summary>
    sealed class BattleStarted: Protocols.Command
    {
        /// <summary>
        /// Stores each argument as given, with no checks, so null references or a negative energy
        /// value pass through unchanged.
        /// </summary>
        public BattleStarted(int energySpend, ModelLocation location, ModelQuest quest, UnitsGroup group, string uid)
        {
            EnergySpend = energySpend;
            Quest = quest;
            Location = location;
            UnitsGroup = group;
            Uid = uid;
        }

        /// <summary>
        /// Расход энергии на поединок
        /// </summary>
        public readonly int EnergySpend;
        public readonly ModelQuest Quest;
        public readonly ModelLocation Location;
        public readonly UnitsGroup UnitsGroup;
        public readonly string Uid;
    }
}
