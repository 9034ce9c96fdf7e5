/*
 * Carries one Bonus, stored at construction in a readonly field.
 */
using ServerData;

namespace Evolution.Protocols
{
    sealed class NewGame : Command
    {
        public NewGame(Bonus bonus)
        {
            Bonus = bonus;
        }

        public readonly Bonus Bonus;
    }
}
