/*
 * Runs a ranked PvP mode in which the player attacks the opponent the server assigns. It tracks
 * whether the mode is open from the player's valour count and fetches three server lists: the
 * rating table, the next opponent and the fight log. Each list has its own request-state behavior
 * that blocks a second request while one is in flight. A random bonus for the next fight is drawn
 * from the opponent's place and saved in ModelGame.I.Values. Starting a fight checks the cooldown
 * timer and any weapon the bonus requires. Reset must run first to set up the battle-finish and
 * valour subscriptions, and a bonus can only be drawn once next-fight data has arrived.
 */
using Assets.Plugins.Common;
using Assets.Plugins.Evolution.Protocols;
using Evolution;
using Evolution.Client;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using ServerData;
using System;
using System.Collections.Generic;
using Yarx.Subjects;

namespace Assets.Plugins.GameModel.PVP
{
    /// <summary>
    /// Logging is configured in the constructor; Dispose releases only the subscriptions that Reset
    /// creates.
    /// </summary>
    internal class ModelForceOutPVP : LogBase, IDisposable
    {
        /// <summary>
        /// Zero means "no place". It is what Place returns without next-fight data, and a MaxPlace
        /// of zero marks a single-place or default bonus entry in PvpBonuses.
        /// </summary>
        private const int NOT_PLACE = 0;
        /// <summary>
        /// Holds the id of the bonus drawn for the upcoming fight, so the same bonus comes back
        /// after a reload through ResetFromLoadGame.
        /// </summary>
        private const string JSON_KEY_NEXT_FIGHT_BONUS = "ModelForceOutPVP_NEXT_FIGHT_BONUS";
        /// <summary>
        /// Holds the id of the last bonus drawn or assigned, so GenNewNextFightBonus can avoid
        /// giving the same bonus twice in a row.
        /// </summary>
        private const string JSON_KEY_PREV_FIGHT_BONUS = "ModelForceOutPVP_PREV_FIGHT_BONUS";

        /// <summary>
        /// Null until the first Reset, and replaced on every Reset.
        /// </summary>
        private Yarx.CompositeDisposable _subscriptions = null;

        /// <summary>
        /// Id of the last bonus drawn or assigned; zero when none has been stored.
        /// </summary>
        private int _prevFightBonusId = 0;
        /// <summary>
        /// Null means no bonus has been drawn yet; the NextFightBonus getter fills it lazily.
        /// </summary>
        private ForceOutPVPBonus _nextFightBonus;

        /// <summary>
        /// Becomes true once valour reaches SettingsPvpRating.RatingMin, through the subscription
        /// made in Reset.
        /// </summary>
        private readonly UnityBehavior<bool> _isAvailable = new UnityBehavior<bool>(false);
        /// <summary>
        /// Request state: InProcess blocks a repeat request, and PrepareForView turns Success or
        /// Fail back into None.
        /// </summary>
        private readonly UnityBehavior<UpdateStateE> _updateNextFightDataState = new UnityBehavior<UpdateStateE>(UpdateStateE.None);
        private readonly UnityBehavior<UpdateStateE> _updateRatingDataState = new UnityBehavior<UpdateStateE>(UpdateStateE.None);
        private readonly UnityBehavior<UpdateStateE> _updateFightsLogState = new UnityBehavior<UpdateStateE>(UpdateStateE.None);
        /// <summary>
        /// The last parsed next-fight response; null after Reset and before the first successful
        /// response.
        /// </summary>
        private readonly UnityBehavior<NextEnemyData> _nextEnemyData = new UnityBehavior<NextEnemyData>(null);

        /// <summary>
        /// Filled by OnUpdateRatingData, sorted by ascending Place and padded with placeholder rows
        /// for empty places.
        /// </summary>
        internal readonly List<RatingEntry> RatingEntries = new List<RatingEntry>();
        public readonly List<PVPLogRecord> FightsLog = new List<PVPLogRecord>();
        private readonly GameClient Client;

        /// <summary>
        /// Cooldown after a fight starts; null means none. It is cleared when Update reports it
        /// finished, by Reset outside a load, when the player is at place 1, or when it is bought
        /// off.
        /// </summary>
        internal Assets.Plugins.TimeEvents.ITimeEvent AttackCooldownTimer
        {
            get;
            private set;
        }

        /// <summary>
        /// Log lines are never filtered and carry a fixed prefix.
        /// </summary>
        internal ModelForceOutPVP(GameClient client)
        {
            Client = client;

            _ignoreLogPredicate = () => (false);
            _logPrefix = () => ("ModelForceOutPVP");
            LogAction = Utils.LogNoFrameInfo;
        }

        /// <summary>
        /// One row of the rating table, either parsed from the server or made up as a placeholder.
        /// </summary>
        internal class RatingEntry
        {
            internal readonly int Uid;
            internal readonly string Name;
            internal readonly string Country;
            internal readonly int Flag;
            internal readonly int Level;
            internal readonly int Place;
            internal readonly int Count;
            internal readonly bool IsRealPlayer;

