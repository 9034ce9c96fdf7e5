/*
 * Shows one weapon's ammo in an inventory slot: a count label, a capacity label and an icon. Init
 * binds the slot to a weapon, looks up the warehouse's total-ammo item for it, picks the icon from
 * the matching ammo item type and fills both labels. While the slot is enabled, resource-channel
 * updates refresh both labels when their dictionary holds this slot's item-type key. Until Init
 * runs, _key is null and updates are ignored. OnIconClick opens a message box whose second button
 * opens the shop for the ammo item.
 */
using System;
using System.Collections.Generic;
using static Assets.Plugins.GameModel.ModelWarehouse;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Assets.Scripts.GUI;

public class InvBullet : MonoBehaviour
{
    public UILabel CapacityLabel;
    public UILabel CountLabel;
    public ProfileDraggableContents Contents;
    public UISprite Icon;
    private Vector2 _iconSize;
    private CountableItem _item;
    /// <summary>
    /// Key compared against each resource-channel dictionary. It wraps the ammo item's type and
    /// stays null until Init.
    /// </summary>
    private Tuple<ServerData.Item.TypeE> _key;
    private CompositeDisposable _subscriptions;
    private WeaponE _wpn;

    public InvPlayerTab Owner { get; private set; }

    private void OnEnable()
    {
        // Only the y of this saved scale is used, as the target height when Init stretches the
        // icon.
        _iconSize = Icon.transform.localScale;
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.ResChan.Subscribe(OnResChan));
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void OnResChan(Dictionary<Tuple<ServerData.Item.TypeE>, Tuple<int, int>> dictionary)
    {
        if (_key == null)
        {
            return;
        }
        // The dictionary's values are not read; both labels are re-read from the model.
        if (dictionary.ContainsKey(_key))
        {
            CountLabel.text = _item.Count.CurrentValue.ToString();
            CapacityLabel.text = ModelGame.I.Warehouse.GetMaxAmmo(_wpn, ModelGame.I.Player).ToString();
        }
    }

    public void Init(InvPlayerTab owner, WeaponE wpn)
    {
        Owner = owner;
        _wpn = wpn;
        _item = ModelGame.I.Warehouse.GetTotalAmmoItem(wpn);
        _key = new Tuple<ServerData.Item.TypeE>(_item.Item.Type);
        Contents.SetPanels(owner.Owner.Panels.PanelHorizontalScroll, owner.VerticalPanel);

        // Weapons other than these three keep whatever sprite the icon already has.
        switch (wpn) {
        case WeaponE.MachineGun:
            Utils.SetSprite(Icon, ServerDataExtensions.GetIconNameFromGarbage(ModelGame.I.ServerData.GetItemByType(ServerData.Item.TypeE.AmmoMachinegun).Picture), true);
            break;
        case WeaponE.Heavygun:
            Utils.SetSprite(Icon, ServerDataExtensions.GetIconNameFromGarbage(ModelGame.I.ServerData.GetItemByType(ServerData.Item.TypeE.AmmoHeavygun).Picture), true);
            break;
        case WeaponE.Shotgun:
            Utils.SetSprite(Icon, ServerDataExtensions.GetIconNameFromGarbage(ModelGame.I.ServerData.GetItemByType(ServerData.Item.TypeE.AmmoShotgun).Picture), true);
            break;
        }
        Utils.StretchSprite(Icon, new Vector2(0f, _iconSize.y), true, false, false);
        
        CountLabel.text = _item.Count.CurrentValue.ToString();
        CapacityLabel.text = ModelGame.I.Warehouse.GetMaxAmmo(wpn, ModelGame.I.Player).ToString();
    }

    private void OnIconClick(GameObject sender)
    {
        // The phrase key is "InvBulletInfo" followed by the enum name, for example
        // "InvBulletInfoShotgun". Cancel does nothing. The box is placed at the clicked object's
        // screen point, seen through the panels' clipping camera.
        GUIController.I.ShowMessageBoxText(ModelGame.I.ServerData.GetPhrase("InvBulletInfo" + _wpn),
            ModelGame.I.ServerData.GetPhrase("Cancel"), ModelGame.I.ServerData.GetPhrase("GoToShop"),
            delegate { }, delegate { ShopController.Show(_item.Item); }, false, true,
            GUIController.CalculateScreenPoint(Owner.Owner.Panels.ClippingCamera, sender));
    }
}
