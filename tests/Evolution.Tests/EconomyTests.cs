using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Evolution.Protocols;
using Assets.Plugins.GameModel;
using Assets.Plugins.GameModel.DailyBonuses;
using Evolution.GameModel.Quests;
using Evolution.Protocols;
using Evolution.Protocols.Game;
using Assets.Plugins.Common;
using ServerData;
using UnityEngine;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The economy the jobs rest on: the warehouse's resources, the shop, the bank, health, on ModelGame as KillemAll leaves it.</summary>
	public class EconomyTests : IDisposable
	{
		/// <summary>
		/// Field initializers run before the constructor, so this keeps the value from before the
		/// test's own folder is set, and Dispose puts it back.
		/// </summary>
		readonly string _data = Environment.GetEnvironmentVariable("EVOLUTION_DATA");
		readonly ModelGame _game;
		readonly List<Command> _posted = new List<Command>();
		readonly IDisposable _subscription;

		public EconomyTests()
		{
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", GameDataTests.TempDir("economy"));
			_game = CoreTests.StartModelGame();
			// Records every command posted on the main stream, so tests can assert what was sent;
			// disposed with the test.
			_subscription = CommandsStreams.Main.Subscribe<Command>(_posted.Add);
		}

		public void Dispose()
		{
			_subscription.Dispose();
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", _data);
		}

		int Count(Item.TypeE type)
		{
			return _game.Warehouse.GetCountableCountByType(type);
		}

		void Set(Item.TypeE type, int count)
		{
			// Adds count minus the current amount, so a negative difference takes resources away.
			_game.Warehouse.AddResources(type, count - Count(type));
		}

		/// <summary>A price that the warehouse can't meet in full takes nothing and names what is short; one it can meet is taken on Take.</summary>
		[Fact]
		public void ATakeThatIsShortTakesNothingAndNamesTheShortage()
		{
			var rifle = _game.ServerData.Items[11];
			Set(Item.TypeE.Gold, 1000);
			Set(Item.TypeE.Diamond, 3);

			var trans = _game.Warehouse.QueryTakeResources(rifle.Price);
			Assert.False(trans.IsCanBeDone);
			var shortage = Assert.Single(_posted.OfType<NotEnoughResource>()).Shortage;
			// The rifle needs 5 crystals, and 3 held gives -2. Gold stays at 1000 until Take,
			// which removes 500.
			Assert.Equal(Tuple.Create(Item.TypeE.Diamond, -2), Assert.Single(shortage));
			Assert.Equal(1000, Count(Item.TypeE.Gold));
			Assert.Equal(3, Count(Item.TypeE.Diamond));

			Set(Item.TypeE.Diamond, 5);
			trans = _game.Warehouse.QueryTakeResources(rifle.Price);
			Assert.True(trans.IsCanBeDone);
			Assert.Equal(1000, Count(Item.TypeE.Gold));
			trans.Take();
			Assert.Equal(500, Count(Item.TypeE.Gold));
			Assert.Equal(0, Count(Item.TypeE.Diamond));
		}

		/// <summary>Resources added past the limit of the settings stop at it.</summary>
		[Fact]
		public void AddedResourcesStopAtTheLimit()
		{
			Set(Item.TypeE.Gold, 99990);
			var added = _game.Warehouse.AddResources(Item.TypeE.Gold, 50);
			// 99990 + 50 is capped at 100000, so only 10 are added.
			Assert.Equal(10, added.Item2);
			Assert.Equal(100000, Count(Item.TypeE.Gold));
			Assert.Equal(100000, _game.Warehouse.GetMaxCapacityForResource(Item.TypeE.Gold));
			Assert.True(_game.Warehouse.LimitReached(_game.ServerData.Items[1]));
		}

		/// <summary>Buying a good takes its price and gives the item; without the price it gives nothing.</summary>
		[Fact]
		public void TheShopGivesAGoodOnlyForItsPrice()
		{
			var rifle = _game.ServerData.StoreGoods[2];
			Set(Item.TypeE.Gold, 499);
			// The good costs 500: 499 is one short, and 600 leaves 100.
			Assert.False(_game.Shop.BuyGood(rifle, 0, null, null));
			Assert.Null(_game.Warehouse.GetUniqueItem(rifle.Item));
			Assert.Equal(499, Count(Item.TypeE.Gold));

			Set(Item.TypeE.Gold, 600);
			Assert.True(_game.Shop.BuyGood(rifle, 0, null, null));
			Assert.Equal(1, _game.Warehouse.GetUniqueItem(rifle.Item).Count);
			Assert.Equal(100, Count(Item.TypeE.Gold));
			Assert.Equal("+ 1", UnityEngine.Object.FindObjectOfType<ItemPopupController>().Count.text);
		}

		/// <summary>Lost health comes back with time at the settings' rate, and is full when the regeneration timer ends.</summary>
		[Fact]
		public void HealthRegeneratesWithTime()
		{
			// Uses a full host of its own, since the timers advance through host steps.
			var host = new Host.GameHost { Out = new System.IO.StringWriter() };
			host.Start();
			host.Step(30);
			var game = ModelGame.I;
			// In play, as LoadGame leaves it (the globe scene that it then goes to is not written).
			game.State = ModelGame.StateE.Normal;
			var max = (int)game.MaxHealth.CurrentValue;
			game.SetHealth(max - 50, true);
			Assert.Equal(TimeSpan.FromMinutes(10), game.RestoreHealthTimeLeft());

			// 4 min 6 s gone of 10 min: 20.5 points back at 5 a minute, counted down from full, so 21.
			game.HealthTimer.EatTime(TimeSpan.FromSeconds(246), false);
			host.Step(2);
			// 50 points lost minus 21 back leaves max - 29.
			Assert.Equal(max - 29, (int)game.Health.CurrentValue);

			// 7 more minutes passes the 10-minute timer, so health is full.
			game.HealthTimer.EatTime(TimeSpan.FromMinutes(7), false);
			host.Step(2);
			Assert.Equal(max, (int)game.Health.CurrentValue);
		}

		/// <summary>Health is bought back for crystals (the settings' price per 100 points, at least one); without them, none.</summary>
		[Fact]
		public void BoughtHealthIsPaidInCrystals()
		{
			_game.SetHealth(1);
			Set(Item.TypeE.Diamond, 0);
			// The price is at least one crystal, so with none the purchase fails and health stays
			// at 1.
			Assert.False(_game.BuyAllHealth());
			Assert.Equal(1, (int)_game.Health.CurrentValue);

			Set(Item.TypeE.Diamond, 1);
			Assert.True(_game.BuyAllHealth());
			Assert.Equal(0, Count(Item.TypeE.Diamond));
			Assert.Equal((int)_game.MaxHealth.CurrentValue, (int)_game.Health.CurrentValue);
		}

		/// <summary>
		/// A weapon sells only once one of its upgrades is at the top level, for the part of its sell price that its
		/// top-level upgrades make; sold, it leaves the bag and counts as sold. Each upgrade level costs more than the last.
		/// </summary>
		[Fact]
		public void AWeaponSellsForItsUpgradedPart()
		{
			var rifle = _game.Warehouse.AddItem(_game.ServerData.Items[11], 1);
			var damage = rifle.GetSkillUpgrade("Damage");
			Set(Item.TypeE.Gold, 0);
			Assert.False(rifle.Sell());
			// The first level costs 100 and the next 200. Two levels reach the top, and the sale
			// pays 125 gold.
			Assert.Equal(100, damage.GetCurPrice().Single().Item2);
			damage.UpgradeOneLevel();
			Assert.Equal(200, damage.GetCurPrice().Single().Item2);
			Assert.False(rifle.IsCanSell);

			damage.UpgradeOneLevel();
			Assert.True(rifle.Sell());
			Assert.Equal(125, Count(Item.TypeE.Gold));
			Assert.Null(_game.Warehouse.GetUniqueItem(rifle.Item));
			Assert.True(_game.Warehouse.IsSelled(rifle.Item));
		}

		/// <summary>A bank purchase goes to the store, which answers unpaid: no crystals are given, the bank hears it failed.</summary>
		[Fact]
		public void AnUnpaidBankPurchaseGivesNothing()
		{
			// As KillemAll sets up the store's answers.
			new GameObject("__ioscallbacks").AddComponent<IOSCallbacks>();
			// The name must match the GameObject above, which receives the store's answers.
			UnityApi.SetCallbackObjectName("__ioscallbacks");
			var crystals = Count(Item.TypeE.Diamond);

			_game.PurchasesManager.Buy(_game.ServerData.BankGoods[1], 0);
			// Two steps give the store's answer time to come back.
			UnityEngine.StandIn.Engine.Step();
			UnityEngine.StandIn.Engine.Step();

			Assert.False(Assert.Single(_posted.OfType<BankPaymentResult>()).Success);
			Assert.Equal(crystals, Count(Item.TypeE.Diamond));
			Assert.Empty(_posted.OfType<OperationSuccessfully<BuyInBank>>());
		}

		/// <summary>The daily bonus is earned by won assault quests of the daily groups, given once when taken, and renewed the next day.</summary>
		[Fact]
		public void TheDailyBonusIsEarnedByVictoriesAndGivenOnce()
		{
			var bonus = _game.DailyBonuses.BonusesStates[0];
			var quest = new AssaultQuest(_game.QuestManager, ModelQuest.CreateQuest(_game.ServerData.Quests[1]));
			Set(Item.TypeE.Gold, 0);

			quest.KillUnit(null, true, null);
			quest.KillUnit(null, true, null);
			bonus.TakeBonus();
			// Two wins have not earned the bonus yet, so taking it gives nothing.
			Assert.Equal(0, Count(Item.TypeE.Gold));
			quest.KillUnit(null, true, null);
			Assert.Equal(ModelDailyBonuses.DailyBonusState.StateE.CanGet, bonus.State.CurrentValue);

			bonus.TakeBonus();
			// The second take gives nothing more: gold is 100, not 200.
			bonus.TakeBonus();
			Assert.Equal(100, Count(Item.TypeE.Gold));
			Assert.Equal(ModelDailyBonuses.DailyBonusState.StateE.Done, bonus.State.CurrentValue);

			// The first internet time sets the day, and the second, past midnight, starts a new
			// day that renews the bonus.
			CommandsStreams.InternetTime.OnNext(Tuple.Create(true, new DateTime(2026, 1, 1, 23, 0, 0)));
			CommandsStreams.InternetTime.OnNext(Tuple.Create(true, new DateTime(2026, 1, 2, 1, 0, 0)));
			Assert.Equal(ModelDailyBonuses.DailyBonusState.StateE.Undone, bonus.State.CurrentValue);
		}
	}
}
