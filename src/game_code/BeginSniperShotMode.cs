/*
 * Immutable command whose single field reports the outcome of entering sniper mode.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class BeginSniperShotMode : Command
    {
        /// <summary>
        /// Members start at 1, so a default zero value matches neither of them.
        /// </summary>
        internal enum TypeE
        {
            Success = 1,
            TargetTooClose = 2
        }

        internal readonly TypeE Type;

        internal BeginSniperShotMode(TypeE type)
        {
            this.Type = type;
        }
    }
}
