/*
 * Mutable command holding the attacking side and an array of per-unit health changes.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class ApplyGrenadeDamage : Command
    {
        public ArenaSideE AttackerSide;
        public UnitHealthChange[] HealthChange;
    }
}