            /// <summary>
            /// Builds placeholder rows for places the server left empty, so IsRealPlayer is false.
            /// </summary>
            internal RatingEntry(
                int uid,
                string name,
                string country,
                int flag,
                int level,
                int place,
                int count)
            {
                Uid = uid;
                Name = name;
                Country = country;
                Flag = flag;
                Level = level;
                Place = place;
                Count = count;

                IsRealPlayer = false;
            }

            /// <summary>
            /// Builds a row from one server JSON object. Any read failure is rethrown with the
            /// serialized dictionary attached, so the caller can see the bad entry.
            /// </summary>
            internal RatingEntry(Dictionary<string, object> jsonDict)
            {
                try
                {
                    Invs.Inv(jsonDict != null, "jsonDict != null");

                    Uid = JsonUtils.JsonGetInt("uid", jsonDict);
                    // The name is unescaped and falls back to an empty string when the key is
                    // missing.
                    Name = Utils.UnEscape(JsonUtils.JsonGetString("name", jsonDict, string.Empty));
                    Country = JsonUtils.JsonGetString("country", jsonDict);
                    Flag = JsonUtils.JsonGetInt("flag", jsonDict);
                    Level = JsonUtils.JsonGetInt("level", jsonDict);
                    Place = JsonUtils.JsonGetInt("place", jsonDict);
                    Count = JsonUtils.JsonGetInt("count", jsonDict);
                    IsRealPlayer = true;
                }
                catch (Exception e)
                {
                    throw new Exception(Utils.ParamsToString(
                        "RatingEntry(string json)", JsonUtils.Serialize(jsonDict)),
                        e);
                }
            }

            public override string ToString()
            {
                return Utils.ParamsToString(
                    "Uid", Uid,
                    "Name", Name,
                    "Country", Country,
                    "Flag", Flag,
                    "Level", Level,
                    "Place", Place,
                    "Count", Count);
            }
        }

        /// <summary>
        /// One configured place range with its reward, plus the best-placed rating row that falls
        /// in the range.
        /// </summary>
        internal class PlaceRatingEntry
        {
            /// <summary>
            /// Not readonly, because PlaceRatingEntries assigns it after the range is built.
            /// </summary>
            internal RatingEntry Player;
            internal readonly int MinPlace;
            internal readonly int MaxPlace;
            internal readonly System.Tuple<Item, int> Bonus;
            internal PlaceRatingEntry(int minPlace, int maxPlace, System.Tuple<Item, int> bonus)
            {
                MinPlace = minPlace;
                MaxPlace = maxPlace;
                Bonus = bonus;
            }
        }

        /// <summary>
        /// Builds a new list on every access, one item per PvpBonuses entry, and then places each
        /// rating row in a range. For example, with ranges 1–1 and 2–5 and rows at places 3 and 2,
        /// both rows land in 2–5, and the row at place 2 is kept because the lower place wins.
        /// </summary>
        internal List<PlaceRatingEntry> PlaceRatingEntries
        {
            get
            {
                List<PlaceRatingEntry> result = new List<PlaceRatingEntry>();

                foreach (var bonusEntry in ModelGame.I.ServerData.SettingsPvpRating.PvpBonuses.Entries)
                {
                    result.Add(new PlaceRatingEntry(bonusEntry.MinPlace, bonusEntry.MaxPlace, System.Tuple.Create(bonusEntry.Bonus, bonusEntry.Count)));
                }

                foreach (var ratingEntry in RatingEntries)
                {
                    // Find returns the first match, so when ranges overlap, the range listed
                    // earlier in the settings takes the row.
                    var placeEntry = result.Find((x) => ratingEntry.Place >= x.MinPlace && ratingEntry.Place <= x.MaxPlace);
                    if (placeEntry == null)
                    {
                        // A range whose MaxPlace is NOT_PLACE can never satisfy the first test for
                        // a positive place, so it is matched here by exact MinPlace only.
                        placeEntry = result.Find((x) => ratingEntry.Place == x.MinPlace && x.MaxPlace == NOT_PLACE);
                    }

                    if (placeEntry != null)
                    {
                        if (placeEntry.Player == null)
                        {
                            placeEntry.Player = ratingEntry;
                        }
                        else
                        {
                            // Keeps the row with the smallest place number, whatever order the
                            // rows come in.
                            if (ratingEntry.Place < placeEntry.Player.Place)
                            {
                                placeEntry.Player = ratingEntry;
                            }
                        }
                    }
                }

                return result;
            }
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Looks up the bonus saved under the next-fight key by its id, then resets with isLoadGame
        /// set, so a cooldown timer restored by Read survives.
        /// </summary>
        internal void ResetFromLoadGame()
        {
            int nextFightForceOutPVPBonusId = ModelGame.I.Values.Get<int>(JSON_KEY_NEXT_FIGHT_BONUS, 0);
            ForceOutPVPBonus bonus = Utils.GetValueAlways(ModelGame.I.ServerData.ForceOutPVPBonus, nextFightForceOutPVPBonusId);
            Reset(bonus, true);
        }

        /// <summary>
        /// A non-null bonus also becomes the previous bonus and is saved. With a null bonus, the
        /// previous id is read back from Values instead. The method then saves or removes the
        /// next-fight key, clears the enemy data and rating rows, and rebuilds the subscriptions.
        /// </summary>
        internal void Reset(ForceOutPVPBonus bonus = null, bool isLoadGame = false)
        {
            _nextFightBonus = bonus;
            if (bonus != null)
            {
                _prevFightBonusId = bonus.Id;
                ModelGame.I.Values.Set(JSON_KEY_PREV_FIGHT_BONUS, _prevFightBonusId);
            }
            else
            {
                _prevFightBonusId = ModelGame.I.Values.Get<int>(JSON_KEY_PREV_FIGHT_BONUS, 0);
            }

            // During a load the timer comes from Read, so it is left untouched.
            if (!isLoadGame)
            {
                AttackCooldownTimer = null;
            }

            Log("**************PVPBONUS", _prevFightBonusId, bonus);
            SaveNextFightBonus();

            // With the enemy data cleared, Place returns NOT_PLACE and a bonus can't be drawn
            // until next-fight data arrives again.
            _nextEnemyData.OnNext(null);
            RatingEntries.Clear();

            // The old subscriptions are disposed first, so repeated Resets don't register
            // OnFinishBattle and OnValourCountChanged twice.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new Yarx.CompositeDisposable();

            _subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle));
            _subscriptions.Add(ModelGame.I.Player.Valour.Subscribe(OnValourCountChanged));
        }

