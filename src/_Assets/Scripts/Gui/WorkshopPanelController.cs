/*
 * Builds and keeps the scrollable list of items for the workshop building being viewed, with an
 * optional favourites filter. When the GUI switches into the workshop from anywhere but the bank,
 * Init takes the model from LocationMapController.LastBuilding. UpdateEntryList then drops sold
 * items, creates, reinitialises or destroys one entry per model item, and calls
 * FilterAndReposition. FilterAndReposition shows or hides entries, sizes the clip panel and scroll
 * bar to the screen height, and restores the scroll position. OnDisable saves that position to
 * Model.LastItemPos. Entries live in a static set that OnDestroy clears.
 */
using System.Collections.Generic;
using System.Linq;
using Evolution.GameModel;
using Evolution.GameModel.Technologies;
using UnityEngine;
using Yarx;

public class WorkshopPanelController : MonoBehaviour {
	/// <summary>
	/// Entry count at which the favourites filter becomes available.
	/// </summary>
	public const int SIX_ENTRIES_MIN = 6;
	const string FILTER_ON = "ArsenalFilterON";
	const string FILTER_OFF = "ArsenalFilterOFF";
	const string FILTER_HELP = "ArsenalFilterHelp";
	const string FILTER_NEED_FAVORITES = "ArsenalFilterNeedFavorites";

	public UIGrid ItemsList;
	public GameObject ItemElementPrefab;
	public UIDraggablePanel ClippingPanel;
	public UIPanel GridPanel;
	public UISprite TopBack;
	public UIScrollBar Scroll;
	public GameObject FilterRoot;
	public UILabel FilterHelp;
	public UILabel FilterButtonLabel;
	public Transform DraggableRoot;

	readonly Vector3 _filteredRoot = new Vector3(0, -110, 0);

	/// <summary>
	/// Static, so it is shared by every panel and readable from the static FilterAvailable.
	/// </summary>
	static readonly HashSet<WorkshopItemController> _activeEntries = new HashSet<WorkshopItemController>();

	CompositeDisposable _subscriptions;
	internal ModelBuildingWorkshop Model;

	void OnFilterButton(GameObject button) {
		// Turning the filter on with no favourites shows a message instead; turning it off is
		// always allowed.
		if (!ModelGame.I.Warehouse.ArsenalFavoritedEnabled && ModelGame.I.Warehouse.ArsenalFavorited.Count == 0) {
			GUIController.I.ShowMessageBox(FILTER_NEED_FAVORITES, "Close");
			return;
		}

		ModelGame.I.Warehouse.ArsenalFavoritedEnabled = !ModelGame.I.Warehouse.ArsenalFavoritedEnabled;
		string toggleKey = ModelGame.I.Warehouse.ArsenalFavoritedEnabled ? FILTER_ON : FILTER_OFF;
		FilterButtonLabel.text = ModelGame.I.ServerData.GetPhrase(toggleKey);

		// Passing true drops the saved scroll position, so the list starts at the top after a
		// toggle.
		FilterAndReposition(true);
	}

	public static bool FilterAvailable {
		// The assignment latches the flag: once six or more entries have existed, the filter stays
		// available even if the count later drops to four.
		get { return ModelGame.I.Warehouse.ArsenalFavoritedWasShown = ModelGame.I.Warehouse.ArsenalFavoritedWasShown || _activeEntries.Count >= SIX_ENTRIES_MIN; }
	}

