using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Evolution.GameModel;
using Evolution.StandIn;
using Host;
using UnityEngine.StandIn;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>
	/// The buildings of the start location from the game's start under the host, with typed lines (J16, J17): a new game
	/// against the game-server stand-in on a free port (whose answer gives the game its internet time, which mines need).
	/// </summary>
	public class BuildingScreensTests : IDisposable
	{
		const string Map = "UI Root/Camera/LocationMap(Clone)/Panel/Map/";
		readonly string _data = GameDataTests.TempDir("buildings");
		readonly StringWriter _out = new StringWriter();
		readonly GameHost _host;
		readonly GameServer _server;
		readonly Assets.Plugins.Pathes _pathes = ModelGame.Pathes;

		public BuildingScreensTests()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
			listener.Stop();
			_server = new GameServer(url, Path.Combine(_data, "server")) { Log = x => { } };
			_server.Start();
			ModelGame.Pathes = new Assets.Plugins.Pathes(url);
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", _data);
			// A new process, as each game starts under the host: the objects of an earlier game of this test run gone, and no
			// input lock nor quit main-thread helper (static, set when those objects went) left by it.
			Engine.Reset();
			UICamera.ResetInputLock();
			var helper = typeof(Assets.Plugins.Common.DoOnMainThread);
			helper.GetField("_applicationIsQuitting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			helper.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			_host = new GameHost { Out = _out };
			_host.Start();
			Type("frames 60", "tap UI Root/Camera/MainMenu(Clone)/StartGame", "frames 30",
				"type UI Root/Camera/UsernameScreen(Clone)/Input Bob", "tap UI Root/Camera/UsernameScreen(Clone)/Continue", "frames 60");
			for (var i = 0; i < 3000 && !ModelGame.I.InternetTime.IsValidDate; i++) { Engine.Step(); Thread.Sleep(1); }
		}

		public void Dispose()
		{
			ModelGame.Pathes = _pathes;
			_server.Dispose();
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", null);
		}

		void Type(params string[] lines)
		{
			foreach (var line in lines) _host.Execute(line);
		}

		/// <summary>What `screens` prints now.</summary>
		string Screens()
		{
			_out.GetStringBuilder().Clear();
			_host.Execute("screens");
			return _out.ToString();
		}

		/// <summary>A tap on the base (the first one collects its stored gold), then on the build button of the entry of its window.</summary>
		void BuildFromTheBaseWindow(string entry)
		{
			Type("tap " + Map + "Buildings/BuildingFx(Clone)", "frames 30");
			if (GUIController.I.CurrentGUI != GUIType.BuildingBase) Type("tap " + Map + "Buildings/BuildingFx(Clone)", "frames 30");
			Type("tap UI Root/Camera/BuildingBase(Clone)/items/list/grid/" + entry + "/build", "frames 30");
		}

		/// <summary>Real time passes (the game's timers run on the clock), with frames.</summary>
		void Wait(int seconds)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (DateTime.UtcNow < end) { Engine.Step(); Thread.Sleep(10); }
			Type("frames 30");
		}

		/// <summary>
		/// J16 and J17 in one game (a game a process: the game's singletons are not new again in a second one). J16: the base's
		/// window lists the location's buildings to build; the mine is paid and built by the one squad (its marker shows the
		/// build icon and timer), the workshop then waits for a squad (the code's message box sells a second one); when its time
		/// is up the mine stands (the building-complete window). So does the crystal mine. J17: a new mine stands full: a tap
		/// moves its crystals, or metal, into the warehouse (the top panel); the mine's window shows its income an hour and
		/// storage. J16: the window upgrades it for its price, ended at once for a crystal.
		/// </summary>
		[Fact]
		public void MinesAreBuiltFromTheBaseWindowTheirOutputCollectedAndTheMineUpgradedAtOnceForACrystal()
		{
			BuildFromTheBaseWindow("BuildingItem(Clone)");
			var s = Screens();
			Assert.Contains("Money/Gold/Count  \"900\"", s);
			Assert.Contains("BuildingIcon(Clone) Mine/Marker/BuildIcon  sprite BuildIcon", s);

			Type("tap " + Map + "Buildings/BuildingFx(Clone)", "frames 30", "tap UI Root/Camera/BuildingBase(Clone)/items/list/grid/BuildingItem(Clone)#2/build", "frames 30");
			Assert.Contains("Modal(Clone)/Text  \"Building buy squad\"", Screens());
			Type("tap UI Root/Camera/Modal(Clone)/Button1", "frames 30", "tap UI Root/Camera/BuildingBase(Clone)/Close", "frames 30");

			Wait(9);
			Assert.Contains("BuildingComplete(Clone)/captionLabel  \"Metal mine\"", Screens());
			Type("tap UI Root/Camera/BuildingComplete(Clone)/Close", "frames 30");
			BuildFromTheBaseWindow("BuildingItem(Clone)#6");
			Wait(9);
			Assert.Contains("BuildingComplete(Clone)/captionLabel  \"Crystal mine\"", Screens());
			Type("tap UI Root/Camera/BuildingComplete(Clone)/Close", "frames 30", "tap " + Map + "Buildings/BuildingFx(Clone)#8", "frames 30",
				"tap " + Map + "Buildings/BuildingFx(Clone)#2", "frames 90");
			var metal = ModelGame.I.Warehouse.GetTotalCount(ModelGame.I.ServerData.Items[4]);
			Assert.True(metal > 0);
			s = Screens();
			Assert.Contains("Money/Diamond/Count  \"5\"", s);
			Assert.Contains("/Count  \"" + metal + "/\"", s);

			Type("tap " + Map + "Buildings/BuildingFx(Clone)#2", "frames 30");
			s = Screens();
			Assert.Contains("BuildingMine(Clone)/incomePanel/income/value  \"60", s);
			Assert.Contains("BuildingMine(Clone)/incomePanel/capacity/value  \"500", s);

			Type("tap UI Root/Camera/BuildingMine(Clone)/improvePanel/improveBut", "frames 30");
			s = Screens();
			Assert.Contains("Money/Gold/Count  \"600\"", s);
			Assert.Contains("BuildingMine(Clone)/improvePanel/improveLabel  \"Build process\"", s);
			Assert.Contains("dontWaitBut/price/value  \"1\"", s);

			Type("tap UI Root/Camera/BuildingMine(Clone)/improvePanel/dontWaitBut", "frames 30");
			s = Screens();
			Assert.Contains("Money/Diamond/Count  \"4\"", s);
			Assert.Contains("BuildingMine(Clone)/incomePanel/capacity/value  \"800\"", s);
			Assert.Equal(2, ModelGame.I.CurrentLocation.Builder.GetBuilding(BuildingType.Mine).Level);
		}
	}
}
