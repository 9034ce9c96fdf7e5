/*
 * Parses an admin settings JSON text into one flat list of downloadable file descriptors, taken
 * from the "templates" and "files" objects under "settings" and tagged with their section. The
 * section later decides each file's extension and whether it counts as text data. A name lookup
 * searches that list by suffix. A separate static helper reads only the minimum executable version
 * from a settings text, without building the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;

class AdminDataConfigFile
{
    /// <summary>
    /// The input as given, kept even when it is null or empty.
    /// </summary>
    public readonly string OriginalText;
    public List<FileInfo> _files = new List<FileInfo>();
    public AdminDataConfigFile(string text)
    {
        OriginalText = text;
        _files.Clear();
        // A null or empty text leaves the list empty instead of reaching the parser.
        if (!string.IsNullOrEmpty(text))
        {
            var root = (Dictionary<string, object>)Json.Deserialize(text);
            string section = FileInfo.SectionTemplates;
            // In the templates section each entry key becomes the file name. Every entry needs a
            // "path" string or the dictionary indexer throws, while "md5" falls back to an empty
            // string.
            var a1 = JsonUtils.JsonGetHashtable(section, JsonUtils.JsonGetHashtable("settings", root));
            foreach (var key in a1.Keys)
            {
                var fileInfoHash = (Dictionary<string, object>)a1[key];
                string path = (string)fileInfoHash["path"];
                string hash = JsonUtils.JsonGet<string>("md5", fileInfoHash, string.Empty);
                _files.Add(new FileInfo { Name = key, Path = path, Hash = hash, Section = section });
            }
            section = FileInfo.SectionFiles;
            // The files section may be absent, because a missing object yields an empty
            // dictionary. Here the name comes from the path, so "a/b/city.map" gives "city".
            var a2 = JsonUtils.JsonGet<Dictionary<string, object>>(section, JsonUtils.JsonGetHashtable("settings", root), new Dictionary<string, object>());
            foreach (var pair in a2)
            {
                var fileInfoHash = (Dictionary<string, object>)a2[pair.Key];
                string path = (string)fileInfoHash["path"];
                string hash = JsonUtils.JsonGet<string>("md5", fileInfoHash, string.Empty);
                _files.Add(new FileInfo { Name = Path.GetFileNameWithoutExtension(path), Path = path, Hash = hash, Section = section });
            }
        }
    }
    internal static int MinExeVersion(string fileText)
    {
        var root = JsonUtils.Deserialize(fileText) as Dictionary<string, object>;
        var settings = JsonUtils.GetByPath(root, "settings");
        return JsonUtils.JsonGetInt("minExeVersion", settings);
    }
    /// <summary>
    /// Strips up to three extensions from the built file name and then matches by suffix.
    /// "Level1.json.bytes" becomes "Level1", which matches both "Level1" and "1". The first match
    /// in list order wins, and null is returned when nothing matches.
    /// </summary>
    internal FileInfo FindFileWithName(string name)
    {
        return _files.Find(x => Path.GetFileNameWithoutExtension(
            (Path.GetFileNameWithoutExtension(
                                                (Path.GetFileNameWithoutExtension((x.FileNameWithExt))))))
                                                .EndsWith(name));
    }
    public class FileInfo
    {
        public const string SectionTemplates = "templates";
        public const string SectionFiles = "files";
        string _path;
        public string Name;
        public string Hash;
        public string Section;
        /// <summary>
        /// Nothing here assigns this, so it starts at None.
        /// </summary>
        public StateE State;


        public string FileNameWithExt
        {
            // A templates entry named "Level1" gives "Level1.json.bytes"; an entry from any other
            // section gives "Level1.map.bytes".
            get { return Name + (Section == SectionTemplates ? ".json.bytes" : ".map.bytes"); }
        }
        public bool IsTextData
        {
            get { return Section == SectionTemplates; }
        }

        public string Path
        {
            get { return _path; }
            // Every stored path has "shr/j/" rewritten to "shr/je/". The value must not be null,
            // because Replace is called on it.
            set
            {
                _path = value;
                _path = _path.Replace("shr/j/", "shr/je/");
            }
        }

        public override string ToString()
        {
            return string.Format("{0} : {1} : {2} : {3}", Section, Path, Name, Hash);
        }

        public enum StateE { None, Ignore, NeedDownload, Downloaded }
    }
}
