/*
 * Immutable pause command holding the pause state and whether the pause GUI is shown; the GUI flag
 * defaults to true.
 */
namespace Assets.Plugins.Evolution.Protocols.Battle
{
    public sealed class PauseCommand : global::Evolution.Protocols.Command
    {
        public readonly bool ShowPauseGui;

        public PauseCommand(bool pauseOn, bool showPauseGui = true)
        {
            PauseOn = pauseOn;
            ShowPauseGui = showPauseGui;
        }

        /// <summary>
        /// The private setter means only the constructor sets it.
        /// </summary>
        public bool PauseOn { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}, PauseOn: {1} ShowPauseGui {2}", base.ToString(), PauseOn, ShowPauseGui);
        }
    }
}
