/*
 * Drives the search window for the mine currently shown. Each switch to SearchWindow runs Init,
 * which reads ModelGame.I.CurrentShownMine and lays out one of three views. A Done mine shows its
 * loot with a 3D renderer and a part count. An InProgress mine shows the timer and a pay-to-finish
 * button, and any other state shows the start price. Update keeps the timer and button text
 * current and goes Back once time runs out; while loot is shown it scrolls the background texture
 * instead. Subscriptions live from OnEnable to OnDisable, and disabling also drops the loot
 * renderer and loot.
 */
using Evolution.Protocols.Locations;
using ServerData;
using Evolution.Util;
using UnityEngine;
using Yarx;
using System;

using System.Linq;
using Assets.Plugins.Common;
using Assets.Plugins.Evolution.GUI.Inventory;
using Assets.Plugins.GameModel;

public class SearchWindowController : MonoBehaviour {

	public float ScrollSpeed = 0.5f;

	public GameObject CanFindGroup;
	public GameObject LootGroup;
	public GameObject ResourceGroup;
	public GameObject BlockGroup;
	public GameObject TimerGroup;

	public UIButton SearchButton;
	public UISlicedSprite SearchButtonBackSprite;
	public UILabel SearchButtonLabel;
	public UIButton RetryButton;
	public UIButton InventoryButton;
	public GameObject ItemPrefab;
	public UIGrid ItemsGrid;
	public UIGrid ResourceGrid;
	public GameObject ResourcePrefab;
	public UILabel TimerLabel;
	public UISlider TimerSlider;
	public UITexture ScrollTexture;
	public UILabel FindInfoLabel;

	private CompositeDisposable _subscription;

	private const string _pricePrefix = "price_";

	/// <summary>
	/// Ensures Update calls Back only once per in-progress showing; Init sets it again.
	/// </summary>
	private bool checkProgress = true;

	internal Mine Mine;
	private Assets.Plugins.GameModel.ModelWarehouse.UniqueItem loot;
	private GameObject _lootRenderer;



	void Start() {
		// On screens shorter than 780 units the window is moved down by 20.
		if (UICamera.ScreenHeight2D < 780) {
			transform.localPosition += (20) * Vector3.down;
		}
	}

	void OnEnable() {
		_subscription = new CompositeDisposable();
		_subscription.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
		_subscription.Add(CommandsStreams.Main.Subscribe<LocationSearchFinish>(OnLocationSearchFinish));
	}

	void OnLocationSearchFinish(LocationSearchFinish msg) {
		
	}

	void OnDisable() {
		Utils.DisposeAndSetNull(ref _subscription);
		DestroyLootRenderer();
		loot = null;
	}

	void OnGUISwitch(GUISwitch msg) {
		if (msg.Next == GUIType.SearchWindow) {
			Init();
		}
	}

