/*
 * Reads a JSON config listing template and data files with their hashes, then compares two such
 * configs to find entries that are new or changed and loads, saves or builds storage from their
 * contents. Subclasses supply the source through the two loader delegates set in their
 * constructors, and supply the path mapping through GetFilePath and ConfigFilePath. The usual
 * order is LoadFile first, then polling Done until the callback fills _files. After that,
 * LoadOwnFiles, LoadNewerFiles or LoadFilesToOther fill FileText and FileBinary on those entries.
 * SaveFrom and CreateStorage then read the filled entries.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using MiniJSON;

using Object = UnityEngine.Object;
using Resources = UnityEngine.Resources;
using TextAsset = UnityEngine.TextAsset;
using PlayerPrefs = UnityEngine.PlayerPrefs;
using Application = UnityEngine.Application;

namespace Assets.Plugins.ServerData.ServerDataDownload
{
    abstract class ConfigFile
    {
        /// <summary>
        /// Loads one text from a path and reports it through onSuccess or onError; the
        /// MonoBehaviour argument is the host passed in.
        /// </summary>
        protected delegate void LoadTextFromXXXD(UnityEngine.MonoBehaviour go, string path, ActionD<string> onSuccess, ActionD<string> onError);
        /// <summary>
        /// Loads many paths; isBinary and onSuccessFile take the index of the path in the given
        /// sequence, and onSuccess follows all the files.
        /// </summary>
        protected delegate void LoadTextsFromXXXD(UnityEngine.MonoBehaviour go, IEnumerable<string> pathes,
            FuncD<int, bool> isBinary, ActionD<int, string, byte[]> onSuccessFile, ActionD onSuccess, ActionD<string> onError);
        protected LoadTextFromXXXD _loadTextFrom;
        protected LoadTextsFromXXXD _loadTextsFrom;
        protected readonly ServerDataDownloader2 _host;

        /// <summary>
        /// Entries parsed from the config text, filled with content later by the loading methods.
        /// </summary>
        internal List<global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo> _files 
            = new List<global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo>();
        public string OriginalText;

        public abstract int Latency { get; }
        public abstract string ConfigFilePath { get; }
        protected abstract string GetFilePath(string path);

        public ConfigFile(ServerDataDownloader2 host)
        {
            _host = host;
        }

        public bool IsNewer(ConfigFile other)
        {
            // True when this config has any entry that is missing from the other config or has a
            // different hash.
            List<global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo> newer = FindNewer(_files, other._files);
            return newer.Count > 0;
        }

        /// <summary>
        /// Returns -1 when this side has any entry the other lacks or any entry with a changed
        /// hash, and 1 when only the other side has extra entries; when a hash differs, the first
        /// check already returns -1.
        /// </summary>
        public int CompareNewer(ConfigFile other)
        {
            List<global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo> newer = FindNewer(_files, other._files);
            if (newer.Count > 0) return -1;
            newer = FindNewer(other._files, _files);
            if (newer.Count > 0) return 1;
            return 0;
        }

        /// <summary>
        /// Matching is by Name, and only the first entry with that name in compareWith is checked.
        /// Example: my {a:h1, b:h2, c:h4} against {a:h1, b:h3} yields [b, c].
        /// </summary>
        protected static List<global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo> FindNewer(
            List<global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo> my,
            List<global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo> compareWith
            )
        {
            var newer = new List<global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo>();
            foreach (var file1 in my)
            {
                // The predicate adds to the result as a side effect when names match but hashes
                // differ, then returns true to stop the search.
                var file2 = compareWith.Find(x =>
                    {
                        if (file1.Name != x.Name) return false;
                        if (file1.Hash != x.Hash) newer.Add(file1);
                        return true;
                    });
                if (file2 == null)
                    newer.Add(file1);
            }
            return newer;
        }

        /// <summary>
        /// Callback for LoadFile that rebuilds _files from the JSON. A null or empty text sets
        /// Loaded with no entries, and a parse or cast failure sets Error and leaves Loaded false.
        /// </summary>
        protected void OnFileLoadSuccess(string text)
        {
            OriginalText = text;
            Utils.Log("CONFIG FILE LOAD SUCCESSUFULL", GetType().Name);
            // The list is cleared before parsing, so a failed parse can leave only some entries.
            _files.Clear();

            try
            {
                if (!string.IsNullOrEmpty(text))
                {
                    Dictionary<string, System.Object> result =
                        (Dictionary<string, System.Object>) Json.Deserialize(text);

                    string section = global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo.SectionTemplates;
                    // Templates are read from settings.templates and named by their JSON key;
                    // these become the text entries (IsTextData).
                    Dictionary<string, System.Object> templates = JsonUtils.JsonGetHashtable(section,
                        JsonUtils.JsonGetHashtable("settings", result));
                    foreach (string key in templates.Keys)
                    {
                        var data = (Dictionary<string, System.Object>) templates[key];
                        string path = (string) data["path"];
                        string hash = (string) data["md5"];
                        _files.Add(new global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo { Name = key, Path = path, Hash = hash, Section = section });
                    }

                    section = global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo.SectionFiles;
                    // The files section is optional and falls back to an empty dictionary; its
                    // entries are named by the file name of their path without extension.
                    Dictionary<string, System.Object> files = JsonUtils.JsonGet<Dictionary<string, System.Object>>(section,
                        JsonUtils.JsonGetHashtable("settings", result), new Dictionary<string, object>());
                    foreach (var keyValuePair in files)
                    {
                        var data = (Dictionary<string, System.Object>) files[keyValuePair.Key];
                        string path = (string) data["path"];
                        string hash = (string) data["md5"];
                        _files.Add(new global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo { Name = Path.GetFileNameWithoutExtension(path), Path = path, Hash = hash, Section = section });
                    }
                }

                Loaded = true;
            }
            catch (Exception ex)
            {
                Error = "Parse error " + Utils.MessageAndStacktraceWithInners(ex);
            }
            
        }
        /// <summary>
        /// A failed load counts as loaded with no error, so Done turns true and _files keeps
        /// whatever it held before.
        /// </summary>
        protected void OnFileLoadFail(string error)
        {
            Loaded = true;
            Error = null;
        }

        public bool Loaded { get; private set; }
        public string Error { get; private set; }
        /// <summary>
        /// Becomes true once either load callback has run.
        /// </summary>
        public bool Done { get { return Loaded || Error != null; } }

        /// <summary>
        /// The result arrives only through the callbacks, so callers poll Done.
        /// </summary>
        public void LoadFile()
        {
            var configFilePath = ConfigFilePath;
            _loadTextFrom(_host, configFilePath, OnFileLoadSuccess, OnFileLoadFail);
        }

        /// <summary>
        /// Writes the other config's raw text under this source's save path, then writes each of
        /// the other's files whose path is missing here or whose hash differs. Text is preferred
        /// unless the host uses binary; entries with neither text nor bytes are skipped.
        /// </summary>
        public virtual void SaveFrom(ConfigFile other)
        {
            var saveFilePath = SaveFilePathBase + ConfigFilePath + ConfigFileSaveExt;
            Utils.Log("SAVE CONFIG FILE", saveFilePath);
            SaveFile(saveFilePath, other.OriginalText);
            foreach (var otherFile in other._files)
            {
                var myFile = _files.Find(x => x.Path == otherFile.Path);
                if (myFile != null && myFile.Hash == otherFile.Hash) continue;
                saveFilePath = SaveFilePathBase + GetFilePath(otherFile.Path);
                if (otherFile.FileText != null && !_host.UseBinary)
                {
                    Utils.Log("SAVE TEXT FILE", saveFilePath, otherFile.FileTextSource, otherFile.FileText);
                    SaveFile(saveFilePath, otherFile.FileText);
                } 
                else if (otherFile.FileBinary != null)
                {
                    SaveFile(saveFilePath, otherFile.FileBinary);
                }
            }
        }

        /// <summary>
        /// Index i in every callback is the position in fileList, because the paths come from the
        /// same list in the same order.
        /// </summary>
        private void LoadFilesFromList(string msg, List<global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo> fileList, ActionD onSuccess, ActionD<string> onError)
        {
            try
            {
                 // The isBinary predicate asks for bytes for every non-template file, and for all
                 // files when the host uses binary.
                 _loadTextsFrom(_host, fileList.Select(x => GetFilePath(x.Path)),
                 (i) => !fileList[i].IsTextData || _host.UseBinary,
                 (i, text, data) =>
                 {
                     global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo file = fileList[i];
                     if (text != null)
                     {
                         file.FileText = text;
                         file.FileTextSource = GetFilePath(file.Path);
                         file.FileBinary = data;
                     }
                     else if (data != null)
                     {
                         // In binary mode a template arrives as compressed bytes and is decoded to
                         // text here; the raw bytes are kept too, and the decode time is added to
                         // the shared counter.
                         if (fileList[i].IsTextData && _host.UseBinary)
                         {
                             float time1 = UnityEngine.Time.realtimeSinceStartup;
                             file.FileText = Utils.DecodeCompressedToString(data, Utils.SKBAD);
                             float time2 = UnityEngine.Time.realtimeSinceStartup;
                             _accumDecodeTime += (time2 - time1);
                             file.FileTextSource = GetFilePath(file.Path);
                             file.FileBinary = data;
                         }
                         else
                         {
                             file.FileText = null;
                             file.FileTextSource = GetFilePath(file.Path);
                             file.FileBinary = data;
                         }
                     }
                 },
                 onSuccess,
                 onError
                 );
            }
            catch (Exception ex)
            {
                onError("LoadNewerFilesFromList failed " + msg + " " + Utils.MessageAndStacktraceWithInners(ex));
            }
        }

        /// <summary>
        /// Loads only entries that have no content yet, so entries already filled are not fetched
        /// again.
        /// </summary>
        public void LoadOwnFiles(ActionD onSuccess, ActionD<string> onError)
        {
            List<global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo> own = _files.Where(x => x.FileText == null && x.FileBinary == null).ToList();
            LoadFilesFromList("LoadOwnFilesText " + GetType().Name, own, onSuccess, onError);
        }

        /// <summary>
        /// Clears all own content, then loads only own entries that are new or changed against
        /// other. Returns false without calling either callback when there is nothing newer;
        /// otherwise it returns true after starting the load or after reporting an exception.
        /// </summary>
        public bool LoadNewerFiles(ConfigFile other, string info, ActionD onSuccess, ActionD<string> onError)
        {
            try
            {
                foreach (var own in _files)
                {
                    own.FileText = null;
                    own.FileBinary = null;
                }

                List<global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo> newer = FindNewer(_files, other._files);
                if (newer.Count > 0)
                {
                    LoadFilesFromList("LOAD CONFIG newer " + info, newer, onSuccess, onError);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                onError("LoadNewerFilesText failed " + Utils.MessageAndStacktraceWithInners(ex));
            }
            return true;
        }

        /// <summary>
        /// Fills the empty entries of withNewer using this source's loader and path mapping, so
        /// content for the other config comes from here. With nothing to load, onSuccess is called
        /// at once.
        /// </summary>
        internal void LoadFilesToOther(ConfigFile withNewer, string info, ActionD onSuccess, ActionD<string> onError)
        {
            try
            {
                List<global::Assets.Plugins.ServerData.ServerDataDownload.FileInfo> forLoad = withNewer._files.Where(x => x.FileText == null && x.FileBinary == null).ToList();
                if (forLoad.Count > 0)
                {
                    LoadFilesFromList("LOAD CONFIG older " + info, forLoad, onSuccess, onError);

                }
                else
                {
                    onSuccess();
                }
            }
            catch(Exception ex)
            {
                onError("LoadOtherFiles failed " + Utils.MessageAndStacktraceWithInners(ex));
            }
        }
        
        protected virtual string ConfigFileSaveExt { get { return string.Empty; } }

        public override string ToString()
        {
            return GetType().Name + "\n" + Utils.ParamsToString(_files, "    ", "\n");
        }

        protected virtual string SaveFilePathBase { get { return string.Empty; } }

        protected virtual void SaveFile(string path, string text)
        {
        }

        protected virtual void SaveFile(string path, byte[] data)
        {
        }

        /// <summary>
        /// Only template entries go into storage, keyed by Name; an entry with no text is logged
        /// and still added with null.
        /// </summary>
        internal global::ServerData.Storage CreateStorage()
        {
            Utils.Log("*** CreateStorage", GetType().Name);
            var storage = new global::ServerData.Storage();
            foreach (var file in _files)
            {
                if (file.IsTextData)
                {
                    if (file.FileText == null)
                    {
                        Utils.Log("NOFILETEXT", GetType().Name, file.Path, file.Section);
                    }
                    storage.AddFileText(file.Name, file.FileText);
                }
            }
            return storage;
        }

        /// <summary>
        /// Returns the stored Path of the first entry whose file name without extension equals
        /// fileName, or null when none does.
        /// </summary>
        public string GetFileUrl(string fileName)
        {
            foreach (var file in _files)
            {
                if (Path.GetFileNameWithoutExtension(file.Path) == fileName) return file.Path;
            }
            return null;
        }

        public string BankFilePath
        {
            get
            {
                foreach (var file in _files)
                {
                    // First entry whose path contains "bank." anywhere, for example "x/bank.json";
                    // null if no entry matches.
                    if (file.Path.Contains("bank.")) return file.Path;
                }
                return null;
            }
        }

        /// <summary>
        /// Static, so decode time from every instance adds into one total; nothing here resets it.
        /// </summary>
        public static float _accumDecodeTime;
    }
}
