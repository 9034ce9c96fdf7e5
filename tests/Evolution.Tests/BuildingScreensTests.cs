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
	/// The buildings of the start location as the player has them (J16, J17): the built host in a process of its own, with a
	/// fresh save folder and the game-server stand-in on a free port (its answer gives the game its internet time, which mines
	/// need), fed typed lines; the game's timers run on the clock, so the lines wait for a building's time between them.
	/// </summary>
	public class BuildingScreensTests : IDisposable
	{
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-buildings-" + Guid.NewGuid().ToString("N"));
		const string Map = "UI Root/Camera/LocationMap(Clone)/Panel/Map/Buildings/";
		const string Base = "tap " + Map + "BuildingFx(Clone)\nframes 30\n";
		const string List = "UI Root/Camera/BuildingBase(Clone)/items/list/grid/";
		const string Mine = "UI Root/Camera/BuildingMine(Clone)/";
		/// <summary>
		/// A new game to the location, the clock let run for the server's answer, the first dialog tapped through and its
		/// tutorial hint passed by the quest button (the quest list closed again).
		/// </summary>
		internal const string NewGame = "frames 60\ntap UI Root/Camera/MainMenu(Clone)/StartGame\nframes 30\ntype UI Root/Camera/UsernameScreen(Clone)/Input Rex\n"
			+ "tap UI Root/Camera/UsernameScreen(Clone)/Continue\nframes 60\nwait 3\ntap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot\nframes 30\n"
			+ "tap UI Root/Camera/DialogBubbleRight(Clone)/BgRoot\nframes 30\ntap UI Root/Camera/RightMenu(Clone)/Grid/Tasks\nframes 30\n"
			+ "tap UI Root/Camera/QuestList(Clone)/Back\nframes 30\n";

		public void Dispose()
		{
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		string[] Play(string lines)
		{
			return HostProcess.Play(_data, lines);
		}

		/// <summary>
		/// J16: the base's first tap collects its stored gold, the next opens its window, which lists the location's buildings
		/// to build; the mine is paid and built by the one squad (its marker shows the build icon and timer), the workshop then
		/// waits for a squad (the code's message box sells a second one); when its time is up the mine stands (the
		/// building-complete window). So does the crystal mine. J17: a new mine stands full: a tap moves its crystals, or
		/// metal, into the warehouse (the top panel); the mine's window shows its income an hour and its storage. J16: the
		/// window upgrades it for its price, ended at once for a crystal.
		/// </summary>
		[Fact]
		public void MinesAreBuiltFromTheBaseWindowTheirOutputCollectedAndTheMineUpgradedAtOnceForACrystal()
		{
			var screens = Play(
				NewGame + Base + Base + "tap " + List + "BuildingItem(Clone)/build\nframes 30\nscreens\n"
				+ Base + "tap " + List + "BuildingItem(Clone)#2/build\nframes 30\nscreens\n"
				+ "tap UI Root/Camera/Modal(Clone)/Button1\nframes 30\ntap UI Root/Camera/BuildingBase(Clone)/Close\nframes 30\nwait 9\n"
				+ "frames 30\nscreens\ntap UI Root/Camera/BuildingComplete(Clone)/Close\nframes 30\n" + Base + "tap " + List + "BuildingItem(Clone)#6/build\nframes 30\nwait 9\n"
				+ "frames 30\nscreens\ntap UI Root/Camera/BuildingComplete(Clone)/Close\nframes 30\ntap " + Map + "BuildingFx(Clone)#8\nframes 30\n"
				+ "tap " + Map + "BuildingFx(Clone)#2\nframes 90\nscreens\ntap " + Map + "BuildingFx(Clone)#2\nframes 30\nscreens\n"
				+ "tap " + Mine + "improvePanel/improveBut\nframes 30\nscreens\ntap " + Mine + "improvePanel/dontWaitBut\nframes 30\nscreens\n");

			Assert.Contains("Money/Gold/Count  \"900\"", screens[1]);
			Assert.Contains("BuildingIcon(Clone) Mine/Marker/BuildIcon  sprite BuildIcon", screens[1]);
			Assert.Contains("Modal(Clone)/Text  \"Building buy squad\"", screens[2]);
			Assert.Contains("BuildingComplete(Clone)/captionLabel  \"Metal mine\"", screens[3]);
			Assert.Contains("BuildingComplete(Clone)/captionLabel  \"Crystal mine\"", screens[4]);

			Assert.Contains("Money/Diamond/Count  \"5\"", screens[5]);
			var metal = Regex.Match(screens[5], "Icon_Steel\n[^\n]*/Count  \"(\\d+)/\"");
			Assert.True(metal.Success && int.Parse(metal.Groups[1].Value) > 0);

			Assert.Contains(Mine + "incomePanel/income/value  \"60", screens[6]);
			Assert.Contains(Mine + "incomePanel/capacity/value  \"500", screens[6]);
			Assert.Contains("Money/Gold/Count  \"600\"", screens[7]);
			Assert.Contains(Mine + "improvePanel/improveLabel  \"Build process\"", screens[7]);
			Assert.Contains("dontWaitBut/price/value  \"1\"", screens[7]);
			Assert.Contains("Money/Diamond/Count  \"4\"", screens[8]);
			Assert.Contains(Mine + "incomePanel/capacity/value  \"800\"", screens[8]);
			Assert.Contains(Mine + "maxLevelLabel  \"Max level\"", screens[8]);
		}

		/// <summary>
		/// J20 and J22: the barracks, then the workshop, built from the base's window; the barracks' window hires the sergeant
		/// for his price, the workshop's window puts a medkit to craft for its price.
		/// </summary>
		[Fact]
		public void TheBarracksHiresTheSergeantAndTheWorkshopCraftsAMedkitEachForItsPrice()
		{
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
			Assert.Contains("Money/Gold/Count  \"500\"", screens[2]);
			Assert.Contains("BuildingWorkshop(Clone)/Items/List/Grid/quest_00999999/Caption  \"Medkit\"", screens[3]);
			Assert.Contains("quest_00999999/Craft/Price/Grid/resItem_999999/Label  \"40\"", screens[3]);
			Assert.DoesNotContain("BuildingWorkshop(Clone)", screens[4]);
			Assert.Contains("Money/Gold/Count  \"460\"", screens[4]);
		}
	}
}
