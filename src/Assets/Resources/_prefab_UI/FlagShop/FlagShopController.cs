/*
 * Builds and maintains a horizontally scrolling grid of flag entries for the shop screen, driven
 * by a reactive shop list. Start subscribes to the shop list, to GUI switch commands and to flag
 * changes. Shop list commands create, remove or clear entry objects. Each entry is named with a
 * one-letter section prefix plus a zero-padded sort key, and GoToSection and LateUpdate read that
 * first letter back to tell the entry's section. Section buttons scroll the panel to a section,
 * and LateUpdate samples the panel position to highlight the section in view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Evolution.Util;
using Assets.Plugins.GameModel;
using static Assets.Plugins.GameModel.ModelWarehouse;
using Evolution.Util;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Yarx.Subjects;
using Assets.Scripts.GUI;

public class FlagShopController : MonoBehaviour
{
    /// <summary>
    /// Section values map to letters from 'a' onward, so a section with value 1 gets the prefix
    /// "b".
    /// </summary>
    private const int A = (int)'a';
    private CompositeDisposable _subscriptions;
    private readonly List<FlagShopEntry> _flagEntries = new List<FlagShopEntry>();
    
    public UIDraggablePanel DraggablePanel;
    public UIGrid Grid;
    public GameObject FlagShopEntryPrefab;

    public ShopFilterButton[] SectionButtons;

    /// <summary>
    /// Panel x as last sampled by LateUpdate; its initial value of zero makes the first switch to
    /// this screen rebuild the clip range.
    /// </summary>
    private float _lastPanelPosition;
    /// <summary>
    /// Counts frames with a changed position so the panel is only sampled every tenth such frame.
    /// </summary>
    private int _skip;

    private void OnGuiSwitch(GUISwitch obj)
    {
        if (obj.Next != GUIType.FlagShop) return;

        // The clip range is only rebuilt while the last sampled position is about zero, so a
        // scrolled panel keeps its place when the screen is reopened.
        if (Mathf.Approximately(0.0f, _lastPanelPosition))
        {
            DraggablePanel.ResetPosition();
            int screenWidth = UICamera.ScreenWidth2D;
            int screenHeight = UICamera.ScreenHeight2D;
            float halfScreenWidth = UICamera.HalfScreenWidth2D;
            float halfScreenHeight = UICamera.HalfScreenHeight2D;
            // The clip centre sits at half the screen size and the clip size is the full screen;
            // an 800x600 screen gives (400, -300, 800, 600).
            DraggablePanel.panel.clipRange = new Vector4(halfScreenWidth, -halfScreenHeight, screenWidth, screenHeight);
            ResetPanel();
        }
    }

    private void ClickHandler(GameObject button)
    {
        string buttonName = button.name;
        // Buttons are matched by GameObject name; clicking the button that is already selected
        // does nothing.
        ShopFilterButton filter = Array.Find(SectionButtons, filterButton => filterButton.name == buttonName);
        if (filter != null && !filter.IsSelected)
        {
            foreach (ShopFilterButton shopFilterButton in SectionButtons)
            {
                shopFilterButton.IsSelected = shopFilterButton == filter;
            }
            SelectFilter(filter);
        }
    }

    private void SelectFilter(ShopFilterButton filter)
    {
        ShopController.Section section = filter.ShopSection;
        GoToSection(section, false);
    }

    private void GoToSection(ShopController.Section section, bool instant)
    {
        FlagShopEntry first;
        // The Gold section scrolls to the very start, while other sections look for the first
        // active entry whose name begins with the section's letter.
        switch (section)
        {
            case ShopController.Section.Gold:
                GoToFirst();
                break;
            default:
                string prefix = GetSortPrefix(section);
                first = _flagEntries.Find(se => se.gameObject.activeSelf && se.name[0] == prefix[0]);
                // The entry's x is negated so the entry lands at the panel's left edge; an entry
                // at x=640 gives a target of -640.
                if (first)
                    MoveTo(-first.transform.localPosition.x.RoundToInt(), instant);
                else
                    Utils.LogWarning("first == null");
                break;
        }
    }

    /// <summary>
    /// Clamps the target between maxPos and 0. With the last active entry at x=1000, a background
    /// width of 200 and a clip width of 800, maxPos is -400, so a target of -640 stops at -400.
    /// maxPos is 0 when there are no active entries or when the content fits.
    /// </summary>
    private void MoveTo(float pos, bool instant)
    {
        var last = _flagEntries.FindLast(a => a.gameObject.activeSelf);
        float maxPos = last != null
                           ? Mathf.Min(-(last.transform.localPosition.x + last.ItemBg.transform.localScale.x - DraggablePanel.panel.clipRange.z), 0)
                           : 0;
        float minPos = maxPos;
        var dest = new Vector3(Mathf.Clamp(pos, minPos, 0), 0, 0);
        // The panel springs to the target, or jumps there when instant is set.
        SpringPanel.Begin(DraggablePanel.gameObject, dest, 13f, false, 0.1f, instant);
    }

    private void GoToFirst()
    {
        // Only x is reset to zero; y and z keep their current values.
        var t = DraggablePanel.transform.localPosition;
        const int x = 0;
        SpringPanel.Begin(DraggablePanel.gameObject, new Vector3(x, t.y, t.z), 13f, false, 0.1f, false);
    }

    private void OnDestroy()
    {
        // Relies on Start having created the collection.
        _subscriptions.Dispose();
    }

    private void Start()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(ModelGame.I.Shop.Shop.Subscribe(OnObserver));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGuiSwitch));
        _subscriptions.Add(CommandsStreams.FlagChan.Subscribe(OnFlagChan));
        GoToFirst();
        // Expects at least two section buttons; the first starts selected and the second gets the
        // premium label.
        SectionButtons[0].IsSelected = true;
        SectionButtons[0].Label.text = ModelGame.I.ServerData.GetPhrase("FlagShopCommon");
        SectionButtons[1].Label.text = ModelGame.I.ServerData.GetPhrase("FlagShopPremium");
    }

    private void OnFlagChan(UniqueItem obj)
    {
        if (obj == null)
            return;
        // Putting a flag on takes off every other worn flag in the bag with a different item Id,
        // refreshes every entry's buttons and saves the game; taking a flag off needs no action
        // here.
        if (obj.IsPuton) // drop putOn other flags
        {
            foreach (UniqueItem uniqueItem in ModelGame.I.Warehouse.Bag.Where(ui => ui.Item.Type == Item.TypeE.Flag))
            {
                if (uniqueItem.IsPuton && obj.Item.Id != uniqueItem.Item.Id) uniqueItem.IsPuton = false;
            }
            foreach (FlagShopEntry flagShopEntry in _flagEntries)
            {
                flagShopEntry.SetButtons();
            }
            ModelGame.I.SaveGame();
        }
    }

    /// <summary>
    /// Add and Remove use only the first element of the array, and every handled command ends with
    /// a panel reset.
    /// </summary>
    private void OnObserver(ReactiveListCommand reactiveListCommand, StoreGood[] storeGoods)
    {
        switch (reactiveListCommand)
        {
            case ReactiveListCommand.NewList:
                InitEntries(storeGoods);
                break;
            case ReactiveListCommand.Add:
                AddItem(storeGoods[0]);
                break;
            case ReactiveListCommand.AddRange:
                AddItems(storeGoods);
                break;
            case ReactiveListCommand.Remove:
                RemoveItem(storeGoods[0]);
                break;
            case ReactiveListCommand.Clear:
                ClearItems();
                break;
            default:
                throw new ArgumentOutOfRangeException("reactiveListCommand");
        }
        ResetPanel();
    }

    private void LateUpdate()
    {
        // A position that has not changed returns before the counter advances, so only frames that
        // see a new position count toward the ten.
        if (Mathf.Approximately(_lastPanelPosition, DraggablePanel.transform.localPosition.x))
            return;
        if (++_skip < 10) return;
        _skip = 0;
        _lastPanelPosition = DraggablePanel.transform.localPosition.x;
        // Picks the first active entry whose x, minus one cell width, lies right of the visible
        // left edge; with the panel at x=-500 and a cell width of 100, that is the first entry
        // with x above 600.
        FlagShopEntry first = _flagEntries.Find(se => se.gameObject.activeSelf && -_lastPanelPosition < se.transform.localPosition.x - Grid.cellWidth);
        if (first == null)
        {
            first = _flagEntries.Find(se => se.gameObject.activeSelf);
        }
        // When there are no active entries, first is null and the last button's section is used.
        ShopController.Section businessSection = GetSectionFromName(first);
        ShowSectionSelected(businessSection);
    }

    private void ShowSectionSelected(ShopController.Section section)
    {
        var first = Array.Find(SectionButtons, button => button.IsSelected);
        if (first.ShopSection == section) { return; }
        foreach (ShopFilterButton shopFilterButton in SectionButtons)
        {
            shopFilterButton.IsSelected = shopFilterButton.ShopSection == section;
        }
    }

    private ShopController.Section GetSectionFromName(FlagShopEntry se)
    {
        if (se == null)
            return SectionButtons[SectionButtons.Length - 1].ShopSection;
        // The first character minus 'a' gives the section, so a name starting with "b" maps to
        // value 1.
        int charNumber = char.ConvertToUtf32(se.name, 0);
        return (ShopController.Section)(charNumber - A);
    }

    private void ResetPanel()
    {
        // The position is reset both before and after Reposition, so the final reset sees the new
        // layout.
        DraggablePanel.ResetPosition();
        Grid.Reposition();
        DraggablePanel.ResetPosition();
    }

    private void ClearItems()
    {
        foreach (FlagShopEntry flagShopEntry in _flagEntries)
        {
            EliminateFlagShopEntry(flagShopEntry);
        }
        _flagEntries.Clear();
    }

    private static void EliminateFlagShopEntry(FlagShopEntry flagShopEntry)
    {
        // The entry is detached from the grid before Eliminate, so a later Reposition no longer
        // includes it.
        flagShopEntry.transform.parent = null;
        flagShopEntry.Eliminate();
    }

    private void RemoveItem(StoreGood storeGood)
    {
        FlagShopEntry first = _flagEntries.Find(e => e.GetStoreGood() == storeGood);
        if (first == null) return;
        _flagEntries.Remove(first);
        EliminateFlagShopEntry(first);
    }

    private void AddItems(IList<StoreGood> storeGoods)
    {
        int count = storeGoods.Count;
        for (int i = 0; i < count; i++)
        {
            StoreGood storeGood = storeGoods[i];
            AddItem(storeGood);
        }
    }

    private void AddItem(StoreGood storeGood)
    {
        // Goods that are not flags are skipped, so _flagEntries holds only flag entries.
        if (storeGood.Item.Type != Item.TypeE.Flag) return;
        AddOneItem(storeGood);
    }

    private void AddOneItem(StoreGood storeGood)
    {
        GameObject gameObject = (GameObject)Instantiate(FlagShopEntryPrefab);
        FlagShopEntry item = gameObject.GetComponent<FlagShopEntry>();
        item.transform.parent = Grid.transform;
        item.transform.localScale = Vector3.one;
        // A gold good yields a name such as the letter for Gold followed by "good_" and an
        // eight-digit key.
        item.name = D.Fmt("{0}good_{1:D8}",GetSortPrefix(GetSection(storeGood)), SortForShop(storeGood));

        _flagEntries.Add(item);
        item.SetStoreGood(storeGood);
    }

    private static string GetSortPrefix(ShopController.Section section)
    {
        return char.ConvertFromUtf32(A + (int) section);
    }

    private static ShopController.Section GetSection(StoreGood storeGood)
    {
        Tuple<Item, int> diamond =
            storeGood.Price.FirstOrDefault(item => item.Item1.Type == Item.TypeE.Diamond);
        // Any diamond price places the good in Diamonds; otherwise it goes in Gold.
        return diamond == null ? ShopController.Section.Gold : ShopController.Section.Diamonds;
    }

    private int SortForShop(StoreGood storeGood)
    {
        Tuple<Item, int> price1 = storeGood.Price.FirstOrDefault(item => item.Item1.Type == Item.TypeE.Gold);
        Tuple<Item, int> price2 = storeGood.Price.FirstOrDefault(item => item.Item1.Type == Item.TypeE.Diamond);
        int priceOne = price1 == null ? 0 : price1.Item2;
        int priceTwo = price2 == null ? 0 : price2.Item2;
        // The key falls as SortOrder rises and rises with the higher of the two prices. For
        // SortOrder 5 and a top price of 300, 100000 - 300 = 99700, and 99999999 - 5 - 99700 =
        // 99900294.
        return 99999999 - storeGood.SortOrder - (100000 - Mathf.Max(priceOne, priceTwo));
    }

    private void InitEntries(StoreGood[] storeGoods)
    {
        // A new list replaces all existing entries.
        ClearItems();
        foreach (StoreGood storeGood in storeGoods)
        {
            AddItem(storeGood);
        }
    }
}