        /// <summary>
        /// For example, with RatingMin 100, a value of 99 publishes false and a value of 100
        /// publishes true.
        /// </summary>
        private void OnValourCountChanged(int value)
        {
            _isAvailable.OnNext(value >= ModelGame.I.ServerData.SettingsPvpRating.RatingMin);
        }

        /// <summary>
        /// Sets each finished request state back to None so the view can issue a fresh request; an
        /// InProcess state is left alone.
        /// </summary>
        public void PrepareForView()
        {
            PrepareForView(_updateNextFightDataState);
            PrepareForView(_updateRatingDataState);
            PrepareForView(_updateFightsLogState);
        }

        /// <summary>
        /// Only Success and Fail are reset; None and InProcess keep their value.
        /// </summary>
        private void PrepareForView(UnityBehavior<UpdateStateE> state)
        {
            if (state.CurrentValue == UpdateStateE.Success ||
                state.CurrentValue == UpdateStateE.Fail)
            {
                state.OnNext(UpdateStateE.None);
            }
        }

        /// <summary>
        /// The timer tracks its own time through Update(); once that returns true, the timer is
        /// dropped so that AttackCooldownTimer is null again.
        /// </summary>
        internal void Update(float deltaTime)
        {
            if (AttackCooldownTimer != null)
            {
                if (AttackCooldownTimer.Update())
                {
                    AttackCooldownTimer = null;
                }
            }
        }

        /// <summary>
        /// Taken from MyPlace in the last next-fight response.
        /// </summary>
        internal int Place
        {
            get
            {
                return _nextEnemyData.CurrentValue == null ? NOT_PLACE : _nextEnemyData.CurrentValue.MyPlace;
            }
        }

        internal bool IsHasPlace
        {
            get
            {
                return Place != NOT_PLACE;
            }
        }

        /// <summary>
        /// True once any next-fight response has been parsed, even when MyPlace is NOT_PLACE.
        /// </summary>
        internal bool IsHasPlaceData
        {
            get
            {
                return _nextEnemyData != null && _nextEnemyData.CurrentValue != null;
            }
        }

        internal Yarx.Subjects.IUnityReadonlyBehavior<bool> IsAvailable
        {
            get
            {
                return _isAvailable;
            }
        }

        /// <summary>
        /// Calls made while a request is in flight are ignored; the reply is handled by
        /// OnUpdateRatingData.
        /// </summary>
        internal void UpdateRatingEntries()
        {
            Log("UpdateRatingData", _updateRatingDataState.CurrentValue);
            if (_updateRatingDataState.CurrentValue != UpdateStateE.InProcess)
            {
                _updateRatingDataState.OnNext(UpdateStateE.InProcess);
                ModelGame.I.Client.Server.RequestPost("incomeUrl", "pvp_rating_list", null, null, OnUpdateRatingData);
            }
        }

        /// <summary>
        /// Same guard as UpdateRatingEntries; the reply is handled by OnUpdateNextFightData.
        /// </summary>
        internal void UpdateNextFightData()
        {
            Log("UpdateNextFightData", _updateNextFightDataState.CurrentValue);
            if (_updateNextFightDataState.CurrentValue != UpdateStateE.InProcess)
            {
                _updateNextFightDataState.OnNext(UpdateStateE.InProcess);
                ModelGame.I.Client.Server.RequestPost("incomeUrl", "pvp_rating_next_fight", null, null, OnUpdateNextFightData);
            }
        }

