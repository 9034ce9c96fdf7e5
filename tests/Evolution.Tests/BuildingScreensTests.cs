using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>
	/// The buildings of the start location as the player has them: the built host in a process of its own, with a
	/// fresh save folder and the game-server stand-in on a free port (its answer gives the game its internet time, which mines
	/// need), fed typed lines; the game's timers run on the clock, so the lines wait for a building's time between them.
	/// </summary>
	public class BuildingScreensTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own save folder under the temp path, so no two tests share a
		/// save, and Dispose removes it.
		/// </summary>
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-buildings-" + Guid.NewGuid().ToString("N"));
		const string Map = "UI Root/Camera/LocationMap(Clone)/Panel/Map/Buildings/";
		/// <summary>
		/// One tap on the base marker with 30 frames after it. The first tap after a new game
		/// collects the stored gold and the next one opens the window, so Build(n) expects the gold
		/// to be collected already.
		/// </summary>
		const string Base = "tap " + Map + "BuildingFx(Clone)\nframes 30\n";
		const string List = "UI Root/Camera/BuildingBase(Clone)/items/list/grid/";
		const string Mine = "UI Root/Camera/BuildingMine(Clone)/";
		const string Mutants = "UI Root/Camera/LocationMap(Clone)/Panel/Map/Mobs/_1_0/";
		/// <summary>
		/// A new game to the location, the clock let run for the server's answer, the first dialog tapped through and its
		/// tutorial hint passed by the quest button (the quest list closed again).
		/// </summary>
		internal const string NewGame = "frames 60\ntap UI Root/Camera/MainMenu(Clone)/StartGame\nframes 30\ntype UI Root/Camera/UsernameScreen(Clone)/Input Rex\n"
			+ "tap UI Root/Camera/UsernameScreen(Clone)/Continue\nframes 60\nwait 3\ntap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot\nframes 30\n"
			+ "tap UI Root/Camera/DialogBubbleRight(Clone)/BgRoot\nframes 30\ntap UI Root/Camera/RightMenu(Clone)/Grid/Tasks\nframes 30\n"
			+ "tap UI Root/Camera/QuestList(Clone)/Back\nframes 30\n";

		/// <summary>Builds the base window's list entry N (counted among the kinds not built yet) and closes its complete box.</summary>
		static string Build(int n)
		{
			// The list counts only kinds not built yet, so indices move as buildings go up and
			// Build(7) twice builds two different kinds. "wait 9" lets the build timer run out on
			// the clock before the complete box is closed.
			return Base + "tap " + List + "BuildingItem(Clone)#" + n + "/build\nframes 30\nwait 9\nframes 30\ntap UI Root/Camera/BuildingComplete(Clone)/Close\nframes 30\n";
		}

		public void Dispose()
		{
			// A folder that is still in use is left behind instead of failing the test.
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		string[] Play(string lines)
		{
			// Each "screens" line in the script adds one entry to the result, and the tests assert
			// them in order from index 1.
			return HostProcess.Play(_data, lines);
		}

		/// <summary>
		/// The base's first tap collects its stored gold, the next opens its window, which lists the location's buildings
		/// to build; the mine is paid and built by the one squad (its marker shows the build icon and timer), the workshop then
		/// waits for a squad (the code's message box sells a second one); when its time is up the mine stands (the
		/// building-complete window). So does the crystal mine. A new mine stands full: a tap moves its crystals, or
		/// metal, into the warehouse (the top panel); the mine's window shows its income an hour and its storage. The
		/// window upgrades it for its price, ended at once for a crystal.
		/// </summary>
		[Fact]
		public void MinesAreBuiltFromTheBaseWindowTheirOutputCollectedAndTheMineUpgradedAtOnceForACrystal()
		{
			// Eight "screens" lines, asserted as screens[1] to screens[8]. BuildingFx #8 is the
			// crystal mine and #2 the metal mine: the first tap on each collects, and the second
			// tap on #2 opens the mine's window.
			var screens = Play(
				NewGame + Base + Base + "tap " + List + "BuildingItem(Clone)/build\nframes 30\nscreens\n"
				+ Base + "tap " + List + "BuildingItem(Clone)#2/build\nframes 30\nscreens\n"
				+ "tap UI Root/Camera/Modal(Clone)/Button1\nframes 30\ntap UI Root/Camera/BuildingBase(Clone)/Close\nframes 30\nwait 9\n"
				+ "frames 30\nscreens\ntap UI Root/Camera/BuildingComplete(Clone)/Close\nframes 30\n" + Base + "tap " + List + "BuildingItem(Clone)#6/build\nframes 30\nwait 9\n"
				+ "frames 30\nscreens\ntap UI Root/Camera/BuildingComplete(Clone)/Close\nframes 30\ntap " + Map + "BuildingFx(Clone)#8\nframes 30\n"
				+ "tap " + Map + "BuildingFx(Clone)#2\nframes 90\nscreens\ntap " + Map + "BuildingFx(Clone)#2\nframes 30\nscreens\n"
				+ "tap " + Mine + "improvePanel/improveBut\nframes 30\nscreens\ntap " + Mine + "improvePanel/dontWaitBut\nframes 30\nscreens\n");

			// Screens[7] shows 600 gold after the upgrade, so the upgrade's price is 900 - 600 =
			// 300.
			Assert.Contains("Money/Gold/Count  \"900\"", screens[1]);
			Assert.Contains("BuildingIcon(Clone) Mine/Marker/BuildIcon  sprite BuildIcon", screens[1]);
			Assert.Contains("Modal(Clone)/Text  \"Building buy squad\"", screens[2]);
			Assert.Contains("BuildingComplete(Clone)/captionLabel  \"Metal mine\"", screens[3]);
			Assert.Contains("BuildingComplete(Clone)/captionLabel  \"Crystal mine\"", screens[4]);

			Assert.Contains("Money/Diamond/Count  \"5\"", screens[5]);
			// Matches the count line straight after the steel icon and takes the digits before its
			// "/". Only a positive count is asserted.
			var metal = Regex.Match(screens[5], "Icon_Steel\n[^\n]*/Count  \"(\\d+)/\"");
			Assert.True(metal.Success && int.Parse(metal.Groups[1].Value) > 0);

			// Prefix match with no closing quote: the label may go on after the number.
			Assert.Contains(Mine + "incomePanel/income/value  \"60", screens[6]);
			Assert.Contains(Mine + "incomePanel/capacity/value  \"500", screens[6]);
			Assert.Contains("Money/Gold/Count  \"600\"", screens[7]);
			Assert.Contains(Mine + "improvePanel/improveLabel  \"Build process\"", screens[7]);
			Assert.Contains("dontWaitBut/price/value  \"1\"", screens[7]);
			// 5 crystals go down to 4, which is the 1-crystal price of ending the upgrade at once.
			Assert.Contains("Money/Diamond/Count  \"4\"", screens[8]);
			// Storage goes from 500 to 800, and the max-level label shows that one upgrade reaches
			// the top.
			Assert.Contains(Mine + "incomePanel/capacity/value  \"800\"", screens[8]);
			Assert.Contains(Mine + "maxLevelLabel  \"Max level\"", screens[8]);
		}

		/// <summary>
		/// The barracks, then the workshop, built from the base's window; the barracks' window hires the sergeant
		/// for his price, the workshop's window puts a medkit to craft for its price.
		/// </summary>
		[Fact]
		public void TheBarracksHiresTheSergeantAndTheWorkshopCraftsAMedkitEachForItsPrice()
		{
			// BuildingFx #3 and #4 are the markers of the two buildings built here.
			var screens = Play(
				NewGame + Base + Base + "tap " + List + "BuildingItem(Clone)#2/build\nframes 30\nwait 9\n"
				+ "frames 30\ntap UI Root/Camera/BuildingComplete(Clone)/Close\nframes 30\n" + Base + "tap " + List + "BuildingItem(Clone)#2/build\nframes 30\nwait 9\n"
				+ "frames 30\ntap UI Root/Camera/BuildingComplete(Clone)/Close\nframes 30\ntap " + Map + "BuildingFx(Clone)#3\nframes 30\nscreens\n"
				+ "tap UI Root/Camera/BuildingBarraks(Clone)/Training/List/Grid/UnitItem1_2/Train\nframes 30\nscreens\n"
				+ "tap UI Root/Camera/BuildingBarraks(Clone)/Close\nframes 30\ntap " + Map + "BuildingFx(Clone)#4\nframes 30\nscreens\n"
				+ "tap UI Root/Camera/BuildingWorkshop(Clone)/Items/List/Grid/quest_00999999/Craft/Produce\nframes 30\nscreens\n");

			Assert.Contains("BuildingBarraks(Clone)/Training/List/Grid/UnitItem1_2/Name  \"Sergeant\"", screens[1]);
			Assert.Contains("UnitItem1_2/Train/Label  \"Hire\"", screens[1]);
			Assert.Contains("Money/Gold/Count  \"800\"", screens[1]);
			// Gold goes from 800 to 500, so the sergeant costs 300.
			Assert.Contains("Money/Gold/Count  \"500\"", screens[2]);
			Assert.Contains("BuildingWorkshop(Clone)/Items/List/Grid/quest_00999999/Caption  \"Medkit\"", screens[3]);
			Assert.Contains("quest_00999999/Craft/Price/Grid/resItem_999999/Label  \"40\"", screens[3]);
			// Putting the medkit to craft closes the workshop window. Gold 500 - 40 = 460, the
			// price on its card.
			Assert.DoesNotContain("BuildingWorkshop(Clone)", screens[4]);
			Assert.Contains("Money/Gold/Count  \"460\"", screens[4]);
		}

		/// <summary>The factory, built from the base's window after the crystal mine (its 5 crystals collected) and a rifle
		/// bought in the shop, shows the pistol with its damage and the upgrade's gain, price and time, and its discount offer
		/// (the whole upgrade for crystals); the rifle's offer upgrades it fully for 2 crystals, which shows its sell button and
		/// price; sold (its dialog), its price goes to the warehouse and the rifle leaves the factory; the pistol's upgrade takes
		/// its price; ended at once for a crystal, its popup shows the gain and fades.</summary>
		[Fact]
		public void TheFactoryUpgradesThePistolsDamageAndSellsAFullyUpgradedRifle()
		{
			// Button2 answers the offer and sell dialogs yes, and each answer is followed by a
			// screens line.
			const string factory = "UI Root/Camera/BuildingFactory(Clone)/", yes = "tap UI Root/Camera/Modal(Clone)/Button2\nframes 30\nscreens\n";
			// "frames 90" after tapping #8 gives the crystal collection time to finish before the
			// second build.
			var screens = Play(NewGame + Base + Build(7) + "tap " + Map + "BuildingFx(Clone)#8\nframes 90\n" + Build(7)
				+ "tap UI Root/Camera/RightMenu(Clone)/Grid/Shop\nframes 30\ntap UI Root/Camera/Shop(Clone)/Panel/Grid/dgood_99999997/_button_gold\nframes 10\n"
				+ "tap UI Root/Camera/Shop(Clone)/Close\nframes 30\ntap " + Map + "BuildingFx(Clone)#9\nframes 30\nscreens\ntap " + factory + "Items/Right\nframes 30\n"
				+ "tap " + factory + "Offer\nframes 30\n" + yes + "tap " + factory + "Panel/Right/Sell\nframes 30\nscreens\n" + yes
				+ "tap " + factory + "Panel/Right/Train\nframes 30\nscreens\ntap " + Map + "BuildingFx(Clone)#9\nframes 30\n"
				+ "tap UI Root/Camera/PolygonPopup(Clone)/Complete\nframes 30\nscreens\nframes 90\nscreens\n");

			Assert.Contains(factory + "Panel/Left/Name  \"Pistol Item equipment\"", screens[1]);
			Assert.Contains("Stats/Stat1/Count  \"10+4\"", screens[1]);
			Assert.Contains("Right/Price/resItem_999999/Label  \"100\"", screens[1]);
			Assert.Contains("Right/Time  \"00:10:00\"", screens[1]);
			Assert.Contains(factory + "Offer/Percent  \"50%\"", screens[1]);
			Assert.Contains(factory + "Offer/Price  \"2\"", screens[1]);
			// Gold is 300 after the rifle was bought. The sale adds 250 (550), and the pistol's
			// upgrade then takes 100 (450).
			Assert.Contains("Money/Gold/Count  \"300\"", screens[1]);
			Assert.Contains(factory + "Panel/Left/Name  \"Assault rifle\"", screens[2]);
			// The 5 collected crystals minus the offer's 2 leave 3.
			Assert.Contains("Money/Diamond/Count  \"3\"", screens[2]);
			Assert.Contains("Right/Sell/Label  \"Deconstruct\"", screens[2]);
			Assert.Contains("Right/Price/resItem_999999/Label  \"250\"", screens[2]);
			Assert.Contains("Modal(Clone)/Text  \"Sell this weapon?\"", screens[3]);
			Assert.Contains("Money/Gold/Count  \"550\"", screens[4]);
			Assert.Contains(factory + "Panel/Left/Name  \"Pistol Item equipment\"", screens[4]);
			// With the rifle sold only the pistol is left, so the arrow to a next item is gone.
			Assert.DoesNotContain(factory + "Items/Right", screens[4]);
			Assert.DoesNotContain("BuildingFactory(Clone)", screens[5]);
			Assert.Contains("Money/Gold/Count  \"450\"", screens[5]);
			// The "\n" right after the quote pins this line as not yet transparent. After 90 more
			// frames the same line ends with "(transparent)".
			Assert.Contains("UpgradePopup(Clone)/Desc  \"Item popup upgrade\\nDamage + 4\"\n", screens[6]);
			Assert.Contains("UpgradePopup(Clone)/Desc  \"Item popup upgrade\\nDamage + 4\" (transparent)", screens[7]);
		}

		/// <summary>The polygon, built after the barracks hired the sergeant, shows him as a private with the corporal's gain,
		/// price and time; training takes the price and the building's popup then shows the time left and its speed-up.</summary>
		[Fact]
		public void ThePolygonTrainsTheHiredSergeantToCorporalForItsPrice()
		{
			// BuildingFx #3 is the barracks and #11 the polygon, once Build(9) has put the polygon
			// up.
			var screens = Play(NewGame + Base + Build(2) + "tap " + Map + "BuildingFx(Clone)#3\nframes 30\n"
				+ "tap UI Root/Camera/BuildingBarraks(Clone)/Training/List/Grid/UnitItem1_2/Train\nframes 30\ntap UI Root/Camera/BuildingBarraks(Clone)/Close\nframes 30\n"
				+ Build(9) + "tap " + Map + "BuildingFx(Clone)#11\nframes 30\nscreens\ntap UI Root/Camera/BuildingPolygon(Clone)/Panel/Train\nframes 30\n"
				+ "tap " + Map + "BuildingFx(Clone)#11\nframes 30\nscreens\n");

			Assert.Contains("BuildingPolygon(Clone)/Panel/Name  \"Private\"", screens[1]);
			Assert.Contains("BuildingPolygon(Clone)/Panel/Health  \"80+8\"", screens[1]);
			Assert.Contains("Panel/Price/resItem_999999/Label  \"200\"", screens[1]);
			Assert.Contains("BuildingPolygon(Clone)/Panel/Time  \"01:00:00\"", screens[1]);
			// Gold goes from 500 to 300 for the training price of 200.
			Assert.Contains("Money/Gold/Count  \"300\"", screens[2]);
			// The timer started at 01:00:00 and a few seconds have passed, so only the prefix is
			// pinned; the same holds for the other "…:5" timer checks.
			Assert.Contains("PolygonPopup(Clone)/Time  \"00:59:5", screens[2]);
		}

		/// <summary>The airport's window shows the helicopter it offers. The embassy, with no account signed in, shows
		/// the code's sign-in window, which stays while the sign-in answers not signed in. The missile battery stands with its
		/// missile and its window opens; the turret's window shows its power and its upgrade's
		/// price; the upgrade takes it and its timer runs, with its speed-up for crystals. The armed missile strikes the mutants
		/// tapped on the map; the battery's window then shows its recharge, and a strike asked before it ends gets the code's message.</summary>
		[Fact]
		public void TheAirportShowsItsHelicopterTheEmbassyAsksForSignInAndTheTurretIsUpgradedForItsPrice()
		{
			// Build(15) twice, then 13 and 11: each build drops a kind from the list, so these
			// indices depend on the order of the builds.
			var screens = Play(NewGame + Base + Build(15) + "tap " + Map + "BuildingFx(Clone)#16\nframes 30\nscreens\n"
				+ "tap UI Root/Camera/BuildingAirport(Clone)/Close\nframes 30\n" + Build(15) + "tap " + Map + "BuildingFx(Clone)#17\nframes 30\n"
				+ "tap UI Root/Camera/FacebookLogin(Clone)/Continue\nframes 30\nscreens\ntap UI Root/Camera/FacebookLogin(Clone)/Close\nframes 30\n"
				+ Build(13) + "tap " + Map + "BuildingFx(Clone)#14\nframes 30\nscreens\ntap UI Root/Camera/BuildingZrk(Clone)/Close\nframes 30\n" + Build(11) + "tap " + Map + "BuildingFx(Clone)#12\nframes 30\nscreens\ntap UI Root/Camera/BuildingTurel(Clone)/Panel/Improve/Button\nframes 30\nscreens\n"
				+ "tap UI Root/Camera/BuildingTurel(Clone)/Close\nframes 30\ntap UI Root/Camera/RightMenu(Clone)/Grid/Nuke\nframes 30\ntap " + Mutants + "CrossHairRoot/CrossHair\nframes 30\n"
				+ "tap " + Mutants + "CrossHairFrameRoot/CrossHairFrame\nframes 120\nscreens\ntap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot\nframes 30\n"
				+ "tap " + Map + "BuildingFx(Clone)#14\nframes 30\nscreens\ntap UI Root/Camera/BuildingZrk(Clone)/Close\nframes 30\ntap UI Root/Camera/RightMenu(Clone)/Grid/Nuke\nframes 30\nscreens\n");

			Assert.Contains("BuildingAirport(Clone)/Units/Scroll/Grid/unit1  [button]", screens[1]);
			Assert.Contains("BuildingAirport(Clone)/Units/Models/FactoryItemPrefab(Clone)", screens[1]);
			Assert.Contains("FacebookLogin(Clone)/Continue/Label  \"Embassy login: 10\"", screens[2]);
			// The sign-in answered not signed in, so the embassy's own window never opened.
			Assert.DoesNotContain("BuildingEmbassy", screens[2]);
			Assert.Contains("BuildingZrk(Clone)/Use/Label  \"Missile ready\"", screens[3]);
			Assert.Contains("BuildingTurel(Clone)/Panel/Power  \"10\"", screens[4]);
			Assert.Contains("Improve/Price/resItem_999999/Label  \"200\"", screens[4]);
			// The turret upgrade's price of 200 took gold from 500 to 300.
			Assert.Contains("Money/Gold/Count  \"300\"", screens[5]);
			Assert.Contains("Improve/Timer/Label  \"00:01:5", screens[5]);
			Assert.Contains("Improve/Button/Label  \"Search accelerate pvp: 1\"", screens[5]);
			Assert.Contains(Mutants, screens[5]);
			// The strike removed the mutants that screens[5] still showed.
			Assert.DoesNotContain("Mobs/_1_0", screens[6]); // struck
			// The dialog after the strike has been tapped through, so the screen no longer reports
			// locked input.
			Assert.DoesNotContain("(input is locked", screens[7]);
			Assert.Contains("BuildingZrk(Clone)/Recharge/Time  \"00:59:5", screens[7]);
			// The second Nuke tap comes while the recharge timer still runs.
			Assert.Contains("Modal(Clone)/Text  \"The missile is not ready yet\"", screens[8]);
		}

		/// <summary>The analytical centre, built from the base's window, offers the mutants' weak points once the player's battle
		/// with the map's mutants has killed one; its window opens the technology with its condition met, its price and time;
		/// the research takes the price and the centre's marker shows its timer.</summary>
		[Fact]
		public void TheAnalyticalCentreResearchesTheMutantsWeakPointsOnceAMutantIsKilled()
		{
			const string mutants = "UI Root/Camera/LocationMap(Clone)/Panel/Map/Mobs/_1_0/";
			const string tech = "UI Root/Camera/AnalyticalCenterTechWindow(Clone)/";
			// Frames 600 + 240 let the battle against the map's mutants run to its win screen
			// before Continue.
			var screens = Play(NewGame + Base + Build(9) + "tap " + mutants + "CrossHairRoot/CrossHair\nframes 30\ntap " + mutants
				+ "CrossHairFrameRoot/CrossHairFrame\nframes 600\nframes 240\ntap UI Root/Camera/BattleWin(Clone)/Data/Continue\nframes 120\n"
				+ "tap " + Map + "BuildingFx(Clone)#10\nframes 30\nscreens\ntap UI Root/Camera/BuildingAnalyticalCenter(Clone)/List/Grid/tech3\nframes 30\nscreens\n"
				+ "tap " + tech + "Research/Button\nframes 30\nscreens\n");

			Assert.Contains("BuildingAnalyticalCenter(Clone)/List/Grid/tech3/Name  \"Mutants: Mutant weak points\"", screens[1]);
			Assert.Contains(tech + "Name  \"Mutant weak points\"", screens[2]);
			// "1/1" means the one mutant killed in the battle meets the condition.
			Assert.Contains(tech + "Conditions/Grid/LabTechCondition(Clone)/State  \"1/1\"", screens[2]);
			Assert.Contains(tech + "Research/Price/resItem_999999/Label  \"100\"", screens[2]);
			Assert.Contains(tech + "Research/Time  \"00:05:00\"", screens[2]);
			Assert.DoesNotContain("AnalyticalCenterTechWindow(Clone)", screens[3]);
			// Researching closes the tech window. The marker's timer counts down from 00:05:00.
			Assert.Contains("BuildingIcon(Clone) AnalyticalCenter/Marker/Unit/Time  \"00:04:5", screens[3]);
		}
	}
}
