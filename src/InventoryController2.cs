/*
 * Keeps a Unity UI list of weapon and armor entries in step with the warehouse bag, and places
 * each item in one of three panel/grid pairs: pistols, other weapons, or armor. Start subscribes
 * InventoryObserver to the bag's list commands and to several command streams. A new bag or a
 * storage change replaces the bag subscription. When the Profile GUI finishes opening, the panels
 * are reset, ShowItem is subscribed to ShowItemChan, and the view scrolls to ScrollTarget or to
 * the tab's last selection. OnSelectEntry keeps one selected entry per slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Evolution.GUI.Inventory;
using static Assets.Plugins.GameModel.ModelWarehouse;
using ServerData;
using Evolution.Protocols;
using Evolution.Util;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Yarx.Subjects;
using Action = System.Action;
using Type = Assets.Plugins.Evolution.GUI.Inventory.InventoryControllerMessage.TagE;
using Object = UnityEngine.Object;

public partial class InventoryController2 : MonoBehaviour
{
	/// <summary>
	/// Bag subscription. It is disposed before each resubscribe, so only one observer ever feeds
	/// _entries.
	/// </summary>
	private IDisposable _bagSubscription;
	/// <summary>
	/// Command-stream subscriptions made in Start and disposed in OnDestroy.
	/// </summary>
	private CompositeDisposable _subscriptions;
	/// <summary>
	/// Exists only while the Profile GUI is current and is null otherwise. Disposing it also pushes
	/// null into ShowItemChan.
	/// </summary>
	private CompositeDisposable _subscriptions2;

	/// <summary>
	/// Holds at most one entry per item Id, because AddItem updates an existing entry instead of
	/// adding a second one.
	/// </summary>
	public readonly List<InventoryEntry> _entries = new List<InventoryEntry>();

	public UIDraggablePanel HorizontalScrollPanel;
	public UIDraggablePanel DraggablePanelArmor;
	public UIGrid GridArmor;
	public UIDraggablePanel DraggablePanelWeapon;
	public UIGrid GridWeapon;
	public UIDraggablePanel DraggablePanelWeapon2;
	public UIGrid GridWeapon2;
	public GameObject InventoryEntryPrefab;

	/// <summary>
	/// Current selection per slot, written only by OnSelectEntry. Reopening Profile scrolls back to
	/// the entry for the active tab.
	/// </summary>
	public InventoryEntry LastSelectedArmor;
	public InventoryEntry LastSelectedWeapon1;
	public InventoryEntry LastSelectedWeapon2;

	public readonly static UnitySubject<InventoryControllerMessage> Chan = new UnitySubject<InventoryControllerMessage>();
	/// <summary>
	/// Starts at null, which ShowItem ignores.
	/// </summary>
	public readonly static UnityBehavior<ShowItemMessage> ShowItemChan = new UnityBehavior<ShowItemMessage>(null);
	/// <summary>
	/// Consumed once: the Profile-open handler clears it before showing the item.
	/// </summary>
	public static UniqueItem ScrollTarget;

	/// <summary>
	/// Set in Start and cleared in OnDestroy.
	/// </summary>
	public static InventoryController2 I
	{
		get;
		private set;
	}

	/// <summary>
	/// Looks up the entry by item Id, selects it, and springs its panel so the entry is in view.
	/// During the pistol put-on tutorial it also points the tutorial at a pistol's wear button.
	/// </summary>
	private void ShowItem(ShowItemMessage showItemMessage)
	{
		if (showItemMessage == null)
			return;

		var uitem = showItemMessage.Uitem;

		if (uitem == null)
			return;

		var entry = _entries.FirstOrDefault(ie => ie.GetUniqueItem().Item.Id == uitem.Item.Id);

		if (entry != null)
		{
			OnSelectEntry(entry);
			var pgPair = GetPanelGrid(entry.GetUniqueItem().Item);
			var panel = pgPair.Item1.GetComponent<UIPanel>();
			Transform lastChild = null;
			string name = "inv_0";

			// Takes the child whose name sorts highest by string comparison above "inv_0" as the
			// bottom row.
			foreach (Transform child in pgPair.Item2.transform)
			{
				if (child.name.CompareTo(name) > 0)
				{
					name = child.name;
					lastChild = child;
				}
			}

			if (lastChild != null)
			{
				var ibSize = entry.ItemBack.localScale;
				var entryH = ibSize.y;
				// Worked example: clip height 400 gives minPos 200. With entry height 100 and the
				// last child at y -900, maxPos is 850. An entry at y -300 gives yPos 350. If the
				// last child sits at y -100, maxPos falls back to 200 and the panel stays at the
				// top.
				var minPos = panel.clipRange.w/2;
				var bottomBorder = lastChild.transform.localPosition;
				var maxPos =  Mathf.Max(-bottomBorder.y - (entryH/2), minPos);
				var yPos = Mathf.Clamp(-entry.transform.localPosition.y + (entryH/2), minPos, maxPos);

				SpringPanel.Begin(pgPair.Item1.gameObject, yPos*Vector3.up, 13, false, 0.1f, false);
			}

			// Targets the first pistol in this grid that is not put on.
			if (TutorialsController.I.IsTutorialInProgress("TutorialInventoryPuton"))
			{
				var lastTutorialEntries = pgPair.Item2.gameObject.GetComponentsInChildren<InventoryEntry>(true);
				InventoryEntry tutorialEntry = null;
				GameObject tutorialWearButton = null;

				foreach (var lastTutorialEntry in lastTutorialEntries)
				{
					var ui = lastTutorialEntry.GetUniqueItem();

					if (!ui.IsPuton && ui.Item.GetWeaponType() == WeaponE.Pistol)
					{
						tutorialWearButton = lastTutorialEntry.WearButton.gameObject;
						tutorialEntry = lastTutorialEntry;
						break;
					}
				}

				if (tutorialWearButton != null)
				{
					// An entry whose wear button is inactive is selected before the tutorial
					// targets the button.
					if (!tutorialWearButton.activeInHierarchy)
					{
						Debug.LogWarning("Fuck!!! It not active! --> " + tutorialEntry.GetUniqueItem().Item.Title);
						OnSelectEntry(tutorialEntry);
					}

					TutorialsController.I.IsTargeted = true;
					TutorialsController.I.TutorialWindow.SetTutorialElement(tutorialWearButton, true, false, GestureManager.GestureType.SwipeDown);

					// Draggable contents under the button are disabled while the tutorial points
					// at it.
					foreach (var draggable in tutorialWearButton.GetComponentsInChildren<ProfileDraggableContents>())
					{
						draggable.enabled = false;
					}
				}
				else
				{
				    // With no pistol candidate, the tutorial window is hidden and the tutorial is
				    // finished.
				    TutorialsController.I.TutorialWindow.HideTutorialWindow();
				    TutorialsController.I.FinishTutorial("TutorialInventoryPuton", false);
					Debug.LogError("Tutrial Element was not found (InventoryEntry) --> " + entry.GetUniqueItem().Item.Title);
				}
			}
		}
		else
		{
			Debug.LogError("[FUCKUP]" + uitem);
		}
	}

	/// <summary>
	/// Add and Remove read only uniqueItems[0]. AddRange does not reset the panels. An unknown
	/// command throws.
	/// </summary>
	private void InventoryObserver(ReactiveListCommand reactiveListCommand, UniqueItem[] uniqueItems)
	{
		switch (reactiveListCommand)
		{
			case ReactiveListCommand.NewList:
				CreateInventory(uniqueItems);
				ResetAllPanels();
			break;
			case ReactiveListCommand.Add:
				AddItem(uniqueItems[0]);
			break;
			case ReactiveListCommand.AddRange:
				AddItems(uniqueItems);
			break;
			case ReactiveListCommand.Remove:
				RemoveItem(uniqueItems[0]);
				ResetAllPanels();
			break;
			case ReactiveListCommand.Clear:
				ClearItems();
				ResetAllPanels();
			break;
			default:
			    throw new ArgumentOutOfRangeException("reactiveListCommand");
		}
	}

	/// <summary>
	/// Builds from ModelGame's full item list, not from the passed array. Items that fail the
	/// tech-tree check are skipped. Only items the warehouse returns a unique item for reach
	/// AddItem.
	/// </summary>
	private void CreateInventory(UniqueItem[] uniqueItems)
	{
		ClearItems();

		foreach (var item in ModelGame.I.ServerData.AllUniqueItemsInGame)
		{
			if (!ModelGame.I.TechTree.CheckItemAv(item.Item)) continue;

			var uitem = ModelGame.I.Warehouse.GetUniqueItem(item.Item);

			if (uitem == null)
			{
				if (ModelGame.I.ServerData.StoreInvs.FirstOrDefaultValue(a => a.Item.Id == item.Item.Id) == null)
						continue;

				var good = ModelGame.I.ServerData.StoreGoods.FirstOrDefaultValue(a => a.Item.Id == item.Item.Id);

				if (good != null && good.TraderGood)
						continue;

				// Walks the Upgrade chain until it reaches null, and flags the item if any later
				// upgrade is owned.
				var it = item.Item.Upgrade;
				var flag = false;

				for (; it != null; it = it.Upgrade)
				{
					if (ModelGame.I.Warehouse.GetUniqueItem(it) != null)
					{
						flag = true;
						break;
					}
				}

				if (flag) continue;
			}

			if (uitem != null)
				AddItem(uitem);
		}
	}

	/// <summary>
	/// Detaches and eliminates every entry before emptying the list.
	/// </summary>
	private void ClearItems()
	{
		foreach (var inventoryEntry in _entries)
		{
			EliminateInventoryEntry(inventoryEntry);
		}

		_entries.Clear();
	}

	/// <summary>
	/// Matches by reference, unlike AddItem's Id match. An unknown item is ignored.
	/// </summary>
	private void RemoveItem(UniqueItem uniqueItem)
	{
		var inventoryEntry = _entries.Find(e => e.GetUniqueItem() == uniqueItem);
		if (inventoryEntry == null) return;
		_entries.Remove(inventoryEntry);
		EliminateInventoryEntry(inventoryEntry);
	}

	private void AddItems(UniqueItem[] uniqueItems)
	{
		foreach (var item in uniqueItems)
		{
			AddItem(item);
		}
	}

	/// <summary>
	/// Accepts only Weapon and Armor. Abilities are dropped silently, while Equipment, Helm and any
	/// other type are logged and dropped.
	/// </summary>
	internal void AddItem(UniqueItem uniqueItem)
	{
		if (uniqueItem.Item.Type.IsAbility()) return;

		if (uniqueItem.Item.Type == Item.TypeE.Equipment)
		{
			Debug.LogWarning("FAIL: " + uniqueItem);
			return;
		}

		if (uniqueItem.Item.Type == Item.TypeE.Helm)
		{
			Debug.LogWarning("Helm is depricated: " + uniqueItem);
			return;
		}

		if (uniqueItem.Item.Type != Item.TypeE.Weapon && uniqueItem.Item.Type != Item.TypeE.Armor)
		{
			Debug.LogWarning("Achtung item try to go to inventory : "+uniqueItem);
			return;
		}

		var entry = _entries.Find(x => x.GetUniqueItem().Item.Id == uniqueItem.Item.Id);
		if (entry == null)
		{
			// A new item Id gets a new entry, parented under the grid its type selects.
			var pg = GetPanelGrid(uniqueItem);

			var entryObj = Utils.MakeGameObj(InventoryEntryPrefab);
			entry = entryObj.GetComponent<InventoryEntry>();
			entry.owner = this;
			entry.ownerPanel = pg.Item1;

			entry.transform.parent = pg.Item2.transform;
			// Scale is reset to one and z to zero so the entry lies flat in the grid's plane.
			entry.transform.localScale = Vector3.one;
			var entryPos = entry.transform.localPosition;
			entryPos.z = 0;
			entry.transform.localPosition = entryPos;

			_entries.Add(entry);
			// Passes the horizontal panel and the owning panel to every OnSetPanels receiver in
			// the new object.
			var tupl = Tuple.Create(HorizontalScrollPanel, pg.Item1);
			if (tupl != null)
				entryObj.BroadcastMessage("OnSetPanels", tupl, SendMessageOptions.DontRequireReceiver);

			// Marks the grid for repositioning. A weapon marks both weapon grids, since pistols
			// and other weapons use different ones.
			switch (uniqueItem.Item.Type)
			{
				case Item.TypeE.Armor:
					GridArmor.repositionNow = true;
					break;
				case Item.TypeE.Weapon:
					GridWeapon.repositionNow = true;
					GridWeapon2.repositionNow = true;
					break;
				default:
					break;
			}

			entry.SetUniqueItem(uniqueItem);

			// An item that is already put on becomes its slot's selection.
			if (uniqueItem.IsPuton)
				OnSelectEntry(entry);
		}
		else
		{
			// A known Id only refreshes the entry's item.
			entry.SetUniqueItem(uniqueItem);
		}
	}

	private void EliminateInventoryEntry(InventoryEntry inventoryEntry)
	{
		// Detaching first takes the entry out of the grid's children before Eliminate.
		inventoryEntry.transform.parent = null;
		inventoryEntry.Eliminate();
	}

	private Tuple<UIDraggablePanel, UIGrid> GetPanelGrid(UniqueItem uniqueItem)
	{
		// Null is logged and falls back to the armor pair.
		if (uniqueItem == null) 
		{
			Debug.LogError("ArgumentNullException('uniqueItem')");
			return Tuple.Create(DraggablePanelArmor, GridArmor);
		}
			
		return GetPanelGrid(uniqueItem.Item);
	}

	/// <summary>
	/// A pistol maps to the first weapon pair and any other weapon type to the second. Every
	/// non-weapon type maps to armor.
	/// </summary>
	private Tuple<UIDraggablePanel, UIGrid> GetPanelGrid(Item.TypeE type, WeaponE weaponType)
	{
		switch (type)
		{
			case Item.TypeE.Weapon:
				switch (weaponType)
				{
					case WeaponE.Pistol:
						return Tuple.Create(DraggablePanelWeapon, GridWeapon);
					default:
						return Tuple.Create(DraggablePanelWeapon2, GridWeapon2);
				}
			case Item.TypeE.Armor:
				return Tuple.Create(DraggablePanelArmor, GridArmor);
			default:
				return Tuple.Create(DraggablePanelArmor, GridArmor);
		}
	}
	
	private Tuple<UIDraggablePanel, UIGrid> GetPanelGrid(Item item)
	{
		return GetPanelGrid(item.Type, item.GetWeaponType());
	}

	// Use this for initialization
	private void Start ()
	{
		I = this;
		_subscriptions = new CompositeDisposable();
		_bagSubscription = ModelGame.I.Warehouse.Bag.Subscribe(InventoryObserver);
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIFinishSwitch>(OnGUIFinishSwitch));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<PlayerLevelChanged> (OnPlayerLevelChanged));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<WarehouseBagCreated>(OnWarehouseBagCreated));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ServerDataStorageChanged>(OnServerDataStorageChanged));
	}

	private void OnGUIFinishSwitch(GUIFinishSwitch obj)
	{
		// Each time Profile opens, a fresh ShowItemChan subscription is made. Any other GUI
		// disposes it.
		if (GUIController.I.CurrentGUI == GUIType.Profile)
		{
			ResetAllPanels();

			_subscriptions2 = new CompositeDisposable();
			_subscriptions2.Add(ShowItemChan.Subscribe(ShowItem));
			// On dispose, pushes null into ShowItemChan, leaving null as its last value.
			_subscriptions2.Add(new AnonymousDisposable(() => ShowItemChan.OnNext(null)));

			// ScrollTarget takes priority over the active tab's last selection.
			if (ScrollTarget == null)
			{
				switch (ProfileController2.CurrentTab.CurrentValue)
				{
					case ProfileTab.Armor:
						if (LastSelectedArmor != null)
							ShowItem(new ShowItemMessage(LastSelectedArmor.GetUniqueItem()));
					break;
					case ProfileTab.Weapon:
						if (LastSelectedWeapon1 != null)
							ShowItem(new ShowItemMessage(LastSelectedWeapon1.GetUniqueItem()));
					break;
					case ProfileTab.Weapon2:
						if (LastSelectedWeapon2 != null)
							ShowItem(new ShowItemMessage(LastSelectedWeapon2.GetUniqueItem()));
					break;
				}
			}
			else
			{
				var item = ScrollTarget;
				ScrollTarget = null;
				ShowItem(new ShowItemMessage(item));
			}
		}
		else
		{
			Utils.DisposeAndSetNull(ref _subscriptions2);
		}
	}

	private void OnWarehouseBagCreated(WarehouseBagCreated obj)
	{
		// The old bag subscription is dropped before subscribing to the new bag.
		if (_bagSubscription != null)
		{
			_bagSubscription.Dispose();
		}

		_bagSubscription = ModelGame.I.Warehouse.Bag.Subscribe(InventoryObserver);

	}

	void OnDestroy () 
	{
		// Disposes all three subscription holders and clears I.
		_subscriptions.Dispose();
		Utils.DisposeAndSetNull(ref _subscriptions2);

		if (_bagSubscription != null)
		{
			_bagSubscription.Dispose();
		}

		I = null;
	}

	private void OnServerDataStorageChanged(ServerDataStorageChanged storage)
	{
		// A storage change resubscribes exactly as a new bag does.
		if (_bagSubscription != null)
		{
			_bagSubscription.Dispose();
		}

		_bagSubscription = ModelGame.I.Warehouse.Bag.Subscribe(InventoryObserver);
	}

	/// <summary>
	/// Returns the entry with the item's Id only when that item is in the full game list and has a
	/// store record. Otherwise it returns null.
	/// </summary>
	private InventoryEntry GetEntry(Item item)
	{
		if (item == null) return null;

		var myItem = ModelGame.I.ServerData.AllUniqueItemsInGame.Find( x => x.Item.Id == item.Id);

		if (myItem != null)
		{
			foreach (var entry in _entries)
			{
				var result = ModelGame.I.ServerData.StoreInvs.FirstOrDefaultValue(x => x.Item.Id == myItem.Item.Id);

				if (result != null && entry.GetUniqueItem().Item.Id == myItem.Item.Id)
				{
					return entry;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Refreshes the look of new entries whose store minimum level is crossed by this change.
	/// Example: MinLevel 5, current level 4, new level 5 calls SetEntryLook(5). If the current
	/// level is already 5, nothing happens.
	/// </summary>
	private void OnPlayerLevelChanged (PlayerLevelChanged msg)
	{
		foreach (var entry in _entries)
		{
			var ui = entry.GetUniqueItem();
			var storeInv = ModelGame.I.ServerData.StoreInvs.FirstOrDefaultValue(x => x.Item.Id == ui.Item.Id);

			if (ui != null && storeInv != null && ui.IsNew)
			{
				if (msg.NewLevel >= storeInv.MinLevel &&
					(ModelGame.I.Player.Level.CurrentValue < storeInv.MinLevel))
				{
					entry.SetEntryLook(msg.NewLevel);
				}
			}
		}
	}

    //not used
	private void OnGUISwitch(GUIAfterSwitch obj)
	{
		if (obj.Next == GUIType.Profile)
		{
			ResetAllPanels();

			_subscriptions2 = new CompositeDisposable();
			_subscriptions2.Add(ShowItemChan.Subscribe(ShowItem));
			_subscriptions2.Add(new AnonymousDisposable(() => ShowItemChan.OnNext(null)));

			if (ScrollTarget == null)
			{
				switch (ProfileController2.CurrentTab.CurrentValue)
				{
					case ProfileTab.Armor:
						ShowItem(new ShowItemMessage(LastSelectedArmor.GetUniqueItem()));
						break;
					case ProfileTab.Weapon:
						ShowItem(new ShowItemMessage(LastSelectedWeapon1.GetUniqueItem()));
						break;
					case ProfileTab.Weapon2:
						if (LastSelectedWeapon2 != null)
							ShowItem(new ShowItemMessage(LastSelectedWeapon2.GetUniqueItem()));
						break;
				}
			}
			else
			{
				var item = ScrollTarget;
				ScrollTarget = null;
				ShowItem(new ShowItemMessage(item));
			}
		}
		else
		{
			Utils.DisposeAndSetNull(ref _subscriptions2);
		}
	}

	/// <summary>
	/// Sort key is the negated store MinLevel (MinLevel 7 gives -7). Items without a store record
	/// use the int value of their first comparable skill, or 0.
	/// </summary>
	public static int SortForInventory(UniqueItem uniqueItem)
	{
		var result = ModelGame.I.ServerData.StoreInvs.FirstOrDefaultValue(x => x.Item.Id == uniqueItem.Item.Id);

		if (result != null) 
			return -result.MinLevel;

		var skill = uniqueItem.Item.Skills.Select(s => Tuple.Create(s.GetArtikul(), s))
			.FirstOrDefault(sas => sas.Item1 != null && sas.Item1.Comparable);

		return skill == null ? 0 : skill.Item2.GetValueIntNT().GetValueOrDefault();
	}

	/// <summary>
	/// Disabled panels are skipped. Position is reset, the grid repositioned, then position reset
	/// again so scrolling fits the new layout.
	/// </summary>
	private void ResetPanel(Tuple<UIDraggablePanel, UIGrid> panelGrid)
	{
		if (!panelGrid.Item1.enabled) return;
		
		var dr = panelGrid.Item1;
		dr.ResetPosition();
		panelGrid.Item2.Reposition();
		dr.ResetPosition();
	}

	private void ResetAllPanels()
	{
		// With WeaponE.None, Weapon maps to the second weapon pair, and Armor, Helm and Ammo all
		// map to the armor pair. The pistol pair is reset separately.
		foreach (var type in new[] {Item.TypeE.Weapon, Item.TypeE.Armor, Item.TypeE.Helm, Item.TypeE.Ammo})
		{
			ResetPanel(GetPanelGrid(type, WeaponE.None));
		}
		ResetPanel(GetPanelGrid(Item.TypeE.Weapon, WeaponE.Pistol));
	}

	/// <summary>
	/// Clears the new mark, deselects and redraws the slot's previous entry, then selects and
	/// redraws the sender. Selecting the same entry twice ends with it selected.
	/// </summary>
	public void OnSelectEntry(InventoryEntry sender)
	{
		sender.RemoveNew();
		var selectedItem = sender.GetUniqueItem();
		switch (selectedItem.Item.Type)
		{
			case Item.TypeE.Weapon:
				if (selectedItem.Item.IsPistol())
				{
					if (LastSelectedWeapon1 != null)
					{
						LastSelectedWeapon1.IsSelected = false;
						LastSelectedWeapon1.SetEntryLook();
					}
					LastSelectedWeapon1 = sender;
					LastSelectedWeapon1.IsSelected = true;
					LastSelectedWeapon1.SetEntryLook();
				}
				else
				{
					if (LastSelectedWeapon2 != null)
					{
						LastSelectedWeapon2.IsSelected = false;
						LastSelectedWeapon2.SetEntryLook();
					}
					LastSelectedWeapon2 = sender;
					LastSelectedWeapon2.IsSelected = true;
					LastSelectedWeapon2.SetEntryLook();
				}
			break;

			case Item.TypeE.Armor:
				if (LastSelectedArmor != null)
				{
					LastSelectedArmor.IsSelected = false;
					LastSelectedArmor.SetEntryLook();
				}
				LastSelectedArmor = sender;
				LastSelectedArmor.IsSelected = true;
				LastSelectedArmor.SetEntryLook();
			break;


			default:
				Debug.LogError("Fucking unknow type!!! :" + selectedItem.Item.Type + "; Name: " + selectedItem.Item.Title);
			break;
		}
		
	}
}
