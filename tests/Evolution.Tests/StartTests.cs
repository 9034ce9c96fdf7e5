using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The game's start under the host, from the first scene on, with a fresh save folder.</summary>
	public class StartTests : IDisposable
	{
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-start-" + Guid.NewGuid().ToString("N"));
		readonly StringWriter _out = new StringWriter();
		readonly GameHost _host;

		public StartTests()
		{
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", _data);
			_host = new GameHost { Out = _out };
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", null);
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		/// <summary>
		/// KillemAll shows its progress, gets the sign-in answer, builds the content database and Storage from the
		/// shipped data and adds ModelGame, which loads "game_startup"; GameController takes the data, starts a new
		/// game at the start menu and goes to the farm level (a scene not written: the start stops there).
		/// </summary>
		[Fact]
		public void TheStartLoadsTheDataAndTheGameControllerGoesToTheFarm()
		{
			_host.Start();
			_host.Execute("frames 30");
			_host.Execute("screens");

			Assert.Contains("GUIRoot/Digits  \"92 %\"", _out.ToString());
			Assert.True(File.Exists(Path.Combine(_data, "ServerData", "evodata")));
			Assert.Equal("Outpost", ModelGame.I.CurrentLocation.Title);
			Assert.Equal(ModelGame.StateE.StartMenu, ModelGame.I.State);
			Assert.Equal(GameController.StateMachineStateE.Location, GameController.I._stateMachineData.CurrentState);
			Assert.Equal("farm", Application.loadedLevelName);
		}
	}
}
