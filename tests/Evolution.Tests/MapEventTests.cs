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
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-events-" + Guid.NewGuid().ToString("N"));
		const string Map = "UI Root/Camera/LocationMap(Clone)/Panel/Map/";
		const string NewGame = "frames 60\ntap UI Root/Camera/MainMenu(Clone)/StartGame\nframes 30\ntype UI Root/Camera/UsernameScreen(Clone)/Input Rex\n"
			+ "tap UI Root/Camera/UsernameScreen(Clone)/Continue\nframes 60\ntap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot\nframes 30\n"
			+ "tap UI Root/Camera/DialogBubbleRight(Clone)/BgRoot\n";

		public void Dispose()
		{
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		/// <summary>Runs the game on the lines; returns what each "screens" line printed, in turn (after the part before the first).</summary>
		string[] Play(string lines)
		{
			return HostProcess.Play(_data, lines);
		}

		/// <summary>
		/// J54: the Outpost's assault wave comes after its interval (90 s): an attacker (GUI/Location/AssaultUnit) sets out from
		/// the enemies' zone for the base and the goal panel calls the attack; two taps kill it (its damage shows), and its drop
		/// (30 gold) is taken.
		/// </summary>
		[Fact]
		public void AnAssaultComesAndItsAttackerIsKilledByTaps()
		{
			const string unit = Map + "Mobs/AssaultUnit(Clone)/";
			var screens = Play(NewGame + "frames 2650\nscreens\ntap " + unit + "Tap\nframes 5\nscreens\ntap " + unit + "Tap\nframes 60\nscreens\n"
				+ "tap " + Map + "Bonuses/LocationDrop(Clone)\nframes 60\nscreens\n");

			Assert.Contains(unit + "Tap  [button]", screens[1]);
			Assert.Contains("GoalPanel(Clone)/Income/Label  \"The base is under attack\"", screens[1]);
			Assert.Contains(unit + "DamageLabel#2/Label  \"-", screens[2]);
			Assert.DoesNotContain("AssaultUnit(Clone)", screens[3]);
			Assert.Contains(Map + "Bonuses/LocationDrop(Clone)  [button]", screens[3]);
			Assert.Contains("TopPanel(Clone)/Money/Gold/Count  \"30\"", screens[4]);
			Assert.DoesNotContain("Exception", string.Join("", screens));
		}

		/// <summary>
		/// J56 bonuses: the Outpost's resource generator (BonusGenerator) lays a bonus of 40 gold in its zone every 120 s; the map
		/// shows it when the player comes back to it (here from the quest list), and a tap takes it.
		/// </summary>
		[Fact]
		public void TheResourceGeneratorLaysABonusThatIsTaken()
		{
			var screens = Play(NewGame + "frames 3700\ntap UI Root/Camera/RightMenu(Clone)/Grid/Tasks\nframes 30\ntap UI Root/Camera/QuestList(Clone)/Back\nframes 30\nscreens\n"
				+ "tap " + Map + "Bonuses/LocationDrop(Clone)\nframes 60\nscreens\n");

			Assert.Contains(Map + "Bonuses/LocationDrop(Clone)  [button]", screens[1]);
			Assert.Contains("TopPanel(Clone)/Money/Gold/Count  \"0\"", screens[1]);
			Assert.Contains("TopPanel(Clone)/Money/Gold/Count  \"40\"", screens[2]);
		}
	}
}
