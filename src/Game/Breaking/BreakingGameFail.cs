/*
 * Reports a failed breaking game for a ModelDominion, stored once at construction.
 */
using Evolution.GameModel;
using Evolution.Protocols;

namespace Evolution.Protocols
{
    sealed class BreakingGameFail : Command
    {
        public BreakingGameFail(ModelDominion dominion)
        {
            Dominion = dominion;
        }

        public readonly ModelDominion Dominion;
    }
}
