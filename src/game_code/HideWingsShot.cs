/*
 * Immutable command holding only the id of the shooting unit.
 */
namespace Evolution.Protocols.Battle
{
    public sealed class HideWingsShot : Command
    {
        public readonly int MyId;

        public HideWingsShot(int id)
        {
            MyId = id;
        }
    }
}
