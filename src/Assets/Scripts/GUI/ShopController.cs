/*
 * Runs the scrolling shop screen, built from a live list of store goods. A static stack of Context
 * records says how the screen is shown: plain shop, trader shop or instance shop, plus an optional
 * item or section to jump to. The static Show overloads push a context and Hide pops one. The
 * observer from MakeObserver turns list changes into ShopEntry objects kept in _regular. Init then
 * sets which entries are visible, lays them out, sorts them by x and scrolls. Each entry's name
 * starts with a letter taken from its section, and the filter buttons and section lookup both read
 * that letter.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Evolution.Util;
using Evolution;
using Evolution.GameModel;
using Evolution.Util;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace Assets.Scripts.GUI
{
  public class ShopController : MonoBehaviour
  {
    /// <summary>
    /// Display settings for one shop opening; the top of _contextStack is the one that is shown.
    /// </summary>
    public class Context
    {
      /// <summary>
      /// End means no section was asked for, so Init does not scroll to a section.
      /// </summary>
      public Section SectionToShow = Section.End;

      public Item ItemToShow;

      public ModelTrader Trader;

      public bool InstanceMode;

      /// <summary>
      /// Scroll position saved by HideUI; when set, Init restores it ahead of ItemToShow and
      /// SectionToShow.
      /// </summary>
      public Vector3? lastPos;

      /// <summary>
      /// True when Show reused an already active shop in place, so Hide re-shows the previous
      /// context instead of calling GUIController.Back.
      /// </summary>
      public bool uiVisible;
    }

    private const int Z = 122;

    private const int A = 97;

    public enum Section
    {
      ShopFilterRecommended,
      ShopFilterDisposable,
      ShopFilterResource,
      ShopFilterPremium,
      ShopFilterPurchase,
      ShopFilterSale,
      ShopFilterHack,
      ShopFilterCombat,
      ShopFilterNoncombat,
      ShopFilterSpecial,
      End,
      Gold,
      Diamonds
    }

    /// <summary>
    /// Shared by every instance and kept across enable and disable, so a closed shop can reopen
    /// with the earlier settings.
    /// </summary>
    private static List<Context> _contextStack = new List<Context>();

    /// <summary>
    /// Active instance, set in OnEnable and cleared in OnDisable; Show and Hide reach the visible
    /// shop through it.
    /// </summary>
    private static ShopController I = null;

    public ShopFilterButton[] FilterButtons;

    public UIDraggablePanel DraggablePanel;

    public UIGrid Grid;

    public GameObject ShopEntryPrefab;

    private Yarx.CompositeDisposable _subscriptions;

    /// <summary>
    /// After RefreshItems this list is ordered by local x, which MoveTo, GoToSection and LateUpdate
    /// rely on when they search by position.
    /// </summary>
    private readonly List<ShopEntry> _regular = new List<ShopEntry>();

    private bool _isStarted;

    /// <summary>
    /// Despite the name, it is set to true once the one-time panel and subscription setup has run.
    /// </summary>
    private bool _isFirstTime;

    private float _lastPanelPosition;

    /// <summary>
    /// Counts LateUpdate frames in which the panel moved; the selected filter is updated only on
    /// every tenth such frame.
    /// </summary>
    private int _skip;

    private Context _context;

    /// <summary>
    /// Selects only the clicked button, then scrolls to its section; clicking a button that is
    /// already selected does nothing.
    /// </summary>
    private void ClickHandler(GameObject button)
    {
      string clickedButtonName = button.name;
      ShopFilterButton clickedButton = Array.Find(FilterButtons, (ShopFilterButton filterButton) => filterButton.name == clickedButtonName);
      if (clickedButton != null && !clickedButton.IsSelected)
      {
        ShopFilterButton[] filterButtons = FilterButtons;
        for (int i = 0; i < filterButtons.Length; i++)
        {
          ShopFilterButton filterButton2 = filterButtons[i];
          filterButton2.IsSelected = filterButton2 == clickedButton;
        }
        SelectFilter(clickedButton);
      }
    }

    private void SelectFilter(ShopFilterButton filter)
    {
      Section section = filter.ShopSection;
      GoToSection(section, false);
    }

    /// <summary>
    /// Clamps pos to [min(-(lastX + bgWidth - clipWidth), 0), 0] so the last active entry can't
    /// scroll past the right edge. For example, lastX 2000, bg width 200 and clip width 1280 give a
    /// range of [-920, 0]. With no active entry the range is [0, 0].
    /// </summary>
    private void MoveTo(float pos, bool instant)
    {
      // FindLast gets the rightmost entry only because _regular is sorted by x.
      ShopEntry shopEntry = _regular.FindLast((ShopEntry a) => a.gameObject.activeSelf);
      float num = 0f;
      float xClamp;
      float xClamp2;
      if ((UnityEngine.Object)shopEntry != (UnityEngine.Object)null)
      {
        Vector3 localPosition = shopEntry.transform.localPosition;
        xClamp2 = Mathf.Min(0f - (localPosition.x + shopEntry.ItemBg.transform.localScale.x - DraggablePanel.panel.clipRange.z), num);
      }
      else
      {
        xClamp2 = 0f;
      }
      xClamp = xClamp2;
      Vector3 targetPosition = new Vector3(Mathf.Clamp(pos, xClamp, num), 0f, 0f);
      SpringPanel.Begin(DraggablePanel.gameObject, targetPosition, 13f, false, 0.1f, instant);
    }

    /// <summary>
    /// Finds the first active entry whose name starts with the section's letter and scrolls so that
    /// entry sits at the left edge. The Recommended section never scrolls.
    /// </summary>
    private void GoToSection(Section section, bool instant)
    {
      ShopEntry shopEntry;
      if (section != Section.ShopFilterRecommended)
      {
        string prefix = GetSortPrefix(section);
        shopEntry = _regular.Find((ShopEntry se) => se.gameObject.activeSelf && se.name[0] == prefix[0]);
        if ((UnityEngine.Object)shopEntry != (UnityEngine.Object)null)
        {
          MoveTo(-shopEntry.transform.localPosition.x.RoundToInt(), instant);
        }
        else
        {
          Utils.LogWarning("first == null");
        }
      }
    }

    private void GoToItem(Item item, bool instant)
    {
      Debug.Log(StringUtils.FmtEx("Find Item id:{0} {1}", item.Id, item.Title));
      // Matches by item id among active entries only, so a hidden entry for the item counts as not
      // found.
      ShopEntry shopEntry = _regular.Find((ShopEntry se) => se.gameObject.activeSelf && se.GetItemId() == item.Id);
      if ((UnityEngine.Object)shopEntry == (UnityEngine.Object)null)
      {
        Debug.LogError("[FUCKUP] -- cannot find entry for item" + item);
      }
      else
      {
        MoveTo(-shopEntry.transform.localPosition.x.RoundToInt(), instant);
        // Splash runs only after the scroll has started, on the entry that was found.
        shopEntry.Splash();
      }
    }

    private void SortRegular()
    {
      _regular.Sort((ShopEntry left, ShopEntry right) => left.transform.localPosition.x.CompareTo(right.transform.localPosition.x));
    }

    private void OnEnable()
    {
      I = this;
      ShowUI();
    }

    private void OnDisable()
    {
      HideUI();
      I = null;
    }

    private void OnDestroy()
    {
      Utils.DisposeAndSetNull(ref _subscriptions);
    }

    /// <summary>
    /// Takes the top context, or a fresh default one if the stack is empty, then rebuilds the view.
    /// </summary>
    private void ShowUI()
    {
      if (_contextStack.Count > 0)
      {
        _context = _contextStack[_contextStack.Count - 1];
      }
      else
      {
        _context = new Context();
      }
      Init();
    }

    /// <summary>
    /// Saves the scroll position into the current context, so coming back to it with ShowUI
    /// restores where the user was.
    /// </summary>
    private void HideUI()
    {
      if ((UnityEngine.Object)DraggablePanel != (UnityEngine.Object)null && (UnityEngine.Object)DraggablePanel.transform != (UnityEngine.Object)null)
      {
        _context.lastPos = DraggablePanel.transform.localPosition;
      }
    }

    /// <summary>
    /// Does nothing until the first LateUpdate sets _isStarted, because OnEnable runs before that.
    /// The panel clip and the shop subscription are set up only once. Every later call re-applies
    /// the filters and visibility and then scrolls.
    /// </summary>
    private void Init()
    {
      if (!_isStarted)
      {
        return;
      }
      if (!_isFirstTime)
      {
        _isFirstTime = true;
        int screenWidth2D = UICamera.ScreenWidth2D;
        int screenHeight2D = UICamera.ScreenHeight2D;
        float num = UICamera.HalfScreenWidth2D;
        float halfScreenWidth2D = UICamera.HalfScreenHeight2D;
        // The clip rectangle is centred at half the screen width and is as large as the screen.
        DraggablePanel.panel.clipRange = new Vector4(num, 0f - halfScreenWidth2D, screenWidth2D, screenHeight2D);
        _subscriptions = new Yarx.CompositeDisposable();
        // The observer reads _context when each change arrives, so goods added later are filtered
        // for the context that is current then.
        _subscriptions.Add(ModelGame.I.Shop.Shop.Subscribe(MakeObserver(_regular)));
      }
      SetupSelectors();
      RefreshItems();
      Item itemToShow = _context.ItemToShow;
      Section sectionToShow = _context.SectionToShow;
      // The order of precedence is saved position, then item, then section.
      if (_context.lastPos.HasValue)
      {
        MoveTo(_context.lastPos.Value.x, true);
      }
      else if (itemToShow != null)
      {
        GoToItem(itemToShow, false);
      }
      else if (sectionToShow != Section.End)
      {
        GoToSection(sectionToShow, false);
      }
    }

    private void LateUpdate()
    {
      if (!_isStarted)
      {
        _isStarted = true;
        Init();
      }
      // The ++_skip runs only while the panel's x differs from the last sample. It resets after
      // ten such frames, so highlighting lags a little behind dragging.
      if (!Mathf.Approximately(_lastPanelPosition, DraggablePanel.transform.localPosition.x) && ++_skip >= 10)
      {
        _skip = 0;
        _lastPanelPosition = DraggablePanel.transform.localPosition.x;
        // Picks the first active entry whose x, less one cell width, lies right of the visible
        // left edge. For example, with the panel at -500 and cells 200 wide, an entry at x=800
        // qualifies and one at x=600 does not.
        ShopEntry shopEntry = _regular.Find((ShopEntry se) => se.gameObject.activeSelf && 0f - _lastPanelPosition < se.transform.localPosition.x - (float)Grid.cellWidth);
        if ((UnityEngine.Object)shopEntry == (UnityEngine.Object)null)
        {
          // Falls back to the first active entry; if none is active, GetSectionFromName gets null.
          shopEntry = _regular.Find((ShopEntry se) => se.gameObject.activeSelf);
        }
        Section sectionFromName = GetSectionFromName(shopEntry);
        ShowSectionSelected(sectionFromName);
      }
    }

    private void ShowSectionSelected(Section section)
    {
      // Relabels the buttons only when the section differs from the selected button's section, so
      // repeated calls while scrolling inside one section change nothing.
      ShopFilterButton shopFilterButton = Array.Find(FilterButtons, (ShopFilterButton button) => button.IsSelected);
      if (!(shopFilterButton.ShopSection == section))
      {
        ShopFilterButton[] filterButtons = FilterButtons;
        for (int i = 0; i < filterButtons.Length; i++)
        {
          ShopFilterButton shopFilterButton2 = filterButtons[i];
          shopFilterButton2.IsSelected = shopFilterButton2.ShopSection == section;
        }
      }
    }

    /// <summary>
    /// Add and Remove read only the first element of the array; NewList rebuilds everything from
    /// scratch.
    /// </summary>
    private Action<ReactiveListCommand, StoreGood[]> MakeObserver(List<ShopEntry> entries)
    {
      return delegate (ReactiveListCommand reactiveListCommand, StoreGood[] storeGoods)
      {
        switch (reactiveListCommand)
        {
          case ReactiveListCommand.NewList:
            InitEntries(entries, storeGoods);
            break;
          case ReactiveListCommand.Add:
            AddOneItem(entries, storeGoods[0]);
            break;
          case ReactiveListCommand.AddRange:
            AddItems(entries, storeGoods);
            break;
          case ReactiveListCommand.Remove:
            RemoveItem(entries, storeGoods[0]);
            break;
          case ReactiveListCommand.Clear:
            ClearItems(entries);
            break;
          default:
            throw new ArgumentOutOfRangeException("reactiveListCommand");
        }
      };
    }

    private void ClearItems(List<ShopEntry> entries)
    {
      foreach (ShopEntry entry in entries)
      {
        EliminateShopEntry(entry);
      }
      entries.Clear();
    }

    /// <summary>
    /// Detaches the entry from the grid first, so a Reposition in the same frame does not lay it
    /// out.
    /// </summary>
    private void EliminateShopEntry(ShopEntry shopEntry)
    {
      shopEntry.transform.parent = null;
      shopEntry.Eliminate();
    }

    private void RemoveItem(List<ShopEntry> entries, StoreGood storeGood)
    {
      // Matches on the entry's primary StoreGood, so a good merged into another entry through
      // InitAdd is not found here.
      ShopEntry shopEntry = entries.Find((ShopEntry e) => e.StoreGood == storeGood);
      if ((UnityEngine.Object)shopEntry == (UnityEngine.Object)null)
      {
        return;
      }
      entries.Remove(shopEntry);
      EliminateShopEntry(shopEntry);
    }

    private void AddItems(List<ShopEntry> entries, StoreGood[] storeGoods)
    {
      foreach (StoreGood storeGood in storeGoods)
      {
        AddOneItem(entries, storeGood);
      }
    }

    private void AddOneItem(List<ShopEntry> entries, StoreGood storeGood)
    {
      bool flag = true;
      // Equipment and Flag items are never listed. Trader goods are accepted only while a trader
      // is set, and instance goods only in instance mode, because flag is true.
      if (storeGood.Item.Type == Item.TypeE.Equipment || storeGood.Item.Type == Item.TypeE.Flag || (storeGood.TraderGood != (_context.Trader != null) || storeGood.InstGood != (_context.InstanceMode == flag)))
      {
        return;
      }
      Section section = GetSection(storeGood);
      // In instance mode a good tied to an incomplete technology is merged into an existing entry
      // from the same tech family instead of getting its own entry.
      if (_context.InstanceMode)
      {
        List<Evolution.GameModel.Technologies.ConditionItem> itemConditionList = ModelGame.I.TechTree.GetItemConditionList(storeGood.Item, Evolution.GameModel.Technologies.SelectionType.OnlyIncompleted, false);
        Evolution.GameModel.Technologies.ConditionItem conditionItem = (itemConditionList.Count <= 0) ? null : itemConditionList[0];
        if (conditionItem != null)
        {
          if (conditionItem.Owner.Completed)
          {
            return;
          }
          foreach (ShopEntry item in entries)
          {
            // Stops if an entry already holds this good, but only for entries checked before a
            // family match is found.
            if (item.StoreGoods.Contains(storeGood))
            {
              return;
            }
            itemConditionList = ModelGame.I.TechTree.GetItemConditionList(item.StoreGood.Item, Evolution.GameModel.Technologies.SelectionType.All, false);
            Evolution.GameModel.Technologies.ConditionItem conditionItem2 = (itemConditionList.Count <= 0) ? null : itemConditionList[0];
            if (conditionItem2 != null && ModelGame.I.TechTree.AreTechsFamily(conditionItem.Owner, conditionItem2.Owner) != 0)
            {
              item.InitAdd(this, storeGood, section);
              return;
            }
          }
        }
      }
      ShopEntry shopEntry = Utils.MakeGameObj(ShopEntryPrefab, Grid.transform).GetComponent<ShopEntry>();
      // The name is the section letter, then 'good_', then an eight-digit key. For example, a
      // resource good with SortOrder 5 becomes "cgood_99999994".
      shopEntry.name = D.Fmt("{0}good_{1:D8}", GetSortPrefix(section), SortForShop(storeGood));
      entries.Add(shopEntry);
      shopEntry.Init(this, storeGood, section);
    }

    /// <summary>
    /// Visibility rules: a trader good shows only if the current trader offers that id. An instance
    /// good shows only in instance mode and only when the bag does not already hold the item. Any
    /// other good shows only in the plain shop.
    /// </summary>
    private void RefreshItem(ShopEntry entry)
    {
      bool flag = _context.InstanceMode;
      if (entry.StoreGood.TraderGood)
      {
        bool active = _context.Trader.HasShopGoodWithId(entry.StoreGood.Id);
        entry.gameObject.SetActive(active);
      }
      else if (entry.StoreGood.InstGood)
      {
        entry.gameObject.SetActive(flag && !ModelGame.I.Warehouse.BagContainsItem(entry.StoreGood.Item));
      }
      else
      {
        entry.gameObject.SetActive(_context.Trader == null && !flag);
      }
      if (entry.gameObject.activeSelf)
      {
        entry.Refresh((_context.Trader == null) ? 0 : _context.Trader.ReputationDiscount);
      }
      else
      {
        // Hidden entries are moved to the origin so their old position can't affect sorting or
        // searches by x.
        entry.transform.localPosition = Vector3.zero;
      }
    }

    /// <summary>
    /// The order matters: visibility is set first, then the grid lays out the active entries, and
    /// only then is the list sorted by the new x values.
    /// </summary>
    private void RefreshItems()
    {
      foreach (ShopEntry regular in _regular)
      {
        RefreshItem(regular);
      }
      Grid.Reposition();
      SortRegular();
      DraggablePanel.ResetPosition();
    }

    /// <summary>
    /// Maps a section's index to a lowercase letter, so ShopFilterResource (2) gives "c".
    /// </summary>
    private string GetSortPrefix(Section section)
    {
      return char.ConvertFromUtf32(A + (int)section);
    }

    /// <summary>
    /// Reverses GetSortPrefix by reading the first character of the name. 'z' maps to Recommended,
    /// and a null entry maps to the last filter button's section.
    /// </summary>
    private Section GetSectionFromName(ShopEntry se)
    {
      if ((UnityEngine.Object)se == (UnityEngine.Object)null)
      {
        return FilterButtons[FilterButtons.Length - 1].ShopSection;
      }
      int num = char.ConvertToUtf32(se.name, 0);
      if (num == Z)
      {
        return Section.ShopFilterRecommended;
      }
      return (Section)(num - A);
    }

    private Section GetSection(StoreGood storeGood)
    {
      if (storeGood.TraderGood)
      {
        switch (storeGood.TraderPurpose)
        {
          case StoreGood.TraderPurposeE.Hack:
            return Section.ShopFilterHack;
          case StoreGood.TraderPurposeE.Sale:
            return Section.ShopFilterSale;
          default:
            return Section.ShopFilterPurchase;
        }
      }
      if (storeGood.InstGood)
      {
        switch (storeGood.InstSection)
        {
          case StoreGood.InstSectionE.Combat:
            return Section.ShopFilterCombat;
          case StoreGood.InstSectionE.Noncombat:
            return Section.ShopFilterNoncombat;
          case StoreGood.InstSectionE.Special:
            return Section.ShopFilterSpecial;
        }
      }
      Item itemOrFirstInSet = storeGood.Item.GetItemOrFirstInSet();
      switch (itemOrFirstInSet.Type)
      {
        case Item.TypeE.Grenade:
        case Item.TypeE.HealPotion:
        case Item.TypeE.Ammo:
        case Item.TypeE.AmmoShotgun:
        case Item.TypeE.AmmoMachinegun:
        case Item.TypeE.AmmoHeavygun:
        case Item.TypeE.Stimulator:
          return Section.ShopFilterDisposable;
        case Item.TypeE.Mineral:
        case Item.TypeE.Energy:
        case Item.TypeE.Metal:
        case Item.TypeE.Steklovit:
        case Item.TypeE.SteklovitCore:
        case Item.TypeE.Magmatit:
        case Item.TypeE.MagmatitDust:
        case Item.TypeE.Steel:
        case Item.TypeE.Medal:
        case Item.TypeE.Disc:
        case Item.TypeE.Gearwheel:
        case Item.TypeE.Valour:
        case Item.TypeE.TacticalPoints:
          return Section.ShopFilterResource;
        default:
          return Section.ShopFilterPremium;
      }
    }

    /// <summary>
    /// Higher SortOrder gives a smaller key. For example, SortOrder 5 gives 99999994 and SortOrder
    /// 10 gives 99999989.
    /// </summary>
    private int SortForShop(StoreGood storeGood)
    {
      return 99999999 - storeGood.SortOrder;
    }

    private void InitEntries(List<ShopEntry> entries, StoreGood[] storeGoods)
    {
      ClearItems(entries);
      AddItems(entries, storeGoods);
    }

    /// <summary>
    /// Button i takes entry i of the set for the current mode, so no set may have fewer entries
    /// than there are buttons. An End entry hides its button. The first button always starts out
    /// selected.
    /// </summary>
    private void SetupSelectors()
    {
      Section[] array = new Section[3]
      {
                Section.ShopFilterDisposable,
                Section.ShopFilterResource,
                Section.End
      };
      Section[] array2 = new Section[3]
      {
                Section.ShopFilterPurchase,
                Section.ShopFilterSale,
                Section.ShopFilterHack
      };
      Section[] array3 = new Section[3]
      {
                Section.ShopFilterCombat,
                Section.ShopFilterNoncombat,
                Section.ShopFilterSpecial
      };
      for (int i = 0; i < FilterButtons.Length; i++)
      {
        ShopFilterButton shopFilterButton = FilterButtons[i];
        shopFilterButton.IsSelected = false;
        Section[] array4 = null;
        if (_context.Trader != null)
        {
          array4 = array2;
        }
        else if (_context.InstanceMode)
        {
          array4 = array3;
        }
        else
        {
          array4 = array;
        }
        shopFilterButton.gameObject.SetActive(array4[i] != Section.End);
        shopFilterButton.ShopSection = array4[i];
        shopFilterButton.Label.text = ModelGame.I.ServerData.GetPhrase(array4[i].ToString());
      }
      FilterButtons[0].IsSelected = true;
    }

    public Context GetContext()
    {
      return _context;
    }

    public static void Show(Item item, Section section, ModelTrader trader, bool instanceMode, bool switchUI)
    {
      // Parsed as (I._context.Trader == null) == (trader == null). The shop is reused in place
      // only when it is active and the request is for the same trader or non-trader mode.
      bool flag = (UnityEngine.Object)I != (UnityEngine.Object)null && I._context.Trader == null == (trader == null);
      if (flag)
      {
        // Hiding before the push stores the scroll position into the outgoing context, so Hide can
        // later return to it.
        I.HideUI();
      }
      Context item2 = new Context
      {
        ItemToShow = item,
        SectionToShow = section,
        Trader = trader,
        lastPos = null,
        uiVisible = flag,
        InstanceMode = instanceMode
      };
      _contextStack.Add(item2);
      if (flag)
      {
        I.ShowUI();
      }
      GUIType uIType = GUIType.None;
      if (trader != null)
      {
        uIType = GUIType.ShopTrader;
      }
      else if (instanceMode)
      {
        uIType = GUIType.ShopInstance;
        // CheckInstanceShop runs only when an instance shop is requested without a trader.
        ModelGame.I.Dialogs.CheckInstanceShop();
      }
      else
      {
        uIType = GUIType.Shop;
      }
      // Switch replaces the current screen, while Push stacks on top of it.
      if (switchUI)
      {
        GUIController.I.Switch(uIType, false);
      }
      else
      {
        GUIController.I.Push(uIType, false);
      }
    }

    public static void Show(Item itemToShow, bool switchUI = false)
    {
      Show(itemToShow, Section.End, null, false, switchUI);
    }

    public static void Show(Section section, bool switchUI = false)
    {
      Show(null, section, null, false, switchUI);
    }

    public static void Show(ModelTrader trader, bool switchUI = false)
    {
      Show(null, Section.End, trader, false, switchUI);
    }

    public static void ShowInstance(bool switchUI = false)
    {
      Show(null, Section.End, null, true, switchUI);
    }

    public static void Show(bool switchUI = false)
    {
      Show(null, Section.End, null, false, switchUI);
    }

    /// <summary>
    /// Pops the top context. If that opening reused the shop in place, HideUI saves its position,
    /// and ShowUI then shows the new top, or a default context if the stack is empty. Otherwise the
    /// GUI goes back one screen.
    /// </summary>
    public static void Hide()
    {
      bool flag = false;
      if (_contextStack.Count > 0)
      {
        flag = _contextStack[_contextStack.Count - 1].uiVisible;
        _contextStack.RemoveAt(_contextStack.Count - 1);
      }
      if (flag)
      {
        I.HideUI();
        I.ShowUI();
      }
      else
      {
        GUIController.I.Back(false);
      }
    }
  }
}
