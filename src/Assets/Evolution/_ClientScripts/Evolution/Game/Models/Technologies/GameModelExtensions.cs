/*
 * Returns the largest Value among the upgrade discoveries that GetUpgradeDiscoveryList gives for
 * one upgrade type with OnlyCompleted, or the caller's defaultValue when that list is empty.
 */
using System.Collections.Generic;
using Evolution.GameModel.Technologies;

namespace Evolution.GameModel
{
	internal static class GameModelExtensions
	{
		/// <summary>
		/// Наибольшее значение улучшения этого типа среди изученных технологий; defaultValue - если их нет
		/// </summary>
		internal static int GetMaxUpgradeValue(this ModelTechTree techTree, ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE upgradeType, int defaultValue)
		{
			List<DiscoveryUpgrade> upgrades = techTree.GetUpgradeDiscoveryList(upgradeType, SelectionType.OnlyCompleted);
			if (upgrades.Count == 0)
			{
				return defaultValue;
			}
			// Starting from the first element means negative values are still compared correctly;
			// for values 3, 7 and 5, max goes 3, then 7, and returns 7.
			int max = upgrades[0].Value;
			foreach (DiscoveryUpgrade upgrade in upgrades)
			{
				if (upgrade.Value > max)
				{
					max = upgrade.Value;
				}
			}
			return max;
		}
	}
}
