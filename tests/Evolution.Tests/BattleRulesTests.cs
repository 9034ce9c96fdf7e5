using System;
using System.Collections.Generic;
using Evolution.Battle.LocalServer;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.BattleOut;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>
	/// The local battle model on the shipped data: ModelGame starts a battle with a shipped bot, the
	/// battle scene loads, the view's part (content loaded) is answered, and the battle runs its process.
	/// </summary>
	public class BattleRulesTests : IDisposable
	{
		/// <summary>
		/// Kept to be set back in Dispose, as Begin points EVOLUTION_DATA at a temp folder.
		/// </summary>
		readonly string _data = Environment.GetEnvironmentVariable("EVOLUTION_DATA");
		readonly List<Command> _sent = new List<Command>();
		ModelGame _game;
		BattleData _battle;
		UnitBattleData _player;
		UnitBattleData _bot;

		/// <summary>A new game's commander (with the sergeant hired into the squad, if asked) against the first shipped bot.</summary>
		void Begin(bool withAlly = false)
		{
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", GameDataTests.TempDir("battle"));
			CommandsStreams.ResetChans(); // as KillemAll starts the game: no battle of another test hears these streams
			_game = CoreTests.StartModelGame();
			// The rules run without the battle's view: a host test before may have registered its scenes (a static).
			foreach (var scene in new[] { "farm", "arena_001", "battle2" })
			{
				// Empty loaders: these scenes load with nothing in them.
				Engine.RegisterScene(scene, () => { });
			}
			_game.NewGameStarted("Ann");
			// The game reads its save back and shows the main menu over the farm.
			for (int i = 0; i < 20 && Application.loadedLevelName != "farm"; i++)
			{
				Engine.Step();
			}
			// The startup scene's tutorials hold their window's prefab (its frame sprites), shown over the battle.
			var window = new GameObject("TutorialWindow").AddComponent<TutorialWindowController>();
			window.LeftSprite = new GameObject("Left").transform;
			window.RightSprite = new GameObject("Right").transform;
			window.TopSprite = new GameObject("Top").transform;
			window.BottomSprite = new GameObject("Bottom").transform;
			// Kept over scene loads, as the battle scene replaces the farm.
			UnityEngine.Object.DontDestroyOnLoad(window.gameObject);
			TutorialsController.I.TutorialWindowPrefab = window.gameObject;
			if (withAlly)
			{
				_game.Allies.AddUnitToMyUnits(_game.ServerData.Players[2]).SquadStatus = SquadMemberStatus.InSquad;
			}
			// Max health is worked out again after the ally joins, so the squad's shared health
			// counts it (200 in the shared-health test).
			_game.RecalculateMaxHealth();
			_game.ResetHealthTimer();
			// Units[1] is the first shipped bot; the battle must start.
			Assert.True(_game.StartBattle(null, new List<ServerData.Unit> { _game.ServerData.Units[1] }, null, 1, null));

			// The battle view loads the content that LoadContent names, and says so a frame later.
			var loading = false;
			// Only a flag here: the answer goes out from the loop after a step, a frame later, as
			// the view would send it.
			CommandsStreams.Main.Subscribe<LoadContent>(x => loading = true);
			// At most 300 steps. BattleData is null until the battle starts, so it is checked
			// first.
			for (int i = 0; i < 300 && (_game.BattleData == null || _game.BattleData._battleStateMachineData._currentState != BattleData.BattleFsmStateE.BattleProcess); i++)
			{
				Engine.Step();
				if (loading)
				{
					loading = false;
					// Empty tables: no content is loaded, and the battle needs only the answer.
					CommandsStreams.Main.OnNext(new ContentLoaded(new Dictionary<int, float>(), new Dictionary<int, float>(), new Dictionary<int, float>(), new Dictionary<string, float>()));
				}
			}
			_battle = _game.BattleData;
			Assert.Equal(BattleData.BattleFsmStateE.BattleProcess, _battle._battleStateMachineData._currentState);
			_player = _battle.PlayerUnit;
			_bot = _battle.OpponentUnits[0];
			// Subscribed last, so _sent holds only what the running battle sends.
			CommandsStreams.Main.Subscribe<Command>(x => _sent.Add(x));
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", _data);
			// New streams, so that no later test hears this battle's subscribers.
			CommandsStreams.ResetChans();
		}

		ExecuteShot Shot(UnitBattleData attacker, UnitBattleData target, ShotDamageCalculation.ShotParams shot)
		{
			// Cleared first, so the ExecuteShot found is this shot's. Two steps let the battle
			// send it; null if none was sent.
			_sent.Clear();
			ShotDamageCalculation.ExecuteShot(_battle, attacker, target, shot);
			Engine.Steps(2);
			return (ExecuteShot)_sent.Find(x => x is ExecuteShot);
		}

		[Fact]
		public void AShotSpendsARoundAndTakesItsDamageCritsAddHalfADodgeTakesNone()
		{
			Begin();
			var weapon = _player.Model.CurrentInBattleWeaponParams;
			// The pistol's clip holds 12.
			Assert.Equal(12, weapon.AmmoCount);

			var hit = Shot(_player, _bot, new ShotDamageCalculation.ShotParams(weapon) { NeverDodge = true, NeverCrit = true });
			Assert.Equal(11, weapon.AmmoCount);
			Assert.Equal(11, hit.Ammo);
			Assert.InRange(hit.Damage, 9, 11); // the pistol's 10, give or take the 10% dispersion
			// The bot starts with 60 health.
			Assert.Equal(60 - hit.Damage, _bot.CurrentHealth);

			var crit = Shot(_player, _bot, new ShotDamageCalculation.ShotParams(weapon) { NeverDodge = true, AlwaysCrit = true });
			Assert.True(crit.IsCrit);
			Assert.InRange(crit.Damage, 13, 17); // 150% of 10, give or take 10%
			Assert.Equal(60 - hit.Damage - crit.Damage, _bot.CurrentHealth);

			var dodged = Shot(_player, _bot, new ShotDamageCalculation.ShotParams(weapon) { AlwaysDodge = true });
			Assert.True(dodged.IsMiss);
			Assert.Equal(0, dodged.Damage);
			Assert.Equal(60 - hit.Damage - crit.Damage, _bot.CurrentHealth);
			// Three shots, the dodged one among them, each spent a round: 12 - 3 = 9.
			Assert.Equal(9, weapon.AmmoCount);

			var damages = new List<int>(); // the dispersion goes both ways: shots below the pistol's 10 too
			for (int i = 0; i < 8; i++)
			{
				// Set back to 60 each time: eight shots of up to 11 would deal 88, more than the
				// bot's 60.
				_bot.Model.SetHealth(60);
				damages.Add(Shot(_player, _bot, new ShotDamageCalculation.ShotParams(weapon) { NeverDodge = true, NeverCrit = true }).Damage);
			}
			// 9 is the lowest damage the 10% dispersion of 10 gives, and eight shots are expected
			// to show it at least once.
			Assert.Contains(9, damages);
		}

		[Fact]
		public void KillingTheLastBotWinsTheBattleWithItsLevelsGoldAndExperience()
		{
			Begin();
			var weapon = _player.Model.CurrentInBattleWeaponParams;
			// 70 is set so it can be checked against the health kept after the battle.
			_player.Model.SetHealth(70);
			while (!_bot.IsDead)
			{
				// Crits stay on here: they only add damage and end the bot sooner.
				Shot(_player, _bot, new ShotDamageCalculation.ShotParams(weapon) { NeverDodge = true });
			}
			Assert.Contains(_sent, x => x is KillEnemy);
			// At most 300 steps for the battle to finish.
			for (int i = 0; i < 300 && !_sent.Exists(x => x is FinishBattle); i++)
			{
				Engine.Step();
			}

			var finish = (FinishBattle)_sent.Find(x => x is FinishBattle);
			Assert.True(finish.IsWin);
			Assert.Contains(finish.Drop, x => x.Item1.Type == ServerData.Item.TypeE.Gold && x.Item2 == 20);
			Assert.Contains(finish.Drop, x => x.Item1.Type == ServerData.Item.TypeE.Exp && x.Item2 == 10);
			Assert.Equal(70, (int)_game.Health.CurrentValue); // the squad leaves the battle with the health it kept
		}

		/// <summary>Frames pass until the battle sends a command of the kind.</summary>
		T StepUntil<T>(Predicate<T> match = null) where T : Command
		{
			// match is called only on commands of type T, so the cast cannot fail.
			Predicate<Command> found = x => x is T && (match == null || match((T)x));
			for (int i = 0; i < 300 && !_sent.Exists(found); i++)
			{
				Engine.Step();
			}
			// Null when no such command came within 300 steps.
			return (T)_sent.Find(found);
		}

		[Fact]
		public void FullReloadFillsTheClipAfterItsTimeAndTellsTheHud()
		{
			Begin();
			var weapon = _player.Model.CurrentInBattleWeaponParams;
			for (int i = 0; i < 5; i++)
			{
				Shot(_player, _bot, new ShotDamageCalculation.ShotParams(weapon) { AlwaysDodge = true });
			}
			// Dodged shots still spend rounds: 12 - 5 = 7, so the clip has room to fill.
			Assert.Equal(7, weapon.AmmoCount);

			// Cleared so that only the reload's commands are searched.
			_sent.Clear();
			CommandsStreams.Main.OnNext(new FullReloadClicked(false));
			var reload = StepUntil<ReloadAmmo>(x => x.UnitId == _player.Id);
			Assert.Equal(1500, reload.Timeout); // the unit FSM's reload time
			Assert.True(_player.IsInReload);
			// Waits the reload out: the clip is back to its 12.
			Assert.Equal(12, StepUntil<SetAmmo>(x => x.UnitId == _player.Id).Ammo);
			Assert.Equal(12, weapon.AmmoCount);
			Assert.False(_player.IsInReload);
			Assert.Contains(_sent, x => x is Assets.Plugins.Evolution.Protocols.Battle.StopReloadAmmo);
		}

		[Fact]
		public void PsyShotTakesTheUnitsWholeDamageAndItsKillCountsAsAPsyShot()
		{
			Begin();
			// The psy shot goes at the current target, the one bot.
			Assert.Equal(_bot.Id, _player._currentTargetId);
			Assert.True(_player.PsyShotDamage > 0);
			var health = _bot.CurrentHealth;

			_sent.Clear();
			CommandsStreams.Main.OnNext(new GUIPsyShotClicked());
			StepUntil<ExecutePsyShot>();
			Engine.Steps(2);
			// No dispersion, dodge or crit: exactly PsyShotDamage comes off.
			Assert.Equal(health - _player.PsyShotDamage, _bot.CurrentHealth);
			Assert.Equal(1, _battle.PsyShotUsedCount);

			// With 1 health the next psy shot surely kills, so the death reason can be read.
			_bot.Model.SetHealth(1);
			_sent.Clear();
			CommandsStreams.Main.OnNext(new GUIPsyShotClicked());
			StepUntil<UnitDie>();
			Assert.True(_bot.IsDead);
			Assert.Equal(UnitDeathReasonE.PsyShot, _bot.DeathReason);
			Assert.Equal(UnitDeathReasonE.PsyShot, ((UnitDie)_sent.Find(x => x is UnitDie)).DeathReason);
		}

		[Fact]
		public void PlayersDeathOffersRessurectionAndCancellingLosesTheBattle()
		{
			Begin();
			var weapon = _bot.Model.CurrentInBattleWeaponParams;
			// 15 health falls to a few of the bot's shots.
			_player.Model.SetHealth(15);
			for (int i = 0; i < 10 && !_player.IsNoHealth; i++)
			{
				// SpendAmmo is off, so the bot's clip is not spent by the loop.
				Shot(_bot, _player, new ShotDamageCalculation.ShotParams(weapon) { NeverDodge = true, SpendAmmo = false });
			}
			Assert.True(_player.IsNoHealth);
			for (int i = 0; i < 100 && _battle._battleStateMachineData._currentState != BattleData.BattleFsmStateE.RessurectWindow; i++)
			{
				Engine.Step();
			}
			Assert.Equal(BattleData.BattleFsmStateE.RessurectWindow, _battle._battleStateMachineData._currentState);

			CommandsStreams.Main.OnNext(new GUIShowRessurectionWindowResult(GUIShowRessurectionWindowResult.ResultE.Cancel));
			for (int i = 0; i < 300 && !_sent.Exists(x => x is FinishBattle); i++)
			{
				Engine.Step();
			}
			var finish = (FinishBattle)_sent.Find(x => x is FinishBattle);
			Assert.False(finish.IsWin);
			// A lost battle drops nothing.
			Assert.Empty(finish.Drop);
		}

		[Fact]
		public void APaidRessurectionStandsThePlayerUpAndSlowsTheOpponentsForTheSettingsTime()
		{
			Begin();
			_game.Warehouse.AddItem(_game.ServerData.Items[2], 5); // the price's crystals
			_player.Model.SetHealth(15); // a few shots fell him before his own shots win the battle
			var weapon = _bot.Model.CurrentInBattleWeaponParams;
			for (int i = 0; i < 20 && !_player.IsNoHealth; i++)
			{
				Shot(_bot, _player, new ShotDamageCalculation.ShotParams(weapon) { NeverDodge = true, SpendAmmo = false });
			}
			for (int i = 0; i < 100 && _battle._battleStateMachineData._currentState != BattleData.BattleFsmStateE.RessurectWindow; i++)
			{
				Engine.Step();
			}

			CommandsStreams.Main.OnNext(new GUIShowRessurectionWindowResult(GUIShowRessurectionWindowResult.ResultE.Ressurect));
			Engine.Steps(2);
			Assert.False(_player.IsNoHealth);
			// The 5 crystals are paid: 5 - 5 = 0.
			Assert.Equal(0, _game.Warehouse.GetTotalCount(_game.ServerData.Items[2]));
			Assert.Equal(0.5f, _bot.TimeK); // settingsBattle: half speed for 3 s, then the battle's time lifts it
			// Part of the 3 s may have passed during the two steps.
			Assert.InRange(_bot.SlowTimeLeft, 2.8f, 3f);
		}

		[Fact]
		public void TheSquadSharesOneHealthSoAShotAtTheAllyHurtsThePlayer()
		{
			Begin(true);
			var ally = _battle.PlayerUnits.Find(x => x.Model.Role == ModelUnit.RoleE.Ally);
			Assert.Equal(200, _player.Model.MaxHealth.CurrentValue); // the commander's 100 with his field armour's 20, and the sergeant's 80
			Assert.Equal(200, _player.CurrentHealth);
			var allyHealth = ally.CurrentHealth;
			var playerHealth = _player.CurrentHealth;

			var shot = Shot(_bot, ally, new ShotDamageCalculation.ShotParams(_bot.Model.CurrentInBattleWeaponParams) { NeverDodge = true, SpendAmmo = false });
			Assert.True(shot.Damage > 0);
			// The ally's own health stays as it was: the hit comes off the commander's shared
			// health.
			Assert.Equal(allyHealth, ally.CurrentHealth);
			Assert.Equal(playerHealth - shot.Damage, _player.CurrentHealth);
		}

		[Fact]
		public void TheCommandersArmourTakesItsPointsOffEachHit()
		{
			Begin();
			Assert.Equal(5, _player.Model.Armor); // the field armour he wears
			var shot = Shot(_bot, _player, new ShotDamageCalculation.ShotParams(_bot.Model.CurrentInBattleWeaponParams) { NeverDodge = true, NeverCrit = true, SpendAmmo = false });
			Assert.InRange(shot.Damage, 4, 6); // the pistol's 10 (give or take 10%) less 5
			Assert.Equal(120 - shot.Damage, _player.CurrentHealth); // his 100 and the armour's endurance 20
		}
	}
}
