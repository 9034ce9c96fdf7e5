using System;
using System.Collections.Generic;
using System.IO;
using Evolution.GameModel.Offers;
using Assets.Plugins.GameModel;
using ServerData;
using UnityEngine;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>Inventory and equipment, the flag shop and special offers in a new game.</summary>
	public class InventoryOfferRulesTests
	{
		/// <summary>
		/// The group's first offer is on at the player's level; taken, it is paid at its new price (not without it),
		/// gives its items and units, and is used up: the group holds no offer and this one comes no more.
		/// </summary>
		[Fact]
		public void AnOfferIsPaidAtItsNewPriceGivesItsLootAndIsUsedUp()
		{
			BuildingRulesTests.InNewGame((game, builder) =>
			{
				var group = game.Offers.GetGroup(1);
				var offer = group.CurrentOffer;
				Assert.Equal(1, offer.Data.Id);
				var crystals = game.ServerData.Items[2];
				var rifle = game.ServerData.Items[11];
				var medkit = game.ServerData.Items[31];
				var events = new List<OfferEvent>();
				// The subscription comes before Accept, so Single proves that a taken offer raises
				// exactly one event.
				CommandsStreams.Main.Subscribe<OfferEvent>(events.Add);
				// This sets the crystals to exactly 4, whatever the new game starts with. 4 is
				// refused and 5 is paid down to 0, so the offer's price is 5.
				game.Warehouse.AddItem(crystals, 4 - game.Warehouse.GetTotalCount(crystals));

				Assert.False(offer.Accept(null));
				Assert.Equal(4, game.Warehouse.GetTotalCount(crystals));
				Assert.Null(game.Warehouse.GetUniqueItem(rifle));
				Assert.Same(offer, group.CurrentOffer);

				game.Warehouse.AddItem(crystals, 1);
				Assert.True(offer.Accept(null));
				Assert.Equal(0, game.Warehouse.GetTotalCount(crystals));
				Assert.Equal(1, game.Warehouse.GetTotalCount(rifle));
				Assert.Equal(5, game.Warehouse.GetTotalCount(medkit));
				Assert.Equal(2, Assert.Single(game.Allies.Units).Id);
				Assert.Equal(OfferEvent.EventTypeE.Use, Assert.Single(events).EventType);
				Assert.Null(group.CurrentOffer);
				Assert.False(offer.IsAvailable);
				// A new event round still brings no offer to the group, since this offer is used
				// up.
				game.Offers.GenerateEvent();
				Assert.Null(group.CurrentOffer);
			});
		}

		static InventoryEntry Entry(ModelWarehouse.UniqueItem item)
		{
			// The entry is built from the prefab JSON copied to the test output's Data folder.
			var prefab = UnityEngine.StandIn.Prefab.Read(Path.Combine(AppContext.BaseDirectory, "Data", "InventoryEntry.json"));
			var entry = ((GameObject)UnityEngine.Object.Instantiate(prefab)).GetComponent<InventoryEntry>();
			entry.SetUniqueItem(item);
			return entry;
		}

		/// <summary>
		/// The Wear button of an inventory entry puts its item on and takes off the worn item of its kind (a pistol
		/// for a pistol; a heavy weapon goes beside the pistol); the player fights with what is worn and keeps his health.
		/// </summary>
		[Fact]
		public void WearingAnItemTakesOffTheWornOneOfItsKind()
		{
			BuildingRulesTests.InNewGame((game, builder) =>
			{
				var pistol = game.Warehouse.GetUniqueItem(game.ServerData.Items[10]);
				var revolver = game.Warehouse.AddItem(game.ServerData.Items[26], 1);
				var rifle = game.Warehouse.AddItem(game.ServerData.Items[11], 1);
				// Health is set to 60 so the test can check that changing weapons keeps it.
				game.SetHealth(60);
				Assert.True(pistol.IsPuton);

				var entry = Entry(revolver);
				// This sends ClickHandler with the button, as a tap on Wear would.
				entry.SendMessage("ClickHandler", entry.transform.Find("WearButton").gameObject);
				Assert.True(revolver.IsPuton);
				Assert.False(pistol.IsPuton);
				Assert.Equal(26, game.Player.Weapon.Id);
				Assert.Equal(game.ServerData.GetPhrase("BagPuton"), entry.RightFrameTitle.text);
				Assert.Equal(60, (int)game.Health.CurrentValue);

				entry = Entry(rifle);
				// The rifle goes into the second weapon slot, so the revolver stays on as the main
				// weapon.
				entry.SendMessage("ClickHandler", entry.transform.Find("WearButton").gameObject);
				Assert.True(rifle.IsPuton);
				Assert.True(revolver.IsPuton);
				Assert.Equal(26, game.Player.Weapon.Id);
				Assert.Equal(11, game.Player.SecondWeapon.Id);
			});
		}

		/// <summary>
		/// The machinegun ammo that the player can hold is his skill's; an active bullets bonus adds its percent while
		/// its time lasts. Ammo added past the limit stops at it.
		/// </summary>
		[Fact]
		public void AmmoStopsAtThePlayersLimitWhichAnActiveBulletsBonusRaises()
		{
			BuildingRulesTests.InNewGame((game, builder) =>
			{
				var ammo = Item.TypeE.AmmoMachinegun;
				var belts = game.ServerData.StoreGoods[6];
				// The skill's limit is 200, so adding 250 leaves 200.
				Assert.Equal(200, game.Warehouse.GetMaxCapacityForResource(ammo));
				game.Warehouse.AddResources(ammo, 250);
				Assert.Equal(200, game.Warehouse.GetCountableCountByType(ammo));

				// These diamonds are for activating the bullets bonus.
				game.Warehouse.AddResources(Item.TypeE.Diamond, 2);
				Assert.True(game.Baffs.Activate(belts));
				// 300 is 200 plus the bonus's 50%.
				Assert.Equal(300, game.Warehouse.GetMaxCapacityForResource(ammo));
				// Item2 is the part of the 150 that fitted: 300 − 200 = 100.
				Assert.Equal(100, game.Warehouse.AddResources(ammo, 150).Item2);
				Assert.Equal(300, game.Warehouse.GetCountableCountByType(ammo));

				// An hour runs out the bonus's timer, and the limit falls back to 200.
				belts.Timer.EatTime(TimeSpan.FromHours(1), false);
				Assert.Equal(200, game.Warehouse.GetMaxCapacityForResource(ammo));
			});
		}

		static T Widget<T>(GameObject parent, string name) where T : Component
		{
			var child = new GameObject(name);
			child.transform.parent = parent.transform;
			return child.AddComponent<T>();
		}

		/// <summary>The flag shop's screen as it holds its controller, its grid, its section buttons and its entries' prefab.</summary>
		static FlagShopController FlagShop()
		{
			var screen = new GameObject("FlagShop");
			var shop = screen.AddComponent<FlagShopController>();
			shop.FlagShopEntryPrefab = UnityEngine.StandIn.Prefab.Read(Path.Combine(AppContext.BaseDirectory, "Data", "FlagShopEntry.json"));
			Widget<UIPanel>(screen, "Panel");
			shop.DraggablePanel = screen.transform.Find("Panel").gameObject.AddComponent<UIDraggablePanel>();
			shop.Grid = Widget<UIGrid>(shop.DraggablePanel.gameObject, "Grid");
			shop.SectionButtons = new[] { Widget<ShopFilterButton>(screen, "Common"), Widget<ShopFilterButton>(screen, "Premium") };
			foreach (var button in shop.SectionButtons)
			{
				button.Label = Widget<UILabel>(button.gameObject, "Label");
				button.Bg = Widget<UISprite>(button.gameObject, "Bg");
			}
			return shop;
		}

		/// <summary>
		/// A flag of the flag shop is bought once, for its price; then its entry puts it on and off, and a flag put on
		/// takes off the flag worn before.
		/// </summary>
		[Fact]
		public void AFlagIsBoughtOnceAndOnlyOneFlagIsWorn()
		{
			BuildingRulesTests.InNewGame((game, builder) =>
			{
				var gold = game.ServerData.Items[1];
				var flag = game.ServerData.Items[60];
				// Gold is set to exactly 400; after the 300 price, 100 is left.
				game.Warehouse.AddItem(gold, 400 - game.Warehouse.GetTotalCount(gold));
				var shop = FlagShop();
				// One step lets the shop fill its grid, so the entry exists.
				UnityEngine.StandIn.Engine.Step();
				var entry = Assert.Single(shop.Grid.GetComponentsInChildren<FlagShopEntry>());
				Assert.Equal(flag.Id, entry.GetItemId());

				entry.SendMessage("ClickHandler", entry.BuyGold.gameObject);
				Assert.Equal(100, game.Warehouse.GetTotalCount(gold));
				var worn = game.Warehouse.GetUniqueItem(flag);
				Assert.Equal(1, worn.Count);
				Assert.True(entry.PutOnBg.enabled);
				Assert.False(entry.BuyGoldLabel.enabled);
				// The gold is topped up so the second purchase can only fail because the flag is
				// owned. The balance stays at 400.
				game.Warehouse.AddItem(gold, 300);
				Assert.False(game.Shop.BuyGood(entry.GetStoreGood(), 0, null, null));
				Assert.Equal(400, game.Warehouse.GetTotalCount(gold));
				Assert.Equal(1, worn.Count);

				entry.SendMessage("ClickHandler", entry.PutOn.gameObject);
				Assert.True(worn.IsPuton);
				Assert.True(entry.Using.enabled);

				var banner = game.Warehouse.AddItem(game.ServerData.Items[61], 1);
				// Setting IsPuton directly also takes off the other flag, so the one-flag rule
				// holds outside the entry too.
				banner.IsPuton = true;
				Assert.False(worn.IsPuton);
				Assert.False(entry.Using.enabled);

				entry.SendMessage("ClickHandler", entry.PutOn.gameObject);
				Assert.True(worn.IsPuton);
				Assert.False(banner.IsPuton);
				// Tapping PutOn on the flag already worn takes it off.
				entry.SendMessage("ClickHandler", entry.PutOn.gameObject);
				Assert.False(worn.IsPuton);
			});
		}
	}
}
