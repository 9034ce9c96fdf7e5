/*
 * Pairs a ModelBuilding with the reason for its change; the constructor sets both once, and they
 * are read-only afterwards.
 */
using Evolution.GameModel;
using Evolution.Protocols;
namespace Evolution.Protocols
{
    /// <summary>Оповещает об изменении состояния постройки</summary>
    sealed class BuildingChanged : Command
    {
        /// <summary>
        /// Inited is pinned to 0, so a default ReasonE value equals Inited.
        /// </summary>
        public enum ReasonE
        {
            /// <summary>Начальная инициалиазция</summary>
            Inited=0,
        }
        public BuildingChanged(ModelBuilding building, BuildingChanged.ReasonE reason)
        {
            Building = building;
            Reason = reason;
        }

        public readonly ModelBuilding Building;
        public readonly ReasonE Reason;
    }
}
