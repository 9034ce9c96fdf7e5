/*
 * Leaves the battle screen and sends the player on to one follow-up screen, chosen from static
 * request fields that other code sets before this state runs. On entry it copies and resets every
 * request, then publishes GUIExitFromBattle. It then opens the first match among the instance
 * shop, the shop, a profile tab, the finished ordeals and the previous GUI. Finally it unloads
 * unused assets, clears the unit view cache and finishes.
 */
using Assets.Plugins.Evolution.Protocols.GUICommands;
using static Assets.Plugins.GameModel.ModelWarehouse;
using HutongGames.PlayMaker;
using UnityEngine;
using Yarx.Subjects;
using Assets.Scripts.GUI;

public class ControllerActionExit : FsmStateAction
{
    /// <summary>
    /// One-shot requests that are read and reset on each entry, so a request applies to a single
    /// exit only.
    /// </summary>
    public static bool GoInstShop;
    public static bool GoShop;
    public static ServerData.Item ShopItem;
    public static LoseController.ItemAmmoStruct Target;
    public static ProfileTab GoProfileTab = ProfileTab.None;
#region methods

    public override void OnEnter()
    {
        base.OnEnter();

        ProfileTab goProfileTab = GoProfileTab;
        bool goShop = GoShop;
        bool goInstShop = GoInstShop;
        ServerData.Item shopItem = ShopItem;
        // The fields are cleared from local copies before any window opens, so nothing carries
        // over into a later exit.
        ShopItem = null;
        GoProfileTab = ProfileTab.None;
        GoShop = false;
        GoInstShop = false;
        LoseController.ItemAmmoStruct target = Target;
        Target = null;
        CommandsStreams.Main.OnNext(new GUIExitFromBattle());

        if (goInstShop)
        {
            ShopController.ShowInstance(true);
        }
        else if (goShop)
        {
            ShopController.Show(shopItem, true);
        }
        else if (goProfileTab != ProfileTab.None)
        {
            ((UnityBehavior<ProfileTab>)ProfileController2.CurrentTab).OnNext(goProfileTab);
            // When the lose target is an item, the unique item with the same item id becomes the
            // inventory's scroll target before the profile screen opens.
            if (target.IsItem)
            {
                UniqueItem item = ModelGame.I.ServerData.AllUniqueItemsInGame.Find(x => x.Item.Id == target.Item.Item.Id);
                InventoryController2.ScrollTarget = item;
            }
            GUIController.I.Switch(GUIType.Profile, false);
        }
        else if (ModelGame.I.Ordeals.FinishedOrdeals.Count > 0)
        {
            OrdealWindow.Show(ModelGame.I.Ordeals.FinishedOrdeals, true, false, false);
            // Finished ordeals are shown once and then removed from the model.
            ModelGame.I.Ordeals.FinishedOrdeals.Clear();
        }
        else if (!GUIController.I.IsStackEmpty)
        {
            GUIController.I.Back(false);
        }

        Resources.UnloadUnusedAssets();
        UnitViewCache.I.Clear();
        Finish();
    }
#endregion
}
