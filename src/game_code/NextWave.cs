/*
 * Non-sealed command holding a wave number; it logs a warning every time one is constructed.
 */
namespace Evolution.Protocols.Battle {
    internal class NextWave : Command {
        public readonly int Wave;

        public NextWave(int wave) {
            Wave = wave;
            Utils.LogWarning("NEXTWAVE", wave);
        }
    }
}
