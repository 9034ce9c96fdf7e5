using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Host;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The globe, the map panel and the location explorer, reached from the game's start with typed lines.</summary>
	public class MapScreenTests : HostInProcess
	{
		const string Explorer = "UI Root/Camera/LocationMap(Clone)/Panel/Map/Explorer/";
		const string Globe = "UI Root/Camera/GlobeUI(Clone)/";

		public MapScreenTests() : base("map")
		{
			// The host starts before any lines are typed.
			_host.Start();
			// A new game starts with no input lock (the stand-in keeps the count over the games of one test run).
			UICamera.ResetInputLock();
			// xUnit runs this constructor for every test, so each test starts from its own new
			// game.
			Run("frames 60", "tap UI Root/Camera/MainMenu(Clone)/StartGame", "frames 30",
				"type UI Root/Camera/UsernameScreen(Clone)/Input Ann", "tap UI Root/Camera/UsernameScreen(Clone)/Continue", "frames 60",
				"tap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot", "frames 30", "tap UI Root/Camera/DialogBubbleRight(Clone)/BgRoot", "frames 30");
		}

		/// <summary>
		/// The map button (shown once its tutorial starts, at the end of the radio call's dialog) turns to the globe,
		/// which shows the location the player is on, and the map's terraforming (none yet, as the sector's screen
		/// says from the strongbox); a tap on the target enters the location. On the globe again, a drag brings
		/// the next location into the target: the Ruined town, closed by level, says so when tapped; the map button
		/// returns to the location.
		/// </summary>
		[Fact]
		public void TheGlobeShowsTheLocationsAndEntersAnOpenOne()
		{
			const string map = "tap UI Root/Camera/MapLeftBottomPanel(Clone)/Buttons/Map";
			// The trailing space matches only the button's own line, not its children such as
			// "Map/Label".
			Assert.DoesNotContain("MapLeftBottomPanel(Clone)/Buttons/Map ", Run("screens"));
			// The first dialog's hint is passed at the quest button; the radio call's dialog then starts the map button's tutorial.
			Run("tap UI Root/Camera/RightMenu(Clone)/Grid/Tasks", "frames 30", "tap UI Root/Camera/QuestList(Clone)/Back", "frames 30",
				"tap UI Root/Camera/GoalPanel(Clone)/Income", "frames 30", "tap UI Root/Camera/DialogBubbleLeft(Clone)/BgRoot", "frames 30");
			var screen = Run(map, "frames 30", "screens");
			Assert.Contains(Globe + "Title  \"Outpost\"", screen);
			Assert.Contains("Buttons/Map/Label  \"Label map return\"", screen);
			Assert.Contains("MapRightPanel(Clone)/Name  \"Wasteland\"", screen);
			Assert.Contains("MapRightPanel(Clone)/Indicator/Value  \"0%\"", screen);
			screen = Run("tap UI Root/Camera/MapRightPanel(Clone)/Strongbox", "frames 30", "screens");
			Assert.Contains("WholeSectorTerraformed(Clone)/SubTitle  \"Whole sector not terraformed\"", screen);
			screen = Run("tap UI Root/Camera/WholeSectorTerraformed(Clone)/Close", "frames 30", "screens");
			Assert.Contains(Globe + "Title  \"Outpost\"", screen);
			screen = Run("tap " + Globe + "Target/Tap", "frames 30", "screens");
			Assert.DoesNotContain(Globe + "Title", screen);
			// Entering the location is also checked on the state machine, not just on the screen.
			Assert.Equal(GameController.StateMachineStateE.Location, GameController.I._stateMachineData.CurrentState);

			// The drag moves the globe by −20, 5. The 90 frames let the next location settle in
			// the target.
			screen = Run(map, "frames 30", "drag " + Globe + "Target/Tap -20 5", "frames 90", "screens");
			Assert.Contains(Globe + "Title  \"Geo location not available title\"", screen);
			screen = Run("tap " + Globe + "Target/Tap", "frames 10", "screens");
			Assert.Contains("Modal(Clone)/Text  \"This sector is closed: clear the location before it\"", screen);

			screen = Run("tap UI Root/Camera/Modal(Clone)/Button1", "frames 30", map, "frames 30", "screens");
			Assert.DoesNotContain(Globe + "Title", screen);
			Assert.Contains("LocationMap(Clone)/Panel/Map/Location  sprite loc1", screen);
			Assert.Equal(GameController.StateMachineStateE.Location, GameController.I._stateMachineData.CurrentState);
		}

		/// <summary>
		/// The Outpost's explorer points are on the map; the exploration point opens its fogged zone (and goes),
		/// the scrap heap is selected, then collected, and its loot (30 gold, 10 experience) is in the top panel. The map
		/// panel's location info opens the zone's progress.
		/// </summary>
		[Fact]
		public void TheExplorerPointsOpenTheFogAndGiveTheirLoot()
		{
			var screen = Run("screens");
			Assert.Contains(Explorer + "LocationExpPoint(Clone)/Frame  [button]", screen);
			Assert.Contains(Explorer + "LocationGamePoint(Clone)/Frame/Icon  sprite break_game_icon", screen);

			// The zone's progress: the reward for its beaten enemies, none of them beaten yet.
			screen = Run("tap UI Root/Camera/MapLeftBottomPanel(Clone)/Info", "frames 30", "screens");
			Assert.Contains("LocationProgress(Clone)/Rewards/Reward/Info  \"Location progress wins: 0 1\"", screen);
			Assert.Contains("LocationProgress(Clone)/Rewards/Reward/Cell/Label  \"50\"", screen);
			Run("tap UI Root/Camera/LocationProgress(Clone)/Close", "frames 30");

			screen = Run("tap " + Explorer + "LocationExpPoint(Clone)/Frame", "frames 30", "screens");
			Assert.DoesNotContain("LocationExpPoint(Clone)/Arrow", screen);
			// The model has to show the exploration point as open, not just the screen.
			Assert.True(ModelGame.I.CurrentLocation.Explorer.ExpPoints[0].IsOpen);

			screen = Run("tap " + Explorer + "LocationTrashGamePoint(Clone)/Image", "frames 30", "screens");
			Assert.Contains("LocationTrashGamePoint(Clone)/FrameRoot/Frame/Label  \"Collect\"", screen);
			screen = Run("tap " + Explorer + "LocationTrashGamePoint(Clone)/FrameRoot/Frame", "frames 60", "screens");
			Assert.Contains("TopPanel(Clone)/Money/Gold/Count  \"30\"", screen);
			Assert.Contains("TopPanel(Clone)/Exp/Label  \"Exp progress: 10\"", screen);
		}

		/// <summary>The Outpost's enemy bots walk their zone's tiles (the shipped tile map, by the pathfinder) as the frames pass.</summary>
		[Fact]
		public void TheBotsWalkTheirZone()
		{
			var zone = ModelGame.I.CurrentLocation.GetZoneMaskByName("enemies1");
			// Only bots whose data is UnitGroupData are counted, and exactly 2 are expected.
			var bots = Array.FindAll(UnityEngine.Object.FindObjectsOfType<SwfBot>(), b => b.Data.Data is Evolution.GameModel.ModelLocation.UnitGroupData);
			Assert.Equal(2, bots.Length);
			var before = Array.ConvertAll(bots, b => b.transform.localPosition);
			var moved = new bool[bots.Length];
			// This runs at most 20 × 30 frames and stops early once every bot has moved.
			for (var n = 0; n < 20 && Array.IndexOf(moved, false) >= 0; n++)
			{
				Run("frames 30");
				for (var i = 0; i < bots.Length; i++)
				{
					var pos = bots[i].transform.localPosition;
					// "|=" keeps a bot marked once it has moved.
					moved[i] |= before[i] != pos;
					// Every position seen must lie on a tile of the zone's mask.
					Assert.True(zone.GetTile(Assets.Plugins.TiledLocation.MaskSpaceModel.Location.ViewportToTile(pos)));
				}
			}
			Assert.All(moved, Assert.True);
		}

		/// <summary>The Outpost's anomaly comes with the clock in its zone; selected and collected, its drop (100 gold, 20 experience) is taken.</summary>
		[Fact]
		public void AnAnomalyComesAndIsCollected()
		{
			const string anomaly = "UI Root/Camera/LocationMap(Clone)/Panel/Map/Mobs/anomaly_1_-1/";
			// The 60 frames give the anomaly's clock time to bring it into its zone.
			var screen = Run("frames 60", "screens");
			Assert.Contains(anomaly + "CrossHairRoot/CrossHairIco  sprite collect_ico", screen);
			screen = Run("tap " + anomaly + "CrossHairRoot/CrossHair", "frames 30", "screens");
			Assert.Contains(anomaly + "CrossHairFrameRoot/FrameLabel  \"Collect\"", screen);
			screen = Run("tap " + anomaly + "CrossHairFrameRoot/CrossHairFrame", "frames 60", "screens");
			Assert.Contains("TopPanel(Clone)/Money/Gold/Count  \"100\"", screen);
			Assert.Contains("TopPanel(Clone)/Exp/Label  \"Exp progress: 20\"", screen);
			Assert.DoesNotContain("Exception", screen);
		}

		/// <summary>
		/// When the base's assault comes (its wave after 90 s), AssaultInterfaceController slides the right menu off the screen's
		/// right side; once the attacker falls to two taps, the menu slides back.
		/// </summary>
		[Fact]
		public void TheBaseAssaultSlidesTheRightMenuAwayUntilItsAttackerFalls()
		{
			const string unit = "tap UI Root/Camera/LocationMap(Clone)/Panel/Map/Mobs/AssaultUnit(Clone)/Tap";
			// Child 0 of the menu controller is the part that slides.
			var menu = UnityEngine.Object.FindObjectOfType<LocationRigthMenuController>().transform.GetChild(0);
			var home = menu.localPosition.x;
			// 2700 frames pass the 90 s wave, and 500 is the menu's x once it has slid off to the
			// right.
			Run("frames 2700");
			Assert.Equal(500f, menu.localPosition.x);
			// Two taps 5 frames apart kill the attacker, and the 150 frames let the menu slide
			// back.
			Run(unit, "frames 5", unit, "frames 150");
			// The menu returns to exactly the x it started at.
			Assert.Equal(home, menu.localPosition.x);
		}
	}
}
