using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>
	/// A new game under the host (the built Host.dll in a process of its own, a fresh save folder, the game-server
	/// stand-in on a free port), as a player types it: main menu, name, location; then the dialogs, tutorial hint,
	/// goals and quests that the shipped data starts there.
	/// </summary>
	public class QuestsTests : IDisposable
	{
		/// <summary>
		/// Each test runs in a fresh class instance (xUnit builds one per test), so each gets its
		/// own save folder. The "N" format gives 32 hex digits and no dashes.
		/// </summary>
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-quests-" + Guid.NewGuid().ToString("N"));

		const string Camera = "UI Root/Camera/";
		/// <summary>
		/// The leading 60 frames let the start reach the main menu before the first tap. The
		/// trailing "screens" dumps the location with the first dialog already showing.
		/// </summary>
		const string NewGame = "frames 60\ntap " + Camera + "MainMenu(Clone)/StartGame\nframes 30\ntype " + Camera + "UsernameScreen(Clone)/Input Rex\n"
			+ "tap " + Camera + "UsernameScreen(Clone)/Continue\nframes 60\nscreens\n";
		/// <summary>
		/// Adds two dumps: the tap on the left bubble brings the right line, and the tap on the
		/// right bubble passes the dialog.
		/// </summary>
		const string FirstDialog = "tap " + Camera + "DialogBubbleLeft(Clone)/BgRoot\nframes 30\nscreens\ntap " + Camera + "DialogBubbleRight(Clone)/BgRoot\nframes 30\nscreens\n";

		public void Dispose()
		{
			// DirectoryNotFoundException derives from IOException, so a folder that was never
			// written is swallowed too. Other failures still propagate.
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		/// <summary>Runs the game on the lines; returns what each "screens" line printed, in turn (after the part before the first).</summary>
		string[] Play(string lines)
		{
			return HostProcess.Play(_data, lines);
		}

		/// <summary>The new game's first dialog shows at the location, taps go through its lines, and its
		/// tutorial hint points at the quest button, passed by tapping that button.</summary>
		[Fact]
		public void TheFirstDialogIsTappedThroughAndItsTutorialHintIsPassedByTheQuestButton()
		{
			// screens[0] is the output before the first dump. screens[k] is the k-th dump plus
			// every log line printed after it, up to the next one. Here [1] is NewGame's dump, [2]
			// and [3] are FirstDialog's, and [4] follows the Tasks tap.
			var screens = Play(NewGame + FirstDialog + "tap " + Camera + "RightMenu(Clone)/Grid/Tasks\nframes 30\nscreens\n");

			Assert.Contains(Camera + "NpcLeft(Clone)/Root/Name  \"Colonel\"", screens[1]);
			Assert.Contains("DialogBubbleLeft(Clone)/BgRoot/Bubble/Frame/Text  \"Commander, the outpost is yours. Build a mine first.\"", screens[1]);
			Assert.Contains("DialogBubbleRight(Clone)/BgRoot/Bubble/Frame/Text  \"Then clear the mutants to the north.\"", screens[2]);
			Assert.Contains(Camera + "TutorialWindow(Clone)/Window/Arrow/Hand  sprite tutorial_hand\n", screens[3]);
			Assert.Contains(Camera + "RightMenu(Clone)/Grid/Tasks  [button]", screens[3]);
			// Logged by the Tasks tap, so it lands in the entry of the dump before that tap.
			Assert.Contains("FinishTutorial -> Tutorial4Level", screens[3]);
			// The hand stays in the tree after the hint is passed, only hidden.
			Assert.Contains("Window/Arrow/Hand  sprite tutorial_hand (hidden)", screens[4]);
			Assert.Contains(Camera + "QuestList(Clone)", screens[4]);
		}

		/// <summary>The scout on the location map: a tap on its speak sign selects it (its frame says speak), the next
		/// starts its talk from the data.</summary>
		[Fact]
		public void TheScoutOnTheMapStartsItsTalk()
		{
			const string npc = "tap " + Camera + "LocationMap(Clone)/Panel/Map/Mobs/npc_1_2/CrossHairRoot/CrossHair\nframes 30\nscreens\n";
			// The Tasks tap passes the hint and Back returns to the map. The scout is then tapped
			// twice, giving dumps [4] and [5].
			var screens = Play(NewGame + FirstDialog + "tap " + Camera + "RightMenu(Clone)/Grid/Tasks\nframes 30\ntap " + Camera + "QuestList(Clone)/Back\nframes 30\n" + npc + npc);

			Assert.Contains("Mobs/npc_1_2/CrossHairFrameRoot/FrameLabel  \"Talk\"", screens[4]);
			// The first tap only selects the scout; its talk has not started yet.
			Assert.DoesNotContain("Scout here", screens[4]);
			Assert.Contains(Camera + "DialogBubbleRight(Clone)/BgRoot/Bubble/Frame/Text  \"Scout here, Commander. The mutants hide north of the outpost.\"", screens[5]);
		}

		/// <summary>The quest list shows the quest open at level 1; it opens in its info screen with its progress
		/// and reward, and its start starts its battle. The battle lost (given up), the lose screen's exit returns to the
		/// quest info over the location map, whose start starts the battle again.</summary>
		[Fact]
		public void AQuestOpensInItsInfoAndItsStartStartsItsBattle()
		{
			// Taps the quest, then Start: its logs fall into [5], the quest info dump. After 370
			// battle frames, Button2 gives up; the 200 frames that follow let the lose screen show
			// before its exit is tapped.
			var screens = Play(NewGame + FirstDialog + "tap " + Camera + "RightMenu(Clone)/Grid/Tasks\nframes 30\nscreens\n"
				+ "tap " + Camera + "QuestList(Clone)/Panel/Grid/quest_00999997\nframes 30\nscreens\ntap " + Camera + "QuestInfo(Clone)/Start\nframes 30\nscreens\n"
				+ "frames 370\ntap " + Camera + "Modal(Clone)/Button2\nframes 200\ntap " + Camera + "BattleLose(Clone)/Exit\nframes 60\nscreens\n"
				+ "tap " + Camera + "QuestInfo(Clone)/Start\nframes 30\nscreens\n");

			Assert.Contains("QuestList(Clone)/Panel/Grid/quest_00999997/Title  \"Patrol the outpost\"", screens[4]);
			Assert.Contains("QuestInfo(Clone)/Description  \"Kill three mutants near the base.\"", screens[5]);
			Assert.Contains("QuestInfo(Clone)/Progress/Count  \"0/3\"", screens[5]);
			Assert.Contains("QuestInfo(Clone)/Reward/Grid/resItem_999999/Label  \"100\"", screens[5]);
			Assert.Contains("Quest.Start 3", screens[5]);
			Assert.Contains("PUSH >> Battle", screens[5]);
			// The lose switch happens after dump [6] and before [7], so it is listed under [6].
			Assert.Contains("SWITCH BattleLose", screens[6]); // fallen, given up
			Assert.Contains(Camera + "QuestInfo(Clone)/Start  [button]", screens[7]); // the lose screen's exit: the quest info over the location map
			Assert.Contains(Camera + "LocationMap(Clone)", screens[7]);
			// Logged by the second Start tap, which follows dump [7].
			Assert.Contains("PUSH >> Battle", screens[7]); // its start: the battle again
			Assert.DoesNotContain("Exception", screens[7]);
		}

		/// <summary>The radio panel shows the incoming call; tapping it opens the radio dialog, and once that is
		/// passed the panel shows the current goal.</summary>
		[Fact]
		public void TheIncomingCallOpensTheRadioDialogAndThenTheGoalShows()
		{
			var screens = Play(NewGame + FirstDialog + "tap " + Camera + "GoalPanel(Clone)/Income\nframes 30\nscreens\n"
				+ "tap " + Camera + "DialogBubbleLeft(Clone)/BgRoot\nframes 30\nscreens\n");

			Assert.Contains(Camera + "GoalPanel(Clone)/Income/Label  \"Incoming call\"", screens[3]);
			Assert.Contains("DialogBubbleLeft(Clone)/BgRoot/Bubble/Frame/Text  \"Radio post here, Commander: mutants were seen near the mine.\"", screens[4]);
			Assert.Contains(Camera + "GoalPanel(Clone)/Goal/Text  \"- Build a metal mine\"", screens[5]);
		}

		/// <summary>The game menu's bonus button shows the day bonuses of a first start, the first day's to take;
		/// taken, it reaches the warehouse (the item popup) and shows as taken.</summary>
		[Fact]
		public void TheDaysLaunchBonusIsShownAndTaken()
		{
			var screens = Play(NewGame + FirstDialog + "tap " + Camera + "MapLeftBottomPanel(Clone)/Buttons/Menu\nframes 30\n"
				+ "tap " + Camera + "GameMenu(Clone)/Panel/Grid/LaunchBonus\nframes 30\nscreens\ntap " + Camera + "LaunchBonus(Clone)/Items/Day1\nframes 30\nscreens\n");

			Assert.Contains("LaunchBonus(Clone)/Items/Day1/Info  \"Launch bonus item take\"", screens[4]);
			Assert.Contains("LaunchBonus(Clone)/Items/Day1/Reward/Label  \"100\"", screens[4]);
			Assert.Contains("LaunchBonus(Clone)/Items/Day2/Info  \"Launch bonus item2 days\"", screens[4]);
			Assert.Contains("LaunchBonus(Clone)/Items/Day1/Info  \"Launch bonus item taken\"", screens[5]);
			Assert.Contains(Camera + "ItemPopup(Clone)/Count  \"+ 100\"", screens[5]);
		}

		/// <summary>The game menu's story button opens the story window (the book of a new game: no page opened
		/// yet), and its close goes back to the menu.</summary>
		[Fact]
		public void TheStoryWindowOpensFromTheGameMenu()
		{
			var screens = Play(NewGame + FirstDialog + "tap " + Camera + "MapLeftBottomPanel(Clone)/Buttons/Menu\nframes 30\n"
				+ "tap " + Camera + "GameMenu(Clone)/Panel/Grid/Story\nframes 30\nscreens\ntap " + Camera + "StoryWindow(Clone)/Close\nframes 30\nscreens\n");

			Assert.Contains(Camera + "StoryWindow(Clone)/Panel/Grid/page0/TextPanel/Contents/Text", screens[4]);
			Assert.Contains(Camera + "StoryWindow(Clone)/Left", screens[4]);
			Assert.DoesNotContain("StoryWindow(Clone)", screens[5]);
			Assert.Contains(Camera + "GameMenu(Clone)/Panel/Grid/Story  [button]", screens[5]);
		}
	}
}
