/*
 * Immutable command pairing a unit id with one of two poses.
 */
namespace Evolution.Protocols.Battle
{
    internal sealed class ChangePose : Command
    {
        /// <summary>
        /// StandUp is the implicit zero value, so it is the default for an unset pose.
        /// </summary>
        public enum PoseE
        {
            StandUp,
            Sit
        }

        public readonly int UnitId;
        public readonly PoseE Pose;

        public ChangePose(int unitId, PoseE pose)
        {
            UnitId = unitId;
            Pose = pose;
        }
    }
}
