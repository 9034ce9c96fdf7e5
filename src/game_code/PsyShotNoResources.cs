/*
 * Immutable command reporting the resource item and the cost count a psy shot needs. Every
 * construction logs a warning through the Utils alias, which selects the common utilities class.
 */
using ServerData;
using Utils = Assets.Plugins.Common.Utils;
namespace Assets.Plugins.Evolution.Protocols.Battle
{
    internal sealed class PsyShotNoResources : global::Evolution.Protocols.Command
    {
        public readonly Item NeedResource;
        public readonly int ResourcesCostCount;

        public PsyShotNoResources(Item needResource, int resourcesCostCount)
        {
            NeedResource = needResource;
            ResourcesCostCount = resourcesCostCount;
            Utils.LogWarning("NO PSYSHOT RESOURCES", needResource.Type, resourcesCostCount);
        }
    }
}
