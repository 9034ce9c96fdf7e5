/*
 * Holds the game-wide settings parsed from one hash: integer tuning values, ids of linked records,
 * price and reward arrays, float timing and layout values, link strings and a nested Embassy
 * block. Id fields are stored as raw ints and turned into records only when their property is
 * read, by a lookup in the matching Storage collection. IsAllLinksValid checks those same ids up
 * front. Embassy holds StorageResource entries, each an item id with a capacity, which validate
 * themselves through IIsAllLinksValid. Three constructors fill the same fields: a shallow copy,
 * the hash parser and one taking every value as an argument.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Main game settings: start, health regeneration, prices, limits, links, embassy.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// The store that every id link is resolved against. Properties read it on each call, so
        /// their results follow what the store holds at that moment.
        /// </summary>
        internal readonly Storage Storage;
        /// <summary>
        /// Each IntEx here is created by its field initializer before any constructor body runs.
        /// Constructors and private setters therefore only write Val and never replace the
        /// instance, and the copy constructor relies on this when it copies Val across.
        /// </summary>
        private readonly IntEx MinExeVersion_countable_helper__ = IntEx.Create();
        /// <summary>
        /// Plain int ids. They are resolved by the StartLocation, StartRank, MaxAllyRank and
        /// StartBonus properties and checked by IsAllLinksValid.
        /// </summary>
        private readonly int _StartLocation;
        private readonly int _StartRank;
        private readonly int _MaxAllyRank;
        private readonly int _StartBonus;
        private readonly IntEx CrystalAfterPreviousFullFinish_countable_helper__ = IntEx.Create();
        private readonly int _LearnFightLocation;
        private readonly IntEx LearnFightLocationFightCount_countable_helper__ = IntEx.Create();
        private readonly IntEx LearnTimeout_countable_helper__ = IntEx.Create();
        private readonly int _MeetingLocation;
        /// <summary>
        /// Zone names are kept as plain strings beside their location ids; nothing in this class
        /// resolves or checks them.
        /// </summary>
        internal readonly string MeetingLocationZoneName;
        private readonly int _MeetingHelicopter;
        private readonly int _AmbalLocation;
        internal readonly string AmbalZone;
        private readonly int _DominionLocation;
        internal readonly string DominionLocationZoneName;
        internal readonly bool DontSitOnStartLocation;
        private readonly IntEx EnergyCostFight_countable_helper__ = IntEx.Create();
        private readonly IntEx HpRegenPerMinute_countable_helper__ = IntEx.Create();
        /// <summary>
        /// Maps an item id to a count. The hash constructor fills the instance made here, while the
        /// copy and argument constructors replace it with the dictionary they receive.
        /// </summary>
        private readonly Dictionary<int, int> _HpRegenPrice = new Dictionary<int, int>();
        private readonly IntEx HpRegenPercentWhenGotoRefill_countable_helper__ = IntEx.Create();
        private readonly IntEx HpDecrementPercentAfterLose_countable_helper__ = IntEx.Create();
        internal readonly bool HpClearAfterFail;
        private readonly IntEx MaxTimePrice_countable_helper__ = IntEx.Create();
        private readonly IntEx PriceSearchHour_countable_helper__ = IntEx.Create();
        private readonly IntEx MaxBuildSquadCount_countable_helper__ = IntEx.Create();
        /// <summary>
        /// These array fields are not readonly, but only constructors assign them, and the
        /// properties hand out the stored arrays themselves.
        /// </summary>
        private PriceCount[] _SecondBuildGroupPrice;
        private PriceCount[] _RocketPrice;
        private PriceCount[] _MiniGameStartPrice;
        private PriceCount[] _MiniGameHackPrice;
        private readonly IntEx PuzzleHelpPrice_countable_helper__ = IntEx.Create();
        private readonly IntEx ResearchPriceDiscount_countable_helper__ = IntEx.Create();
        private ItemCount[] _ResourcesLimit;
        private readonly IntEx MinesUpdateTime_countable_helper__ = IntEx.Create();
        private readonly IntEx MapResourcesIndicator_countable_helper__ = IntEx.Create();
        private readonly IntEx QuestDropBonus_countable_helper__ = IntEx.Create();
        private readonly IntEx OrdealPointsMinusPerLevel_countable_helper__ = IntEx.Create();
        private readonly IntEx ExplorationLevel_countable_helper__ = IntEx.Create();
        private KeyValueInt[] _LocationWinsReward;
        /// <summary>
        /// Floats are read with 0.0f as their fallback and are stored without an IntEx wrapper.
        /// </summary>
        internal readonly float DropLifeTime;
        internal readonly float DropLifeCritTime;
        private ItemCount[] _DaysReward;
        private DaysSuperRewardInfo[] _DaysSuperRewardItems;
        private readonly IntEx PeriodGameStartMinutes_countable_helper__ = IntEx.Create();
        private KeyValueInt[] _ExitNotifications;
        private readonly IntEx ShowFaqLevel_countable_helper__ = IntEx.Create();
        private readonly IntEx TestFightsMinVipLevel_countable_helper__ = IntEx.Create();
        private readonly int _ComputerSoundProfile;
        internal readonly float ButtonMargin;
        internal readonly float OutlineWidth;
        /// <summary>
        /// The hash constructor always builds this, from an empty hash when the section is absent;
        /// the other constructors store whatever they are given.
        /// </summary>
        internal readonly Embassy EmbassySetting;
        internal readonly string AndroidRateUrl;
        internal readonly string AndroidUrlCommunity;
        internal readonly string FacebookLink;
        internal readonly string TextbookLink;
        internal readonly string UrlNews;
        internal readonly string UrlNoviceFaq;
        internal readonly string Evolution2Url;
        internal readonly string Evolution2BaseZoneName;
        private readonly int _Evolution2Dialog;

        /// <summary>
        /// Shallow copy. IntEx values are copied into this instance's own IntEx objects, but the
        /// dictionary, every array, the Embassy object and all strings are the same references as
        /// in other.
        /// </summary>
        internal Settings(Settings other)
        {
            Storage = other.Storage;
            MinExeVersion_countable_helper__.Val = other.MinExeVersion_countable_helper__.Val;
            _StartLocation = other._StartLocation;
            _StartRank = other._StartRank;
            _MaxAllyRank = other._MaxAllyRank;
            _StartBonus = other._StartBonus;
            CrystalAfterPreviousFullFinish_countable_helper__.Val = other.CrystalAfterPreviousFullFinish_countable_helper__.Val;
            _LearnFightLocation = other._LearnFightLocation;
            LearnFightLocationFightCount_countable_helper__.Val = other.LearnFightLocationFightCount_countable_helper__.Val;
            LearnTimeout_countable_helper__.Val = other.LearnTimeout_countable_helper__.Val;
            _MeetingLocation = other._MeetingLocation;
            MeetingLocationZoneName = other.MeetingLocationZoneName;
            _MeetingHelicopter = other._MeetingHelicopter;
            _AmbalLocation = other._AmbalLocation;
            AmbalZone = other.AmbalZone;
            _DominionLocation = other._DominionLocation;
            DominionLocationZoneName = other.DominionLocationZoneName;
            DontSitOnStartLocation = other.DontSitOnStartLocation;
            EnergyCostFight_countable_helper__.Val = other.EnergyCostFight_countable_helper__.Val;
            HpRegenPerMinute_countable_helper__.Val = other.HpRegenPerMinute_countable_helper__.Val;
            // Replaces the dictionary made by the field initializer, so both instances now share
            // one dictionary and a change made through either is seen by both.
            _HpRegenPrice = other._HpRegenPrice;
            HpRegenPercentWhenGotoRefill_countable_helper__.Val = other.HpRegenPercentWhenGotoRefill_countable_helper__.Val;
            HpDecrementPercentAfterLose_countable_helper__.Val = other.HpDecrementPercentAfterLose_countable_helper__.Val;
            HpClearAfterFail = other.HpClearAfterFail;
            MaxTimePrice_countable_helper__.Val = other.MaxTimePrice_countable_helper__.Val;
            PriceSearchHour_countable_helper__.Val = other.PriceSearchHour_countable_helper__.Val;
            MaxBuildSquadCount_countable_helper__.Val = other.MaxBuildSquadCount_countable_helper__.Val;
            // The price and reward arrays are shared as well; copying an instance does not copy
            // their elements.
            _SecondBuildGroupPrice = other._SecondBuildGroupPrice;
            _RocketPrice = other._RocketPrice;
            _MiniGameStartPrice = other._MiniGameStartPrice;
            _MiniGameHackPrice = other._MiniGameHackPrice;
            PuzzleHelpPrice_countable_helper__.Val = other.PuzzleHelpPrice_countable_helper__.Val;
            ResearchPriceDiscount_countable_helper__.Val = other.ResearchPriceDiscount_countable_helper__.Val;
            _ResourcesLimit = other._ResourcesLimit;
            MinesUpdateTime_countable_helper__.Val = other.MinesUpdateTime_countable_helper__.Val;
            MapResourcesIndicator_countable_helper__.Val = other.MapResourcesIndicator_countable_helper__.Val;
            QuestDropBonus_countable_helper__.Val = other.QuestDropBonus_countable_helper__.Val;
            OrdealPointsMinusPerLevel_countable_helper__.Val = other.OrdealPointsMinusPerLevel_countable_helper__.Val;
            ExplorationLevel_countable_helper__.Val = other.ExplorationLevel_countable_helper__.Val;
            _LocationWinsReward = other._LocationWinsReward;
            DropLifeTime = other.DropLifeTime;
            DropLifeCritTime = other.DropLifeCritTime;
            _DaysReward = other._DaysReward;
            _DaysSuperRewardItems = other._DaysSuperRewardItems;
            PeriodGameStartMinutes_countable_helper__.Val = other.PeriodGameStartMinutes_countable_helper__.Val;
            _ExitNotifications = other._ExitNotifications;
            ShowFaqLevel_countable_helper__.Val = other.ShowFaqLevel_countable_helper__.Val;
            TestFightsMinVipLevel_countable_helper__.Val = other.TestFightsMinVipLevel_countable_helper__.Val;
            _ComputerSoundProfile = other._ComputerSoundProfile;
            ButtonMargin = other.ButtonMargin;
            OutlineWidth = other.OutlineWidth;
            // The Embassy object, with its StorageResource entries, is shared rather than rebuilt.
            EmbassySetting = other.EmbassySetting;
            AndroidRateUrl = other.AndroidRateUrl;
            AndroidUrlCommunity = other.AndroidUrlCommunity;
            FacebookLink = other.FacebookLink;
            TextbookLink = other.TextbookLink;
            UrlNews = other.UrlNews;
            UrlNoviceFaq = other.UrlNoviceFaq;
            Evolution2Url = other.Evolution2Url;
            Evolution2BaseZoneName = other.Evolution2BaseZoneName;
            _Evolution2Dialog = other._Evolution2Dialog;
        }

        /// <summary>
        /// Parses every setting from hash. Integers kept in an IntEx go through
        /// JsonUtils.JsonGetInt, and the rest go through GetValues.Get, each with a fallback of 0,
        /// false, 0.0f or string.Empty passed as the last argument.
        /// </summary>
        internal Settings(Storage storage, Dictionary<string, object> hash)
        {
            Storage = storage;
            // Built with a null first argument; this one reader serves every Get and GetArray call
            // below.
            var getValues = new JsonUtils.GetValues(null, hash);
            MinExeVersion_countable_helper__.Val = JsonUtils.JsonGetInt("minExeVersion", hash, 0);
            // A missing id key leaves 0, which is then looked up and validated like any other id.
            // Parsing itself checks no links.
            getValues.Get(out _StartLocation, "startLocation", 0);
            getValues.Get(out _StartRank, "startRank", 0);
            getValues.Get(out _MaxAllyRank, "maxAllyRank", 0);
            getValues.Get(out _StartBonus, "startBonus", 0);
            CrystalAfterPreviousFullFinish_countable_helper__.Val = JsonUtils.JsonGetInt("crystalAfterPreviousFullFinish", hash, 0);
            getValues.Get(out _LearnFightLocation, "learnFightLocation", 0);
            LearnFightLocationFightCount_countable_helper__.Val = JsonUtils.JsonGetInt("learnFightLocationFightCount", hash, 0);
            LearnTimeout_countable_helper__.Val = JsonUtils.JsonGetInt("learnTimeout", hash, 0);
            getValues.Get(out _MeetingLocation, "meetingLocation", 0);
            // Zone names fall back to string.Empty when their key is absent.
            getValues.Get(out MeetingLocationZoneName, "meetingLocationZoneName", string.Empty);
            getValues.Get(out _MeetingHelicopter, "meetingHelicopter", 0);
            getValues.Get(out _AmbalLocation, "ambalLocation", 0);
            getValues.Get(out AmbalZone, "ambalZone", string.Empty);
            getValues.Get(out _DominionLocation, "dominionLocation", 0);
            getValues.Get(out DominionLocationZoneName, "dominionLocationZoneName", string.Empty);
            // Booleans fall back to false, so an absent "dontSitOnStartLocation" or
            // "hpClearAfterFail" reads as false.
            getValues.Get(out DontSitOnStartLocation, "dontSitOnStartLocation", false);
            EnergyCostFight_countable_helper__.Val = JsonUtils.JsonGetInt("energyCostFight", hash, 0);
            HpRegenPerMinute_countable_helper__.Val = JsonUtils.JsonGetInt("hpRegenPerMinute", hash, 0);
            // This call takes the existing dictionary instead of an out variable, so it works on
            // the instance the field initializer created.
            getValues.Get(_HpRegenPrice, "hpRegenPrice");
            HpRegenPercentWhenGotoRefill_countable_helper__.Val = JsonUtils.JsonGetInt("hpRegenPercentWhenGotoRefill", hash, 0);
            HpDecrementPercentAfterLose_countable_helper__.Val = JsonUtils.JsonGetInt("hpDecrementPercentAfterLose", hash, 0);
            getValues.Get(out HpClearAfterFail, "hpClearAfterFail", false);
            MaxTimePrice_countable_helper__.Val = JsonUtils.JsonGetInt("maxTimePrice", hash, 0);
            PriceSearchHour_countable_helper__.Val = JsonUtils.JsonGetInt("priceSearchHour", hash, 0);
            MaxBuildSquadCount_countable_helper__.Val = JsonUtils.JsonGetInt("maxBuildSquadCount", hash, 0);
            // Each array entry is kept only if StorageBase.IsValidVersionFilter accepts it, and is
            // then turned into a PriceCount bound to storage. The same pattern builds the
            // ItemCount, KeyValueInt and DaysSuperRewardInfo arrays further down.
            _SecondBuildGroupPrice = getValues.GetArray("secondBuildGroupPrice", StorageBase.IsValidVersionFilter, objHash => new PriceCount(storage, objHash));
            _RocketPrice = getValues.GetArray("rocketPrice", StorageBase.IsValidVersionFilter, objHash => new PriceCount(storage, objHash));
            _MiniGameStartPrice = getValues.GetArray("miniGameStartPrice", StorageBase.IsValidVersionFilter, objHash => new PriceCount(storage, objHash));
            _MiniGameHackPrice = getValues.GetArray("miniGameHackPrice", StorageBase.IsValidVersionFilter, objHash => new PriceCount(storage, objHash));
            PuzzleHelpPrice_countable_helper__.Val = JsonUtils.JsonGetInt("puzzleHelpPrice", hash, 0);
            ResearchPriceDiscount_countable_helper__.Val = JsonUtils.JsonGetInt("researchPriceDiscount", hash, 0);
            _ResourcesLimit = getValues.GetArray("resourcesLimit", StorageBase.IsValidVersionFilter, objHash => new ItemCount(storage, objHash));
            MinesUpdateTime_countable_helper__.Val = JsonUtils.JsonGetInt("minesUpdateTime", hash, 0);
            MapResourcesIndicator_countable_helper__.Val = JsonUtils.JsonGetInt("mapResourcesIndicator", hash, 0);
            QuestDropBonus_countable_helper__.Val = JsonUtils.JsonGetInt("questDropBonus", hash, 0);
            OrdealPointsMinusPerLevel_countable_helper__.Val = JsonUtils.JsonGetInt("ordealPointsMinusPerLevel", hash, 0);
            ExplorationLevel_countable_helper__.Val = JsonUtils.JsonGetInt("explorationLevel", hash, 0);
            _LocationWinsReward = getValues.GetArray("locationWinsReward", StorageBase.IsValidVersionFilter, objHash => new KeyValueInt(storage, objHash));
            // Drop lifetimes are floats with 0.0f as fallback.
            getValues.Get(out DropLifeTime, "dropLifeTime", 0.0f);
            getValues.Get(out DropLifeCritTime, "dropLifeCritTime", 0.0f);
            _DaysReward = getValues.GetArray("daysReward", StorageBase.IsValidVersionFilter, objHash => new ItemCount(storage, objHash));
            // Uses the same filter and storage binding as the arrays above, with
            // DaysSuperRewardInfo as the element type.
            _DaysSuperRewardItems = getValues.GetArray("daysSuperRewardItems", StorageBase.IsValidVersionFilter, objHash => new DaysSuperRewardInfo(storage, objHash));
            PeriodGameStartMinutes_countable_helper__.Val = JsonUtils.JsonGetInt("periodGameStartMinutes", hash, 0);
            _ExitNotifications = getValues.GetArray("exitNotifications", StorageBase.IsValidVersionFilter, objHash => new KeyValueInt(storage, objHash));
            ShowFaqLevel_countable_helper__.Val = JsonUtils.JsonGetInt("showFaqLevel", hash, 0);
            TestFightsMinVipLevel_countable_helper__.Val = JsonUtils.JsonGetInt("testFightsMinVipLevel", hash, 0);
            getValues.Get(out _ComputerSoundProfile, "computerSoundProfile", 0);
            getValues.Get(out ButtonMargin, "buttonMargin", 0.0f);
            getValues.Get(out OutlineWidth, "outlineWidth", 0.0f);
            {
                Dictionary<string, object> embassySettingHash;
                getValues.Get(out embassySettingHash, "embassySetting");
                // A missing section becomes an empty dictionary, so Embassy's own fallbacks apply:
                // every limit is 0, every string is empty, and every StorageResource has id 0 and
                // capacity 0.
                EmbassySetting = new Embassy(storage, embassySettingHash ?? new Dictionary<string, object>());
            }
            // Link strings fall back to string.Empty, and nothing here checks their format.
            getValues.Get(out AndroidRateUrl, "androidRateUrl", string.Empty);
            getValues.Get(out AndroidUrlCommunity, "androidUrlCommunity", string.Empty);
            getValues.Get(out FacebookLink, "facebookLink", string.Empty);
            getValues.Get(out TextbookLink, "textbookLink", string.Empty);
            getValues.Get(out UrlNews, "urlNews", string.Empty);
            getValues.Get(out UrlNoviceFaq, "urlNoviceFaq", string.Empty);
            getValues.Get(out Evolution2Url, "evolution2Url", string.Empty);
            getValues.Get(out Evolution2BaseZoneName, "evolution2BaseZoneName", string.Empty);
            getValues.Get(out _Evolution2Dialog, "evolution2Dialog", 0);
        }

        /// <summary>
        /// Takes every value as an argument, in field order. IntEx-backed values go through the
        /// private setters, while ids, strings, arrays, the dictionary and Embassy are stored as
        /// passed, with no null checks.
        /// </summary>
        internal Settings(
            Storage storage,
            int MinExeVersion_,
            int StartLocation_,
            int StartRank_,
            int MaxAllyRank_,
            int StartBonus_,
            int CrystalAfterPreviousFullFinish_,
            int LearnFightLocation_,
            int LearnFightLocationFightCount_,
            int LearnTimeout_,
            int MeetingLocation_,
            string MeetingLocationZoneName_,
            int MeetingHelicopter_,
            int AmbalLocation_,
            string AmbalZone_,
            int DominionLocation_,
            string DominionLocationZoneName_,
            bool DontSitOnStartLocation_,
            int EnergyCostFight_,
            int HpRegenPerMinute_,
            Dictionary<int, int> HpRegenPrice_,
            int HpRegenPercentWhenGotoRefill_,
            int HpDecrementPercentAfterLose_,
            bool HpClearAfterFail_,
            int MaxTimePrice_,
            int PriceSearchHour_,
            int MaxBuildSquadCount_,
            PriceCount[] SecondBuildGroupPrice_,
            PriceCount[] RocketPrice_,
            PriceCount[] MiniGameStartPrice_,
            PriceCount[] MiniGameHackPrice_,
            int PuzzleHelpPrice_,
            int ResearchPriceDiscount_,
            ItemCount[] ResourcesLimit_,
            int MinesUpdateTime_,
            int MapResourcesIndicator_,
            int QuestDropBonus_,
            int OrdealPointsMinusPerLevel_,
            int ExplorationLevel_,
            KeyValueInt[] LocationWinsReward_,
            float DropLifeTime_,
            float DropLifeCritTime_,
            ItemCount[] DaysReward_,
            DaysSuperRewardInfo[] DaysSuperRewardItems_,
            int PeriodGameStartMinutes_,
            KeyValueInt[] ExitNotifications_,
            int ShowFaqLevel_,
            int TestFightsMinVipLevel_,
            int ComputerSoundProfile_,
            float ButtonMargin_,
            float OutlineWidth_,
            Embassy EmbassySetting_,
            string AndroidRateUrl_,
            string AndroidUrlCommunity_,
            string FacebookLink_,
            string TextbookLink_,
            string UrlNews_,
            string UrlNoviceFaq_,
            string Evolution2Url_,
            string Evolution2BaseZoneName_,
            int Evolution2Dialog_)
        {
            Storage = storage;
            // The private setter writes into the IntEx made by the field initializer, which
            // already exists when this body runs.
            MinExeVersion = MinExeVersion_;
            _StartLocation = StartLocation_;
            _StartRank = StartRank_;
            _MaxAllyRank = MaxAllyRank_;
            _StartBonus = StartBonus_;
            CrystalAfterPreviousFullFinish = CrystalAfterPreviousFullFinish_;
            _LearnFightLocation = LearnFightLocation_;
            LearnFightLocationFightCount = LearnFightLocationFightCount_;
            LearnTimeout = LearnTimeout_;
            _MeetingLocation = MeetingLocation_;
            MeetingLocationZoneName = MeetingLocationZoneName_;
            _MeetingHelicopter = MeetingHelicopter_;
            _AmbalLocation = AmbalLocation_;
            AmbalZone = AmbalZone_;
            _DominionLocation = DominionLocation_;
            DominionLocationZoneName = DominionLocationZoneName_;
            DontSitOnStartLocation = DontSitOnStartLocation_;
            EnergyCostFight = EnergyCostFight_;
            HpRegenPerMinute = HpRegenPerMinute_;
            // Stored as given. A null here makes HpRegenPrice throw a NullReferenceException on
            // its first enumeration, since the foreach reads the field directly.
            _HpRegenPrice = HpRegenPrice_;
            HpRegenPercentWhenGotoRefill = HpRegenPercentWhenGotoRefill_;
            HpDecrementPercentAfterLose = HpDecrementPercentAfterLose_;
            HpClearAfterFail = HpClearAfterFail_;
            MaxTimePrice = MaxTimePrice_;
            PriceSearchHour = PriceSearchHour_;
            MaxBuildSquadCount = MaxBuildSquadCount_;
            // Arrays are kept by reference, so a caller that later writes into an array it passed
            // changes these settings.
            _SecondBuildGroupPrice = SecondBuildGroupPrice_;
            _RocketPrice = RocketPrice_;
            _MiniGameStartPrice = MiniGameStartPrice_;
            _MiniGameHackPrice = MiniGameHackPrice_;
            PuzzleHelpPrice = PuzzleHelpPrice_;
            ResearchPriceDiscount = ResearchPriceDiscount_;
            _ResourcesLimit = ResourcesLimit_;
            MinesUpdateTime = MinesUpdateTime_;
            MapResourcesIndicator = MapResourcesIndicator_;
            QuestDropBonus = QuestDropBonus_;
            OrdealPointsMinusPerLevel = OrdealPointsMinusPerLevel_;
            ExplorationLevel = ExplorationLevel_;
            _LocationWinsReward = LocationWinsReward_;
            DropLifeTime = DropLifeTime_;
            DropLifeCritTime = DropLifeCritTime_;
            _DaysReward = DaysReward_;
            _DaysSuperRewardItems = DaysSuperRewardItems_;
            PeriodGameStartMinutes = PeriodGameStartMinutes_;
            _ExitNotifications = ExitNotifications_;
            ShowFaqLevel = ShowFaqLevel_;
            TestFightsMinVipLevel = TestFightsMinVipLevel_;
            _ComputerSoundProfile = ComputerSoundProfile_;
            ButtonMargin = ButtonMargin_;
            OutlineWidth = OutlineWidth_;
            // Stored as passed, so a null argument leaves EmbassySetting null, unlike the hash
            // constructor.
            EmbassySetting = EmbassySetting_;
            AndroidRateUrl = AndroidRateUrl_;
            AndroidUrlCommunity = AndroidUrlCommunity_;
            FacebookLink = FacebookLink_;
            TextbookLink = TextbookLink_;
            UrlNews = UrlNews_;
            UrlNoviceFaq = UrlNoviceFaq_;
            Evolution2Url = Evolution2Url_;
            Evolution2BaseZoneName = Evolution2BaseZoneName_;
            _Evolution2Dialog = Evolution2Dialog_;
        }

        /// <summary>
        /// Each int property of this shape reads through its IntEx. The setter is private, so the
        /// value changes only inside the constructors.
        /// </summary>
        internal int MinExeVersion
        {
            get { return MinExeVersion_countable_helper__.Val; }
            private set { MinExeVersion_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Looks up the stored id in Storage.Locations on every read, with the string argument
        /// naming the setting. The other record-typed properties below follow the same pattern,
        /// each against its own collection.
        /// </summary>
        internal Location StartLocation
        {
            get { return Utils.GetFrom(Storage.Locations, _StartLocation, "StartLocation"); }
        }

        internal PlayerRank StartRank
        {
            // StartRank and MaxAllyRank both resolve in Storage.PlayerRanks, each from its own id.
            get { return Utils.GetFrom(Storage.PlayerRanks, _StartRank, "StartRank"); }
        }

        internal PlayerRank MaxAllyRank
        {
            get { return Utils.GetFrom(Storage.PlayerRanks, _MaxAllyRank, "MaxAllyRank"); }
        }

        internal Bonus StartBonus
        {
            get { return Utils.GetFrom(Storage.Bonus, _StartBonus, "StartBonus"); }
        }

        internal int CrystalAfterPreviousFullFinish
        {
            get { return CrystalAfterPreviousFullFinish_countable_helper__.Val; }
            private set { CrystalAfterPreviousFullFinish_countable_helper__.Val = value; }
        }

        /// <summary>
        /// A location link separate from StartLocation; LearnFightLocationFightCount and
        /// LearnTimeout beside it are plain IntEx-backed ints.
        /// </summary>
        internal Location LearnFightLocation
        {
            get { return Utils.GetFrom(Storage.Locations, _LearnFightLocation, "LearnFightLocation"); }
        }

        internal int LearnFightLocationFightCount
        {
            get { return LearnFightLocationFightCount_countable_helper__.Val; }
            private set { LearnFightLocationFightCount_countable_helper__.Val = value; }
        }

        internal int LearnTimeout
        {
            get { return LearnTimeout_countable_helper__.Val; }
            private set { LearnTimeout_countable_helper__.Val = value; }
        }

        internal Location MeetingLocation
        {
            get { return Utils.GetFrom(Storage.Locations, _MeetingLocation, "MeetingLocation"); }
        }

        /// <summary>
        /// Resolved in Storage.Helicopters, the only setting linked to that collection.
        /// </summary>
        internal Helicopters MeetingHelicopter
        {
            get { return Utils.GetFrom(Storage.Helicopters, _MeetingHelicopter, "MeetingHelicopter"); }
        }

        internal Location AmbalLocation
        {
            get { return Utils.GetFrom(Storage.Locations, _AmbalLocation, "AmbalLocation"); }
        }

        internal Location DominionLocation
        {
            get { return Utils.GetFrom(Storage.Locations, _DominionLocation, "DominionLocation"); }
        }

        internal int EnergyCostFight
        {
            get { return EnergyCostFight_countable_helper__.Val; }
            private set { EnergyCostFight_countable_helper__.Val = value; }
        }

        internal int HpRegenPerMinute
        {
            get { return HpRegenPerMinute_countable_helper__.Val; }
            private set { HpRegenPerMinute_countable_helper__.Val = value; }
        }

        /// <summary>
        /// An iterator: nothing runs until it is enumerated, and each enumeration reads the
        /// dictionary as it stands then. An entry 5 → 10 yields a tuple of Storage.Items[5] and 10.
        /// </summary>
        internal IEnumerable<Tuple<Item, int>> HpRegenPrice
        {
            get
            {
                // Keys go through the Storage.Items indexer directly rather than Utils.GetFrom.
                foreach (var kv in _HpRegenPrice)
                    yield return Tuple.Create(Storage.Items[kv.Key], kv.Value);
            }
        }

        /// <summary>
        /// No range check is made in this class on percentages or counts like this one; whatever
        /// value the constructor stored, negatives included, is returned as is.
        /// </summary>
        internal int HpRegenPercentWhenGotoRefill
        {
            get { return HpRegenPercentWhenGotoRefill_countable_helper__.Val; }
            private set { HpRegenPercentWhenGotoRefill_countable_helper__.Val = value; }
        }

        internal int HpDecrementPercentAfterLose
        {
            get { return HpDecrementPercentAfterLose_countable_helper__.Val; }
            private set { HpDecrementPercentAfterLose_countable_helper__.Val = value; }
        }

        internal int MaxTimePrice
        {
            get { return MaxTimePrice_countable_helper__.Val; }
            private set { MaxTimePrice_countable_helper__.Val = value; }
        }

        internal int PriceSearchHour
        {
            get { return PriceSearchHour_countable_helper__.Val; }
            private set { PriceSearchHour_countable_helper__.Val = value; }
        }

        internal int MaxBuildSquadCount
        {
            get { return MaxBuildSquadCount_countable_helper__.Val; }
            private set { MaxBuildSquadCount_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Returns the stored array itself. A caller writing into it changes it for this instance
        /// and for any copy that shares it.
        /// </summary>
        internal PriceCount[] SecondBuildGroupPrice
        {
            get { return _SecondBuildGroupPrice; }
        }

        internal PriceCount[] RocketPrice
        {
            get { return _RocketPrice; }
        }

        internal PriceCount[] MiniGameStartPrice
        {
            get { return _MiniGameStartPrice; }
        }

        internal PriceCount[] MiniGameHackPrice
        {
            get { return _MiniGameHackPrice; }
        }

        internal int PuzzleHelpPrice
        {
            get { return PuzzleHelpPrice_countable_helper__.Val; }
            private set { PuzzleHelpPrice_countable_helper__.Val = value; }
        }

        internal int ResearchPriceDiscount
        {
            get { return ResearchPriceDiscount_countable_helper__.Val; }
            private set { ResearchPriceDiscount_countable_helper__.Val = value; }
        }

        internal ItemCount[] ResourcesLimit
        {
            get { return _ResourcesLimit; }
        }

        internal int MinesUpdateTime
        {
            get { return MinesUpdateTime_countable_helper__.Val; }
            private set { MinesUpdateTime_countable_helper__.Val = value; }
        }

        internal int MapResourcesIndicator
        {
            get { return MapResourcesIndicator_countable_helper__.Val; }
            private set { MapResourcesIndicator_countable_helper__.Val = value; }
        }

        internal int QuestDropBonus
        {
            get { return QuestDropBonus_countable_helper__.Val; }
            private set { QuestDropBonus_countable_helper__.Val = value; }
        }

        internal int OrdealPointsMinusPerLevel
        {
            get { return OrdealPointsMinusPerLevel_countable_helper__.Val; }
            private set { OrdealPointsMinusPerLevel_countable_helper__.Val = value; }
        }

        internal int ExplorationLevel
        {
            get { return ExplorationLevel_countable_helper__.Val; }
            private set { ExplorationLevel_countable_helper__.Val = value; }
        }

        internal KeyValueInt[] LocationWinsReward
        {
            get { return _LocationWinsReward; }
        }

        internal ItemCount[] DaysReward
        {
            get { return _DaysReward; }
        }

        internal DaysSuperRewardInfo[] DaysSuperRewardItems
        {
            get { return _DaysSuperRewardItems; }
        }

        internal int PeriodGameStartMinutes
        {
            get { return PeriodGameStartMinutes_countable_helper__.Val; }
            private set { PeriodGameStartMinutes_countable_helper__.Val = value; }
        }

        internal KeyValueInt[] ExitNotifications
        {
            get { return _ExitNotifications; }
        }

        internal int ShowFaqLevel
        {
            get { return ShowFaqLevel_countable_helper__.Val; }
            private set { ShowFaqLevel_countable_helper__.Val = value; }
        }

        internal int TestFightsMinVipLevel
        {
            get { return TestFightsMinVipLevel_countable_helper__.Val; }
            private set { TestFightsMinVipLevel_countable_helper__.Val = value; }
        }

        /// <summary>
        /// Looked up in Storage.SoundProfiles and, like the other record properties, resolved anew
        /// on each read.
        /// </summary>
        internal SoundProfile ComputerSoundProfile
        {
            get { return Utils.GetFrom(Storage.SoundProfiles, _ComputerSoundProfile, "ComputerSoundProfile"); }
        }

        /// <summary>
        /// Resolved in Storage.Dialogs, the only dialog link among the settings.
        /// </summary>
        internal Dialog Evolution2Dialog
        {
            get { return Utils.GetFrom(Storage.Dialogs, _Evolution2Dialog, "Evolution2Dialog"); }
        }

        /// <summary>
        /// Prints ids rather than resolved records, so it performs no Storage lookup;
        /// EmbassySetting is passed to Utils.ToString as an object.
        /// </summary>
        public override string ToString()
        {
            // Placeholders run from 0 to 59 and must stay in step with the 60 arguments that
            // follow. Adding a setting means adding a placeholder and an argument at the same
            // position.
            return string.Format("MinExeVersion={0}, StartLocation={1}, StartRank={2}, MaxAllyRank={3}, StartBonus={4}, CrystalAfterPreviousFullFinish={5}, LearnFightLocation={6}, LearnFightLocationFightCount={7}, LearnTimeout={8}, MeetingLocation={9}, MeetingLocationZoneName={10}, MeetingHelicopter={11}, AmbalLocation={12}, AmbalZone={13}, DominionLocation={14}, DominionLocationZoneName={15}, DontSitOnStartLocation={16}, EnergyCostFight={17}, HpRegenPerMinute={18}, HpRegenPrice={19}, HpRegenPercentWhenGotoRefill={20}, HpDecrementPercentAfterLose={21}, HpClearAfterFail={22}, MaxTimePrice={23}, PriceSearchHour={24}, MaxBuildSquadCount={25}, SecondBuildGroupPrice={26}, RocketPrice={27}, MiniGameStartPrice={28}, MiniGameHackPrice={29}, PuzzleHelpPrice={30}, ResearchPriceDiscount={31}, ResourcesLimit={32}, MinesUpdateTime={33}, MapResourcesIndicator={34}, QuestDropBonus={35}, OrdealPointsMinusPerLevel={36}, ExplorationLevel={37}, LocationWinsReward={38}, DropLifeTime={39}, DropLifeCritTime={40}, DaysReward={41}, DaysSuperRewardItems={42}, PeriodGameStartMinutes={43}, ExitNotifications={44}, ShowFaqLevel={45}, TestFightsMinVipLevel={46}, ComputerSoundProfile={47}, ButtonMargin={48}, OutlineWidth={49}, EmbassySetting={50}, AndroidRateUrl={51}, AndroidUrlCommunity={52}, FacebookLink={53}, TextbookLink={54}, UrlNews={55}, UrlNoviceFaq={56}, Evolution2Url={57}, Evolution2BaseZoneName={58}, Evolution2Dialog={59}"
                , Utils.ToString(MinExeVersion)
                , Utils.ToString(_StartLocation)
                , Utils.ToString(_StartRank)
                , Utils.ToString(_MaxAllyRank)
                , Utils.ToString(_StartBonus)
                , Utils.ToString(CrystalAfterPreviousFullFinish)
                , Utils.ToString(_LearnFightLocation)
                , Utils.ToString(LearnFightLocationFightCount)
                , Utils.ToString(LearnTimeout)
                , Utils.ToString(_MeetingLocation)
                , Utils.ToString(MeetingLocationZoneName)
                , Utils.ToString(_MeetingHelicopter)
                , Utils.ToString(_AmbalLocation)
                , Utils.ToString(AmbalZone)
                , Utils.ToString(_DominionLocation)
                , Utils.ToString(DominionLocationZoneName)
                , Utils.ToString(DontSitOnStartLocation)
                , Utils.ToString(EnergyCostFight)
                , Utils.ToString(HpRegenPerMinute)
                , Utils.ToString(_HpRegenPrice)
                , Utils.ToString(HpRegenPercentWhenGotoRefill)
                , Utils.ToString(HpDecrementPercentAfterLose)
                , Utils.ToString(HpClearAfterFail)
                , Utils.ToString(MaxTimePrice)
                , Utils.ToString(PriceSearchHour)
                , Utils.ToString(MaxBuildSquadCount)
                , Utils.ToString(_SecondBuildGroupPrice)
                , Utils.ToString(_RocketPrice)
                , Utils.ToString(_MiniGameStartPrice)
                , Utils.ToString(_MiniGameHackPrice)
                , Utils.ToString(PuzzleHelpPrice)
                , Utils.ToString(ResearchPriceDiscount)
                , Utils.ToString(_ResourcesLimit)
                , Utils.ToString(MinesUpdateTime)
                , Utils.ToString(MapResourcesIndicator)
                , Utils.ToString(QuestDropBonus)
                , Utils.ToString(OrdealPointsMinusPerLevel)
                , Utils.ToString(ExplorationLevel)
                , Utils.ToString(_LocationWinsReward)
                , Utils.ToString(DropLifeTime)
                , Utils.ToString(DropLifeCritTime)
                , Utils.ToString(_DaysReward)
                , Utils.ToString(_DaysSuperRewardItems)
                , Utils.ToString(PeriodGameStartMinutes)
                , Utils.ToString(_ExitNotifications)
                , Utils.ToString(ShowFaqLevel)
                , Utils.ToString(TestFightsMinVipLevel)
                , Utils.ToString(_ComputerSoundProfile)
                , Utils.ToString(ButtonMargin)
                , Utils.ToString(OutlineWidth)
                , Utils.ToString(EmbassySetting)
                , Utils.ToString(AndroidRateUrl)
                , Utils.ToString(AndroidUrlCommunity)
                , Utils.ToString(FacebookLink)
                , Utils.ToString(TextbookLink)
                , Utils.ToString(UrlNews)
                , Utils.ToString(UrlNoviceFaq)
                , Utils.ToString(Evolution2Url)
                , Utils.ToString(Evolution2BaseZoneName)
                , Utils.ToString(_Evolution2Dialog)
                );
        }

        /// <summary>
        /// Checks the eleven id links in order and returns false at the first that fails, so later
        /// ids are not examined. Embassy resources and HpRegenPrice keys are outside these checks.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            // For example, if the startRank id has no record in Storage.PlayerRanks, the method
            // returns false after checking only StartLocation and StartRank.
            if (!Utils.IsGetFromValid(Storage.Locations, _StartLocation, "StartLocation")) return false;
            if (!Utils.IsGetFromValid(Storage.PlayerRanks, _StartRank, "StartRank")) return false;
            if (!Utils.IsGetFromValid(Storage.PlayerRanks, _MaxAllyRank, "MaxAllyRank")) return false;
            if (!Utils.IsGetFromValid(Storage.Bonus, _StartBonus, "StartBonus")) return false;
            if (!Utils.IsGetFromValid(Storage.Locations, _LearnFightLocation, "LearnFightLocation")) return false;
            if (!Utils.IsGetFromValid(Storage.Locations, _MeetingLocation, "MeetingLocation")) return false;
            if (!Utils.IsGetFromValid(Storage.Helicopters, _MeetingHelicopter, "MeetingHelicopter")) return false;
            if (!Utils.IsGetFromValid(Storage.Locations, _AmbalLocation, "AmbalLocation")) return false;
            if (!Utils.IsGetFromValid(Storage.Locations, _DominionLocation, "DominionLocation")) return false;
            if (!Utils.IsGetFromValid(Storage.SoundProfiles, _ComputerSoundProfile, "ComputerSoundProfile")) return false;
            if (!Utils.IsGetFromValid(Storage.Dialogs, _Evolution2Dialog, "Evolution2Dialog")) return false;
            return true;
        }

        /// <summary>
        /// A nested section read from its own sub-hash. Limits are IntEx-backed ints, the rewards
        /// and the gift are StorageResource entries, and the rest are strings.
        /// </summary>
        internal class Embassy
        {
            internal readonly Storage Storage;
            private readonly IntEx WinsLimit_countable_helper__ = IntEx.Create();
            internal readonly StorageResource WinsReward;
            internal readonly string InviteUrl;
            internal readonly string InvitePicture;
            internal readonly StorageResource CommunityReward;
            internal readonly StorageResource AuthReward;
            internal readonly StorageResource RewardForFriendsVictoriesPrice;
            private readonly IntEx RewardForFriendsVictoriesMaxPerDay_countable_helper__ = IntEx.Create();
            internal readonly StorageResource Gift;
            private readonly IntEx GiftDays_countable_helper__ = IntEx.Create();
            private readonly IntEx GiftFriendsMaxPerDay_countable_helper__ = IntEx.Create();
            private readonly IntEx SendedGiftsMaxPerDay_countable_helper__ = IntEx.Create();
            internal readonly string GiftFacebookInternalId;

            /// <summary>
            /// Reads each key from data directly through JsonUtils rather than through a GetValues
            /// reader.
            /// </summary>
            internal Embassy(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                WinsLimit_countable_helper__.Val = JsonUtils.JsonGetInt("winsLimit", data, 0);
                // With "winsReward" absent, JsonGet returns the empty dictionary passed as
                // fallback. The StorageResource built from it has id 0 and capacity 0 rather than
                // being null, and the other rewards below behave the same way.
                WinsReward = new StorageResource(storage, JsonUtils.JsonGet("winsReward", data, new Dictionary<string, object>()));
                InviteUrl = JsonUtils.JsonGet<string>("inviteUrl", data, string.Empty);
                InvitePicture = JsonUtils.JsonGet<string>("invitePicture", data, string.Empty);
                CommunityReward = new StorageResource(storage, JsonUtils.JsonGet("communityReward", data, new Dictionary<string, object>()));
                AuthReward = new StorageResource(storage, JsonUtils.JsonGet("authReward", data, new Dictionary<string, object>()));
                RewardForFriendsVictoriesPrice = new StorageResource(storage, JsonUtils.JsonGet("rewardForFriendsVictoriesPrice", data, new Dictionary<string, object>()));
                RewardForFriendsVictoriesMaxPerDay_countable_helper__.Val = JsonUtils.JsonGetInt("rewardForFriendsVictoriesMaxPerDay", data, 0);
                Gift = new StorageResource(storage, JsonUtils.JsonGet("gift", data, new Dictionary<string, object>()));
                GiftDays_countable_helper__.Val = JsonUtils.JsonGetInt("giftDays", data, 0);
                GiftFriendsMaxPerDay_countable_helper__.Val = JsonUtils.JsonGetInt("giftFriendsMaxPerDay", data, 0);
                SendedGiftsMaxPerDay_countable_helper__.Val = JsonUtils.JsonGetInt("sendedGiftsMaxPerDay", data, 0);
                GiftFacebookInternalId = JsonUtils.JsonGet<string>("giftFacebookInternalId", data, string.Empty);
            }

            /// <summary>
            /// Takes all values as arguments. StorageResource arguments are stored as passed, so
            /// they can be null, unlike on the hash path.
            /// </summary>
            internal Embassy(Storage storage, int winsLimit, StorageResource winsReward, string inviteUrl, string invitePicture, StorageResource communityReward, StorageResource authReward, StorageResource rewardForFriendsVictoriesPrice, int rewardForFriendsVictoriesMaxPerDay, StorageResource gift, int giftDays, int giftFriendsMaxPerDay, int sendedGiftsMaxPerDay, string giftFacebookInternalId)
            {
                Storage = storage;
                WinsLimit_countable_helper__.Val = winsLimit;
                WinsReward = winsReward;
                InviteUrl = inviteUrl;
                InvitePicture = invitePicture;
                CommunityReward = communityReward;
                AuthReward = authReward;
                RewardForFriendsVictoriesPrice = rewardForFriendsVictoriesPrice;
                RewardForFriendsVictoriesMaxPerDay_countable_helper__.Val = rewardForFriendsVictoriesMaxPerDay;
                Gift = gift;
                GiftDays_countable_helper__.Val = giftDays;
                GiftFriendsMaxPerDay_countable_helper__.Val = giftFriendsMaxPerDay;
                SendedGiftsMaxPerDay_countable_helper__.Val = sendedGiftsMaxPerDay;
                GiftFacebookInternalId = giftFacebookInternalId;
            }

            /// <summary>
            /// Each Embassy count reads its IntEx, and a key missing from the sub-hash reads as 0.
            /// </summary>
            internal int WinsLimit
            {
                get { return WinsLimit_countable_helper__.Val; }
                private set { WinsLimit_countable_helper__.Val = value; }
            }

            internal int RewardForFriendsVictoriesMaxPerDay
            {
                get { return RewardForFriendsVictoriesMaxPerDay_countable_helper__.Val; }
                private set { RewardForFriendsVictoriesMaxPerDay_countable_helper__.Val = value; }
            }

            internal int GiftDays
            {
                get { return GiftDays_countable_helper__.Val; }
                private set { GiftDays_countable_helper__.Val = value; }
            }

            internal int GiftFriendsMaxPerDay
            {
                get { return GiftFriendsMaxPerDay_countable_helper__.Val; }
                private set { GiftFriendsMaxPerDay_countable_helper__.Val = value; }
            }

            internal int SendedGiftsMaxPerDay
            {
                get { return SendedGiftsMaxPerDay_countable_helper__.Val; }
                private set { SendedGiftsMaxPerDay_countable_helper__.Val = value; }
            }

            /// <summary>
            /// An item id with a capacity. IsAllLinksValid is implemented explicitly, so it can
            /// only be called through an IIsAllLinksValid reference.
            /// </summary>
            internal class StorageResource : IIsAllLinksValid
            {
                internal readonly Storage Storage;
                private readonly int _Resource;
                private readonly IntEx Capacity_countable_helper__ = IntEx.Create();

                /// <summary>
                /// Both values fall back to 0 when their key is missing.
                /// </summary>
                internal StorageResource(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    _Resource = JsonUtils.JsonGetInt("resource", data, 0);
                    Capacity_countable_helper__.Val = JsonUtils.JsonGetInt("capacity", data, 0);
                }

                /// <summary>
                /// A null item is stored as id 0, the same id that a missing "resource" key gives.
                /// </summary>
                internal StorageResource(Storage storage, Item resource, int capacity)
                {
                    Storage = storage;
                    _Resource = resource == null ? 0 : resource.Id;
                    Capacity_countable_helper__.Val = capacity;
                }

                /// <summary>
                /// Resolved in Storage.Items on each read, passing "Settings" as its label.
                /// </summary>
                internal Item Resource
                {
                    get { return Utils.GetFrom(Storage.Items, _Resource, "Settings"); }
                }

                internal int Capacity
                {
                    get { return Capacity_countable_helper__.Val; }
                    private set { Capacity_countable_helper__.Val = value; }
                }

                bool IIsAllLinksValid.IsAllLinksValid()
                {
                    // Checks the same id and label that the Resource property uses.
                    if (!Utils.IsGetFromValid(Storage.Items, _Resource, "Settings")) return false;
                    return true;
                }
            }
        }
    }
}
