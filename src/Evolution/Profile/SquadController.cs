/*
 * Keeps a scrollable, selectable grid with one item per allied unit that is not the player, and
 * registers itself as the scene-wide instance `I`. Start subscribes to ally-list changes and
 * item-click commands, then fills the grid from the current allies. Later ally changes add single
 * items. Clicks, whether direct or sent as commands, scroll the vertical panel to the item and
 * select it. After each build, grid children are sorted by proto level and renamed Item0, Item1
 * and so on before the grid is repositioned. OnDestroy disposes the subscriptions and clears `I`.
 */
using Evolution;
using Evolution.GameModel;
using Evolution.Protocols;
using ServerData;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarx;
using Yarx.Collections;

public class SquadController : MonoBehaviour
{
    private CompositeDisposable _subscriptions;

    public static SquadController I { get; private set; }

    public GameObject ItemPrefab;
    public UIGrid Grid;

    public UIDraggablePanel HorizontalScrollPanel;
    public UIDraggablePanel VerticalScrollPanel;

    public List<SquadItemController> _items = new List<SquadItemController>();

    /// <summary>
    /// When set, this unit takes priority over the default selection, both in Initialize and in
    /// ScrollToInSquadUnit.
    /// </summary>
    public static ModelUnit ScrollTarget;

    public void ScrollToInSquadUnit()
    {
        if (ScrollTarget != null)
        {
            OnGUISummarySquadItemClicked(new GUISummarySquadItemClicked(ScrollTarget));
        }
        else
        {
            // Without a scroll target, the first unit in the squad is used instead. If there is
            // none, nothing happens.
            var modelUnit = ModelGame.I.Allies.GetFirstUnitInSquad();
            if (modelUnit != null)
            {
                OnGUISummarySquadItemClicked(new GUISummarySquadItemClicked(modelUnit));
            }
        }
    }

    void Start()
    {
        if (I != null)
        {
            Debug.LogError("FUCKUP!!!!!!!!!!!!!!! SQUADCONTROLLER NOT SINGLETON");
        }

        // The error above only logs, so a later Start still overwrites `I` and the last started
        // instance wins.
        I = this;
        
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<AllyListChangeCommand>(OnAllyListChangeCommand));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISummarySquadItemClicked>(OnGUISummarySquadItemClicked));

        // Runs after `I` is assigned because CreateItem returns early while `I` is null.
        Initialize();
    }

    private void OnDestroy()
    {
        Destroy();
    }

    private void Destroy()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
        // Clearing `I` also turns CreateItem and OnAllyListChangeCommand into no-ops if they are
        // reached afterwards.
        I = null;
    }

    private void OnGUISummarySquadItemClicked(GUISummarySquadItemClicked obj)
    {
        var panelsController = (ProfilePanelsController)FindObjectOfType(typeof(ProfilePanelsController));
        SquadItemController item = _items.FirstOrDefault(i => i.Unit.Id == obj.Unit.Id);
        if (item != null)
        {
            var size = item.GetComponent<BoxCollider>().size;
            float itemHeight = size.y;
            float panelHalfHeight = VerticalScrollPanel.GetComponent<UIPanel>().clipRange.w / 2;
            // Worked example with a clip height of 400 (half 200), item local y of -500 and item
            // height 100: maxY = max(450, 200) = 450, and posY = clamp(550, 200, 450) = 450. The
            // max keeps the clamp range valid for items near the top, e.g. y = -50 gives maxY 200
            // and posY 200.
            float maxY = Mathf.Max(-(item.transform.localPosition.y) - itemHeight / 2, panelHalfHeight);
            float posY = Mathf.Clamp( -item.transform.localPosition.y + itemHeight / 2,panelHalfHeight , maxY);
            SpringPanel.Begin(VerticalScrollPanel.gameObject, Vector3.up * posY, 13);
            item.Select();
        }
        else
        {
            Debug.LogError(obj.Unit.Name + " not found");
        }
    }

    void OnAllyListChangeCommand(AllyListChangeCommand obj)
    {
        if (I == this)
        {
            // Proto is null here, so SortByDamage treats this item as equal to every other item.
            CreateItem(obj.Unit, null);
            if (I != null)
            {
                SortItems();
                Grid.Reposition();
                // Requests a second reposition on the grid's next update in addition to the
                // immediate one.
                Grid.repositionNow = true;

                // Hands both scroll panels to every grid child that has OnSetPanels. Children
                // without that method are ignored.
                Grid.BroadcastMessage("OnSetPanels", Tuple.Create(HorizontalScrollPanel, VerticalScrollPanel), SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    void ClickHandler(GameObject obj)
    {
        var item = obj.GetComponent<SquadItemController>();
        if (item != null && !item.IsSelected)
        {
            item.Select();
            return;
        }
    }

    void Initialize()
    {
        foreach (ModelUnit unit in ModelGame.I.Allies.Units)
        {
            // The player's own unit gets no item.
            if (unit.Role != ModelUnit.RoleE.Player)
            {
                CreateItem(unit, unit.GetPlayer());
            }
        }

        SortItems();
        Grid.Reposition();

        Grid.BroadcastMessage("OnSetPanels", Tuple.Create(HorizontalScrollPanel, VerticalScrollPanel), SendMessageOptions.DontRequireReceiver);
        if (ScrollTarget != null)
        {
            OnGUISummarySquadItemClicked(new GUISummarySquadItemClicked(ScrollTarget));
        }
        else if (_items.Count > 0)
        {
            // With no target, the first created item is selected. This follows Allies.Units order,
            // not the sorted order.
            _items[0].Select();
        }
    }

    void CreateItem(ModelUnit unit, Player proto)
    {
        if (I == null)
            return;
        

        // Units are keyed by Id, so a repeated unit adds no second item.
        foreach(var itemController in _items)
        {
            if (itemController.Unit.Id == unit.Id)
                return;
        }

        GameObject toInst = Utils.MakeGameObj(ItemPrefab, null, string.Empty);

        if (this.transform == null || toInst == null || toInst.transform == null || Grid == null || Grid.transform == null)
            return;
        SquadItemController script = toInst.GetComponent<SquadItemController>();
        ClickReroute click = toInst.GetComponent<ClickReroute>();
        // Points the item's click rerouting at this object, whose ClickHandler selects the clicked
        // item if it is not already selected.
        click.ClickReceiver = new Transform[] { this.transform };
        script.Init(unit, proto);
        toInst.transform.parent = Grid.transform;
        toInst.transform.localPosition = new Vector3(0f, 0f, 0f);
        toInst.transform.localScale = Vector3.one;

        _items.Add(script);

        // While the vertical panel is disabled, new items are created hidden.
        if (!VerticalScrollPanel.enabled)
        {
            GUIController.I.HideRoot(toInst);
        }

    }

    void SortItems()
    {
        if (Grid != null)
        {
            var itemsInGrid = Grid.GetComponentsInChildren<SquadItemController>();
            if (itemsInGrid.Length > 0)
            {
                var itemsList = new List<SquadItemController>(itemsInGrid);
                itemsList.Sort(SortByDamage);
                for (int i = 0; i < itemsList.Count; i++)
                {
                    itemsList[i].gameObject.name = "Item" + i;
                }
            }
        }
    }

    int SortByDamage(SquadItemController x, SquadItemController y)
    {
        if (x == null || y == null)
            return 0;

        if (x.Proto == null || y.Proto == null)
            return 0;

        // Ascending by level: levels 3 and 5 give -2, so the level-3 item is named first.
        return (x.Proto.Level - y.Proto.Level);
    }
}
