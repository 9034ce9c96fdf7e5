/*
 * Captures the result of a finished battle from the local-server battle data. The constructor
 * copies scalar results and PvP details, copies each usage and kill tally into a new dictionary,
 * picks the starting units group and the PvP turret id, and on a win adds one valour to every
 * ally-role player unit. Because of that last step, building two instances for one won battle adds
 * valour twice. In test battles every tally is left empty. The kill properties sum these copies,
 * so later edits to the caller's dictionaries do not change them.
 */
using System.Collections.Generic;
using Evolution.GameModel;
using Evolution.GameModel.Instances;
using Evolution.GameModel.Quests;
using ServerData;
using System;
namespace Evolution.Protocols.Battle
{
    public sealed class FinishBattle : Command
    {
        internal readonly bool IsWin;
        /// <summary>
        /// Drop pairs are stored by reference as passed, unlike the tally dictionaries below.
        /// </summary>
        internal readonly Tuple<Item, int>[] Drop;
        internal readonly ModelLocation.UnitGroupData UnitsGroupOnLocation;
        internal readonly UnitsGroup UnitsGroup;
        internal readonly ModelQuest Quest;
        internal readonly BattleStats Stats;
        internal readonly BattleStats NearestStats;
        internal readonly int OpponentsCount;

        internal readonly int PVPValour;
        internal readonly int PVPOpponentValour;
        internal readonly Bonus PVPDrop;
        internal readonly string PVPOpponentName;
        internal readonly int PVPOpponentLevel;
        internal readonly string PVPCountry;
        internal readonly int PVPUid;
        internal readonly int PVPFlag;
        internal readonly string PVPOpponentCountry;
        internal readonly int PVPOpponentUid;
        internal readonly int PVPOpponentFlag;
        internal readonly bool IsTestBattle;
        internal readonly bool IsPVPBattle;

        /// <summary>
        /// Writable after construction, unlike the surrounding fields.
        /// </summary>
        internal int WavesDone;
        internal readonly bool IsAdventure;
        internal readonly int TacticalPoints;
        internal readonly bool IsTacticalPointsReduced;

        internal readonly Instance AdvInstance;

        internal readonly int[] InstMissionPoints;

        internal readonly int PsyShotUsedCount;
        internal readonly int RejectedGrenadeCount;
        /// <summary>
        /// Every tally dictionary is a fresh copy that is never null after construction, and it is
        /// empty when the input was null or the battle is a test.
        /// </summary>
        internal readonly Dictionary<Item, int> AbilitiesCountUsedByPlayer;
        internal readonly Dictionary<Item, int> BulletsCountUsedByPlayer;
        internal readonly Dictionary<Unit, int> KilledEnemies;
        internal readonly Dictionary<Unit, int> KilledEnemiesBySniperShot;
        internal readonly Dictionary<Unit, int> KilledEnemiesByPsyShot;
        internal readonly Dictionary<Item, int> WeaponsKilled;

        /// <summary>
        /// Stays 0 unless a PvP opponent is flagged as a turret.
        /// </summary>
        internal readonly int TurretId;

        internal readonly bool SpendAmmoAndAbilities;

        internal readonly Evolution.Battle.LocalServer.BattleData BattleData;

        /// <summary>
        /// Starts empty and may be appended to after construction.
        /// </summary>
        internal string Log = string.Empty;

