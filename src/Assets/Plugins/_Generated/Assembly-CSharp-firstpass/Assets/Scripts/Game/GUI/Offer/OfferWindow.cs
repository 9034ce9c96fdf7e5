/*
 * Shows one offer chosen through the static Show method. Show stores the offer in the static Offer
 * property and pushes the window, and OnEnable then fills in the info text, the price cells or buy
 * label, the loot grid and an optional NPC from that offer. While enabled, the window listens for
 * offer events and GUI switches. It closes itself when its offer expires, or when a battle result
 * screen leads back to it for an offer that is not activated. Update scrolls the background and
 * shows the remaining time each frame, and the buy button accepts the offer and then opens the
 * match-3 game or goes back.
 */
using System;
using UnityEngine;
using Evolution.GameModel.Offers;
using static Assets.Plugins.GameModel.Constants;
using Evolution.GameModel;
using Yarx;

public class OfferWindow : MonoBehaviour
{
	private const string Match3Sprite = "108660_3_1233_140508";

	#region auto
	private CompositeDisposable _subscriptions;
	
	/// <summary>
	/// Shared by every instance and set only through Show; OnEnable reads it without a null check,
	/// so it must be set before the window is enabled.
	/// </summary>
	public static Offer Offer { get; private set; }
	
	public UILabel InfoLabel;
	public Transform LootRoot;
	public PVPCellItem NewPrice;
	public PVPCellItem LastPrice;
	public UILabel TimeLabel;
	public UIGrid LootGrid;
	public UITexture BackTexture;
	public UILabel BuyLabel2;
	public Transform BuyButton2;
	public Transform BuyButton1;
	public GameObject LootGameObject;

	public const float cScrollSpeed = -1f; 

	/// <summary>
	/// Weapon for the test-fight button; reset on each enable and set only when the first loot item
	/// is a weapon and the offer has a test units group.
	/// </summary>
	private ServerData.Item _weaponItem;


#endregion

