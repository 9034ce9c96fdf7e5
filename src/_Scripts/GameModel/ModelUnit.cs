/*
 * Models one combatant or squad member: the human player, an allied recruit, or an enemy bot. It
 * holds the unit's observable health, level, experience and valour, its rank and weapons, and the
 * combat stats derived from them. A unit is built from saved JSON, from a Player record (player,
 * ally or PvP enemy), or from a UnitInGroup entry (bot), and each path ends in CommonInit.
 * CommonInit recomputes base health, then max health, damage, armor and immunities, and resets
 * ammo. Role is derived from _unit, Side and the record, and most getters branch on it; the
 * player's worn weapons and armor are read from the global warehouse bag rather than from its
 * record. Changes go out through the observable behaviours and CommandsStreams.Main, and the item
 * and dialog subscriptions made by InitSubscriptions stay live until Dispose or Destroy.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Common;
using Assets.Plugins.GameModel;
using Assets.Plugins.Evolution.Logging;
using ServerData;
using Evolution.Battle.LocalServer;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Game;
using Yarx;
using System;
using UnityEngine;
using Yarx.Subjects;
using Item = ServerData.Item;
using UniqueItem = Assets.Plugins.GameModel.ModelWarehouse.UniqueItem;

namespace Evolution.GameModel
{
    /// <summary>
    /// Save and the JSON constructor form the ISaveable pair and share the nine keys below. Dispose
    /// only releases the event subscriptions made by InitSubscriptions.
    /// </summary>
    public class ModelUnit : System.IDisposable, ISaveable
    {
        /// <summary>
        /// Save writes these keys and the JSON constructor reads them back, so renaming one stops
        /// older saves from loading that field.
        /// </summary>
        const string _jsonFieldNameId = "id";
        const string _jsonFieldNameHealth = "health";
        const string _jsonFieldNameLevel = "level";
        const string _jsonFieldNameValour = "valour";
        const string _jsonFieldNameExp = "exp";
        const string _jsonFieldNameRank = "rank";
        const string _jsonFieldNameSquadStatus = "squadStatus";
        const string _jsonFieldNameUserName = "userName";
        const string _jsonFieldNamePostToFacebook = "postToFacebook";

        /// <summary>
        /// A value of 0 selects the main weapon, and any other value selects the heavy weapon. The
        /// index is read only by CurrentWeapon and CurrentWeaponParams, not by the in-battle slot
        /// logic.
        /// </summary>
        int _currentWeaponIndex;
        /// <summary>
        /// Reset to Pistol by RestartGame and ResetCurrentInBattleWeapon. Changed by
        /// SwitchWeaponHands and SwitchToMeleeWeaponInBattle, and read by every CurrentInBattle
        /// getter.
        /// </summary>
        CurrentWeaponSlotE _currentInBattleWeaponSlot;
        /// <summary>
        /// For the player this is bound lazily from the worn pistol in the warehouse. For other
        /// units it is set once in RestartGame or Reset.
        /// </summary>
        Item _mainPistol = null;
        Item _secondPistol = null;
        Item _heavyWeapon = null;
        /// <summary>
        /// Lazily built parameter caches. UpdateWeapon and OnItemPutOn null the pistol and heavy
        /// caches so that the next read builds them for the newly worn item.
        /// </summary>
        WeaponParams _meleeWeaponParams = null;
        WeaponParams _mainPistolParams = null;
        WeaponParams _secondPistolParams = null;
        WeaponParams _heavyWeaponParams = null;
        public int ServerUid;
        /// <summary>
        /// When true, RecalculateMaxHealth returns at once and MaxHealth keeps whatever value it
        /// last had.
        /// </summary>
        bool _dontRecalculateMaxHealth = false;
        Protocols.Battle.ChangePose.PoseE _pose;
        internal PlayerRank _rank;
        public string Country = string.Empty;
        /// <summary>
        /// Returned by FlagId only for bots; the player and allies show the game's active flag
        /// instead.
        /// </summary>
        public int _flagId = -1;
        public int CurrentTargetInBattleId = -1;
        internal bool IsShowRankInBattle = true;

        
        /// <summary>
        /// The role is never stored. The Role property derives it from _unit, Side and the record's
        /// IsPlayer flag on every read.
        /// </summary>
        public enum RoleE
        {
            Player = 1,
            Bot = 2,
            Ally = 3
        }
        
        internal ServerData.Storage Storage;
        /// <summary>
        /// Taken from the static counter in each constructor and again on load and in LoadGameAlly,
        /// so it is unique among units made during this run.
        /// </summary>
        internal int InBattleId;
        /// <summary>
        /// Exposed read-only. Writes cast to UnityBehavior and call OnNext so that subscribers see
        /// every change, including repeated values.
        /// </summary>
        internal readonly IUnityReadonlyBehavior<int> Health = new UnityBehavior<int>(0);
        internal readonly IUnityReadonlyBehavior<int> MaxHealth = new UnityBehavior<int>(0);
        internal readonly IUnityReadonlyBehavior<int> Valour = new UnityBehavior<int>(0);
        internal readonly IUnityReadonlyBehavior<int> Experience = new UnityBehavior<int>(0);

        /// <summary>
        /// Replaced by the saved user name, the record title, or an empty string for group bots.
        /// </summary>
        internal string Name = "Somebody";
        private SquadMemberStatus _squadStatus = SquadMemberStatus.New;

        internal bool ShowHead;
        internal ArenaSideE Side;

        /// <summary>
        /// A copy of the player record's starting bag made by CopyBag; it is cleared on save load
        /// and on bot Reset.
        /// </summary>
        internal Dictionary<Item, int> Bag = new Dictionary<Item, int>();
        /// <summary>
        /// Written only through SetLevelImpl. Load, restart and Reset clamp the value to at least 1
        /// before writing it.
        /// </summary>
        internal readonly IUnityReadonlyBehavior<IntEx> Level = new UnityBehavior<IntEx>(IntEx.Create(1));
        
        /// <summary>
        /// _player is set for record-based units (player, ally, PvP enemy) and _unit for group
        /// bots. Many getters choose between the two by testing _player for null.
        /// </summary>
        Player _player;
        UnitInGroup _unit;
        /// <summary>
        /// Fixed at construction and read by InGroupType, which decides captain and boss behaviour.
        /// The JSON constructor leaves it at the enum's default.
        /// </summary>
        readonly UnitInGroup.TypeE _inGroupType;
        
        
        /// <summary>
        /// Rebuilds a unit from a save. The wall-post status is read with -1 as its fallback and
        /// restored only for an ally whose saved value is positive, so a missing key keeps the
        /// DontDoThis default. LoadGameFinalize must run after LoadGamePlayer because it reads the
        /// _player that LoadGamePlayer assigns.
        /// </summary>
        public ModelUnit(Dictionary<string, object> json, List<ActionD> postLoad)
        {
            var id = JsonUtils.JsonGetInt(_jsonFieldNameId, json);
            var health = JsonUtils.JsonGetInt(_jsonFieldNameHealth, json);
            var level = JsonUtils.JsonGetInt(_jsonFieldNameLevel, json);
            var valour = JsonUtils.JsonGetInt(_jsonFieldNameValour, json);
            var exp = JsonUtils.JsonGetInt(_jsonFieldNameExp, json);
            var rankId = JsonUtils.JsonGetInt(_jsonFieldNameRank, json);
            var squadStatus = JsonUtils.JsonGetInt(_jsonFieldNameSquadStatus, json);
            // A missing name comes back as null, which LoadGamePlayer treats as "use the record
            // title".
            var userName = JsonUtils.JsonTryGet<string>(_jsonFieldNameUserName, json, null);
            var postToFacebook = JsonUtils.JsonGetInt(_jsonFieldNamePostToFacebook, json, -1);

            LoadGamePlayer(id, health, level, valour, exp, rankId, squadStatus, userName);
            LoadGameFinalize();
            // Role is read only after loading, because LoadGamePlayer sets Side to Left and
            // assigns _player, and Role depends on both.
            if (Role == RoleE.Ally)
            {
                if (postToFacebook > 0)
                {
                    _facebookPostToWall = (FacebookAspect.PostToWallStatusE)postToFacebook;
                }
            }
        }

        /// <summary>
        /// Builds the player, an ally or a PvP enemy from a server record. The readonly analytics
        /// bonuses are zeroed here because only the bot constructor fills them.
        /// </summary>
        internal ModelUnit(Player data, bool isEnemy = false, bool inPvp = false,
            UnitInGroup.TypeE unitType = UnitInGroup.TypeE.Ordinary, bool ignorePvpBonuses = false)
        {
            AddCritProbabilityPercent = SniperShotDamagePercent = BotDamageAddPercent = 0;
            // A record that is neither the player nor part of the start group is marked as waiting
            // for a wall post.
            if (!data.IsPlayer && !data.InStartGroup)
                _facebookPostToWall = FacebookAspect.PostToWallStatusE.PostToWall;
            IgnorePvPBonuses = ignorePvpBonuses;
            // Set only when the unit is both an enemy and in PvP. The flag switches health,
            // damage, outline and immunity handling to their PvP branches.
            if (isEnemy && inPvp)
                _inPvpEnemy = true;
            InBattleId = GetNextInBattleId();
            RandomWave = false;
            _inGroupType = unitType;
            // RestartGame sets Side before anything reads Role. InitSubscriptions comes last so
            // that its weapon rebinding sees the final role.
            RestartGame(data, isEnemy, inPvp);
            if (Npc != null)
            {
                _questionsData = new GUIController.QuestionsData();
                _questionsData.questions = Npc.Questions;
            }
            InitSubscriptions();
        }

        /// <summary>
        /// Writes OwnHealth rather than the current Health value. It reads _player.Id and Rank.Id,
        /// so it applies only to units built from a record and holding a rank.
        /// </summary>
        public void Save(JsonSaver save)
        {
            save.Add(_jsonFieldNameId, _player.Id);
            save.Add(_jsonFieldNameHealth, OwnHealth);
            save.Add(_jsonFieldNameLevel, Level.CurrentValue);
            save.Add(_jsonFieldNameValour, Valour.CurrentValue);
            save.Add(_jsonFieldNameExp, Experience.CurrentValue);
            save.Add(_jsonFieldNameRank, Rank.Id);
            save.Add(_jsonFieldNameSquadStatus, (int)SquadStatus);
            save.Add(_jsonFieldNameUserName, UserName);
            save.Add(_jsonFieldNamePostToFacebook, (int)_facebookPostToWall);
        }

        /// <summary>
        /// Restores a record-based unit from saved values. The two checks guard the dictionary
        /// indexers that follow; an unknown id or rank id fails there.
        /// </summary>
        void LoadGamePlayer(int id, int health, int level, int valour, int exp, int rankId, int squadStatus, string userName)
        {
            Invs.Inv(ModelGame.I.ServerData.Players.ContainsKey(id), "ModelGame.I.ServerData.Players.ContainsKey(id)", id);
            var data = ModelGame.I.ServerData.Players[id];
            Invs.Inv(data.Storage.PlayerRanks.ContainsKey(rankId), "data.Storage.PlayerRanks.ContainsKey(rankId)", rankId);
            var rank = data.Storage.PlayerRanks[rankId];

            _player = data;
            // The record's weapon is used as is, whereas RestartGame wraps it in a new Item.
            _mainPistol = data.Weapon;
            SlotRequied = 1;
            Storage = data.Storage;
            // An empty or null saved name falls back to the record's title.
            Name = !string.IsNullOrEmpty(userName) ? userName : data.Title;
            Bag.Clear();
            // A saved level of 0 or below loads as level 1.
            SetLevelImpl((int)System.Math.Max(1, level));
            // Side must be Left before Role is read, so that the unit resolves to Player or Ally
            // rather than Bot.
            Side = ArenaSideE.Left;
            OwnHealth = health;
            ((UnityBehavior<int>)Valour).OnNext(valour);
            ((UnityBehavior<int>)Experience).OnNext(exp);
            
            // _rank is still null here, so this assignment runs RecalculateOwnSkills and
            // RecalculateDamages through the setter. That recomputes OwnHealth from skills,
            // replacing the value assigned above.
            Rank = rank;
            InBattleId = GetNextInBattleId();
            // The SquadStatus setter may recompute the game-wide max health and publishes
            // UnitInSquadStatusChanged, so it runs after the rank and level are in place.
            SquadStatus = (SquadMemberStatus)squadStatus;
            
            // saveLoadMode skips a second RecalculateOwnSkills, since the Rank assignment above
            // already ran it.
            CommonInit(saveLoadMode: true);
            
            if (_player.IsPlayer)
            {
                if (userName != null)
                    UserName = userName;
                // InitSubscriptions passes any earlier set to Utils.DisposeAndSetNull, so the
                // later call in LoadGameFinalize still leaves a single active set of handlers.
                InitSubscriptions();
            }
        }
        
        /// <summary>
        /// Rebuilds an ally from its record through RestartGame, then reapplies the saved squad
        /// status and takes a fresh in-battle id.
        /// </summary>
        void LoadGameAlly(int id, int squadStatus)
        {
            var data = ModelGame.I.ServerData.Players[id];
            RestartGame(data);
            SquadStatus = (SquadMemberStatus)squadStatus;
            InBattleId = GetNextInBattleId();
        }

        /// <summary>
        /// Question data exists only for units whose record carries an Npc. Otherwise it is null,
        /// so ShowQuestions returns false.
        /// </summary>
        void LoadGameFinalize()
        {
            if (_player != null && _player.Npc != null)
            {
                _questionsData = new GUIController.QuestionsData();
                _questionsData.questions = _player.Npc.Questions;
            }
            else
                _questionsData = null;

            InitSubscriptions();
        }

        internal void SwitchToFirstWeapon()
        {
            _currentWeaponIndex = 0;
        }

        internal void SwitchToSecondWeapon()
        {
            _currentWeaponIndex = 1;
        }

        /// <summary>
        /// With index 0 and no main weapon, or with index 1, this returns the heavy weapon if there
        /// is one and otherwise the main weapon. For example, index 1 with no heavy weapon worn
        /// yields the main pistol.
        /// </summary>
        internal Item CurrentWeapon
        {
            get
            {
                if (Weapon != null && _currentWeaponIndex == 0)
                    return Weapon;
                return SecondWeapon ?? Weapon;
            }
        }


        /// <summary>
        /// Mirrors CurrentWeapon's choice but returns parameter objects, which the getters build on
        /// demand.
        /// </summary>
        internal WeaponParams CurrentWeaponParams
        {
            get
            {
                if (Weapon != null && _currentWeaponIndex == 0)
                    return WeaponParams;
                return SecondWeaponParams ?? WeaponParams;
            }
        }

        internal enum CurrentWeaponSlotE
        {
            Pistol, HeavyWeapon, Melee
        }

        internal void ResetCurrentInBattleWeapon()
        {
            _currentInBattleWeaponSlot = CurrentWeaponSlotE.Pistol;
        }

        internal CurrentWeaponSlotE CurrentInBattleWeaponSlot
        {
            get { return _currentInBattleWeaponSlot; }
        }

        /// <summary>
        /// The Pistol slot returns the secondary pistol only when battle data exists and requests
        /// it; outside battle it returns the main weapon.
        /// </summary>
        internal Item CurrentInBattleWeapon
        {
            get
            {
                switch (_currentInBattleWeaponSlot)
                {
                    case CurrentWeaponSlotE.Pistol:
                        {
                            return _unitBattleData != null && _unitBattleData.UseSecondaryPistol ? SecondaryPistol : Weapon;
                        }
                    case CurrentWeaponSlotE.HeavyWeapon:
                        {
                            return SecondWeapon;
                        }
                    case CurrentWeaponSlotE.Melee:
                        {
                            return MeleeWeapon;
                        }
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// The params of the active in-battle slot. In the Melee slot this is null when the unit
        /// has no melee weapon.
        /// </summary>
        internal WeaponParams CurrentInBattleWeaponParams
        {
            get
            {
                switch (_currentInBattleWeaponSlot)
                {
                    case CurrentWeaponSlotE.Pistol:
                        {
                            return _unitBattleData != null && _unitBattleData.UseSecondaryPistol ? SecondaryPistolParams : WeaponParams;
                        }
                    case CurrentWeaponSlotE.HeavyWeapon:
                        {
                            return SecondWeaponParams;
                        }
                    case CurrentWeaponSlotE.Melee:
                        {
                            return MeleeWeaponParams;
                        }
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Gives the "other" weapon's params. With the Pistol slot active and a main weapon present
        /// it returns the heavy params, which may be null. In any other case it returns the main
        /// pistol params.
        /// </summary>
        internal WeaponParams SecondInBattleWeaponParams
        {
            get
            {
                return _currentInBattleWeaponSlot == CurrentWeaponSlotE.Pistol && Weapon != null ?
                    SecondWeaponParams : WeaponParams;
            }
        }

        
        /// <summary>
        /// Takes the first worn pistol in the warehouse bag. When none is found, the previous
        /// _mainPistol is kept and false is returned.
        /// </summary>
        private bool RebindMainPistolWeapon()
        {
            var usedItem = ModelGame.I.Warehouse.Bag.Find(x => x.IsPuton && x.Item.Type == Item.TypeE.Weapon && x.Item.IsPistol());
            if (usedItem != null)
                _mainPistol = usedItem.Item;
            return usedItem != null;
        }
        
        /// <summary>
        /// Clears the field first, so with no worn non-pistol weapon the heavy weapon becomes null.
        /// </summary>
        private void RebindHeavyWeapon()
        {
            _heavyWeapon = null;
            var usedItem = ModelGame.I.Warehouse.Bag.Find(x => x.IsPuton && x.Item.Type == Item.TypeE.Weapon && !x.Item.IsPistol());
            if (usedItem != null)
                _heavyWeapon = usedItem.Item;
        }

        /// <summary>
        /// Matches the worn weapon entry whose Item compares equal to the argument with ==.
        /// </summary>
        internal UniqueItem GetWeaponUniqueItem(Item item)
        {
            return ModelGame.I.Warehouse.Bag.Find(x => x.IsPuton && x.Item.Type == Item.TypeE.Weapon && x.Item == item);
        }

        /// <summary>
        /// Only the player rebinds, and only while the field is null; other roles return whatever
        /// construction assigned.
        /// </summary>
        internal Item Weapon
        {
            get
            {
                if (Role == RoleE.Player && _mainPistol == null)
                    RebindMainPistolWeapon();
                return _mainPistol;
            }
        }
        
        internal Item SecondaryPistol
        {
            get { return null; }
        }

        /// <summary>
        /// Only the player has a heavy weapon. While none is worn, every read searches the
        /// warehouse bag again.
        /// </summary>
        internal Item SecondWeapon
        {
            get
            {
                if (Role != RoleE.Player)
                    return null;
                if (_heavyWeapon == null)
                    RebindHeavyWeapon();
                return _heavyWeapon;
            }
        }

        /// <summary>
        /// Group bots use their bot's melee weapon. A record-based enemy, which Role reports as
        /// Bot, gets its PvP melee weapon only while the current battle is PvP.
        /// </summary>
        internal Item MeleeWeapon
        {
            get
            {
                if (_unit != null)
                    return _unit.Bot.MeleeWeapon;
                if (_player != null && Role == RoleE.Bot && _player.MeleeWeaponInPvP != null &&
                  ModelGame.I.BattleData != null && ModelGame.I.BattleData.IsPvP)
                    return _player.MeleeWeaponInPvP;
                return null;
            }
        }

        /// <summary>
        /// Built on first read and kept until UpdateWeapon or OnItemPutOn clears it, so it is never
        /// null when returned.
        /// </summary>
        internal WeaponParams WeaponParams
        {
            get
            {
                if (_mainPistolParams == null)
                    _mainPistolParams = new WeaponParams(this, CurrentWeaponSlotE.Pistol, false);
                return _mainPistolParams;
            }
        }

        internal WeaponParams SecondaryPistolParams
        {
            get
            {
                var item = SecondaryPistol;
                if (item == null)
                    _secondPistolParams = null;
                else if (_secondPistolParams == null)
                    _secondPistolParams = new WeaponParams(this, CurrentWeaponSlotE.Pistol, true);
                return _secondPistolParams;
            }
        }

        /// <summary>
        /// The cache is dropped whenever no heavy weapon is found, so wearing one later builds
        /// fresh params bound to the heavy slot.
        /// </summary>
        internal WeaponParams SecondWeaponParams
        {
            get
            {
                var item = SecondWeapon;
                if (item == null)
                    _heavyWeaponParams = null;
                else if (_heavyWeaponParams == null)
                    _heavyWeaponParams = new WeaponParams(this, CurrentWeaponSlotE.HeavyWeapon, false);
                return _heavyWeaponParams;
            }
        }
        
        /// <summary>
        /// Works only in battle, in the Pistol slot, and when switching is allowed. The outgoing
        /// params are captured before the flag flips so that WeaponSwitched receives the weapon
        /// being put away. RecalculateDamages must follow because damage is summed from the current
        /// in-battle weapon.
        /// </summary>
        internal bool SwitchPistolsInBattle()
        {
            if (_currentInBattleWeaponSlot != CurrentWeaponSlotE.Pistol || _unitBattleData == null ||
            !_unitBattleData.IsAllowSwitchWeapon)
                return false;
            if (!_unitBattleData.UseSecondaryPistol && SecondaryPistol == null)
                return false;
            var oldParams = CurrentInBattleWeaponParams;
            _unitBattleData.UseSecondaryPistol = !_unitBattleData.UseSecondaryPistol;
            RecalculateDamages();
            _unitBattleData.WeaponSwitched(oldParams, isPrimaryWeaponActive: true);
            return true;
        }

        /// <summary>
        /// Toggles between the Pistol and HeavyWeapon slots. Without battle data the switch is
        /// allowed, since only existing battle data can forbid it. From the Melee slot neither
        /// branch applies and nothing changes.
        /// </summary>
        internal void SwitchWeaponHands()
        {
            if (_unitBattleData != null && !_unitBattleData.IsAllowSwitchWeapon)
                return;
            var oldParams = CurrentInBattleWeaponParams;
            var switched = false;
            if (_currentInBattleWeaponSlot == CurrentWeaponSlotE.Pistol && SecondWeapon != null)
            {
                _currentInBattleWeaponSlot = CurrentWeaponSlotE.HeavyWeapon;
                switched = true;
            }
            // The switched flag stops this branch from undoing a switch to the heavy slot made
            // just above.
            if (!switched && _currentInBattleWeaponSlot == CurrentWeaponSlotE.HeavyWeapon && Weapon != null)
            {
                _currentInBattleWeaponSlot = CurrentWeaponSlotE.Pistol;
                switched = true;
            }
            if (switched)
            {
                RecalculateDamages();
                if (_unitBattleData != null)
                    _unitBattleData.WeaponSwitched(oldParams, isPrimaryWeaponActive: true);
            }
        }

        /// <summary>
        /// Built once when a melee weapon exists and then kept; it is not rebuilt if MeleeWeapon
        /// later changes.
        /// </summary>
        internal WeaponParams MeleeWeaponParams
        {
            get
            {
                if (_meleeWeaponParams == null && MeleeWeapon != null)
                    _meleeWeaponParams = new WeaponParams(this, CurrentWeaponSlotE.Melee, false);
                return _meleeWeaponParams;
            }
        }
        
        /// <summary>
        /// Unlike SwitchWeaponHands, this ignores IsAllowSwitchWeapon and sends no WeaponSwitched
        /// notification. It only moves to the Melee slot and recomputes damage.
        /// </summary>
        internal bool SwitchToMeleeWeaponInBattle()
        {
            var did = MeleeWeaponParams;
            if (did == null)
                return false;
            _currentInBattleWeaponSlot = CurrentWeaponSlotE.Melee;
            RecalculateDamages();
            return true;
        }

        public bool IsMeleeAttack()
        {
            return MeleeWeapon != null && CurrentInBattleWeapon == MeleeWeapon;
        }

        /// <summary>
        /// The main params always come first. In the Pistol slot, the heavy params decide the
        /// shape: if present the array has two entries, otherwise one. Outside the Pistol slot the
        /// check sees WeaponParams, which the getter always builds, so the two-entry form is chosen
        /// and its second entry is SecondWeaponParams as it stands, null included.
        /// </summary>
        public WeaponParams[] GetWeaponsArray()
        {
            var secondaryPistol = SecondaryPistolParams;
            return SecondInBattleWeaponParams != null ?
                (secondaryPistol != null ?
                    new[] { WeaponParams, secondaryPistol, SecondWeaponParams } :
                    new[] { WeaponParams, SecondWeaponParams }) :
                (secondaryPistol != null ?
                    new[] { WeaponParams, secondaryPistol } :
                    new[] { WeaponParams });
        }



        internal Item LastUsedPistol
        {
            get { return _unitBattleData != null && _unitBattleData.UseSecondaryPistol ? SecondaryPistol : Weapon; }
        }

        /// <summary>
        /// Player-only full rebind. The caches are cleared first because RebindMainPistolWeapon
        /// would otherwise keep the old pistol when none is worn. RecalculateSkills then updates
        /// health, damage, armor and immunities for the new items.
        /// </summary>
        internal void UpdateWeapon(ModelWarehouse warehouse)
        {
            if (Role != RoleE.Player)
                return;
            _mainPistol = null;
            _heavyWeapon = null;
            _mainPistolParams = null;
            _heavyWeaponParams = null;
            RebindMainPistolWeapon();
            RebindHeavyWeapon();
            RecalculateSkills();
        }

        /// <summary>
        /// перезарядка без задержек
        /// </summary>
        public void ReloadWeapons()
        {
            // Fills each existing firearm to its MaxAmmo. The melee params are left untouched.
            var currentWeaponParams = WeaponParams;
            currentWeaponParams.ReloadAmmo(currentWeaponParams.MaxAmmo);
            currentWeaponParams = SecondaryPistolParams;
            if (currentWeaponParams != null)
                currentWeaponParams.ReloadAmmo(currentWeaponParams.MaxAmmo);
            currentWeaponParams = SecondWeaponParams;
            if (currentWeaponParams != null)
                currentWeaponParams.ReloadAmmo(currentWeaponParams.MaxAmmo);
        }

        #region Flag

        /// <summary>
        /// Флаг, отображаемый над ботом
        /// </summary>
        public int FlagId
        {
            // The player and allies share the game's active flag. Bots return _flagId, which stays
            // -1 unless assigned.
            get
            {
                if (Role == RoleE.Player || Role == RoleE.Ally)
                    return ModelGame.I.GetActiveFlagId();
                return _flagId;
            }
        }

        #endregion Flag

        #region Name

        /// <summary>
        /// The setter ignores null and unchanged values but accepts an empty string, whereas
        /// SetUserName ignores empty strings too.
        /// </summary>
        public string UserName
        {
            get { return Name; }
            set
            {
                if (Name != value && value != null)
                    Name = value;
            }
        }

        public void SetUserName(string name)
        {
            if (!string.IsNullOrEmpty(name))
                Name = name;
        }

        public void RefreshUserName()
        {
        }
        #endregion Name

        #region Health

        /// <summary>
        /// MaxHealth is OwnHealth plus the Endurance summed from worn items. In battle the player
        /// also adds the first squad ally's max health. For example, 100 own, 50 from armor and an
        /// ally at 80 gives 230. PvP enemies are skipped because RecalculateOwnSkills sets their
        /// max directly. Current Health is not changed here.
        /// </summary>
        internal void RecalculateMaxHealth(bool forBattle = false)
        {
            if (_dontRecalculateMaxHealth)
                return;
            if (_inPvpEnemy)
                return;
            var maxHealth = OwnHealth + AccumIntSkillFromPutOn("Endurance");
            if (forBattle && Role == RoleE.Player)
            {
                var firstAlly = ModelGame.I.Allies.GetFirstUnitInSquad();
                if (firstAlly != null)
                    maxHealth += firstAlly.MaxHealth.CurrentValue;
            }
            ((UnityBehavior<int>)MaxHealth).OnNext(maxHealth);
        }

        /// <summary>
        /// Sets max and current health to the same value, leaving the unit at full health.
        /// </summary>
        void SetMaxHealthAndCurrentHealth(int value)
        {
            ((UnityBehavior<int>)MaxHealth).OnNext(value);
            SetHealth(value);
        }

        /// <summary>
        /// The unit's base health from its own skills and rank, before bonuses from worn items.
        /// </summary>
        internal int OwnHealth { get; private set; }

        /// <summary>
        /// Utils.Clamp receives the current health as its lower bound and MaxHealth as its upper
        /// bound.
        /// </summary>
        internal void AddHealth(int addHealth)
        {
            SetHealth(Utils.Clamp(Health.CurrentValue + addHealth, Health.CurrentValue, MaxHealth.CurrentValue));
        }

        /// <summary>
        /// Sets health to a percentage of MaxHealth through Utils.GetPercent. The default of 100
        /// asks for the full maximum.
        /// </summary>
        internal void RestoreHealth(int percent = 100)
        {
            SetHealth(Utils.GetPercent(MaxHealth.CurrentValue, percent));
        }

        /// <summary>
        /// Publishes the value without any clamping, so callers must keep it within range
        /// themselves.
        /// </summary>
        internal void SetHealth(int value)
        {
            ((UnityBehavior<int>)Health).OnNext(value);
        }
        #endregion Health

        
        #region Pose

        internal void Sitdown()
        {
            Pose = Protocols.Battle.ChangePose.PoseE.Sit;
        }
        
        /// <summary>
        /// Each guard returns before _pose changes. The player cannot sit when battle data forbids
        /// it, and this path needs BattleData to be non-null. Any pose change by the player resets
        /// InSelectTime. A bot flagged IsDontSit refuses to sit.
        /// </summary>
        internal Protocols.Battle.ChangePose.PoseE Pose
        {
            get { return _pose; }
            set
            {
                if (_pose == value)
                    return;
                var role = Role;
                if (role == RoleE.Player && value == Protocols.Battle.ChangePose.PoseE.Sit &&
                    !ModelGame.I.BattleData.IsPlayerCanSit)
                    return;
                if (role == RoleE.Player && _unitBattleData != null)
                    _unitBattleData.InSelectTime = 0;
                if (value == Protocols.Battle.ChangePose.PoseE.Sit && role == RoleE.Bot && _unitBattleData != null &&
                    _unitBattleData.IsDontSit)
                    return;
                // IsShieldOn is read before _pose changes, so it reflects the old pose. A
                // right-side unit leaving a shielded pose resets the player's selection time if
                // the player is targeting it, and makes the ally restore its aim.
                if (Side == ArenaSideE.Right && _unitBattleData != null && IsShieldOn)
                {
                    var player = ModelGame.I.Player;
                    if (player != null && player._unitBattleData != null)
                    {
                        if (player._unitBattleData._currentTargetId == _unitBattleData.Id)
                            player._unitBattleData.InSelectTime = 0;
                        var ally = ModelGame.I.BattleData.AllyBattleData;
                        if (ally != null)
                            ally.BotForceWaitAimRestore();
                    }
                }
                _pose = value;
                if (_unitBattleData != null)
                {
                    // Messages go out only in battle. ShieldStatus is sent after the assignment,
                    // so it reports the shield for the new pose.
                    CommandsStreams.Main.OnNext(new Protocols.Battle.ChangePose(InBattleId, value));
                    CommandsStreams.Main.OnNext(new ShieldStatus(InBattleId, IsShieldOn));
                }
            }
        }
        #endregion Pose


        #region DamageRes / Immunitet
        internal bool ImmEnergy { get; private set; }
        internal bool ImmFire { get; private set; }
        internal bool ImmChemical { get; private set; }
        internal bool ImmNormal { get; private set; }
        internal bool ImmCombastion { get { return false; } } 
        

        /// <summary>
        /// Returns 100 minus the configured take-damage setting, floored at 0. Group bots, which
        /// have no record, use the Units variant. For example, a setting of 30 gives 70, and a
        /// setting of 120 gives 0.
        /// </summary>
        public int Immunitet
        {
            get
            {
                var ss = ModelGame.I.ServerData.SettingsBattle;
                return UnityEngine.Mathf.Max(0, 100 - (_player == null ? ss.ImmTakeDamageUnits : ss.ImmTakeDamage));
            }
        }
        
        /// <summary>
        /// All flags are cleared first, then set from the role's own source: worn items for the
        /// player, record skills for an ally, and bot skills for group bots. A record-based enemy
        /// is reported as Bot but has no _unit, so its flags stay false.
        /// </summary>
        private void RecalculateImmunty()
        {
            var role = Role;
            ImmEnergy = false;
            ImmFire = false;
            ImmChemical = false;
            ImmNormal = false;
            if (role == RoleE.Player)
            {
                ImmEnergy = HasSkillOnPutOn("ImmEnergy");
                ImmFire = HasSkillOnPutOn("ImmFire");
                ImmChemical = HasSkillOnPutOn("ImmChemical");
                ImmNormal = HasSkillOnPutOn("ImmNormal");
            }
            else if (role == RoleE.Ally)
            {
                ImmEnergy = Utils.IndexOf(_player.Skills, x => x.SkillCode == "ImmEnergy") >= 0;
                ImmChemical = Utils.IndexOf(_player.Skills, x => x.SkillCode == "ImmChemical") >= 0;
                ImmNormal = Utils.IndexOf(_player.Skills, x => x.SkillCode == "ImmNormal") >= 0;
                ImmFire = Utils.IndexOf(_player.Skills, x => x.SkillCode == "ImmFire") >= 0;
            }
            else if (role == RoleE.Bot && _unit != null)
            {
                ImmEnergy = Utils.IndexOf(_unit.Bot.Skills, x => x.SkillCode == "ImmEnergy") >= 0;
                ImmChemical = Utils.IndexOf(_unit.Bot.Skills, x => x.SkillCode == "ImmChemical") >= 0;
                ImmNormal = Utils.IndexOf(_unit.Bot.Skills, x => x.SkillCode == "ImmNormal") >= 0;
                ImmFire = Utils.IndexOf(_unit.Bot.Skills, x => x.SkillCode == "ImmFire") >= 0;
            }
        }

        internal int DamageNormal
        {
            get { return DamageMainNormal + DamageBonusNormal; }
        }

        internal int DamageFire
        {
            get { return DamageMainFire + DamageBonusFire; }
        }

        internal int DamageChemical
        {
            get { return DamageMainChemical + DamageBonusChemical; }
        }

        internal int DamageEnergy
        {
            get { return DamageMainEnergy + DamageBonusEnergy; }
        }

        internal int DamageCombastion
        {
            get { return DamageMainCombastion + DamageBonusCombastion; }
        }

        internal int DamageMainNormal { get; private set; }
        internal int DamageMainFire { get; private set; }
        internal int DamageMainChemical { get; private set; }
        internal int DamageMainEnergy { get; private set; }
        internal int DamageMainCombastion { get; private set; }

        /// <summary>
        /// Checks the main damage types in a fixed order (normal, fire, energy, chemical,
        /// combustion) and returns the skill code of the first positive one. That code is the key
        /// GetDamage uses to look up the display symbol. When all are zero it returns ("Damage",
        /// 0).
        /// </summary>
        internal Tuple<string, int> FirstNonZeroMainDamage()
        {
            if (DamageMainNormal > 0)
                return Tuple.Create("Damage", DamageMainNormal);
            if (DamageMainFire > 0)
                return Tuple.Create("DamTypeFire", DamageMainFire);
            if (DamageMainEnergy > 0)
                return Tuple.Create("DamTypeSpecial", DamageMainEnergy);
            if (DamageMainChemical > 0)
                return Tuple.Create("DamTypeChemical", DamageMainChemical);
            if (DamageMainCombastion > 0)
                return Tuple.Create("DamageTypeCombastion", DamageMainCombastion);
            return Tuple.Create("Damage", 0);
        }

        // All the unit's damage, main and bonus, of every type.
        internal int GetDamageInt()
        {
            // Each term already adds main and bonus parts, so each type is counted once.
            return DamageNormal + DamageFire + DamageChemical + DamageEnergy + DamageCombastion;
        }

        // The damage as the unit's cards write it: the symbol of its main damage type, then the damage.
        internal string GetDamage()
        {
            // The code is looked up in SkillsArtikuls. With no match the symbol is empty and only
            // the number is shown.
            var code = FirstNonZeroMainDamage().Item1;
            var artikul = Utils.FirstOrDefaultValue(ModelGame.I.ServerData.SkillsArtikuls, x => x.Code == code);
            return Utils.F("[FFFFFF]{0}[-]{1}", artikul == null ? string.Empty : artikul.GetSymbol(), GetDamageInt());
        }

        internal int DamageBonusNormal { get; private set; }
        internal int DamageBonusFire { get; private set; }
        internal int DamageBonusChemical { get; private set; }
        internal int DamageBonusEnergy { get; private set; }
        internal int DamageBonusCombastion { get; private set; }

        /// <summary>
        /// Ally-only preview. It takes the first non-zero own damage in the order normal, fire,
        /// chemical, combustion, special, which differs from FirstNonZeroMainDamage's order. It
        /// then applies the next rank's GrowDamagePercent. It returns 0 at the top rank, with no
        /// damage, or when the percent is zero.
        /// </summary>
        internal int GetDamageBonusForNextRank()
        {
            if (Role == RoleE.Ally && Rank != null)
            {
                var nextRank = Rank.GetNextRank();
                if (nextRank != null)
                {
                    var ownDamage = AccumIntSkillFromPutOn("Damage");
                    if (ownDamage == 0)
                        ownDamage = AccumIntSkillFromPutOn("DamTypeFire");
                    if (ownDamage == 0)
                        ownDamage = AccumIntSkillFromPutOn("DamTypeChemical");
                    if (ownDamage == 0)
                        ownDamage = AccumIntSkillFromPutOn("DamageTypeCombastion");
                    if (ownDamage == 0)
                        ownDamage = AccumIntSkillFromPutOn("DamTypeSpecial");
                    if (ownDamage > 0 && nextRank.GrowDamagePercent > 0)
                        return Utils.GetPercent(ownDamage, nextRank.GrowDamagePercent);
                }
            }
            return 0;
        }

        /// <summary>
        /// Same calculation as the next-rank preview, but using the current rank's
        /// GrowDamagePercent.
        /// </summary>
        internal int GetDamageBonusForCurrentRank()
        {
            if (Role == RoleE.Ally && Rank != null)
            {
                var rank = Rank;
                if (rank != null)
                {
                    var ownDamage = AccumIntSkillFromPutOn("Damage");
                    if (ownDamage == 0)
                        ownDamage = AccumIntSkillFromPutOn("DamTypeFire");
                    if (ownDamage == 0)
                        ownDamage = AccumIntSkillFromPutOn("DamTypeChemical");
                    if (ownDamage == 0)
                        ownDamage = AccumIntSkillFromPutOn("DamageTypeCombastion");
                    if (ownDamage == 0)
                        ownDamage = AccumIntSkillFromPutOn("DamTypeSpecial");
                    if (ownDamage > 0 && rank.GrowDamagePercent > 0)
                        return Utils.GetPercent(ownDamage, rank.GrowDamagePercent);
                }
            }
            return 0;
        }

        /// <summary>
        /// Main damage comes from weapon skills chosen by AccumIntSkillFromPutOn, and bonus damage
        /// from the Bonus skill codes. Combustion has no bonus skill here. A PvP captain adds its
        /// record's weapon upgrades. Allies and ordinary PvP enemies then grow each main type by
        /// the rank percent. Every field is overwritten, so repeated calls do not accumulate.
        /// </summary>
        internal void RecalculateDamages()
        {
            DamageMainNormal = AccumIntSkillFromPutOn("Damage");
            DamageMainFire = AccumIntSkillFromPutOn("DamTypeFire");
            DamageMainChemical = AccumIntSkillFromPutOn("DamTypeChemical");
            DamageMainCombastion = AccumIntSkillFromPutOn("DamageTypeCombastion");
            DamageMainEnergy = AccumIntSkillFromPutOn("DamTypeSpecial");

            DamageBonusNormal = AccumIntSkillFromPutOn("DamageBonus");
            DamageBonusFire = AccumIntSkillFromPutOn("DamTypeFireBonus");
            DamageBonusChemical = AccumIntSkillFromPutOn("DamTypeChemicalBonus");
            DamageBonusEnergy = AccumIntSkillFromPutOn("DamTypeSpecialBonus");
            if (InGroupType == UnitInGroup.TypeE.Capitan && _player != null && _player.WeaponPvPSkillsUpgrades != null)
            {
                var pvpUpgrades = _player.WeaponPvPSkillsUpgrades;
                DamageMainNormal += pvpUpgrades.GetSkillInt("Damage");
                DamageMainFire += pvpUpgrades.GetSkillInt("DamTypeFire");
                DamageMainChemical += pvpUpgrades.GetSkillInt("DamTypeChemical");
                DamageMainCombastion += pvpUpgrades.GetSkillInt("DamageTypeCombastion");
                DamageMainEnergy += pvpUpgrades.GetSkillInt("DamTypeSpecial");
            }

            // For allies, Rank is dereferenced without a null check, so a rank must be assigned
            // before this runs. The Rank setter guarantees that when it calls this method.
            if (Role == RoleE.Ally || (_inPvpEnemy && InGroupType == UnitInGroup.TypeE.Ordinary && Rank != null))
            {
                var growPercent = Rank.GrowDamagePercent;
                if (growPercent > 0)
                {
                    DamageMainNormal += Utils.GetPercent(DamageMainNormal, growPercent);
                    DamageMainFire += Utils.GetPercent(DamageMainFire, growPercent);
                    DamageMainChemical += Utils.GetPercent(DamageMainChemical, growPercent);
                    DamageMainEnergy += Utils.GetPercent(DamageMainEnergy, growPercent);
                    DamageMainCombastion += Utils.GetPercent(DamageMainCombastion, growPercent);
                }
            }
        }
        #endregion DamageRes / Immunitet


        #region Rank / Valour
        /// <summary>
        /// Assigning the same instance does nothing. Any other value recomputes own skills and
        /// damage, which for an ally also resets current health to its new OwnHealth.
        /// </summary>
        internal PlayerRank Rank
        {
            get { return _rank; }
            set
            {
                if (_rank == value)
                    return;
                _rank = value;
                RecalculateOwnSkills();
                RecalculateDamages();
            }
        }

        /// <summary>
        /// Yields lazily. Each resource amount is scaled by the record's RankPricePercentsK and
        /// rounded to the nearest integer. This reads _player directly, so it needs a record-based
        /// unit.
        /// </summary>
        internal IEnumerable<Tuple<Item, int>> GetUpgradeRankPrice(PlayerRank newRank)
        {
            var price = newRank.UpgradePrice;
            foreach (var c in price)
            {
                var priceVal = (float)c.Item2;
                priceVal = Utils.GetPercent(priceVal, _player.RankPricePercentsK);
                yield return Tuple.Create(c.Item1, UnityEngine.Mathf.RoundToInt(priceVal));
            }
        }

        /// <summary>
        /// The rank's TrainTime, scaled by the same factor as the price, is used as minutes.
        /// </summary>
        internal System.TimeSpan GetUpgradeRankTime(PlayerRank newRank)
        {
            var trainTimeMin = Utils.GetPercent(newRank.TrainTime, _player.RankPricePercentsK);
            return new System.TimeSpan(0, trainTimeMin, 0);
        }

        /// <summary>
        /// When resources are required and the warehouse transaction cannot be done, the method
        /// returns with nothing changed. Valour is zeroed before the rank changes so that the new
        /// rank starts with an empty bar. The message carries the unscaled UpgradePrice.
        /// </summary>
        internal void UpgradeRank(PlayerRank newRank, object extData = null, bool takeResources = true)
        {
            if (Rank == newRank)
                return;
            if (takeResources)
            {
                var transaction = ModelGame.I.Warehouse.QueryTakeResources(GetUpgradeRankPrice(newRank), string.Empty,
                    null);
                if (!transaction.IsCanBeDone)
                    return;
                transaction.Take();
            }
            ((UnityBehavior<int>)Valour).OnNext(0);
            Rank = newRank;
            CommandsStreams.Main.OnNext(new UnitRankBuyed(this, newRank.UpgradePrice.ToArray(), extData));
        }

        /// <summary>
        /// Fraction of the valour needed for the next rank, with valour clamped to [0, need]. For
        /// example, 30 of 120 gives 0.25. At the top rank, or when the rank is not found, it
        /// returns 1.
        /// </summary>
        public float ValourDoneToNextRank01
        {
            get
            {
                var nextRank = GetNextRank();
                if (nextRank == null)
                    return 1f;
                var valourValue = Valour.CurrentValue;
                valourValue = Utils.Clamp(valourValue, 0, nextRank.Valour);
                return (float)((double)valourValue / (double)nextRank.Valour);
            }
        }

        /// <summary>
        /// The same ratio as a whole percentage clamped to 0–100. For example, 30 of 120 gives 25.
        /// </summary>
        public int ValourDoneToNextRankAsInt
        {
            get
            {
                var nextRank = GetNextRank();
                if (nextRank == null)
                    return 100;
                return Utils.Clamp((int)((double)Valour.CurrentValue / (double)nextRank.Valour * 100), 0, 100);
            }
        }
        
        /// <summary>
        /// Sorts a copy of the server rank list by Order and returns the lowest, or null when there
        /// are no ranks.
        /// </summary>
        public PlayerRank GetFirstRank()
        {
            var ranks = new List<PlayerRank>(ModelGame.I.ServerData.PlayerRanks.Values);
            ranks.Sort((x, y) => x.Order.CompareTo(y.Order));
            return ranks.Count > 0 ? ranks[0] : null;
        }

        /// <summary>
        /// Finds the current rank in the sorted list by reference. It returns null when the rank is
        /// missing or already the last one.
        /// </summary>
        public PlayerRank GetNextRank()
        {
            var ranks = new List<PlayerRank>(ModelGame.I.ServerData.PlayerRanks.Values);
            ranks.Sort((x, y) => x.Order.CompareTo(y.Order));
            var ind = ranks.IndexOf(Rank);
            return ind == -1 || ind + 1 >= ranks.Count ? null : ranks[ind + 1];
        }
        
        /// <summary>
        /// Valour is capped at the next rank's requirement and never promotes the unit; promotion
        /// happens only through UpgradeRank. For example, valour 90 plus 50 with 120 needed stores
        /// 120. At the last rank, or an unknown rank, nothing changes.
        /// </summary>
        private void AddValourImpl(int addValuor)
        {
            var currentRank = Rank;
            var ranks = new List<PlayerRank>(ModelGame.I.ServerData.PlayerRanks.Values);
            ranks.Sort((x, y) => x.Order.CompareTo(y.Order));
            var ind = ranks.IndexOf(currentRank);
            if (ind < 0)
                return;
            if (ind == ranks.Count - 1)
                return; // Last rank
            var newRank = ranks[ind + 1];
            var currentValour = Valour.CurrentValue;
            ((UnityBehavior<int>)Valour).OnNext(System.Math.Min(currentValour + addValuor, newRank.Valour));
        }
        
        /// <summary>
        /// decValuor arrives negative. While the loss is larger than the stored valour, that valour
        /// is subtracted from the loss and the rank steps down one, stopping at the lowest rank.
        /// Valour itself is re-read unchanged on each pass. For example, valour 30 and -50: 50
        /// exceeds 30, so the loss becomes -20 and the rank drops one. The next pass then stores
        /// 10.
        /// </summary>
        private void DecValourImpl(int decValuor)
        {
            var firstRank = Rank;
            var currentRank = firstRank;
            List<PlayerRank> ranks = null;
            for (;;)
            {
                var currentValour = Valour.CurrentValue;
                if (-decValuor <= currentValour)
                {
                    ((UnityBehavior<int>)Valour).OnNext(UnityEngine.Mathf.Max(0, currentValour + decValuor));
                    break;
                }
                decValuor += currentValour;
                if (ranks == null)
                {
                    ranks = new List<PlayerRank>(ModelGame.I.ServerData.PlayerRanks.Values);
                    ranks.Sort((x, y) => x.Order.CompareTo(y.Order));
                }
                var ind = ranks.IndexOf(currentRank);
                if (ind == 0)
                    break;
                currentRank = ranks[ind - 1];
            }
            // Only an actual demotion assigns the rank and publishes PlayerRankChanged with the
            // new and old ranks.
            if (currentRank != firstRank)
            {
                Rank = currentRank;
                CommandsStreams.Main.OnNext(new PlayerRankChanged(this, currentRank, firstRank));
            }
        }

        /// <summary>
        /// Positive amounts go to the capped add, negative amounts to the demoting decrement, and
        /// zero does nothing.
        /// </summary>
        public void AddValour(int addValuor)
        {
            if (addValuor > 0)
                AddValourImpl(addValuor);
            else if (addValuor < 0)
                DecValourImpl(addValuor);
        }
        
        /// <summary>
        /// Writes valour directly without any rank cap or demotion, then submits it as the unit's
        /// score through UnityApi.
        /// </summary>
        public void SetValour(int valour)
        {
            ((UnityBehavior<int>)Valour).OnNext(valour);
            UnityApi.SubmitScore(valour);
        }
        #endregion Rank


        #region BonusSkill
        /// <summary>
        /// Adds the weapon's skill to the base value. For the player and allies, a positive value
        /// of the same skill on the record is added as well. For example, base luck 5, a weapon
        /// with Luck 3 and a record skill of 2 give 10.
        /// </summary>
        int SkillPercent(int initial, string skillName)
        {
            var result = initial;
            if (Role == RoleE.Bot)
                result += AccumIntSkillFromPutOn(skillName, true);
            else if (Role == RoleE.Player || Role == RoleE.Ally)
            {
                result += AccumIntSkillFromPutOn(skillName, true);
                if (_player != null)
                {
                    var playerSkill = Utils.Find(_player.Skills, x => x.SkillCode == skillName);
                    if (playerSkill != null)
                    {
                        int? v = playerSkill.GetValueIntNT();
                        if (v != null && v.Value > 0)
                            result += v.Value;
                    }
                }
            }

            return result;
        }

        internal int WeaponsSkillLevelPercent
        {
            get { return SkillPercent(ModelGame.I.ServerData.SettingsBattle.BaseWeaponsSkillLevel, "Skill"); }
        }

        internal int LuckPercent
        {
            get { return SkillPercent(ModelGame.I.ServerData.SettingsBattle.BaseLuck, "Luck"); }
        }
        #endregion BonusSkill


        #region Bonus
        /// <summary>
        /// The second entry of the record's skill list, or null for group bots or records with
        /// fewer than two skills.
        /// </summary>
        internal Skill Bonus
        {
            get { return _player != null && _player.Skills.Length > 1 ? _player.Skills[1] : null; }
        }

        internal string SoundOfDeath
        {
            get { return _unit == null ? null : _unit.Bot.SoundDeath; }
        }

        /// <summary>
        /// Units without a sound profile stay silent. The event is raised at the world origin with
        /// the caller's data.
        /// </summary>
        public void PlayVoice(SoundProfileEntry.EventE type, object data)
        {
            if (SoundProfile == null)
                return;
            var veao = new VoiceEvent();
            veao.Pos = Vector3.zero;
            veao.Type = type;
            veao.ProfileId = SoundProfile.Id;
            veao.Data = data;
            VoiceController.I.ProcessEvent(veao);
        }

        internal int BonusExp
        {
            get { return GetBonus("Exp"); }
        }

        internal int BonusMaxAmmo
        {
            get { return GetBonus("BonusBullets"); }
        }

        internal int BonusCrit
        {
            get { return GetBonus("Skill"); }
        }
        internal int BonusLuck
        {
            get { return GetBonus("Luck"); }
        }

        /// <summary>
        /// Only the player benefits. The method sums the named skill over active buffs whose timers
        /// are still running. BonusBullets is a percentage of the current in-battle weapon's
        /// MaxTotalAmmo, so a 25 buff on 60 total ammo adds 15. Other skills add their raw values.
        /// </summary>
        int GetBonus(string skillType)
        {
            var result = 0;
            if (Role == RoleE.Player)
            {
                foreach (var item in ModelGame.I.Baffs.ActiveList)
                {
                    if (item.Timer != null && !item.Timer.Done)
                    {
                        var skill = item.Item.GetSkillNT<SkillInt>(skillType);
                        if (skill != null && skill.ValueAsInt > 0)
                        {
                            if (skillType == "BonusBullets")
                            {
                                var maxVal = CurrentInBattleWeaponParams.MaxTotalAmmo;
                                result += Mathf.RoundToInt(maxVal / 100f * skill.ValueAsInt);
                            }
                            else
                            {
                                result += skill.ValueAsInt;
                            }
                        }
                    }
                }
            }
            return result;
        }
        #endregion Bonus


        #region Exp / Level
        /// <summary>
        /// Experience holds the progress within the current level, so the ratio is against the next
        /// level's NeedExp alone. For example, 50 of 200 gives 0.25. Unlike the integer version,
        /// the result is not clamped.
        /// </summary>
        public float ExperienceDoneToNextLevel01
        {
            get
            {
                var nextLevel = Storage.GetLevelNT((int)Level.CurrentValue + 1, LevelType);
                if (nextLevel == null)
                    return 1f;
                return (float)((double)Experience.CurrentValue / (double)nextLevel.NeedExp);
            }
        }

        public int ExperienceDoneToNextLevelAsInt
        {
            get
            {
                var nextLevel = Storage.GetLevelNT((int)Level.CurrentValue + 1, LevelType);
                if (nextLevel == null)
                    return 100;
                return Utils.Clamp((int)((double)Experience.CurrentValue / (double)nextLevel.NeedExp * 100), 0, 100);
            }
        }

        /// <summary>
        /// Spends addExp level by level. needExp is the rest of the current level's requirement.
        /// For example, with current 150, need 200 and add 120, the first 50 fills the level: exp
        /// resets to 0, 70 remains, and the level rises. With 300 needed next, the 70 stays as
        /// current exp. At the last level the exp is zeroed and the remainder is dropped.
        /// </summary>
        private static void IterateLevels(ref int currentExp, int addExp, System.Func<bool> isLastLevel,
            System.Func<int> nextLevelExp, System.Action levelAdded)
        {
            while (addExp > 0)
            {
                if (isLastLevel())
                {
                    currentExp = 0;
                    return;
                }
                var needExp = nextLevelExp() - currentExp;
                if (needExp > addExp)
                {
                    currentExp += addExp;
                    return;
                }
                currentExp = 0;
                addExp -= needExp;
                levelAdded();
            }
        }
        
        /// <summary>
        /// UnitExpChanged is published first with the raw amount. The level number is tracked
        /// locally and written once at the end.
        /// </summary>
        private void AddExperience(int addExp, UnitExpChanged.ReasonE reason)
        {
            var lastLevel = Level.CurrentValue;
            
            var currentLevel = Level.CurrentValue.Val;
            var currentExp = Experience.CurrentValue;
            
            CommandsStreams.Main.OnNext(new UnitExpChanged(this, addExp, reason));
            ServerData.UnitLevel nextLevel = null;
            IterateLevels(
                ref currentExp, addExp,
                () =>
                {
                    // This lambda stores the looked-up level for the other two lambdas.
                    // IterateLevels always calls it before them in each pass, so they read the
                    // level being entered.
                    nextLevel = Storage.GetLevelNT(currentLevel + 1, LevelType);
                    return nextLevel == null;
                },
                () => nextLevel.NeedExp,
                () =>
                {
                    // Each level gained grants that level's bonus to the warehouse. The message
                    // uses lastLevel, the level before the whole call, so several levels gained at
                    // once all report the same starting level.
                    currentLevel++;
                    ModelGame.I.Warehouse.AddBonus(nextLevel.Bonus, AddBonusReasonE.Level);
                    CommandsStreams.Main.OnNext(new PlayerLevelChanged((int)lastLevel, currentLevel, nextLevel.Bonus, nextLevel.NeedExp));
                    UnityApi.ReportCurrentLevel(currentLevel);
                }
            );

            // Only the final level is tested, so jumping from 5 to 7 in one call logs the metric
            // for 7 but not the one for 6.
            if (currentLevel > (int)Level.CurrentValue)
            {
                ModelGame.I.ResetHealthTimer();

                if (currentLevel == 6)
                    PlayerActionsLog.AddMetric(437);
                if (currentLevel == 7)
                    PlayerActionsLog.AddMetric(438);
                if (currentLevel == 9)
                    PlayerActionsLog.AddMetric(439);
                if (currentLevel == 10)
                    PlayerActionsLog.AddMetric(440);
            }
            // The LevelUp event below is published after every call, whether or not the level
            // rose.
            SetLevelImpl(currentLevel);
            ((UnityBehavior<int>)Experience).OnNext(currentExp);
            CommandsStreams.Main.OnNext(new PlayerEvent(this, PlayerEvent.EventTypeE.LevelUp));
        }
        #endregion Exp / Level


        #region SquadStatus
        /// <summary>
        /// needRecalc is computed before the assignment because it compares the old and new status.
        /// An ally entering or leaving the squad changes the player's battle max health.
        /// </summary>
        internal SquadMemberStatus SquadStatus
        {
            get { return _squadStatus; }
            set
            {
                if (_squadStatus != value)
                {
                    var needRecalc = Role == RoleE.Ally && (_squadStatus == SquadMemberStatus.InSquad || value == SquadMemberStatus.InSquad);
                    _squadStatus = value;
                    if (needRecalc)
                    {
                        ModelGame.I.RecalculateMaxHealth(true);
                    }
                    if (_player != null)
                        CommandsStreams.Main.OnNext(new UnitInSquadStatusChanged(this));
                }
            }
        }
        #endregion SquadStatus


        /// <summary>
        /// At least 1. Record-based units always take one slot.
        /// </summary>
        internal int SlotRequied { get; private set; }

        public int Id { get { return _player == null ? _unit.Bot.Id : _player.Id; } }

        /// <summary>
        /// A group unit or anything on the right side counts as Bot, so a PvP enemy built from a
        /// record is a Bot here. Otherwise the record's IsPlayer flag picks Player or Ally, which
        /// requires _player.
        /// </summary>
        public RoleE Role
        {
            get { return _unit != null || Side == ArenaSideE.Right ? RoleE.Bot : (_player.IsPlayer ? RoleE.Player : RoleE.Ally); }
        }

        #region Armor
        /// <summary>
        /// For the player, a helm attached to the worn body armor wins, then a separately worn
        /// helm, then the record's ArmorUp. Record-based bots also prefer the body armor's helm.
        /// Everyone else falls back to ArmorUp from the bot or the record.
        /// </summary>
        internal Item HeadArmor
        {
            get
            {
                var bodyArmor = BodyArmor;
                if (Role == RoleE.Player)
                {
                    if (bodyArmor != null && bodyArmor.Helm != null)
                        return bodyArmor.Helm;
                    var headUsedItem = ModelGame.I.Warehouse.Bag.Find(x => x.IsPuton && x.Item.Type == Item.TypeE.Helm);
                    if (headUsedItem != null)
                        return headUsedItem.Item;
                }
                if (Role == RoleE.Bot && _player != null && bodyArmor != null && bodyArmor.Helm != null)
                    return bodyArmor.Helm;
                return _player == null ? _unit.Bot.ArmorUp : _player.ArmorUp;
            }
        }

        /// <summary>
        /// The player's worn armor from the warehouse takes priority. Otherwise it is the armor
        /// defined on the bot or the record.
        /// </summary>
        internal Item BodyArmor
        {
            get
            {
                if (Role == RoleE.Player)
                {
                    var armorUsedItem = ModelGame.I.Warehouse.Bag.Find(x => x.IsPuton && x.Item.Type == Item.TypeE.Armor);
                    if (armorUsedItem != null)
                        return armorUsedItem.Item;
                }
                return _player == null ? _unit.Bot.Armor : _player.Armor;
            }
        }
        #endregion Armor

        /// <summary>
        /// Only group bots have AI entries; record-based units return null, which ForeachAi and
        /// FindAi treat as empty.
        /// </summary>
        internal List<object> Ai { get { return _player == null ? _unit.Bot.Ai : null; } }

        private void SetLevelImpl(int value)
        {
            ((UnityBehavior<IntEx>)Level).OnNext(IntEx.Create(value));
        }

        /// <summary>
        /// The sum of the Armor skill from AccumIntSkillFromPutOn, refreshed by RecalculateSkills.
        /// </summary>
        internal int Armor { get; private set; }

        /// <summary>
        /// Allies share the player level table, and bosses use their own. Role yields only these
        /// three values, so the final lines serve as a fallback.
        /// </summary>
        internal UnitLevel.TypeE LevelType
        {
            get
            {
                var role = Role;
                if (role == RoleE.Player)
                    return UnitLevel.TypeE.Player;
                if (role == RoleE.Ally)
                    return UnitLevel.TypeE.Player;
                if (role == RoleE.Bot)
                    return InGroupType == UnitInGroup.TypeE.Boss ? UnitLevel.TypeE.Boss : UnitLevel.TypeE.Bot;
                Invs.Inv(false, "ModelUnit.LevelType failed", role);
                return UnitLevel.TypeE.None;
            }
        }

        internal string Model { get { return _player == null ? _unit.Bot.Model : _player.Model; } }

        internal bool IsKillSelfAfterAttack
        {
            get { return CurrentInBattleWeaponParams.IsKillSelfAfterAttack; }
        }

        /// <summary>
        /// Returns true when the main, heavy or melee weapon params exist and have the given weapon
        /// type.
        /// </summary>
        internal bool IsKillSelfAfterAttackWithWeaponType(WeaponE weaponType)
        {

            var cur = WeaponParams;
            if (cur != null && cur.Type == weaponType)
                return true;
            cur = SecondWeaponParams;
            if (cur != null && cur.Type == weaponType)
                return true;
            cur = MeleeWeaponParams;
            if (cur != null && cur.Type == weaponType)
                return true;
            return false;
        }

        internal string SwfName
        {
            get { return _player == null ? string.Empty : _player.SwfName; }
        }

        internal Dialog Dialog
        {
            get { return _player == null ? null : _player.Dialog; }
        }

        internal Dialog GrenadeDialog
        {
            get { return _player == null || _player.Npc == null ? null : _player.Npc.GrenadeDialog; }
        }

        internal Dialog MedpackDialog
        {
            get { return _player == null || _player.Npc == null ? null : _player.Npc.MedpackDialog; }
        }

        internal Npc Npc
        {
            get { return _player == null ? null : _player.Npc; }
        }

        /// <summary>
        /// Defaults to 1 for group bots, which have no record.
        /// </summary>
        internal int RankPricePercentsK
        {
            get { return _player == null ? 1 : _player.RankPricePercentsK; }
        }

        /// <summary>
        /// After a reply dialog started by ShowDialog or OnDialogClosed finishes, the question list
        /// is opened again and the reply flag cleared.
        /// </summary>
        private void OnDialogFinished(Protocols.Game.DialogFinished msg)
        {
            if (_reply)
            {
                ShowQuestions(false);
                _reply = false;
            }
        }

        /// <summary>
        /// Reacts only to this unit's question set. A questionIndex of -1 means nothing was chosen.
        /// If the chosen question's dialog is shown, _reply makes OnDialogFinished reopen the
        /// questions later. If it exists but is not shown, the questions reopen at once.
        /// </summary>
        private void OnDialogClosed(Protocols.Game.DialogClosed msg)
        {
            if (_questionsData != null && msg.QuestionsData == _questionsData)
            {
                _reply = false;
                var dialog = msg.QuestionsData.questionIndex == -1 ? null : msg.QuestionsData.questions[msg.QuestionsData.questionIndex].Dialog;
                if (dialog != null && ModelGame.I.Dialogs.ShowDialog(dialog, true, true))
                    _reply = true;
                else if (dialog != null)
                    ShowQuestions(false);
            }
        }

        /// <summary>
        /// Needs a non-empty question list. playIntro is passed negated as the last argument of the
        /// dialog call.
        /// </summary>
        public bool ShowQuestions(bool playIntro)
        {
            if (_questionsData != null && _questionsData.questions.Length > 0)
            {
                ModelGame.I.Dialogs.ShowQuestions(Npc, _questionsData, true, true, !playIntro);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The priority order is medpack dialog, grenade dialog, general dialog, then questions.
        /// Only a shown general dialog sets _reply, so only that path returns to the questions when
        /// it finishes.
        /// </summary>
        public void ShowDialog(bool grenade, bool medpack)
        {
            _reply = false;
            if (medpack && MedpackDialog != null)
                ModelGame.I.Dialogs.ShowDialog(MedpackDialog, true, false);
            else if (grenade && GrenadeDialog != null)
                ModelGame.I.Dialogs.ShowDialog(GrenadeDialog, true, false);
            else if (Dialog != null && ModelGame.I.Dialogs.ShowDialog(Dialog, true, false))
                _reply = true;
            else
                ShowQuestions(true);
        }

        internal string Picture
        {
            get { return (_player == null ? _unit.Bot.Preview : _player.Picture).GetIconNameFromGarbage(); }
        }

        internal string Title
        {
            get { return _player == null ? _unit.Bot.Title : _player.Title; }
        }

        /// <summary>
        /// Only the player exposes its record bag; every other role gets a new empty list.
        /// </summary>
        public IEnumerable<BagElement> BagItems
        {
            get
            {
                if (Role == RoleE.Player)
                    return _player.Bag;
                return new List<BagElement>();
            }
        }

        public SoundProfile SoundProfile
        {
            get { return _player == null ? null : _player.SoundProfile; }
        }

        internal Player PlayerPrivateData { get { return _player; } }

        internal Unit BotPrivateData
        {
            get { return _unit == null ? null : _unit.Bot; }
        }

        internal UnitInGroup.TypeE InGroupType
        {
            get { return _inGroupType; }
        }

        public Player GetPlayer()
        {
            return _player;
        }

        /// <summary>
        /// With no armor at all, only the base model path is returned. Otherwise the base is
        /// followed by a head (when showHead is set, hair is non-empty, and head is non-empty or
        /// the unit is the player), then the helm model only if no head was added, then the body
        /// armor model. Head "0" forces hair "0", and hair "0" with another head becomes "1". For
        /// example, head "2" and hair "1" give head/head_2/head_2_1/head.
        /// </summary>
        internal static string[] CalculateParts(string model, Item headArmor, Item bodyArmor, string head, string hair,
            bool showHead, bool isPlayer)
        {
            if (headArmor == null && bodyArmor == null)
                return new[] { ("Characters/" + model + "/" + model) };
            var parts = new List<string>();
            parts.Add("Characters/" + model + "/" + model);

            var head1Added = false;
            if ((head != string.Empty || isPlayer) && hair != string.Empty)
            {
                if (showHead)
                {
                    var num1 = GetRandomNumberFromString(head);
                    var num2 = GetRandomNumberFromString(hair);
                    if (num1 == "0")
                        num2 = "0";
                    else if (num2 == "0")
                        num2 = "1";
                    parts.Add("Characters/" + model + "/head/head_" + num1 + "/head_" + num1 + "_" + num2 + "/head");
                    head1Added = true;
                }
            }
            var helmItemSkill = headArmor == null ? null : headArmor.GetSkill("Model");
            var armorItemSkill = bodyArmor == null ? null : bodyArmor.GetSkill("Model");
            if (helmItemSkill != null && !head1Added)
                parts.Add("Characters/" + model + "/" + helmItemSkill.Value + "/head");
            if (armorItemSkill != null)
                parts.Add("Characters/" + model + "/" + armorItemSkill.Value + "/body");
            return parts.ToArray();
        }

        internal string HeadData
        {
            get { return _player == null ? _unit.Bot.Head : _player.Head; }
        }

        internal string HairData
        {
            get { return _player == null ? _unit.Bot.Hair : _player.Hair; }
        }

        /// <summary>
        /// Filled only for bots, whose look does not change once built.
        /// </summary>
        string[] _cachedParts;

        private string[] CalculateParts()
        {
            return CalculateParts(Model, HeadArmor, BodyArmor, HeadData, HairData, ShowHead, _player != null);
        }

        /// <summary>
        /// Record-based units always show the head, and this getter sets ShowHead as a side effect.
        /// Only bots reuse the cached result; others recompute so that armor changes appear.
        /// </summary>
        public string[] Parts
        {
            get
            {
                if (_player != null)
                    ShowHead = true;
                if (Role == RoleE.Bot)
                    return _cachedParts ?? (_cachedParts = CalculateParts());
                return CalculateParts();
            }
        }

        /// <summary>
        /// The bot's scale is a percentage, so 150 becomes 1.5. Zero, negative values and
        /// record-based units give 1.
        /// </summary>
        public float Scale
        {
            get { return _unit != null && _unit.Bot.Scale > 0 ? (_unit.Bot.Scale / 100f) : 1f; }
        }

        public bool IsBoss
        {
            get { return _unit != null && _unit.Type == UnitInGroup.TypeE.Boss; }
        }

        internal Protocols.Battle.MoveToDistance.DistanceE Distance
        {
            get { return _distance; }
            set
            {
                if (_distance != value)
                {
                    _distance = value;
                }
            }
        }

        /// <summary>
        /// Shared by all instances and starting at 1. Each call hands out the next value, for
        /// example 1, 2, 3.
        /// </summary>
        static int UnitId = 1;
        private static int GetNextInBattleId()
        {
            return UnitId++;
        }

        public int Wave;
        private Protocols.Battle.MoveToDistance.DistanceE _distance;
        private Yarx.CompositeDisposable _subscriptions;
        private GUIController.QuestionsData _questionsData;
        private bool _reply;
        public readonly bool RandomWave;
        /// <summary>
        /// Readonly bonuses assigned only in constructors. Right-side group bots get them from
        /// their bot; every other unit gets 0.
        /// </summary>
        internal readonly int AddCritProbabilityPercent;
        internal readonly int SniperShotDamagePercent;
        internal readonly int BotDamageAddPercent;
        internal GUIController.QuestionsData QuestionsData
        {
            get { return _questionsData; }
        }

        /// <summary>
        /// Set only by the record constructor, for enemies in PvP.
        /// </summary>
        bool _inPvpEnemy = false;
        /// <summary>
        /// When set, RecalculateOwnSkills leaves out the level and PvP health bonuses for PvP
        /// enemies.
        /// </summary>
        internal bool IgnorePvPBonuses;

        /// <summary>
        /// Null outside battle. Many getters test it, and IsShieldOn and RenderCacheKey expect it
        /// to be set.
        /// </summary>
        internal UnitBattleData _unitBattleData;
        public bool IsActiveInBattle;
        public bool IsDead;
        public float GenerateRanoutTime;
        /// <summary>
        /// Cached only for bots, matching the bot-only parts cache.
        /// </summary>
        private string _renderCacheKey;
        public bool IsTurretInPVP;

        /// <summary>
        /// A PvP enemy built as a captain counts as the opposing player, which changes its health,
        /// armor and shield rules.
        /// </summary>
        internal bool IsPvPOpponentPlayer
        {
            get { return _inPvpEnemy && InGroupType == UnitInGroup.TypeE.Capitan; }
        }

        /// <summary>
        /// Any earlier subscription set is released before the new one is made, so repeated calls
        /// leave a single set of handlers. The player also rebinds its worn weapons here.
        /// </summary>
        private void InitSubscriptions()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.ItemPutOn>(OnItemPutOn));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.Game.DialogClosed>(OnDialogClosed));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Protocols.Game.DialogFinished>(OnDialogFinished));

            if (Role == RoleE.Player)
            {
                RebindMainPistolWeapon();
                RebindHeavyWeapon();
            }
        }

  
        /// <summary>
        /// A PvP enemy whose weapon has a PvP reload variant gets that variant; otherwise the
        /// weapon is wrapped with the enemy flag. Side is set before Rank because the Rank setter's
        /// recalculation reads Role.
        /// </summary>
        internal void RestartGame(Player data, bool isEnemy = false, bool inPvP = false)
        {
            _player = data;

            if (inPvP && data.Weapon.ReloadPvp != null && isEnemy != false)
                _mainPistol = new Item(data.Weapon, data.Weapon.ReloadPvp);
            else
                _mainPistol = new Item(data.Weapon, isEnemy);
            SlotRequied = 1;
            Storage = data.Storage;
            Name = data.Title;
            Side = isEnemy ? ArenaSideE.Right : ArenaSideE.Left;
            // The player takes the configured start rank when there is one. Everyone else takes
            // the first value of the storage's rank collection.
            Rank = (data.Storage.Settings.StartRank != null && data.IsPlayer) ? data.Storage.Settings.StartRank : Utils.FirstOrDefaultValue(data.Storage.PlayerRanks);
            _currentWeaponIndex = 0;
            _currentInBattleWeaponSlot = CurrentWeaponSlotE.Pistol;
            // Only the player copies its bag and level from the record; allies and enemies keep
            // the current level. Valour and experience start at 0 in every case.
            if (data.IsPlayer)
            {
                CopyBag(data.Bag);
                SetLevelImpl((int)System.Math.Max(1, data.Level));
            }
            ((UnityBehavior<int>)Valour).OnNext(0);
            ((UnityBehavior<int>)Experience).OnNext(0);
            CommonInit();
        }

        internal void Destroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
        
        /// <summary>
        /// _inGroupType must be assigned before Reset, since Reset's recalculation reads
        /// InGroupType for damage and level type. Right-side bots fill the readonly analytics
        /// bonuses through out parameters, which only a constructor may assign.
        /// </summary>
        public ModelUnit(int slotRequied, int wave, UnitInGroup data, ArenaSideE side, bool ignorePvpBonuses = false)
        {
            IgnorePvPBonuses = ignorePvpBonuses;
            InBattleId = GetNextInBattleId();
            SlotRequied = System.Math.Max(1, slotRequied);
            Side = side;
            _inGroupType = data.Type;
            Reset(data);
            Wave = wave;
            RandomWave = data.PutInRandomWave;
            if (side == ArenaSideE.Right)
                data.Bot.GetAnalyticsCenterBonuses(out AddCritProbabilityPercent, out SniperShotDamagePercent, out BotDamageAddPercent);
            else
                AddCritProbabilityPercent = SniperShotDamagePercent = BotDamageAddPercent = 0;
            InitSubscriptions();
        }

        /// <summary>
        /// Picks a random weapon from the bot's list; Random.Range with integers excludes the upper
        /// bound. The bot's single weapon is used only when the field is still null, so with an
        /// empty list a second Reset keeps the earlier pistol. Bots have no name and take the first
        /// storage rank.
        /// </summary>
        public void Reset(UnitInGroup unit)
        {
            
            _unit = unit;
            var weaponsByShoot = unit.Bot.Weapons;
            if (weaponsByShoot.Length > 0)
                _mainPistol = weaponsByShoot[UnityEngine.Random.Range(0, weaponsByShoot.Length)].Item;
            if (_mainPistol == null)
                _mainPistol = unit.Bot.Weapon;
            Storage = unit.Storage;
            Name = string.Empty;
            Bag.Clear();
            SetLevelImpl((int)System.Math.Max(1, unit.GetBotLevel().Level));
            Rank = Utils.FirstOrDefaultValue(Storage.PlayerRanks);
            ShowHead = unit.IsRemoveHelm;
            CommonInit();
        }

        /// <summary>
        /// Amounts of 0 or less are ignored. Experience items become experience for this unit; all
        /// other items go to the warehouse.
        /// </summary>
        internal void AddDrop(Item item, int count, UnitExpChanged.ReasonE addReason)
        {
            if (count <= 0)
                return;
            if (item.Type == Item.TypeE.Exp)
            {
                AddExperience(count, addReason);
            }
            else
            {
                ModelGame.I.Warehouse.AddItem(item, count);
            }
        }

        internal void AddBonus(Item item, int count)
        {
            ModelGame.I.Warehouse.AddBonus(item, count);
        }

        /// <summary>
        /// Runs the action only on AI entries of type T; a null list does nothing.
        /// </summary>
        public void ForeachAi<T>(ActionD<T> action)
            where T : class
        {
            var lst = Ai;
            if (lst == null)
                return;
            foreach (var ai in lst)
            {
                var a = ai as T;
                if (a != null)
                    action(a);
            }
        }

        /// <summary>
        /// Returns the first AI entry of type T that matches the condition, or null when none
        /// matches.
        /// </summary>
        public T FindAi<T>(FuncD<T, bool> cond)
            where T : class
        {
            T ret = null;
            var lst = Ai;
            bool bFind = false;
            if (lst != null)
            {
                foreach (var ai in lst)
                {
                    var a = ai as T;
                    if (a != null)
                        if (cond(a))
                        {
                            ret = a;
                            bFind = true;
                            break;
                        }
                }
            }
            if (!bFind)
            {
                return null;
            }
            return ret;
        }
        //Пересчитывает изм-ия здоровья, урона и броню после снятия вещи или изменение баффа
        internal void RecalculateSkills()
        {
            // Order matters: damages feed nothing here, but max health must be computed before
            // current health is set. The player and in-squad allies defer to the game-wide max
            // health recalculation. Everyone else is healed to the new maximum.
            RecalculateMaxHealth();
            RecalculateDamages();
            Armor = AccumIntSkillFromPutOn("Armor");
            RecalculateImmunty();
            if ((Role == RoleE.Ally && SquadStatus == SquadMemberStatus.InSquad) || Role == RoleE.Player)
                ModelGame.I.RecalculateMaxHealth(true);
            else
                SetHealth(MaxHealth.CurrentValue);
        }

        /// <summary>
        /// Searches only the record's skills, so group bots get null, or an exception when
        /// throwException is set. Before throwing, each record skill code is logged against the
        /// requested name.
        /// </summary>
        internal T GetSkill<T>(string name, bool throwException = false) where T : Skill
        {
            T result = null;
            if (_player != null)
                result = Utils.Find(_player.Skills, x => x.SkillCode == name) as T;
            if (result == null)
            {
                if (throwException)
                {
                    if (_player != null)
                    {
                        foreach (var skill in _player.Skills)
                            Utils.Log("OOO", name, skill.SkillCode, name == skill.SkillCode);
                        throw new System.Exception(Utils.F("Can't find <{0}> for unit <<{1}>> {2}", name, _player, LevelType));
                    }
                    throw new System.Exception(Utils.F("Can't find <{0}> for unit <<{1}>> {2}", name, _unit, LevelType));
                }
            }
            return result;
        }

        /// <summary>
        /// Ignores fictive puts and non-player units. Any weapon change rebinds both weapon slots.
        /// Param caches are cleared and skills recomputed only when the item is now worn, so a
        /// removal alone skips that step here.
        /// </summary>
        private void OnItemPutOn(Protocols.ItemPutOn msg)
        {
            if (msg.IsFictivePut)
                return;
            if (Role != RoleE.Player)
                return;
            if (msg.Item.Item.Type == Item.TypeE.Weapon)
            {
                RebindMainPistolWeapon();
                RebindHeavyWeapon();
            }
            if (msg.Item.IsPuton)
            {
                if (msg.Item.Item.Type == Item.TypeE.Weapon)
                {
                    _mainPistolParams = null;
                    _heavyWeaponParams = null;
                }
                RecalculateSkills();
            }
        }

        /// <summary>
        /// In save-load mode the own-skill pass is skipped because the Rank assignment during
        /// loading already ran it. Ammo is then reset on the main and heavy params; the main params
        /// always exist because the getter builds them.
        /// </summary>
        private void CommonInit(bool saveLoadMode = false)
        {
            if (!saveLoadMode)
                RecalculateOwnSkills();
            RecalculateSkills();

            if (this.WeaponParams != null)
                this.WeaponParams.Reset();
            if (SecondWeaponParams != null)
                SecondWeaponParams.Reset();

        }

        /// <summary>
        /// Accepts a comma list of integers and inclusive ranges and picks one uniformly. For
        /// example, "1,3-5" picks from 1, 3, 4 and 5. A '-' at position 0 is read as a minus sign,
        /// not a range. An empty string returns empty, and non-numeric parts make Convert.ToInt32
        /// throw.
        /// </summary>
        private static string GetRandomNumberFromString(string str)
        {
            if (str == string.Empty)
                return string.Empty;
            var nums = str.Split(',');
            var numslist = new List<int>();
            for (var i = 0; i < nums.Length; i++)
            {
                var sn = nums[i].Trim();
                if (sn.IndexOf('-') > 0)
                {
                    var num2 = sn.Split('-');
                    var n1 = System.Convert.ToInt32(num2[0].Trim());
                    var n2 = System.Convert.ToInt32(num2[1].Trim());
                    numslist.AddRange(System.Linq.Enumerable.Range(n1, n2 - n1 + 1));
                }
                else
                {
                    numslist.Add(System.Convert.ToInt32(sn));
                }
            }
            return numslist[UnityEngine.Random.Range(0, numslist.Count)].ToString();
        }

        private void RecalculateOwnSkills()
        {
            // Each branch replaces this starting value of 1.
            OwnHealth = 1;
            var role = Role;
            // An opposing captain's health comes only from the Endurance of its body and head
            // armor, plus the player-level PvP bonus percent unless bonuses are ignored. Max and
            // current health are both set to the result.
            if (IsPvPOpponentPlayer)
            {
                var ownHealth = 0;
                if (BodyArmor != null)
                {
                    var skill = BodyArmor.GetSkillNT<SkillInt>("Endurance");
                    if (skill != null)
                        ownHealth += skill.ValueAsInt;
                }
                if (HeadArmor != null)
                {
                    var skill = HeadArmor.GetSkillNT<SkillInt>("Endurance");
                    if (skill != null)
                        ownHealth += skill.ValueAsInt;
                }
                OwnHealth = ownHealth;
                var levelBonus = 0;
                var defaultLevel = Storage.GetLevelNT((int)Level.CurrentValue, UnitLevel.TypeE.Player);
                if (defaultLevel != null && !IgnorePvPBonuses)
                    levelBonus = defaultLevel.BonusHealthPvPEnemy;
                SetMaxHealthAndCurrentHealth(OwnHealth + Utils.GetPercent(OwnHealth, levelBonus));
            }
            else if (_inPvpEnemy && _inGroupType == UnitInGroup.TypeE.Ordinary)
            {
                // An ordinary PvP enemy takes record Endurance (which must exist, or GetSkill
                // throws) grown by the rank percent, plus the PvP setting percent unless bonuses
                // are ignored.
                OwnHealth = GetSkill<SkillInt>("Endurance", true).ValueAsInt;
                
                var growPercent = Rank.GrowStatsPercent;
                if (growPercent > 0)
                    OwnHealth += Utils.GetPercent(OwnHealth, growPercent);
                if (!IgnorePvPBonuses)
                {
                    var percentHealth = ModelGame.I.ServerData.SettingsPvP.BonusAddEnemyHealthPercent;
                    SetMaxHealthAndCurrentHealth(OwnHealth + Utils.GetPercent(OwnHealth, percentHealth));
                }
                else
                {
                    SetMaxHealthAndCurrentHealth(OwnHealth);
                }
            }
            else if (role == RoleE.Player)
            {
                var skillInt = GetSkill<SkillInt>("Endurance", false);
                OwnHealth = skillInt == null ? 0 : skillInt.ValueAsInt;
            }
            else if (role == RoleE.Ally)
            {
                // An ally takes record Endurance grown by the rank percent and is healed to that
                // base value.
                OwnHealth = GetSkill<SkillInt>("Endurance", true).ValueAsInt;
                var growPercent = Rank.GrowStatsPercent;
                if (growPercent > 0)
                    OwnHealth += Utils.GetPercent(OwnHealth, growPercent);
                SetHealth(OwnHealth);
            }
            else if (role == RoleE.Bot)
            {
                var level = Level.CurrentValue;
                // A group bot reads Endurance from the level table for its current level and bot
                // or boss type.
                OwnHealth = (Storage.GetSkill((int)level, LevelType, "Endurance") as ServerData.SkillInt).ValueAsInt;
            }

            
            // PvP enemies skip this because their maximum was set directly above.
            if (!_inPvpEnemy)
                RecalculateMaxHealth();
            if ((Role == RoleE.Ally && SquadStatus == SquadMemberStatus.InSquad) || Role == RoleE.Player)
                ModelGame.I.RecalculateMaxHealth(true);
        }

        /// <summary>
        /// For the player, this visits every worn, completed, non-bonus bag item, and always visits
        /// includeAlways even if it is not worn. Values pass through that item's upgrades. Other
        /// units visit only CurrentWeapon, with upgrades from its own dictionary. Iteration stops
        /// early when the action returns true.
        /// </summary>
        private void IteratePutOnSkills(string skillName, Item includeAlways, FuncD<Item, int, bool> action)
        {
            if (_player != null && Role == RoleE.Player)
            {
                foreach (var usedItem in ModelGame.I.Warehouse.Bag)
                {
                    var item = usedItem.Item;
                    if (includeAlways != null && includeAlways.Id == item.Id)
                    {
                    }
                    else if (!usedItem.IsPuton || !usedItem.IsCompleted || item.IsBonusItem())
                        continue;
                    var skillInt = item.GetSkillNT<SkillInt>(skillName);
                    if (skillInt != null)
                    {
                        var value = usedItem.GetUpgradedValue(skillName, skillInt.ValueAsInt);
                        if (action(item, value))
                            return;
                    }
                }
            }
            else
            {
                foreach (var item in new[] { CurrentWeapon })
                {
                    if (item != null)
                    {
                        var skillInt = item.GetSkillNT<SkillInt>(skillName);
                        if (skillInt != null)
                        {
                            var dict = item.CreateUpgradesDictionary(0);
                            var value = UniqueItem.GetUpgradedValue(dict, skillName, skillInt.ValueAsInt);
                            if (action(item, value))
                                return;
                        }
                    }
                }
            }
        }

        private int AccumIntSkillFromPutOn(string skillName)
        {
            return AccumIntSkillFromPutOn(skillName, false);
        }

        /// <summary>
        /// Non-weapon items count only for the player. A player weapon counts only if it is the
        /// current in-battle weapon. A bot in melee counts only its melee weapon. Only positive
        /// values on armor, weapons and equipment are added. For example, a worn pistol with Damage
        /// 40 and a heavy weapon with 90, in the Pistol slot, give 40.
        /// </summary>
        private int AccumIntSkillFromPutOn(string skillName, bool isBotWeaponOnly)
        {
            var result = 0;
            var role = Role;
            var needMelee = IsMeleeAttack();
            var cur = CurrentInBattleWeapon;
            Item meleeWeapon = null;
            IteratePutOnSkills(skillName, cur, (item, x) =>
            {
                if (item.Type != Item.TypeE.Weapon)
                {
                    if (isBotWeaponOnly && role == RoleE.Bot)
                        return false;
                    if (!isBotWeaponOnly && role != RoleE.Player)
                        return false;
                }

                
                if (item.Type == Item.TypeE.Weapon && role == RoleE.Player)
                {
                    if (cur == null)
                        return false;
                    if (cur.Id != item.Id)
                        return false;
                }
                
                if (role == RoleE.Bot)
                {
                    if (needMelee && item.Type == Item.TypeE.Weapon)
                    {
                        if (item.Id != MeleeWeapon.Id)
                            return false;
                        meleeWeapon = item;
                    }
                }
                if (item.Type == Item.TypeE.Armor || item.Type == Item.TypeE.Weapon ||
                    item.Type == Item.TypeE.Equipment)
                {
                    if (x > 0)
                    {
                        
                        result += x;
                    }
                }
                return false;
            });
            // When melee is active and the melee weapon was not matched during iteration, its raw
            // skill value is added without upgrades.
            if (IsMeleeAttack() && meleeWeapon != CurrentInBattleWeapon)
            {
                var skill = MeleeWeapon.GetSkillNT<SkillInt>(skillName);
                if (skill != null)
                    result += skill.ValueAsInt;
            }
            return result;
        }

        /// <summary>
        /// True as soon as any visited item carries the skill, whatever its value.
        /// </summary>
        private bool HasSkillOnPutOn(string skillName)
        {
            var result = false;
            IteratePutOnSkills(skillName, null, (item, x) =>
            {
                result = true;
                return true;
            });
            return result;
        }

        /// <summary>
        /// Rebuilds the dictionary at the bag's size and skips entries without an item.
        /// Dictionary.Add throws if the same Item appears twice. A null bag just clears the
        /// existing dictionary.
        /// </summary>
        private void CopyBag(BagElement[] bag)
        {
            if (bag != null)
            {
                Bag = new Dictionary<Item, int>(bag.Length);
                foreach (var item in bag)
                {
                    if (item.Item != null)
                        Bag.Add(item.Item, item.Count);
                }
            }
            else
            {
                Bag.Clear();
            }
        }

        /// <summary>
        /// Summoned units in battle prefer SummonedIntroTime, then everyone tries IntroTime.
        /// Otherwise the player and allies use the intro camera time and others the initial wait.
        /// All values are milliseconds converted to seconds.
        /// </summary>
        public float IntroTime
        {
            get
            {
                var skills = _player == null ? _unit.Bot.Skills : _player.Skills;
                if (skills != null && _unitBattleData != null && _unitBattleData.Summoned != UnitBattleData.SummonedE.None)
                {
                    var skillInt = Utils.Find(skills, x => x.SkillCode == "SummonedIntroTime") as SkillInt;
                    if (skillInt != null)
                        return Utils.FromMillisecondsToSeconds(skillInt.ValueAsInt);
                }
                if (skills != null)
                {
                    var skillInt = Utils.Find(skills, x => x.SkillCode == "IntroTime") as SkillInt;
                    if (skillInt != null)
                        return Utils.FromMillisecondsToSeconds(skillInt.ValueAsInt);
                }
                if (Role == RoleE.Ally || Role == RoleE.Player)
                    return Utils.FromMillisecondsToSeconds(ModelGame.I.ServerData.Timeouts.IntroCameraTime);
                return Utils.FromMillisecondsToSeconds(ModelGame.I.ServerData.Timeouts.InitWait);
            }
        }

        /// <summary>
        /// Record-based units are outlined only as PvP enemies. Group bots are outlined unless
        /// their bot disables it.
        /// </summary>
        public bool IsOutline
        {
            get
            {
                if (_player != null)
                {
                    if (_inPvpEnemy)
                        return true;
                    return false;
                }
                if (_unit == null)
                    return false;
                return !_unit.Bot.OutlineDisabled;
            }
        }

        /// <summary>
        /// Only group bots can have a threat sound; an empty skill value is returned as null.
        /// </summary>
        public string ThreatSoundName
        {
            get
            {
                string threatSoundName = null;
                if (_unit != null)
                {
                    var attackNameSkill = Utils.Find(_unit.Bot.Skills, x => x.SkillCode == "PrepareSoundName");
                    if (attackNameSkill != null)
                        threatSoundName = attackNameSkill.Value;
                }

                return string.IsNullOrEmpty(threatSoundName) ? null : threatSoundName;
            }
        }

        internal float PsyShotCooldown
        {
            get { return Utils.FromMillisecondsToSeconds(ModelGame.I.ServerData.Timeouts.PsyshotCooldown); }
        }

        /// <summary>
        /// A PvP opposing captain is armored when its body armor has PlayerArmored. Other
        /// record-based units use the record flag.
        /// </summary>
        public bool IsArmored
        {
            get
            {
                if (_unit != null)
                    return _unit.Bot.Armored;
                if (_player != null)
                {
                    if (IsPvPOpponentPlayer)
                        return BodyArmor.IsHasSkill("PlayerArmored");
                    return _player.Armored;
                }
                return false;
            }
        }
        
        /// <summary>
        /// Needs battle data with an FSM, a weapon that does not kill its user, no adrenaline ban,
        /// and health at or above the configured minimum percent.
        /// </summary>
        public bool IsAdrenalineAvailable
        {
            get
            {
                if (_unitBattleData != null)
                {
                    if (_unitBattleData.Fsm == null)
                        return false;
                    if (IsKillSelfAfterAttack)
                        return false;
                    if (_unitBattleData.DontAdrenaline)
                        return false;
                    if (_unitBattleData.HealthPercent >= ModelGame.I.ServerData.SettingsBattle.AdrenalinHealthPercentMin)
                    {
                        return true;
                    }
                }
                return false;
            }
        }


        /// <summary>
        /// Sniper-shot mode turns the shield off except for the opposing PvP captain. Otherwise the
        /// shield is up exactly while sitting.
        /// </summary>
        public bool IsShieldOn
        {
            get
            {
                Invs.Inv(_unitBattleData != null, "_unitBattleData != null");
                if (_unitBattleData != null && _unitBattleData.SniperShotMode != null && !IsPvPOpponentPlayer)
                {
                    return false;
                }
                return Pose == Protocols.Battle.ChangePose.PoseE.Sit;
            }
        }
        /// <summary>
        /// Counts only summon entries that have a bot. GetSummoned skips the same entries, so
        /// indexes 0 to count-1 line up with this count.
        /// </summary>
        internal int SummonedTypesCount
        {
            get
            {
                if (BotPrivateData != null)
                    return BotPrivateData.SummonedBots.Count(x => x.Bot != null);
                return 0;
            }
        }

        /// <summary>
        /// Returns the i-th summon entry that has a bot, or null when i is past the end. It needs
        /// BotPrivateData to be non-null.
        /// </summary>
        internal Unit GetSummoned(int i)
        {
            foreach (var item in BotPrivateData.SummonedBots)
            {
                if (item.Bot != null)
                {
                    if (i == 0)
                        return item.Bot;
                    i -= 1;
                }
            }
            return null;
        }

        /// <summary>
        /// The key combines model, scale, parts, weapons and the shield and wings flags. Bots keep
        /// the first key, while others recompute it because their equipment can change.
        /// </summary>
        internal string RenderCacheKey
        {
            get
            {
                if (_renderCacheKey != null)
                    return _renderCacheKey;
                var room = UnitViewCache.CreateKey(Model, Scale, Parts, GetWeaponsArray(), _unitBattleData.IsHaveShield, _unitBattleData.IsHasWings);
                if (Role == RoleE.Bot)
                    _renderCacheKey = room;
                return room;
            }
        }

        internal string SuperShotSoundName
        {
            get
            {
                var bot = BotPrivateData;
                if (bot != null)
                    return bot.SoundSupershot;
                return string.Empty;
            }
        }

        internal void PostToFacebookSuccess()
        {
            // Marks the wall post as done, which stops IsNeedPostToFacebookFall from reporting it
            // as pending.
            _facebookPostToWall = FacebookAspect.PostToWallStatusE.Posted;
        }

        internal void PostToFacebookAllyRejected()
        {
            _facebookPostToWall = FacebookAspect.PostToWallStatusE.Rejected;
        }

        public bool IsNeedPostToFacebookFall
        {
            get { return _facebookPostToWall == FacebookAspect.PostToWallStatusE.PostToWall; }
        }

        /// <summary>
        /// Defaults to DontDoThis. The record constructor and the save may set it to PostToWall,
        /// and the methods here move it to Posted, Rejected or RejectedByOldSave.
        /// </summary>
        FacebookAspect.PostToWallStatusE
            _facebookPostToWall = FacebookAspect.PostToWallStatusE.DontDoThis;

        /// <summary>
        /// A record without a URL is marked RejectedByOldSave and stops there. Otherwise the modal
        /// box is started only while the post is still pending.
        /// </summary>
        internal void TryPostToFacebookWall()
        {
            if (string.IsNullOrEmpty(_player.FacebookUrl))
            {
                _facebookPostToWall = FacebookAspect.PostToWallStatusE.RejectedByOldSave;
                return;
            }

            if (_facebookPostToWall == FacebookAspect.PostToWallStatusE.PostToWall)
            {
                ModelGame.I.StartCoroutine(GUIController.I.ShowFacebookAllyModalBoxCoroutine(this));
            }
        }

        public bool IsImmortalPlayer
        {
            get
            {
                var armor = BodyArmor;
                return armor != null && armor.IsHasSkill("PlayerImmortal");
            }
        }

        /// <summary>
        /// The new weapon must not already be in the warehouse. A pistol replaces the current main
        /// weapon. Any other weapon replaces the current heavy weapon, if one is worn. The old item
        /// is unmarked before the callback runs, and the new one is marked worn after it. The
        /// replaced item is returned, or null when nothing was replaced.
        /// </summary>
        internal UniqueItem ChangePlayerWeapon(Item newWeapon,
            System.Action<UniqueItem> callBeforePutOnNewWeapon)
        {
            var warehouse = ModelGame.I.Warehouse;
            Invs.Inv(warehouse.GetUniqueItemById(newWeapon.Id) == null, "warehouse.GetUniqueItemById(newWeapon.Id) == null", newWeapon);
            var newUniqueWeapon = warehouse.AddUniqueItem(newWeapon);
            UniqueItem removedItem = null;
            if (newUniqueWeapon.Item.IsPistol())
            {
                var remUniqueWeapon = warehouse.GetUniqueItemById(Weapon.Id);
                remUniqueWeapon.IsPuton = false;
                removedItem = remUniqueWeapon;
            }
            else if (SecondWeapon != null)
            {
                var remUniqueWeapon = warehouse.GetUniqueItemById(SecondWeapon.Id);
                remUniqueWeapon.IsPuton = false;
                removedItem = remUniqueWeapon;
            }
            if (callBeforePutOnNewWeapon != null)
                callBeforePutOnNewWeapon(newUniqueWeapon);
            newUniqueWeapon.IsPuton = true;
            return removedItem;
        }

        /// <summary>
        /// Wings come only from the body armor, so a unit without armor has none.
        /// </summary>
        internal bool IsHasWings
        {
            get
            {
                var armor = BodyArmor;
                return armor != null && armor.IsHasWings;
            }
        }
    }
}
