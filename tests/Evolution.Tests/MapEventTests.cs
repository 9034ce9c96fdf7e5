using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The location's assault and map events, reached from the game's start by the host in a process of its own.</summary>
	public class MapEventTests : IDisposable
	{
		/// <summary>
		/// The Guid keeps each test's saves apart.
		/// </summary>
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-events-" + Guid.NewGuid().ToString("N"));
		const string Map = "UI Root/Camera/LocationMap(Clone)/Panel/Map/";
		/// <summary>
		/// This goes from the main menu through the name entry and the first dialogs. The "frames"
		/// lines let each screen appear before it is tapped.
		/// </summary>
		const string NewGame = "frames 60\ntap UI Root/Camera/MainMenu(Clone)/StartGame\nframes 30\ntype UI Root/Camera/UsernameScreen(Clone)/Input Rex\n"
			+ "tap UI Root/Camera/UsernameScreen(Clone)/Continue\nframes 60\ntap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot\nframes 30\n"
			+ "tap UI Root/Camera/DialogBubbleRight(Clone)/BgRoot\n";

		public void Dispose()
		{
			// The game process has exited by now, because Run waits for it. An IOException only
			// skips the delete.
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		/// <summary>Runs the game on the lines; returns what each "screens" line printed, in turn (after the part before the first).</summary>
		string[] Play(string lines)
		{
			return HostProcess.Play(_data, lines);
		}

		/// <summary>
		/// The Outpost's assault wave comes after its interval (90 s): an attacker (GUI/Location/AssaultUnit) sets out from
		/// the enemies' zone for the base and the goal panel calls the attack; two taps kill it (its damage shows), and its drop
		/// (30 gold) is taken.
		/// </summary>
		[Fact]
		public void AnAssaultComesAndItsAttackerIsKilledByTaps()
		{
			const string unit = Map + "Mobs/AssaultUnit(Clone)/";
			// The 2650 frames let the assault's wave come. After that, each "screens" starts a new
			// element of the result.
			var screens = Play(NewGame + "frames 2650\nscreens\ntap " + unit + "Tap\nframes 5\nscreens\ntap " + unit + "Tap\nframes 60\nscreens\n"
				+ "tap " + Map + "Bonuses/LocationDrop(Clone)\nframes 60\nscreens\n");

			// screens[0] holds everything printed before the first "screens".
			Assert.Contains(unit + "Tap  [button]", screens[1]);
			Assert.Contains("GoalPanel(Clone)/Income/Label  \"The base is under attack\"", screens[1]);
			Assert.Contains(unit + "DamageLabel#2/Label  \"-", screens[2]);
			Assert.DoesNotContain("AssaultUnit(Clone)", screens[3]);
			Assert.Contains(Map + "Bonuses/LocationDrop(Clone)  [button]", screens[3]);
			Assert.Contains("TopPanel(Clone)/Money/Gold/Count  \"30\"", screens[4]);
			// Any exception the game printed along the way fails the test.
			Assert.DoesNotContain("Exception", string.Join("", screens));
		}

		/// <summary>
		/// Bonuses: the Outpost's resource generator (BonusGenerator) lays a bonus of 40 gold in its zone every 120 s; the map
		/// shows it when the player comes back to it (here from the quest list), and a tap takes it.
		/// </summary>
		[Fact]
		public void TheResourceGeneratorLaysABonusThatIsTaken()
		{
			// The map shows the new bonus only when the player comes back to it, so the lines go
			// to the quest list and back.
			var screens = Play(NewGame + "frames 3700\ntap UI Root/Camera/RightMenu(Clone)/Grid/Tasks\nframes 30\ntap UI Root/Camera/QuestList(Clone)/Back\nframes 30\nscreens\n"
				+ "tap " + Map + "Bonuses/LocationDrop(Clone)\nframes 60\nscreens\n");

			Assert.Contains(Map + "Bonuses/LocationDrop(Clone)  [button]", screens[1]);
			// Gold at 0 before the tap shows that the 40 came from the bonus.
			Assert.Contains("TopPanel(Clone)/Money/Gold/Count  \"0\"", screens[1]);
			Assert.Contains("TopPanel(Clone)/Money/Gold/Count  \"40\"", screens[2]);
		}

		/// <summary>Taps a group's cross-hair on the map, then its frame.</summary>
		internal static string Select(string group)
		{
			return "tap " + Map + "Mobs/" + group + "/CrossHairRoot/CrossHair\nframes 30\ntap " + Map + "Mobs/" + group + "/CrossHairFrameRoot/CrossHairFrame\nframes 30\n";
		}

		/// <summary>The group's battle, won, and back at the location.</summary>
		static string Fight(string group)
		{
			return Select(group) + "frames 900\ntap UI Root/Camera/BattleWin(Clone)/Data/Continue\nframes 300\n";
		}

		/// <summary>From the new game to the terraformed Outpost (a "screens" before the terraform and one after), in a minute's first part.</summary>
		internal static readonly string Terraform = NewGame + "frames 30\ntap UI Root/Camera/RightMenu(Clone)/Grid/Tasks\nframes 30\n"
			+ "tap UI Root/Camera/QuestList(Clone)/Back\nframes 30\n" + Fight("_1_0") + Talk + "tap UI Root/Camera/TopPanel(Clone)/Energy\nframes 10\n" + Restore + Fight("_1_1") + Talk
			+ "screens\ntap UI Root/Camera/TerraformPanel(Clone)/Root/Terra/Start\nframes 30\ntap UI Root/Camera/Modal(Clone)/Button2\nframes 120\nscreens\n";
		/// <summary>
		/// Talk and Restore are consts, so Terraform can use them above their declarations.
		/// </summary>
		const string Talk = "tap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot\nframes 60\n";
		/// <summary>The health asked for before an attack, bought back (when it isn't asked for, the taps find nothing).</summary>
		const string Restore = "tap UI Root/Camera/EnergyRestore(Clone)/FullRestore\nframes 30\n";

		/// <summary>
		/// Sabotage, capture and overlord: the Outpost is cleared (its patrol; the first win's dialog shows its leader's
		/// cross-hair; the health the patrol took is bought back in the top panel's energy window with the crystal that the patrol dropped) and the last win's dialog starts the terraform
		/// tutorial: the terraform panel's start (confirmed) makes it the clean Outpost, with its base and mine. A minute after the new
		/// game the globe's timers bring the trader (Mobs/_4_0), the mine's saboteurs and the overlord: the saboteurs' capture window
		/// (CaptureWindow) is paid off, the overlord's is attacked (health low after the patrol's fights is bought back with the second
		/// crystal dropped), and the won battle ends his mission.
		/// </summary>
		[Fact]
		public void TheTerraformedOutpostsSaboteursArePaidOffAndItsOverlordBeaten()
		{
			const string window = "UI Root/Camera/CaptureWindow(Clone)/";
			// The globe's timers need a real minute, so only PlayAMinuteLater can reach the
			// saboteurs and the overlord.
			var screens = HostProcess.PlayAMinuteLater(_data, Terraform,
				"frames 30\n" + Select("_4_0#2") + "screens\ntap " + window + "Payoff\nframes 60\nscreens\n" + Select("_4_0#2") + "screens\ntap " + window + "Attack\n"
				+ "frames 30\n" + Restore + Select("_4_0#2") + "tap " + window + "Attack\nframes 900\nscreens\ntap UI Root/Camera/BattleWin(Clone)/Data/Continue\nframes 300\nscreens\n");

			Assert.Contains("TerraformPanel(Clone)/Root/Terra/Start  [button]", screens[1]);
			Assert.Contains("BuildingIcon(Clone) Mine/Marker/Label  \"Metal mine\"", screens[2]);
			// After the terraform, no mob of the "_1_" groups is left on the map.
			Assert.DoesNotContain("Mobs/_1_", screens[2]);
			Assert.Contains(window + "Desc  \"Kill three mutants.\"", screens[3]);
			Assert.Contains(window + "Payoff/Label  \"Pay off\"", screens[3]);
			Assert.DoesNotContain(window, screens[4]);
			Assert.DoesNotContain("Mobs/_4_0#3", screens[4]);
			Assert.Contains(window + "Desc  \"The overlord is here.\"", screens[5]);
			Assert.Contains(window + "Overlord/Timer  \"59:", screens[5]);
			Assert.Contains("BattleWin(Clone)/Data/Mission/Label  \"Clear the outpost\"", screens[6]);
			// The beaten overlord's group is gone from the map once the player is back.
			Assert.DoesNotContain("Mobs/_4_0#2", screens[7]);
			Assert.DoesNotContain("Exception", string.Join("", screens));
		}
	}
}
