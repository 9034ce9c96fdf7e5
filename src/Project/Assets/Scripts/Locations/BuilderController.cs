/*
 * Builds and keeps the location's building models. Init makes one group per zone: the zone's first
 * placement plus a derived placement for every other server building whose Meta has the same
 * runtime type and fits the zone's MaxLevel. CreateBuilding turns each group into a ModelBuilding
 * subtype chosen by that Meta type. Restart destroys and rebuilds everything, Update and
 * OnSetFocus pass through to every model, and the lookups scan Buildings in order and return the
 * first match.
 */
using UnityEngine;
using System.Collections.Generic;
using Evolution.Protocols.Locations;
using Evolution.Protocols;

namespace Evolution.GameModel
{
	internal class BuilderController
	{
		public const int cBuildingTypeEnd = 18;
		public ModelLocation Location{ get; private set; }
		
		public List<ModelBuilding> Buildings{ get; private set; }
		
		public BuilderController(ModelLocation location)
		{
			Location = location;
			Buildings = new List<ModelBuilding>();
			
			Init();
		}
		
		void Init()
		{
			//---building groups
			Buildings.Clear();
			
			// Only the first placement seen for a zone builds a group; later placements sharing
			// that zone are skipped.
			var happendZones = new Dictionary<string, bool>();
			foreach (var buildingData in Location.Buildings)
			{
				if (happendZones.ContainsKey(buildingData.Zone))
				{
					continue;
				}
				happendZones[buildingData.Zone] = true;
				
				var dataList = new List<ServerData.BuildingOnLocation>();
				dataList.Add(buildingData);
				foreach(var block in ModelGame.I.ServerData.Buildings)
				{
					var building = block.Value;
					// Buildings need non-null Meta objects of exactly the same runtime type; a
					// subclass does not count. The zone's own building id is excluded because it
					// is already first in dataList.
					if (building != null && buildingData.Building.Id != building.Id && building.Meta != null && buildingData.Building.Meta != null
					    && building.Meta.GetType() == buildingData.Building.Meta.GetType())
					{
						// A MaxLevel of 0 means no cap; otherwise, with MaxLevel 3, a level 4
						// building is left out.
						if (buildingData.MaxLevel != 0 && building.Level > buildingData.MaxLevel)
						{
							continue;
						}
						// The derived placement copies storage, zone, masks, angle and MaxLevel
						// from the zone's first placement, changes only the building id and passes
						// false for the final flag.
						var neighborData = new ServerData.BuildingOnLocation(buildingData.Storage, building.Id, buildingData.Zone, buildingData.AssaultMask, buildingData.BorderMask, buildingData.InitAngle, buildingData.MaxLevel, false);
						dataList.Add(neighborData);
					}
				}
				
				// The model is added to Buildings before its Init runs.
				var modelBuilding = CreateBuilding(dataList);
				if (modelBuilding != null)
				{
					Buildings.Add(modelBuilding);
					modelBuilding.Init();
				}
				
			}
		}
		
		public void Destroy()
		{
			foreach (var m in Buildings)
			{
				m.Destroy();
			}
			
			Buildings.Clear();
		}
		
		ModelBuilding FindBuildingGroup(ServerData.BuildingOnLocation data, BuildingType type)
		{
			foreach(var m in Buildings)
			{
				if (m.BuildingType == type && m.CheckCompatible(data.Building))
				{
					return m;
				}
			}
			return null;
		}

