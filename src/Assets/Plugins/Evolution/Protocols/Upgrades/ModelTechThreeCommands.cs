/*
 * Reports tech tree events from a ModelTechTree. Every other constructor chains to the
 * two-argument one, which sets the model and type and sets IterCount to 0. Each then adds one
 * payload: a Tech, a Condition with a count, or a Discovery. The other payload fields stay null.
 */
using Evolution.GameModel;
using Evolution.GameModel.Technologies;
namespace Evolution.Protocols.Game
{
    public sealed class ModelTechTreeEvent : Command
    {
        public enum EventTypeE
        {
            TechExplored, TechAccepted, TechCompleted, CondIterCompleted, CondCompleted, ConditionsCompleted, Invalidate, CreditUsed
        }

        internal ModelTechTreeEvent(ModelTechTree model, EventTypeE eventType)
        {
            Model = model;
            EventType = eventType;

            IterCount = 0;
        }
        internal ModelTechTreeEvent(ModelTechTree model, EventTypeE eventType, Tech tech) : this(model, eventType)
        {
            Tech = tech;
        }
        /// <summary>
        /// count defaults to 0, so omitting it keeps the value the chained constructor set.
        /// </summary>
        internal ModelTechTreeEvent(ModelTechTree model, EventTypeE eventType, Condition condition, int count = 0) : this(model, eventType)
        {
            Condition = condition;
            IterCount = count;
        }
        internal ModelTechTreeEvent(ModelTechTree model, EventTypeE eventType, Discovery discovery) : this(model, eventType)
        {
            Discovery = discovery;
        }
        public readonly ModelTechTree Model;
        public readonly EventTypeE EventType;
        public readonly Tech Tech;
        public readonly Condition Condition;
        public readonly Discovery Discovery;
        /// <summary>
        /// IterCount is settable only inside this class, and it is the one payload that is a
        /// property rather than a readonly field.
        /// </summary>
        public int IterCount { get; private set; }
    }
}
