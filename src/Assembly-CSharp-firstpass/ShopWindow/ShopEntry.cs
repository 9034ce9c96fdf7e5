/*
 * A Unity shop row that displays one store good, picked from a list, with its icon, description,
 * price or trade button, count badge, level lock and usage timer. Init stores the owner, section
 * and goods, then calls Refresh. Refresh picks the good to show, fills in the description, timer
 * and count, and calls SetButtons, which ends with SetPlayerLevel for the lock state. Assigning
 * StoreGood rebuilds the count and level subscriptions when the good changes or when they were
 * disposed, and those streams later update the labels and buttons. The timer subscription is kept
 * separately and is released only on destroy or when Refresh replaces it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Assets.Plugins.GameModel;
using Evolution.Protocols;
using Evolution.GameModel.Technologies;
using Evolution.Util;
using ServerData;
using Assets.Scripts.GUI;


public class ShopEntry : MonoBehaviour
{

	/// <summary>
	/// Holds the stream subscriptions for the current good. It is disposed in Awake and OnDisable,
	/// so the StoreGood setter sees IsDisposed and subscribes again on the next Refresh.
	/// </summary>
	private CompositeDisposable _subscriptions = new CompositeDisposable();
	/// <summary>
	/// Kept apart from _subscriptions, so it survives OnDisable. It starts as Noop so that the
	/// first Dispose call does nothing.
	/// </summary>
	private IDisposable _timerSubscription = AnonymousDisposable.Noop;

	public UILabel Title;
	public UISprite ItemIco;
	public ItemDescriptionController ItemDescription;
	public BoxCollider ItemBg;
	public Transform BuyGold;
	public UILabel BuyGoldLabel;
	public UISprite BuyGoldBg;
	public Transform BuyDiamond;
	public UILabel BuyDiamondLabel;
	public UISprite BuyDiamondBg;
	public Transform PutOn;
	public UILabel PutOnLabel;
	public UISprite Lock;
	public UILabel LockLevel;
	public Transform CountRoot;
	public UILabel CountLabel;
	public UILabel TimerLabel;
	public UILabel UsingLabel;
	public UISlicedSprite Frame;


	public Transform CountLimitRoot;
	public UILabel ResCount;
	public UILabel ResLimit;
	public Transform RewardBlock;
	public UILabel RewardLabel;
	public PVPCellItem RewardValue;

	private ShopController.Section _section;
	/// <summary>
	/// Dictionary keys set in InitSubscriptions: _keyUnique for sets of items, _key for other
	/// goods.
	/// </summary>
	private Tuple<Item.TypeE> _key;
	private Tuple<int> _keyUnique;
	private const string Green = "button_green";
	private const string Gray = "button_gray";
	private const string Notfound = "NotFound";


	static readonly Color GrayColor = new Color32(0x6a, 0x68, 0x3f, 255);	// #6a683fff
	static readonly Color GreenColor = new Color32(0xac, 0xd2, 0x2b, 255);	// #acd22bff
	static readonly Color UsedColor = (Color)Constants.ColorsValues[Constants.ColorsNames.ButtonOrangeText];
	static readonly Color UnusedColor = (Color)Constants.ColorsValues[Constants.ColorsNames.Bisque4];
	private StoreGood _storeGood;

	public ShopEntry()
	{
		StoreGoods = new List<StoreGood>();
	}

	/// <summary>
	/// Shows how many of the set's first item the player owns, or "0" when the dictionary has no
	/// entry for it.
	/// </summary>
	private void OnUniqueCountChange(Dictionary<Tuple<int>, int> dictionary)
	{
		if (!ResCount.enabled)
		{
			ResCount.enabled = true;
		}
		ResCount.text = !dictionary.ContainsKey(_keyUnique) ? "0" : dictionary[_keyUnique].ToString();
	}
	private void OnPlayerLevelChanged(PlayerLevelChanged msg)
	{
		SetButtons(msg.NewLevel);
	}

	/// <summary>
	/// Item1 is the current amount and Item2 the limit, with int.MaxValue meaning no limit. For
	/// example, (5, 10) gives "5/" and then "10", placed right after ResCount's text width. (5,
	/// int.MaxValue) gives "5" and hides ResLimit. A missing key leaves both labels as they are.
	/// </summary>
	private void OnResChan(Dictionary<Tuple<Item.TypeE>, Tuple<int, int>> dictionary)
	{
		if (_key == null)
			return;

		if (dictionary.ContainsKey(_key))
		{
			var tuple = dictionary[_key];
			var limited = tuple.Item2 < int.MaxValue;

			ResCount.enabled = true;
			ResCount.text = string.Format("{0}{1}", tuple.Item1, limited ? "/" : string.Empty);

			ResLimit.enabled = limited;
			if (limited)
			{
				var pos = ResLimit.transform.localPosition;
				pos.x = ResCount.transform.localPosition.x + ResCount.TextWidth;
				ResLimit.transform.localPosition = pos;
				ResLimit.text = tuple.Item2.ToString();
			}
		}
	}

	/// <summary>
	/// Hides both count labels until a stream delivers a value. The old subscriptions are disposed
	/// first, so handlers bound to the previous good stop.
	/// </summary>
	private void InitSubscriptions()
	{
		ResCount.enabled = false;
		ResLimit.enabled = false;

		if (StoreGood != null)
		{
			_subscriptions.Dispose();
			_subscriptions = new CompositeDisposable();
			if (StoreGood.Item.IsSetOfItems())
			{
				ItemCount item = StoreGood.Item.ItemsInSet[0];
				_keyUnique = Tuple.Create(item.Item.Id);
				_subscriptions.Add(CommandsStreams.UniqueChan.Subscribe(OnUniqueCountChange));
			}
			else
			{
				_key = Tuple.Create(StoreGood.Item.Type);
				_subscriptions.Add(CommandsStreams.ResChan.Subscribe(OnResChan));
			}

			_subscriptions.Add(CommandsStreams.Main.Subscribe<PlayerLevelChanged>(OnPlayerLevelChanged));
		}
	}

	/// <summary>
	/// After the row is enabled again, subscriptions come back only when Refresh assigns StoreGood.
	/// </summary>
	private void OnDisable()
	{
		_subscriptions.Dispose();
	}

	private void OnDestroy()
	{
		_timerSubscription.Dispose();
	}

	private void Awake()
	{
		// Marks the collection as disposed, so the first StoreGood assignment always subscribes,
		// even if the same good is assigned.
		_subscriptions.Dispose();
	}

	public void Init(ShopController owner, List<StoreGood> storeGoods, ShopController.Section section)
	{
		Owner = owner;
		_section = section;

		StoreGoods = storeGoods;

		Refresh();
	}

	/// <summary>
	/// Reuses the current StoreGoods list, which may be the list a caller passed to the other
	/// overload, and clears it before adding the good.
	/// </summary>
	public void Init(ShopController owner, StoreGood storeGood, ShopController.Section section)
	{
		StoreGoods.Clear();
		StoreGoods.Add(storeGood);
		Init(owner, StoreGoods, section);
	}

	/// <summary>
	/// Appends to the current list without clearing it. Refresh then chooses among all goods in the
	/// list.
	/// </summary>
	public void InitAdd(ShopController owner, StoreGood storeGood, ShopController.Section section)
	{
		StoreGoods.Add(storeGood);
		Init(owner, StoreGoods, section);
	}


	/// <summary>
	/// Zero means the good is not in use: the label gets the Bisque4 colour and the "not used"
	/// phrase, the frame is plain and the timer is hidden. Otherwise hours are total hours, so 26h
	/// 5m 3s shows as "26:05:03". RefreshColor runs only when the named colour actually changed.
	/// </summary>
	private void OnTimeLeft(TimeSpan timeSpan)
	{
		var isZero = timeSpan == TimeSpan.Zero;
		var oldc = UsingLabel.NamedColor;
		UsingLabel.NamedColor = !isZero ? (int)Constants.ColorsNames.ButtonOrangeText : (int)Constants.ColorsNames.Bisque4;
		UsingLabel.text = !isZero ? ModelGame.I.ServerData.GetPhrase("EquipmentUsed") : ModelGame.I.ServerData.GetPhrase("EquipmentNotUsed");
		if (UsingLabel.NamedColor != oldc)
		{
			UsingLabel.RefreshColor();
		}

		Frame.spriteName = !isZero ? "item_frame_orange" : "item_frame";

		TimerLabel.enabled = !isZero;
		if (!isZero)
		{
			TimerLabel.text = D.Fmt("{0:D2}:{1:D2}:{2:D2}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
		}
	}

	/// <summary>
	/// The good is locked when the level is below MinLevel. Any "_sepia" suffix is stripped first
	/// so repeated calls don't stack it: "x_sepia" becomes "x", then "x_sepia" again when locked.
	/// When unlocked, the buttons keep the state SetButtons gave them.
	/// </summary>
	private void SetPlayerLevel(int lvl)
	{
		var monopoly = lvl < StoreGood.MinLevel;

		Lock.enabled = monopoly;
		LockLevel.enabled = monopoly;

		var baseSprite = ItemIco.spriteName.EndsWith("_sepia") ? ItemIco.spriteName.Substring(0, ItemIco.spriteName.Length - "_sepia".Length) : ItemIco.spriteName;
		ItemIco.spriteName = !monopoly ? baseSprite : baseSprite + "_sepia";
		ItemIco.MakePixelPerfect();

		if (monopoly)
		{
			BuyGold.SetButtonEnabled(Constants.ColorsNames.ButtonGreenText, false);
			BuyDiamond.SetButtonEnabled(Constants.ColorsNames.ButtonGreenText, false);
		}

		if (monopoly)
		{
			LockLevel.text = D.Fmt("{0} {1}", StoreGood.MinLevel, ModelGame.I.ServerData.GetPhrase("Lvl"));
		}
	}

	/// <summary>
	/// Hack and Sale goods get the PutOn button and a reward block. The phrase key is the purpose
	/// name, plus "NotAv" when the trader lacks the good.
	/// </summary>
	private void SetButtons(int lvl)
	{
		var available = AvailableItem;

		if (StoreGood.TraderPurpose == StoreGood.TraderPurposeE.Hack || StoreGood.TraderPurpose == StoreGood.TraderPurposeE.Sale)
		{
			BuyGold.gameObject.SetActive(false);
			BuyDiamond.gameObject.SetActive(false);
			PutOn.gameObject.SetActive(true);

			PutOnLabel.text = ModelGame.I.ServerData.GetPhrase(StoreGood.TraderPurpose.ToString() + (!available ? "NotAv" : string.Empty));
			PutOn.SetButtonEnabled(StoreGood.TraderPurpose != StoreGood.TraderPurposeE.Sale ? Constants.ColorsNames.ButtonGreenText : Constants.ColorsNames.ButtonOrangeText,
			  available);

			ItemDescription.gameObject.SetActive(false);

			// The reward shows the first price entry, or a reputation phrase when the good has no
			// price.
			var price = StoreGood.Price.FirstOrDefault();

			RewardBlock.gameObject.SetActive(true);

			RewardLabel.text = ModelGame.I.ServerData.GetPhrase(_section.ToString() + "Purpose");
			if (price != null)
			{
				RewardValue.Frame.enabled = true;
				RewardValue.SetResItem(price.Item1, price.Item2, Constants.ColorsNames.Bisque1);
			}
			else
			{
				RewardValue.Frame.enabled = false;
				RewardValue.Label.text = ModelGame.I.ServerData.GetPhrase("RewardValueReputation");
			}
		}
		else
		{
			BuyGold.gameObject.SetActive(true);
			BuyDiamond.gameObject.SetActive(true);
			PutOn.gameObject.SetActive(false);

			// A purchase is also unavailable when the bag already holds the item.
			available = available && !ModelGame.I.Warehouse.BagContainsItem(StoreGood.Item);
			// Uses the first non-zero price. With none, the currency is gold and the price is 0.
			var price = StoreGood.Price.FirstOrDefault(item => item.Item2 != 0);
			var currency = price == null ? Item.TypeE.Gold : price.Item1.Type;
			var itemPrise = price == null ? 0 : price.Item2 - Utils.GetPercent(price.Item2, Discount);
			if (available)
				BuyGoldLabel.text = ResourceCounterController.GetItemIcon(currency) + itemPrise;
			else if (StoreGood.InstGood)
				BuyGoldLabel.text = ModelGame.I.ServerData.GetPhrase(StoreGood.TraderPurposeE.Purchase.ToString() + "NotAv");
			else
				BuyGoldLabel.text = ModelGame.I.ServerData.GetPhrase(StoreGood.TraderPurpose + "NotAv");

			// Only the gold button stays visible, moved to where PutOn sits, whatever the
			// activation above.
			BuyDiamond.gameObject.SetActive(false);
			BuyGold.gameObject.SetActive(true);
			BuyGold.localPosition = PutOn.localPosition;

			BuyGold.SetButtonEnabled(Constants.ColorsNames.ButtonGreenText, available);
			BuyDiamond.SetButtonEnabled(Constants.ColorsNames.ButtonGreenText, available);

			ItemDescription.gameObject.SetActive(true);
			RewardBlock.gameObject.SetActive(false);
		}

		SetPlayerLevel(lvl);
	}

	/// <summary>
	/// StoreGoods must not be empty, because the indexer throws on index 0.
	/// </summary>
	public void Refresh(int discount)
	{
		StoreGood = StoreGoods[0];

		// For instant goods, goods with tech-tree conditions are sorted by level, and the last one
		// with an unfinished condition is shown. If every condition is finished, the first sorted
		// good is used. If no good has conditions, StoreGoods[0] stays.
		if (StoreGood.InstGood)
		{
			var cond = new List<Tuple<StoreGood, ConditionItem>>();
			foreach (var good in StoreGoods)
			{
				var c = ModelGame.I.TechTree.GetItemConditionList(good.Item, SelectionType.All, false);
				if (c.Count > 0)
					cond.Add(Tuple.Create(good, c[0]));
			}
			cond.Sort((a, b) => ModelGame.I.TechTree.SortByLevelPred(a.Item2.Owner, b.Item2.Owner));
			var storeGoodCond = cond.FindLast((a) => !a.Item2.Completed);

			if (storeGoodCond == null && cond.Count > 0)
				storeGoodCond = cond[0];

			if (storeGoodCond != null)
				StoreGood = storeGoodCond.Item1;
		}
		bool book = ServerDataExtensions.Abilities.Contains(StoreGood.Item.Type);
		bool res = ServerDataExtensions.Resources.Contains(StoreGood.Item.Type);
		bool equip = StoreGood.Item.Type == Item.TypeE.Equipment;
		bool setOfthings = StoreGood.Item.IsSetOfItems();


		Item item = StoreGood.Item;
		Title.text = item.Title;
		ItemDescription.ShowOrHideDescription(!book);
		GameController.SetItemSprite(ItemIco, ServerDataExtensions.GetIconNameFromGarbage(item.Picture, Notfound));

		// Books, resources, equipment, sets and technologies show only a single info line in the
		// first description row, filled with the item's first skill icon.
		if (book || res || equip || setOfthings || StoreGood.Item.Type == Item.TypeE.Technology)
		{
			ItemDescription.ShowOrHideDescription(false);
			UILabel lbl = ItemDescription.Lines[0].Col01;
			lbl.text = StringUtils.SafeFormat1(item.Info, ModelGame.I.Warehouse.GetFirstSkillIcon(item));
			lbl.pivot = UIWidget.Pivot.TopLeft;
			lbl.lineWidth = 230;
			var p = lbl.transform.localPosition;
			p.y = 16;
			lbl.transform.localPosition = p;
			lbl.enabled = true;
			lbl.MarkAsChanged();
			lbl.MakePositionPerfect();
		}
		else
		{
			ItemDescription.ShowOrHideDescription(true);
			ItemDescription.ShowDescription(item);
		}

		Lock.enabled = false;
		LockLevel.enabled = false;

		if (StoreGood.Timer != null)
		{
			_timerSubscription.Dispose();
			_timerSubscription = StoreGood.Timer.TimeLeftChan.Subscribe(OnTimeLeft);
		}
		else
		{
			_timerSubscription.Dispose();
			_timerSubscription = AnonymousDisposable.Noop;
			// Without a timer, the "using" label is hidden, and OnTimeLeft(Zero) resets the frame
			// and the timer label.
			UsingLabel.enabled = false;
			OnTimeLeft(TimeSpan.Zero);
		}


		// Set before SetButtons, which subtracts it from the price.
		Discount = discount;

		// The badge appears only for counts above 1. A sale shows a minus sign and turns red when
		// the warehouse lacks that quantity.
		if (StoreGood.Count > 1)
		{
			CountRoot.gameObject.SetActive(true);

			var count = StoreGood.Count.ToString();

			if (StoreGood.TraderPurpose == StoreGood.TraderPurposeE.Sale)
			{
				CountLabel.text = "-" + count;
				CountLabel.SetNamedColor(ModelGame.I.Warehouse.Has(Tuple.Create(StoreGood.Item, StoreGood.Count)) ? Constants.ColorsNames.ButtonOrangeText : Constants.ColorsNames.ButtonRedText);
			}
			else
			{
				CountLabel.text = "+" + count;
				CountLabel.SetNamedColor(Constants.ColorsNames.ButtonOrangeText);
			}
		}
		else
		{
			CountRoot.gameObject.SetActive(false);
		}

		SetButtons((int)ModelGame.I.Player.Level.CurrentValue);
	}

	public void Refresh()
	{
		Refresh(Discount);
	}


	/// <summary>
	/// Redraws only when BuyGood reports success.
	/// </summary>
	private void ClickHandler(GameObject button)
	{
		if (ModelGame.I.Shop.BuyGood(StoreGood, Discount, Trader, button.transform, -1))
		{
			Refresh();
		}
	}

	/// <summary>
	/// Hack never redraws here; Sale redraws only on a successful sale.
	/// </summary>
	private void OnPuttonClick(GameObject sender)
	{
		if (StoreGood.TraderPurpose == StoreGood.TraderPurposeE.Hack)
		{
			ModelGame.I.Shop.HackGood(StoreGood, Trader, sender.transform);
		}
		else if (StoreGood.TraderPurpose == StoreGood.TraderPurposeE.Sale)
		{
			if (ModelGame.I.Shop.SellIGood(StoreGood, Trader, sender.transform))
			{
				Refresh();
			}
		}
	}

	/// <summary>
	/// Animates only the buttons whose backgrounds are enabled.
	/// </summary>
	public void Splash()
	{
		if (BuyGoldBg.enabled)
		{
			ButtonSplashAnimator.Make(BuyGold, BuyGoldBg.transform);
		}
		if (BuyDiamondBg.enabled)
		{
			ButtonSplashAnimator.Make(BuyDiamond, BuyDiamondBg.transform);
		}
	}
	public StoreGood StoreGood
	{
		get
		{
			return _storeGood;
		}
		// Resubscribes when a different good is assigned, or when the subscriptions were disposed
		// by Awake or OnDisable.
		private set
		{
			var old = _storeGood;
			_storeGood = value;
			if (ReferenceEquals(old, _storeGood) == false || _subscriptions.IsDisposed)
			{
				InitSubscriptions();
			}

		}
	}

	public List<StoreGood> StoreGoods { get; private set; }

	public int GetItemId()
	{
		return StoreGood.Item.Id;
	}

	public int Discount { get; private set; }

	public ShopController Owner { get; private set; }
	/// <summary>
	/// Needs Owner, so it is valid only after Init.
	/// </summary>
	public ModelTrader Trader { get { return Owner.GetContext().Trader; } }
	/// <summary>
	/// A row with no trader counts as available.
	/// </summary>
	public bool AvailableItem { get { return Trader == null || Trader.HasGood(StoreGood); } }
}
