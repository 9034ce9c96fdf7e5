using Xunit;

namespace Evolution.Tests
{
	/// <summary>What the player's level opens in a new game: the map's locations and the quests of the quest list.</summary>
	public class QuestMapRulesTests
	{
		[Fact]
		public void ThePlayersLevelOpensTheLocationsAndQuestsThatAskForItAndTheCapturesQuestIsNeverListed()
		{
			BuildingRulesTests.InNewGame((game, builder) =>
			{
				var town = game.CurrentMap.GetLocation(2);
				// The capture quest (PersistId 1) must stay closed at every level checked here.
				var capture = game.QuestManager.Quests.Find(q => q.PersistId == 1);
				var raid = game.QuestManager.Quests.Find(q => q.PersistId == 2);
				Assert.True(game.CurrentLocation.IsAvailable);
				Assert.False(town.IsAvailable);
				Assert.False(raid.IsAvailable);
				Assert.False(capture.IsAvailable);

				// 100 experience make level 2.
				game.Player.AddDrop(game.ServerData.Items[5], 100, Evolution.Protocols.Game.UnitExpChanged.ReasonE.ExpAddedFromDrop);
				// Level 2 opens location 2 and the raid quest, but the capture quest stays closed.
				Assert.Equal(2, (int)game.Player.Level.CurrentValue);
				Assert.True(town.IsAvailable);
				Assert.True(raid.IsAvailable);
				Assert.False(capture.IsAvailable);
			});
		}
	}
}
