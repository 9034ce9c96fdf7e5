using System;
using Evolution.GameModel;

namespace Assets.Plugins.GameModel
{
	/// <summary>
	/// Ids of the local notifications that the timers of buildings and search points send
	/// ("kind.what.map.location.building-or-point", the form ModelGame's external notification checks split),
	/// and the way back from a tapped notification to its building or search point.
	/// </summary>
	internal static class Notifications
	{
		internal const string NotificationIdBuildingBuild = "building.build.";
		internal const string NotificationIdRepair = "building.repair.";
		internal const string NotificationIdUpgradeProduce = "building.upgrade_produce.";
		internal const string NotificationIdResearch = "building.research.";
		internal const string NotificationIdTrain = "building.train.";
		internal const string NotificationIdWorkshopProduce = "building.workshop_produce.";
		internal const string NotificationIdFullOfResources = "building.full_resources.";
		internal const string NotificationIdBombBuilded = "building.bomb_builded";
		internal const string NotificationIdZrkRecharge = "building.zrk_recharge";
		internal const string NotificationIdMineSearch = "mine.search.";

		const string BuildingPrefix = "building.";
		const string MinePrefix = "mine.";

		/// <summary>The id of a notification that concerns no single building.</summary>
		internal static string GetId(string kind)
		{
			return kind;
		}

		internal static string GetId(string kind, ModelBuilding building)
		{
			var location = building.Location;
			return kind + location.Map.Id + "." + location.PersistId + "." + building.PersistId;
		}

		internal static string GetId(string kind, Mine mine)
		{
			return kind + mine.Location.Map.Id + "." + mine.Location.PersistId + "." + mine.Point.Id;
		}

		/// <summary>Goes (lazily, on the next map show) to the building or search point the notification names.</summary>
		internal static void Goto(string notification)
		{
			Find(notification, true);
		}

		internal static bool IsHasGoToByExternalNotification(string notification)
		{
			return Find(notification, false);
		}

		static bool Find(string notification, bool go)
		{
			var isBuilding = notification.StartsWith(BuildingPrefix);
			if (!isBuilding && !notification.StartsWith(MinePrefix))
				return false;

			var ary = notification.Split('.');
			int mapId, locId, id;
			if (ary.Length < 5 || !(int.TryParse(ary[2], out mapId) && int.TryParse(ary[3], out locId) && int.TryParse(ary[4], out id)))
				return false;

			var map = ModelGame.I.Maps.Find(x => x.Id == mapId);
			var location = map == null ? null : map.GetLocation(locId);
			if (location == null)
				return false;

			if (isBuilding)
			{
				var building = location.Builder.GetBuildingByPersistId(id);
				if (building == null)
					return false;
				if (go)
					ModelGame.I.GoToLazy(building);
			}
			else
			{
				var mine = location.GetSearchPointById(id);
				if (mine == null)
					return false;
				if (go)
				{
					ModelGame.I.CurrentShownMine = mine;
					ModelGame.I.GoToLazy(mine);
				}
			}
			return true;
		}
	}
}
