/*
 * Three commands report dialog events. DialogStarted and DialogFinished each carry a Dialog, and
 * DialogClosed carries optional GUIController questions data.
 */
using Evolution.GameModel;
using ServerData;

namespace Evolution.Protocols.Game
{
    /// <summary>Закрыт диалог</summary>
    public sealed class DialogClosed : Command
    {
        /// <summary>
        /// questionsData defaults to null, so closing without questions data leaves QuestionsData
        /// null.
        /// </summary>
        public DialogClosed(GUIController.QuestionsData questionsData = null)
        {
            QuestionsData = questionsData;
        }

        public readonly GUIController.QuestionsData QuestionsData;
    }
    public sealed class DialogFinished : Command
    {
        public DialogFinished(Dialog dialog)
        {
            Dialog = dialog;
        }

        public readonly Dialog Dialog;
    }

    public sealed class DialogStarted : Command
    {
        public DialogStarted(Dialog dialog)
        {
            Dialog = dialog;
        }

        public readonly Dialog Dialog;
    }

}
