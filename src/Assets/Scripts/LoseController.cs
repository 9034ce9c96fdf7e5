/*
 * Builds the defeat screen. On enable it stops the music, plays a defeat sound and starts gameplay
 * music again two seconds later. It then fills up to three offer slots from the server store
 * goods: the first two take ability or set goods with the highest SortOrder, and the third shows
 * ammo for the player's second weapon when a matching good exists. _resultList keeps the slots by
 * index, so OnBuyItem1 to OnBuyItem3 can pass the chosen good to BattleExit, which records the
 * shop target in ControllerActionExit before leaving the battle. While the screen is shown, Update
 * scrolls the background texture.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoseController : MonoBehaviour
{
	public UITexture BackTexture;

	public float ScrollSpeed = 0.5f;

	public float ShowAfterSeconds = 4f;

	/// <summary>
	/// Set in OnEnable and cleared in OnDestroy; it gates the background scroll in Update.
	/// </summary>
	private bool _isRealShow;

	private float _endWaitTime;

	public GameObject[] LootRoot;

	public UISprite[] ItemsIcon;

	public UILabel[] ItemText;

	public Transform ScreenRecording;

	public GameObject ItemsRoot;

	public UIGrid ItemsGrid;

	/// <summary>
	/// Indexed by slot. Entries 0 and 1 come from the sorted ability or set goods, and index 2
	/// holds the weapon ammo.
	/// </summary>
	private List<ItemAmmoStruct> _resultList;

	public class ItemAmmoStruct
	{
		public ServerData.StoreInv Item;

		public ServerData.StoreGood Ammo;

		public bool IsItem;
	}

	private void OnEnable()
	{
		_isRealShow = true;
		MusicController.I.Stop();
		SoundController.I.PlayGUISound("defeat");
		Utils.StartDelayedCoroutine(this, 2f, delegate
		{
			MusicController.I.PlayGameplayTrack();
		});
		if (!ModelGame.I.IsScreenRecordingEnabled)
		{
			Object.Destroy(ScreenRecording.gameObject);
		}
		List<ItemAmmoStruct> list = new List<ItemAmmoStruct>();
		foreach (KeyValuePair<int, ServerData.StoreGood> storeGood in ModelGame.I.ServerData.StoreGoods)
		{
			if (storeGood.Value.Item.Type.IsAbility() || storeGood.Value.Item.IsSetOfItems())
			{
				ItemAmmoStruct itemAmmoStruct = new ItemAmmoStruct();
				itemAmmoStruct.Ammo = storeGood.Value;
				itemAmmoStruct.IsItem = false;
				list.Add(itemAmmoStruct);
			}
		}
		_resultList = new List<ItemAmmoStruct>();
		int num = 0;
		// Every entry here has IsItem false, so SortOrderSort compares SortOrder and puts the
		// higher value first: goods with SortOrder 3 and 7 end up ordered 7, 3.
		list.Sort(SortOrderSort);
		// Takes at most the first two sorted goods; the Count check stops early when fewer exist.
		for (int i = 0; i < 2; i++)
		{
			if (i == list.Count)
			{
				break;
			}
			_resultList.Add(list[i]);
		}
		num = _resultList.Count;
		for (int j = 0; j < num; j++)
		{
			LootRoot[j].SetActive(true);
			ItemsIcon[j].enabled = true;
			ItemText[j].text = _resultList[j].Ammo.Item.Title;
			Utils.SetSprite(ItemsIcon[j], _resultList[j].Ammo.Item.Picture.GetIconNameFromGarbage());
		}
		if (ModelGame.I.Player.SecondWeapon != null)
		{
			ServerData.StoreGood storeGood2 = null;
			// A pistol maps to the plain Ammo type, and any weapon not listed maps to None.
			ServerData.Item.TypeE weaponAmmoType = GetWeaponAmmoType(ModelGame.I.Player.SecondWeapon.GetWeaponType());
			foreach (KeyValuePair<int, ServerData.StoreGood> storeGood in ModelGame.I.ServerData.StoreGoods)
			{
				if ((storeGood.Value.Item.Type.IsAbility() || storeGood.Value.Item.Type.IsBullets() || storeGood.Value.Item.IsSetOfItems()) && storeGood.Value.Item.Type == weaponAmmoType)
				{
					storeGood2 = storeGood.Value;
					break;
				}
			}
			if (storeGood2 != null)
			{
				// Pads with null entries so the ammo always lands at index 2, which matches slot 3
				// and OnBuyItem3.
				while (_resultList.Count < 2)
				{
					_resultList.Add(null);
				}
				_resultList.Add(new ItemAmmoStruct
				{
					Ammo = storeGood2
				});
				_resultList[2].IsItem = false;
				LootRoot[2].SetActive(true);
				ItemsIcon[2].enabled = true;
				ItemText[2].text = storeGood2.Item.Title;
				Utils.SetSprite(ItemsIcon[2], storeGood2.Item.Picture.GetIconNameFromGarbage());
				num = 3;
			}
		}
		else
		{
			LootRoot[2].SetActive(false);
		}
		// Centres the visible slots by shifting the row left by half a cell for each slot after
		// the first. With cellWidth 100 and num 3, x is -100; with num 1, x is 0.
		ItemsRoot.transform.localPosition = new Vector3((0f - ItemsGrid.cellWidth) * 0.5f * (float)(num - 1), ItemsRoot.transform.localPosition.y, ItemsRoot.transform.localPosition.z);
	}

	private void OnDestroy()
	{
		_isRealShow = false;
	}

	private void OnScreenRecording()
	{
		Assets.Plugins.Common.UnityApi.ShowPreviewForScreenRecording();
	}

	private void Update()
	{
		if (_isRealShow)
		{
			Rect uvRect = BackTexture.uvRect;
			// Time.deltaTime is scaled, so dividing by a positive timeScale makes the scroll
			// follow real time. At timeScale 0 it divides by 1, which avoids a division by zero,
			// and % 1f keeps the offset within 0 to 1.
			uvRect.x = (uvRect.x + ScrollSpeed * (Time.deltaTime / ((!(Time.timeScale > 0f)) ? 1f : Time.timeScale))) % 1f;
			BackTexture.uvRect = uvRect;
		}
	}

	private void BattleExit(ProfileTab tab, ItemAmmoStruct ia)
	{
		// Entries that are not items send the exit flow to the shop, with the tab and the good
		// telling it where to go.
		ControllerActionExit.GoShop = !ia.IsItem;
		ControllerActionExit.GoProfileTab = tab;
		ControllerActionExit.Target = ia;
		ControllerActionExit.ShopItem = ia.Ammo.Item;
		GUIController.I.BattleExit();
	}

	private ServerData.Item.TypeE GetWeaponAmmoType(WeaponE weapon)
	{
		switch (weapon)
		{
		case WeaponE.Heavygun:
			return ServerData.Item.TypeE.AmmoHeavygun;
		case WeaponE.MachineGun:
			return ServerData.Item.TypeE.AmmoMachinegun;
		case WeaponE.Shotgun:
			return ServerData.Item.TypeE.AmmoShotgun;
		case WeaponE.Pistol:
			return ServerData.Item.TypeE.Ammo;
		default:
			return ServerData.Item.TypeE.None;
		}
	}

	private int RandomSort(ItemAmmoStruct x1, ItemAmmoStruct x2)
	{
		// Random.Range with int arguments excludes the upper bound, so this returns -1, 0 or 1.
		return Random.Range(-1, 2);
	}

	private int RandomSortAmmo(ServerData.StoreGood x1, ServerData.StoreGood x2)
	{
		return Random.Range(-1, 2);
	}

	private int SortOrderSort(ItemAmmoStruct x1, ItemAmmoStruct x2)
	{
		if (!x1.IsItem && !x2.IsItem)
		{
			// Returns 1 whenever x1.SortOrder is not greater, which places x1 after x2 and gives
			// descending SortOrder.
			return (x1.Ammo.SortOrder <= x2.Ammo.SortOrder) ? 1 : (-1);
		}
		return 0;
	}

	private ProfileTab GetItemAllyTab(ItemAmmoStruct ia)
	{
		// Only item entries get a profile tab: armor goes to Armor, pistols to Weapon, other
		// weapons to Weapon2 and anything else to Summary. Entries that are not items get None.
		if (ia.IsItem)
		{
			switch (ia.Item.Item.Type)
			{
			case ServerData.Item.TypeE.Armor:
				return ProfileTab.Armor;
			case ServerData.Item.TypeE.Weapon:
				if (ia.Item.Item.IsPistol())
				{
					return ProfileTab.Weapon;
				}
				return ProfileTab.Weapon2;
			}
			return ProfileTab.Summary;
		}
		return ProfileTab.None;
	}

	private void OnBuyItem1()
	{
		BattleExit(GetItemAllyTab(_resultList[0]), _resultList[0]);
	}

	private void OnBuyItem2()
	{
		BattleExit(GetItemAllyTab(_resultList[1]), _resultList[1]);
	}

	private void OnBuyItem3()
	{
		BattleExit(GetItemAllyTab(_resultList[2]), _resultList[2]);
	}
}
