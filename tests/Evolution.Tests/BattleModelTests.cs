using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Evolution.Battle.LocalServer;
using Evolution.GameModel;
using Host;
using UnityEngine;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>
	/// A battle under the host: a new game at the location, a battle with a bot group there (tapped on the map),
	/// fought by the shipped unit FSM with its views, HUD and end screens.
	/// </summary>
	public class BattleModelTests : HostInProcess
	{
		public BattleModelTests() : base("battle")
		{
		}

		/// <summary>Frames pass until the battle that start begins (a tap, or the model's call) is fought.</summary>
		void Fight(Func<ModelLocation, bool> start)
		{
			Assert.True(start(ModelGame.I.CurrentLocation));
			// At most 30 rounds of 10 frames. BattleData is null until the battle starts, so it is
			// checked first.
			for (var i = 0; i < 30 && (ModelGame.I.BattleData == null || ModelGame.I.BattleData._battleStateMachineData._currentState != BattleData.BattleFsmStateE.BattleProcess); i++)
				Run("frames 10");
			Assert.Equal(BattleData.BattleFsmStateE.BattleProcess, ModelGame.I.BattleData._battleStateMachineData._currentState);
		}

		string FramesUntil(GUIType gui)
		{
			// At most 100 rounds of 10 frames for the screen; the dump returned is read 60 frames
			// after it shows.
			for (var i = 0; i < 100 && GUIController.I.CurrentGUI != gui; i++) Run("frames 10");
			Assert.Equal(gui, GUIController.I.CurrentGUI);
			return Run("frames 60", "screens");
		}

		void NewGame()
		{
			_host.Start();
			UICamera.ResetInputLock(); // a new game starts with no input lock (the stand-in keeps the count over the games of a test run)
			Run("frames 60", "tap UI Root/Camera/MainMenu(Clone)/StartGame", "frames 30",
				"type UI Root/Camera/UsernameScreen(Clone)/Input Ann", "tap UI Root/Camera/UsernameScreen(Clone)/Continue", "frames 60",
				"tap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot", "frames 30", "tap UI Root/Camera/DialogBubbleRight(Clone)/BgRoot", "frames 30");
		}

		/// <summary>
		/// A new game at the location. The player taps a bot group there and attacks it: the unit FSMs fight on their
		/// own, the player pauses and resumes, the second wave comes in, the win screen shows the loot and the damage dealt and leads back to the
		/// location without that group.
		/// </summary>
		[Fact]
		public void ABotGroupTappedOnTheMapIsWonWaveByWaveAndTheWinShowsItsLootThenTheLocation()
		{
			NewGame();

			// The player taps the mutant patrol on the map (its cross-hair), then its frame's Attack.
			const string group = "UI Root/Camera/LocationMap(Clone)/Panel/Map/Mobs/_1_0/";
			Run("tap " + group + "CrossHairRoot/CrossHair", "frames 30");
			Assert.Contains(group + "CrossHairFrameRoot/FrameLabel  \"Attack\"", Run("screens"));
			// The start counts only if the host reports that the tap reached something ("[tap]").
			Fight(location => Run("tap " + group + "CrossHairFrameRoot/CrossHairFrame").Contains("[tap]"));
			var battle = ModelGame.I.BattleData;
			Assert.Equal("arena_001", Application.loadedLevelName);
			Assert.Single(battle.OpponentQueue); // the second mutant waits for wave 2
			Assert.Equal(2, BattleController.I.Players[ArenaSideE.Left].Units.Count + BattleController.I.Players[ArenaSideE.Right].Units.Count); // the views of the player and the mutant

			var screen = Run("frames 30", "tap UI Root/Camera/BattleHUD(Clone)/TopRight/PauseButton", "frames 30", "screens");
			Assert.Matches("UnitHUD\\(Clone\\)/PlayerHp/Health  \"\\d+\"", screen); // the player's health bar follows the fight
			Assert.Contains("UnitHUD(Clone)/New Game Object/BotHpBar(Clone)", screen); // the mutant's health bar
			Assert.Contains("BattleHUD(Clone)/TopRight/PauseButton/Bg  sprite play_fg", screen);
			Assert.True(battle.IsBattleInPause);
			// While paused, 30 more frames must leave the battle time as it was.
			var time = battle.BattleTime;
			Run("frames 30");
			Assert.Equal(time, battle.BattleTime);
			Run("tap UI Root/Camera/BattleHUD(Clone)/TopRight/PauseButton", "frames 10");
			Assert.False(battle.IsBattleInPause);

			screen = FramesUntil(GUIType.BattleWin);
			Assert.Empty(battle.OpponentQueue); // the second wave came in and fell too
			Assert.Contains("BattleWin(Clone)/Data/Reward/Loot/LootCounter(Clone)/Count  \"30\"", screen);
			Assert.Contains("BattleWin(Clone)/Data/Stats/Duration/Text", screen);
			// The damage counter is read 240 frames after the win screen: 120 is the two mutants'
			// 60 each.
			Assert.Contains("BattleWin(Clone)/Data/Stats/DamageCaused/Text  \"120\"", Run("frames 240", "screens")); // the two mutants' health
			screen = Run("tap UI Root/Camera/BattleWin(Clone)/Data/Continue", "frames 120", "screens");
			Assert.Equal("farm", Application.loadedLevelName);
			Assert.Equal(GUIType.Location, GUIController.I.CurrentGUI);
			Assert.DoesNotContain("Mobs/_1_0", screen); // the beaten group is gone from the map
			// The location's other group stays on the map.
			Assert.Contains("Mobs/_1_1", screen);
		}

		/// <summary>A battle with three raiders: the fallen player is offered resurrection, has too few crystals for it (the bank, closed, brings the offer back), gives up, the lose screen shows and its exit leads back to the location.</summary>
		[Fact]
		public void AFallenPlayerIsOfferedResurrectionAndGivingUpShowsTheLoseScreenThenTheLocation()
		{
			NewGame();
			// (a location bot group that beats a new player is not in the shipped data: the battle is started as ModelGame.StartBattle is)
			Fight(location => ModelGame.I.StartBattle(location, new List<ServerData.Unit> { ModelGame.I.ServerData.Units[2], ModelGame.I.ServerData.Units[2], ModelGame.I.ServerData.Units[2] }, null, 2, null));
			ModelGame.I.BattleData.PlayerUnit.Model.SetHealth(15); // the raiders' first shots fell him before his own win the battle
			var screen = Run("screens");
			// At most 100 rounds of 10 frames for the offer, known by its Give up button.
			for (var i = 0; i < 100 && !screen.Contains("Give up"); i++) screen = Run("frames 10", "screens");
			Assert.Contains("Modal(Clone)/Text  \"You fell. Stand up again for 5 crystals?\"", screen);
			Assert.Contains("Modal(Clone)/Button1/Label  \"Resurrect\"", screen);
			Assert.Contains("Bank(Clone)/Close  [button]", Run("frames 30", "tap UI Root/Camera/Modal(Clone)/Button1", "frames 30", "screens")); // too few crystals: the bank
			Assert.Contains("Modal(Clone)/Text  \"You fell. Stand up again for 5 crystals?\"", Run("tap UI Root/Camera/Bank(Clone)/Close", "frames 30", "screens"));
			Run("tap UI Root/Camera/Modal(Clone)/Close"); // the box's X gives up
			screen = FramesUntil(GUIType.BattleLose);
			Assert.Contains("BattleLose(Clone)/Exit  [button]", screen);
			screen = Run("tap UI Root/Camera/BattleLose(Clone)/Exit", "frames 120", "screens");
			Assert.Equal("farm", Application.loadedLevelName);
			Assert.Equal(GUIType.Location, GUIController.I.CurrentGUI);
			// After the lose screen's exit, input at the location is not left locked.
			Assert.DoesNotContain("(input is locked)", screen);
		}
	}
}
