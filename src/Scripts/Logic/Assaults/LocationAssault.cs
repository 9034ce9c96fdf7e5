/*
 * Runs a location's assault: it holds the waves, spawn paths and live units built from server
 * settings and drives them from Update each frame. SpawnUnits places units either at once onto
 * paths taken in random order, or by queueing bots that Update releases one per spawn delay. Units
 * that finish their track, die from damage or are otherwise removed pass through KillUnits, which
 * raises assault events on the main command stream. AttackStarted and AttackStopped are raised
 * when the Units list turns non-empty or empty, and game-time increases advance the waves.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using Yarx;
using Yarx.Collections;

using Evolution;
using Evolution.GameModel;
using Evolution.GameModel.Assaults;
using Assets.Plugins.TiledLocation;


namespace Evolution.GameModel.Assaults
{
	public class LocationAssault
    {
        // consts

        public const string cAssaultUnit = "ASSAULT_UNIT";

		// vars

		private float _spawnTimer;
		/// <summary>
		/// Bots queued by SpawnUnits with immediately set to false, released oldest first.
		/// </summary>
		private List<ServerData.AssaultBot> _spawnBots = new List<ServerData.AssaultBot>();
		private CompositeDisposable _subscriptions;
        
        //-------------------------------------------------------------------------------------------------------------
        internal LocationAssault(ModelLocation location)
		{
            Location = location;

            Waves = new List<Wave>();
            Pathes = new List<Path>();
            Units = new List<Assaulter>();

            _subscriptions = new CompositeDisposable();
			// Game-time increases advance only the waves, by the added seconds; units do not move
			// for them.
			_subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.IncreaseGameTime>(OnIncreaseGameTime));

            // Builds waves and paths at once, so the assault is usable right after construction.
            Invalidate();
		}

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

		private void OnIncreaseGameTime(Protocols.IncreaseGameTime msg)
		{
			foreach (var i in Waves)
			{
				i.Update((float)msg.AddTime.TotalSeconds);
			}
		}

		internal ServerData.SettingsLocationAssault Settings { get { return ModelGame.I.ServerData.SettingsLocationAssault; } }

        public void Update(float deltaTime)
        {
			// стадия игры
			if(ModelGame.I.State != ModelGame.StateE.Normal)
			{
				return;
			}

			if(GameController.I.IsInPlayerInfoViewer)
			{
				return;
			}

			foreach (var i in Waves)
			{
				i.Update(deltaTime);
			}

			// обновляем всех юнитов
			List<Assaulter> complateUnits = new List<Assaulter>();
			foreach (var i in Units)
			{
				if(i.Update(deltaTime))
				{
                    complateUnits.Add(i);
				}
			}

            // убиваем тех, кто достиг цели
            if (complateUnits.Count > 0)
            {
                KillUnits(complateUnits, Protocols.Locations.LocationAssaultEvent.EventTypeE.DeadUnits);
            }

            // спавним ботов в режиме `Add Bot`
            if (_spawnBots.Count > 0 && _spawnTimer >= 0f)
            {
                if ((_spawnTimer += deltaTime) >= Settings.SpawnDelay / 1000f)
                {
                    _spawnTimer = 0f;
                    SpawnUnit(_spawnBots[0], true);
                    _spawnBots.RemoveAt(0);
                }
            }
        }

        
        public void Restart()
        {
            Invalidate();
        }

        /// <summary>
        /// Rebuilds waves and paths from the current settings and drops all units without raising
        /// kill or stop events.
        /// </summary>
        public void Invalidate()
        {
            Waves.Clear();
            Pathes.Clear();
            Units.Clear();

            // инициализируем
            //---------------------------------------------------------------------------------------------------------
            foreach (var i in Settings.Waves)
            {
                Waves.Add(new Wave(this, i));
            }

            foreach (var i in Settings.Pathes)
            {
                Pathes.Add(new Path(this, i));
            }

            // сортируем
            Pathes.Sort((item1, item2) => { return item1.MaxUnits.CompareTo(item2.MaxUnits); });
        }

        /// <summary>
        /// Returns false when there are no paths or no bots. Queued spawning returns true;
        /// immediate spawning returns true only if at least one unit was created.
        /// </summary>
        public bool SpawnUnits(List<ServerData.AssaultBot> bots, bool immediately)
        {
            if (Pathes.Count == 0 || bots == null || bots.Count == 0)
            {
                return false;
            }

            if(!immediately)
            {
                _spawnBots.AddRange(bots);
                return bots.Count > 0;
            }
            
            int num = bots.Count;
            // Each path takes at most an even share: 5 bots over 2 paths gives ceil(2.5) = 3.
            int num2 = Mathf.CeilToInt(num / (float)Pathes.Count);
            List<Assaulter> units = new List<Assaulter>();
            bool wasInAttack = AttackInProcess;

            // Порядок в котором мы будем обращаться к путям меняется непрерывной нарезаной рандомизацией
            List<Path> path = new List<Path>(Pathes);
            while (path.Count > 0)
            {
                int pathidx = UnityEngine.Random.Range(0, path.Count);
                Path curr = path[pathidx];
                path.RemoveAt(pathidx);

                // Путь активен? Если какая-то постройка, которая спавнит плохишей, доломана, то наши плохишки обесоружены, и спавнить их не нужно.
                if (!curr.HasTarget())
                {
                    continue;
                }

                // The share is also capped by the bots still left and by the path's MaxUnits.
                // Continuing the example, the first usable path takes 3 bots (indices 2 to 4) and
                // the second takes 2 (indices 0 and 1).
                int num4 = Mathf.Min(new int[]
					{
						num2,
						num,
						curr.MaxUnits
					});
                num -= num4;
                // Bots are taken from the end of the list backward. Bots still left after every
                // path has been tried are not spawned, and neither are slots for which GetTarget
                // returns null.
                for (int i = num; i < num + num4; i++)
                {
                    Track j = curr.GetTarget();
                    if (j == null)
                    {
                        continue;
                    }
                    Assaulter assaulter = new Assaulter(this, bots[i], j);
                    assaulter.Go(0);
                    Units.Add(assaulter);
                    units.Add(assaulter);
                }
            }
            if (units.Count > 0)
            {
                CommandsStreams.Main.OnNext(new Protocols.Locations.LocationAssaultEvent(this,
                    Protocols.Locations.LocationAssaultEvent.EventTypeE.SpawnUnits, units));

                // если раньше атака не проходила, то начинаем атаку (для визуалки)
                if (!wasInAttack)
                {
                    CommandsStreams.Main.OnNext(new Protocols.Locations.LocationAssaultEvent(this,
                        Protocols.Locations.LocationAssaultEvent.EventTypeE.AttackStarted, null));
                }
                return true;
            }
            return false;
        }
        
        public bool SpawnUnit(ServerData.AssaultBot bot, bool immediately)
		{
			List<ServerData.AssaultBot> l = new List<ServerData.AssaultBot>();
			l.Add(bot);
			return SpawnUnits(l, immediately);
                
		}

		
        public void KillUnits(List<Assaulter> units, Protocols.Locations.LocationAssaultEvent.EventTypeE eventType)
        {
            bool wasInAttack = AttackInProcess;

            // The event is raised before removal, so listeners still see the units; the same list
            // object is passed on.
            CommandsStreams.Main.OnNext(new Protocols.Locations.LocationAssaultEvent(this, eventType, units));
            
            foreach(var i in units)
            {
                // Zero life marks the unit dead, so Damage ignores any later hits on it.
                i.SetLife(0f);
                Units.Remove(i);
            }

            // если сейчас атака не проходит, то заканчиваем атаку (для визуалки)
            if (wasInAttack != AttackInProcess)
            {
                CommandsStreams.Main.OnNext(new Protocols.Locations.LocationAssaultEvent(this, 
                    Protocols.Locations.LocationAssaultEvent.EventTypeE.AttackStopped, null));
            }
        }

        public void KillUnit(Assaulter unit, Protocols.Locations.LocationAssaultEvent.EventTypeE eventType)
        {
            List<Assaulter> l = new List<Assaulter>();
            l.Add(unit);
            KillUnits(l, eventType);
        }

        public void OnSetFocus(bool value)
        {

        }

        public bool AttackInProcess
        {
            get { return Units.Count > 0; }
        }

        internal ModelLocation Location { get; private set; }

        public List<Wave> Waves { get; private set; }
        public ServerData.AssaultBot[] Bots { get { return Settings.Bots; } }
        public List<Path> Pathes { get; private set; }
        public List<Assaulter> Units { get; private set; }

        /// <summary>
        /// Exposes the live queue itself, so changes to it affect pending spawns.
        /// </summary>
        public List<ServerData.AssaultBot> SpawnBots { get { return _spawnBots; } }
    }
}
