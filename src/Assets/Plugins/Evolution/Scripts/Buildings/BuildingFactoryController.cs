/*
 * Runs the factory building screen in Unity: the building's items are shown in a horizontally
 * paged carousel built from a small pool of reusable BuildingFactoryItem views, and for the chosen
 * item and skill it shows the upgrade price and time, a sell option or a timed upgrade discount.
 * OnEnable builds the pool and calls Init, but Init returns early until the first Update sets
 * _isStarted, so on first open the real setup happens one frame later. A selection passes through
 * SelectItem, the CurrentItem setter, InvalidateUnits (rebinding the view window), UpdateUnit
 * (stats and discount), SelectState and finally UpdateResGrid. Stream subscriptions made in Init
 * and the pool itself are torn down in OnDisable.
 */
using System;
using System.Collections.Generic;

using Assets.Plugins.Evolution.Logging;
using Assets.Plugins.GameModel;
using Assets.Plugins.GameModel.Buildings;
using Evolution.GameModel;

using ServerData;

using UnityEngine;

using Yarx;
using Yarx.Collections;
using Yarx.Subjects;

using Random = UnityEngine.Random;


public class BuildingFactoryController : MonoBehaviour
{
	/// <summary>
	/// The pool holds cCacheSize + 3 = 5 views, which matches the five-slot window (first..first+4)
	/// that InvalidateUnits binds.
	/// </summary>
	public const int cCacheSize = 2;

	/// <summary>
	/// Accumulated spin applied to every view each frame; it keeps growing across frames rather
	/// than being reset.
	/// </summary>
	private Quaternion _rot = Quaternion.identity;
	/// <summary>
	/// Set by the first Update; until then Init does nothing, so the first open is initialised from
	/// Update and later re-enables from OnEnable.
	/// </summary>
	private bool _isStarted;
	/// <summary>
	/// Pairs CacheItems with ReleaseCache so the pool is built once per enable and destroyed once
	/// per disable.
	/// </summary>
	private bool _cacheInit;
	/// <summary>
	/// Pool order matters: after InvalidateUnits, _items[i] shows units[first + i], and the
	/// left/right navigation steps through this index.
	/// </summary>
	private List<BuildingFactoryItem> _items = new List<BuildingFactoryItem>();
	private BuildingFactoryItem _currentItem;

	/// <summary>
	/// Init-lifetime subscriptions; replaced on each Init and disposed in OnDisable so repeated
	/// enables do not stack handlers.
	/// </summary>
	private CompositeDisposable _subscriptions;
	/// <summary>
	/// Tracks only the discount of the currently shown item; it is disposed whenever another item
	/// is shown.
	/// </summary>
	private CompositeDisposable _subscriptionsUpdateOfferDiscount;

	public UIGrid UnitGrid;
	public UIDraggablePanel HorPanel;
	public ProfilePanelsController ProfilePanels;
	public UISprite SpriteBg;
	public UISprite PanelSprite;
	public UIGrid PriceGrid;
	public UILabel NameLabel;
	public Transform TrainButton;
	public PhraseLabel TrainLabel;
	public PhraseLabel PriceLabel;
	public UISprite ItemSprite;
	public UILabel ProduceTimeLabel;

	public FactoryItemStat[] ItemStats;
	public UILabel          MaxItemStatLabel;

	public Transform SellGrayButton;
	public UILabel   SellGrayLabel;
	public Transform SellButton;
	public UILabel   SellLabel;
	public PhraseLabel SellInfo;

	public Transform UnitList;
	public UISprite LeftArrow;
	public UISprite RightArrow;

	public GameObject UnitPrefab;
	public GameObject CellPrefab;

	public Transform BottomLeft;
	public Transform BottomRight;

	public GameObject UpgradeOfferRoot;
	public UILabel   UpgradeOfferLabelTime;
	public UILabel   UpgradeOfferLabelPercent;
	public UILabel   UpgradeOfferLabelPrice;
	public UILabel   UpgradeOfferLabelDiamond;

