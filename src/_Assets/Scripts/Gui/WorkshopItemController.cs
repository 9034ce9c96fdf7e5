/*
 * One row of the workshop list: it shows an item's title, description, price and production time,
 * and either a craft block or a block listing required technologies, plus a favourite look.
 * WorkshopPanelController creates the row and calls Init with the item and whether it is
 * available. Price refreshes do nothing until Init has set _mbwItem. While the row is enabled it
 * listens for resource changes and GUI switches to reprice, and it disposes those subscriptions on
 * disable. Clicks start production through the panel's model, open the shop, or toggle the item's
 * id in the warehouse's favourites set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.Plugins.GameModel.Constants;
using Evolution.GameModel;
using Evolution.GameModel.Technologies;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Assets.Scripts.GUI;

public class WorkshopItemController : MonoBehaviour {
	public GameObject CraftBlock;
	public GameObject TechReqBlock;
	public UILabel TechReqLabel;
	public GameObject StatBlock;
	public ItemDescriptionController ItemDescription;
	public GameObject ResourceItemPrefab;
	public UISlicedSprite EntryBg;
	public UISlicedSprite ItemBg;
	public UISprite FavStar;
	public UISprite ItemSprite;
	public Collider ProduceButton;
	public UISprite ProduceButtonSprite;
	public UILabel ProduceButtonLabel;
	public GameObject RequrementsGroup;
	public UILabel ReqLabel;
	public GameObject ResourceGroup;
	public UIGrid ResourceGrid;
	public GameObject DiscountGroup;
	public UILabel DicountCountLabel;
	public UILabel DicountDiscountLabel;
	public UILabel InfoItemCaptionLabel;
	public UILabel InfoDescriptionLabel;
	public UILabel ProduceTimer;
	public GameObject ResCellPrefab;
	/// <summary>
	/// Index 0 is the normal look and 1 the favourite look; SetFavLook picks both backgrounds with
	/// the same index.
	/// </summary>
	static readonly string[] ItemBgs = new[] { "item_bg_olive", "item_bg_orange" };
	static readonly string[] PanelBgs = new[] { "search_panel_left", "search_panel_left_fav" };

	public void SetFavLook(bool favorited) {
		FavStar.enabled = favorited;
		int colorIndex = favorited ? 1 : 0;
		ItemBg.spriteName = ItemBgs[colorIndex];
		EntryBg.spriteName = PanelBgs[colorIndex];
	}

	ModelBuildingWorkshop.Item _mbwItem;
	internal ModelBuildingWorkshop.Item MBWItem {
		get { return _mbwItem; }
	}

	int _currentBuildingLevel;
	WorkshopPanelController _workshopPanelController;
	/// <summary>
	/// Discount percent of the highest tier that the crafted count has reached. It is set only
	/// inside the tier loop in Init, so it keeps its value between Init calls.
	/// </summary>
	int _currentDiscount;

	CompositeDisposable _subscriptions;

	bool _isAvaliable;
	string _techNames;

	/// <summary>
	/// Orders tiers by ascending Count so that Init's loop can stop at the first tier not yet
	/// reached.
	/// </summary>
	int SortDiscount(WorkShopDiscount a, WorkShopDiscount b) {
		if (a.Count < b.Count) {
			return -1;
		}
		if (a.Count > b.Count) {
			return 1;
		}
		return 0;
	}

	void OnEnable() {
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.ResChan.Subscribe(OnResourceChange));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
	}

	void OnGUISwitch(GUISwitch msg) {
		// Reprices when a GUI switch arrives while the bank is the current GUI.
		if (GUIController.I.CurrentGUI == GUIType.Bank) {
			UpdatePrice();
		}
	}

	void OnResourceChange(Dictionary<Tuple<Item.TypeE>, Tuple<int, int>> obj) {
		// The payload is ignored; any resource change reprices, but only while the workshop GUI is
		// showing.
		if (GUIController.I.CurrentGUI == GUIType.BuildingWorkshop) {
			UpdatePrice();
		}
	}

	void OnDisable() {
		Utils.DisposeAndSetNull(ref _subscriptions);
	}

	void UpdatePrice() {
		if (_mbwItem == null) {
			return;
		}
		var price = _mbwItem.WorkshopItem.Item.GetPriceWithDiscount();
		// The discounted price is drawn as cells from ResCellPrefab in ResourceGrid.
		BuildingPolygonController.SetPrice(price, ResourceGrid, ResCellPrefab, null, true, ColorsNames.Snow);
	}

	/// <summary>
	/// isAvaliable chooses between the locked layout and the craft layout; techNames is turned into
	/// a string once and kept for the request label.
	/// </summary>
	internal void Init(ModelBuildingWorkshop.Item item, int currentBuildingLevel, WorkshopPanelController workshopPanelController, bool isAvaliable, System.Text.StringBuilder techNames) {
		ProduceButtonLabel.text = ModelGame.I.ServerData.GetPhrase("Produce");
		_workshopPanelController = workshopPanelController;
		_mbwItem = item;
		_currentBuildingLevel = currentBuildingLevel;
		InfoItemCaptionLabel.text = _mbwItem.WorkshopItem.Item.Title;
		InfoDescriptionLabel.text = _mbwItem.WorkshopItem.Item.Info;
		UpdatePrice();
		_isAvaliable = isAvaliable;
		_techNames = techNames.ToString();
		CraftBlock.SetActive(isAvaliable);
		TechReqBlock.SetActive(!isAvaliable);
		// Locked layout: all groups are hidden, the produce button is disabled and grey, the icon
		// uses its sepia variant, and the timer is hidden.
		if (!isAvaliable) {
			TechReqLabel.text = Utils.F(ModelGame.I.ServerData.GetPhrase("WorksopItemTechRequest"), _techNames);
			RequrementsGroup.SetActive(false);
			ResourceGroup.SetActive(false);
			DiscountGroup.SetActive(false);
			StatBlock.SetActive(false);
			ReqLabel.text = _mbwItem.BuildingRequrement.Title;
			ProduceButton.enabled = false;
			Utils.SetSprite(ProduceButtonSprite, "button_gray");
			ProduceButtonLabel.color = GrayTextColorRGBA;
			Utils.SetSprite(ItemSprite, item.WorkshopItem.Item.Picture.GetIconNameFromGarbage() + "_sepia");
			ProduceTimer.enabled = false;
		} else {
			RequrementsGroup.SetActive(false);
			ResourceGroup.SetActive(true);
			// These item kinds show crafting-discount tiers in place of the stat block.
			bool hasDiscount = _mbwItem.WorkshopItem.Item.Type.IsAbility() || _mbwItem.WorkshopItem.Item.Type.IsRashodka() || _mbwItem.WorkshopItem.Item.Type.IsCountable() || _mbwItem.WorkshopItem.Item.Type.IsBullets() || _mbwItem.WorkshopItem.Item.IsSetOfItems();
			DiscountGroup.SetActive(hasDiscount);
			StatBlock.SetActive(!hasDiscount);
			if (!hasDiscount) {
				ItemDescription.ShowDescription(_mbwItem.WorkshopItem.Item);
				// The stat block is placed at x 373 when the second description line's first
				// column is shown, otherwise at 445.
				if (ItemDescription.Lines[1].Col01.enabled) {
					StatBlock.transform.localPosition = new Vector3(373, StatBlock.transform.localPosition.y, StatBlock.transform.localPosition.z);
				} else {
					StatBlock.transform.localPosition = new Vector3(445, StatBlock.transform.localPosition.y, StatBlock.transform.localPosition.z);
				}
			}
			ProduceButton.enabled = true;
			Utils.SetSprite(ProduceButtonSprite, "button_green");
			ProduceButtonLabel.color = GreenTextColorRGBA;
			int current = 0;
			// Number of this item crafted so far, or 0 when CraftList has no entry for it.
			if (ModelGame.I.CraftList.ContainsKey(_mbwItem.WorkshopItem.Item)) {
				current = ModelGame.I.CraftList[_mbwItem.WorkshopItem.Item];
			}
			int next = 0;
			if (hasDiscount) {
				Utils.Sort(_mbwItem.WorkshopItem.Item.Discount, SortDiscount);
				// Tiers with Count 5 at 10% and Count 10 at 20%, with current 7: tier 5 is reached
				// and _currentDiscount becomes 10; 10 > 7 sets next to 10, giving "7 / 10" and
				// "10%". If every tier is reached, next stays 0 and only "7" is shown.
				foreach (var workShopDiscount in _mbwItem.WorkshopItem.Item.Discount) {
					if (workShopDiscount.Count > current) {
						next = workShopDiscount.Count;
						break;
					}
					_currentDiscount = workShopDiscount.Discount;
				}
			}
			{
				TimeSpan time = Utils.MinutesToTimespan(_mbwItem.WorkshopItem.Item.ProduceTime);
				// Casting TotalHours keeps hours past a day instead of wrapping: a span of 25 h 3
				// min shows 25:03:00.
				ProduceTimer.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
				ProduceTimer.enabled = true;
				if (hasDiscount) {
					DicountCountLabel.text = current + (next <= 0 ? string.Empty : " / " + next);
					DicountDiscountLabel.text = _currentDiscount + "%";
				}
				ProduceButton.enabled = true;
				Utils.SetSprite(ProduceButtonSprite, "button_green");
				ProduceButtonLabel.color = GreenTextColorRGBA;
				Utils.SetSprite(ItemSprite, item.WorkshopItem.Item.Picture.GetIconNameFromGarbage());
			}
		}
	}

	void OnProduceButtonClick(GameObject sender) {
		// The workshop closes only when StartProduce reports success.
		if (_workshopPanelController.Model.StartProduce(_mbwItem, sender.transform)) {
			GUIController.I.Back();
		}
	}

	void OnShopButtonClick() {
		ShopController.Show(_mbwItem.WorkshopItem.Item, false);
	}

	void OnFilterButton(GameObject sender) {
		// Favouriting is ignored until the panel's filter is available.
		if (!WorkshopPanelController.FilterAvailable) {
			return;
		}
		int id = _mbwItem.WorkshopItem.Item.Id;
		// Remove returning true means the item was a favourite, so it is unstarred; otherwise it
		// is added and starred.
		if (ModelGame.I.Warehouse.ArsenalFavorited.Remove(id)) {
			SetFavLook(false);
		} else {
			ModelGame.I.Warehouse.ArsenalFavorited.Add(id);
			SetFavLook(true);
		}
	}
}
