/*
 * Holds the TimeSpan for the time shift; the constructor stores it unchecked, so zero or negative
 * spans pass through.
 */
using Assets.Plugins.Evolution.Protocols;
using System;

namespace Evolution.Protocols
{
    /// <summary>Сдвиг игрового времени</summary>
    sealed class IncreaseGameTime : Command
    {
        public IncreaseGameTime(TimeSpan addTime)
        {
            AddTime = addTime;
        }
        public readonly TimeSpan AddTime;
    }
}
