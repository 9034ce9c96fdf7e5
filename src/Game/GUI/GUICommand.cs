/*
 * Wraps a loaded unit's Unity GameObject; only the constructor can set Unit.
 */
using Evolution.Protocols;
using UnityEngine;

namespace Assets.Plugins.Evolution.Protocols.GUICommands
{
    public sealed class GUIUnitLoaded : Command
    {
        public GUIUnitLoaded(GameObject unit)
        {
            Unit = unit;
        }

        public GameObject Unit { get; private set; }
    }
}
