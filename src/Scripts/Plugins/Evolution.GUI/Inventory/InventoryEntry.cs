/*
 * Drives one inventory list cell for a warehouse item: it shows the item's icon, title, stat lines
 * and a corner badge, and lets the player select or wear the item. SetUniqueItem binds the item,
 * subscribes to the item's Changed event and to the shared InventoryController2.Chan stream, then
 * calls SetEntryLook. SetEntryLook picks a visual state and hands off to SetVisualState and the
 * ItemDescriptionController. Item changes are re-sent as channel messages so every entry of the
 * same item type redraws, and OnDestroy releases both subscriptions. Ability-type items get only
 * an icon and title, and their clicks are ignored.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Evolution.Protocols;
using Assets.Plugins.Evolution.GUI.Inventory;
using Evolution.GameModel.Ordeals;
using Yarx;
using Yarx.Collections;
using Assets.Plugins.GameModel;

using ModelWarehouse = Assets.Plugins.GameModel.ModelWarehouse;
using Constants = Assets.Plugins.GameModel.Constants;

public class InventoryEntry : MonoBehaviour
{
	/// <summary>
	/// Used both as the fallback passed to the icon-name parser and as the replacement sprite when
	/// the atlas lacks the parsed name.
	/// </summary>
	private const string Notfound = "NotFound";
	public ItemDescriptionController ItemDescription;
	public UISprite ItemIcon;

	public UISprite RightFrameBg;
	public UILabel RightFrameTitle;
	public UILabel Title;

	public UISlicedSprite TopHr;
	public UISlicedSprite BottomHr;

	public UISprite Frame;
	public GameObject ItemCollider;
	public Transform ItemBack;

	public GameObject WearGroup;
	public PhraseLabel WearLabel;
	public ClickReroute WearButton;
	public UISprite WearButtonSprite;
	public InventoryController2 owner;
	public UIDraggablePanel ownerPanel;

	private static readonly string[] BigButtonsBgs = { "button_orange", "button_green" };

	private static readonly string[] InfoIcons = { "info", "arrow_back_green" };

	/// <summary>
	/// Index 0 is used for an unselected entry and index 1 for the selected one; Frames follows the
	/// same rule.
	/// </summary>
	private static readonly string[] Hrs = { "hr", "hr_orange" };

	private static readonly string[] Frames = { "frame_square", "frame_square_orange" };

	/// <summary>
	/// Indexed by the VisualState value, so New (0) picks the lime sprite, dark green label colour
	/// and BagNew phrase, and Puton (1) picks the olive set; the three arrays must stay aligned by
	/// index.
	/// </summary>
	private static readonly string[] RightFrameBgs = { "small_button_lime", "small_button_olive", "small_button_orange" };
	private static readonly Color[] RightFrameLabelColors = {
		new Color32(0x58, 0x71, 0x07, 0xff),
		new Color32(0x65, 0x64, 0x20, 0xff),
		new Color32(0xff,0x51,0x00,0xff)
	};
	private static readonly string[] RightFramePhrases = { "BagNew", "BagPuton", "BagProgress" };

	/// <summary>
	/// Read whenever the look is rebuilt: a selected entry shows the wear controls and orange frame
	/// and hides the stat description.
	/// </summary>
	public bool IsSelected;

	private string _parsedIconName;

	private readonly Vector3 ItemIconNeutralPosition = new Vector3(89f, -94f, 0f);

	private readonly Vector3 ItemIconPutonPosition = new Vector3(89f, -80f, 0f);

	private ModelWarehouse.UniqueItem _uniqueItem;
	/// <summary>
	/// Starts as a no-op disposable so OnDestroy can dispose it even if SetUniqueItem never
	/// subscribed.
	/// </summary>
	private IDisposable _subscribe = AnonymousDisposable.Noop;
	private Action _unsubscribe;

	public void OnDestroy()
	{
		if (this._uniqueItem != null)
			this._uniqueItem.Changed -= this.OnChanged;
		this._subscribe.Dispose();
	}

	void Start()
	{
	}

	/// <summary>
	/// True when the item has no ordeal or its ordeal is done.
	/// </summary>
	private bool IsOrdealCompleted()
	{
		Ordeal ordeal = this._uniqueItem.GetOrdeal();
		return ordeal == null || ordeal.IsCompleted;
	}

	/// <summary>
	/// New and Puton double as indexes into the RightFrame arrays; None (999) is out of their range
	/// and only turns the badge off.
	/// </summary>
	private enum VisualState
	{
		New,
		Puton,
		None = 999
	}

	/// <summary>
	/// Example: an unselected worn item gets the olive BagPuton badge, no wear group and the plain
	/// frame; once selected it also shows a grey, disabled Wearing button and the orange frame and
	/// rules.
	/// </summary>
	private void SetVisualState(InventoryEntry.VisualState vs, int levelForCheck)
	{
		var displayFrame = vs == VisualState.New || vs == VisualState.Puton;
		this.RightFrameBg.enabled = displayFrame;
		this.RightFrameTitle.enabled = displayFrame;
		if (displayFrame)
		{
			// Indexing is valid only because displayFrame restricts vs to New or Puton here.
			var bg = (int) vs;
			this.RightFrameBg.spriteName = RightFrameBgs[bg];
			this.RightFrameTitle.text = ModelGame.I.ServerData.GetPhrase(RightFramePhrases[bg]);
			this.RightFrameTitle.color = RightFrameLabelColors[bg];
		}

		if (this.IsSelected)
		{
			this.WearGroup.SetActive(true);
			// An item already worn gets a grey label and a disabled button so it cannot be put on
			// again; otherwise the green Wear button is active.
			if (this._uniqueItem.IsPuton)
			{
				this.WearLabel.SetPhrase("Wearing");
				this.WearLabel.color = Constants.ColorsValues[Constants.ColorsNames.ButtonGrayText];
				this.WearButton.enabled = false;
				this.WearButtonSprite.SetSprite("button_gray");
			}
			else
			{
				this.WearButton.enabled = true;
				this.WearLabel.SetPhrase("Wear");
				this.WearLabel.color = Constants.ColorsValues[Constants.ColorsNames.ButtonGreenText];
				this.WearButtonSprite.SetSprite("button_green");
			}
		}
		else
			this.WearGroup.SetActive(false);

		this.ItemIcon.color = Color.white;
		this.ItemIcon.MarkAsChanged();

		var isPuton = vs == VisualState.Puton;
		var newFrame = (vs == VisualState.New) || isPuton;
		this.RightFrameBg.enabled = newFrame || displayFrame;
		this.RightFrameTitle.enabled = newFrame || displayFrame;

		//frame
		this.Frame.spriteName = !this.IsSelected ? InventoryEntry.Frames[0] : InventoryEntry.Frames[1];
		this.TopHr.spriteName = !this.IsSelected ? InventoryEntry.Hrs[0] : InventoryEntry.Hrs[1];
		this.BottomHr.spriteName = !this.IsSelected ? InventoryEntry.Hrs[0] : InventoryEntry.Hrs[1];

		// MarkAsChanged asks NGUI to rebuild these widgets after their sprite, text or colour
		// changed.
		this.RightFrameBg.MarkAsChanged();
		this.RightFrameTitle.MarkAsChanged();
		this.Frame.MarkAsChanged();
	}

	/// <summary>
	/// Subscribing, renaming and building the look happen only when there was no previous item and
	/// the new one is non-null; otherwise the field is simply replaced and the method returns.
	/// </summary>
	public void SetUniqueItem(ModelWarehouse.UniqueItem value)
	{
		var old = this._uniqueItem;
		this._uniqueItem = value;
		if (old != null || value == null)
			return;

		this._uniqueItem = value;
		this._uniqueItem.Changed += OnChanged;
		this._subscribe = InventoryController2.Chan.Subscribe(OnInventoryMessage);

		this.RenameMe();
		this.SetEntryLook();
	}

	private void RenameMe()
	{
		// Zero-padded inverted order makes names sort with higher Order first: Order 5 gives
		// 999994 and the name inv_00999994, Order 10 gives inv_00999989.
		this.name = Utils.F("inv_{0:D8}", 999999 - this._uniqueItem.Order);
	}

	public ModelWarehouse.UniqueItem GetUniqueItem()
	{
		return this._uniqueItem;
	}

	/// <summary>
	/// Rebuilds the look from the current item; levelForCheck of -1 means the player's current
	/// level, and the value is passed on to SetVisualState.
	/// </summary>
	public void SetEntryLook(int levelForCheck = -1)
	{
		var data = this._uniqueItem.Item;
		// Hands both scroll panels to the drag component on the item back so dragging the entry
		// scrolls the owning lists; owner and ownerPanel must be set before this runs.
		var draggable = ItemBack.GetComponent<ProfileDraggableContents>();
		draggable.HorizontalDraggablePanel = owner.HorizontalScrollPanel;
		draggable.VerticalDraggablePanel = ownerPanel;

		if (levelForCheck == -1)
			levelForCheck = (int)ModelGame.I.Player.Level.CurrentValue;

		if (this.ItemIcon != null)
		{
			// If the atlas has no sprite for the parsed name, a warning is logged and NotFound is
			// used instead.
			this._parsedIconName = ServerDataExtensions.GetIconNameFromGarbage(data.Picture, Notfound);
			var atlasSprite = this.ItemIcon.atlas.GetSprite(this._parsedIconName);
			if (atlasSprite == null)
			{
				Debug.LogWarning("[IMAGE NOT FOUND] " + this._parsedIconName);
				this._parsedIconName = Notfound;
			}
			this.ItemIcon.spriteName = this._parsedIconName;
			this.ItemIcon.MakePixelPerfect();
		}
		if (this.Title != null)
		{
			this.Title.text = data.Title;
		}
		// Ability items stop here, with icon and title only: no badge, description or wear
		// controls.
		var isAbility = ServerDataExtensions.Abilities.Contains(this._uniqueItem.Item.Type);
		if (isAbility)
			return;

		// New takes priority over Puton, so a new item that is also worn shows the New badge.
		var st = InventoryEntry.VisualState.None;
		if (this._uniqueItem.IsNew)
			st = InventoryEntry.VisualState.New;
		else if (this._uniqueItem.IsPuton)
			st = InventoryEntry.VisualState.Puton;

		// While selected the description is hidden and the wear group takes its place; armor lists
		// its full skill set, other types the fixed damage, bullets and crit lines.
		this.ItemDescription.gameObject.SetActive(!IsSelected);
		if (_uniqueItem.Item.Type == ServerData.Item.TypeE.Armor)
			this.ItemDescription.ShowDescription(_uniqueItem.Item);
		else
			this.ItemDescription.SetInfo(this._uniqueItem);
		this.SetVisualState(st, levelForCheck);
	}

	public static ModelWarehouse.UniqueItem GetPuton(ModelWarehouse.UniqueItem uniqueItem)
	{
		return GetPuton(uniqueItem.Item);
	}

	/// <summary>
	/// Searches the bag for the worn item in the same slot: types must match, and for weapons a
	/// pistol only matches a worn pistol and a heavy weapon only a worn non-pistol, so the two
	/// weapon kinds act as separate slots.
	/// </summary>
	public static ModelWarehouse.UniqueItem GetPuton(ServerData.Item item)
	{
		ModelWarehouse.UniqueItem puton = ModelGame.I.Warehouse.Bag.Find(ui =>
																	{
																		var typesFits = ui.IsPuton && item.Type == ui.Item.Type;
																		if (typesFits && item.Type == ServerData.Item.TypeE.Weapon)
																		{
																			if (item.IsPistol())
																				return ui.Item.IsPistol();
																			//heavy one
																			return !ui.Item.IsPistol();
																		}
																		return typesFits;
																	});

		return puton;
	}

	/// <summary>
	/// Joins each bonus as symbol plus integer value (0 when absent) with no separator; the name is
	/// the InventoryBonusDamage phrase, or empty when the array is empty.
	/// </summary>
	private Tuple<string, string> GetBonusDamage(Tuple<ServerData.SkillsArtikul, ServerData.Skill>[] bonusDamage)
	{
		var sb = new StringBuilder();
		string result = string.Empty;
		foreach (var bonus in bonusDamage)
		{
			result = ModelGame.I.ServerData.GetPhrase("InventoryBonusDamage");

			sb.Append(bonus.Item1.GetSymbol() + bonus.Item2.GetValueIntNT().GetValueOrDefault());
		}
		return Tuple.Create(/*name*/ result, /*value*/ sb.ToString());
	}

	/// <summary>
	/// Returns null for a null pair. For armor skills each immunity symbol is prepended in turn, so
	/// with immunities A then B the text reads B, A, then the armor symbol and value.
	/// </summary>
	private Tuple<string, string> GetDescription(Tuple<ServerData.SkillsArtikul, ServerData.Skill> sas, Tuple<ServerData.SkillsArtikul, ServerData.Skill>[] immunities)
	{
		if (sas == null)
			return null;

		var value = sas.Item1.GetSymbol() + sas.Item2.GetValueIntNT().GetValueOrDefault();
		if (sas.Item1.IsArmor())
		{
			foreach (var immunity in immunities)
			{
				var symbol = immunity.Item1.GetSymbol();
				value = symbol + value;
			}
		}
		return Tuple.Create(sas.Item1.Title, value);
	}

	/// <summary>
	/// Only RefreshEntrysOfType is acted on; other tags on the shared channel are ignored here.
	/// </summary>
	private void OnInventoryMessage(InventoryControllerMessage inventoryControllerMessage)
	{
		if (inventoryControllerMessage.Tag == InventoryControllerMessage.TagE.RefreshEntrysOfType)
		{
			this.RefreshEntrysOfType(inventoryControllerMessage.ItemType);
		}
	}

	private void OnChanged(ModelWarehouse.UniqueItem.What what)
	{
		if (what == ModelWarehouse.UniqueItem.What.Puton)
		{
			// The puton change is broadcast rather than handled locally so every entry of this
			// type redraws, including one whose item was just taken off; this entry redraws
			// through its own channel subscription.
			InventoryController2.Chan.OnNext(new InventoryControllerMessage(InventoryControllerMessage.TagE.RefreshEntrysOfType, this._uniqueItem.Item.Type));
			return;
		}

		if (what == ModelWarehouse.UniqueItem.What.PutonWings)
		{
			// Wings changes post UpdateTopNews and then fall through to the checks below.
			InventoryController2.Chan.OnNext(new InventoryControllerMessage(InventoryControllerMessage.TagE.UpdateTopNews, ServerData.Item.TypeE.None));
		}

		if (what == ModelWarehouse.UniqueItem.What.Count) //upgrade count max
		{
			// A completed item is renamed so its sort name is recomputed; ability items are
			// redrawn here because the refresh at the end skips them.
			if (this._uniqueItem.IsCompleted)
				this.RenameMe();
			if (ServerDataExtensions.Abilities.Contains(this._uniqueItem.Item.Type))
				this.SetEntryLook();
		}

		var isAbility = ServerDataExtensions.Abilities.Contains(this._uniqueItem.Item.Type);
		if (!isAbility)
			this.SetEntryLook();
	}

	private void RefreshEntrysOfType(ServerData.Item.TypeE type)
	{
		if (this._uniqueItem.Item.Type == type)
		{
			this.SetEntryLook();
		}
	}

	/// <summary>
	/// Dispatches taps by the collider's GameObject name; null buttons and ability items are
	/// ignored, and any other tap first tries to clear the New flag.
	/// </summary>
	private void ClickHandler(GameObject button)
	{
		if (button == null || ServerDataExtensions.Abilities.Contains(this._uniqueItem.Item.Type))
			return;
		this.RemoveNew();
		// Tapping the icon or background of an unselected entry selects it through the owner and
		// sends an ItemPutOn command on the main command stream.
		if (button.name == "_IconCollider" || button.name == "grad_big")
		{
			if (!this.IsSelected)
			{
				owner.OnSelectEntry(this);
				CommandsStreams.Main.OnNext(new ItemPutOn(this._uniqueItem, true));
			}
		}

		if (button.name == "WearButton")
		{
			if (!this._uniqueItem.IsPuton)
			{
				// Wearing swaps the slot: the worn item of the same slot is taken off before this
				// one is put on, and the health value read before the swap is set again
				// afterwards.
				var puton = GetPuton(this._uniqueItem);
				var healtnow = (int)ModelGame.I.Health.CurrentValue;
				if (puton != null)
					puton.IsPuton = false;
				this._uniqueItem.IsPuton = true;
				ModelGame.I.SetHealth(healtnow);

				// Each matching first-time dialog check runs in turn, so armor with wings triggers
				// both armor checks.
				var item = this._uniqueItem.Item;
				if (item.Type == ServerData.Item.TypeE.Armor)
				{
					ModelGame.I.Dialogs.CheckDialogsFirstArmorPuton();
				}
				if (item.Type == ServerData.Item.TypeE.Armor && item.IsHasWings)
				{
					ModelGame.I.Dialogs.CheckDialogsFirstArmorWihWingsPuton();
				}
				if (item.Type == ServerData.Item.TypeE.Weapon && item.IsPistol() && item.Reload.IsCanDoSniperShot)
				{
					ModelGame.I.Dialogs.CheckDialogsFirstSniperPistolPuton();
				}
				if (item.Type == ServerData.Item.TypeE.Weapon && !item.IsPistol())
				{
					ModelGame.I.Dialogs.CheckDialogsFirstHeavyWeaponPuton();
				}

				this.SetEntryLook();
			}
		}
	}

	/// <summary>
	/// Returns whether the item was new before the call. The flag is cleared only when a store
	/// entry with the same item id exists and the player level is at least its MinLevel, so the
	/// result can be true while the item stays new; a null item logs an error and returns false.
	/// </summary>
	public bool RemoveNew()
	{
		var wasNew = false;
		if (this._uniqueItem != null)
		{
			wasNew = this._uniqueItem.IsNew;
			if (wasNew)
			{
				var istore = ModelGame.I.ServerData.StoreInvs.FirstOrDefaultValue(x => x.Item.Id == this._uniqueItem.Item.Id);
				if (istore != null && (int)ModelGame.I.Player.Level.CurrentValue >= istore.MinLevel)
				{
					this._uniqueItem.IsNew = false;
				}
			}
		}
		else
		{
			Debug.LogError("_uniqueItem is null!!");
		}
		return wasNew;
	}
}
