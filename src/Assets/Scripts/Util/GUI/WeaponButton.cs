/*
 * Drives one of the player's weapon buttons in battle: its icon, its ammo bar and the reserve ammo
 * text. Start subscribes to Main, and nothing is drawn until ContentLoaded binds _weapon from the
 * player model according to Order. A Second button whose player has no second weapon hides itself
 * and drops its subscriptions. Shots, weapon switches and the end of a full reload then redraw the
 * bar from _weapon. The icon switches to its "_sepia" sprite whenever the weapon this button
 * stands for is not the one in hand.
 */
using System;

using Evolution.Protocols.Battle;
using Evolution.Protocols.BattleOut;
using Evolution.Protocols;
using Yarx;
using Yarx.Collections;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using ServerData;
using Assets.Plugins.GameModel;

public class WeaponButton : MonoBehaviour
{
	CompositeDisposable _subscriptions;

    WeaponParams _weapon;

	public UISprite WeaponIcon;
	public UISlicedSprite AmmoBarFg;
	public UISprite AmmoBarBg;
	
	public UILabel TotalAmmoCount;

	public WeaponOrder Order;

	/// <summary>
	/// First covers the primary weapon and any pistol switched in. Second covers only the second
	/// weapon.
	/// </summary>
	public enum WeaponOrder { First, Second }

    /// <summary>
    /// The box the icon is fitted into at the end of UpdateIcon.
    /// </summary>
    public const float ICON_WIDTH = 124f;
    public const float ICON_HEIGHT = 66f;
    private const int BORDER = 8;