        /// <summary>
        /// Keys that don't parse as integers and values that aren't dictionaries are skipped. Any
        /// exception sets Fail, and RatingEntries may then hold a partial list.
        /// </summary>
        private void OnUpdateRatingData(ServerCommand msg)
        {
            Log("OnUpdateRatingData", msg.Response);

            try
            {
                RatingEntries.Clear();
                foreach (var item in msg.ResponseData)
                {
                    // The parsed key only filters entries; the place stored in the row comes from
                    // the row's own "place" field.
                    int place = 0;
                    if (int.TryParse(item.Key, out place))
                    {
                        if (item.Value is Dictionary<string, object>)
                        {
                            RatingEntry data = new RatingEntry((Dictionary<string, object>)item.Value);

                            // When a uid appears twice, the first row is kept unless the later row
                            // gives a different place, in which case the later row replaces it.
                            RatingEntry prevData = RatingEntries.Find((x) => x.Uid == data.Uid);
                            if (prevData == null)
                            {
                                RatingEntries.Add(data);
                            }
                            else
                            {
                                if (prevData.Place != data.Place)
                                {
                                    RatingEntries.Remove(prevData);
                                    RatingEntries.Add(data);
                                }
                            }
                        }
                    }
                }

                // Sorting must come before padding, because each placeholder is inserted at index
                // place-1. For example, with RatingPvpMaxPlace 3 and rows at places 1 and 3, place
                // 2 is missing and is inserted at index 1, giving 1, 2, 3.
                RatingEntries.Sort((x, y) => x.Place.CompareTo(y.Place));

                int placeCount = ModelGame.I.ServerData.SettingsPvpRating.RatingPvpMaxPlace;
                var player = ModelGame.I.Player;
                string name = ModelGame.I.ServerData.SettingsPvpRating.ProxyOpponentName;
                string country = string.Empty;
                int flag = -1;
                int level = (int)player.Level.CurrentValue;

                for (int place = 1; place <= placeCount; ++place)
                {
                    var entry = RatingEntries.Find((x) => x.Place == place);
                    if (entry == null)
                    {
                        // Placeholders use the player's own ServerUid, the proxy opponent name,
                        // the player's level, no country, flag -1 and a count of 1.
                        RatingEntries.Insert(place-1, new RatingEntry(player.ServerUid, name, country, flag, level, place, 1));
                    }
                }

                _updateRatingDataState.OnNext(UpdateStateE.Success);
            }
            catch (Exception e)
            {
                Log("OnUpdateRatingData exception", e.MessageAndStacktraceWithInners());
                _updateRatingDataState.OnNext(UpdateStateE.Fail);
            }
        }

        /// <summary>
        /// Parses the reply and publishes it, then reads NextFightBonus. With the enemy place now
        /// known, that read draws and saves a bonus if none is held. Any parse error sets Fail and
        /// leaves the previous enemy data in place.
        /// </summary>
        private void OnUpdateNextFightData(ServerCommand msg)
        {
            Log("OnUpdateNextFightData", msg.Response);

            try
            {
                var nextEnemyData = new NextEnemyData(msg.Response);
                Log("OnUpdateNextFightData set new", nextEnemyData);
                _nextEnemyData.OnNext(nextEnemyData);

                // The getter is read only for its side effect of drawing and saving the bonus.
                Utils.DoNothing(NextFightBonus);

                // A player at place 1 has their cooldown dropped.
                if (nextEnemyData != null && nextEnemyData.MyPlace == 1)
                {
                    AttackCooldownTimer = null;
                }

                _updateNextFightDataState.OnNext(UpdateStateE.Success);
            }
            catch (Exception exception)
            {
                Log("EXCEPTION", exception.MessageAndStacktraceWithInners());
                _updateNextFightDataState.OnNext(UpdateStateE.Fail);
            }
        }

        internal Yarx.Subjects.IUnityReadonlyBehavior<UpdateStateE> UpdateNextFightDataState
        {
            get
            {
                return _updateNextFightDataState;
            }
        }

        internal Yarx.Subjects.IUnityReadonlyBehavior<UpdateStateE> UpdateRatingEntriesState
        {
            get
            {
                return _updateRatingDataState;
            }
        }

        /// <summary>
        /// Yields rows lazily in list order, which is ascending place after a rating update;
        /// changing RatingEntries during the enumeration makes the List enumerator throw.
        /// </summary>
        internal IEnumerable<RatingEntry> RatingFromTop
        {
            get
            {
                foreach (var entry in RatingEntries)
                {
                    yield return entry;
                }
            }
        }

        internal Yarx.Subjects.IUnityReadonlyBehavior<NextEnemyData> EnemyData
        {
            get
            {
                return _nextEnemyData;
            }
        }

