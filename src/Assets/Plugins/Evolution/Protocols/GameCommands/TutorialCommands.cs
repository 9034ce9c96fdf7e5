    /*
     * Holds a tutorial's name, passed as tutorName and kept in the readonly TutorialName field.
     */
    namespace Evolution.Protocols.Game
    {
        public sealed class TutorialFinished : Command
        {

            public readonly string TutorialName;

            public TutorialFinished(string tutorName)
            {
                TutorialName = tutorName;
            }
        }
    }