    void Start()
	{
		_subscriptions = new CompositeDisposable();
		// Subscribes to the Main instance that exists at Start. If CommandsStreams.ResetChans runs
		// later, this button keeps listening to the replaced subject.
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ContentLoaded>(OnContentLoaded));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<SwitchWeapon>(OnSwitchWeapon));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ExecuteShot>(OnExecuteShot));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<StopFullReloadAmmo>(OnStopFullReloadAmmo));
	}

    void OnStopFullReloadAmmo(StopFullReloadAmmo obj)
    {
        // Reload events for any other unit are ignored.
        if (obj.UnitId != ModelGame.I.BattleData.PlayerUnit.Id)
            return;

        // The reserve text is refreshed only when this button's weapon is the one in hand, but the
        // bar is redrawn either way.
        if (_weapon == ModelGame.I.BattleData.PlayerUnit.Model.CurrentInBattleWeaponParams)
            RefreshTotalAmmoText(_weapon);

        UpdateAmmoBar(_weapon);
    }

    void OnDestroy()
	{
		_subscriptions.Dispose();
	}
	
	void OnContentLoaded(ContentLoaded obj)
	{
		switch (Order)
		{
			case WeaponOrder.First :
				_weapon = ModelGame.I.BattleData.PlayerUnit.Model.WeaponParams;
				break;
			case WeaponOrder.Second :
				if (ModelGame.I.BattleData.PlayerUnit.Model.SecondWeaponParams == null)
				{
					gameObject.SetActive(false);
					// Disposing here ends every subscription made in Start, so no later event
					// reaches the hidden button.
					_subscriptions.Dispose();
					return;
				}
				_weapon = ModelGame.I.BattleData.PlayerUnit.Model.SecondWeaponParams;
				break;
		}
		RefreshTotalAmmoText(_weapon);
		
		// The icon depends on the weapon in hand rather than on _weapon, so each button can show
		// its sepia state independently.
		UpdateIcon(ModelGame.I.BattleData.PlayerUnit.Model.CurrentInBattleWeaponParams);
		UpdateAmmoBar(_weapon);
		CheckAmmo();
	}

	void UpdateIcon(WeaponParams weapon)
	{
		var pm = ModelGame.I.BattleData.PlayerUnit.Model;
		switch (Order)
		{
			case WeaponOrder.First :
			{
                // In the first slot, both the primary weapon and the secondary pistol show in full
                // colour. Anything else shows the last used pistol in sepia.
                if (weapon == pm.WeaponParams)
                {
                    WeaponIcon.spriteName = weapon.Item.Picture.GetIconNameFromGarbage();
                    AmmoBarFg.SetNamedColor(Constants.ColorsNames.ButtonOrangeText);
                }
                else if (weapon == pm.SecondaryPistolParams)
                {
                    WeaponIcon.spriteName = weapon.Item.Picture.GetIconNameFromGarbage();
                    AmmoBarFg.SetNamedColor(Constants.ColorsNames.ButtonOrangeText);
                }
                else
                {
                    WeaponIcon.spriteName = pm.LastUsedPistol.Picture.GetIconNameFromGarbage() + "_sepia";
                    AmmoBarFg.SetNamedColor(Constants.ColorsNames.Khaki3);
                }
				break;
			}
			case WeaponOrder.Second :
			{
                if (weapon == pm.SecondWeaponParams)
                {
                    WeaponIcon.spriteName = pm.SecondWeapon.Picture.GetIconNameFromGarbage();
                    AmmoBarFg.SetNamedColor(Constants.ColorsNames.ButtonOrangeText);
                }
                else
                {
                    WeaponIcon.spriteName = pm.SecondWeapon.Picture.GetIconNameFromGarbage() + "_sepia";
                    AmmoBarFg.SetNamedColor(Constants.ColorsNames.Khaki3);
                }
				break;
			}
		}
		
        // Scales the sprite uniformly to the largest size that fits 124 x 66. For example, a 248 x
        // 66 sprite gets min(0.5, 1) = 0.5 and ends up 124 x 33.
        var scaleW = ICON_WIDTH / @WeaponIcon.sprite.inner.width;
        var scaleH = ICON_HEIGHT / @WeaponIcon.sprite.inner.height;
        var scale = Mathf.Min(scaleW, scaleH);
        WeaponIcon.transform.localScale  = new Vector3(@WeaponIcon.sprite.inner.width * scale, @WeaponIcon.sprite.inner.height * scale, 1);
	}
	
	void OnSwitchWeapon(SwitchWeapon obj)
	{
		UpdateIcon(obj.NewWeapon);
		// Only a switch to a pistol rebinds the first button's weapon. The Second button keeps its
		// binding.
		if (Order == WeaponOrder.First && obj.NewWeapon.Slot == Evolution.GameModel.ModelUnit.CurrentWeaponSlotE.Pistol)
		{
			_weapon = obj.NewWeapon;
			UpdateAmmoBar(_weapon);
		}
	}
	
	void OnExecuteShot(ExecuteShot obj)
	{
		if (obj.MyId != ModelGame.I.BattleData.PlayerUnit.Id)
			return;
		
		UpdateAmmoBar(_weapon);
		CheckAmmo();
	}
	
	void CheckAmmo()
	{
		if (Order == WeaponOrder.Second)
		{
			var params2 = ModelGame.I.BattleData.PlayerUnit.Model.SecondWeaponParams;
			// Red is set only when the second weapon has nothing loaded and nothing in reserve.
			// Nothing in this class sets the colour back.
			if (params2 != null && params2.TotalAmmo == 0 && params2.AmmoCount == 0)
			{
				WeaponIcon.color = Color.red;
			}
		}
	}
	
	void UpdateAmmoBar(WeaponParams weapon)
	{
		var scale = AmmoBarFg.transform.localScale;
		// The fill is the loaded fraction of the background width minus BORDER, clamped at zero,
		// and it is computed from _weapon. With a background width of 200 and 15 of 30 rounds
		// loaded, the result is 200 * 0.5 - 8 = 92.
		scale.x = AmmoBarBg.transform.localScale.x * ((float)_weapon.AmmoCount / _weapon.MaxAmmo) - BORDER;
		
		if (scale.x < 0)
			scale.x = 0;
		
		AmmoBarFg.transform.localScale = scale;
	}
	
	void RefreshTotalAmmoText(WeaponParams weapon)
	{
		var totalAmmo = weapon.TotalAmmo;
		// A negative total stands for unlimited ammo and shows the infinity sign.
		if (totalAmmo < 0)
			TotalAmmoCount.text = Constants.InfinitySign.ToString();
		else
		{
			// When both counts are positive, the loaded rounds are subtracted so that only the
			// reserve is shown. A total of 90 with 30 loaded shows 60, and a total below the
			// loaded count shows 0.
			if (totalAmmo > 0 && weapon.AmmoCount > 0)
				totalAmmo = Math.Max(weapon.TotalAmmo - weapon.AmmoCount, 0);

			TotalAmmoCount.text = weapon.TotalAmmo < 0 ? Constants.InfinitySign.ToString() : totalAmmo.ToString();
		}
	}	
}
