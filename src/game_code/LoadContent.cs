/*
 * Works out how many render-cache instances each unit key needs before a battle. CalculateCaches
 * rebuilds TuplesCount as the largest opponent count for each key over every pair of consecutive
 * listed waves, adds one per player unit, then raises every summoned type's key to at least two
 * and records one sample unit per summoned or special key. TuplesCount is cleared on each call,
 * but SummonedKeyUnit is only ever added to.
 */
using System.Collections.Generic;
using Evolution.GameModel;
using ServerData;
namespace Evolution.Protocols.Battle
{
    internal sealed class LoadContent : Command
    {
        internal readonly BattleUnitInfo[] Players;
        internal readonly BattleUnitInfo[] Opponents;
        /// <summary>
        /// Keyed by render cache key; it stays empty until CalculateCaches runs.
        /// </summary>
        internal readonly Dictionary<string, int> TuplesCount = new Dictionary<string, int>();
        /// <summary>
        /// The first unit recorded for a key is kept, and later ones are ignored.
        /// </summary>
        internal readonly Dictionary<string, ModelUnit> SummonedKeyUnit = new Dictionary<string, ModelUnit>();
        internal readonly WaveRestrictions[] WaveRestrictions;

        internal LoadContent(BattleUnitInfo[] players, BattleUnitInfo[] opponents, WaveRestrictions[] waveRestrictions)
        {
            Players = players;
            Opponents = opponents;
            WaveRestrictions = waveRestrictions;
        }

        /// <summary>
        /// Adds one per opponent of the given wave into r and returns r itself, so a second wave
        /// can be stacked onto the same dictionary.
        /// </summary>
        private Dictionary<string, int> CreateWaveTuplesDict(int wave, Dictionary<string, int> r)
        {
            foreach (BattleUnitInfo enemy in Opponents)
            {
                if (enemy.Unit.Wave == wave)
                {
                    string key = enemy.Unit.RenderCacheKey;
                    Utils.IncValue(r, key);
                }
            }
            return r;
        }

        /// <summary>
        /// Example: waves [1, 2, 3] with 2, 3 and 1 opponents of key K give window counts 5, 4 and
        /// 1, so K gets 5, plus 1 for each player unit with key K.
        /// </summary>
        internal void CalculateCaches(int[] waves)
        {
            Dictionary<string, int> result = TuplesCount;
            result.Clear();
            for (int i = 0; i < waves.Length; i++)
            {
                Dictionary<string, int> wave1Dict = CreateWaveTuplesDict(waves[i], new Dictionary<string, int>());
                if (i + 1 < waves.Length)
                    CreateWaveTuplesDict(waves[i + 1], wave1Dict);
                // Keeps the largest window count rather than summing the windows; the last wave
                // has no successor and is counted alone.
                foreach (KeyValuePair<string, int> pair in wave1Dict)
                {
                    if (!result.ContainsKey(pair.Key))
                        result.Add(pair.Key, pair.Value);
                    else if (result[pair.Key] < pair.Value)
                        result[pair.Key] = pair.Value;
                }
            }
            foreach (BattleUnitInfo enemy in Players)
            {
                string key = enemy.Unit.RenderCacheKey;
                Utils.IncValue(result, key);
            }
            AddSummonedToCaches();
        }

        /// <summary>
        /// Scans all opponents regardless of wave; summon types are deduplicated by unit id across
        /// all of them.
        /// </summary>
        private void AddSummonedToCaches()
        {
            Dictionary<int, string> summonKeys = new Dictionary<int, string>();

            foreach (BattleUnitInfo enemy in Opponents)
            {
                // These units get a sample entry but no count change here.
                if ((enemy.Unit.IsPvPOpponentPlayer && enemy.Unit._unitBattleData.IsImmortalPlayer) || enemy.Unit._unitBattleData.IsKillOnlyByPsyShot)
                {
                    string key = enemy.Unit.RenderCacheKey;
                    if (!SummonedKeyUnit.ContainsKey(key)) SummonedKeyUnit.Add(key, enemy.Unit);
                }

                int cnt = enemy.Unit.SummonedTypesCount;
                for (int i = 0; i < cnt; i++)
                {
                    Unit s = enemy.Unit.GetSummoned(i);
                    if (summonKeys.ContainsKey(s.Id)) continue;
                    // Builds right-side parameters for the summon at its level only to obtain its
                    // render key and a sample unit.
                    BattleUnitInfo si = ModelGame.I.GenerateParams(ArenaSideE.Right, new UnitInGroup(ModelGame.I.ServerData, s.Id, s.Level, 1, UnitInGroup.TypeE.Ordinary, false, 1, false), -1);
                    Evolution.Battle.LocalServer.UnitBattleData bd = new Evolution.Battle.LocalServer.UnitBattleData(null, si, MoveToDistance.DistanceE.Far);
                    string key = si.Unit.RenderCacheKey;
                    summonKeys.Add(s.Id, key);
                    if (!SummonedKeyUnit.ContainsKey(key)) SummonedKeyUnit.Add(key, si.Unit);
                }
            }
            foreach (string key in summonKeys.Values)
            {
                int cnt;
                // Raises the count to 2 without lowering it: 4 stays 4, 1 becomes 2, and a missing
                // key is added as 2.
                if (TuplesCount.TryGetValue(key, out cnt))
                {
                    if (cnt < 2) TuplesCount[key] = 2;
                }
                else TuplesCount.Add(key, 2);
            }
        }

        public override string ToString()
        {
            // The arrays appear as their type names, not their contents.
            return base.ToString() + string.Format("Players={0} Opponents={1}", Players, Opponents);
        }
    }
}
