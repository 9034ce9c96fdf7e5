/*
 * Records the experience amount for a unit and the reason, as readonly values fixed when the
 * command is built.
 */
using Evolution.GameModel;
using Evolution.Protocols;

namespace Evolution.Protocols.Game
{
    sealed class UnitExpChanged : Command
    {
        public enum ReasonE
        {
            /// <summary>
            /// Unknown comes first, so it is the default value 0 of ReasonE, and the named reasons
            /// follow as 1, 2 and 3.
            /// </summary>
            Unknown,
            /// <summary>Опыт за бой</summary>
            ExpAddedFromFight,
            /// <summary>Опыт за квест</summary>
            ExpAddedFromQuest,
            /// <summary>За лут опыт</summary>
            ExpAddedFromDrop
        }
        public UnitExpChanged(ModelUnit unit, int expAdded, ReasonE reason)
        {
            Unit = unit;
            ExpAdded = expAdded;
            Reason = reason;
        }

        public readonly ModelUnit Unit;
        public readonly int ExpAdded;
        public readonly ReasonE Reason;
    }
}
