/*
 * Holds the client's copy of the game's server data tables and fills them from JSON text.
 * AddFileText picks a table by file name and pulls the like-named top-level object through
 * JsonGetTable, which drops entries that IsValidVersion rejects. A Parse method then builds one
 * entity per row, keyed by the integer read from _idText, and keeps it only if
 * IsValidVersionFilter agrees. Keyed tables either grow by merging or are rebuilt and refilled in
 * place when replace is true, while each settings file yields one object that overwrites the last.
 * GetPhrase reads the Phrases table through a string cache, and UpdateInPlaceBankGood re-downloads
 * the bank file, so InitBaseUrl must run first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static Assets.Plugins.GameModel.ModelWarehouse;
using UnityEngine;
namespace ServerData {
	/// <summary>
	/// Each keyed table maps an entity id to the object built from its row, and settings objects
	/// stay null until their file is parsed. Every entity built here receives a reference to this
	/// Storage together with its own row.
	/// </summary>
	public class Storage : StorageBase {
		/// <summary>
		/// Maps a phrase code to the text GetPhrase resolved for it. Only successful lookups are
		/// stored, and entries are only ever added, so a code keeps its first resolved text for the
		/// life of this object.
		/// </summary>
		private Dictionary<string, string> _phraseCashe;
		/// <summary>
		/// Created empty by the constructor; nothing in this class adds to it.
		/// </summary>
		public List<UniqueItem> AllUniqueItemsInGame;
		/// <summary>
		/// Keyed tables, one per data file, each keyed by the id read from inside a row rather than
		/// by the row's JSON key. The fields are readonly, so a reload refills the same dictionary
		/// instead of assigning a new one, and references handed out earlier stay current.
		/// </summary>
		internal readonly Dictionary<int, AdBanner> AdBanners;
		internal readonly Dictionary<int, BankGood> BankGoods;
		internal readonly Dictionary<int, Banner> Banners;
		internal readonly Dictionary<int, global::ServerData.Bonus> Bonus;
		internal readonly Dictionary<int, BotKind> BotKinds;
		internal readonly Dictionary<int, BotTag> BotTags;
		internal readonly Dictionary<int, Building> Buildings;
		internal readonly Dictionary<int, CurrencyInfo> CurrencyInfos;
		internal readonly Dictionary<int, Developers> Developers;
		internal readonly Dictionary<int, Dialog> Dialogs;
		internal readonly Dictionary<int, DistanceAccuracy> DistanceAccuracys;
		internal readonly Dictionary<int, EncyclopediaPage> EncyclopediaPages;
		internal readonly Dictionary<int, FaqQuestion> FaqQuestions;
		internal readonly Dictionary<int, ForceOutPVPBonus> ForceOutPVPBonus;
		internal readonly Dictionary<int, Goal> Goals;
		internal readonly Dictionary<int, Helicopters> Helicopters;
		internal readonly Dictionary<int, Instances> Instances;
		internal readonly Dictionary<int, Item> Items;
		internal readonly Dictionary<int, LoaderPhrases> LoaderPhrases;
		internal readonly Dictionary<int, Location> Locations;
		internal readonly Dictionary<int, Map> Maps;
		internal readonly Dictionary<int, MiniGame> MiniGames;
		internal readonly Dictionary<int, MoveRules> MoveRules;
		internal readonly Dictionary<int, Npc> Npcs;
		internal readonly Dictionary<int, Phrases> Phrases;
		internal readonly Dictionary<int, PlayerRank> PlayerRanks;
		internal readonly Dictionary<int, Player> Players;
		internal readonly Dictionary<int, PuzzleGame> PuzzleGames;
		internal readonly Dictionary<int, Quest> Quests;
		internal readonly Dictionary<int, SearchPoint> SearchPoints;
		internal readonly Dictionary<int, SkillsArtikul> SkillsArtikuls;
		internal readonly Dictionary<int, SoundProfile> SoundProfiles;
		internal readonly Dictionary<int, SpecialOffers> SpecialOffers;
		internal readonly Dictionary<int, StoreGood> StoreGoods;
		internal readonly Dictionary<int, StoreInv> StoreInvs;
		internal readonly Dictionary<int, Tag> Tags;
		internal readonly Dictionary<int, Technology> Technologys;
		internal readonly Dictionary<int, TrashPoint> TrashPoints;
		internal readonly Dictionary<int, UnitLevel> UnitLevels;
		internal readonly Dictionary<int, Unit> Units;
		internal readonly Dictionary<int, UnitsGroup> UnitsGroups;
		internal readonly Dictionary<int, VipLevel> VipLevels;
		internal readonly Dictionary<int, WeaponReloadData> WeaponReloadDatas;
		/// <summary>
		/// Single-object settings, each set by its own Parse method and exposed through a read-only
		/// property below; each is null until its file has been loaded.
		/// </summary>
		private Settings _Settings;
		private SettingsBank _SettingsBank;
		private SettingsBattle _SettingsBattle;
		private SettingsCapture _SettingsCapture;
		private SettingsDominion _SettingsDominion;
		private SettingsLocationAssault _SettingsLocationAssault;
		private SettingsOverlord _SettingsOverlord;
		private SettingsPvP _SettingsPvP;
		private SettingsPvpRating _SettingsPvpRating;
		private SettingsQuest _SettingsQuest;
		private SettingsTrader _SettingsTrader;
		private SettingsTutorials _SettingsTutorials;
		private Timeouts _Timeouts;
		/// <summary>
		/// Source path for the bank file, captured by InitBaseUrl and read by
		/// UpdateInPlaceBankGood; it is null until InitBaseUrl runs.
		/// </summary>
		private string _updateInPlaceFilePathBankGood;
		/// <summary>
		/// Allocates every keyed table and the phrase cache empty, so lookups made before any file
		/// is loaded find nothing instead of failing on null. Settings objects are not created
		/// here.
		/// </summary>
		public Storage() {
			AdBanners = new Dictionary<int, AdBanner>();
			BankGoods = new Dictionary<int, BankGood>();
			Banners = new Dictionary<int, Banner>();
			Bonus = new Dictionary<int, global::ServerData.Bonus>();
			BotKinds = new Dictionary<int, BotKind>();
			BotTags = new Dictionary<int, BotTag>();
			Buildings = new Dictionary<int, Building>();
			CurrencyInfos = new Dictionary<int, CurrencyInfo>();
			Developers = new Dictionary<int, Developers>();
			Dialogs = new Dictionary<int, Dialog>();
			DistanceAccuracys = new Dictionary<int, DistanceAccuracy>();
			EncyclopediaPages = new Dictionary<int, EncyclopediaPage>();
			FaqQuestions = new Dictionary<int, FaqQuestion>();
			ForceOutPVPBonus = new Dictionary<int, global::ServerData.ForceOutPVPBonus>();
			Goals = new Dictionary<int, Goal>();
			Helicopters = new Dictionary<int, global::ServerData.Helicopters>();
			Instances = new Dictionary<int, global::ServerData.Instances>();
			Items = new Dictionary<int, Item>();
			LoaderPhrases = new Dictionary<int, global::ServerData.LoaderPhrases>();
			Locations = new Dictionary<int, Location>();
			Maps = new Dictionary<int, global::ServerData.Map>();
			MiniGames = new Dictionary<int, MiniGame>();
			MoveRules = new Dictionary<int, global::ServerData.MoveRules>();
			Npcs = new Dictionary<int, Npc>();
			Phrases = new Dictionary<int, global::ServerData.Phrases>();
			PlayerRanks = new Dictionary<int, PlayerRank>();
			Players = new Dictionary<int, Player>();
			PuzzleGames = new Dictionary<int, PuzzleGame>();
			Quests = new Dictionary<int, Quest>();
			SearchPoints = new Dictionary<int, SearchPoint>();
			SkillsArtikuls = new Dictionary<int, SkillsArtikul>();
			SoundProfiles = new Dictionary<int, SoundProfile>();
			SpecialOffers = new Dictionary<int, global::ServerData.SpecialOffers>();
			StoreGoods = new Dictionary<int, StoreGood>();
			StoreInvs = new Dictionary<int, StoreInv>();
			Tags = new Dictionary<int, Tag>();
			Technologys = new Dictionary<int, Technology>();
			TrashPoints = new Dictionary<int, TrashPoint>();
			UnitLevels = new Dictionary<int, UnitLevel>();
			Units = new Dictionary<int, Unit>();
			UnitsGroups = new Dictionary<int, UnitsGroup>();
			VipLevels = new Dictionary<int, VipLevel>();
			WeaponReloadDatas = new Dictionary<int, WeaponReloadData>();
			_phraseCashe = new Dictionary<string, string>();
			// Starts empty and is never assigned again in this class, so callers always see this
			// same list instance.
			AllUniqueItemsInGame = new List<UniqueItem>();
		}
		/// <summary>
		/// Resolves a phrase code to display text. A cached code returns at once; otherwise Phrases
		/// is searched for a row whose Code equals id, which scans the whole table. A found phrase
		/// with non-null Text is resolved through GetPhraseAndroid and cached. Example: a row with
		/// Code "btn_ok", Text "OK" and empty TextAndroid makes the first call return and cache
		/// "OK", and later calls skip the search.
		/// </summary>
		public string GetPhrase(string id) {
			// Dictionary.ContainsKey throws ArgumentNullException for a null id, so a null code
			// never reaches the table search.
			if (_phraseCashe.ContainsKey(id)) {
				return _phraseCashe[id];
			}
			// Matching is on the Code string, not on the integer key of Phrases, so two rows
			// sharing a Code resolve to whichever one the search meets first.
			Phrases phrase = Utils.FirstOrDefaultValue(Phrases, x => x.Code == id);
			// A phrase whose Text is null counts as missing even when TextAndroid is set, and
			// falls through to the fallback below.
			if (phrase != null && phrase.Text != null) {
				var r=GetPhraseAndroid(phrase);
				_phraseCashe[id] = r;
				return r;
			}
			// An unknown code goes to Utils.F with the pattern "'{0}'" and is not stored in the
			// cache, so each later call for the same code searches the table again.
			return Utils.F("'{0}'", id);
		}
		/// <summary>
		/// Returns the plain Text and ignores TextAndroid, unlike the string overload, and it also
		/// bypasses the cache. A null phrase throws NullReferenceException.
		/// </summary>
		public string GetPhrase(Phrases phrase) {
			return phrase.Text;
		}
		/// <summary>
		/// Chooses TextAndroid when it holds at least one character, else Text. Example:
		/// TextAndroid "" with Text "Play" gives "Play"; TextAndroid "Tap" gives "Tap" whatever
		/// Text holds.
		/// </summary>
		public string GetPhraseAndroid(Phrases phrase) {
			if (!string.IsNullOrEmpty(phrase.TextAndroid)) return phrase.TextAndroid;
			return phrase.Text;
		}

		/// <summary>
		/// Decides whether a bank good belongs in BankGoods for this client. It is kept for
		/// PlatformE.Any, for PlatformE.Andoid and for the enum's zero value; every other platform
		/// value makes ParseBankGood drop the row.
		/// </summary>
		private bool IsAdd(BankGood bankGood){
			// The cast to int catches the zero value, which is also the default of an unset enum
			// field, whether or not PlatformE names a member for it.
			if (bankGood.Platform == BankGood.PlatformE.Any || 
				(int)bankGood.Platform==0) {
				return true;
			}
			if (bankGood.Platform == BankGood.PlatformE.Andoid) {
				return true;
			}
			// Includes values that PlatformE does not name, since only the three cases above
			// return true.
			return false;
		}


		/// <summary>
		/// Read-only views of the settings objects; each returns null until AddFileText has handled
		/// the matching settings file, and the newest object after a reload.
		/// </summary>
		internal Settings Settings {
			get { return _Settings; }
		}
		internal SettingsBank SettingsBank {
			get { return _SettingsBank; }
		}
		internal SettingsBattle SettingsBattle {
			get { return _SettingsBattle; }
		}
		internal SettingsCapture SettingsCapture {
			get { return _SettingsCapture; }
		}
		internal SettingsDominion SettingsDominion {
			get { return _SettingsDominion; }
		}
		internal SettingsLocationAssault SettingsLocationAssault {
			get { return _SettingsLocationAssault; }
		}
		internal SettingsOverlord SettingsOverlord {
			get { return _SettingsOverlord; }
		}
		internal SettingsPvP SettingsPvP {
			get { return _SettingsPvP; }
		}
		internal SettingsPvpRating SettingsPvpRating {
			get { return _SettingsPvpRating; }
		}
		internal SettingsQuest SettingsQuest {
			get { return _SettingsQuest; }
		}
		internal SettingsTrader SettingsTrader {
			get { return _SettingsTrader; }
		}
		internal SettingsTutorials SettingsTutorials {
			get { return _SettingsTutorials; }
		}
		internal Timeouts Timeouts {
			get { return _Timeouts; }
		}

		/// <summary>
		/// Dumps every table and settings object as one "Name=value" line each, in the same order
		/// in which AddFileText checks file names. How each value is rendered is left to
		/// Utils.ToString.
		/// </summary>
		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("AdBanners=" + Utils.ToString(AdBanners));
			sb.AppendLine("BankGoods=" + Utils.ToString(BankGoods));
			sb.AppendLine("Banners=" + Utils.ToString(Banners));
			sb.AppendLine("Bonus=" + Utils.ToString(Bonus));
			sb.AppendLine("UnitsGroups=" + Utils.ToString(UnitsGroups));
			sb.AppendLine("BotKinds=" + Utils.ToString(BotKinds));
			sb.AppendLine("UnitLevels=" + Utils.ToString(UnitLevels));
			sb.AppendLine("Units=" + Utils.ToString(Units));
			sb.AppendLine("BotTags=" + Utils.ToString(BotTags));
			sb.AppendLine("Buildings=" + Utils.ToString(Buildings));
			sb.AppendLine("CurrencyInfos=" + Utils.ToString(CurrencyInfos));
			sb.AppendLine("Developers=" + Utils.ToString(Developers));
			sb.AppendLine("Dialogs=" + Utils.ToString(Dialogs));
			sb.AppendLine("DistanceAccuracys=" + Utils.ToString(DistanceAccuracys));
			sb.AppendLine("EncyclopediaPages=" + Utils.ToString(EncyclopediaPages));
			sb.AppendLine("FaqQuestions=" + Utils.ToString(FaqQuestions));
			sb.AppendLine("ForceOutPVPBonus=" + Utils.ToString(ForceOutPVPBonus));
			sb.AppendLine("Goals=" + Utils.ToString(Goals));
			sb.AppendLine("Helicopters=" + Utils.ToString(Helicopters));
			sb.AppendLine("Instances=" + Utils.ToString(Instances));
			sb.AppendLine("Items=" + Utils.ToString(Items));
			sb.AppendLine("LoaderPhrases=" + Utils.ToString(LoaderPhrases));
			sb.AppendLine("Locations=" + Utils.ToString(Locations));
			sb.AppendLine("Maps=" + Utils.ToString(Maps));
			sb.AppendLine("MiniGames=" + Utils.ToString(MiniGames));
			sb.AppendLine("MoveRules=" + Utils.ToString(MoveRules));
			sb.AppendLine("Npcs=" + Utils.ToString(Npcs));
			sb.AppendLine("Phrases=" + Utils.ToString(Phrases));
			sb.AppendLine("Players=" + Utils.ToString(Players));
			sb.AppendLine("PlayerRanks=" + Utils.ToString(PlayerRanks));
			sb.AppendLine("PuzzleGames=" + Utils.ToString(PuzzleGames));
			sb.AppendLine("Quests=" + Utils.ToString(Quests));
			sb.AppendLine("SearchPoints=" + Utils.ToString(SearchPoints));
			// Settings lines go through the properties, so Utils.ToString receives null for any
			// settings file not loaded yet.
			sb.AppendLine("Settings=" + Utils.ToString(Settings));
			sb.AppendLine("SettingsBank=" + Utils.ToString(SettingsBank));
			sb.AppendLine("SettingsBattle=" + Utils.ToString(SettingsBattle));
			sb.AppendLine("SettingsCapture=" + Utils.ToString(SettingsCapture));
			sb.AppendLine("SettingsDominion=" + Utils.ToString(SettingsDominion));
			sb.AppendLine("SettingsLocationAssault=" + Utils.ToString(SettingsLocationAssault));
			sb.AppendLine("SettingsOverlord=" + Utils.ToString(SettingsOverlord));
			sb.AppendLine("SettingsPvP=" + Utils.ToString(SettingsPvP));
			sb.AppendLine("SettingsPvpRating=" + Utils.ToString(SettingsPvpRating));
			sb.AppendLine("SettingsQuest=" + Utils.ToString(SettingsQuest));
			sb.AppendLine("SettingsTrader=" + Utils.ToString(SettingsTrader));
			sb.AppendLine("SettingsTutorials=" + Utils.ToString(SettingsTutorials));
			sb.AppendLine("SkillsArtikuls=" + Utils.ToString(SkillsArtikuls));
			sb.AppendLine("SoundProfiles=" + Utils.ToString(SoundProfiles));
			sb.AppendLine("SpecialOffers=" + Utils.ToString(SpecialOffers));
			sb.AppendLine("StoreGoods=" + Utils.ToString(StoreGoods));
			sb.AppendLine("StoreInvs=" + Utils.ToString(StoreInvs));
			sb.AppendLine("Tags=" + Utils.ToString(Tags));
			sb.AppendLine("Technologys=" + Utils.ToString(Technologys));
			sb.AppendLine("Timeouts=" + Utils.ToString(Timeouts));
			sb.AppendLine("TrashPoints=" + Utils.ToString(TrashPoints));
			sb.AppendLine("VipLevels=" + Utils.ToString(VipLevels));
			sb.AppendLine("WeaponReloadDatas=" + Utils.ToString(WeaponReloadDatas));
			return sb.ToString();
		}
		/// <summary>
		/// Merging load: rows are added to the existing tables, so loading the same file twice
		/// makes Dictionary.Add throw ArgumentException on the first repeated id.
		/// </summary>
		internal void AddFileText(string fileName, string fileText) {
			AddFileText(fileName, fileText, false);
		}
		/// <summary>
		/// Parses one data file and routes it by fileName. The JSON text must be an object whose
		/// key equal to fileName holds the table, so a file named "bank" is read from json["bank"].
		/// Names not listed below are ignored without error. replace only affects keyed tables;
		/// settings and timeouts files always overwrite their single object.
		/// </summary>
		internal void AddFileText(string fileName, string fileText, bool replace) {
			// The cast requires the top-level JSON value to be an object; an array or scalar
			// throws InvalidCastException here, before any table changes.
			var json = (Dictionary<string, object>)MiniJSON.Json.Deserialize(fileText);

			// Comparisons are exact and case-sensitive, and some file names differ from their
			// tables: "bank" fills BankGoods, "bonuses" fills Bonus, "botGroups" UnitsGroups,
			// "botLevels" UnitLevels and "bots" Units.
			if (fileName == "adBanner") {
				ParseAdBanner(JsonGetTable("adBanner", json), AdBanners, replace);
			} else if (fileName == "bank") {
				ParseBankGood(JsonGetTable("bank", json), BankGoods, replace);
			} else if (fileName == "banner") {
				ParseBanner(JsonGetTable("banner", json), Banners, replace);
			} else if (fileName == "bonuses") {
				ParseBonus(JsonGetTable("bonuses", json), Bonus, replace);
			} else if (fileName == "botGroups") {
				ParseUnitsGroup(JsonGetTable("botGroups", json), UnitsGroups, replace);
			} else if (fileName == "botKind") {
				ParseBotKind(JsonGetTable("botKind", json), BotKinds, replace);
			} else if (fileName == "botLevels") {
				ParseUnitLevel(JsonGetTable("botLevels", json), UnitLevels, replace);
			} else if (fileName == "bots") {
				ParseUnit(JsonGetTable("bots", json), Units, replace);
			} else if (fileName == "botTag") {
				ParseBotTag(JsonGetTable("botTag", json), BotTags, replace);
			} else if (fileName == "buildings") {
				ParseBuilding(JsonGetTable("buildings", json), Buildings, replace);
			} else if (fileName == "currencyInfo") {
				ParseCurrencyInfo(JsonGetTable("currencyInfo", json), CurrencyInfos, replace);
			} else if (fileName == "developers") {
				ParseDevelopers(JsonGetTable("developers", json), Developers, replace);
			} else if (fileName == "dialog") {
				ParseDialog(JsonGetTable("dialog", json), Dialogs, replace);
			} else if (fileName == "distanceAccuracy") {
				ParseDistanceAccuracy(JsonGetTable("distanceAccuracy", json), DistanceAccuracys, replace);
			} else if (fileName == "encyclopediaPage") {
				ParseEncyclopediaPage(JsonGetTable("encyclopediaPage", json), EncyclopediaPages, replace);
			} else if (fileName == "faqQuestion") {
				ParseFaqQuestion(JsonGetTable("faqQuestion", json), FaqQuestions, replace);
			} else if (fileName == "forceOutPVPBonus") {
				ParseForceOutPVPBonus(JsonGetTable("forceOutPVPBonus", json), ForceOutPVPBonus, replace);
			} else if (fileName == "goal") {
				ParseGoal(JsonGetTable("goal", json), Goals, replace);
			} else if (fileName == "helicopters") {
				ParseHelicopters(JsonGetTable("helicopters", json), Helicopters, replace);
			} else if (fileName == "instances") {
				ParseInstances(JsonGetTable("instances", json), Instances, replace);
			} else if (fileName == "items") {
				ParseItem(JsonGetTable("items", json), Items, replace);
			} else if (fileName == "loaderPhrases") {
				ParseLoaderPhrases(JsonGetTable("loaderPhrases", json), LoaderPhrases, replace);
			} else if (fileName == "locations") {
				ParseLocation(JsonGetTable("locations", json), Locations, replace);
			} else if (fileName == "maps") {
				ParseMap(JsonGetTable("maps", json), Maps, replace);
			} else if (fileName == "miniGame") {
				ParseMiniGame(JsonGetTable("miniGame", json), MiniGames, replace);
			} else if (fileName == "moveRules") {
				ParseMoveRules(JsonGetTable("moveRules", json), MoveRules, replace);
			} else if (fileName == "npc") {
				ParseNpc(JsonGetTable("npc", json), Npcs, replace);
			} else if (fileName == "phrases") {
				ParsePhrases(JsonGetTable("phrases", json), Phrases, replace);
			} else if (fileName == "player") {
				ParsePlayer(JsonGetTable("player", json), Players, replace);
			} else if (fileName == "playerRank") {
				ParsePlayerRank(JsonGetTable("playerRank", json), PlayerRanks, replace);
			} else if (fileName == "puzzleGame") {
				ParsePuzzleGame(JsonGetTable("puzzleGame", json), PuzzleGames, replace);
			} else if (fileName == "quest") {
				ParseQuest(JsonGetTable("quest", json), Quests, replace);
			} else if (fileName == "searchPoint") {
				ParseSearchPoint(JsonGetTable("searchPoint", json), SearchPoints, replace);
			} else if (fileName == "settings") {
				// Settings files take no target and no replace flag; the whole filtered table
				// becomes one new object.
				ParseSettings(JsonGetTable("settings", json));
			} else if (fileName == "settingsBank") {
				ParseSettingsBank(JsonGetTable("settingsBank", json));
			} else if (fileName == "settingsBattle") {
				ParseSettingsBattle(JsonGetTable("settingsBattle", json));
			} else if (fileName == "settingsCapture") {
				ParseSettingsCapture(JsonGetTable("settingsCapture", json));
			} else if (fileName == "settingsDominion") {
				ParseSettingsDominion(JsonGetTable("settingsDominion", json));
			} else if (fileName == "settingsLocationAssault") {
				ParseSettingsLocationAssault(JsonGetTable("settingsLocationAssault", json));
			} else if (fileName == "settingsOverlord") {
				ParseSettingsOverlord(JsonGetTable("settingsOverlord", json));
			} else if (fileName == "settingsPvP") {
				ParseSettingsPvP(JsonGetTable("settingsPvP", json));
			} else if (fileName == "settingsPvpRating") {
				ParseSettingsPvpRating(JsonGetTable("settingsPvpRating", json));
			} else if (fileName == "settingsQuest") {
				ParseSettingsQuest(JsonGetTable("settingsQuest", json));
			} else if (fileName == "settingsTrader") {
				ParseSettingsTrader(JsonGetTable("settingsTrader", json));
			} else if (fileName == "settingsTutorials") {
				ParseSettingsTutorials(JsonGetTable("settingsTutorials", json));
			} else if (fileName == "skillsArtikul") {
				ParseSkillsArtikul(JsonGetTable("skillsArtikul", json), SkillsArtikuls, replace);
			} else if (fileName == "soundProfile") {
				ParseSoundProfile(JsonGetTable("soundProfile", json), SoundProfiles, replace);
			} else if (fileName == "specialOffers") {
				ParseSpecialOffers(JsonGetTable("specialOffers", json), SpecialOffers, replace);
			} else if (fileName == "storeGood") {
				ParseStoreGood(JsonGetTable("storeGood", json), StoreGoods, replace);
			} else if (fileName == "storeInv") {
				ParseStoreInv(JsonGetTable("storeInv", json), StoreInvs, replace);
			} else if (fileName == "tag") {
				ParseTag(JsonGetTable("tag", json), Tags, replace);
			} else if (fileName == "technology") {
				ParseTechnology(JsonGetTable("technology", json), Technologys, replace);
			} else if (fileName == "timeouts") {
				// Timeouts are loaded like the settings files, as one object built from the whole
				// table.
				ParseTimeouts(JsonGetTable("timeouts", json));
			} else if (fileName == "trashPoint") {
				ParseTrashPoint(JsonGetTable("trashPoint", json), TrashPoints, replace);
			} else if (fileName == "vipLevel") {
				ParseVipLevel(JsonGetTable("vipLevel", json), VipLevels, replace);
			} else if (fileName == "weaponReloadData") {
				ParseWeaponReloadData(JsonGetTable("weaponReloadData", json), WeaponReloadDatas, replace);
			}
		}
		/// <summary>
		/// Stores the URL builder on the base class and resolves the bank file's path once, here.
		/// It must run before UpdateInPlaceBankGood, and a later change to GetTemplateFileUrl does
		/// not alter the cached bank path.
		/// </summary>
		internal void InitBaseUrl(Func<string, string> getTemplateFileUrl) {
			GetTemplateFileUrl = getTemplateFileUrl;

			// Only the bank path is cached; no other table has an in-place reload in this class.
			_updateInPlaceFilePathBankGood = GetTemplateFileUrl("bank");
		}
		/// <summary>
		/// Re-downloads the bank file and rebuilds BankGoods in place. mono is handed to
		/// Utils.LoadAdminBinaryTextFromInternet, onError is passed on unchanged, and onSuccess
		/// runs only after the new table has been copied in.
		/// </summary>
		internal void UpdateInPlaceBankGood(MonoBehaviour mono, ActionD onSuccess, ActionD<string> onError) {
			Utils.LoadAdminBinaryTextFromInternet(mono, _updateInPlaceFilePathBankGood, delegate(string fileText) {
				// With replace true, a parse that throws leaves the current BankGoods intact, and
				// the exception also keeps onSuccess from running. The platform filter in IsAdd
				// applies to the reloaded rows as well.
				AddFileText("bank", fileText, true);
				onSuccess();
			}, onError);
		}
		/// <summary>
		/// Extracts the table stored under name and copies its entries into a new dictionary,
		/// skipping each entry whose value is an object that IsValidVersion rejects. A missing
		/// table yields an empty dictionary, so keyed tables are left as they were when merging and
		/// emptied when replacing, while settings get an object built from nothing.
		/// </summary>
		private Dictionary<string, object> JsonGetTable(string name, Dictionary<string, object> hashtable) {
			// Filtering into a copy avoids changing the JSON dictionary while it is being
			// enumerated.
			Dictionary<string, object> hashtable2 = new Dictionary<string, object>();
			// The null check is what lets a file without the named table pass through as an empty
			// result.
			var json = JsonUtils.JsonGetHashtableNT(name, hashtable);
			if(json!=null) {
				foreach (var row in json) {
					// The value is fetched again by key to get it typed as an object; a null
					// result lets the entry through without a version check, so numbers, strings
					// and lists are copied as they are.
					var htValid = JsonUtils.JsonTryGet<Dictionary<string, object>>(row.Key, json);
					if (htValid != null && !IsValidVersion(htValid)) {
						continue;
					}
					// Add cannot meet a duplicate here, since every key comes from one source
					// dictionary.
					hashtable2.Add(row.Key, row.Value);
				}
			}
			return hashtable2;
		}
		/// <summary>
		/// Builds AdBanner entries from the filtered table. With replace false rows go straight
		/// into result; with replace true they go into a scratch dictionary whose contents replace
		/// result's only after every row has been read. Each other keyed Parse method below follows
		/// these same steps with its own entity type, and ParseBankGood adds a platform filter.
		/// </summary>
		private void ParseAdBanner(Dictionary<string, object> hashtable, Dictionary<int, AdBanner> result, bool replace) {
			var dict = new Dictionary<int, AdBanner>();
			// dictCur is the scratch dictionary when replacing and the live table when merging, so
			// the loop body is the same for both.
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				// Every value must be a JSON object; a scalar entry passed through JsonGetTable
				// makes this cast throw InvalidCastException.
				var row = (Dictionary<string, object>)hashtable[keyPair];
				// Rows that IsValidVersionFilter rejects are skipped silently, on top of the
				// IsValidVersion check JsonGetTable already made.
				if (IsValidVersionFilter(row)) {
					// The key is the id field named by _idText inside the row, not the row's JSON
					// key; two accepted rows with the same id make Add throw ArgumentException.
					var entry=JsonUtils.JsonGetInt(_idText, row);
					// The cast repeats the one above, so the entity gets the same row object,
					// together with this Storage.
					var data = new AdBanner(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			// Clearing only after the loop means a row that throws leaves the previous contents
			// untouched. Example: old table {1, 2, 3} and a new file with ids {2, 4} give {2, 4};
			// entries 1 and 3 are gone, and 2 is a newly built object.
			if (replace) {
				result.Clear();
				// Copying into the same readonly instance keeps existing references to AdBanners
				// valid; dictCur is the scratch dictionary on this branch.
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Like ParseAdBanner, but a row is kept only if IsAdd accepts its platform. Used both by
		/// the first "bank" load and by UpdateInPlaceBankGood with replace true.
		/// </summary>
		private void ParseBankGood(Dictionary<string, object> hashtable, Dictionary<int, BankGood> result, bool replace) {
			var dict = new Dictionary<int, BankGood>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					// The BankGood is built before the platform test because IsAdd reads Platform
					// from the constructed object.
					var data = new BankGood(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					// Example: rows with ids 10 (Any), 11 (Andoid) and 12 (another platform) leave
					// BankGoods holding 10 and 11. A rejected row never reaches Add, so its id
					// cannot cause a duplicate error.
					if (IsAdd(data)) {
						dictCur.Add(entry, data);
					}
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Banners from the "banner" file. An empty filtered table adds nothing when merging
		/// and leaves Banners empty when replacing.
		/// </summary>
		private void ParseBanner(Dictionary<string, object> hashtable, Dictionary<int, Banner> result, bool replace) {
			var dict = new Dictionary<int, Banner>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new Banner(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Bonus from the "bonuses" file. When merging, a repeated id throws from Add
		/// part-way through, leaving the earlier rows of that file already added to Bonus.
		/// </summary>
		private void ParseBonus(Dictionary<string, object> hashtable, Dictionary<int, global::ServerData.Bonus> result, bool replace) {
			var dict = new Dictionary<int, global::ServerData.Bonus>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new global::ServerData.Bonus(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills BotKinds from the "botKind" file, one entity per row that passes the version
		/// filter.
		/// </summary>
		private void ParseBotKind(Dictionary<string, object> hashtable, Dictionary<int, BotKind> result, bool replace) {
			var dict = new Dictionary<int, BotKind>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new BotKind(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills BotTags from the "botTag" file; a row without the _idText field gets whatever
		/// JsonUtils.JsonGetInt returns for a missing key as its id.
		/// </summary>
		private void ParseBotTag(Dictionary<string, object> hashtable, Dictionary<int, BotTag> result, bool replace) {
			var dict = new Dictionary<int, BotTag>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new BotTag(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Buildings from the "buildings" file. When replacing, the scratch dictionary is
		/// discarded after its entries are copied, and Buildings itself is never reassigned.
		/// </summary>
		private void ParseBuilding(Dictionary<string, object> hashtable, Dictionary<int, Building> result, bool replace) {
			var dict = new Dictionary<int, Building>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new Building(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills CurrencyInfos from the "currencyInfo" file; rows are read in the filtered table's
		/// enumeration order, which Dictionary does not promise to keep.
		/// </summary>
		private void ParseCurrencyInfo(Dictionary<string, object> hashtable, Dictionary<int, CurrencyInfo> result, bool replace) {
			var dict = new Dictionary<int, CurrencyInfo>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new CurrencyInfo(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Developers from the "developers" file, with the entity type and the field sharing
		/// one name.
		/// </summary>
		private void ParseDevelopers(Dictionary<string, object> hashtable, Dictionary<int, Developers> result, bool replace) {
			var dict = new Dictionary<int, Developers>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new Developers(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Dialogs from the "dialog" file. Example with replace false: Dialogs holding ids 1
		/// and 2 plus a file with ids 3 and 4 ends up with ids 1 to 4.
		/// </summary>
		private void ParseDialog(Dictionary<string, object> hashtable, Dictionary<int, Dialog> result, bool replace) {
			var dict = new Dictionary<int, Dialog>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new Dialog(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills DistanceAccuracys from the "distanceAccuracy" file; a row failing either version
		/// check never reaches the DistanceAccuracy constructor.
		/// </summary>
		private void ParseDistanceAccuracy(Dictionary<string, object> hashtable, Dictionary<int, DistanceAccuracy> result, bool replace) {
			var dict = new Dictionary<int, DistanceAccuracy>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new DistanceAccuracy(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills EncyclopediaPages from the "encyclopediaPage" file. If a constructor throws while
		/// merging, the rows before it stay added and the rows after it are never read.
		/// </summary>
		private void ParseEncyclopediaPage(Dictionary<string, object> hashtable, Dictionary<int, EncyclopediaPage> result, bool replace) {
			var dict = new Dictionary<int, EncyclopediaPage>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new EncyclopediaPage(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills FaqQuestions from the "faqQuestion" file, keyed by each row's own id.
		/// </summary>
		private void ParseFaqQuestion(Dictionary<string, object> hashtable, Dictionary<int, FaqQuestion> result, bool replace) {
			var dict = new Dictionary<int, FaqQuestion>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new FaqQuestion(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills ForceOutPVPBonus from the "forceOutPVPBonus" file, using the fully qualified
		/// global::ServerData type for both the table and its entries.
		/// </summary>
		private void ParseForceOutPVPBonus(Dictionary<string, object> hashtable, Dictionary<int, global::ServerData.ForceOutPVPBonus> result, bool replace) {
			var dict = new Dictionary<int, global::ServerData.ForceOutPVPBonus>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new global::ServerData.ForceOutPVPBonus(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Goals from the "goal" file. Replacing with a file whose table is absent clears
		/// Goals entirely.
		/// </summary>
		private void ParseGoal(Dictionary<string, object> hashtable, Dictionary<int, Goal> result, bool replace) {
			var dict = new Dictionary<int, Goal>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new Goal(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Helicopters from the "helicopters" file, one entity per accepted row.
		/// </summary>
		private void ParseHelicopters(Dictionary<string, object> hashtable, Dictionary<int, global::ServerData.Helicopters> result, bool replace) {
			var dict = new Dictionary<int, global::ServerData.Helicopters>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new global::ServerData.Helicopters(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Instances from the "instances" file; the JSON key of each row plays no part in the
		/// result, only the id inside it.
		/// </summary>
		private void ParseInstances(Dictionary<string, object> hashtable, Dictionary<int, global::ServerData.Instances> result, bool replace) {
			var dict = new Dictionary<int, global::ServerData.Instances>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new global::ServerData.Instances(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Items from the "items" file. Example: a row stored under key "a" whose _idText
		/// field holds 7 ends up as Items[7].
		/// </summary>
		private void ParseItem(Dictionary<string, object> hashtable, Dictionary<int, Item> result, bool replace) {
			var dict = new Dictionary<int, Item>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new Item(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills LoaderPhrases from the "loaderPhrases" file, a table kept apart from Phrases and
		/// not read by GetPhrase.
		/// </summary>
		private void ParseLoaderPhrases(Dictionary<string, object> hashtable, Dictionary<int, global::ServerData.LoaderPhrases> result, bool replace) {
			var dict = new Dictionary<int, global::ServerData.LoaderPhrases>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new global::ServerData.LoaderPhrases(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Locations from the "locations" file, one entity per accepted row.
		/// </summary>
		private void ParseLocation(Dictionary<string, object> hashtable, Dictionary<int, Location> result, bool replace) {
			var dict = new Dictionary<int, Location>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new Location(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Maps from the "maps" file, keyed by each row's own id.
		/// </summary>
		private void ParseMap(Dictionary<string, object> hashtable, Dictionary<int, global::ServerData.Map> result, bool replace) {
			var dict = new Dictionary<int, global::ServerData.Map>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new global::ServerData.Map(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills MiniGames from the "miniGame" file. A non-object entry in the table throws at the
		/// row cast before any MiniGame is built from it.
		/// </summary>
		private void ParseMiniGame(Dictionary<string, object> hashtable, Dictionary<int, MiniGame> result, bool replace) {
			var dict = new Dictionary<int, MiniGame>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new MiniGame(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills MoveRules from the "moveRules" file, one entity per accepted row.
		/// </summary>
		private void ParseMoveRules(Dictionary<string, object> hashtable, Dictionary<int, global::ServerData.MoveRules> result, bool replace) {
			var dict = new Dictionary<int, global::ServerData.MoveRules>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new global::ServerData.MoveRules(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Npcs from the "npc" file; with replace true, a throwing row leaves the previous
		/// Npcs as they were.
		/// </summary>
		private void ParseNpc(Dictionary<string, object> hashtable, Dictionary<int, Npc> result, bool replace) {
			var dict = new Dictionary<int, Npc>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new Npc(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Phrases, the table that GetPhrase searches by Code. Replacing it does not touch
		/// _phraseCashe, so codes looked up before the reload keep their cached text.
		/// </summary>
		private void ParsePhrases(Dictionary<string, object> hashtable, Dictionary<int, global::ServerData.Phrases> result, bool replace) {
			var dict = new Dictionary<int, global::ServerData.Phrases>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new global::ServerData.Phrases(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Players from the "player" file, keyed by each row's own id.
		/// </summary>
		private void ParsePlayer(Dictionary<string, object> hashtable, Dictionary<int, Player> result, bool replace) {
			var dict = new Dictionary<int, Player>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new Player(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills PlayerRanks from the "playerRank" file, one entity per accepted row.
		/// </summary>
		private void ParsePlayerRank(Dictionary<string, object> hashtable, Dictionary<int, PlayerRank> result, bool replace) {
			var dict = new Dictionary<int, PlayerRank>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new PlayerRank(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills PuzzleGames from the "puzzleGame" file, one entity per accepted row.
		/// </summary>
		private void ParsePuzzleGame(Dictionary<string, object> hashtable, Dictionary<int, PuzzleGame> result, bool replace) {
			var dict = new Dictionary<int, PuzzleGame>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new PuzzleGame(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Quests from the "quest" file. Example with replace true: Quests holding ids 5 and
		/// 6 and a file holding only 6 end with just id 6, built anew.
		/// </summary>
		private void ParseQuest(Dictionary<string, object> hashtable, Dictionary<int, Quest> result, bool replace) {
			var dict = new Dictionary<int, Quest>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new Quest(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills SearchPoints from the "searchPoint" file, one entity per accepted row.
		/// </summary>
		private void ParseSearchPoint(Dictionary<string, object> hashtable, Dictionary<int, SearchPoint> result, bool replace) {
			var dict = new Dictionary<int, SearchPoint>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new SearchPoint(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Replaces Settings with a new object built from the whole filtered table. Nothing is
		/// merged, so keys absent from a reloaded file are not carried over from the previous
		/// object.
		/// </summary>
		private void ParseSettings(Dictionary<string, object> hashtable) {
			_Settings = new Settings(this, hashtable);
		}
		/// <summary>
		/// Same pattern for SettingsBank: the previous object is simply dropped.
		/// </summary>
		private void ParseSettingsBank(Dictionary<string, object> hashtable) {
			_SettingsBank = new SettingsBank(this, hashtable);
		}
		/// <summary>
		/// SettingsBattle is rebuilt from the "settingsBattle" table on each load.
		/// </summary>
		private void ParseSettingsBattle(Dictionary<string, object> hashtable) {
			_SettingsBattle = new SettingsBattle(this, hashtable);
		}
		private void ParseSettingsCapture(Dictionary<string, object> hashtable) {
			_SettingsCapture = new SettingsCapture(this, hashtable);
		}
		private void ParseSettingsDominion(Dictionary<string, object> hashtable) {
			_SettingsDominion = new SettingsDominion(this, hashtable);
		}
		/// <summary>
		/// SettingsLocationAssault is rebuilt from its table on each load; an absent table still
		/// yields an object built from an empty dictionary.
		/// </summary>
		private void ParseSettingsLocationAssault(Dictionary<string, object> hashtable) {
			_SettingsLocationAssault = new SettingsLocationAssault(this, hashtable);
		}
		private void ParseSettingsOverlord(Dictionary<string, object> hashtable) {
			_SettingsOverlord = new SettingsOverlord(this, hashtable);
		}
		/// <summary>
		/// SettingsPvP and SettingsPvpRating come from two separate files and are set
		/// independently.
		/// </summary>
		private void ParseSettingsPvP(Dictionary<string, object> hashtable) {
			_SettingsPvP = new SettingsPvP(this, hashtable);
		}
		private void ParseSettingsPvpRating(Dictionary<string, object> hashtable) {
			_SettingsPvpRating = new SettingsPvpRating(this, hashtable);
		}
		private void ParseSettingsQuest(Dictionary<string, object> hashtable) {
			_SettingsQuest = new SettingsQuest(this, hashtable);
		}
		private void ParseSettingsTrader(Dictionary<string, object> hashtable) {
			_SettingsTrader = new SettingsTrader(this, hashtable);
		}
		/// <summary>
		/// SettingsTutorials is the last settings object; like the others it ignores replace.
		/// </summary>
		private void ParseSettingsTutorials(Dictionary<string, object> hashtable) {
			_SettingsTutorials = new SettingsTutorials(this, hashtable);
		}
		/// <summary>
		/// Fills SkillsArtikuls from the "skillsArtikul" file, one entity per accepted row.
		/// </summary>
		private void ParseSkillsArtikul(Dictionary<string, object> hashtable, Dictionary<int, SkillsArtikul> result, bool replace) {
			var dict = new Dictionary<int, SkillsArtikul>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new SkillsArtikul(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills SoundProfiles from the "soundProfile" file, keyed by each row's own id.
		/// </summary>
		private void ParseSoundProfile(Dictionary<string, object> hashtable, Dictionary<int, SoundProfile> result, bool replace) {
			var dict = new Dictionary<int, SoundProfile>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new SoundProfile(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills SpecialOffers from the "specialOffers" file, one entity per accepted row.
		/// </summary>
		private void ParseSpecialOffers(Dictionary<string, object> hashtable, Dictionary<int, global::ServerData.SpecialOffers> result, bool replace) {
			var dict = new Dictionary<int, global::ServerData.SpecialOffers>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new global::ServerData.SpecialOffers(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills StoreGoods from the "storeGood" file. Unlike BankGoods, no platform filter applies
		/// here.
		/// </summary>
		private void ParseStoreGood(Dictionary<string, object> hashtable, Dictionary<int, StoreGood> result, bool replace) {
			var dict = new Dictionary<int, StoreGood>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new StoreGood(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills StoreInvs from the "storeInv" file, one entity per accepted row.
		/// </summary>
		private void ParseStoreInv(Dictionary<string, object> hashtable, Dictionary<int, StoreInv> result, bool replace) {
			var dict = new Dictionary<int, StoreInv>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new StoreInv(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Tags from the "tag" file; BotTags is a separate table filled from "botTag".
		/// </summary>
		private void ParseTag(Dictionary<string, object> hashtable, Dictionary<int, Tag> result, bool replace) {
			var dict = new Dictionary<int, Tag>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new Tag(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Technologys from the "technology" file, one entity per accepted row.
		/// </summary>
		private void ParseTechnology(Dictionary<string, object> hashtable, Dictionary<int, Technology> result, bool replace) {
			var dict = new Dictionary<int, Technology>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new Technology(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Replaces Timeouts with an object built from the "timeouts" table; an absent table still
		/// produces an object, built from an empty dictionary.
		/// </summary>
		private void ParseTimeouts(Dictionary<string, object> hashtable) {
			_Timeouts = new Timeouts(this, hashtable);
		}
		/// <summary>
		/// Fills TrashPoints from the "trashPoint" file, one entity per accepted row.
		/// </summary>
		private void ParseTrashPoint(Dictionary<string, object> hashtable, Dictionary<int, TrashPoint> result, bool replace) {
			var dict = new Dictionary<int, TrashPoint>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new TrashPoint(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills Units from the "bots" file rather than from a file named after the type.
		/// </summary>
		private void ParseUnit(Dictionary<string, object> hashtable, Dictionary<int, Unit> result, bool replace) {
			var dict = new Dictionary<int, Unit>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new Unit(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills UnitLevels from the "botLevels" file.
		/// </summary>
		private void ParseUnitLevel(Dictionary<string, object> hashtable, Dictionary<int, UnitLevel> result, bool replace) {
			var dict = new Dictionary<int, UnitLevel>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new UnitLevel(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills UnitsGroups from the "botGroups" file.
		/// </summary>
		private void ParseUnitsGroup(Dictionary<string, object> hashtable, Dictionary<int, UnitsGroup> result, bool replace) {
			var dict = new Dictionary<int, UnitsGroup>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new UnitsGroup(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills VipLevels from the "vipLevel" file. A repeated id while merging throws from Add
		/// and stops the rest of the file from loading.
		/// </summary>
		private void ParseVipLevel(Dictionary<string, object> hashtable, Dictionary<int, VipLevel> result, bool replace) {
			var dict = new Dictionary<int, VipLevel>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new VipLevel(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
		/// <summary>
		/// Fills WeaponReloadDatas from the "weaponReloadData" file, the last name AddFileText
		/// checks.
		/// </summary>
		private void ParseWeaponReloadData(Dictionary<string, object> hashtable, Dictionary<int, WeaponReloadData> result, bool replace) {
			var dict = new Dictionary<int, WeaponReloadData>();
			var dictCur = replace ? dict : result;

			foreach (var keyPair in hashtable.Keys) {
				var row = (Dictionary<string, object>)hashtable[keyPair];
				if (IsValidVersionFilter(row)) {
					var entry=JsonUtils.JsonGetInt(_idText, row);
					var data = new WeaponReloadData(entry, this, (Dictionary<string, object>)hashtable[keyPair]);
					dictCur.Add(entry, data);
				}
			}
			// With replace true, WeaponReloadDatas ends up holding exactly the rows of this file
			// that passed both version checks.
			if (replace) {
				result.Clear();
				foreach (var i in dictCur) {
					result.Add(i.Key,i.Value);
				}
			}
		}
	}
}
