/*
 * Describes a click on a group of units on a location: the location id, the group's index and the
 * Unity GameObject passed in, all fixed when the command is built.
 */
using Evolution.Protocols;
using UnityEngine;

namespace Assets.Plugins.Evolution.Protocols.GUICommands
{
    public sealed class GUIUnitsGroupOnLocationClicked : Command
    {
        /// <summary>
        /// These fields are internal, so only this assembly can read them even though the class is
        /// public.
        /// </summary>
        internal readonly int LocationId;
        internal readonly int UnitsGroupIndex;
        internal readonly GameObject GameObject;

        public GUIUnitsGroupOnLocationClicked(int locationId, int unitsGroupIndex, GameObject gameObject)
        {
            LocationId = locationId;
            UnitsGroupIndex = unitsGroupIndex;
            GameObject = gameObject;
        }
    }
}
