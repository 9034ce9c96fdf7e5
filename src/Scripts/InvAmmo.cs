/*
 * Shows a grenade slot in the player inventory tab. Init binds the slot to its tab and item, hands
 * the drag contents the tab's panels, and sets the icon and count; a null item shows a sepia
 * grenade placeholder with no count. Update keeps the frame, cross and top child in line with the
 * item every frame and reloads the icon when DontGetInBattle changes. A click opens the item popup
 * for a real item, or an info box that can open the shop for the placeholder.
 */
using UnityEngine;
using Evolution.GameModel.Instances;
using Assets.Scripts.GUI;

public class InvAmmo : MonoBehaviour
{
    /// <summary>
    /// After each sprite change the icon scale is fitted into this 110 by 80 box.
    /// </summary>
    private static readonly Vector2 MAX_ICON_SIZE = new Vector2(110f, 80f);

    private ServerData.Item _item;

    public UISprite Frame;
    public UISprite Icon;
    public UILabel CountLabel;
    public ProfileDraggableContents Contents;
    public UISprite Cross;
    public Transform TopChild;

    public InvPlayerTab Owner { get; private set; }

    void Awake()
    {
    }

    void Update()
    {
        if (_item == null)
        {
            if (Cross.enabled) Cross.enabled = false;
            if (!TopChild.gameObject.activeSelf) TopChild.gameObject.SetActive(true);
            Frame.spriteName = "frame_orange_130x104";
        }
        else
        {
            // Cross.enabled serves as the last seen flag: the icon is only reloaded and resized
            // when DontGetInBattle differs from it.
            if (Cross.enabled != _item.DontGetInBattle)
            {
                Cross.enabled = _item.DontGetInBattle;
                Utils.SetSprite(Icon,
                                _item.Picture.GetIconNameFromGarbage() +
                                (_item.DontGetInBattle ? "_sepia" : string.Empty));

                var size = Utils.SqueezeIntoFrame(Icon.transform.localScale, MAX_ICON_SIZE);
                Icon.transform.localScale = size;
            }
            if (TopChild.gameObject.activeSelf) TopChild.gameObject.SetActive(false);
            Frame.spriteName = "frame_olive_130x104";
        }
    }

    public void Init(InvPlayerTab owner, ServerData.Item item, int count)
    {
        Owner = owner;
        _item = item;
        Contents.SetPanels(owner.Owner.Panels.PanelHorizontalScroll, owner.VerticalPanel);

        if (item != null)
        {
            Utils.SetSprite(Icon,
                            _item.Picture.GetIconNameFromGarbage() + (_item.DontGetInBattle ? "_sepia" : string.Empty));

            CountLabel.text = count.ToString();
            CountLabel.enabled = true;
        }
        else
        {
            // The placeholder icon is the sepia form of the server's grenade item.
            var i = ModelGame.I.ServerData.GetItemByType(ServerData.Item.TypeE.Grenade);
            Utils.SetSprite(Icon, i.Picture.GetIconNameFromGarbage() + "_sepia");
            CountLabel.enabled = false;
        }

        var sz = Utils.SqueezeIntoFrame(Icon.transform.localScale, MAX_ICON_SIZE);
        Icon.transform.localScale = sz;
    }

    private void OnIconClick(GameObject sender)
    {
        var pos = GUIController.CalculateScreenPoint(Owner.Owner.Panels.ClippingCamera, sender);

        // CountLabel is enabled only when Init got a real item, so it chooses between the item
        // popup and the shop prompt.
        if(CountLabel.enabled)
        {
            GUIController.I.ShowGrenadesItemPopup(_item, pos);
        }
        else
        {
            GUIController.I.ShowMessageBoxText(ModelGame.I.ServerData.GetPhrase("InvAmmoInfo"),
                ModelGame.I.ServerData.GetPhrase("Cancel"),
                ModelGame.I.ServerData.GetPhrase("GoToShop"), () => { },
                () => ShopController.Show(ShopController.Section.ShopFilterDisposable, false),
                false, true, pos);
        }
    }
}
