/*
 * Mirrors BreakingGameFail for a won game and carries only the ModelDominion.
 */
using Evolution.GameModel;
using Evolution.Protocols;

namespace Evolution.Protocols
{
    sealed class BreakingGameWin : Command
    {
        public BreakingGameWin(ModelDominion dominion)
        {
            Dominion = dominion;
        }

        public readonly ModelDominion Dominion;
    }
}
