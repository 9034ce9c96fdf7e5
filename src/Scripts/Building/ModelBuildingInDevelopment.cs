/*
 * Models a building still in development, passing the InDevelopment type, builder and location
 * data to ModelBuilding.
 */
using System.Collections.Generic;
using ServerData;

namespace Evolution.GameModel
{
    class ModelBuildingInDevelopment : ModelBuilding
    {
        public ModelBuildingInDevelopment(BuilderController builder, IEnumerable<BuildingOnLocation> data) : base(BuildingType.InDevelopment, builder, data)
        {
        }
    }
}
