/*
 * Checks that the Outpost's barracks in a new game hires the sergeant and raises an ally's rank
 * only when the warehouse holds the gold asked, taking it only when the step succeeds. Each test
 * runs inside BuildingRulesTests.InNewGame, which resets the command streams and sets the data
 * folder back afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Evolution.GameModel;
using Evolution.Protocols;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The barracks of the Outpost hire allies.</summary>
	public class BarracksRulesTests
	{
		[Fact]
		public void AnAllyIsHiredForItsPriceOnlyWhenTheWarehouseHoldsIt()
		{
			BuildingRulesTests.InNewGame((game, builder) =>
			{
				var gold = game.ServerData.Items[1];
				var barracks = (ModelBuildingBarracks)builder.GetBuilding(BuildingType.Barraks);
				var sergeant = barracks.Units.Single(x => x.Unit.Unit.Title == "Sergeant");
				var sent = new List<AllyListChangeCommand>();
				CommandsStreams.Main.Subscribe<AllyListChangeCommand>(sent.Add);
				// With 299 gold the hire below fails: the gold stays and no AllyListChangeCommand
				// is sent.
				game.Warehouse.AddItem(gold, 299);

				game.BuyUnit(sergeant);
				Assert.Equal(299, game.Warehouse.GetTotalCount(gold));
				Assert.Empty(game.Allies.Units);
				Assert.Empty(sent);

				// 299 + 101 = 400; the hire takes 300 (the sergeant's price), leaving 100.
				game.Warehouse.AddItem(gold, 101);
				game.BuyUnit(sergeant);
				Assert.Equal(100, game.Warehouse.GetTotalCount(gold));
				var ally = Assert.Single(game.Allies.Units);
				Assert.Equal(2, ally.Id);
				Assert.Equal(AllyListChangeCommand.ChangeReasonE.Buyed, Assert.Single(sent).Reason);

				// The same ally is not hired twice.
				game.BuyUnit(sergeant);
				Assert.Equal(100, game.Warehouse.GetTotalCount(gold));
				Assert.Single(game.Allies.Units);
			});
		}

		[Fact]
		public void AnAllysRankIsRaisedForItsPriceOnlyWhenTheWarehouseHoldsIt()
		{
			BuildingRulesTests.InNewGame((game, builder) =>
			{
				var gold = game.ServerData.Items[1];
				var barracks = (ModelBuildingBarracks)builder.GetBuilding(BuildingType.Barraks);
				// 300 pays the sergeant exactly, so the warehouse is empty when the first upgrade
				// is tried.
				game.Warehouse.AddItem(gold, 300);
				game.BuyUnit(barracks.Units.Single(x => x.Unit.Unit.Title == "Sergeant"));
				var ally = Assert.Single(game.Allies.Units);
				var corporal = game.ServerData.PlayerRanks[2];
				var price = ally.GetUpgradeRankPrice(corporal).Single().Item2;
				var rank = ally.Rank;

				ally.UpgradeRank(corporal);
				Assert.Same(rank, ally.Rank);
				Assert.Equal(0, game.Warehouse.GetTotalCount(gold));

				// Adding exactly the price lets the upgrade succeed and leaves 0 gold.
				game.Warehouse.AddItem(gold, price);
				ally.UpgradeRank(corporal);
				Assert.Same(corporal, ally.Rank);
				Assert.Equal(0, game.Warehouse.GetTotalCount(gold));
			});
		}
	}
}