	void OnEnable() {
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));

		FilterHelp.text = ModelGame.I.ServerData.GetPhrase(FILTER_HELP);
		string toggleKey = ModelGame.I.Warehouse.ArsenalFavoritedEnabled ? FILTER_ON : FILTER_OFF;
		FilterButtonLabel.text = ModelGame.I.ServerData.GetPhrase(toggleKey);
	}

	void OnDisable() {
		if (Model != null) {
			Model.LastItemPos = ClippingPanel.transform.localPosition.y;
		}
		_subscriptions.Dispose();
		_subscriptions = null;
	}

	void OnDestroy() {
		_activeEntries.Clear();
	}

	void OnGUISwitch(GUISwitch msg) {
		// Returning to the workshop from the bank skips the rebuild and keeps the entries and
		// scroll position as they were.
		if (msg.Next == GUIType.BuildingWorkshop && msg.Current != GUIType.Bank) {
			Init();
		}
	}

	void InitEntry(int index, ModelBuildingWorkshop.Item item) {
		// Only incomplete discoveries count. The loop stops at the first one whose owner is
		// unavailable; titles of those checked before it are collected, each followed by a space.
		List<DiscoveryItem> technologies = ModelGame.I.TechTree.GetItemDiscoveryList(item.WorkshopItem.Item, SelectionType.OnlyIncompleted);
		bool anyRequirementNotMet = false;
		System.Text.StringBuilder techList = new System.Text.StringBuilder(512);
		if (technologies.Count != 0) {
			for (int j = 0; j < technologies.Count; j++) {
				if (!technologies[j].Owner.CheckAvailable(true)) {
					anyRequirementNotMet = true;
					break;
				}
				techList.Append(technologies[j].Owner.Title).Append(' ');
			}
		}
		// An existing entry is matched by reference to the model item.
		WorkshopItemController entry = _activeEntries.FirstOrDefault(x => x.MBWItem == item);
		if (anyRequirementNotMet) {
			ObliterateEntry(entry, item);
			return;
		}
		// Items other than consumables are dropped once the bag already holds them or their
		// upgrade.
		if (!item.WorkshopItem.Item.Type.IsRashodka() && ModelGame.I.Warehouse.BagContainsItemOrUpgrade(item.WorkshopItem.Item)) {
			ObliterateEntry(entry, item);
			return;
		}

		GameObject newEntry;
		if (entry == null) {
			newEntry = Utils.MakeGameObj(ItemElementPrefab, ItemsList.transform);
			entry = newEntry.GetComponent<WorkshopItemController>();
			_activeEntries.Add(entry);
		}
		bool two = ModelGame.I.TechTree.CheckItemAv(item.WorkshopItem.Item);
		entry.Init(item, Model.ViewedLevel, this, two, techList);
		// Names fall as the index rises: index 0 gives quest_00999999 and index 3 gives
		// quest_00999996.
		entry.name = Utils.F("quest_{0:D8}", 999999 - index);
	}

	void ObliterateEntry(WorkshopItemController entry, ModelBuildingWorkshop.Item mbwItem) {
		// The favourite is cleared even when no entry exists for the item.
		ModelGame.I.Warehouse.ArsenalFavorited.Remove(mbwItem.WorkshopItem.Item.Id);
		if (entry != null) {
			_activeEntries.Remove(entry);
			// Destroy takes effect at the end of the frame, so the entry is detached and
			// deactivated first to keep it out of this frame's grid layout.
			entry.transform.parent = null;
			entry.gameObject.SetActive(false);
			Destroy(entry.gameObject);
		}
	}

	void UpdateEntryList() {
		// The array copy lets ObliterateEntry remove from the set while the loop runs.
		foreach (var entry in _activeEntries.ToArray()) {
			if (ModelGame.I.Warehouse.IsSelled(entry.MBWItem.WorkshopItem.Item)) {
				ObliterateEntry(entry, entry.MBWItem);
			}
		}
		int i = 0;
		foreach (ModelBuildingWorkshop.Item item in Model.Items) {
			InitEntry(i, item);
			i++;
		}
		FilterAndReposition(false);
	}

	public const float INVALID_POS = 0f - 1e7f;

	void FilterAndReposition(bool resetPosition = false) {
		bool useFilter = FilterAvailable;
		FilterRoot.SetActive(useFilter);
		// Space reserved above the list is larger when the filter bar shows. With a screen height
		// of 768 and the filter on, the clip height is 768 - 260 = 508, centred at y -254.
		float offsetHeight = !useFilter ? 150 : 260;
		DraggableRoot.transform.localPosition = !useFilter ? new Vector3() : _filteredRoot;

		bool useNewFilter = useFilter && ModelGame.I.Warehouse.ArsenalFavoritedEnabled;
		foreach (var entry in _activeEntries) {
			var item = entry.MBWItem;
			var isFavorite = ModelGame.I.Warehouse.ArsenalFavorited.Contains(item.WorkshopItem.Item.Id);
			var isShown = !useNewFilter || isFavorite;

			entry.SetFavLook(useFilter && isFavorite);

			// Each entry is reattached and zeroed so that ItemsList.Reposition lays out all rows
			// afresh.
			entry.transform.parent = ItemsList.transform;
			entry.transform.localPosition = Vector3.zero;
			entry.gameObject.SetActive(isShown);
		}

		var clipRange = GridPanel.clipRange;

		clipRange.w = UICamera.ScreenHeight2D - offsetHeight;
		GridPanel.clipRange = new Vector4(clipRange.x, -clipRange.w / 2f, clipRange.z, clipRange.w);

		var scale = Scroll.background.transform.localScale;
		scale.y = clipRange.w;
		Scroll.background.transform.localScale = scale;

		clipRange = GridPanel.transform.localPosition;
		clipRange.x = clipRange.y = 0f;
		GridPanel.transform.localPosition = clipRange;

		ItemsList.Reposition();
		ClippingPanel.ResetPosition();
		if(resetPosition) Model.LastItemPos = INVALID_POS;
		// INVALID_POS means no saved position; otherwise the panel is moved back to the saved y.
		if (Model.LastItemPos > INVALID_POS) {
			scale = ClippingPanel.transform.localPosition;
			scale.y = Model.LastItemPos;
			ClippingPanel.transform.localPosition = scale;

			clipRange = ClippingPanel.panel.clipRange;
			// The clip moves opposite to the panel so the same rows stay visible: with a saved y
			// of 300 and a height of 508, clip y = -300 - 254 = -554.
			clipRange.y = - Model.LastItemPos - clipRange.w / 2;
			ClippingPanel.panel.clipRange = clipRange;
		}
		Scroll.ForceUpdate();

	}

	void Init() {
		// Casts the last opened building to the workshop model.
		Model = (ModelBuildingWorkshop)LocationMapController.LastBuilding;
		UpdateEntryList();
	}
}
