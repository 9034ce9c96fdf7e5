/*
 * Declares no fields of its own; the command's type alone is the signal.
 */
namespace Evolution.Protocols
{
    public sealed class ModalLeveBoxFinished: Command
    {
        public ModalLeveBoxFinished()
        {

        }

    }
}
