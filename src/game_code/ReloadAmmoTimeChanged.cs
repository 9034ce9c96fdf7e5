/*
 * Mutable command holding a unit id and a time delta.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class ReloadAmmoTimeChanged : Command
    {
        public int UnitId;
        public int DeltaTime;
    }
}
