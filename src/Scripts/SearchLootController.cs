/*
 * Shows the item found at a mine point and sends the player on to the inventory or back. Init asks
 * the point for loot, spawns a renderer for the item's model and writes the part-count text.
 * ClickHandler closes the screen, destroys the renderer and drops the last entry from the game's
 * mine list. Update scrolls the background texture continuously.
 */
using System;
using Assets.Plugins.GameModel;
using Assets.Plugins.Evolution.GUI.Inventory;
using static Assets.Plugins.GameModel.ModelWarehouse;
using UnityEngine;
using Yarx;

internal class SearchLootController : MonoBehaviour
{
    private ModelGame _game;
    private Mine _point;
    private GameObject _lootRenderer;

    private CompositeDisposable _subscriptions;

    public float ScrollSpeed = -1f;
    public UITexture BackTexture;

    /// <summary>
    /// Static, so the last found item is shared by every instance. The inventory button passes it
    /// on to InventoryController.
    /// </summary>
    private static UniqueItem _foundedItem;

    private void Update()
    {
        var dt = Time.deltaTime;

        var rect = BackTexture.uvRect;
        // Shifts the texture's u offset by ScrollSpeed per second; the default of -1 moves one
        // full texture width per second.
        rect.x += ScrollSpeed * dt;
        BackTexture.uvRect = rect;
    }

    private void Start()
    {
        _game = ModelGame.I;
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIBeforeSwitch>(OnGUIBeforeSwitch));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));
    }

    private void OnDisable()
    {
        DestroyLootRenderer();
    }

    private void OnGUIAfterSwitch(GUIAfterSwitch msg)
    {

    }

    private void OnGUIBeforeSwitch(GUIBeforeSwitch msg)
    {

    }

    private void OnGUISwitch(GUISwitch msg)
    {

    }

    internal void Init(Mine point)
    {
        if (point == null)
            return;

        _point = point;
        // If GiveLoot returns null, nothing changes: the old renderer, the found item and the text
        // stay as they were.
        var res = _point.GiveLoot();
        if (res == null)
            return;

        _foundedItem = res;

        // Any existing renderer is destroyed first, so repeated Init calls leave a single model in
        // the scene.
        DestroyLootRenderer();
        _lootRenderer = Utils.MakeGameObj(Utils.LoadResource("GUI/Search/loot_renderer") as GameObject);
        if (_lootRenderer == null)
            throw new NullReferenceException("_lootRenderer");

        _lootRenderer.name = "_loot_renderer";

        var i = res.Item;

        _lootRenderer.GetComponent<SearchLootModelController>().Init(i);

        var textObj = Utils.FindChildByName(transform, "searched_item_text").GetComponent<UILabel>();
        textObj.text = Utils.F("{2}  ( {0}/{1} )",
            _game.Warehouse.GetItemPartsCount(i),
            i.Parts,
            _game.ServerData.GetPhrase("MineItemFinded"));
    }

    private void ClickHandler(GameObject go)
    {
        // The inventory branch acts only while a point is set. It opens the profile screen and
        // then posts the found item to the inventory view.
        if (go.name == "button_inventory" && _point != null)
        {
            _point = null;
            DestroyLootRenderer();

            GUIController.I.Push(GUIType.Profile, false);
            InventoryController.ShowItemChan.OnNext(new ShowItemMessage(_foundedItem));
            _game.Mines.RemoveAt(_game.Mines.Count - 1);

        }
        // The continue branch does not check _point. It goes back one GUI screen and removes the
        // last mine entry.
        if (go.name == "button_continue")
        {
            _point = null;
            DestroyLootRenderer();

            GUIController.I.Back(false);
            _game.Mines.RemoveAt(_game.Mines.Count - 1);
        }
    }

    private void DestroyLootRenderer()
    {
        if (_lootRenderer != null)
        {
            Destroy(_lootRenderer);
            _lootRenderer = null;
        }
    }

    /// <summary>
    /// Subscriptions are made in Start and released only here; OnDisable just removes the loot
    /// model.
    /// </summary>
    private void OnDestroy()
    {
        Utils.DisposeAndSetNull(ref  _subscriptions);
        DestroyLootRenderer();
    }
}
