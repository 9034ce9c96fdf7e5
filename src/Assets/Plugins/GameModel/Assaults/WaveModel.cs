/*
 * Schedules and builds bot waves for an assault. Each Wave counts down a random interval in
 * Update. When the countdown expires, Spawn asks Generate for a bot list, hands it to the owning
 * LocationAssault and restarts the countdown. Generate spends a random energy budget by drawing
 * bots at random, weighted by Weight, from those the player's level allows. WeightRange serves as
 * both the cumulative-weight table and the comparer for the binary search.
 */
using System;
using System.Collections.Generic;
using ServerData;

namespace Evolution.GameModel.Assaults
{
    public class Wave
    {
        private AssaultWave _data;
        private float _spawnTime;
        public readonly LocationAssault Owner;

        public Wave(LocationAssault owner, AssaultWave data)
        {
            _data = data;
            Owner = owner;
            StartSpawn();
        }

        private void StartSpawn()
        {
            // This uses the int overload of Range, so the countdown is a whole number in
            // [MinInterval, MaxInterval); if it comes out 0, Update never ticks it again.
            _spawnTime = UnityEngine.Random.Range(MinInterval, MaxInterval);
        }

        public void Update(float deltaTime)
        {
            // The countdown only advances while this wave's Level equals the player's current
            // level and OverlordCount is zero; otherwise it pauses where it is.
            if (_spawnTime > 0 && Level == ModelGame.I.Player.Level.CurrentValue && ModelGame.I.Globe.Map.OverlordCount == 0)
            {
                _spawnTime -= deltaTime;
                if (_spawnTime <= 0)
                {
                    Spawn();
                    StartSpawn();
                }
            }
        }

        public void Spawn()
        {
            // Generate returns null when the Chance roll fails, and that null is passed to
            // SpawnUnits as is.
            Owner.SpawnUnits(Generate(_data, Owner.Bots), false);
        }

        public int MinEnergy {get { return _data.MinEnergy; }}
        public int MaxEnergy {get { return _data.MaxEnergy; }}

        public int MinInterval {get { return _data.MinInterval; }}
        public int MaxInterval {get { return _data.MaxInterval; }}

        public int Level {get { return _data.Level; }}

        private class WeightRange : IComparer<WeightRange>
        {
            public int low, high;
            public AssaultBot bot;

            public WeightRange(int mLow, int mHigh, AssaultBot mBot)
            {
                low = mLow;
                high = mHigh;
                bot = mBot;
            }

            /// <summary>
            /// Matches a point key against a half-open [low, high) range. BinarySearch passes the
            /// list element as x and the key as y, so key 5 against [3,8) returns 0, while [0,3)
            /// gives -1 because its sum 3 is below the key's 10.
            /// </summary>
            public int Compare(WeightRange x, WeightRange y)
            {
                if ((x.low <= y.low && x.high > y.high) || (x.low >= y.low && x.high < y.high))
                {
                    return 0;
                }

                return x.low + x.high > y.low + y.high ? 1 : -1;
            }
        }

        public static List <AssaultBot> Generate (AssaultWave wave, AssaultBot[]botsData )
        {
            // Chance is a percent: 0 or less never spawns, 100 or more always does, and 30 passes
            // when Random.value*100 lands at or below 30.
            if (wave.Chance <= 0 || ( wave.Chance < 100 && wave.Chance < UnityEngine.Random.value * 100 ))
            {
                return null;
            }

            List<WeightRange> weights = new List<WeightRange>();
            List<AssaultBot> spawnBot = new List<AssaultBot>();
            
            var energy = UnityEngine.Random.Range(wave.MinEnergy, wave.MaxEnergy);
            var totalWeight = 0;
            for (int u = 0;u<botsData.Length;u++)
            {
              var bot = botsData [ u ];
                if (bot.Level <= ModelGame.I.Player.Level.CurrentValue && bot.Life <= energy)
                {
                    // Ranges are laid end to end, so weights 3 and 5 give [0,3) and [3,8) with
                    // totalWeight 8; a zero-weight bot gets an empty range that no key can hit.
                    weights.Add( new WeightRange( totalWeight, totalWeight + bot.Weight, bot ) );
                    totalWeight += bot.Weight;
                }
            }

            while (energy > 0 && weights.Count > 0)
            {
                var firstKey = UnityEngine.Random.Range(0, totalWeight);
                var key = new WeightRange(firstKey, firstKey, null);
                var index = weights.BinarySearch(key, key);
                // A miss, such as when every remaining weight is 0 and the key is 0, logs and
                // stops with the bots chosen so far.
                if (index < 0)
                {
					Utils.Log("WeightRange is corrupted");
                    break;
                }
                key = weights[index];
                if (key.bot.Life <= energy)
                {
                    spawnBot.Add(key.bot);
                    energy -= key.bot.Life;
                }
                else
                {
                    weights.RemoveAt(index);
                    // Removing a bot that no longer fits the energy left rebuilds the ranges from
                    // index onward: weights 3,5,2 with index 1 removed become [0,3),[3,5) with
                    // totalWeight 5.
                    totalWeight = index-1<0?0:weights[index - 1].high;
                    for (int i = index; i < weights.Count; i++)
                    {
                        weights[i].low = totalWeight;
                        weights[i].high = totalWeight += weights[i].bot.Weight;
                    }
                }
            }
            return spawnBot;
        }
    }
}
