/*
 * Keeps the "new" badges on the profile tab buttons in step with inventory and squad state. Start
 * subscribes to the inventory controller channel and to three command-stream messages, then works
 * out both kinds of badge once. OnDestroy disposes all four subscriptions together. For the
 * inventory badges, every badge is cleared first. Each new entry whose store listing's MinLevel is
 * at or below the player level then lights the button whose TabType matches the tab the item maps
 * to. The squad badge is lit when any squad member still has status New and its proto level has
 * been reached.
 */
using Assets.Plugins.Evolution.GUI.Inventory;
using static Assets.Plugins.GameModel.ModelWarehouse;
using Evolution;
using Evolution.GameModel;
using Evolution.Protocols;
using ServerData;
using System;
using System.Linq;
using UnityEngine;
using Yarx;
using Item = ServerData.Item;

public class ProfileNewsConroller : MonoBehaviour
{
    /// <summary>
    /// Created in Start and disposed in OnDestroy; it holds the four stream subscriptions made in
    /// Start.
    /// </summary>
    private CompositeDisposable _subscriptions;

    /// <summary>
    /// Buttons are looked up by TabType. The button at index 0 also has its badge forced off at the
    /// end of every inventory update.
    /// </summary>
    public ProfileTabButton[] InventoryButtons;
    public InventoryController2 InvController;

    private void Awake()
    {
    }

    private void OnEnable()
    {

    }

    private void OnDestroy()
    {
        _subscriptions.Dispose();
    }

    private void Start()
    {
        _subscriptions = new CompositeDisposable();
        // Only messages tagged UpdateTopNews trigger a recount; other tags on this channel are
        // ignored.
        _subscriptions.Add(InventoryController2.Chan.Subscribe(OnInventoryControllerMessage));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<AllyListChangeCommand>(OnAllyListChangeCommand));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISquadStateChanged>(OnGUISquadStateChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<PlayerLevelChanged>(OnPlayerLevelChanged));

        // The first evaluation runs after the subscriptions exist, so any change that arrives
        // later recomputes from this baseline.
        UpdateTopNews();
    }

    private void OnPlayerLevelChanged(PlayerLevelChanged msg)
    {
        UpdateSquadNews();
        // The new level is passed explicitly to the inventory check, but the squad check reads the
        // level from the model through its -1 default.
        UpdateInventoryNews(msg.NewLevel);
    }

    private void OnGUISquadStateChanged(GUISquadStateChanged obj)
    {
        UpdateSquadNews();
    }

    private void OnAllyListChangeCommand(AllyListChangeCommand obj)
    {
        UpdateSquadNews();
    }

    private void OnInventoryControllerMessage(InventoryControllerMessage inventoryControllerMessage)
    {
        if (inventoryControllerMessage.Tag == InventoryControllerMessage.TagE.UpdateTopNews)
            UpdateInventoryNews();
    }

    private void UpdateTopNews()
    {
        UpdateInventoryNews();
        UpdateSquadNews();

    }

    /// <summary>
    /// The value -1 is a sentinel meaning "use the player's current level from the model".
    /// </summary>
    private void UpdateInventoryNews(int levelForCheck = -1)
    {
        // Every badge is reset before the scan, so a badge stays lit only if some item justifies
        // it on this pass.
        foreach (var button in InventoryButtons)
            button.NewBage.enabled = false;

        if (levelForCheck == -1)
            levelForCheck = ModelGame.I.Player.Level.CurrentValue;

        foreach (var entry in InvController._entries)
        {
            UniqueItem uniqueItem = entry.GetUniqueItem();
            // Items with no store listing have no MinLevel to compare against, so they never light
            // a badge.
            var storeObj = Utils.FirstOrDefaultValue(ModelGame.I.ServerData.StoreInvs, x => x.Item.Id == uniqueItem.Item.Id);
            if (storeObj == null)
            {
                continue;
            }

            // For example, a new item with MinLevel 5 shows no badge at level 4 and lights its
            // tab's badge at level 5.
            if (uniqueItem.IsNew && levelForCheck >= storeObj.MinLevel)
            {
                var tabType = ItemToProfileTab(uniqueItem.Item);
                // If no button carries the mapped tab type, the item is counted nowhere and no
                // badge appears.
                var button = Array.Find(InventoryButtons, tabButton => tabButton.TabType == tabType);
                if (button != null)
                {
                    button.NewBage.enabled = true;
                }
                
            }
        }

        // Whatever the loop lit on the first button is switched off here, so items that resolve to
        // that button never show a badge on it.
        if (InventoryButtons.Length > 0)
        {
            //disable new bage on default screen
            var summaryBage = InventoryButtons[0].NewBage;
            if (summaryBage != null)
                summaryBage.enabled = false;
        }
    }

    /// <summary>
    /// Pistols map to Weapon and every other weapon maps to Weapon2. Consumables fall back to
    /// Summary, and so does any unlisted type, which is also logged as an error.
    /// </summary>
    private ProfileTab ItemToProfileTab(Item item)
    {
        switch (item.Type)
        {
            case Item.TypeE.Weapon:
                if (item.GetWeaponType() == WeaponE.Pistol)
                    return ProfileTab.Weapon;
                return ProfileTab.Weapon2;

            case Item.TypeE.Armor:
                return ProfileTab.Armor;

            case Item.TypeE.Helm:
                return ProfileTab.Helmet;

            case Item.TypeE.Grenade:
            case Item.TypeE.HealPotion:
            case Item.TypeE.Airstrike:
            case Item.TypeE.Ammo:
                return ProfileTab.Summary;

            default:
                Debug.LogError(D.Fmt("ItemToProfileTab -- strange type: {0}", item.Type));
                return ProfileTab.Summary;
        }
    }

    private void UpdateSquadNews(int levelForCheck = -1)
    {
        if (levelForCheck == -1)
            levelForCheck = ModelGame.I.Player.Level.CurrentValue;

        // When no button has the Squad tab type, nothing is computed.
        var button = InventoryButtons.FirstOrDefault(b => b.TabType == ProfileTab.Squad);
        if (button != null)
        {
            bool isNew = false;
            // The scan stops at the first qualifying member. For example, a New unit whose proto
            // Level is 3 does not count while the player is level 2.
            foreach (var item in SquadController.I._items)
            {
                var unit = item.Unit;
                var player = item.Proto;
                if (unit != null
                    && unit.SquadStatus == SquadMemberStatus.New
                    && player != null
                    && levelForCheck >= player.Level)
                {
                    isNew = true;
                    break;
                }
            }

            // The flag is assigned in both directions, so the badge is cleared when no member
            // qualifies.
            button.NewBage.enabled = isNew;
        }
    }
}
