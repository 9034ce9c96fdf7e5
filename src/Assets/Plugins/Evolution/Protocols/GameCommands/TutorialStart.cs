    /*
     * Has the same shape as TutorialFinished: one tutorial name, set once by the constructor.
     */
    namespace Evolution.Protocols.Game
    {
        public sealed class TutorialStart : Command
        {

            public readonly string TutorialName;

            public TutorialStart(string tutorName)
            {
                TutorialName = tutorName;
            }
        }
    }