        /// <summary>
        /// Parsed next-fight reply. RuleName and FightDone can be changed after parsing;
        /// OnFinishBattle sets FightDone after a win.
        /// </summary>
        internal class NextEnemyData
        {
            internal readonly int MyUid;
            internal readonly int MyPlace;
            internal readonly int EnemyUid;
            internal readonly int EnemyPlace;
            internal readonly int EnemyLevel;
            internal readonly string EnemyName;
            internal readonly string EnemyDataString;
            internal readonly Dictionary<string, object> EnemyData;
            internal readonly string EnemyCountry;
            internal readonly int EnemyFlag;
            internal string RuleName;
            internal bool FightDone;

            /// <summary>
            /// When there is no "enemy_place" key, there is no opponent: place, uid and flag are
            /// -1, the data fields are null and the name is empty. Parse errors are rethrown with
            /// the raw JSON attached.
            /// </summary>
            internal NextEnemyData(string json)
            {
                try
                {
                    var root = JsonUtils.DeserializeAlwaysDict(json);
                    MyUid = JsonUtils.JsonGetInt("uid", root);
                    MyPlace = JsonUtils.JsonGetInt("user_place", root);

                    bool enemyDataExists = root.ContainsKey("enemy_place");
                    if (enemyDataExists)
                    {
                        EnemyPlace = JsonUtils.JsonGetInt("enemy_place", root);
                        EnemyUid = JsonUtils.JsonGetInt("enemy", root);
                        EnemyDataString = JsonUtils.JsonGetString("enemy_data", root);
                        EnemyCountry = JsonUtils.JsonGetString("enemy_country", root);
                        // "enemy_data" is a nested JSON string, so it is deserialized separately.
                        // Name, level and flag are read from it, with level defaulting to 1 and
                        // flag to -1.
                        EnemyData = JsonUtils.DeserializeAlwaysDict(EnemyDataString);
                        EnemyName = Utils.UnEscape(JsonUtils.JsonGetString("name", EnemyData, string.Empty));
                        EnemyLevel = JsonUtils.JsonGetInt("level", EnemyData, 1);
                        EnemyFlag = JsonUtils.JsonGetInt("flag", EnemyData, -1);

                        // When the server names the player themselves as the opponent, the shown
                        // name becomes the proxy opponent name and the country and flag are
                        // cleared.
                        if (EnemyUid == MyUid)
                        {
                            EnemyName = ModelGame.I.ServerData.SettingsPvpRating.ProxyOpponentName;
                            EnemyCountry = string.Empty;
                            EnemyFlag = -1;
                        }
                    }
                    else
                    {
                        EnemyPlace = -1;
                        EnemyUid = -1;
                        EnemyDataString = null;
                        EnemyCountry = null;
                        EnemyData = null;
                        EnemyName = string.Empty;
                        EnemyFlag = -1;
                    }
                }
                catch(Exception e)
                {
                    throw new Exception(Utils.ParamsToString("NextEnemyData(string json) json=", json), e);
                }
            }

            /// <summary>
            /// Compares identity, places and the raw enemy data string; name, level and flag follow
            /// from that string. RuleName and FightDone are ignored, and other must not be null.
            /// </summary>
            internal bool IsSame(NextEnemyData other)
            {
                return(
                    MyUid == other.MyUid &&
                    MyPlace == other.MyPlace &&
                    EnemyUid == other.EnemyUid &&
                    EnemyPlace == other.EnemyPlace &&
                    EnemyDataString == other.EnemyDataString &&
                    EnemyCountry == other.EnemyCountry);
            }

            public override string ToString()
            {
                return
                    Utils.ParamsToString(
                    "MyUid", MyUid,
                    "MyPlace", MyPlace,
                    "EnemyUid", EnemyUid,
                    "EnemyPlace", EnemyPlace,
                    "EnemyCountry", EnemyCountry,
                    "EnemyDataString", EnemyDataString);
            }
        }

        /// <summary>
        /// Draws the bonus at most once while it stays non-null, records it as the previous bonus
        /// and saves both keys. If no bonus can be drawn (no enemy data or no eligible entry), it
        /// stays null, so every access tries again and removes the saved next-fight key.
        /// </summary>
        internal ForceOutPVPBonus NextFightBonus
        {
            get
            {
                if (_nextFightBonus == null)
                {
                    _nextFightBonus = GenNewNextFightBonus();

                    if (_nextFightBonus != null)
                    {
                        _prevFightBonusId = _nextFightBonus.Id;
                        ModelGame.I.Values.Set(JSON_KEY_PREV_FIGHT_BONUS, _prevFightBonusId);
                    }

                    Log("GENERATENEXTFIGHTBONUS", _nextFightBonus, ModelGame.I.Values.Get<int>(JSON_KEY_PREV_FIGHT_BONUS, 0));
                    SaveNextFightBonus();
                }

                return _nextFightBonus;
            }
        }

