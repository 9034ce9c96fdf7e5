/*
 * Lists the items that can be found at a mine point, with the player's collected part count for
 * each. Init sets the caption and passes the point's DropItems to ShowLoot. ShowLoot clears
 * earlier entries from the grid and instantiates one loot prefab per bonus element. It then
 * repositions the grid a frame later.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Evolution.GUI.Inventory;
using Assets.Plugins.GameModel;
using UnityEngine;
using Yarx;

internal class SearchIntoController : MonoBehaviour
{
    /// <summary>
    /// Name given to every spawned loot entry; ShowLoot uses it to recognise its own earlier
    /// entries under the grid and destroy them.
    /// </summary>
    private const string _pricePrefix = "loot_items_";

    private GameObject _prefabLoot;

    private ModelGame _game;
    private CompositeDisposable _subscriptions;

    private void OnEnable()
    {
        _game = ModelGame.I;
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
    }

    public void OnDisable()
    {
        _subscriptions.Dispose();
    }
    private void OnGUISwitch(GUISwitch msg)
    {

    }

    private void Init(Mine point)
    {
        if (point == null)
            return;

        var canFind = _game.ServerData.GetPhrase("SearchCanFind");

        var items = Utils.FindChildByName(transform, "items_text").GetComponent<UILabel>();
        items.text = canFind;

        ShowLoot(point.DropItems);

    }

    private void ShowLoot(List<ServerData.BonusElement> bonus)
    {
        // The loot prefab is loaded on first use and reused on later calls.
        if (_prefabLoot == null)
            _prefabLoot = Utils.LoadResource("GUI/Search/loot_item") as GameObject;

        var root = Utils.FindChildByName(transform, "items_root", true);
        var grid = Utils.FindChildByName(root, "grid", true);
        var text = _game.ServerData.GetPhrase("HasParts");

        // Only children named with the loot prefix are destroyed, so any other objects under the
        // grid remain.
        foreach (Transform tran in grid)
        {
            if (tran.name == _pricePrefix)
            {
                Destroy(tran.gameObject);
            }
        }

        for (var i = 0; i < bonus.Count; i++)
        {
            var b = bonus[i];

            var instance = Utils.MakeGameObj(_prefabLoot);
            instance.name = _pricePrefix;
            instance.transform.parent = grid;
            instance.transform.localScale = Vector3.one;

            var ok = Utils.FindChildByName(instance.transform, "OkTexture", true).GetComponent<UITexture>();
            var image = Utils.FindChildByName(instance.transform, "image", true).GetComponent<UISprite>();
            Utils.SetSprite(image, b.Item.Picture.GetIconNameFromGarbage(), true);

            var lbl = Utils.FindChildByName(instance.transform, "text", true).GetComponent<UILabel>();
            
            // When the owned part count differs from the item's required Parts, the entry shows a
            // label such as "<phrase> 2/5". Otherwise it hides the label and shows the OK texture.
            if(_game.Warehouse.GetItemPartsCount(b.Item) != b.Item.Parts)
            {
                lbl.enabled = true;
                ok.enabled = false;
                lbl.text = Utils.F("{2} {0}/{1}", _game.Warehouse.GetItemPartsCount(b.Item), b.Item.Parts, text);
            }
            else
            {
                lbl.enabled = false;
                ok.enabled = true;
            }
        }

        // Destroy takes effect only at the end of the frame, so repositioning one frame later
        // keeps removed entries out of the layout.
        StartCoroutine(Utils.DoFramesLater(this, 1, () =>
        {
            grid.GetComponent<UIGrid>().Reposition();
        }));
    }
}
