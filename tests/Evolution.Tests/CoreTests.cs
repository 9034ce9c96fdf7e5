using System;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The game's core: ModelGame as KillemAll leaves it, with the controllers of the startup scene.</summary>
	public class CoreTests
	{
		/// <summary>What "game_startup" holds that ModelGame's save reads: the GUI and game controllers, sound, music, voice, tutorials.</summary>
		static void BuildStartupScene()
		{
			var fsms = new GameObject("GUIControllerFSM");
			fsms.AddComponent<PlayMakerFSM>().FsmName = "FSMStates";
			fsms.AddComponent<PlayMakerFSM>().FsmName = "FSMModalStates";
			var gui = new GameObject("GUIController").AddComponent<GUIController>();
			gui.FSMPrefab = fsms;
			gui._uiRoot = new GameObject("UI Root").AddComponent<UIRoot>();
			var camera = new GameObject("Camera");
			camera.transform.parent = gui._uiRoot.transform;
			camera.AddComponent<Camera>();
			camera.AddComponent<UICamera>();
			camera.AddComponent<AudioListener>();
			gui.SceneLoaderRoot = new GameObject("SceneLoader");
			gui.WaitScreenRoot = new GameObject("WaitScreen").AddComponent<WaitScreen>();
			new GameObject("Sound").AddComponent<SoundController>();
			new GameObject("Music").AddComponent<MusicController>();
			new GameObject("Voice").AddComponent<VoiceController>();
			new GameObject("Tutorials").AddComponent<TutorialsController>();
		}

		/// <summary>
		/// As KillemAll leaves the model's root (its Start done): the content database and Storage built from the
		/// shipped data, then ModelGame added, which loads "game_startup"; GameController comes with that scene.
		/// </summary>
		internal static ModelGame StartModelGame()
		{
			Engine.Reset();
			Engine.RegisterScene("game_startup", BuildStartupScene);
			var pathes = ModelGame.Pathes;
			var root = new GameObject(KillemAll.ObjectName + "OLD");
			var killemAll = root.AddComponent<KillemAll>();
			killemAll.enabled = false;
			killemAll._dataManager = new DataManagerSqlite("ru", pathes.ResourcesPath, pathes.SavePath, pathes.AdminUrl);
			killemAll._dataManager.Start();
			killemAll._dataManager.CreateStableFromResources();
			killemAll._dataManager.CreateStorage();
			root.AddComponent<DialogsController>();
			var game = root.AddComponent<ModelGame>();
			Engine.Step();
			GameObject.Find("GUIController").AddComponent<GameController>();
			Engine.Step();
			return game;
		}

		[Fact]
		public void ModelGamesSaveReadsBackIntoAFreshModelGame()
		{
			var data = Environment.GetEnvironmentVariable("EVOLUTION_DATA");
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", GameDataTests.TempDir("save"));
			try
			{
				var game = StartModelGame();
				var gold = game.ServerData.Items[1];
				game.Warehouse.AddItem(gold, 777);
				var count = game.Warehouse.GetTotalCount(gold);
				game.NewGameStarted("Ann");

				game = StartModelGame();
				Assert.NotEqual("Ann", game.Player.UserName);
				game.LoadGame();
				Assert.Equal("Ann", game.Player.UserName);
				Assert.Equal(count, game.Warehouse.GetTotalCount(game.ServerData.Items[1]));
			}
			finally
			{
				Environment.SetEnvironmentVariable("EVOLUTION_DATA", data);
			}
		}
	}
}
