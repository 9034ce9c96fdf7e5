/*
 * Fills an inventory tab with three UI grids: three fixed bullet slots, bonus slots for a filtered
 * subset of buffs, and ammo slots for ability items in the warehouse bag. Each Add method reuses
 * the grid child at a given index and instantiates a prefab only when the grid has too few
 * children. After filling, the bonus and ammo updates destroy any leftover children. Enabling the
 * component calls Init with the shared profile controller, which sets the filter label and calls
 * Invalidate to rebuild all three grids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.Plugins.GameModel.ModelWarehouse;
using UnityEngine;
using Yarx;
using Yarx.Collections;

public class InvPlayerTab : MonoBehaviour
{
    public UIGrid InvAmmoGrid;
    public UIGrid InvBonusGrid;
    public UIGrid InvBulletGrid;
    public UnityEngine.GameObject InvAmmo;
    public UnityEngine.GameObject InvBonus;
    public UnityEngine.GameObject InvBullet;
    public UILabel FilterLabel;
    public UIDraggablePanel VerticalPanel;
    private ProfileController2 _owner;
    private CompositeDisposable _subscriptions;

    public ProfileController2 Owner
    {
        get { return _owner; }
    }

    private void OnEnable()
    {
        Init(ProfileController2.I);
    }
    
    public void Init(ProfileController2 owner)
    {
        _owner = owner;
        FilterLabel.text = ModelGame.I.ServerData.GetPhrase("InvAmmoFilterLabelText");
        Invalidate();
    }

    private InvBullet AddBullet(int index, WeaponE wpn)
    {
        // Reuses the existing child at this index if there is one, otherwise adds a new one from
        // the bullet prefab, which must carry an InvBullet component.
        Transform transform = (index >= InvBulletGrid.transform.childCount) ? null : InvBulletGrid.transform.GetChild(index);
        if (transform == null) {
            transform = Utils.MakeGameObj(InvBullet, InvBulletGrid.transform).transform;
        }
        
        var invBullet = transform.GetComponent<InvBullet>();
        invBullet.Init(this, wpn);
        return invBullet;
    }

    /// <summary>
    /// Bullet slots are always exactly three, one per weapon type, so no surplus children are
    /// removed here.
    /// </summary>
    private void UpdateBullets()
    {
        AddBullet(0, WeaponE.MachineGun);
        AddBullet(1, WeaponE.Shotgun);
        AddBullet(2, WeaponE.Heavygun);
    }

    private InvBonus AddBonus(int index, ServerData.StoreGood buff)
    {
        Transform transform = (index >= InvBonusGrid.transform.childCount) ? null : InvBonusGrid.transform.GetChild(index);
        if (transform == null) {
            transform = Utils.MakeGameObj(InvBonus, InvBonusGrid.transform).transform;
        }

        var invBonus = transform.GetComponent<InvBonus>();
        invBonus.Init(this, buff);
        return invBonus;
    }

    private void UpdateBonuses()
    {
        var baffs = ModelGame.I.Baffs.GetList();
        // Sorts in descending SortOrder, so higher values come first.
        baffs.Sort((item1, item2) => item2.SortOrder.CompareTo(item1.SortOrder));
        var n = 0;
        for (var i = 0; i < baffs.Count; ++i)
        {
            var buff = baffs[i];
            // Only buffs that pass one of these four checks get a slot; all others are skipped
            // without using an index.
            if (ModelGame.I.Baffs.IsBullets(buff) || ModelGame.I.Baffs.IsExploration(buff) ||
                ModelGame.I.Baffs.IsBonusShowHealthNumbersInFight(buff) || ModelGame.I.Baffs.IsBonusDropValourPointsForBaseAttackers(buff))
            {
                // Names are zero-padded and count down, so the first slot is bonus_00999999, the
                // second bonus_00999998, and so on.
                AddBonus(n, buff).name = Utils.F("bonus_{0:D8}", 999999 - n);
                n++;
            }
        }

        // Pads the grid with empty slots up to one full line. With 2 matching buffs and maxPerLine
        // 5, three empty slots are added and n ends at 5.
        for (var i = n; i < InvBonusGrid.maxPerLine; ++i)
        {
            AddBonus(n++, null).name = Utils.F("bonus_{0:D8}", 999999 - i);
        }
        var childCount = InvBonusGrid.transform.childCount;
        if (n < childCount)
        {
            // Destroy is deferred until the end of the frame, so childCount and the child indices
            // stay valid while this loop runs.
            for (int i = n; i < childCount; ++i)
            {
                Destroy(InvBonusGrid.transform.GetChild(i).gameObject);
            }
        }
        InvBonusGrid.Reposition();
    }

    private InvAmmo AddAmmo(int index, ServerData.Item item, int count)
    {
        Transform transform = (index >= InvAmmoGrid.transform.childCount)
            ? null
            : InvAmmoGrid.transform.GetChild(index);
        if (transform == null)
        {
            transform = Utils.MakeGameObj(InvAmmo, InvAmmoGrid.transform).transform;
        }

        var invItem = transform.GetComponent<InvAmmo>();
        invItem.Init(this, item, count);
        return invItem;
    }

    private void UpdateAmmoList()
    {
        var n = 0;
        var result = new List<UniqueItem>();
        foreach (var unq in ModelGame.I.Warehouse.Bag)
        {
            if (unq.Item.Type.IsAbility())
            {
                result.Add(unq);
            }
        }
        result.Sort((item1, item2) => item2.Item.SortOrder.CompareTo(item1.Item.SortOrder));
        for (var i = 0; i < result.Count; ++i)
        {
            // Here n and i advance together from zero, so the slot index and the name suffix
            // match.
            AddAmmo(n++, result[i].Item, result[i].Count).name = Utils.F("ammo_{0:D8}", 999999 - i);
        }

        for (var i = n; i < InvAmmoGrid.maxPerLine; ++i)
        {
            // Empty slots get no item and a count of zero.
            AddAmmo(n++, null, 0).name = Utils.F("ammo_{0:D8}", 999999 - i);
        }

        var childCount = InvAmmoGrid.transform.childCount;
        if (n < childCount)
        {
            for (int i = n; i < childCount; ++i)
            {
                Destroy(InvAmmoGrid.transform.GetChild(i).gameObject);
            }
        }
        InvAmmoGrid.Reposition();
    }

    /// <summary>
    /// Rebuilds bullets, then bonuses, then ammo.
    /// </summary>
    public void Invalidate()
    {
        UpdateBullets();
        UpdateBonuses();
        UpdateAmmoList();
    }
}
