/*
 * Shows one flag offer in the shop and switches its buttons between buying and wearing.
 * SetStoreGood fills in the title and icon, then calls SetButtons. SetButtons looks in the
 * warehouse bag for an item with the same id: if there is none, it shows the gold and diamond
 * price buttons; if there is one, it shows a put-on/put-off toggle. Awake subscribes to
 * unique-item events so the buttons refresh when a matching item arrives, and OnDestroy disposes
 * that subscription. OnAddUnique reads the stored good's id, so SetStoreGood must run before such
 * an event arrives.
 */
using System;
using System.Linq;
using Assets.Plugins.Evolution.Util;
using Assets.Plugins.GameModel;
using static Assets.Plugins.GameModel.ModelWarehouse;
using Evolution.Protocols.Game;
using Evolution.Util;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Constants = Assets.Plugins.GameModel.Constants;

public class FlagShopEntry : MonoBehaviour
{
    /// <summary>
    /// Phrase keys resolved through ServerData.GetPhrase for the toggle and the worn label.
    /// </summary>
    private const string PUT_ON = "FlagPutOn";
    private const string PUT_OFF = "FlagPutOff";
    private const string FLAG_ACTIVE = "FlagActive";

    private const string Orange = "button_orange";
    private const string Green = "button_green";
    private const string Gray = "button_gray";
    private const string Notfound = "NotFound";

    private static readonly Color GrayColor = (Color)new Color32(106, 104, 63, 255);
    private static readonly Color OrangeColor = (Color)new Color32(253, 136, 29, 255);
    private static readonly Color GreenColor = (Color)new Color32(172, 210, 43, 255);    
    
    private CompositeDisposable _subscriptions;
    
    public UILabel   Title;
    public UISprite  ItemIco;
    public Transform BuyGold;
    public UILabel   BuyGoldLabel;
    public UISprite  BuyGoldBg;
    public Transform BuyDiamond;
    public UILabel   BuyDiamondLabel;
    public UISprite  BuyDiamondBg;
    public Transform PutOn;
    public UILabel   PutOnLabel;
    public UISprite  PutOnBg;
    public BoxCollider ItemBg;
    public UILabel   Using;
    private StoreGood _storeGood;
    private int      _goldPrice;
    private int      _diamondsPrice;

    private void Awake()
    {
        _subscriptions = new CompositeDisposable();
        // Held in _subscriptions so that OnDestroy can end it and the handler stops running once
        // the entry is gone.
        _subscriptions.Add(CommandsStreams.Main.Subscribe<UniqueItemEvent>(OnAddUnique));
    }

    private void Start()
    {
        Using.text = ModelGame.I.ServerData.GetPhrase(FLAG_ACTIVE);
    }

    private void OnAddUnique(UniqueItemEvent uniqueItemEvent)
    {
        int itemId = uniqueItemEvent.Item.Item.Id;
        // Events for other items are ignored, so only a matching item redraws this entry.
        if(itemId == _storeGood.Item.Id)
        {
            SetButtons();
        }
    }
    
    private void OnDestroy()
    {
        _subscriptions.Dispose();
    }

    public StoreGood GetStoreGood()
    {
        return _storeGood;
    }

    public int GetItemId()
    {
        return _storeGood.Item.Id;
    }

    public void SetStoreGood(StoreGood storeGood)
    {
        _storeGood = storeGood;

        Item item = _storeGood.Item;
        Title.text = item.Title;
        
        string iconNameFromGarbage = item.Picture.GetIconNameFromGarbage(Notfound);
        
        UIAtlas.Sprite sprite = ItemIco.atlas.GetSprite(iconNameFromGarbage);
        ItemIco.spriteName = iconNameFromGarbage;
        // Resizes the icon widget to the native size of the newly chosen sprite.
        ItemIco.MakePixelPerfect();
        SetButtons();
    }

    private UniqueItem GetInBag()
    {
        // A null result means the item is not owned, which IsBought and IsPutOn both rely on.
        return ModelGame.I.Warehouse.Bag.Find(ui => ui.Item.Id == _storeGood.Item.Id);
    }

    private bool IsBought()
    {
        if (_storeGood == null) return false;
        UniqueItem inBag = GetInBag();
        return inBag != null;
    }

    private bool IsPutOn()
    {
        if (_storeGood == null) return false;
        UniqueItem inBag = GetInBag();
        if (inBag == null) return false;
        return inBag.IsPuton;
    }

    internal void SetButtons()
    {
        if (_storeGood == null) return;
        bool putOn = IsPutOn();
        bool bought = IsBought();
        // Buy buttons show only while the item is not owned, and the toggle shows only once it is
        // owned.
        BuyGold.gameObject.ShowWidgetsRecursively(!bought);
        BuyDiamond.gameObject.ShowWidgetsRecursively(!bought);
        PutOn.gameObject.ShowWidgetsRecursively(bought);

        // IsPutOn can only be true for an owned item, so this branch is the not-owned case.
        if (!bought && !putOn)
        {
            // A currency missing from the price list counts as 0. For example, a price of only 50
            // diamonds gives gold 0, so the gold button is hidden and the diamond button moves to
            // the toggle's position.
            Tuple<Item, int> price1 = _storeGood.Price.FirstOrDefault(item => item.Item1.Type == Item.TypeE.Gold);
            Tuple<Item, int> price2 = _storeGood.Price.FirstOrDefault(item => item.Item1.Type == Item.TypeE.Diamond);
            _goldPrice     = price1 == null ? 0 : price1.Item2;
            _diamondsPrice = price2 == null ? 0 : price2.Item2;
            BuyGoldLabel.text    = Constants.GoldSymbol    + _goldPrice;
            BuyDiamondLabel.text = Constants.DiamondSymbol + _diamondsPrice;
            
            // At most one button is hidden; when both prices are 0, only the gold button is
            // hidden.
            if(_goldPrice == 0)
            {
                BuyGold.gameObject.ShowWidgetsRecursively(false);
                BuyDiamond.localPosition = PutOn.localPosition;
            }else if(_diamondsPrice == 0)
            {
                BuyDiamond.gameObject.ShowWidgetsRecursively(false);
                BuyGold.localPosition = PutOn.localPosition;
            }
        }
        else
        {
            // The toggle offers the opposite of the current state: put on in green when not worn,
            // put off in orange when worn.
            PutOnLabel.text = ModelGame.I.ServerData.GetPhrase(!putOn ? PUT_ON : PUT_OFF);
            PutOnLabel.color = !putOn ? GreenColor : OrangeColor;
            PutOnBg.spriteName = !putOn ? Green : Orange;
        }
            
        // The worn marker is visible only while the item is put on.
        Using.enabled = putOn;
    }

    private void ClickHandler(GameObject button)
    {
        // Buttons are told apart by GameObject name; any other button is handled as a purchase of
        // this good.
        if (button.name == "_button_puton")
        {
            UniqueItem inBag = GetInBag();
            // The flag is flipped in the bag entry itself, and SetButtons then redraws from it.
            inBag.IsPuton = !inBag.IsPuton;
            SetButtons();
        }
        else if (ModelGame.I.Shop.BuyGood(_storeGood, 0, null, button.transform))
        {
        }
    }
}
