using Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Evolution.Tests
{
	public class StartTests
	{
		[Fact]
		public void GameStartLoadsTheStartupScene()
		{
			var host = new GameHost { Out = new System.IO.StringWriter() };
			host.Start();
			Assert.Equal("game_startup", Application.loadedLevelName);
			Assert.Null(GameObject.Find("GameStart"));
			Assert.NotNull(GameObject.Find("__gameModelDontAddAnything"));
		}
	}
}
