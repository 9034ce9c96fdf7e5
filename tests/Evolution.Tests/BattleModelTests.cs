using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>A battle under the host: a new game at the location, a battle with one of its bot groups (as a tap on it starts one).</summary>
	public class BattleModelTests : IDisposable
	{
		readonly string _data = Path.Combine(Path.GetTempPath(), "evolution-battle-" + Guid.NewGuid().ToString("N"));
		readonly StringWriter _out = new StringWriter();
		readonly GameHost _host;

		public BattleModelTests()
		{
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", _data);
			_host = new GameHost { Out = _out };
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", null);
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		string Screens()
		{
			_out.GetStringBuilder().Clear();
			_host.Execute("screens");
			return _out.ToString();
		}

		/// <summary>A new game at the location; a battle with its first bot group, until the battle runs.</summary>
		void StartBattle()
		{
			_host.Start();
			_host.Execute("frames 60");
			_host.Execute("tap UI Root/Camera/MainMenu(Clone)/StartGame");
			_host.Execute("frames 30");
			_host.Execute("type UI Root/Camera/UsernameScreen(Clone)/Input Ann");
			_host.Execute("tap UI Root/Camera/UsernameScreen(Clone)/Continue");
			_host.Execute("frames 60");
			var location = ModelGame.I.CurrentLocation;
			Assert.True(ModelGame.I.StartBattle(location, location.UnitGroups[0]));
			_host.Execute("frames 120");
		}

		[Fact]
		public void ABattleRuns()
		{
			StartBattle();
			var log = new System.Text.StringBuilder();
			log.Append(Screens());
			_host.Execute("frames 60");
			log.Append("-----\n" + Screens());
			_host.Execute("tap UI Root/Camera/BattleHUD(Clone)/Abilities/Panel/Buttons/Grid/AbilityButton(Clone)");
			_host.Execute("frames 540");
			log.Append("-----\n" + Screens());
			_host.Execute("tap UI Root/Camera/Modal(Clone)/Button1");
			_host.Execute("frames 300");
			log.Append("-----\n" + Screens());
			_host.Execute("tap UI Root/Camera/BattleWin(Clone)/Data/Continue");
			_host.Execute("frames 300");
			log.Append("-----\n" + Screens());
			File.WriteAllText("/tmp/i14-battle.txt", log.ToString());
			var b = ModelGame.I.BattleData;
			File.AppendAllText("/tmp/i14-battle.txt", "\nstate " + (b == null ? "none" : b._battleStateMachineData._currentState.ToString()) + " gui " + GUIController.I.CurrentGUI + " level " + Application.loadedLevelName);
			if (b != null) File.AppendAllText("/tmp/i14-battle.txt", " player " + b.PlayerUnit.CurrentHealth + " " + b.PlayerUnit.Fsm.ActiveStateName + " queue " + b.OpponentQueue.Count + " bots " + string.Join(",", b.OpponentUnits.ConvertAll(x => x.CurrentHealth + ":" + x.IsDead + ":" + (x.Fsm == null ? "-" : x.Fsm.ActiveStateName))));
		}
	}
}
