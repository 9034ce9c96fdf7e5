/*
 * Reports that the goal with the given Id was added or completed, as selected by TypeE.
 */
namespace Evolution.Protocols.Game
{
    public sealed class GoalsChange : Command
    {
        public enum TypeE { Added, Completed }
        public GoalsChange(TypeE type, int id)
        {
            Type = type;
            Id = id;
        }

        public readonly TypeE Type;
        public readonly int Id;
    }
}