        /// <summary>
        /// Keeps the saved key in step with the field: the id is written when a bonus is set and
        /// the key is removed when it is null.
        /// </summary>
        private void SaveNextFightBonus()
        {
            if (_nextFightBonus != null)
            {
                ModelGame.I.Values.Set(JSON_KEY_NEXT_FIGHT_BONUS, _nextFightBonus.Id);
            }
            else
            {
                ModelGame.I.Values.Remove(JSON_KEY_NEXT_FIGHT_BONUS);
            }
        }

        /// <summary>
        /// Collects PlaceBonuses entries whose range holds the enemy place and that have a non-None
        /// type and positive probability, then picks one at random weighted by Probability. With no
        /// enemy, the place is -1 and only ranges that include -1 can match.
        /// </summary>
        private ForceOutPVPBonus GenNewNextFightBonus()
        {
            if (_nextEnemyData.CurrentValue == null) return null;

            int enemyPlace = _nextEnemyData.CurrentValue.EnemyPlace;
            List<ForceOutPVPBonus> bonuses = new List<ForceOutPVPBonus>();
            foreach (var placeBonus in ModelGame.I.ServerData.SettingsPvpRating.PlaceBonuses.Entries)
            {
                if (enemyPlace >= placeBonus.MinPlace && enemyPlace <= placeBonus.MaxPlace)
                {
                    if (placeBonus.Bonus != null &&
                        placeBonus.Bonus.BonusType != ForceOutPVPBonus.BonusTypeE.None &&
                        placeBonus.Bonus.Probability > 0)
                    {
                        bonuses.Add(placeBonus.Bonus);
                    }
                }
            }

            ForceOutPVPBonus bonus = null;
            if (bonuses.Count > 0)
            {
                // The previous bonus is removed only when another candidate exists. For example,
                // candidates with ids 1 and 2 and a previous id of 1 leave only id 2, while a sole
                // candidate with id 1 is kept.
                if (bonuses.Count > 1)
                {
                    if (bonuses.Find((x) => x.Id != _prevFightBonusId) != null)
                    {
                        int bonusesBeforeCount = bonuses.Count;
                        bonuses.RemoveAll((x) =>
                        {
                            return (x.Id == _prevFightBonusId);
                        });

                        Log("NEW bonuses COUNT", bonuses.Count, bonusesBeforeCount);
                    }
                }

                bonus = Utils.RandomSingle(bonuses, (x) => x.Probability);
            }

            return bonus;
        }

        /// <summary>
        /// Checks run in this order: the cheat check, the requirement that the current fight isn't
        /// done (this needs enemy data), the cooldown, and any weapon the bonus requires in the
        /// second weapon slot. Only then is the attack requested. Reading NextFightBonus here may
        /// draw the bonus.
        /// </summary>
        internal void StartFight()
        {
            if (!ModelGame.I.IsAllowBattleIfNotCheater())
            {
                return;
            }

            Invs.Inv(!_nextEnemyData.CurrentValue.FightDone, "!_nextEnemyData.CurrentValue.FightDone");

            // A timer that is already Done but not yet cleared by Update does not block the
            // attack.
            if (AttackCooldownTimer != null && !AttackCooldownTimer.Done)
            {
                return;
            }

            var bonus = NextFightBonus;
            if (bonus != null)
            {
                var secondWeapon = ModelGame.I.Player.SecondWeapon;

                if (bonus.BonusType == ForceOutPVPBonus.BonusTypeE.UseMachinegun)
                {
                    if (!IsWeaponInHand(secondWeapon, WeaponE.MachineGun))
                    {
                        GUIController.I.ShowSimpleMessage("ForceOutPVPNeedMachinegun");
                        return;
                    }
                }
                else if (bonus.BonusType == ForceOutPVPBonus.BonusTypeE.UseShotgun)
                {
                    if (!IsWeaponInHand(secondWeapon, WeaponE.Shotgun))
                    {
                        GUIController.I.ShowSimpleMessage("ForceOutPVPNeedShotgun");
                        return;
                    }
                }
                else if (bonus.BonusType == ForceOutPVPBonus.BonusTypeE.UseHeavygun)
                {
                    if (!IsWeaponInHand(secondWeapon, WeaponE.Heavygun))
                    {
                        GUIController.I.ShowSimpleMessage("ForceOutPVPNeedHeavygun");
                        return;
                    }
                }
            }

            ModelGame.I.Client.PVP.AttackOpponent(_nextEnemyData.CurrentValue.EnemyUid, -1, true, false);
        }

        /// <summary>
        /// A null weapon counts as not in hand.
        /// </summary>
        private static bool IsWeaponInHand(Item weapon, WeaponE weaponType)
        {
            return(weapon != null && weapon.GetWeaponType() == weaponType);
        }