		/// <summary>
		/// The Meta of data[0] picks the model class, tested in this order. An unknown or null Meta
		/// logs a warning and falls back to ModelBuildingInDevelopment.
		/// </summary>
		ModelBuilding CreateBuilding(List<ServerData.BuildingOnLocation> data)
		{
			var meta = data[0].Building.Meta;
			
			if (meta is ServerData.Building.Base)
			{
				return new ModelBuildingBase(this, data);
			}
			if (meta is ServerData.Building.Barracks)
			{
				return new ModelBuildingBarracks(this, data);
			}
			if (meta is ServerData.Building.Mine)
			{
				return new ModelBuildingMine(this, data);
			}
			if (meta is ServerData.Building.MineMagmatit)
			{
				return new ModelBuildingMineMagmatit(this, data);
			}
			if (meta is ServerData.Building.MineKristalit)
			{
				return new ModelBuildingMineKristalit(this, data);
			}
			if (meta is ServerData.Building.Workshop)
			{
				return new ModelBuildingWorkshop(this, data);
			}
			if (meta is ServerData.Building.Airport)
			{
				return new ModelBuildingAirport(this, data);
			}
			if (meta is ServerData.Building.InDevelopment)
			{
				return new ModelBuildingInDevelopment(this, data);
			}
			if (meta is ServerData.Building.ResourceStorage)
			{
				return new ModelBuildingResourceStorage(this, data);
			}
			if (meta is ServerData.Building.Zrk)
			{
				return new ModelBuildingZrk(this, data);
			}
			if (meta is ServerData.Building.ShootingRange)
			{
				return new ModelBuildingPolygon(this, data);
			}
			if (meta is ServerData.Building.Embassy)
			{
				return new ModelBuildingEmbassy(this, data);
			}
			if (meta is ServerData.Building.Turel)
			{
				return new ModelBuildingTurel(this, data);
			}
			if (meta is ServerData.Building.Laboratory)
			{
				return new ModelBuildingLaboratory(this, data);
			}
			if (meta is ServerData.Building.Factory)
			{
				return new ModelBuildingFactory(this, data);
			}
			if (meta is ServerData.Building.SupplyCenter)
			{
				return new ModelBuildingSupply(this, data);
			}
			if (meta is ServerData.Building.Radar)
			{
				return new ModelBuildingRadar(this, data);
			}
			if (meta is ServerData.Building.AnalyticalCenter)
			{
				return new ModelBuildingAnalyticalCenter(this, data);
			}
			Debug.LogWarning(string.Format("Building {0} is not supported", meta == null ? string.Empty : meta.GetType().Name));
			return new ModelBuildingInDevelopment(this, data);
		}
	
		/// <summary>
		/// Init rebuilds from the current Location.Buildings and server building table after every
		/// old model's Destroy has run.
		/// </summary>
		public void Restart()
		{
			Destroy();
			
			Init();
		}
		
		public void Update(float deltaTime)
		{
			foreach(var m in Buildings)
			{
				m.Update(deltaTime);
			}
		}
		
		public ServerData.BuildingOnLocation GetBuildingDataByPersistId(int id)
		{
			foreach(var m in Buildings)
			{
				var data = m.GetDataByPersistId(id);
				if(data != null)
				{
					return data;
				}
			}
			return null;
		}
		
		public ModelBuilding GetBuildingByPersistId(int id)
		{
			foreach(var m in Buildings)
			{
				if(m.IsHasPersistId(id))
				{
					return m;
				}
			}
			return null;
		}
		
		public ModelBuilding GetBuildingByZone(string zone)
		{
			foreach(var m in Buildings)
			{
				if (m.ZoneName == zone)
				{
					return m;
				}
			}
			return null;
		}

		/// <summary>
		/// Decrements the global count of build squads at work, floored at zero.
		/// </summary>
		public void Builded(ModelBuilding model)
		{

			ModelGame.I.BuildSquadInWork--;
			if(ModelGame.I.BuildSquadInWork < 0)
				ModelGame.I.BuildSquadInWork = 0;

		

		}
	
		public void OnSetFocus(bool value)
		{
			foreach (ModelBuilding model in Buildings)
			{
				model.OnSetFocus(value);
			}
		}
		
		public ModelBuilding GetBuilding(BuildingType type, bool isConstructed = false)
		{
			return Buildings.Find(model => model.BuildingType == type && (isConstructed ? model.CurrentLevel != null : true));
		}

		public ModelBuildingBase GetBase(bool isConstructed = false)
		{
			return GetBuilding(BuildingType.Main, isConstructed) as ModelBuildingBase;
		}

		/// <summary>
		/// The predicate remembers a Main building as it passes but never matches it, so the first
		/// other building with ResMining wins. If none has it, the result is the last Main building
		/// seen, or its ResMining, which may itself be null.
		/// </summary>
		public ModelResMining GetResMiningModel()
		{
			ModelBuilding buildingBase = null;
			var sabotage = Buildings.Find(model =>
				{
					if (model.BuildingType == BuildingType.Main)
					{
						buildingBase = model;
						return false;
					}
					return model.ResMining != null;
				});
			return (sabotage == null) ? ((buildingBase == null) ? null : buildingBase.ResMining) : sabotage.ResMining;
		}

		public ModelSabotage GetSabotageModel()
		{
			var sabotage = Buildings.Find(model => model.Sabotage != null);
			return (sabotage == null) ? null : sabotage.Sabotage;
		}
	}
}