	private void OnEnable()
	{
		_weaponItem = null;

		InfoLabel.text = Offer.Data.Info;
		
		bool isMatch3 = Offer.IsMatch3;
		bool isSessionable = Offer.IsSessionable;

		var npcData = Offer.Data.Npc;
		var npc = npcData != null ? NpcController.Left : null;
		if (npc != null)
		{
			npc.Init(npcData, false);
		}

		// Discounted offers show the old price beside the new one and use BuyButton1; other offers
		// hide both price cells and put the new price into BuyButton2's label instead.
		if (Offer.Data.HasDisount)
		{
			LastPrice.gameObject.SetActive(true);
			NewPrice.gameObject.SetActive(true);
			BuyButton2.gameObject.SetActive(false);
			BuyButton1.gameObject.SetActive(true);

			var priceCount = Offer.Price;
			if (priceCount != null)
			{
				LastPrice.SetResItem(priceCount.Item, priceCount.Count, ColorsNames.Snow);
			}

			var newPrice = Offer.NewPrice;
			if (newPrice != null)
			{
				NewPrice.SetResItem(newPrice.Item, newPrice.Count, ColorsNames.ButtonOrangeText);
			}
		}
		else
		{
			LastPrice.gameObject.SetActive(false);
			NewPrice.gameObject.SetActive(false);
			BuyButton2.gameObject.SetActive(true);
			BuyButton1.gameObject.SetActive(false);

			var priceCount = Offer.NewPrice;
			if (priceCount != null)
			{
				// The label is built as phrase, then item icon markup, then count; match-3 offers
				// use their own phrase.
				BuyLabel2.text = ModelGame.I.ServerData.GetPhrase(isMatch3 ? "BuyMatch3Offer" : "Buy") 
					+ ResourceCounterController.GetItemIcon(priceCount.Item) 
					+ priceCount.Count;
			}
		}
		
		// Match-3 and session offers show a single reward tile with Match3Sprite instead of their
		// item and unit lists; session offers also show sessions played against sessions required.
		if (isMatch3 || isSessionable)
		{
			var reward = OrdealWindow.AddRewardRawImage(LootGrid, LootGameObject, 0, Match3Sprite);
			if (isSessionable)
			{
				reward.SetGameCount(Offer.SessionsPlayed, Offer.SessionsCount);
			}
			OrdealWindow.MakeUpGrid(LootGrid, 1);
		}
		else
		{
			var lootItems = Offer.Data.Items.ConvertAll(a => new ServerData.PriceCount(a.Storage, a.Item.Id, a.Count));
			var lootUnits = Offer.Data.Units.ConvertAll(a => a.Unit);
			OrdealWindow.UpdateRewardList(LootGrid, LootGameObject, lootItems, null, lootUnits, 0);

			if (Offer.Data.Items.Length > 0)
			{
				var cItems = LootGrid.GetComponentsInChildren<OrdealReward>();
				foreach (var cItem in cItems)
				{
					// Only the first loot item decides, but the check runs for each reward tile,
					// so every tile's test button is hidden or pointed at this window together.
					if (lootItems[0].Item != null && lootItems[0].Item.Type == ServerData.Item.TypeE.Weapon)
					{
						//test battle
						if (Offer.Data.TestUnitsGroup == null)
						{
							cItem.TestFightButton.gameObject.SetActive(false);
						}
						else
						{
							_weaponItem = lootItems[0].Item;
							cItem.TestFightButton.target = gameObject;
						}
					}					
				}	
			}		
		}

		// Subscriptions are rebuilt on each enable and disposed in OnDisable, so events reach the
		// window only while it is shown.
		_subscriptions = new CompositeDisposable();

		_subscriptions.Add(CommandsStreams.Main.Subscribe<OfferEvent>(OnOfferEvent));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));
	}
	
	private void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _subscriptions);
	}

	private void Update()
	{
		if (Offer == null)
			return;

		float dt = Time.deltaTime;

		//back
		Rect r = BackTexture.uvRect;
		// C# remainder keeps the sign of the left side, so with the negative speed x stays in (-1,
		// 0]: from -0.99 a step of 0.02 gives -0.01.
		r.x = (r.x + cScrollSpeed * dt) % 1f;
		BackTexture.uvRect = r;

		//time left
		TimeSpan timeLeft = Offer.LifeTime.TimeLeft;
		// Hours come from TotalHours, so days are not folded in: 1 day 3 h 5 min 9 s shows as
		// 27:05:09.
		TimeLabel.text = ModelGame.I.ServerData.GetPhrase("OfferTimeLeft")
			+ Utils.F(" {0:D2}:{1:D2}:{2:D2}", (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds);
	}

	private void OnTestBattleClick(GameObject sender)
	{	
		// The test battle starts only at or above the server's minimum VIP level; below it a
		// failure popup is shown.
		if ( ModelGame.I.VipLevel.CurrentValue >= ModelGame.I.ServerData.Settings.TestFightsMinVipLevel )
		{
			ModelGame.I.StartTestWeaponBattle(_weaponItem, Offer.Data.TestUnitsGroup);
		}
		else
		{
			GUIController.I.ShowMessageBoxText(ModelGame.I.ServerData.GetPhrase("TestBattleFailPopup"), string.Empty);
		}
	}

	private void OnGUIAfterSwitch(GUIAfterSwitch msg)
	{
		// Leaving a battle win or lose screen for this window closes it again when the offer is
		// not activated.
		if (msg.Current == GUIType.BattleWin || msg.Current == GUIType.BattleLose)
		{
			if (msg.Next == GUIType.OfferWindow)
			{
				if (Offer != null && !Offer.IsActivated)
				{
					GUIController.I.Back(false);
				}
			}
		}
	}

	private void OnOfferEvent(OfferEvent msg)
	{
		if (msg.Offer == Offer)
		{
			if (msg.EventType == OfferEvent.EventTypeE.Expired)
			{
				GUIType cCurGUI = GUIController.I.CurrentGUI;
				// While a battle result screen is current, an expiry does not pop the window here.
				if (cCurGUI != GUIType.BattleWin && cCurGUI != GUIType.BattleLose)
				{
					GUIController.I.Back(false);
				}
			}
		}
	}

	private void OnBuyClick(GameObject sender)
	{
		// Accept decides success; when it fails the window stays open.
		if (Offer.Accept(sender.transform))
		{
			if (Offer.IsMatch3)
			{
				GUIController.I.Switch(GUIType.Match3Game, false);
			}
			else
			{
				GUIController.I.Back(false);
			}
		}
	}

	public static void Show(Offer offer)
	{
		// The offer is stored before the push so that OnEnable finds it.
		Offer = offer;
		GUIController.I.Push(GUIType.OfferWindow, false);		
	}

	public static void SetOfferPicture(UISprite sprite, Offer offer)
	{
		string iconName = string.Empty;
		// Icon priority is Match3Sprite for match-3 offers, then the first item's icon, then the
		// first unit's icon; with none of these the name stays empty.
		if (offer.IsMatch3)
		{
			iconName = Match3Sprite;
		}
		else if (offer.Data.Items.Length > 0)
		{
			iconName = offer.Data.Items[0].Item.Picture.GetIconNameFromGarbage(string.Empty);
		}
		else if (offer.Data.Units.Length > 0)
		{
			iconName = offer.Data.Units[0].Unit.Picture.GetIconNameFromGarbage(string.Empty);
		}

		GameController.SetItemSprite(sprite, iconName);
	}
}