        /// <summary>
        /// Builds the opponent from the stored enemy data dictionary. ReadUserData must succeed,
        /// and the opponent's PvP skill upgrades are cleared. The cooldown starts here, just before
        /// the fight, so an attack refused in StartFight doesn't use up the cooldown.
        /// </summary>
        internal void StartFightImpl(bool addAllAllies)
        {
            Invs.Inv(_nextEnemyData.CurrentValue != null, "_nextEnemyData.CurrentValue != null");
            NextEnemyData currentData = _nextEnemyData.CurrentValue;
            PlayerProxy.UserData userData = new PlayerProxy.UserData();
            Invs.Inv(PlayerProxy.ReadUserData(null, currentData.EnemyData, userData, addAllAllies), "PlayerProxy.ReadUserData(enemy_data, root, userData)", currentData.EnemyDataString);
            userData.Player.WeaponPvPSkillsUpgrades = null;

            StartAttackCooldownTimer();
            ModelGame.I.StartPvPFight(
                ModelGame.I.CurrentLocation,
                userData.Player,
                userData.AllyList,
                null,
                null,
                0,
                userData.Name,
                userData.Player.Level,
                Client.UserCountry,
                Client.UserFlagId,
                Client.UserId,
                currentData.EnemyCountry,
                currentData.EnemyUid,
                userData.FlagId,
                true,
                true,
                NextFightBonus);
        }

        /// <summary>
        /// Test battles are ignored. Only a won fight in this mode marks the fight done and drops
        /// the bonus, so a new bonus is drawn next time; a loss keeps the same bonus. This reads
        /// the current enemy data, so it expects that data to be set.
        /// </summary>
        private void OnFinishBattle(FinishBattle msg)
        {
            if (msg.IsTestBattle)
            {
                return;
            }

            if (msg.IsPVPBattle && msg.BattleData.IsForceOutPVP)
            {
                Log("msg.BattleData.IsForceOutPVP");
                if (msg.IsWin)
                {
                    _nextEnemyData.CurrentValue.FightDone = true;
                    _nextFightBonus = null;
                    SaveNextFightBonus();
                }
            }
        }

        internal Yarx.Subjects.IUnityReadonlyBehavior<UpdateStateE> UpdateFightsLogState
        {
            get
            {
                return _updateFightsLogState;
            }
        }

        /// <summary>
        /// Same in-flight guard as the other requests; the reply is handled by OnUpdateFightsLog.
        /// </summary>
        internal void UpdateFightsLog()
        {
            Log("UpdateFightsLog", _updateFightsLogState.CurrentValue);
            if (_updateFightsLogState.CurrentValue != UpdateStateE.InProcess)
            {
                _updateFightsLogState.OnNext(UpdateStateE.InProcess);
                ModelGame.I.Client.Server.RequestPost("incomeUrl", "get_pvp_rating_fights", null, null, OnUpdateFightsLog);
            }
        }

        /// <summary>
        /// An empty reply leaves the log empty and still sets Success. Each value under "fights" is
        /// cast to a dictionary by the foreach, so any other value type throws, sets Fail and
        /// leaves a partial log.
        /// </summary>
        private void OnUpdateFightsLog(ServerCommand msg)
        {
            Log("OnUpdateFightsLog", msg.Response);

            try
            {
                FightsLog.Clear();

                if (!string.IsNullOrEmpty(msg.Response))
                {
                    Dictionary<string, object> json = msg.ResponseData;

                    var fights = JsonUtils.JsonGetHashtableNT("fights", json);
                    if (fights != null)
                    {
                        foreach (Dictionary<string, object> fightJson in fights.Values)
                        {
                            FightsLog.Add(PVPLogRecord.CreateForceOutFromJson(WindowPVP.Tab.ForceOutFightLog, ModelGame.I.Client.PVP, fightJson));
                        }
                    }
                }

                _updateFightsLogState.OnNext(UpdateStateE.Success);
            }
            catch (Exception e)
            {
                Log("OnUpdateFightsLog exception", e.MessageAndStacktraceWithInners());
                _updateFightsLogState.OnNext(UpdateStateE.Fail);
            }
        }

        /// <summary>
        /// Returns the reward of the first range that holds a positive place and has a bonus item
        /// with a positive count. Failing that, it returns the first entry with MaxPlace 0 as the
        /// default, or null. For example, place 7 with ranges 1–3 and 4–10 returns the 4–10 reward,
        /// while place 0 goes straight to the default.
        /// </summary>
        internal System.Tuple<Item, int> GetPVPBonusForPlace(int place)
        {
            var bonuses = ModelGame.I.ServerData.SettingsPvpRating.PvpBonuses.Entries;

            if (place > 0)
            {
                foreach (var b in bonuses)
                {
                    if (place >= b.MinPlace && place <= b.MaxPlace && b.Bonus != null && b.Count > 0)
                    {
                        return System.Tuple.Create(b.Bonus, b.Count);
                    }
                }
            }

            // An entry with MaxPlace 0 can never match the loop above for a positive place, so it
            // only serves as this fallback.
            var defaultBonus = bonuses.Find((x) => x.MaxPlace == 0);
            if (defaultBonus != null && defaultBonus.Bonus != null && defaultBonus.Count > 0)
            {
                return System.Tuple.Create(defaultBonus.Bonus, defaultBonus.Count);
            }

            return null;
        }

