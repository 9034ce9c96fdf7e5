/*
 * Drives the working buildings of a fresh game from BuildingRulesTests.InNewGame through their
 * produce cycle. A start is refused while the warehouse lacks the price, and a start that succeeds
 * takes the price at once and occupies the build squad. Game time is then moved forward by
 * IncreaseGameTime commands, and a builder update lets the building mark its work done. A take
 * hands over the result. Between the steps, the tests read the warehouse back to show exactly what
 * was paid and what was received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Locations;
using UnityEngine;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>
	/// The Outpost's working buildings: the polygon trains ally ranks, the workshop crafts, the factory upgrades
	/// weapons, the missile battery makes and fires its missile, the radar sells shield time, the supply centre
	/// delivers, the airport sells helicopters, the storage holds.
	/// </summary>
	public class ProductionRulesTests
	{
		/// <summary>
		/// Game time moves when this command is published on the main stream. Buildings notice the
		/// new time on the next builder.Update, which is why each Pass below is followed by one.
		/// </summary>
		static void Pass(TimeSpan time)
		{
			CommandsStreams.Main.OnNext(new IncreaseGameTime(time));
		}

		/// <summary>
		/// Looks the item up by its server-data id and returns the total the warehouse holds of it.
		/// </summary>
		static int Count(ModelGame game, int itemId)
		{
			return game.Warehouse.GetTotalCount(game.ServerData.Items[itemId]);
		}

		[Fact]
		public void ThePolygonTrainsAnAllyToTheNextRankForThePricePaidAtTheStart()
		{
			BuildingRulesTests.InNewGame((game, builder) =>
			{
				var gold = game.ServerData.Items[1];
				var sender = new GameObject("train").transform;
				var polygon = (ModelBuildingPolygon)builder.GetBuilding(BuildingType.Polygon);
				polygon.SetCurrentLevel(2);
				var barracks = (ModelBuildingBarracks)builder.GetBuilding(BuildingType.Barraks);
				game.Warehouse.AddItem(gold, 300);
				game.BuyUnit(barracks.Units.Single(x => x.Unit.Unit.Title == "Sergeant"));
				var ally = Assert.Single(game.Allies.Units);
				var corporal = game.ServerData.PlayerRanks[2];
				// The rank upgrade costs a single (item, count) pair, and Item2 is the count of
				// gold added below.
				var price = ally.GetUpgradeRankPrice(corporal).Single().Item2;

				// Buying the Sergeant leaves no gold, as the zero after the paid start below
				// shows. So this first start is refused and no unit is set training.
				Assert.False(polygon.StartTrain(ally, sender));
				Assert.Null(polygon.TrainUnit);

				game.Warehouse.AddItem(gold, price);
				Assert.True(polygon.StartTrain(ally, sender));
				Assert.Equal(0, game.Warehouse.GetTotalCount(gold));
				Assert.Equal(1, game.BuildSquadInWork);

				// One second short of the upgrade time, the training is not done; the next second
				// completes it, so the time counts exactly.
				Pass(ally.GetUpgradeRankTime(corporal) - TimeSpan.FromSeconds(1));
				builder.Update(0.1f);
				Assert.False(polygon.TrainDone);
				Pass(TimeSpan.FromSeconds(1));
				builder.Update(0.1f);
				Assert.True(polygon.TrainDone);
				Assert.Equal(0, game.BuildSquadInWork);

				// Paid at the start, the rank is not paid again when the ally is taken.
				polygon.TakeUnit(null);
				// Taking the ally gives it the Corporal rank; the polygon empties its training
				// slot but keeps the ally as the last one trained.
				Assert.Same(corporal, ally.Rank);
				Assert.Null(polygon.TrainUnit);
				Assert.Same(ally, polygon.LastTrainUnit);
			});
		}

		[Fact]
		public void TheWorkshopCraftsAnItemForItsPriceInItsTimeOrAtOnceForCrystals()
		{
			BuildingRulesTests.InNewGame((game, builder) =>
			{
				var sender = new GameObject("craft").transform;
				var workshop = (ModelBuildingWorkshop)builder.GetBuilding(BuildingType.Workshop);
				workshop.SetCurrentLevel(2);
				// Picks the workshop entry for item 31; Single requires that item to appear
				// exactly once in the list.
				var medkit = workshop.Items.Single(x => x.WorkshopItem.Item.Id == 31);

				// With no gold the craft is refused; the 40 gold added next pay it exactly,
				// leaving 0.
				Assert.False(workshop.StartProduce(medkit, sender));
				Assert.Null(workshop.CurProduct);

				game.Warehouse.AddItem(game.ServerData.Items[1], 40);
				Assert.True(workshop.StartProduce(medkit, sender));
				Assert.Equal(0, Count(game, 1));
				Assert.Equal(1, game.BuildSquadInWork);
				// 59 minutes leave the craft unfinished and one more minute completes it, so this
				// craft takes an hour.
				Pass(TimeSpan.FromMinutes(59));
				builder.Update(0.1f);
				Assert.False(workshop.ProduceDone);
				Pass(TimeSpan.FromMinutes(1));
				builder.Update(0.1f);
				Assert.True(workshop.ProduceDone);
				Assert.Equal(0, game.BuildSquadInWork);
				workshop.TakeProduct(null);
				Assert.Equal(1, Count(game, 31));
				// CraftList counts how many of each item the workshop has crafted; one medkit so
				// far.
				Assert.Equal(1, workshop.CraftList[medkit.WorkshopItem.Item]);

				// Ended at once: the time left is paid in crystals and the item is taken.
				game.Warehouse.AddItem(game.ServerData.Items[1], 40);
				Assert.True(workshop.StartProduce(medkit, sender));
				// No crystals (item 2) are held yet, so finishing the craft early is refused.
				Assert.False(workshop.CompleteProduce());
				game.Warehouse.AddItem(game.ServerData.Items[2], 100);
				// The crystal price is read before completing; afterwards 100 minus its count must
				// remain.
				var price = workshop.CompleteProducePrice;
				Assert.True(workshop.CompleteProduce());
				Assert.Equal(100 - price.Item2, Count(game, 2));
				Assert.Null(workshop.CurProduct);
				// The rushed medkit goes straight into the warehouse, making two, and frees the
				// build squad without a TakeProduct call.
				Assert.Equal(2, Count(game, 31));
				Assert.Equal(0, game.BuildSquadInWork);
			});
		}

		[Fact]
		public void TheFactoryRaisesAWeaponsUpgradeALevelForItsPriceWhenItsTimeIsUp()
		{
			BuildingRulesTests.InNewGame((game, builder) =>
			{
				var sender = new GameObject("upgrade").transform;
				var factory = (ModelBuildingFactory)builder.GetBuilding(BuildingType.Factory);
				factory.SetCurrentLevel(2);
				// AddItem returns the warehouse entry for the rifle, which the factory must then
				// offer among its items.
				var rifle = game.Warehouse.AddItem(game.ServerData.Items[11], 1);
				Assert.Contains(rifle, factory.GetItems());
				var damage = rifle.GetSkillUpgrade("Damage");
				var level = damage.Level;

				// 99 gold are refused and one more makes 100, all of which the start takes, so the
				// price of this upgrade is 100.
				game.Warehouse.AddItem(game.ServerData.Items[1], 99);
				Assert.False(factory.StartProduce(damage, sender));
				game.Warehouse.AddItem(game.ServerData.Items[1], 1);
				Assert.True(factory.StartProduce(damage, sender));
				Assert.Equal(0, Count(game, 1));
				// The upgrade level stays as it was while production runs; it rises by one at
				// TakeProduct.
				Assert.Equal(level, damage.Level);

				// Exactly the current upgrade time passes, which is enough for ProductDone.
				Pass(damage.GetCurUpgradeTime());
				builder.Update(0.1f);
				Assert.True(factory.ProductDone);
				Assert.Equal(0, game.BuildSquadInWork);
				factory.TakeProduct(null);
				Assert.Equal(level + 1, damage.Level);
				Assert.Null(factory.CurProduct);
				Assert.Same(rifle, factory.LastProduct);
			});
		}

		[Fact]
		public void TheMissileBatteryFiresItsMissileRechargesAndMakesANewOneForTheRocketPrice()
		{
			BuildingRulesTests.InNewGame((game, builder) =>
			{
				var sender = new GameObject("rocket").transform;
				var zrk = (ModelBuildingZrk)builder.GetBuilding(BuildingType.Zrk);
				zrk.SetCurrentLevel(2);
				// The battery starts with a missile; UseBomb with null arguments fires it and
				// moves the battery to Recharge.
				Assert.Equal(ModelBuildingZrk.StateE.WithMissle, zrk.State);

				zrk.UseBomb(null, null);
				Assert.Equal(ModelBuildingZrk.StateE.Recharge, zrk.State);

				// The recharge is bought off in crystals.
				zrk.BuyRechargeTime();
				// Without crystals the buy-off does nothing and the state stays Recharge; after
				// 100 crystals are added it moves on to NoMissle.
				Assert.Equal(ModelBuildingZrk.StateE.Recharge, zrk.State);
				game.Warehouse.AddItem(game.ServerData.Items[2], 100);
				zrk.BuyRechargeTime();
				Assert.Equal(ModelBuildingZrk.StateE.NoMissle, zrk.State);

				// A new missile costs 100 gold, as the zero left after the start shows; with no
				// gold held, the start is refused.
				Assert.False(zrk.StartProduce(sender));
				Assert.Equal(ModelBuildingZrk.StateE.NoMissle, zrk.State);
				game.Warehouse.AddItem(game.ServerData.Items[1], 100);
				Assert.True(zrk.StartProduce(sender));
				Assert.Equal(0, Count(game, 1));
				Assert.Equal(ModelBuildingZrk.StateE.ProduceMissle, zrk.State);
				Assert.Equal(1, game.BuildSquadInWork);

				// One builder update, with no game time passed, finishes the missile, frees the
				// build squad and shows the ready popup.
				builder.Update(0.1f);
				Assert.Equal(ModelBuildingZrk.StateE.WithMissle, zrk.State);
				Assert.Equal(0, game.BuildSquadInWork);
				Assert.Equal("Missile ready", UnityEngine.Object.FindObjectOfType<BombPopupController>().Desc.text);
			});
		}

		[Fact]
		public void TheSupplyCentreDeliversASlotOnceADay()
		{
			BuildingRulesTests.InNewGame((game, builder) =>
			{
				var sender = new GameObject("supply").transform;
				var supply = (ModelBuildingSupply)builder.GetBuilding(BuildingType.Supply);
				supply.SetCurrentLevel(2);
				// At level 2 the supply centre offers exactly one slot.
				var slot = Assert.Single(supply.SupplyItems);

				// A delivery starts without any payment; once its delivery time passes, it brings
				// 50 of item 4 and marks the slot taken.
				Assert.True(supply.StartProduce(slot, 0, sender));
				Assert.Equal(1, game.BuildSquadInWork);
				Pass(slot.GetDeliveryTime());
				builder.Update(0.1f);
				Assert.True(supply.ProductDone);
				supply.TakeProduct(null);
				Assert.Equal(50, Count(game, 4));
				Assert.True(slot.Taken);

				// Taken today: a second delivery brings nothing until the date changes.
				Assert.True(supply.StartProduce(slot, 0, sender));
				supply.TakeProduct(null);
				Assert.Equal(50, Count(game, 4));
				// DateChanged clears the slot's taken flag, so the third delivery adds another 50,
				// making 100.
				CommandsStreams.Main.OnNext(new DateChanged(new DateTime(2026, 1, 2)));
				Assert.False(slot.Taken);
				Assert.True(supply.StartProduce(slot, 0, sender));
				supply.TakeProduct(null);
				Assert.Equal(100, Count(game, 4));
			});
		}

		[Fact]
		public void TheAirportSellsAHelicopterOnceForItsPriceAndListsOnlyThoseWhoseTechIsResearched()
		{
			BuildingRulesTests.InNewGame((game, builder) =>
			{
				var gold = game.ServerData.Items[1];
				var airport = (ModelBuildingAirport)builder.GetBuilding(BuildingType.Airport);
				airport.SetCurrentLevel(2);
				// Helicopter 1 is owned and current from the start; helicopter 2 is not listed
				// until the laboratory researches tech 1.
				var transport = airport.GetHelicopter(1);
				var gunship = airport.GetHelicopter(2);
				Assert.True(transport.Buyed);
				Assert.Same(transport, airport.CurrentHelicopter);
				Assert.Same(transport, Assert.Single(airport.HelicopterList));

				var lab = (ModelBuildingLaboratory)builder.GetBuilding(BuildingType.Laboratory);
				lab.SetCurrentLevel(1);
				game.Warehouse.AddItem(gold, 1000);
				game.Warehouse.AddItem(game.ServerData.Items[2], 100);
				// The research is started and then finished at once with the crystals added above;
				// after that the airport lists both helicopters.
				Assert.True(lab.StartResearch(game.TechTree.GetTech(1), new GameObject("research").transform));
				Assert.True(lab.CompleteResearch());
				Assert.Equal(2, airport.HelicopterList.Count);

				// The gold left after the research is short of the gunship price. With 300 more
				// the buy succeeds and leaves no gold, so the price equals all the gold then held.
				Assert.False(airport.BuyHelicopter(gunship, null));
				Assert.False(gunship.Buyed);
				game.Warehouse.AddItem(gold, 300);
				Assert.True(airport.BuyHelicopter(gunship, null));
				Assert.True(gunship.Buyed);
				Assert.Equal(0, game.Warehouse.GetTotalCount(gold));
				game.Warehouse.AddItem(gold, 1000);
				// A helicopter already bought is refused a second time, and the 1000 gold added
				// stay untouched.
				Assert.False(airport.BuyHelicopter(gunship, null));
				Assert.Equal(1000, game.Warehouse.GetTotalCount(gold));
			});
		}

		[Fact]
		public void TheRadarSellsNoShieldTimeWhileTheServersShieldTimeIsUnknown()
		{
			BuildingRulesTests.InNewGame((game, builder) =>
			{
				var energy = game.ServerData.Items[3];
				var radar = (ModelBuildingRadar)builder.GetBuilding(BuildingType.Radar);
				radar.SetCurrentLevel(2);
				// Energy is item 3; its count is recorded so the test can show that the refused
				// buy takes none of it.
				game.Warehouse.AddItem(energy, 5);
				var count = game.Warehouse.GetTotalCount(energy);
				var answers = new List<BuildingRadarEvent>();
				// The subscription is made before the buy so that the radar's response event is
				// caught.
				CommandsStreams.Main.Subscribe<BuildingRadarEvent>(answers.Add);

				Assert.False(radar.BuyShieldTime(new GameObject("shield").transform));
				Assert.False(radar.IsRadarActivating);
				Assert.False(radar.IsShieldEnabled);
				Assert.Equal(count, game.Warehouse.GetTotalCount(energy));
				var answer = Assert.Single(answers);
				Assert.Equal(BuildingRadarEvent.EventTypeE.StartProduceResponse, answer.EventType);
				Assert.False(answer.Success);
			});
		}

		[Fact]
		public void ABuiltStorageSetsTheLimitOfItsResource()
		{
			BuildingRulesTests.InNewGame((game, builder) =>
			{
				var metal = game.ServerData.Items[4];
				var storage = builder.GetBuilding(BuildingType.ResourceStorage);
				// Before the storage is built, metal is capped at 100000; building the storage at
				// level 2 sets the cap to 1000.
				Assert.Equal(100000, game.Warehouse.GetMaxCapacityForResource(metal.Type));

				Assert.True(storage.SetCurrentLevel(2));
				Assert.Equal(1000, game.Warehouse.GetMaxCapacityForResource(metal.Type));
				// Adding 1200 against that cap stores only 1000.
				game.Warehouse.AddItem(metal, 1200);
				Assert.Equal(1000, game.Warehouse.GetTotalCount(metal));
			});
		}
	}
}
