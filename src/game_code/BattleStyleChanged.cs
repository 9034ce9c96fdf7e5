/*
 * Immutable command holding both the new and the previous battle behaviour style, so both sides of
 * the change travel together.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class BattleStyleChanged : Command
    {
        public readonly BattleBehaviourStyleE NewStyle;
        public readonly BattleBehaviourStyleE OldStyle;

        public BattleStyleChanged(BattleBehaviourStyleE newStyle, BattleBehaviourStyleE oldStyle)
        {
            NewStyle = newStyle;
            OldStyle = oldStyle;
        }
    }
}