	void Init() {
		Mine = ModelGame.I.CurrentShownMine;
		NpcController.Left.Init( ModelGame.I.ServerData.Npcs.FirstOrDefaultValue(v=>v.Image == "Fido"), false);
		if (Mine.State == Mine.StateE.Done) {
			// The loot is taken from the mine here and kept in loot for the inventory button and
			// the texture scroll in Update.
			loot = Mine.GiveLoot();

			// Any earlier preview is destroyed first, so repeated Init calls leave one renderer.
			DestroyLootRenderer();
			_lootRenderer = ((GameObject)Resources.Load("GUI/Search/loot_renderer")).MakeGameObj();
			if (_lootRenderer == null) throw new NullReferenceException("_lootRenderer");
			_lootRenderer.name = "_loot_renderer";
			var item = loot.Item;
			_lootRenderer.GetComponent<SearchLootModelController>().Init(item);
			var finded = ModelGame.I.Warehouse.GetItemPartsCount(item);
			var total = item.Parts;
			// Found parts are clamped to the total; e.g. 3 of 3 shows the completion phrase and
			// item title, while 1 of 3 shows the phrase followed by "( 1/3 )".
			if (finded >= total) {
				finded = total;
				FindInfoLabel.text = ModelGame.I.ServerData.GetPhrase("SearchCompleteItem") + " " + item.Title;
			} else {
				FindInfoLabel.text = "{2}  ( {0}/{1} )".F(finded, total, ModelGame.I.ServerData.GetPhrase("MineItemFinded"));
			}

			LootGroup.ShowWidgetsRecursively(true);
			CanFindGroup.ShowWidgetsRecursively(false);
			// Retry is enabled only while the mine still has something left to find.
			RetryButton.SetButtonEnabled(Constants.ColorsNames.ButtonGreenText, !Mine.IsEmpty);
		} else {
			SearchButton.isEnabled = true;
			SearchButtonBackSprite.SetSprite("button_green", true);
			SearchButtonLabel.color = (Color)Constants.ColorsValues[Constants.ColorsNames.ButtonGreenText];
			// Existing item slots are cleared before the drop list is rebuilt.
			while (ItemsGrid.transform.childCount > 0) {
				ItemsGrid.transform.GetChild(0).gameObject.gameObject.Eliminate();
			}
			if (Mine.State == Mine.StateE.InProgress) {
				LootGroup.ShowWidgetsRecursively(false);
				CanFindGroup.ShowWidgetsRecursively(true);
				ResourceGroup.ShowWidgetsRecursively(false);
				BlockGroup.ShowWidgetsRecursively(false);
				TimerGroup.ShowWidgetsRecursively(true);
				checkProgress = true;
				SetButtonText(SearchButton, SearchButtonLabel,SearchButtonBackSprite, ModelGame.I.ServerData.GetPhrase("SearchDontWait") + ModelGame.I.GetTimeCostInTimeOrDiamondsText( Mine.TimeLeft) );
			} else {
				ModelGame.I.Dialogs.CheckDialogSearchPointFirstOpen(true);
				LootGroup.ShowWidgetsRecursively(false);
				CanFindGroup.ShowWidgetsRecursively(true);
				BlockGroup.ShowWidgetsRecursively(false);
				TimerGroup.ShowWidgetsRecursively(false);
				ShowPrice(Mine.Point.Price);
				ResourceGroup.ShowWidgetsRecursively(true);
				SetButtonText(SearchButton, SearchButtonLabel,SearchButtonBackSprite, ModelGame.I.ServerData.GetPhrase("StartSearch"));
			}

			var partsText = ModelGame.I.ServerData.GetPhrase("HasParts");
			// One slot per drop item; completed items show the check texture on a "BackBuy"
			// background, others show found/total parts clamped to the total.
			for (var i = 0; i < Mine.DropItems.Count; i++) {
				var dropItem = Mine.DropItems[i];
				var item = ItemPrefab.MakeGameObj();
				item.name = "SearchItem" + i;
				item.transform.parent = ItemsGrid.transform;
				item.transform.localPosition = Vector3.one;
				item.transform.localScale = Vector3.one;

				var doneTexture = item.transform.FindChildByName("OkTexture", true).GetComponent<UITexture>();
				var imageSprite = item.transform.FindChildByName("image", true).GetComponent<UISprite>();
				imageSprite.SetSprite(dropItem.Item.Picture.GetIconNameFromGarbage(), true);
				var backgroundSprite = item.transform.FindChildByName("background", true).GetComponent<UISprite>();
				var text = item.transform.FindChildByName("text", true).GetComponent<UILabel>();
				if (ModelGame.I.Warehouse.GetItemPartsCount(dropItem.Item) != dropItem.Item.Parts) {
					backgroundSprite.SetSprite("search_search_slot", true);
					text.enabled = true;
					doneTexture.enabled = false;
					var finded = ModelGame.I.Warehouse.GetItemPartsCount(dropItem.Item);
					var total = dropItem.Item.Parts;
					if (finded > total) finded = total;
					text.text = "{2} {0}/{1}".F(finded, total, partsText);
				} else {
					text.enabled = false;
					doneTexture.enabled = true;
					backgroundSprite.SetSprite("BackBuy", true);
				}
			}
			// Grid repositioning waits one frame, while the parent shift below is applied at once.
			StartCoroutine(Utils.DoFramesLater(this, 1, () => ItemsGrid.Reposition()));
			var itemsParent = ItemsGrid.transform.parent;
			// The parent moves left by half the distance between the first and last cell centres
			// to centre the row, e.g. 3 items with cellWidth 100 give x = -100.
			itemsParent.localPosition = new Vector3(-ItemsGrid.cellWidth * 0.5f * (Mine.DropItems.Count - 1), itemsParent.localPosition.y, itemsParent.localPosition.z);
		}
	}

	/// <summary>
	/// The button grows with its text: printed width times label scale, plus 40, is applied to both
	/// the collider and the back sprite.
	/// </summary>
	private void SetButtonText(UIButton button, UILabel label, UISprite backSprite, string text) {
		label.text = text;
		var width = label.font.CalculatePrintedSize(text, true, UIFont.SymbolStyle.Colored).x * label.transform.localScale.x;
		button.GetComponent<BoxCollider>().size = new Vector3(width + 40, button.GetComponent<BoxCollider>().size.y, 1);
		backSprite.transform.localScale = new Vector3(width + 40, backSprite.transform.localScale.y, backSprite.transform.localScale.z);
	}

	/// <summary>
	/// Rebuilds the price grid and returns false if the warehouse holds less than needed of any
	/// non-Time resource; Time entries are never checked and get a "__" name prefix.
	/// </summary>
	private bool ShowPrice(BagElement[] price) {
		var result = true;
		while (ResourceGrid.transform.childCount > 0) {
			ResourceGrid.transform.GetChild(0).gameObject.gameObject.Eliminate();
		}
		foreach (var element in price) {
			var resourceGo = ResourcePrefab.MakeGameObj();
			resourceGo.transform.parent = ResourceGrid.transform;
			resourceGo.transform.localScale = Vector3.one;
			resourceGo.name = (element.Item.Type == Item.TypeE.Time ? "__" : string.Empty) + element.Item.Type.IconName();
			resourceGo.GetComponent<ResourceCounterController>().SetItemCount(element.Item, element.Count, 0, true);

			if (element.Item.Type != Item.TypeE.Time && ModelGame.I.Warehouse.GetCountableById(element.Item).Count.CurrentValue < element.Count) {
				result = false;
			}
		}
		ResourceGrid.Reposition();
		ResourceGrid.BroadcastMessage("MarkAsChanged");
		return result;
	}

