/*
 * Answers two questions about the psy-shot ability from the completed tech-tree upgrades of type
 * PsyShot: whether it is unlocked, and how many resources one use costs. Both methods run the same
 * query against the global game model, and the cost falls back to the battle settings when no
 * completed upgrade supplies a positive NewUsePriceCount.
 */
using Evolution;
using Evolution.GameModel.Technologies;
using ServerData;
using System.Linq;

namespace Assets.Plugins.GameModel
{
    static class PsyShotAspect
    {
        internal static bool IsPsyShotAvailable()
        {
            var btlUpgrades = ModelGame.I.TechTree.GetUpgradeDiscoveryList(global::ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE.PsyShot,
                global::Evolution.GameModel.Technologies.SelectionType.OnlyCompleted);
            if (btlUpgrades.Count > 0)
            {
                // The ability counts as available only when some completed PsyShot upgrade has a
                // positive value. For example, values {0, 0} give false and {0, 2} give true.
                var maxZeroCount = Utils.Max(btlUpgrades, x => x.Value);
                if (maxZeroCount > 0)
                {
                    return true;
                }
            }

            return false;
        }

        internal static int PsyShotSpendResourceCount()
        {
            var btlUpgrades = ModelGame.I.TechTree.GetUpgradeDiscoveryList(global::ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE.PsyShot,
                global::Evolution.GameModel.Technologies.SelectionType.OnlyCompleted);
            int settingsNewUsePriceCount = 0;
            // Only the first NewUsePriceCount upgrade of each discovery's owner is read, and the
            // largest of these wins. For example, owners whose first values are 3 and 5 give 5.
            foreach (var discovery in btlUpgrades)
            {
                var upgrade = discovery.Owner.GetDiscoveryList<DiscoveryUpgrade>(DiscoveryType.Upgrade,
                            x => x.UpgradeType == global::ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE.NewUsePriceCount);
                if (upgrade.Count > 0)
                    if (upgrade[0].Value > settingsNewUsePriceCount)
                        settingsNewUsePriceCount = upgrade[0].Value;
            }
            // A result of zero means no upgrade overrides the price, so the server battle setting
            // is used.
            if (settingsNewUsePriceCount > 0)
                return settingsNewUsePriceCount;
            else
                return ModelGame.I.ServerData.SettingsBattle.PsyShotSpendResourceCount;
        }
    }
}