        /// <summary>
        /// battleData is dereferenced from the first statements on, so it must not be null.
        /// </summary>
        internal FinishBattle(Evolution.Battle.LocalServer.BattleData battleData, Tuple<Item, int>[] drop, bool isWin, BattleStats stats, BattleStats nearestStats, int rejectedGrenadeCount, int psyShotUsedCount, bool isPvP, bool spendAmmoAndAbilities, Dictionary<Item, int> bulletsCountUsedByPlayer, Dictionary<Item, int> abilitiesCountUsedByPlayer, Dictionary<Unit, int> killedEnemies, Dictionary<Unit, int> killedEnemiesBySniperShot, Dictionary<Unit, int> killedEnemiesByPsyShot, Dictionary<Item, int> weaponsKilled, bool isTestBattle)
        {
            IsTestBattle = isTestBattle;

            BattleData = battleData;

            // Adventure mode is taken from the tactics-points flag of the battle data.
            IsAdventure = battleData.CalculateTacticsPoint;
            TacticalPoints = battleData.TacticsPoints;
            IsTacticalPointsReduced = battleData.IsTacticsPointsReduced;

            AdvInstance = battleData.AdvInstance;

            InstMissionPoints = battleData.InstMissionPoints;

            PsyShotUsedCount = psyShotUsedCount;
            SpendAmmoAndAbilities = spendAmmoAndAbilities;

            WavesDone = battleData == null ? 0 : battleData.CurrentWave;
            IsWin = isWin;
            Drop = drop;
            IsPVPBattle = isPvP;
            RejectedGrenadeCount = rejectedGrenadeCount;
            // Each tally is copied only for a non-test battle with a non-null input; otherwise it
            // becomes empty. Example: a test battle with three recorded kills still gives NumKills
            // 0.
            if (abilitiesCountUsedByPlayer != null && !IsTestBattle) AbilitiesCountUsedByPlayer = new Dictionary<Item, int>(abilitiesCountUsedByPlayer);
            else AbilitiesCountUsedByPlayer = new Dictionary<Item, int>();
            if (bulletsCountUsedByPlayer != null && !IsTestBattle) BulletsCountUsedByPlayer = new Dictionary<Item, int>(bulletsCountUsedByPlayer);
            else BulletsCountUsedByPlayer = new Dictionary<Item, int>();
            if (killedEnemies != null && !IsTestBattle) KilledEnemies = new Dictionary<Unit, int>(killedEnemies);
            else KilledEnemies = new Dictionary<Unit, int>();
            if (killedEnemiesBySniperShot != null && !IsTestBattle) KilledEnemiesBySniperShot = new Dictionary<Unit, int>(killedEnemiesBySniperShot);
            else KilledEnemiesBySniperShot = new Dictionary<Unit, int>();
            if (killedEnemiesByPsyShot != null && !IsTestBattle) KilledEnemiesByPsyShot = new Dictionary<Unit, int>(killedEnemiesByPsyShot);
            else KilledEnemiesByPsyShot = new Dictionary<Unit, int>();
            if (weaponsKilled != null && !IsTestBattle) WeaponsKilled = new Dictionary<Item, int>(weaponsKilled);
            else WeaponsKilled = new Dictionary<Item, int>();
            PVPValour = battleData.PvPValour;
            PVPOpponentValour = battleData.PvPOpponentValour;
            PVPDrop = battleData.PvPDrop;
            PVPOpponentName = battleData.PVPOpponentName;
            PVPOpponentLevel = battleData.PVPOpponentLevel;
            PVPCountry = battleData.PVPCountry;
            PVPUid = battleData.PVPUid;
            PVPFlag = battleData.PVPFlag;
            PVPOpponentCountry = battleData.PVPOpponentCountry;
            PVPOpponentUid = battleData.PVPOpponentUid;
            PVPOpponentFlag = battleData.PVPOpponentFlag;
            UnitsGroupOnLocation = battleData.StartBattleUnitGroupData;
            // Uses the explicit start group first, then the group id taken from the location group
            // data, and null if neither exists.
            if (battleData.StartBattleUnitsGroup != null) UnitsGroup = battleData.StartBattleUnitsGroup;
            else if (battleData.StartBattleUnitGroupData != null) UnitsGroup = battleData.StartBattleUnitGroupData.UnitsGroup.GroupId;
            else UnitsGroup = null;
            Quest = battleData.Quest;
            // Counts all opponents, including any turret.
            OpponentsCount = battleData.Opponents.Count;

            // Only PvP battles look for a turret; the first opponent flagged as a PvP turret sets
            // TurretId and the loop stops there.
            if (battleData.IsPvP)
            {
                foreach (BattleUnitInfo enemy in battleData.Opponents)
                {
                    if (enemy.Unit.IsTurretInPVP)
                    {
                        TurretId = enemy.Unit.Id;
                        break;
                    }
                }
            }

            Stats = stats;
            NearestStats = nearestStats;
            if (isWin)
            {
                // Skipped for test battles and when the forced PvP bonus forbids allies, either
                // alone or together with grenades; any other bonus type, or no bonus at all, still
                // grants valour.
                if (!IsTestBattle && (battleData.ForceOutPVPBonus == null || (battleData.ForceOutPVPBonus.BonusType != ForceOutPVPBonus.BonusTypeE.DontUseAlly && battleData.ForceOutPVPBonus.BonusType != ForceOutPVPBonus.BonusTypeE.DontUseGrenadesAndAlly)))
                {
                    foreach (Evolution.Battle.LocalServer.UnitBattleData unit in battleData.PlayerUnits)
                    {
                        ModelUnit mUnit = unit.Model;
                        // Only ally-role units gain valour, one point each; two allies and one
                        // other unit give two AddValour(1) calls.
                        if (mUnit.Role == ModelUnit.RoleE.Ally)
                            mUnit.AddValour(1);
                    }
                }
            }
        }

        /// <summary>
        /// Plain negation of IsWin, so every result is either a win or a defeat.
        /// </summary>
        internal bool IsDefeat
        {
            get { return !IsWin; }
        }

        /// <summary>
        /// Sums the counts over all unit types; for example, {A: 2, B: 3} gives 5. The copied
        /// dictionary is never null, so no check is needed here.
        /// </summary>
        internal int NumKills
        {
            get
            {
                int num = 0;
                foreach (KeyValuePair<Unit, int> kill in KilledEnemies)
                {
                    num += kill.Value;
                }
                return num;
            }
        }

        /// <summary>
        /// Sums psy-shot kills the same way and returns 0 if the dictionary is null or empty.
        /// </summary>
        internal int NumKillsPsyShot
        {
            get
            {
                int num = 0;
                if (KilledEnemiesByPsyShot != null)
                {
                    foreach (KeyValuePair<Unit, int> kill in KilledEnemiesByPsyShot)
                    {
                        num += kill.Value;
                    }
                }
                return num;
            }
        }

        /// <summary>
        /// Sniper-shot kills, summed the same way as the psy-shot total.
        /// </summary>
        internal int NumKillsSniperShot
        {
            get
            {
                int num = 0;
                if (KilledEnemiesBySniperShot != null)
                {
                    foreach (KeyValuePair<Unit, int> kill in KilledEnemiesBySniperShot)
                    {
                        num += kill.Value;
                    }
                }
                return num;
            }
        }
    }
}
