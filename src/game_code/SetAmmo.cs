/*
 * Immutable command pairing a unit id with an ammo count, both fixed at construction.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class SetAmmo : Command
    {
        public readonly int UnitId;
        public readonly int Ammo;

        public SetAmmo(int unitId, int ammo)
        {
            UnitId = unitId;
            Ammo = ammo;
        }
    }
}
