/*
 * Non-sealed immutable command carrying a unit id and a float time.
 */
namespace Evolution.Protocols.Battle {
    internal class EnableWings : Command {
        public readonly int Id;
        public readonly float Time;

        public EnableWings(int id,float time) {
            Id = id;
            Time = time;
        }
    }
}
