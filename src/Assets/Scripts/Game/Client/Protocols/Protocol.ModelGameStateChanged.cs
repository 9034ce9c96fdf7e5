/*
 * Carries one game state change as a command whose previous and current states are set once in the
 * constructor and cannot change afterwards.
 */
using Evolution.Protocols;

namespace Assets.Plugins.Evolution.Protocols
{
    /// <summary>
    /// Состояние игры изменилось.
    /// </summary>
    sealed class ModelGameStateChanged : Command
    {
        public readonly ModelGame.StateE Prev;

        public readonly ModelGame.StateE Current;

        /// <summary>
        /// The two states are not compared, so a change to the same state is passed on unchanged.
        /// </summary>
        public ModelGameStateChanged(ModelGame.StateE prev, ModelGame.StateE current)
        {
            Prev = prev;
            Current = current;
        }
    }
}