        /// <summary>
        /// Builds a captain unit from the user data and an ordinary unit for each ally, copying
        /// uid, country, flag and name onto the captain and the rank onto allies that have one.
        /// Damages are recalculated before the viewer data is stored, and the data is stored before
        /// navigation fires so the view can read it.
        /// </summary>
        internal void ShowPVPInfoViewer(PlayerProxy.UserData userData, int uid, string country)
        {
            var targetUnitsList = new List<BattleUnitInfo>();
            var targetUnit = new ModelUnit(userData.Player, true, true, UnitInGroup.TypeE.Capitan, true);
            targetUnit.ServerUid = uid;
            targetUnit.Country = country;
            targetUnit._flagId = userData.FlagId;
            targetUnit.Name = userData.Name;
            targetUnit.SetUserName(userData.Name);
            targetUnitsList.Add(new BattleUnitInfo(targetUnit));
            foreach(var ally in userData.AllyList)
            {
                var allyModelUnit = new ModelUnit(ally.Item1, true, true, UnitInGroup.TypeE.Ordinary, true);
                if (ally.Item2 != null)
                {
                    allyModelUnit.Rank = ally.Item2;
                }
                targetUnitsList.Add(new BattleUnitInfo(allyModelUnit));
            }

            foreach (var unitInfo in targetUnitsList)
            {
                unitInfo.Unit.RecalculateDamages();
            }

            ModelGame.I.InfoViewerData = new PlayerInfoViewerData(targetUnitsList.ToArray());
            GameController.I.FireGotoPlayerInfoView();
        }

        /// <summary>
        /// A uid of 0 means the player themselves, read from the auth server uid; if that doesn't
        /// parse, TryParse leaves uid at 0.
        /// </summary>
        internal void ShowPVPInfoViewer(int uid, PVPRaitingRecord entry)
        {
            if (uid == 0)
            {
                int.TryParse(ModelGame.I.AuthServer.Uid, out uid);
            }

            ModelGame.I.Client.PVP.GetUserData(uid, entry);
        }

        /// <summary>
        /// A new timer is created on every call, and its length is the AttackCooldown setting.
        /// </summary>
        private void StartAttackCooldownTimer()
        {
            AttackCooldownTimer = TimeEvents.Main.CreateInternetTimeEvent();
            AttackCooldownTimer.Start(ModelGame.I.ServerData.SettingsPvpRating.AttackCooldown, null, null);
        }

        private const string JSON_KEY_ROOT = "forceoutpvp";
        private const string JSON_KEY_TIMER = "attackCooldownTimer";

        /// <summary>
        /// The root dictionary is always written; the timer key is added only while a cooldown
        /// exists.
        /// </summary>
        public void Write(JsonSaver save)
        {
            save = save.AddDict(JSON_KEY_ROOT);
            if (AttackCooldownTimer != null)
            {
                save.Add(JSON_KEY_TIMER, AttackCooldownTimer.GetSerializationString());
            }
        }

        /// <summary>
        /// Clears the timer first, so a save without the root dictionary or without a timer string
        /// leaves no cooldown.
        /// </summary>
        public void Read(Dictionary<string, object> json)
        {
            json = JsonUtils.JsonGetHashtableNT(JSON_KEY_ROOT, json);

            AttackCooldownTimer = null;

            if (json != null)
            {
                var aString = JsonUtils.JsonTryGet<string>(JSON_KEY_TIMER, json, string.Empty);
                if (!string.IsNullOrEmpty(aString))
                {
                    AttackCooldownTimer = TimeEvents.Main.CreateInternetTimeEvent();
                    AttackCooldownTimer.StartFromSerializationString(aString, false);
                }
            }
        }

        /// <summary>
        /// Returns false only when the cost can't be paid. It returns true without charging when
        /// the mode isn't open, when there is no timer, or when no time is left. The cost comes
        /// from the remaining time, converted by GetTimeCostInTimeOrDiamonds.
        /// </summary>
        internal bool BuyAttackCooldownTimer()
        {
            if (IsAvailable.CurrentValue && AttackCooldownTimer != null)
            {
                if (AttackCooldownTimer.TimeLeft.TotalSeconds > 0)
                {
                    var ts = AttackCooldownTimer.TimeLeft;
                    System.Tuple<Item, int> transaction = ModelGame.I.GetTimeCostInTimeOrDiamonds(ts);
                    ModelWarehouse.TakeResourceTransaction t = ModelGame.I.Warehouse.QueryTakeResources(transaction, "dontWait");

                    if (!t.IsCanBeDone)
                    {
                        return false;
                    }

                    t.Take();
                    AttackCooldownTimer = null;
                }
            }

            return true;
        }

        /// <summary>
        /// Text for places beyond the list; for example, RatingPvpMaxPlace 50 gives "50+".
        /// </summary>
        internal static string NAPlaceString()
        {
            int countOfPlaces = ModelGame.I.ServerData.SettingsPvpRating.RatingPvpMaxPlace;
            return countOfPlaces.ToString() + "+";
        }
    }
}
