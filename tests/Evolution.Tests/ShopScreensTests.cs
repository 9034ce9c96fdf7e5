using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Host;
using ServerData;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>
	/// The shop's screens under the host: a new game from the main menu to the location and through its first
	/// dialog, then typed taps.
	/// </summary>
	public class ShopScreensTests : IDisposable
	{
		/// <summary>
		/// Unlike the other host tests, this class runs GameHost inside the test process.
		/// </summary>
		readonly string _data = GameDataTests.TempDir("shop-screens");
		readonly StringWriter _out = new StringWriter();
		readonly GameHost _host;
		const string ProfileButton = "UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Profile";

		public ShopScreensTests()
		{
			// The variables are process-wide and read once the host starts, so they must be set
			// before Start.
			var url = "http://127.0.0.1:" + HostProcess.FreePort() + "/";
			Environment.SetEnvironmentVariable("EVOLUTION_SERVER", url);
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", _data);
			// Statics left by an earlier in-process game would otherwise carry into this one.
			AsInANewProcess();
			_host = new GameHost { Out = _out };
			_host.Start();
			// Every test here begins at the location map, with the first dialog and its hint
			// already passed.
			Run("frames 60", "tap UI Root/Camera/MainMenu(Clone)/StartGame", "frames 30",
				"type UI Root/Camera/UsernameScreen(Clone)/Input Rex", "tap UI Root/Camera/UsernameScreen(Clone)/Continue", "frames 60",
				// the first dialog's lines, then its tutorial hint passed at the quest button
				"tap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot", "frames 30", "tap UI Root/Camera/DialogBubbleRight(Clone)/BgRoot", "frames 30",
				"tap UI Root/Camera/RightMenu(Clone)/Grid/Tasks", "frames 30", "tap UI Root/Camera/QuestList(Clone)/Back", "frames 30");
		}

		/// <summary>
		/// What an earlier game of this test process left behind, and a new process starts without: the input locks,
		/// DoOnMainThread's singleton, which holds itself quit once its object is destroyed, and the shops shown.
		/// </summary>
		static void AsInANewProcess()
		{
			UnityEngine.StandIn.Engine.Reset();
			UICamera.ResetInputLock();
			UICamera.disableInput = false;
			var type = typeof(Assets.Plugins.Common.DoOnMainThread);
			// The private static fields are found by name. Renaming either one makes GetField
			// return null and this line throw.
			type.GetField("_applicationIsQuitting", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			// With no instance, the next access builds a new singleton, and the quit flag reset
			// above lets it run.
			type.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			((System.Collections.IList)typeof(Assets.Scripts.GUI.ShopController).GetField("_contextStack", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
		}

		public void Dispose()
		{
			// Cleared so later tests in the same process do not inherit this class's server and
			// folder.
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", null);
			Environment.SetEnvironmentVariable("EVOLUTION_SERVER", null);
		}

		/// <summary>Runs the lines, then returns what "screens" prints.</summary>
		string Run(params string[] lines)
		{
			foreach (var line in lines) _host.Execute(line);
			// Drops the output of the lines just run, so the return holds only this dump.
			_out.GetStringBuilder().Clear();
			_host.Execute("screens");
			return _out.ToString();
		}

		static int Count(Item.TypeE type)
		{
			return ModelGame.I.Warehouse.GetCountableCountByType(type);
		}

		/// <summary>
		/// The trader comes to the terraformed Outpost (MapEventTests' path; a minute after the new game the globe's trader
		/// timer starts his visit, and the map sets him in his zone, Mobs/_4_0); his capture window's trade button opens his shop:
		/// his goods by the trader's tabs; a disc sold pays its price once.
		/// </summary>
		[Fact]
		public void TheTraderBuysADiscForItsPrice()
		{
			const string window = "UI Root/Camera/CaptureWindow(Clone)/", disc = "UI Root/Camera/Shop(Clone)/Panel/Grid/fgood_99999990/";
			// Runs in its own process and folder, not on this class's in-process host, because it
			// needs the minute to pass.
			var screens = HostProcess.PlayAMinuteLater(GameDataTests.TempDir("shop-trader"), MapEventTests.Terraform, "frames 30\n"
				+ MapEventTests.Select("_4_0") + "screens\ntap " + window + "Payoff\nframes 30\nscreens\ntap " + disc + "_button_puton\nframes 10\nscreens\n"
				+ "tap UI Root/Camera/Shop(Clone)/Close\nframes 30\ntap " + window + "Close\nframes 30\nscreens\n");

			// Dump [2] shows the gold before the sale.
			Assert.Contains("TopPanel(Clone)/Money/Gold/Count  \"140\"", screens[2]);
			Assert.Contains(window + "Desc  \"Want to trade?\"", screens[3]);
			Assert.Contains(window + "Payoff/Label  \"Trade\"", screens[3]);
			Assert.Contains("Shop(Clone)/Filter2/Label  \"Sell\"", screens[4]);
			Assert.Contains("Shop(Clone)/Panel/Grid/egood_99999991/Title  \"Grenade\"", screens[4]);
			Assert.Contains(disc + "Reward/Value/Label  \"20\"", screens[4]);
			Assert.Contains("ItemPopup(Clone)/Count  \"+ 20\"", screens[5]);
			Assert.Contains(disc + "ResCount  \"4\"", screens[5]);
			Assert.Contains(disc + "_button_puton  sprite (none)  [button, disabled]", screens[5]);
			// 140 + 20: the disc's price is paid exactly once.
			Assert.Contains("TopPanel(Clone)/Money/Gold/Count  \"160\"", screens[6]);
		}

		/// <summary>The money bar opens the bank; a pack goes to the store, which answers unpaid: no crystals, the bank's message.</summary>
		[Fact]
		public void TheBankListsItsPacksAndAnUnpaidPurchaseGivesNothing()
		{
			var screen = Run("tap UI Root/Camera/TopPanel(Clone)/Money", "frames 30");
			Assert.Contains("Bank(Clone)/Grid/bank_01/Normal/Amount  \"100\"", screen);
			Assert.Contains("Bank(Clone)/Vip/Level  \"VIP 0\"", screen);

			screen = Run("tap UI Root/Camera/Bank(Clone)/Grid/bank_01/Normal/Buy", "frames 10");
			Assert.Contains("Modal(Clone)/Text  \"The purchase was not paid\"", screen);
			// An unpaid answer leaves the crystal count unchanged at 0.
			Assert.Equal(0, Count(Item.TypeE.Diamond));
		}

		/// <summary>The shop lists its goods by tab; a good that can't be paid sends to the bank; one paid for is given.</summary>
		[Fact]
		public void TheShopSellsAGoodOnlyForItsPrice()
		{
			var screen = Run("tap UI Root/Camera/RightMenu(Clone)/Grid/Shop", "frames 30");
			Assert.Contains("Shop(Clone)/Filter1/Label  \"Supplies\"", screen);
			Assert.Contains("Shop(Clone)/Panel/Grid/dgood_99999997/Title  \"Assault rifle\"", screen);

			screen = Run("tap UI Root/Camera/Shop(Clone)/Panel/Grid/dgood_99999997/_button_gold", "frames 10");
			Assert.Contains("UI Root/Camera/Bank(Clone)", screen);
			Assert.Null(ModelGame.I.Warehouse.GetUniqueItem(ModelGame.I.ServerData.Items[11]));

			// The assert of 100 gold below ties the rifle's price to these 600.
			ModelGame.I.Warehouse.AddResources(Item.TypeE.Gold, 600);
			screen = Run("tap UI Root/Camera/Bank(Clone)/Close", "frames 30", "tap UI Root/Camera/Shop(Clone)/Panel/Grid/dgood_99999997/_button_gold", "frames 10");
			Assert.Contains("ItemPopup(Clone)/Count  \"+ 1\"\n", screen);
			Assert.Equal(100, Count(Item.TypeE.Gold));
			Assert.Equal(1, ModelGame.I.Warehouse.GetUniqueItem(ModelGame.I.ServerData.Items[11]).Count);
		}

		/// <summary>The offer button shows the data's offer with its timer; closed, it hides; taken, it is paid with the
		/// crystals of the crystal mine built from the base's window (the game's timers run on the clock) and gives its loot once.</summary>
		[Fact]
		public void AnOfferIsTakenForItsPriceOnce()
		{
			const string window = "UI Root/Camera/OfferWindow(Clone)/", map = "UI Root/Camera/LocationMap(Clone)/Panel/Map/Buildings/";
			const string offer = "tap UI Root/Camera/RightMenu(Clone)/Grid/Offer\nframes 30\nscreens\n";
			// Built crystal mine: "wait 9" lets its build finish on the clock. The tap on
			// BuildingFx(Clone)#8 and the 90 frames after it collect the 5 crystals that pay the
			// offer.
			var screens = HostProcess.Play(GameDataTests.TempDir("shop-offer"), BuildingScreensTests.NewGame + offer + "tap " + window + "Close\nframes 30\n"
				+ "tap " + map + "BuildingFx(Clone)\nframes 30\ntap " + map + "BuildingFx(Clone)\nframes 30\n"
				+ "tap UI Root/Camera/BuildingBase(Clone)/items/list/grid/BuildingItem(Clone)#7/build\nframes 30\nwait 9\nframes 30\n"
				+ "tap UI Root/Camera/BuildingComplete(Clone)/Close\nframes 30\ntap " + map + "BuildingFx(Clone)#8\nframes 90\nscreens\n"
				+ offer + "tap " + window + "BuyButton1\nframes 30\nscreens\n");

			// Matches any time from 23:59:50 to 23:59:59, so a few seconds of start-up do not fail
			// the check.
			Assert.Contains(window + "Time  \"Offer time left 23:59:5", screens[1]);
			Assert.Contains(window + "Loot/Grid/ordeal_00999998/Label  \"Assault rifle\"", screens[1]);
			Assert.Contains(window + "NewPrice/Label  \"5\"", screens[1]);
			Assert.DoesNotContain(window, screens[2]);
			Assert.Contains("Money/Diamond/Count  \"5\"", screens[2]);
			Assert.DoesNotContain(window, screens[4]);
			Assert.Contains("ItemPopup(Clone)/TotalCount  \"Total: 1\"", screens[4]);
			Assert.Contains("ItemPopup(Clone)#2/Count  \"+ 5\"", screens[4]);
			Assert.Contains("Money/Diamond/Count  \"0\"", screens[4]);
			// Once taken, the offer's button is gone from the menu.
			Assert.DoesNotContain("RightMenu(Clone)/Grid/Offer", screens[4]);
		}

		/// <summary>The profile's flag button opens the flag shop; a flag is bought once for its price and worn.</summary>
		[Fact]
		public void AFlagIsBoughtOnceAndWorn()
		{
			ModelGame.I.Warehouse.AddResources(Item.TypeE.Gold, 300);
			var entry = "UI Root/Camera/FlagShop(Clone)/Panel/Grid/lgood_99900294/";
			// Without news the profile button is not shown, and the tap below would find nothing.
			ModelGame.I.SetProfileNews(); // the profile button shows once a level-up or a crafted item brings news (GameController, ModelBuilding.Workshop)
			var screen = Run("tap " + ProfileButton, "frames 30", "tap UI Root/Camera/Profile(Clone)/Flags", "frames 30",
				"tap " + entry + "_button_gold", "frames 10", "tap " + entry + "_button_puton", "frames 10");
			Assert.Contains(entry + "_button_gold  sprite (none) (hidden)", screen);
			Assert.Contains(entry + "_button_puton/Label  \"Flag put off\"", screen);
			Assert.Contains(entry + "Using  \"Flag active\"", screen);
			// 300 added and 0 left: the flag is charged once.
			Assert.Equal(0, Count(Item.TypeE.Gold));
			Assert.Equal(60, ModelGame.I.GetActiveFlagItem().Id);
		}

		/// <summary>The inventory lists the bag by kind; wearing a revolver takes off the pistol (the next battle's weapon button shows it); bullets show count and limit; a cell opens its popup.</summary>
		[Fact]
		public void WearingAnItemTakesOffTheWornOneOfItsKind()
		{
			// Items[26] is the revolver asserted as the worn weapon below.
			ModelGame.I.Warehouse.AddItem(ModelGame.I.ServerData.Items[26], 1);
			var pistols = "UI Root/Camera/Inventory(Clone)/Pages/Pistols/Grid/";
			ModelGame.I.SetProfileNews(); // as a level-up or a crafted item does
			var screen = Run("tap " + ProfileButton, "frames 30");
			Assert.Contains(pistols + "inv_00999999/Wear/WearButton/Label  \"Wearing\"", screen);
			Assert.Contains("Pages/Armor/Grid/inv_00999999/Title  \"Field armour\"", screen);
			Assert.Contains("Pages/PlayerTab/Bullets/InvBullet(Clone)/Capacity  \"200\"", screen);

			// Taps the icon first, then the wear button.
			screen = Run("tap " + pistols + "inv_00999999#2/_IconCollider", "frames 5", "tap " + pistols + "inv_00999999#2/Wear/WearButton", "frames 5");
			Assert.Contains(pistols + "inv_00999999#2/Title  \"Revolver\"", screen);
			Assert.Contains(pistols + "inv_00999999#2/Wear/WearButton/Label  \"Wearing\"", screen);
			Assert.Contains(pistols + "inv_00999999/Frame/Title  \"Worn\" (hidden)", screen);
			Assert.Equal(26, ModelGame.I.Player.Weapon.Id);

			// each cell of the player's tab opens its popup: a bullet its box, a grenade and a bonus their item's popup
			const string cells = "UI Root/Camera/Inventory(Clone)/Pages/PlayerTab/";
			// Each Run returns the dump after all its lines. Button1 in the next call closes this
			// modal before the grenade cell is tapped.
			Assert.Contains("Modal(Clone)/Button2/Label  \"Go to shop\"", Run("tap " + cells + "Bullets/InvBullet(Clone)", "frames 30"));
			Assert.Contains("PolygonPopup(Clone)/Name  \"Grenade\"", Run("tap UI Root/Camera/Modal(Clone)/Button1", "frames 30", "tap " + cells + "Ammo/ammo_00999999", "frames 30"));
			screen = Run("tap UI Root/Camera/PolygonPopup(Clone)/Cancel", "frames 30", "tap " + cells + "Bonuses/bonus_00999999", "frames 30");
			Assert.Contains("PolygonPopup(Clone)/Name  \"Ammo belts\"", screen);
			Assert.DoesNotContain("Grenade", screen);

			// the worn revolver in the next battle: its weapon button
			const string patrol = "UI Root/Camera/LocationMap(Clone)/Panel/Map/Mobs/_1_0/";
			// The 150 frames let the battle load before its HUD is dumped.
			screen = Run("tap UI Root/Camera/PolygonPopup(Clone)/Cancel", "frames 30", "tap UI Root/Camera/Profile(Clone)/Back", "frames 30",
				"tap " + patrol + "CrossHairRoot/CrossHair", "frames 30", "tap " + patrol + "CrossHairFrameRoot/CrossHairFrame", "frames 150");
			Assert.Contains("BattleHUD(Clone)/Weapons/First/Icon  sprite revolver", screen);
			Assert.DoesNotContain("Exception", screen); // no error box
		}
	}
}
