using System;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The game's core: ModelGame as KillemAll leaves it, with the controllers of the startup scene.</summary>
	public class CoreTests
	{
		/// <summary>
		/// As KillemAll leaves the model's root (its Start done): the content database and Storage built from the
		/// shipped data, then ModelGame added, which loads the host's "game_startup"; GameController comes with that scene.
		/// </summary>
		internal static ModelGame StartModelGame()
		{
			// Clears the engine's objects, so a second call starts with nothing left over from the
			// first.
			Engine.Reset();
			Host.GameHost.RegisterScenes();
			var pathes = ModelGame.Pathes;
			var root = new GameObject(KillemAll.ObjectName + "OLD");
			var killemAll = root.AddComponent<KillemAll>();
			// Disabled, so KillemAll's own Start never runs; the lines below do its setup by hand.
			killemAll.enabled = false;
			killemAll._dataManager = new DataManagerSqlite("ru", pathes.ResourcesPath, pathes.SavePath, pathes.AdminUrl);
			killemAll._dataManager.Start();
			// The content database must exist before CreateStorage builds Storage from it.
			killemAll._dataManager.CreateStableFromResources();
			killemAll._dataManager.CreateStorage();
			root.AddComponent<DialogsController>();
			var game = root.AddComponent<ModelGame>();
			// Two steps, so that ModelGame's start and the startup scene it loads have both run.
			Engine.Step();
			Engine.Step();
			return game;
		}

		[Fact]
		public void ModelGamesSaveReadsBackIntoAFreshModelGame()
		{
			var data = Environment.GetEnvironmentVariable("EVOLUTION_DATA");
			// A fresh data folder, so the save starts empty; the previous value comes back in
			// finally.
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", GameDataTests.TempDir("save"));
			try
			{
				var game = StartModelGame();
				var gold = game.ServerData.Items[1];
				game.Warehouse.AddItem(gold, 777);
				var count = game.Warehouse.GetTotalCount(gold);
				// This writes the save that the second ModelGame reads back.
				game.NewGameStarted("Ann");

				game = StartModelGame();
				// Before LoadGame the fresh model does not carry the saved name.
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