	/// <summary>
	/// Polled every Update to refresh the countdown label; null hides the offer.
	/// </summary>
	private FactoryDiscount _upgradeOfferDiscount;

	void Awake()
	{
		// Tab changes from the profile panels are routed into the CurrentItem setter.
		ProfilePanels.OnTabChanged += OnUnitChanged;
	}

	void OnEnable()
	{
		// The cast yields null when the last opened building is not a factory.
		Building = LocationMapController.LastBuilding as ModelBuildingFactory;
		CacheItems();
		WorldController.I.Scene3dLightEnable = true;
		ItemsRoot.gameObject.SetActive(true);
		Init();
	}

	void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _subscriptions);
		Utils.DisposeAndSetNull(ref _subscriptionsUpdateOfferDiscount);
		_upgradeOfferDiscount = null;

		if (ItemsRoot)
			ItemsRoot.gameObject.SetActive(false);

		if (WorldController.I)
		{
			WorldController.I.Scene3dEnable       = false;
			WorldController.I.Scene3dLightEnable = false;
		}
		ReleaseCache();
		// Runs after the pool is destroyed so assets that only those views referenced can be
		// released.
		Resources.UnloadUnusedAssets();
	}

	private void Init()
	{
		if (!_isStarted)
			return;


		HorPanel.DisableSpring();
		HorPanel.transform.localPosition =  Vector3.zero;

		// Forgets a remembered product that is no longer in the warehouse, for example after it
		// was sold.
		if (Building.LastProduct != null && ModelGame.I.Warehouse.GetUniqueItemById(Building.LastProduct.Item.Id) == null)
			Building.LastProduct = null;


		var item   = Building.LastProduct;
		var cur    = ModelGame.I.Player.CurrentWeapon;
		var second = ModelGame.I.Player.SecondWeapon;


		// The starting item is chosen in this order: the last product, then the second weapon,
		// then the current weapon, then whatever the current view already shows.
		if (item == null && second != null)
			item = Building.GetItems().Find(a => a.Item == second);
		if (item     == null && cur != null)
			item = Building.GetItems().Find(a => a.Item == cur);
		if (item     == null)
			item     = _currentItem ? _currentItem.Model : null;


		Invalidate(item);

		TrainLabel.SetPhrase("BuildImprove");
		SellInfo.SetPhrase("SellWeaponTitle");

		var v = Vector3.zero;
		var left = 70f;
		var w1 = 500f;
		var w2 = 540f;
		// Example with HalfScreenWidth2D = 640: (640 - 500 + 70) / 2 - 640 = -535 for the left
		// block, and below (270 + 70) + (640 - 540 - 70) / 2 = 355 for the right block.
		v.x = ((UICamera.HalfScreenWidth2D - w1 + left) / 2f) - UICamera.HalfScreenWidth2D;
		BottomLeft.localPosition = v;

		v.x = (w2 / 2f + left) + (UICamera.HalfScreenWidth2D - w2 - left) / 2f;
		BottomRight.localPosition = v;

		_subscriptions = new CompositeDisposable();

		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));

		_subscriptions.Add(CommandsStreams.ResChan.Subscribe(OnResourceChange));

		_subscriptions.Add(ModelGame.I.Warehouse.Bag.Subscribe(OnBagChange));
	}

	private void OnBagChange(ReactiveListCommand change, ModelWarehouse.UniqueItem[] items)
	{
		// When the shown item leaves the bag, selection moves left if possible, otherwise to the
		// second view if it is bound, otherwise right.
		if (change == ReactiveListCommand.Remove && _currentItem != null && _currentItem.Model != null && Utils.Contains(items, _currentItem.Model))
		{
			var index = CurrentItemIndex();
			if (index > 0)
			{
				OnLeftClick(gameObject);
			}
			else if (_items.Count >= 2 && _items[1].Model != null)
			{
				var unit = _items[1];
				CurrentItem = unit;
				UpdateUnit(unit, true);
			}
			else
			{
				OnRightClick(gameObject);
			}
		}
	}

	private void CacheItems()
	{
		if (_cacheInit)
			return;

		_cacheInit = true;
		ItemsRoot = Utils.NewGameObj(WorldController.I.Scene3dRoot, "itemsRoot").transform;

		// Builds five views under UnitGrid; ItemsRoot is a separate object under the 3D scene root
		// and is destroyed with the pool.
		for (var i = 0; i < cCacheSize + 3; i++)
		{
			var itemObj = Utils.MakeGameObj(UnitPrefab, UnitGrid.transform);
			var item    = itemObj.GetComponent<BuildingFactoryItem>();
			item.name = "unit" + (i + 1);
			item.Init(this);
			_items.Add(item);
		}
		UnitGrid.Reposition();
	}

	private void ReleaseCache()
	{
		if (!_cacheInit)
			return;

		_cacheInit = false;
		Utils.DestroyAllGameObjectsThenClear(_items);

		if (ItemsRoot)
			Destroy(ItemsRoot.gameObject);
	}

	private void ResetPosition()
	{
		var panel   = HorPanel.GetComponent<UIPanel>();
		var prevRange = panel.clipRange;
		// Clears the clip offset but keeps the clip size, so the scroll returns to the start.
		panel.clipRange = new Vector4(0, 0, prevRange.z, prevRange.w);
		HorPanel.transform.localPosition = new Vector3(0, 0, 0);
	}

	private void UpdateResGrid()
	{
		// Both sell buttons are hidden first; three states follow: a sellable, maxed skill shows
		// the sell UI, an upgradable skill shows price and time, and anything else shows the
		// max-level label.
		SellGrayButton.gameObject.SetActive(false);
		SellButton.gameObject.SetActive(false);

		if (_currentItem == null)
			return;

		var skillCode = GetSelectedSkillCode();
		var skillUpgrade = _currentItem.Model.GetSkillUpgrade(skillCode);

		if (_currentItem.Model.IsSellable && skillUpgrade != null && skillUpgrade.MaxLevelAchieved)
		{
			SellButton.gameObject.SetActive(true);
			PriceGrid.gameObject.SetActive(false);
			TrainButton.gameObject.SetActive(false);

			ProduceTimeLabel.enabled = false;
			MaxItemStatLabel.enabled = false;
			PriceLabel.enabled       = false;
			SellInfo.enabled         = true;

			var price = _currentItem.Model.SellPrice;
			var max   = _currentItem.Model.MaxSellPrice;

			SellLabel.text = ModelGame.I.ServerData.GetPhrase("Deconstruct");
			PriceGrid.gameObject.SetActive(true);
			// The maximum sell price is passed only while IsCanUpgrade holds; otherwise null goes
			// in its place.
			BuildingPolygonController.SetPrice(price, !_currentItem.Model.IsCanUpgrade ? null : max, PriceGrid, CellPrefab, null, false, Constants.ColorsNames.Snow);
		}
		else if (skillUpgrade != null && !skillUpgrade.MaxLevelAchieved)
		{
			PriceGrid.gameObject.SetActive(true);
			TrainButton.gameObject.SetActive(true);
			PriceLabel.SetPhrase("FactoryItemCost");

			BuildingPolygonController.SetPrice(skillUpgrade.GetCurPrice(), PriceGrid, CellPrefab, null, true, Constants.ColorsNames.Snow);
			var time = skillUpgrade.GetCurUpgradeTime();

			ProduceTimeLabel.enabled = true;
			MaxItemStatLabel.enabled = false;
			PriceLabel.enabled       = true;

			// TotalHours is cast instead of using Hours, so durations over a day are not wrapped:
			// 27 h 5 m 3 s gives "27:05:03".
			ProduceTimeLabel.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
			SellInfo.enabled      = false;
		}
		else
		{
			PriceGrid.gameObject.SetActive(false);
			TrainButton.gameObject.SetActive(false);

			PriceLabel.SetPhrase("MaxItemUpgrade");

			ProduceTimeLabel.enabled = false;
			MaxItemStatLabel.enabled = true;
			PriceLabel.enabled       = false;
			SellInfo.enabled         = false;
		}
	}

	private void UpdateUnit(
		BuildingFactoryItem unit,
		bool playVictory
		)
	{
		Utils.SetSprite(ItemSprite, unit.Model.Item.Picture.GetIconNameFromGarbage(string.Empty), true);
		NameLabel.text = unit.Model.Item.Title;

		if ( unit.Model.IsPuton )
		{
			NameLabel.text = NameLabel.text + " " + ModelGame.I.ServerData.GetPhrase("ItemEquipment");
		}

		var skillTuples = ItemDescriptionController.GetSkills(unit.Model.Item);
		for (var i = 0; i < ItemStats.Length; ++i)
		{
			// A stat widget gets no skill, and is hidden, when there are fewer skill tuples than
			// widgets or the tuple is null.
			var skill = i >= skillTuples.Count || skillTuples[i] == null ? null : skillTuples[i].Item1;
			ItemStats[i].gameObject.SetActive(skill != null);
			var skillUpgrade = skill == null ? null : unit.Model.GetSkillUpgrade(skill.Code);

			var barScale = ItemStats[i].Bg.transform.localScale.x;
			// Without upgrade data, the base comes from the tuple's value and current, max and
			// next all collapse to it.
			var baseValue    = skillUpgrade == null ? (skill == null ? 0 : skillTuples[i].Item2.GetValueInt()) : skillUpgrade.GetBaseValue();
			var currentValue = skillUpgrade == null ? baseValue : skillUpgrade.GetCurrentValue();
			var maxValue     = skillUpgrade == null ? currentValue : skillUpgrade.GetMaxValue();
			var nextValue    = skillUpgrade == null ? currentValue : skillUpgrade.GetNextValue();

			var scale = ItemStats[i].Progress.transform.localScale;
			// Example: base 10, current 15, max 30, barScale 200 gives 200 * 5 / 20 = 50; when max
			// equals base the bar is full, which also avoids dividing by zero.
			scale.x = maxValue == baseValue ? barScale : barScale * (currentValue - baseValue) / (float)(maxValue - baseValue);
			ItemStats[i].Progress.transform.localScale = scale;

			if (skill != null)
				ItemStats[i].Init(skill.Code, baseValue, currentValue, nextValue, maxValue);

			ItemStats[i].Icon.text = skill == null ? string.Empty :  skill.GetSymbol();
			ItemStats[i].Title.text = skill == null ? string.Empty : skill.Title;
		}

		// Each newly shown item starts with the first stat widget's skill selected, which also
		// refreshes the price area.
		SelectState(ItemStats[0].SkillCode);

		// Remembered so the next Init reopens on this item.
		Building.LastProduct = unit.Model;
		UpdateOfferDiscount(unit);
	}

	private void UpdateOfferDiscount(BuildingFactoryItem unit)
	{
		// Drops the previous item's discount subscription before touching the new one.
		Utils.DisposeAndSetNull(ref _subscriptionsUpdateOfferDiscount);

		_upgradeOfferDiscount = ModelGame.I.FactoryDiscounts.TouchItem(unit.Model);
		UpgradeOfferRoot.gameObject.SetActive(_upgradeOfferDiscount != null);
		UpdateUpgradeOfferPrice();

		if (_upgradeOfferDiscount != null)
		{
			_subscriptionsUpdateOfferDiscount = new CompositeDisposable();
			_subscriptionsUpdateOfferDiscount.Add(_upgradeOfferDiscount.IsDiscountActive.Subscribe(isActive =>
			                                                                                       {
																									UpgradeOfferRoot.gameObject.SetActive(isActive);
																								}));
		}
	}

	private void InvalidateUnits(ModelWarehouse.UniqueItem current = null)
	{
		var units      = Building.GetItems();
		if (units.Count == 0)
			return;

		if (current == null)
			current = CurrentItem != null && CurrentItem.Model != null ? CurrentItem.Model : units[0];
		var cnt        = units.Count;
		// The current item is located in the full list by Item.Id, not by reference.
		var curItemInd = current == null ? -1 : Utils.IndexOf(units, a => a.Item.Id == current.Item.Id);

		//[0..] [1..] [2..] .. [..cnt-3] [..cnt-2] [..cnt-1]
		var first = Mathf.Clamp(curItemInd - 2, 0, Mathf.Max(cnt - 4 - 1, 0));
		var last  = Mathf.Min(first + 4, (cnt - 1));

		var toChange = new List<MutableTuple<ModelWarehouse.UniqueItem, BuildingFactoryItem>>();
		for (var i = first; i <= last; ++i)
		{
			var newItem = units[i];
			var index   = i - first;
			var curItem = _items[index];
			// A view already bound to the right model needs no work.
			if (curItem.Model == newItem) continue;

			//find cached item or assign (
			var newItemIndex = GetItemIndex(newItem);
			if (index == newItemIndex) continue;

			// If the model is already on another view, the two views swap places instead of
			// reloading; a pending load aimed at the moved view is redirected to curItem, which
			// now sits in its old slot.
			if (newItemIndex != -1)
			{
				//exchange
				var item = _items[newItemIndex];
				var j    = toChange.FindIndex(x => x.Item2 == item);
				if (j != -1)
					toChange[j].Item2 = curItem;

				_items[index]        = item;
				_items[newItemIndex] = curItem;
			}
			else
			{
				// Views with no cached match are queued and loaded after the swaps settle.
				toChange.Add(MutableTuple.Create(newItem, curItem));
			}
		}

		// Names follow the new order, and views past the window are disabled.
		for (var i = 0; i < _items.Count; ++i)
		{
			_items[i].name = "unit" + (i + 1);
			_items[i].SetEnabled(first + i <= last);
		}

		for (var i = 0; i < toChange.Count; ++i)
			toChange[i].Item2.LoadUnit(toChange[i].Item1, i);

		UnitGrid.Reposition();
		// Because cellWidth equals the screen width, shifting by first * cellWidth puts view 0 at
		// the position of unit first.
		UnitGrid.transform.localPosition = new Vector3(first * UnitGrid.cellWidth, 0f, 0f);

		_currentItem = GetUnit(current);

		// Arrow visibility depends on the position in the full item list, not the view index.
		LeftArrow.gameObject.SetActive(curItemInd > 0);
		RightArrow.gameObject.SetActive(curItemInd + 1 < cnt);
	}

	private void AdjustSize()
	{
		var  size = UICamera.ScreenSize2D;

		Utils.StretchSprite(SpriteBg, size);

		PanelSprite.transform.localScale = new Vector3(size.x + 100f, PanelSprite.transform.localScale.y, PanelSprite.transform.localScale.z);

		const float cSkillsHeight = 60f;
		// Height left for the carousel after the bottom panel and a 60-unit skill strip; the clip
		// area and units use half of it.
		var         height        = (size.y - PanelSprite.transform.localScale.y - cSkillsHeight);
		HorPanel.GetComponent<UIPanel>().clipRange = new Vector4(0f, 0, size.x, height/2f);
		ResetPosition();

		UnitGrid.cellWidth = size.x;

		var v = UnitList.transform.localPosition;
		v.y                     = PanelSprite.transform.localScale.y + height/2f - size.y/2f;
		UnitList.transform.localPosition = v;


		v                         = LeftArrow.transform.localPosition;
		v.x                       = -size.x / 2f + 10f;
		LeftArrow.transform.localPosition = v;

		v                         = RightArrow.transform.localPosition;
		v.x                       = +size.x / 2f - 10f;
		RightArrow.transform.localPosition = v;

		foreach (var item in _items)
		{
			item.AdjustSize(size, height);
		}

		UnitGrid.Reposition();
	}

	private void Invalidate(ModelWarehouse.UniqueItem unit = null)
	{
		// Sizing runs first so cellWidth is current before InvalidateUnits positions the grid.
		AdjustSize();
		InvalidateUnits(unit);
		if (_currentItem)
			SelectItem(_currentItem, true);
	}

	void Update()
	{
		if (!_isStarted)
		{
			_isStarted = true;
			Init();
		}

		// Spins 30 degrees per second about the Y axis, scaled by frame time.
		var rot = Quaternion.AngleAxis(-Time.deltaTime * 30, new Vector3(0f, 1, 0f));

		_rot = rot * _rot;
		foreach (var item in _items)
		{
			item.SetRotate(_rot);
		}

		if (_upgradeOfferDiscount != null)
		{
			var s = _upgradeOfferDiscount.DiscountTimeLeft;
			UpgradeOfferLabelTime.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)s.TotalHours, s.Minutes, s.Seconds);
		}
	}

	private void UpdateUpgradeOfferPrice()
	{
		if (_upgradeOfferDiscount != null){
			// Item1 is the price and Item2 the percent; the click handler also uses Item3 as the
			// resource and Item4 in the metric.
			var po = _upgradeOfferDiscount.PriceAndDiscount;
			UpgradeOfferLabelDiamond.text = Constants.IconDiamond;
			UpgradeOfferLabelPrice.text   = po.Item1.ToString();
			UpgradeOfferLabelPercent.text = po.Item2 + "%";
		}
	}

	private void OnResourceChange(Dictionary<Tuple<Item.TypeE>, Tuple<int, int>> obj)
	{
		UpdateResGrid();
	}

	private void OnGUIAfterSwitch(GUIAfterSwitch msg)
	{
		if (msg.Next == GUIType.BuildingFactory)
			WorldController.I.Scene3dEnable = true;
	}

	private void OnUnitChanged(Transform unit)
	{
		// A null tab clears the selection.
		CurrentItem = !unit ? null : unit.GetComponent<BuildingFactoryItem>();
	}

	private void OnSellGrayClick(GameObject sender)
	{
		GUIController.I.ShowMessageBoxText(ModelGame.I.ServerData.GetPhrase("CantDeconstuctPopup"), "Close");
	}

	private void OnSellClick(GameObject sender)
	{
		if (_currentItem != null)
		{
			// The dialog text depends on whether the item can still be upgraded; the sale happens
			// only in the callback passed to the dialog.
			GUIController.I.ShowMessageBox(
				CurrentItem.Model.IsCanUpgrade ? "SellPartialWeaponDialog" : "SellWeaponDialog",
				"No",
				"Yes",
				null,
				() => {_currentItem.Model.Sell();});
		}
	}

	private void OnTrainClick(GameObject sender)
	{
		var skillCode = GetSelectedSkillCode();
		var skillUpgrade = _currentItem.Model.GetSkillUpgrade(skillCode);
		if (skillUpgrade == null)
			return;

		// Leaves the screen only when StartProduce reports success.
		if (Building.StartProduce(skillUpgrade, sender.transform))
			GUIController.I.Back();
	}

	private int CurrentItemIndex()
	{
		return _currentItem != null ? GetItemIndex(_currentItem.Model) : -1;
	}

	private void OnLeftClick(GameObject sender)
	{
		Utils.LogWarning("<<<<<<<<<<<<<<LEFT");
		// Because views are ordered like the item window, the previous view holds the previous
		// item.
		var index = CurrentItemIndex();
		if (index > 0)
		{
			SelectItem(_items[index - 1], false);
		}
	}

	private void OnRightClick(GameObject sender)
	{
		Utils.LogWarning(">>>>>>>>>>>>>RIGHT");
		var index = CurrentItemIndex();
		Utils.LogWarning("index", index);
		// Moving right requires the next view to be bound to an item, since views past the window
		// keep no model.
		if (index != -1 && index + 1 < _items.Count && _items[index + 1].Model != null)
		{
			SelectItem(_items[index + 1], false);
		}
	}

	private void OnStatClick(GameObject sender)
	{
		for (int i = 0; i < ItemStats.Length; ++i)
		{
			// The clicked stat is identified by its Plane object.
			if (sender == ItemStats[i].Plane.gameObject)
			{
				SelectState(ItemStats[i].SkillCode);
				break;
			}
		}
	}

	public void SelectState(string code)
	{
		foreach (var itemStat in ItemStats)
		{
			itemStat.Select(itemStat.SkillCode == code);
		}

		UpdateResGrid();
	}

	private string GetSelectedSkillCode()
	{
		// With no stat selected the empty code goes to GetSkillUpgrade.
		var stat = Utils.Find(ItemStats, x => x.Selected);
		return stat != null ? stat.SkillCode : string.Empty;
	}

	public BuildingFactoryItem CurrentItem
	{
		get
		{
			return _currentItem;
		}
		set
		{
			// Acts only on a real change: rebinds the window around the new item, then refreshes
			// its details.
			if (_currentItem != value)
			{
				_currentItem = value;
				InvalidateUnits(null);
				if (_currentItem)
					UpdateUnit(_currentItem, true);
			}
		}
	}

	private void SelectItem(BuildingFactoryItem value, bool instant)
	{
		if (value != null)
		{
			// Scrolls to the view first; if it is already current, only the details are refreshed,
			// and a null value resets the scroll.
			ProfilePanels.SwitchTab(value.transform, instant);
			if (_currentItem != value)
				CurrentItem = value;
			else if (value)
				UpdateUnit(value, true);
		}
		else
		{
			ResetPosition();
		}
	}

	public BuildingFactoryItem GetUnit(ModelWarehouse.UniqueItem unit)
	{
		// Matches by Item.Id, whereas GetItemIndex matches the model by reference.
		return unit != null ? _items.Find(item => item.Model != null && item.Model.Item.Id == unit.Item.Id) : null;
	}

	public int GetItemIndex(ModelWarehouse.UniqueItem unit)
	{
		return unit == null ? -1 : _items.FindIndex(item => item.Model != null && item.Model == unit);
	}

	internal ModelBuildingFactory Building { get; private set; }
	public Transform ItemsRoot { get; private set; }

	private void OnUpgradeOfferClick(GameObject sender)
	{
		var discount = ModelGame.I.FactoryDiscounts.TouchItem(_currentItem.Model);
		// The discount is fetched again and must still be active when clicked.
		if (discount != null && discount.IsActive)
		{
			GUIController.I.ShowMessageBox(
				"RevengeConfirmation",
				"No",
				"Yes",
				null,
				() =>
					{
						var priceAndDiscount = discount.PriceAndDiscount;
						// Nothing is taken or upgraded unless the warehouse reports the price
						// (amount Item1 of resource Item3) can be paid.
						var transaction = ModelGame.I.Warehouse.QueryTakeResources(Tuple.Create(priceAndDiscount.Item3, priceAndDiscount.Item1));
						if (transaction.IsCanBeDone)
						{
							transaction.Take();
							_currentItem.Model.UpgradeAll();
							UpdateUnit(_currentItem, false);
							discount.WeaponUpgraded();

							_currentItem.Model.OnChanged(ModelWarehouse.UniqueItem.What.Count);
							// The value packs the item id with Item4, for example id 12 and Item4
							// 3 give 12003.
							PlayerActionsLog.AddMetricOidValue(418, _currentItem.Model.Item.Id * 1000 + priceAndDiscount.Item4, priceAndDiscount.Item1);
						}
					});
		}
	}
}
