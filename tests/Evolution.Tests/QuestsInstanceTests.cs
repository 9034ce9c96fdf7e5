using System;
using System.IO;
using Evolution.GameModel;
using Evolution.StandIn;
using Host;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>
	/// An instance of the globe, and an assault quest of the location, from the game's start under the host,
	/// against the game-server stand-in on a free port.
	/// The globe shows instances only to a player whose airport has its helicopter: the player builds it from the base's window.
	/// </summary>
	public class QuestsInstanceTests : IDisposable
	{
		const string Globe = "UI Root/Camera/GlobeUI(Clone)/";
		const string Window = "UI Root/Camera/InstanceWindow(Clone)/";
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-instance-" + Guid.NewGuid().ToString("N"));
		readonly StringWriter _out = new StringWriter();
		readonly GameHost _host;
		readonly GameServer _server;
		readonly Assets.Plugins.Pathes _pathes = ModelGame.Pathes;

		public QuestsInstanceTests()
		{
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", _data);
			_host = new GameHost { Out = _out };
			_server = ProfileTests.StartServer(_data);
		}

		public void Dispose()
		{
			// Engine state and the input lock are static, so they outlive this instance. Resetting
			// them keeps the next test from starting with input locked.
			UnityEngine.StandIn.Engine.Reset();
			UICamera.ResetInputLock();
			ModelGame.Pathes = _pathes;
			_server.Dispose();
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", null);
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		/// <summary>
		/// The output is cleared first, so the text returned comes only from these lines.
		/// </summary>
		string Run(params string[] lines)
		{
			_out.GetStringBuilder().Clear();
			foreach (var line in lines) _host.Execute(line);
			return _out.ToString();
		}

		/// <summary>
		/// A drag brings the Supply run's point into the globe's target; a tap opens its window with its NPC, its info and
		/// its mission with the mission's reward; Attack starts the instance's battle, whose win screen's Trade opens the instance shop,
		/// whose back leads to the globe.
		/// </summary>
		[Fact]
		public void AnInstanceOnTheGlobeShowsItsMissionAndStartsItsBattle()
		{
			ProfileTests.ToLocation(_host);
			// The base's window builds the airport (its first tap collects the base's gold); its eight seconds pass on the clock.
			const string Base = "UI Root/Camera/LocationMap(Clone)/Panel/Map/Buildings/BuildingFx(Clone)";
			Run("tap " + Base, "frames 30", "tap " + Base, "frames 30", "tap UI Root/Camera/BuildingBase(Clone)/items/list/grid/BuildingItem(Clone)#15/build", "frames 30");
			// A real sleep, because building time runs on the wall clock and not on frames. Nine
			// seconds leaves a second's margin over the eight.
			System.Threading.Thread.Sleep(9000);
			Assert.Contains("BuildingComplete(Clone)/captionLabel  \"Airport\"", Run("frames 30", "screens"));
			Run("tap UI Root/Camera/BuildingComplete(Clone)/Close", "frames 30");
			// The radio call's dialog starts the map button's tutorial; the globe asks the server for opponents (input waits).
			Run("tap UI Root/Camera/GoalPanel(Clone)/Income", "frames 30", "tap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot", "frames 30",
				"tap UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Map", "frames 30");
			// The loop ends once input is back on, or after 300 frames.
			for (var i = 0; i < 300 && UICamera.disableInput; i++) _host.Execute("frames 1");

			var screen = Run("drag " + Globe + "Target/Tap -40 15", "frames 90", "screens");
			Assert.Contains(Globe + "Title  \"Supply run\"", screen);
			screen = Run("tap " + Globe + "Target/Tap", "frames 30", "screens");
			Assert.Contains(Window + "Npc/Name  \"Colonel\"", screen);
			Assert.Contains(Window + "Info  \"Escort the convoy.\"", screen);
			Assert.Contains(Window + "Rewards/reward0/Info  \"Win 1 waves\"", screen);
			Assert.Contains(Window + "Rewards/reward0/Stat/Label  \"0/1\"", screen);
			Assert.Contains(Window + "Rewards/reward0/Cell/Label  \"5\"", screen);

			screen = Run("tap " + Window + "Attack", "frames 120", "screens");
			Assert.DoesNotContain(Window + "Info", screen);
			Assert.Contains("UI Root/Camera/BattleHUD(Clone)/TopRight/PauseButton  [button]", screen);
			// Starting the battle has already started the instance's cooldown.
			Assert.False(ModelGame.I.Instances.GetInstance(1).Cooldown.Done);

			// Won, the instance's win screen counts the kills and the mission done; its reward is taken, and Trade opens the instance shop.
			for (var i = 0; i < 150 && GUIController.I.CurrentGUI != GUIType.BattleWinInst; i++) Run("frames 10");
			const string Win = "UI Root/Camera/BattleWinInst(Clone)/Data/";
			screen = Run("frames 240", "screens");
			Assert.Contains(Win + "Kills  \"2\"", screen);
			Assert.Contains(Win + "Rewards/reward0/Stat/Label  \"1/1\"", screen);
			Assert.Contains(Win + "Valour/LootCounter(Clone)/Count  \"6\"", screen); // the kills' tactical points
			Assert.Contains(Win + "Continue  [button]", screen);
			// The mission reward's five, as the instance window's reward cell showed before the
			// battle.
			Assert.Contains("ItemPopup(Clone)/Count  \"+ 5\"", Run("tap " + Win + "Rewards/reward0/Take", "frames 30", "screens"));
			screen = Run("tap " + Win + "Trade", "frames 240", "screens");
			Assert.Contains("Shop(Clone)/Panel/Grid/hgood_99999989/Title  \"Medkit\"", screen); // the instance shop, bought with them
			Assert.Contains("ItemPopup(Clone)/Count  \"+ 1\"", Run("tap UI Root/Camera/Shop(Clone)/Panel/Grid/hgood_99999989/_button_gold", "frames 30", "screens"));
			// Escape leaves the shop straight for the globe.
			screen = Run("key Escape", "frames 240", "screens");
			Assert.DoesNotContain("Shop(Clone)", screen);
			Assert.Contains(Globe + "Target/Tap", screen);
		}

		/// <summary>
		/// A minute after the new game (the quest manager's assault period, on the clock) the patrol hunt starts: its mutant
		/// patrol stands on the location, and the quest list shows the hunt at 0/1. Its frame's Attack starts the battle; won,
		/// the location shows the quest-complete box with the quest's rewards, and a tap on the gold takes it into the warehouse.
		/// </summary>
		[Fact]
		public void AnAssaultQuestWonInBattleShowsTheQuestCompleteBoxAndItsRewardReachesTheWarehouse()
		{
			const string patrol = "UI Root/Camera/LocationMap(Clone)/Panel/Map/Mobs/_1_0#2/";
			const string box = "UI Root/Camera/QuestCompletelScreenModal(Clone)/";
			ProfileTests.ToLocation(_host);
			// The patrol hunt starts on the wall clock, not on frames.
			var quest = ModelGame.I.QuestManager.GetAssaultQuest(5);
			// The quest manager's assault period is a minute, so up to 90 one-second sleeps are
			// allowed. Frames run in between so the game sees the time pass.
			for (var i = 0; i < 90 && !quest.IsStarted; i++)
			{
				System.Threading.Thread.Sleep(1000);
				Run("frames 10");
			}
			Assert.Contains(patrol + "CrossHairRoot/CrossHair  sprite cross_hair  [button]", Run("frames 10", "screens"));
			// the quest list shows the hunt's progress: the patrol stands
			var list = Run("tap UI Root/Camera/RightMenu(Clone)/Grid/Tasks", "frames 30", "screens");
			Assert.Contains("Grid/quest_00999999/Title  \"Hunt the patrol\"", list);
			Assert.Contains("Grid/quest_00999999/Start/Label  \"0/1\"", list);
			Run("tap UI Root/Camera/QuestList(Clone)/Back", "frames 30");

			Run("tap " + patrol + "CrossHairRoot/CrossHair", "frames 30", "tap " + patrol + "CrossHairFrameRoot/CrossHairFrame");
			for (var i = 0; i < 150 && GUIController.I.CurrentGUI != GUIType.BattleWin; i++) Run("frames 10");
			Assert.Contains("BattleWin(Clone)/Data/Mission/Progress/Count  \"1/1\"", Run("frames 60", "screens"));
			var screen = Run("frames 240", "tap UI Root/Camera/BattleWin(Clone)/Data/Continue", "frames 240", "screens");
			Assert.Contains(box + "Title  \"Hunt the patrol\"", screen);
			Assert.Contains(box + "Rewards/reward0/Label  \"100\"", screen);
			// Gold is still 0 here: the reward is only paid when it is tapped.
			Assert.Contains("TopPanel(Clone)/Money/Gold/Count  \"0\"", screen);

			screen = Run("tap " + box + "Rewards/reward0", "frames 60", "screens");
			Assert.DoesNotContain(box, screen);
			Assert.Contains("ItemPopup(Clone)/Count  \"+ 100\"", screen);
			// 0 + 100: the tapped reward's full amount reaches the warehouse.
			Assert.Contains("TopPanel(Clone)/Money/Gold/Count  \"100\"", screen);
		}
	}
}