	void Update() {
		if (Mine != null && Mine.State == Mine.StateE.InProgress) {
			TimerLabel.text = "{0:00}:{1:00}:{2:00}".F(Mine.TimeLeft.Hours, Mine.TimeLeft.Minutes, Mine.TimeLeft.Seconds);
			TimerSlider.sliderValue = Mine.Progress01;
			SetButtonText(SearchButton, SearchButtonLabel,SearchButtonBackSprite, ModelGame.I.ServerData.GetPhrase("SearchDontWait") + ModelGame.I.GetTimeCostInTimeOrDiamondsText(Mine.TimeLeft));
			if (checkProgress) {
				// Back is triggered only when under a second remains and this window is still the
				// current GUI.
				if (Mine.TimeLeft.TotalSeconds < 1 && GUIController.I.CurrentGUI == GUIType.SearchWindow) {
					checkProgress = false;
					GUIController.I.Back(false);
				}
			}
		} else {
			if (loot != null) {
				var rect = ScrollTexture.uvRect;
				// Dividing by timeScale keeps scrolling at ScrollSpeed per unscaled second, e.g.
				// timeScale 0.5 and deltaTime 0.01 add 0.02 × 0.5 = 0.01; a zero timeScale uses 1
				// to avoid dividing by zero.
				rect.x += ScrollSpeed * (Time.deltaTime / (Time.timeScale > 0 ? Time.timeScale : 1));
				ScrollTexture.uvRect = rect;
			}
		}
	}

	private void OnSearchButtonClick() {
		// When every squad is busy, a buy-squad offer appears if fewer than 2 squads are owned, or
		// else a max-squads message, and the search does not start.
		if (Mine.State == Mine.StateE.Wait) {
			var squads = ModelGame.I.SearchQuads;
			var hasEmpty = squads.InWorkCount < squads.SearchSquadCount;
			if (hasEmpty == false) {
			    bool buyNew = squads.SearchSquadCount < 2;
			    if (buyNew) {
                    string loc = string.Empty;
                    GUIController.I.ShowMessageBoxText(ModelGame.I.ServerData.GetPhrase("SearchBuySquad"),
                        ModelGame.I.ServerData.GetPhrase("Cancel"),
                        ModelGame.I.ServerData.GetPhrase("Buy") + " " + loc,
                        null, () => {
					        ModelGame.I.SearchQuads.BuySearchSquad();
					        }, false, false, GUIController.CalculateScreenPoint(SearchButton.gameObject));
			    } else {
                    GUIController.I.ShowMessageBoxText(ModelGame.I.ServerData.GetPhrase("SearchMaxSquad"),
                        ModelGame.I.ServerData.GetPhrase("Cancel"),
                        null, false, GUIController.CalculateScreenPoint(SearchButton.gameObject));
                }
				return;
			}

			// If StartSearch fails nothing changes; on success Init redraws and GUIFinishSwitch is
			// published now and again through a zero-delay coroutine.
			if (!Mine.StartSearch()) {
				return;
			}
			Init();
			CommandsStreams.Main.OnNext(new GUIFinishSwitch());
			Utils.StartDelayedCoroutine(this, 0.0f, () => {
				CommandsStreams.Main.OnNext(new GUIFinishSwitch());
			});
		} else if (Mine.State == Mine.StateE.InProgress) {
			// After paying to finish, the window goes Back except during a tutorial, and the view
			// then goes to the mine.
			if (Mine.BuySearchTime()) {
				if (!TutorialsController.I.IsTutorNow) {
					GUIController.I.Back(false);
				}
				ModelGame.I.GoToLazy(Mine);
			}
			return;
		}
	}

	/// <summary>
	/// Does nothing until loot exists; otherwise it opens the profile and publishes the loot item
	/// to the inventory channel.
	/// </summary>
	private void InventoryButtonOnClick() {
		if (loot == null) return;
		GUIController.I.Switch(GUIType.Profile, false);

		var msg = new ShowItemMessage(loot);
		InventoryController2.ShowItemChan.OnNext(msg);
	}
	
	private void RetryButtonOnClick() {
		// While the mine still has items the window is opened again; otherwise it goes Back.
		if (!Mine.IsEmpty) GUIController.I.Switch(GUIType.SearchWindow, false);
		else GUIController.I.Back(false);
	}

	private void DestroyLootRenderer() {
		if (_lootRenderer != null) {
			Destroy(_lootRenderer);
			_lootRenderer = null;
		}
	}
}
