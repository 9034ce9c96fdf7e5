using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Host;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>
	/// A new game under the host, as a player types it (main menu, name, location), then the dialogs, tutorial hint,
	/// goals and quests that the shipped data starts there.
	/// </summary>
	public class QuestsTests : IDisposable
	{
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-quests-" + Guid.NewGuid().ToString("N"));
		readonly StringWriter _out = new StringWriter();
		readonly GameHost _host;

		public QuestsTests()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", _data);
			Environment.SetEnvironmentVariable("EVOLUTION_SERVER", "http://127.0.0.1:" + port + "/");
			_host = new GameHost { Out = _out };
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", null);
			Environment.SetEnvironmentVariable("EVOLUTION_SERVER", null);
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		const string Camera = "UI Root/Camera/";

		/// <summary>Runs the typed lines and returns what the last of them printed.</summary>
		string Run(params string[] lines)
		{
			var start = _out.GetStringBuilder().Length;
			foreach (var line in lines) _host.Execute(line);
			return _out.ToString().Substring(start);
		}

		/// <summary>From the start to the location of a new game; returns what the last screens printed.</summary>
		string NewGame()
		{
			_host.Start();
			return Run("frames 60", "tap " + Camera + "MainMenu(Clone)/StartGame", "frames 30",
				"type " + Camera + "UsernameScreen(Clone)/Input Rex", "tap " + Camera + "UsernameScreen(Clone)/Continue", "frames 60", "screens");
		}

		/// <summary>The first dialog's two lines, each passed by a tap.</summary>
		string PassFirstDialog()
		{
			return Run("tap " + Camera + "DialogBubbleLeft(Clone)/BgRoot", "frames 30", "screens",
				"tap " + Camera + "DialogBubbleRight(Clone)/BgRoot", "frames 30", "screens");
		}

		/// <summary>J33, J34: the new game's first dialog shows at the location, taps go through its lines, and its
		/// tutorial hint points at the quest button, passed by tapping that button.</summary>
		[Fact]
		public void TheFirstDialogIsTappedThroughAndItsTutorialHintIsPassedByTheQuestButton()
		{
			var shown = NewGame();
			Assert.Contains(Camera + "NpcLeft(Clone)/Root/Name  \"Colonel\"", shown);
			Assert.Contains("DialogBubbleLeft(Clone)/BgRoot/Bubble/Frame/Text  \"Commander, the outpost is yours. Build a mine first.\"", shown);

			var passed = PassFirstDialog();
			Assert.Contains("DialogBubbleRight(Clone)/BgRoot/Bubble/Frame/Text  \"Then clear the mutants to the north.\"", passed);
			Assert.Contains(Camera + "TutorialWindow(Clone)/Window/Arrow/Hand  sprite tutorial_hand\n", passed);
			Assert.Contains(Camera + "RightMenu(Clone)/Grid/Task  [button]", passed);

			var list = Run("tap " + Camera + "RightMenu(Clone)/Grid/Task", "frames 30", "screens");
			Assert.Contains("Window/Arrow/Hand  sprite tutorial_hand (hidden)", list);
			Assert.Contains(Camera + "QuestList(Clone)", list);
			Assert.True(TutorialsController.I.IsTutorialFinished("Tutorial4Level"));
		}

		/// <summary>J30: the quest list shows the quest open at level 1; it opens in its info screen with its progress
		/// and reward, and its start starts its battle.</summary>
		[Fact]
		public void AQuestOpensInItsInfoAndItsStartStartsItsBattle()
		{
			NewGame();
			PassFirstDialog();
			var list = Run("tap " + Camera + "RightMenu(Clone)/Grid/Task", "frames 30", "screens");
			Assert.Contains("QuestList(Clone)/Panel/Grid/quest_00999999/Title  \"Patrol the outpost\"", list);

			var info = Run("tap " + Camera + "QuestList(Clone)/Panel/Grid/quest_00999999", "frames 30", "screens");
			Assert.Contains("QuestInfo(Clone)/Description  \"Kill three mutants near the base.\"", info);
			Assert.Contains("QuestInfo(Clone)/Progress/Count  \"0/3\"", info);
			Assert.Contains("QuestInfo(Clone)/Reward/Grid/resItem_999999/Label  \"100\"", info);

			Run("tap " + Camera + "QuestInfo(Clone)/Start", "frames 30");
			Assert.Equal(GUIType.Battle, GUIController.I.CurrentGUI);
			Assert.Equal(3, ModelGame.I.StartBattleData.Quest.PersistId);
		}

		/// <summary>J31: the radio panel shows the incoming call; tapping it opens the radio dialog, and once that is
		/// passed the panel shows the current goal.</summary>
		[Fact]
		public void TheIncomingCallOpensTheRadioDialogAndThenTheGoalShows()
		{
			NewGame();
			var call = PassFirstDialog();
			Assert.Contains(Camera + "GoalPanel(Clone)/Income/Label  \"Incoming call\"", call);

			var radio = Run("tap " + Camera + "GoalPanel(Clone)/Income", "frames 30", "screens");
			Assert.Contains("DialogBubbleLeft(Clone)/BgRoot/Bubble/Frame/Text  \"Radio post here, Commander: mutants were seen near the mine.\"", radio);

			var goal = Run("tap " + Camera + "DialogBubbleLeft(Clone)/BgRoot", "frames 30", "screens");
			Assert.Contains(Camera + "GoalPanel(Clone)/Goal/Text  \"- Build a metal mine\"", goal);
		}
	}
}
