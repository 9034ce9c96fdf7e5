/*
 * Keeps game content files, the save game and a few flags in a local SQLite database, and fills or
 * refreshes that content from bundled resources and from a web server. Call Start first, because
 * it opens the connection every other method uses. CreateContentFromInternet then copies bundled
 * files into the database, opens a savepoint and downloads whatever the remote config lists with a
 * changed hash. CreateStorage afterwards decodes the stored text files into a Storage object. The
 * savepoint name held in a field links these calls: Commit releases it, Rollback discards it, and
 * CreateStorage retries once after a rollback while it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Assets.Plugins.GameModel;
using System.IO;
using SQLite;
using ServerData;
using Assets.Plugins.Common;
using UnityEngine;

class DataManagerSqlite : LogBase, IDisposable
{
	/// <summary>
	/// Static, so cloud save data passed to SaveGameCloud stays visible across every instance until
	/// TakeCloudData takes it.
	/// </summary>
	private static GameSaveData _cloudData;
	/// <summary>
	/// Set by CreateStorage; GetTemplateFileUrl reads it, so it needs CreateStorage to have run
	/// first.
	/// </summary>
	private AdminDataConfigFile _configFile;
	/// <summary>
	/// Milliseconds (15 s), passed to DownloadFiles as both the connect and the read/write timeout.
	/// </summary>
	public int WebWaitTimeout = 15 * 1000;
	private readonly string ApplicationDataPath = Application.dataPath + "/Resources";
	private List<string> _newFilesFromInternet = new List<string>();
	private bool _saveFileToEditor;
	private SQLiteConnection _db;
	/// <summary>
	/// Non-null only while the savepoint opened by CreateContentFromInternet is neither released
	/// nor rolled back.
	/// </summary>
	private string _savePointNameCreateContentFromInternet;


	/// <summary>
	/// Row of binary files keyed by language-prefixed file name; it also holds the save game and
	/// the bonus flags as rows under fixed keys.
	/// </summary>
	private class FileDataTableEntry
	{
		public FileDataTableEntry()
		{
		}

		public FileDataTableEntry(string fileName, byte[] fileData)
		{
			FileName = fileName;
			FileData = fileData;
		}

		[PrimaryKey]
		public string FileName { get; set; }
		public byte[] FileData { get; set; }
	}

	private class FileTextTableEntry
	{
		public FileTextTableEntry()
		{
		}

		public FileTextTableEntry(string fileName, string fileText)
		{
			FileName = fileName;
			FileText = fileText;
		}

		[PrimaryKey]
		public string FileName { get; set; }
		public string FileText { get; set; }
	}

	private class StringBoolTableEntry
	{
		public StringBoolTableEntry()
		{
		}

		public StringBoolTableEntry(string key, bool value)
		{
			Key = key;
			Value = value;
		}

		/// <summary>
		/// Builds the per-language marker key, for example "en" gives "cfr_en".
		/// </summary>
		public static string CopiedFromResourcesKey(string language)
		{
			return "cfr_" + language;
		}


		[PrimaryKey]
		public string Key { get; set; }
		public bool Value { get; set; }
	}

	private class SaveTableEntry
	{
		public static string DefaultKey = "gs";

		public SaveTableEntry()
		{
		}

		[PrimaryKey]
		public string FileName { get; set; }
		public byte[] FileData { get; set; }
	}



	public DataManagerSqlite(string language, string resourcesStoragePath, string deviceStoragePath, string internetUrl)
	{
		_logPrefix = () => "DataManagerSqlite";
		LogAction = args => Utils.LogNoFrameInfo(args);
		Language = language;
		ResourcesStoragePath = resourcesStoragePath;
		DeviceStoragePath = deviceStoragePath;
		InternetUrl = internetUrl;
		// The database lives in the device storage path unless StableDirectoryPath is reassigned
		// before Start.
		StableDirectoryPath = DeviceStoragePath;
	}

	public string Language { get; set; }
	public string ResourcesStoragePath { get; set; }
	public string DeviceStoragePath { get; set; }
	public string InternetUrl { get; set; }
	public string StableDirectoryPath { get; set; }
	public string RemoteBankFileUrl { get; private set; }

	/// <summary>
	/// Must run before any other database call, since _db stays null until here.
	/// </summary>
	public void Start()
	{
		if (!Directory.Exists(StableDirectoryPath))
		{
			Directory.CreateDirectory(StableDirectoryPath);
		}

		var dbPath = Path.Combine(StableDirectoryPath, "evodata");

		_db = new SQLiteConnection(dbPath,
			SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.PrivateCache, false);

		// All four tables are created in one transaction, so a failure leaves none of them
		// half-made.
		_db.RunInTransaction(() =>
		{
			_db.CreateTable<FileTextTableEntry>();
			_db.CreateTable<FileDataTableEntry>();
			_db.CreateTable<StringBoolTableEntry>();
			_db.CreateTable<SaveTableEntry>();
		});
	}

	public void CreateStableFromResources()
	{
		_db.RunInTransaction(() =>
		{
			CreateStableFromResourcesImpl();
			Log("CreateStableFromResources success");
		});
	}

	public ServerData.Storage Storage { get; private set; }

	public byte[] GetMapBytes(int id)
	{
		// For id 7 and Language "en" this looks up "en_map_7.map.bytes"; the result is null when
		// no such row exists.
		var item = "map_" + id + ".map.bytes";
		var key = GetFileNameKey(item);
		return GetFileBytes(key);
	}

	public void Dispose()
	{
		if (_db != null)
		{
			_db.Close();
			_db = null;
		}
	}

	public void SaveGame(byte[] bytes)
	{
		_db.RunInTransaction(() =>
		{
			_db.InsertOrReplace(new FileDataTableEntry(SaveGameKey, bytes));
		});
		// If a CreateContentFromInternet savepoint is still open, this releases it, so saving the
		// game also keeps the downloaded content.
		Commit();
	}

	public void PutSaveToCloud(bool force, string suffix = "")
	{
		if (ModelGame.I != null)
		{
			ICloudManager s = ModelGame.I.CloudManager;
			if (s != null)
			{
                byte[] b = GetSaveGameBytes();
				Utils.Log("PutSaveToCloud: " + (b == null ? "(null)" : "" + b.Length));
				if (b != null && b.Length > 0)
				{
					s.PutData(b, force, suffix);
				}
			}
		}
	}

    internal void SaveGameCloud(GameSaveData gameSaveData)
    {
        Log("SaveGameCloud");
        _cloudData = gameSaveData;
    }

	/// <summary>
	/// Checks the marker row written by SetGiveBonusAtStartupGameKey; an empty byte array is
	/// enough, since only the row's presence counts.
	/// </summary>
	public bool IsGiveBonusAtStartupGameKey()
	{
		var cFile = GetSingle<FileDataTableEntry>(x => x.FileName == GiveBonusAtStartupGameKey);
		return cFile != null;
	}

	public void SetGiveBonusAtStartupGameKey()
	{
		_db.RunInTransaction(() =>
		{
			_db.InsertOrReplace(new FileDataTableEntry(GiveBonusAtStartupGameKey, new byte[0]));
		});
	}

	/// <summary>
	/// Deletes the save row by primary key and, in the same transaction, sets or clears the marker
	/// that IsGiveBonusAtStartup reads.
	/// </summary>
	public void RemoveSaveGame(bool addBonusAtNextStart = false)
	{
		Log("RemoveSaveGame");
		_db.RunInTransaction(() =>
		{
			_db.Delete(new FileDataTableEntry(SaveGameKey, null));
			if (addBonusAtNextStart)
			{
				_db.InsertOrReplace(new FileDataTableEntry(GiveBonusAtStartupGameKeyClicked, new byte[0]));
			}
			else
			{
				_db.Delete(new FileDataTableEntry(GiveBonusAtStartupGameKeyClicked, new byte[0]));
			}
		});
	}

	public void CreateStorage()
	{
		// Allows one retry: a failure while the download savepoint is open rolls back to the
		// previous content and the loop rebuilds from it.
		const int count = 2;
		for (var i = 0; i < count; i++)
		{
			// Read before each attempt; after a rollback it is false, so a second failure is
			// rethrown to the caller.
			var isNeedRollback = _savePointNameCreateContentFromInternet != null;
			try
			{
				var storage = new Storage();
				
				var configFile = new AdminDataConfigFile(GetConfigFileText());
				_configFile = configFile;
				SetRemoteBankFileUrl(configFile);

				foreach (var file in configFile._files)
				{
					if (file.IsTextData)
					{
						var cfn = GetFileNameKey(file.FileNameWithExt);
						var cFile = GetSingle<FileDataTableEntry>(x => x.FileName == cfn);
						try
						{
							// Reports the loop pass and the key to the check when the stored row
							// is missing.
							Invs.Inv(cFile != null, "cFile != null", i, cfn);
							var text = Utils.DecodeCompressedToString(cFile.FileData, Utils.SKBAD);
							storage.AddFileText(file.Name, text);
						}
						catch (Exception ex)
						{
							// The wrapped message names the file, the stored byte count (or
							// "(null)") and its path, so a bad download can be traced.
							throw new Exception("CreateStorage file process failed " + file.Name + " " + (cFile == null || cFile.FileData == null ? "(null)" : "" + cFile.FileData.Length) + " " + file.Path, ex);
						}
					}
				}

                GeneratorUtils.PostCreateStorage(storage);

				Utils.LogToProfileApi("SERVERDATA VERSION " + storage.Settings.MinExeVersion);

				// Storage is assigned only after every file decodes and PostCreateStorage
				// succeeds, so a failed attempt never exposes a partial Storage.
				Storage = storage;

				Log("CreateStorage success", i);
				break;
			}
			catch (Exception ex)
			{
				if (isNeedRollback)
				{
					Log("CreateStorage fail rollback", Utils.MessageAndStacktraceWithInners(ex));
					Rollback();
				}
				else
				{
					throw;
				}
			}
		}
	}

	public bool IsHasCloudData()
	{
		return _cloudData != null;
	}

	/// <summary>
	/// Hands the cloud data over through Utils.TakeAndSetNull and returns its bytes.
	/// </summary>
	public byte[] TakeCloudData()
	{
		var res = Utils.TakeAndSetNull(ref _cloudData).TextBytes;
		return res;
	}

	public byte[] GetSaveGameBytes()
	{
        return GetFileBytes(SaveGameKey);
    }

    public bool IsExistsSaveGame()
    {
        // Pending cloud data counts as a save even when the database has no save row.
        return IsHasCloudData() || GetSaveGameBytes() != null;
    }

	public void CreateContentFromInternet()
	{
		// A second call while the savepoint is still open is rejected, because nested savepoints
		// would confuse Commit and Rollback.
		Invs.Inv(_savePointNameCreateContentFromInternet == null, "_savePointNameCreateContentFromInternet == null");

		CreateStableFromResources();
		// The savepoint comes after the resources copy, so a rollback keeps the bundled content
		// and drops only the downloads.
		_savePointNameCreateContentFromInternet = _db.SaveTransactionPoint();
		try
		{
			CreateContentFromInternetImpl();
			Log("CreateContentFromInternet success");
		}
		catch (Exception ex)
		{
			Log("CreateContentFromInternet fail " + ex.Message);
			Rollback();
			throw;
		}
	}


	private string SaveGameKey
	{
		get { return "gs"; }
	}

	private string GiveBonusAtStartupGameKey
	{
		get { return "gbas"; }
	}

	private string GiveBonusAtStartupGameKeyClicked
	{
		get { return "gbas_cl"; }
	}

	public bool IsGiveBonusAtStartup
	{
		get 
		{
			return _db.Find<FileDataTableEntry>(GiveBonusAtStartupGameKeyClicked) != null;
		}
	}

	public string GetTemplateFileUrl(string templateName)
	{
		// Looks up the template by config name and joins the server URL with its relative path;
		// null when the config does not list it.
		var tempItem = _configFile._files.Find(x => x.Name == templateName);
		if (tempItem != null)
		{
			return Utils.CombinePath(InternetUrl, tempItem.Path);
		}
		return null;
	}

	private void SetRemoteBankFileUrl(AdminDataConfigFile configFile)
	{
		// Only the first config that lists a "bank" file sets the URL; later CreateStorage calls
		// keep it.
		if (string.IsNullOrEmpty(RemoteBankFileUrl))
		{
			var bank = configFile._files.Find(x => x.Name == "bank");
			if (bank != null)
			{
				RemoteBankFileUrl = Utils.CombinePath(InternetUrl, bank.Path);
			}
		}
	}

	private void CreateStableFromResourcesImpl()
	{
		var hasFilesFromResources = IsHasFilesFromResources();
		var loadPath = Path.Combine(ResourcesStoragePath, Language);
		// Once resources have been copied for this language, they are copied again only when their
		// settings MinExeVersion is strictly higher than the stored one, for example resources 12
		// against database 10.
		if (hasFilesFromResources)
		{
			/////////////////////////////////
			// устаревшая версия ресурсов
			/////////////////////////////////

			var resourcesSettingsBytes = Utils.LoadBinaryFromResources(loadPath + "/settings.json");
			var resourcesSettingsText = Utils.DecodeCompressedToString(resourcesSettingsBytes, Utils.SKBAD);
			var dbSettingsText = GetDbSettingsFileText();
			var resourcesMinExeVersion = AdminDataConfigFile.MinExeVersion(resourcesSettingsText);
			var dbMinExeVersion = AdminDataConfigFile.MinExeVersion(dbSettingsText);

			Utils.LogToProfileApi("resourcesSettingsVersion=" + resourcesMinExeVersion + "dbSettingsVersion=" + dbMinExeVersion);

			if (resourcesMinExeVersion <= dbMinExeVersion)
			{
				return;
			}
		}

		////////////////
		// Берем из папки с игрой
		////////////////

		var configFileName = GetConfigFileName(Language);
		var configPath = Path.Combine(ResourcesStoragePath, Utils.RemoveExtension(configFileName));
		var configText = Utils.LoadTextFromResources(configPath);
		var config = new AdminDataConfigFile(configText);
		foreach (var fileItem in config._files)
		{
			var fName = fileItem.FileNameWithExt;
			// The resource path drops the file extension before loading from Resources.
			var path = loadPath + "/"  + Utils.RemoveExtension(fName);
			var fileData = Utils.LoadBinaryFromResources(path);
			_db.InsertOrReplace(new FileDataTableEntry(GetFileNameKey(fName), fileData));
		}
		_db.InsertOrReplace(new FileTextTableEntry(GetFileNameKey(configFileName), configText));

		var copiedFromResourcesMarker = new StringBoolTableEntry(StringBoolTableEntry.CopiedFromResourcesKey(Language), true);

		// The marker is inserted only on the first copy; a later copy finds it already there, and
		// a plain Insert would clash on the primary key.
		if (!hasFilesFromResources)
		{
			_db.Insert(copiedFromResourcesMarker);
		}
	}

	private bool IsHasFilesFromResources()
	{
		var key = StringBoolTableEntry.CopiedFromResourcesKey(Language);
		var cKey = GetSingle<StringBoolTableEntry>(x => x.Key == key);
		return cKey != null;
	}

	/// <summary>
	/// Returns the first matching row or default(T), which is null for these row classes.
	/// </summary>
	private T GetSingle<T>(Expression<Func<T, bool>> predicate) where T : new()
	{
		var table = _db.Table<T>();
		var query = table.Where(predicate);
		var result = query.FirstOrDefault();
		return result;
	}

	/// <summary>
	/// Prefixes the language, so "settings.json.bytes" with "en" becomes "en_settings.json.bytes"
	/// and each language keeps separate rows.
	/// </summary>
	private string GetFileNameKey(string fileName)
	{
		return Language + "_" + fileName;
	}

	/// <summary>
	/// Builds the key from Language alone, so it always names the current language's config row.
	/// </summary>
	private string GetFileNameKey(AdminDataConfigFile file)
	{
		return GetFileNameKey(GetConfigFileName(Language));
	}

	private string GetFileNameKey(AdminDataConfigFile.FileInfo file)
	{
		return Language + "_" + file.FileNameWithExt;
	}

	private static string GetConfigFileName(string language)
	{
		return "config_" + language + ".json.txt";
	}

	private void Rollback()
	{
		_db.Rollback();
		_savePointNameCreateContentFromInternet = null;
	}

	/// <summary>
	/// Releases the download savepoint when one is open, otherwise commits directly; in both cases
	/// the savepoint field ends up null.
	/// </summary>
	private void Commit()
	{
		if (_savePointNameCreateContentFromInternet != null)
		{
			_db.Release(_savePointNameCreateContentFromInternet);
			_savePointNameCreateContentFromInternet = null;
		}
		else
		{
			_db.Commit();
		}

		if (_saveFileToEditor)
		{
			_saveFileToEditor = false;
			SaveFilesToEditor();
		}
	}

	private string GetConfigFileText()
	{
		var configFileName = GetConfigFileName(Language);
		var configFileKey = GetFileNameKey(configFileName);

		var fileEntry = GetSingle<FileTextTableEntry>(x => x.FileName == configFileKey);
		// Throws through the check when the config row is missing, which is the case until
		// CreateStableFromResources has run for this language.
		Invs.Inv(fileEntry != null, "GetConfigFileText fileEntry != null");
		return fileEntry.FileText;
	}

	private string GetDbSettingsFileText()
	{
		var fileNameKey = GetFileNameKey("settings.json.bytes");
		var fileEntry = GetSingle<FileDataTableEntry>(x => x.FileName == fileNameKey);
		var text = Utils.DecodeCompressedToString(fileEntry.FileData, Utils.SKBAD);
		return text;
	}

	private void CreateContentFromInternetImpl()
	{
		// Seconds; each stage checks the elapsed real time and throws once 40 s have passed, and
		// CreateContentFromInternet then rolls back.
		var maxTime = 40f;
		var startTime = Time.realtimeSinceStartup;

		// 1. Скачать Config

		var configTextInDb = GetConfigFileText();

		var address = InternetUrl + "shr/j/config_" + Language + ".js";
		var configTextFromInternet = DownloadFiles.DownloadTextFile(address, WebWaitTimeout, this);

		// Identical text means nothing changed, so the savepoint is released and nothing is
		// downloaded.
		if (configTextFromInternet == configTextInDb)
		{
			Commit();
			return;
		}

		Invs.Inv(Time.realtimeSinceStartup - startTime < maxTime, "Time.realtimeSinceStartup - startTime < maxTime");

		// 2. Разобрать конфиги и сравнить и узнать файлы к скачиванию

		var configInDb = new AdminDataConfigFile(configTextInDb);
		var configFromInternet = new AdminDataConfigFile(configTextFromInternet);
		var needDownload = CompareConfigsAndSetNeedDownloadStateToRightFile(configInDb, configFromInternet);
		if (!needDownload)
		{
			Commit();
			return;
		}

		Invs.Inv(Time.realtimeSinceStartup - startTime < maxTime, "Time.realtimeSinceStartup - startTime < maxTime");
		// 3. Скачать и заменить settings.json, проверить что из интернета более новый чем в игре
		var settingsFileFromInternet = configFromInternet.FindFileWithName("settings");
		var settingsFileFromInternal = configInDb.FindFileWithName("settings");
		// Without a settings entry on either side the versions cannot be compared, so the update
		// stops and keeps the current content.
		if (settingsFileFromInternal == null || settingsFileFromInternet == null)
		{
			Commit();
			return;
		}

		Invs.Inv(Time.realtimeSinceStartup - startTime < maxTime, "Time.realtimeSinceStartup - startTime < maxTime");

		byte[] settingsField;
		string settingsText;
		string dbSettingsText;
		int minExeSettings;
		int minExeDbSettings;
		try
		{
			settingsField = DownloadFiles.DownloadBinaryFile(InternetUrl + settingsFileFromInternet.Path, WebWaitTimeout, this);
			settingsText = Utils.DecodeCompressedToString(settingsField, Utils.SKBAD);
			dbSettingsText = GetDbSettingsFileText();
			minExeSettings = AdminDataConfigFile.MinExeVersion(settingsText);
			minExeDbSettings = AdminDataConfigFile.MinExeVersion(dbSettingsText);

			// A server settings file with a lower MinExeVersion than the stored one is ignored,
			// and so is the whole update.
			if (minExeSettings < minExeDbSettings)
			{
				Utils.LogWarning("GGGGGGGGG-----------", minExeSettings, minExeDbSettings);
				Commit();
				return;
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("FAIL ADMIN settings.minExeVersion RECEIVE " + Utils.MessageAndStacktraceWithInners(ex));
			Commit();
			return;
		}

		Invs.Inv(Time.realtimeSinceStartup - startTime < maxTime, "Time.realtimeSinceStartup - startTime < maxTime");

		// 4. Скачать файлы и заменить

		foreach (var file in configFromInternet._files)
		{
			// Only files marked by CompareConfigsAndSetNeedDownloadStateToRightFile are fetched;
			// each download overwrites its row and is noted in _newFilesFromInternet.
			if (file.State == AdminDataConfigFile.FileInfo.StateE.NeedDownload)
			{
				var fileNameKey = GetFileNameKey(file);
				Log("NeedDownload", file.Path, file.Name, fileNameKey, InternetUrl + file.Path);
				var fileData = DownloadFiles.DownloadBinaryFile(InternetUrl + file.Path, WebWaitTimeout, this);
				Invs.Inv(Time.realtimeSinceStartup - startTime < maxTime, "Time.realtimeSinceStartup - startTime < maxTime");
				_db.InsertOrReplace(new FileDataTableEntry(fileNameKey, fileData));
				_newFilesFromInternet.Add(fileNameKey);
			}
		}

		// Config
		_db.InsertOrReplace(new FileTextTableEntry(GetFileNameKey(configInDb), configFromInternet.OriginalText));
	}


	/// <summary>
	/// Marks each file in the right config as NeedDownload when the left has no file of that name
	/// or a different hash; for example, with left {a:h1, b:h2} and right {a:h1, b:h3, c:h4}, it
	/// marks b and c and returns true.
	/// </summary>
	private static bool CompareConfigsAndSetNeedDownloadStateToRightFile(AdminDataConfigFile left, AdminDataConfigFile right)
	{
		var ret = false;

		foreach (var itemFromRight in right._files)
		{
			var itemFromLeft = left._files.Find(x => x.Name == itemFromRight.Name);
			if (itemFromLeft != null && itemFromLeft.Hash == itemFromRight.Hash)
			{
			}
			else
			{
				ret = true;
				itemFromRight.State = AdminDataConfigFile.FileInfo.StateE.NeedDownload;
			}
		}

		return ret;
	}

	private byte[] GetFileBytes(string name)
	{
		var cFile = GetSingle<FileDataTableEntry>(x => x.FileName == name);
		return cFile == null ? null : cFile.FileData;
	}

	private void SaveFilesToEditor()
	{
	}
}
