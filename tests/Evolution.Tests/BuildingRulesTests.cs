using System;
using Evolution.GameModel;
using Evolution.Protocols;
using UnityEngine;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The rules of the buildings of the start location "Outpost" in a new game: build, upgrade, squads, mines, research.</summary>
	public class BuildingRulesTests
	{
		/// <summary>
		/// A new game (ModelGame as KillemAll leaves it, the command streams new as KillemAll makes them, so that no older
		/// game hears this one's events) saving to a temp folder; the body gets the game and the Outpost's buildings.
		/// </summary>
		internal static void InNewGame(Action<ModelGame, BuilderController> body)
		{
			// Kept and set back in finally, even when an assert in the body fails.
			var data = Environment.GetEnvironmentVariable("EVOLUTION_DATA");
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", GameDataTests.TempDir("rules"));
			try
			{
				CommandsStreams.ResetChans();
				var game = CoreTests.StartModelGame();
				// The rules below hold for the start location's buildings.
				Assert.Equal("Outpost", game.CurrentLocation.Title);
				body(game, game.CurrentLocation.Builder);
			}
			finally
			{
				Environment.SetEnvironmentVariable("EVOLUTION_DATA", data);
			}
		}

		/// <summary>Game time passes, as the game's time boost tells the model.</summary>
		static void Pass(TimeSpan time)
		{
			CommandsStreams.Main.OnNext(new IncreaseGameTime(time));
		}

		[Fact]
		public void ABuildingIsBuiltForItsPriceByAFreeSquadWhenItsTimeIsUpThenUpgradedToItsLastLevel()
		{
			InNewGame((game, builder) =>
			{
				var gold = game.ServerData.Items[1];
				var mine = builder.GetBuilding(BuildingType.Mine);
				var workshop = builder.GetBuilding(BuildingType.Workshop);

				// No gold yet: the build fails and the mine stays unbuilt.
				Assert.False(mine.StartBuild(null));
				Assert.True(mine.IsNone);

				game.Warehouse.AddItem(gold, 1000);
				Assert.True(mine.StartBuild(null));
				Assert.True(mine.IsBuildProcess);
				// The mine's first level costs 100: 1000 - 100 = 900.
				Assert.Equal(900, game.Warehouse.GetTotalCount(gold));
				Assert.Equal(1, game.BuildSquadInWork);

				// The one squad is at work: no other building starts, nor pays.
				Assert.False(workshop.StartBuild(null));
				Assert.True(workshop.IsNone);
				Assert.Equal(900, game.Warehouse.GetTotalCount(gold));

				// 4 s is not enough and 8 s is: the build time lies between them.
				Pass(TimeSpan.FromSeconds(4));
				Assert.True(mine.IsBuildProcess);
				Pass(TimeSpan.FromSeconds(4));
				Assert.True(mine.IsNormal);
				Assert.Equal(1, mine.Level);
				Assert.Equal(0, game.BuildSquadInWork);

				// The upgrade costs and lasts what the next level says.
				Assert.True(mine.StartBuild(null));
				// Level 2 costs 200: 900 - 200 = 700. It is built within 120 s.
				Assert.Equal(700, game.Warehouse.GetTotalCount(gold));
				Pass(TimeSpan.FromSeconds(120));
				Assert.Equal(2, mine.Level);
				Assert.Equal(800, mine.Capacity);
				// Level 2 is the last: no further upgrade starts and nothing is paid.
				Assert.False(mine.StartBuild(null));
				Assert.Equal(700, game.Warehouse.GetTotalCount(gold));
			});
		}

		[Fact]
		public void ABuildIsEndedAtOnceForCrystalsAndWithAllSquadsBusyTheMessageBoxSellsASecondOne()
		{
			InNewGame((game, builder) =>
			{
				var crystals = game.ServerData.Items[2];
				game.Warehouse.AddItem(game.ServerData.Items[1], 1000);
				var mine = builder.GetBuilding(BuildingType.Mine);
				// Nothing is being built, so there is nothing to end.
				Assert.False(mine.CompleteBuild(null));

				Assert.True(mine.StartBuild(null));
				// No crystals yet, so the build cannot be ended at once.
				Assert.False(mine.CompleteBuild(null));
				Assert.True(mine.IsBuildProcess);

				game.Warehouse.AddItem(crystals, 30);
				// The price is in crystals; its amount comes from the data and is not fixed here.
				var price = mine.GetCompleteBuildPrice();
				Assert.Same(crystals, price.Item1);
				Assert.True(mine.CompleteBuild(null));
				Assert.True(mine.IsNormal);
				Assert.Equal(30 - price.Item2, game.Warehouse.GetTotalCount(crystals));
				Assert.Equal(0, game.BuildSquadInWork);

				// The squad builds the workshop: the mine's upgrade waits, and the message box offers a second squad for 20 crystals.
				Assert.True(builder.GetBuilding(BuildingType.Workshop).StartBuild(null));
				Assert.False(mine.StartBuild(null));
				var modal = UnityEngine.Object.FindObjectOfType<ModalController>();
				Assert.Equal(game.ServerData.GetPhrase("BuildingBuySquad"), modal.TextLabel.text);
				// Button2 buys the second squad for 20 crystals: 30 - price - 20 = 10 - price.
				modal.Button2.SendMessage("OnClick");
				Assert.Equal(2, game.BuildSquadCount);
				Assert.Equal(10 - price.Item2, game.Warehouse.GetTotalCount(crystals));
				Assert.True(mine.StartBuild(null));
				Assert.Equal(2, game.BuildSquadInWork);

				// Two squads are the most: the box only says so.
				Assert.False(builder.GetBuilding(BuildingType.Factory).StartBuild(null));
				Assert.Equal(game.ServerData.GetPhrase("BuildingMaxSquad"), modal.TextLabel.text);
				// With the most squads at work the box has no buy button.
				Assert.False(modal.Button2.activeSelf);
			});
		}

		[Fact]
		public void AMineProducesItsIncomeAnHourUpToItsCapacityAndTheCollectGoesToThePlayer()
		{
			InNewGame((game, builder) =>
			{
				var metal = game.ServerData.Items[4];
				var mine = builder.GetBuilding(BuildingType.Mine);
				Assert.Null(mine.ResMining);
				mine.SetCurrentLevel(1);
				var mining = mine.ResMining;

				// A new mine stands full.
				Assert.Equal(500, mining.CollectResources(null));
				Assert.Equal(500, game.Warehouse.GetTotalCount(metal));
				Assert.Equal(0, mining.CollectResources(null));

				Pass(TimeSpan.FromHours(1));
				// 60 an hour: one hour after the collect, 60 of the 500 are back.
				Assert.Equal(60, (int)mining.ResAmount);
				// Ten more hours would give 600 more, but the capacity holds the amount at 500.
				Pass(TimeSpan.FromHours(10));
				Assert.Equal(500f, mining.ResAmount);
				Assert.Equal(500, mining.CollectResources(null));
				Assert.Equal(1000, game.Warehouse.GetTotalCount(metal));
			});
		}

		[Fact]
		public void ABrokenBuildingIsRepairedForItsPriceByAFreeSquadWhenItsRepairTimeIsUp()
		{
			InNewGame((game, builder) =>
			{
				var gold = game.ServerData.Items[1];
				var mine = builder.GetBuilding(BuildingType.Mine);
				// An unbuilt mine cannot be broken.
				mine.Damage();
				Assert.False(mine.IsBroken);

				mine.SetCurrentLevel(1);
				mine.Damage();
				Assert.True(mine.IsBroken);
				Assert.False(mine.StartRepair(null));

				game.Warehouse.AddItem(gold, 100);
				Assert.True(mine.StartRepair(null));
				// The repair costs 50: 100 - 50.
				Assert.Equal(50, game.Warehouse.GetTotalCount(gold));
				Assert.Equal(1, game.BuildSquadInWork);

				// The repair ends on the location's next update of its buildings after its time.
				Pass(TimeSpan.FromMinutes(10));
				Assert.True(mine.IsBroken);
				// Any update after the repair time ends the repair; 0.1 s is only one frame's
				// worth.
				builder.Update(0.1f);
				Assert.False(mine.IsBroken);
				Assert.Equal(0, game.BuildSquadInWork);
				// The mine is no longer broken, so there is nothing to repair, though 50 gold is
				// left.
				Assert.False(mine.StartRepair(null));
			});
		}

		[Fact]
		public void ATechIsResearchedInABuiltLaboratoryAndOpensTheTechsThatNeedIt()
		{
			InNewGame((game, builder) =>
			{
				var gold = game.ServerData.Items[1];
				var sender = new GameObject("research").transform;
				var lab = (ModelBuildingLaboratory)builder.GetBuilding(BuildingType.Laboratory);
				var sights = game.TechTree.GetTech(1);
				var hands = game.TechTree.GetTech(2);
				// The lab is not built yet, so no tech is available.
				Assert.False(sights.CheckAvailable());

				lab.SetCurrentLevel(1);
				Assert.True(sights.CheckAvailable());
				// hands needs sights to be researched first.
				Assert.False(hands.CheckAvailable());
				// No gold: the research cannot start.
				Assert.False(lab.StartResearch(sights, sender));

				game.Warehouse.AddItem(gold, 1000);
				Assert.True(lab.StartResearch(sights, sender));
				// The research of sights costs 300: 1000 - 300 = 700. It also takes the build
				// squad.
				Assert.Equal(700, game.Warehouse.GetTotalCount(gold));
				Assert.Equal(1, game.BuildSquadInWork);
				// Ending the research at once needs crystals, and there are none yet.
				Assert.False(lab.CompleteResearch());

				game.Warehouse.AddItem(game.ServerData.Items[2], 100);
				// With crystals the research ends at once, which frees the squad and opens hands.
				Assert.True(lab.CompleteResearch());
				Assert.True(sights.Completed);
				Assert.Null(lab.CurTech);
				Assert.Equal(0, game.BuildSquadInWork);
				Assert.True(hands.CheckAvailable());
			});
		}
	}
}
