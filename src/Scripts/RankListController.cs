/*
 * Builds a scrolling list of player ranks and refreshes it whenever the GUI switches to the rank
 * list. Start sizes the clipping panel and background to the screen, minus a 75-unit strip. It
 * then creates one RankItemController per entry in PlayerRanks and lays them out in the grid. A
 * GUISwitch subscription lives while the component is enabled and triggers the refresh.
 */
using UnityEngine;
using System.Collections.Generic;
using Yarx;

public class RankListController : MonoBehaviour
{
    /// <summary>
    /// Holds the GUISwitch subscription; created in OnEnable and disposed in OnDisable.
    /// </summary>
    CompositeDisposable _subscritpions;

    public UIDraggablePanel Panel;
	public UISlicedSprite ScrollBg;
    public GameObject ItemPrefab;
    public UIGrid Grid;

    /// <summary>
    /// Filled once in Start. Later switches only update these items and never add or remove
    /// entries.
    /// </summary>
    readonly List<RankItemController> _items = new List<RankItemController>();

    void Start()
    {
        var w = UICamera.ScreenWidth2D;
        var h = UICamera.ScreenHeight2D - 75;
        // Clip range is centre x, centre y, width, height. For a 640-high screen, h is 565 and the
        // centre y is -640 + 282.5 = -357.5.
        Panel.panel.clipRange = new Vector4(0, -UICamera.ScreenHeight2D + h / 2f, w, h);
        var scale = ScrollBg.transform.localScale;
        // The background's y scale is set to the visible height so it covers exactly the clipped
        // area.
        scale.y = h;
        ScrollBg.transform.localScale = scale;

        foreach (var r in ModelGame.I.ServerData.PlayerRanks)
        {
            var go = Utils.MakeGameObj(ItemPrefab);
            go.transform.parent = Grid.transform;
            go.transform.localPosition = new Vector3();
            go.transform.localScale = Vector3.one;
            var item = go.GetComponent<RankItemController>();
            item.Init(r.Value);
            _items.Add(item);
        }
        Grid.Reposition();
    }

    void OnEnable()
    {
        _subscritpions = new CompositeDisposable();
        _subscritpions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
    }

    void OnDisable()
    {
        _subscritpions.Dispose();
    }

    void OnGUISwitch(GUISwitch obj)
    {
        // Only switches into the rank list refresh the items. Repositioning follows because
        // updated items may change the grid layout.
        if (obj.Next == GUIType.RankList)
        {
            for (var i = 0; i < _items.Count; i++)
                _items[i].UpdateCurrent();
            Grid.Reposition();
        }
    }
}
