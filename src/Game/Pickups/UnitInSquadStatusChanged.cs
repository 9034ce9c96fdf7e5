/*
 * Carries only the ModelUnit whose squad status changed; the constructor and the field are
 * internal.
 */
using Evolution.GameModel;
using Evolution.Protocols;

namespace Evolution.Protocols.Game
{
    sealed class UnitInSquadStatusChanged : Command
    {
        internal UnitInSquadStatusChanged(ModelUnit unit)
        {
            Unit = unit;
        }
 
        /// <summary>Юнит</summary>
        internal readonly ModelUnit Unit;

    }
}
