/*
 * Reads a directory of JSON template descriptions plus two key=value text files, and writes C#
 * source: one class file per template and one Storage partial class that holds and parses them
 * all. ProcessDirectory must run first; it loads the words and settings files into _words and
 * _settings, then turns each other non-.meta file into a TemplateEntry keyed by its id.
 * Generate(path) builds each template's class text, sending each param by its datatype to a
 * GenerateXxx method, and collects write actions that run only after every template is built, so
 * text supplied through lambdas and "---N" placeholders can still be filled in. An untranslated
 * Cyrillic enum word sets HasRusWords, and Generate then stops before any file is written.
 */
using System.Collections.Generic;
using System.Linq;

namespace ServerData.CodeGenerator
{
    using System;
    using System.IO;
    using System.Text;
    using Yarx;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Holds all parse state between ProcessDirectory and Generate. Templates are keyed only by id,
    /// so a second file with an id already loaded makes ProcessText throw unless Clear runs first.
    /// </summary>
    public class ServerDataGenerator
    {
        /// <summary>
        /// Name of the optional key=value file loaded into _words; ProcessDirectory skips it when
        /// scanning for template files.
        /// </summary>
        const string WordsFileName = "__words__.txt";
        /// <summary>
        /// Name of the optional key=value file loaded into _settings; like the words file, it is
        /// never parsed as a template.
        /// </summary>
        const string SettingsFileName = "__settings__.txt";
        /// <summary>
        /// Emitted verbatim into Storage, with single braces because it is appended without a
        /// format step. The generated method looks up the named table in a file's JSON. It keeps
        /// each entry whose value is not a dictionary (JsonTryGet gives null) or whose dictionary
        /// passes IsValidVersion, and returns an empty dictionary when the table is absent.
        /// </summary>
        const string JsonGetTableText = @"Dictionary<string, object> JsonGetTable(string name, Dictionary<string, object> hashtable) 
{
    Dictionary<string, object> r = new Dictionary<string, object>();
    var t = JsonUtils.JsonGetHashtableNT(name, hashtable);
    if(t != null ){
        foreach (var c in t) {
            var hash = JsonUtils.JsonTryGet<Dictionary<string, object>>(c.Key, t, null);
            if (hash != null && !IsValidVersion(hash))
                continue;
            r.Add(c.Key, c.Value);
        }
    }
    return r;
}";
        /// <summary>
        /// Parse body for ordinary templates; GenerateStorage passes the TypeName for {0}. With
        /// replace false, entries go straight into result, so an id already present throws from
        /// Dictionary.Add. With replace true, they are gathered in temp and result is cleared and
        /// refilled only after the loop, so an exception mid-parse leaves result as it was.
        /// </summary>
        const string ParseAllText = @"void Parse{0}(Dictionary<string, object> hashtable, Dictionary<int, {0}> result, bool replace)
{{
    var temp = new Dictionary<int, {0}>();
    var addTo = replace ? temp : result;
    foreach (var key in hashtable.Keys)
    {{
        var dict = (Dictionary<string, object>) hashtable[key];
        if(StorageBase.IsValidVersionFilter(dict))
        {{
            var i = JsonUtils.JsonGetInt(_idText, dict);
            var t = new {0} (i, this, (Dictionary<string, object>)hashtable[key] );
            addTo.Add(i, t);
        }}
    }}
    if(replace) {{
        result.Clear();
        foreach(var c in addTo)
            result.Add(c.Key, c.Value);
    }}
}}";
        /// <summary>
        /// Same as ParseAllText, except that each built object is added only when IsAdd(t) returns
        /// true. GenerateStorage picks this body for templates listed in the "filter" setting.
        /// </summary>
        const string ParseAllTextWithFilter = @"void Parse{0}(Dictionary<string, object> hashtable, Dictionary<int, {0}> result, bool replace)
{{
    var temp = new Dictionary<int, {0}>();
    var addTo = replace ? temp : result;
    foreach (var key in hashtable.Keys)
    {{
        var dict = (Dictionary<string, object>) hashtable[key];
        if(StorageBase.IsValidVersionFilter(dict))
        {{
            var i = JsonUtils.JsonGetInt(_idText, dict);
            var t = new {0} (i, this, (Dictionary<string, object>)hashtable[key] );
            if(IsAdd(t))
            {{
                addTo.Add(i, t);
            }}
        }}
    }}
    if(replace) {{
        result.Clear();
        foreach(var c in addTo)
            result.Add(c.Key, c.Value);
    }}
}}";
        /// <summary>
        /// Parse body for templates named in the "settings" setting: the whole table becomes one
        /// object stored in the _{1} field instead of a dictionary keyed by id.
        /// </summary>
        const string ParseAllSettingsText = @"void Parse{0}(Dictionary<string, object> hashtable)
{{
    _{1} = new {0} (this, hashtable );
}}";
        /// <summary>
        /// IsRus reports a string as untranslated when any of its characters appears in this set.
        /// </summary>
        const string rusLetters = "ЙЦУКЕНГШЩЗХЪФЫВАПРОЛДЖЭЯЧСМИТЬБЮЁйцукенгшщзхъфывапролджэячсмитьбюё";
        /// <summary>
        /// Set by CheckedWord whenever an enum word has these letters and no _words entry; Generate
        /// checks it after all templates are built and then returns without writing anything.
        /// </summary>
        bool HasRusWords = false;

        /// <summary>
        /// Uses the dictionary indexer, so a settings file without a DefaultNamespace line makes
        /// every class and the Storage file fail with KeyNotFoundException.
        /// </summary>
        string DefaultNamespace { get { return _settings["DefaultNamespace"]; } }

        /// <summary>
        /// Run once by Generate, which copies and then clears the list before invoking, so actions
        /// added during that run are kept for a later Generate call.
        /// </summary>
        readonly List<Action> _actions = new List<Action>();
        /// <summary>
        /// Keyed by the "id" of each file's "template" object; link, object and index params look
        /// their targets up here by "link_id".
        /// </summary>
        readonly Dictionary<int, TemplateEntry> _templates = new Dictionary<int, TemplateEntry>();
        /// <summary>
        /// Maps a source enum word to the identifier used in the generated enum; filled from the
        /// words file.
        /// </summary>
        readonly Dictionary<string, string> _words = new Dictionary<string, string>();
        /// <summary>
        /// Setting name to raw value; most values are comma lists of labels or "Label:value" pairs,
        /// read by IsExistInSettings, FromSettingsSingle and FromSettingsEnum.
        /// </summary>
        readonly Dictionary<string, string> _settings = new Dictionary<string, string>();
        /// <summary>
        /// Paths are added when a template's text is built, before its write action runs, so after
        /// the HasRusWords early return the list holds paths that were not written.
        /// </summary>
        public List<string> GeneratedFilesList = new List<string>();
        /// <summary>
        /// Lazy cache of the trimmed "not_include_in_storage" labels; null means not yet built.
        /// </summary>
        List<string> _settingsNotInclude;
        /// <summary>
        /// Placeholder number to a function that gives the real type name once the linked
        /// template's field type is known; ApplyReplacers uses it at write time.
        /// </summary>
        Dictionary<int, FuncD<string>> _replacers = new Dictionary<int, FuncD<string>>();
        /// <summary>
        /// Starts at 1, so the first placeholder text is "---1"; it only grows, and Clear does not
        /// reset it.
        /// </summary>
        int _replaceCounter = 1;


        /// <summary>
        /// Resets parse state for a new directory. GeneratedFilesList, _replacers and
        /// _replaceCounter are left untouched, so their entries carry over into the next run.
        /// </summary>
        public void Clear()
        {
            HasRusWords = false;
            _settingsNotInclude = null;
            _actions.Clear();
            _templates.Clear();
            _words.Clear();
            _settings.Clear();
        }

        /// <summary>
        /// Words and settings are read before any template, because ParseParams calls IsSettings,
        /// which needs _settings. Only the top level of dirPath is scanned. Calling this twice
        /// without Clear throws from Dictionary.Add on the repeated words and settings keys.
        /// </summary>
        public void ProcessDirectory(string dirPath)
        {
            ReadWords(dirPath, WordsFileName, _words);
            ReadWords(dirPath, SettingsFileName, _settings);

            var files = Directory.GetFiles(dirPath);
            foreach (var file in files)
            {
                var name = Path.GetFileName(file);
                var ext = Path.GetExtension(name);
                // Sidecar .meta files sit next to every data file and are not JSON templates.
                if (ext == ".meta")
                    continue;
                if (name == WordsFileName)
                    continue;
                if (name == SettingsFileName)
                    continue;
                // The bare file name is only used in the wrapped exception message, so a bad file
                // can be found.
                var fileName = Path.GetFileNameWithoutExtension(file);
                var text = File.ReadAllText(file);
                ProcessText(fileName, text);
            }
        }

        /// <summary>
        /// The order matters: every template is built first, so every param has its TypeName set.
        /// Then queued actions run, then the class files are written with placeholders resolved,
        /// and the Storage file comes last.
        /// </summary>
        public void Generate(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            var actionsOriginal = new List<Action>();

            foreach (var template in _templates.Values)
            {
                // Each call fills the template's builders at once and returns the write step for
                // later; the false argument marks top-level links, which pass "this," to
                // Utils.GetFrom for server-data entries.
                actionsOriginal.Add(Generate(path, template, false));
            }

            // Untranslated enum words stop the run here, after logging, with no class or Storage
            // file written.
            if (HasRusWords) return;

            // A copy is run so the list can be cleared first; anything an action adds is left for
            // the next Generate call.
            var actions = new List<Action>(_actions);
            _actions.Clear();

            foreach (var action in actions)
                action();

            // The null check allows for a Generate overload returning no action; the write actions
            // resolve "---N" placeholders now that every template's param types are set.
            foreach (var action in actionsOriginal)
                    action?.Invoke();

            GenerateStorage(path);
        }

        /// <summary>
        /// Expects a JSON object with a "template" object (id, label, title) and a "params" object.
        /// A file without "params" is ignored. Any failure, including a duplicate template id, is
        /// rethrown wrapped with the file name.
        /// </summary>
        void ProcessText(string fileName, string text)
        {
            try
            {
                var hashTable = (Dictionary<string, object>)MiniJSON.Json.Deserialize(text);
                var templateHash = JsonUtils.JsonGetHashtable("template", hashTable);
                // Read after "template", so a file lacking "template" but having "params" still
                // reaches JsonGetHashtable for "template" first.
                if (!hashTable.ContainsKey("params")) return;
                var paramsHash = JsonUtils.JsonGetHashtable("params", hashTable);
                var template = new TemplateEntry(this)
                {
                    Id = JsonUtils.JsonGetInt("id", templateHash),
                    Label = JsonUtils.JsonGet<string>("label", templateHash),
                    Title = JsonUtils.JsonGet<string>("title", templateHash),
                };
                // Params are parsed before FileName is set, and IsSettings inside ParseParams
                // compares against Label, so it does not depend on FileName.
                ParseParams(template, paramsHash);
                // FileName always equals Label here; the partial, updateInPlace, filter and
                // not_include_in_storage settings, and the AddFileText dispatch, are all matched
                // against this value.
                template.FileName = template.Label;
                // A repeated template id is reported here; Dictionary.Add on the next line would
                // throw for the same case anyway.
                Invs.Inv(!_templates.ContainsKey(template.Id),
                         "!_templates.ContainsKey(template.Id)", template.Id);
                _templates.Add(template.Id, template);

            }
            catch (Exception e)
            {
                throw new Exception("ProcessText failed " + fileName, e);
            }
        }

        /// <summary>
        /// Returns the "customNew" entry for this label, such as "Label:Factory.Make" giving
        /// "Factory.Make", or null; callers then use "new " plus the TypeName as the element
        /// factory.
        /// </summary>
        internal string GetCustomNew(TemplateEntry template)
        {
            var n = FromSettingsSingle("customNew", template.Label);
            return n;
        }

        /// <summary>
        /// Reads the "settings" setting as a comma list of labels, each trimmed. With "settings =
        /// Config, Shop", the label "Shop" gives true and "Item" false; a missing setting gives
        /// false.
        /// </summary>
        internal bool IsSettings(TemplateEntry template)
        {
            var settings = string.Empty;
            if (!_settings.TryGetValue("settings", out settings))
                return false;
            var splt = settings.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var c in splt)
                if (c.Trim() == template.Label)
                    return true;
            return false;

        }

        /// <summary>
        /// Matches findWhat against each trimmed item of the comma list stored under settingName; a
        /// missing setting counts as not found.
        /// </summary>
        bool IsExistInSettings(string findWhat, string settingName)
        {
            var settings = string.Empty;
            if (!_settings.TryGetValue(settingName, out settings))
                return false;
            var splt = settings.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var find = splt.Find(x => x.Trim() == findWhat);
            return find != null;
        }

        /// <summary>
        /// True when the template's FileName is listed in "partial", which makes Generate emit a
        /// partial class.
        /// </summary>
        bool IsPartial(TemplateEntry template)
        {
            var r = IsExistInSettings(template.FileName, "partial");
            return r;
        }

        /// <summary>
        /// True when listed in "updateInPlace"; GenerateStorage then adds a reload-from-URL method
        /// for this template.
        /// </summary>
        bool IsUpdateInPlace(TemplateEntry template)
        {
            var r = IsExistInSettings(template.FileName, "updateInPlace");
            return r;
        }

        /// <summary>
        /// True when listed in "filter"; GenerateStorage then uses the parse body that calls IsAdd.
        /// </summary>
        bool IsHasFilter(TemplateEntry template)
        {
            var r = IsExistInSettings(template.FileName, "filter");
            return r;
        }

        /// <summary>
        /// Reads every "Label:ClassName" item of "moveTypeToRoot" for this label. A match makes
        /// GenerateJBuilderStruct write that struct beside the other class members instead of
        /// inside the jdbuilder text.
        /// </summary>
        bool IsMoveTypeToRoot(TemplateEntry template, string className)
        {
            var self = FromSettingsEnum("moveTypeToRoot", template.Label).FirstOrDefault(x => x == className);
            return self != null;
        }

        /// <summary>
        /// Builds the cache on first use. When the setting is missing, it returns true without
        /// building the cache, so every later call repeats the lookup and also returns true.
        /// </summary>
        internal bool IsIncludeTemplateInStorage(TemplateEntry template)
        {
            if (_settingsNotInclude == null)
            {
                var text = string.Empty;
                if (!_settings.TryGetValue("not_include_in_storage", out text))
                    return true;
                var splt = text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                _settingsNotInclude = new List<string>(splt.Length);
                foreach (var c in splt)
                    _settingsNotInclude.Add(c.Trim());
            }
            return !_settingsNotInclude.Contains(template.FileName);
        }

        /// <summary>
        /// Writes Storage.cs in five passes over _templates: the fields, the Parse methods, the
        /// AddFileText dispatch, the optional UpdateInPlace and InitBaseUrl members, then ToString.
        /// Templates excluded by not_include_in_storage are skipped in every pass except
        /// UpdateInPlace, which only checks the updateInPlace list.
        /// </summary>
        void GenerateStorage(string path)
        {
            var sb = new StringBuilder();

            sb.AppendLine(@"using System.Collections.Generic;").AppendLine()
                .AppendLine(@"using System.Globalization;").AppendLine();
            sb.AppendLine(string.Format(@"namespace {0}{{", DefaultNamespace)).AppendLine(@"public partial class Storage : StorageBase {");
            foreach (var template in _templates.Values)
            {
                if (IsIncludeTemplateInStorage(template))
                {
                    sb.AppendLine();
                    // A settings template holds one object, so it gets a field and a getter; any
                    // other template gets a dictionary from id to instance, filled by its Parse
                    // method.
                    if (IsSettings(template))
                    {
                        sb.AppendLine( "{0} _{0} = null;".F(template.VarName) );
                        sb.AppendLine( "internal {0} {0} {{ get{{ return _{0}; }} }}".F(template.VarName) );
                    }
                    else
                        sb.AppendLine(@"internal readonly Dictionary<int," + template.TypeName + "> " + template.VarName + @" = new Dictionary<int," + template.TypeName + ">();");
                }
            }

            foreach (var template in _templates.Values)
            {
                if (IsIncludeTemplateInStorage(template))
                {
                    // The precedence is settings, then filter, then the plain body, so a template
                    // listed in both "settings" and "filter" gets the settings body.
                    if (IsSettings(template))
                        sb.AppendLine().AppendLine(ParseAllSettingsText.F(template.TypeName, template.VarName));
                    else if (IsHasFilter(template))
                        sb.AppendLine().AppendLine(ParseAllTextWithFilter.F(template.TypeName));
                    else
                        sb.AppendLine().AppendLine(ParseAllText.F(template.TypeName));
                }
            }
            sb.AppendLine();
            sb.AppendLine(JsonGetTableText).AppendLine();

            // The two-argument overload appends, so ids already loaded make the generated Parse
            // throw; the UpdateInPlace methods call the three-argument form with true.
            sb.AppendLine(@"internal void AddFileText(string fileName, string fileText) { AddFileText(fileName, fileText, false); }");
            sb.AppendLine(@"internal void AddFileText(string fileName, string fileText, bool replace) {");
            sb.AppendLine(@"    var fileHash = (Dictionary<string, object>)MiniJSON.Json.Deserialize(fileText);");
            // Each included template adds an "if (fileName == ...)" block followed by "else ".
            // With templates A and B the result reads "if A {...} else if B {...} else {}; }", so
            // an unknown file name falls into the empty block.
            foreach (var template in _templates.Values)
            {
                if (IsIncludeTemplateInStorage(template))
                {
                    if (IsSettings(template))
                        sb.AppendLine( @"if (fileName == ""{0}"")
{{
 Parse{1}(JsonGetTable(""{0}"", fileHash));
}}".F(template.FileName, template.TypeName ));
                    else
                        sb.AppendLine(
                            @"if (fileName == ""{0}"")
{{
 Parse{2}(JsonGetTable(""{0}"", fileHash), {1}, replace);
}}".F(template.FileName, template.VarName, template.TypeName));
                    sb.Append(@"else ");
                }
            }
            sb.AppendLine(@"{}; }");

            // Matched by FileName regardless of the storage-inclusion setting; the block is
            // skipped entirely when no template is listed.
            var updateInPlace = _templates.Values.Where(x => IsUpdateInPlace(x)).ToList();
            if (updateInPlace.Count > 0)
            {
                foreach (var template in updateInPlace)
                {
                    sb.AppendLine(@"// generate UpdateInPlace for " + template.TypeName);
                    sb.AppendLine(@"string _updateInPlaceFilePath" + template.TypeName + @";");
                    sb.AppendLine(@"internal void UpdateInPlace" + template.TypeName + @"(UnityEngine.MonoBehaviour mono, ActionD onSuccess, ActionD<string> onError)");
                    sb.AppendLine(@"{");
                    // The generated method downloads the file from the path set by InitBaseUrl,
                    // reparses it with replace true so existing entries are swapped only after a
                    // full parse, then calls onSuccess; download errors go to onError.
                    sb.AppendLine(@"Utils.LoadAdminBinaryTextFromInternet(mono, _updateInPlaceFilePath" + template.TypeName + @", (fileText) =>");
                    sb.AppendLine(@"{");
                    sb.AppendLine(@"AddFileText(""" + template.FileName + @""", fileText, true);");
                    sb.AppendLine(@"onSuccess();");
                    sb.AppendLine(@"}, onError);");
                    sb.AppendLine(@"}");
                    sb.AppendLine(@"");
                }
                // InitBaseUrl must run before any UpdateInPlace method, because those read the
                // _updateInPlaceFilePath fields it sets from getTemplateFileUrl.
                sb.AppendLine(@"internal void InitBaseUrl(System.Func<string,string> getTemplateFileUrl) {");
                sb.AppendLine(@"this.GetTemplateFileUrl = getTemplateFileUrl;");
                foreach (var template in updateInPlace)
                    sb.AppendLine(@"this._updateInPlaceFilePath" + template.TypeName + @" = this.GetTemplateFileUrl(""" + template.FileName + @""");");
                sb.AppendLine(@"}");
                sb.AppendLine(@"");
            }

            // The generated ToString prints one "Name=" line per included template, using
            // Utils.ToString on its dictionary or settings object.
            sb.AppendLine(@"public override string ToString() { var sb = new System.Text.StringBuilder(); ");
            foreach (var template in _templates.Values)
            {
                if (IsIncludeTemplateInStorage(template))
                {
                    sb.AppendLine(@"sb.AppendLine(""" + template.VarName + @"=""" + @" + Utils.ToString(" + template.VarName + @"));");
                }
            }
            sb.AppendLine(@" return sb.ToString(); }");

            sb.AppendLine("}").AppendLine("}");

            // Storage.cs is written straight away, unlike the class files, whose writes were
            // deferred.
            var outputFilePath = Utils.CombinePath(path, @"Storage.cs");
            GeneratedFilesList.Add(outputFilePath);
            Utils.WriteAllText(outputFilePath, sb.ToString());
        }

        /// <summary>
        /// Each line must split on '=' into exactly two pieces. "a = b" gives key "a" and value
        /// "b", while "a=b=c", "a=" and lines without '=' are skipped. A missing file adds nothing,
        /// and a repeated key throws from Dictionary.Add.
        /// </summary>
        static void ReadWords(string path, string name, Dictionary<string, string> dict)
        {
            var wordsFileName = Path.Combine(path, name);
            if (!File.Exists(wordsFileName))
                return;
            var lines = File.ReadAllLines(wordsFileName);
            foreach (var line in lines)
            {
                var xx = line.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (xx.Length != 2)
                    continue;
                var key = xx[0].Trim();
                var value = xx[1].Trim();
                if (key.IsNonEmpty() && value.IsNonEmpty())
                    dict.Add(key, value);
            }
        }

        /// <summary>
        /// Returns true as soon as any character of s is in rusLetters; an empty string gives
        /// false.
        /// </summary>
        static bool IsRus(string s)
        {
            foreach (var c in s)
                if (rusLetters.Contains(c))
                    return true;
            return false;
        }

        /// <summary>
        /// A translated word is returned with isValid true. Otherwise s is returned unchanged and
        /// is valid only if it has no letter from rusLetters, so "Red" passes as "Red" and an
        /// untranslated Cyrillic word is flagged.
        /// </summary>
        string GetWord(string s, out bool isValid)
        {
            var r = s;
            if(_words.TryGetValue(s, out r))
            {
                isValid = true;
                return r;
            }
            isValid = !IsRus(s);
            return s;
        }

        /// <summary>
        /// These two labels drive version filtering at load time and never become class members, so
        /// every loop over Params in Generate skips them.
        /// </summary>
        bool IsIgnore(Entry entry)
        {
            return
                entry.AdminLabel == "minVersion" ||
                entry.AdminLabel == "maxVersion";
        }

        /// <summary>
        /// Builds the whole class text for one template into templateEntry.sb. The two constructor
        /// bodies are added as lambdas that read sbCopyConstructor and sbConstructor, because the
        /// param loop below fills those builders only after the constructor headers are written.
        /// The file is written only when the returned action runs.
        /// </summary>
        Action Generate(string basePath, TemplateEntry templateEntry, bool inner)
        {
            var isServerData = templateEntry.IsServerDataEntry;
            var sb = templateEntry.sb;
            var className = templateEntry.TypeName;

            sb.AppendLine(@"using System.Collections.Generic;").AppendLine(@"using Assets.Plugins.Common;")
                .AppendLine(@"using System;").AppendLine().AppendLine();
            sb.AppendLine("namespace " + DefaultNamespace).AppendLine("{");
            // Settings-driven "partial" lets hand-written code extend the generated class.
            var partial = IsPartial(templateEntry) ? "partial " : string.Empty;

            // Only server-data templates derive from ServerDataEntry and pass the id to its
            // constructor; other templates get a plain class.
            if (isServerData)
                sb.AppendLine(@"public {0} class ".F(partial) + className).AppendLine(@" : global::ServerData.ServerDataEntry {").AppendLine();
            else
                sb.AppendLine(@"public {0} class ".F(partial) + className).AppendLine(@" {").AppendLine();
            sb.AppendLine(@"internal readonly Storage Storage;").AppendLine();
            if (templateEntry.IsHasMinMaxVersion)
                sb.AppendLine(@"public override bool IsHasMinMaxVersions { get { return true; } }");

            // The copy constructor copies Storage here; the per-field copy lines come from
            // sbCopyConstructor through the lambda that follows.
            if(isServerData)
                sb.AppendLine(@"internal " + className + " ( " + className + @" other ) : base(other.Id) {");
            else
                sb.AppendLine(@"internal " + className + @" ( " + className + @" other ) {");
            sb.AppendLine(@"    this.Storage = other.Storage;");
            sb.AddAction(() => templateEntry.sbCopyConstructor.ToString());
            sb.AppendLine(@"}");

            // The hash constructor wraps the JSON in a JsonUtils.GetValues named g, which every
            // g.Get line in sbConstructor relies on.
            if(isServerData)
                sb.AppendLine(@"internal " + className + "(int id, Storage storage, Dictionary<string, object> hash) : base(id) {");
            else
                sb.AppendLine(@"internal " + className + "(Storage storage, Dictionary<string, object> hash) {");
            sb.AppendLine(@"    this.Storage = storage;")
                .AppendLine(@"    var g = new JsonUtils.GetValues(null, hash);");
            sb.AddAction(() => templateEntry.sbConstructor.ToString());
            sb.AppendLine(@"}");

            // GenerateSimple is tried first and returns false for types it does not handle; the
            // remaining types go to their own generators. Each one appends members to sb and lines
            // to both constructor builders.
            foreach (var param in templateEntry.Params)
            {
                if (IsIgnore(param)) continue;

                try
                {
                    var gen = true;
                    // The empty statement is the branch for params GenerateSimple already handled.
                    if (GenerateSimple(templateEntry, param, param.AdminDataType, param.AdminLabel))
                        ;
                    else if (param.AdminDataType == "link" || param.AdminDataType == "link_product" ||
                             param.AdminDataType == "elink")
                        GenerateLink(templateEntry, param, inner);
                    else if (param.AdminDataType == "select")
                        GenerateSelect(templateEntry, param);
                    else if (param.AdminDataType == "flags")
                        GenerateFlags(templateEntry, param);
                    else if (param.AdminDataType == "index")
                        GenerateIndex(templateEntry, param);
                    else if (param.AdminDataType == "object")
                        GenerateObject(templateEntry, param);
                    else if (param.AdminDataType == "jdbuilder")
                        GenerateJdBuilder(templateEntry, param);
                    else
                    {
                        // Unknown datatypes are logged and skipped, and no blank line is added;
                        // the param still appears in the member-wise constructor and ToString
                        // below.
                        gen = false;
                        Utils.Log("Unknown AdminDataType " + param.AdminDataType + " in " + param.AdminLabel + " of class " +
                            templateEntry.Label);
                    }
                    if (gen)
                        sb.AppendLine();
                }
                catch
                {
                    // The failing param and template are logged, then the original exception is
                    // rethrown unchanged.
                    Utils.Log("Generate param error:" + param.AdminLabel + " in " + templateEntry.Label);
                    throw;
                }
            }

            // The member-wise constructor takes an id only for templates that are kept in Storage
            // and are not settings.
            var genId = IsIncludeTemplateInStorage(templateEntry);
            if (genId && IsSettings(templateEntry))
                genId = false;


            if(genId)
                sb.AppendLine(@"internal " + className + "(Storage storage, int id");
            else
                sb.AppendLine(@"internal " + className + "(Storage storage, ");

            // With genId true and params a and b, the header reads "(Storage storage, int id", ",
            // A a_", ", B b_", ") : base(id) {". With genId false, the first param has no leading
            // comma: "(Storage storage, ", "A a_", ", B b_", ") {".
            var comma = genId ? ", " : string.Empty;
            
            foreach (var param in templateEntry.Params)
            {
                if (IsIgnore(param)) continue;
                sb.AppendLine(comma + param.VariableTypeName + " " + param.VariableName + "_");
                comma = ", ";
            }
            if (genId) sb.AppendLine(@") : base(id) {");
            else sb.AppendLine(@") {");
            sb.AppendLine("this.Storage = storage;");
            foreach (var param in templateEntry.Params)
            {
                if (IsIgnore(param)) continue;
                // Assigns through ToStringVariableName, the member name each generator exposes,
                // from the trailing-underscore argument.
                sb.AppendLine("this." + param.ToStringVariableName + "=" + param.VariableName + "_;");
            }
            sb.AppendLine(@"}");

            // Only emitted when some link or jdbuilder param added a validator line.
            GenIsAllLinksValid(sb, templateEntry.RefsValidators, false);

            // f_i counts only emitted params, so placeholders stay contiguous when minVersion or
            // maxVersion is skipped. For params a, minVersion and b, the format is "A={0}, B={1}",
            // with Utils.ToString applied to each value.
            sb.AppendLine(@"public override string ToString() {");
            var format = new StringBuilder();
            var format_param = new StringBuilder();
            var f_i = 0;
            for (var i = 0; i < templateEntry.Params.Count; i++)
            {
                var param = templateEntry.Params[i];
                if (IsIgnore(param)) continue;
                if (f_i != 0)
                {
                    format.Append(", ");
                    format_param.Append(", ");
                }
                format.Append(param.VariableName + "={" + f_i + "}");
                format_param.Append("Utils.ToString(" + param.ToStringVariableName + ")");
                ++f_i;
            }
            sb.AppendLine(@"return string.Format(""" + format + @"""," + format_param + ");");
            sb.AppendLine(@"}");

            sb.AppendLine("}").AppendLine("}");

            // The path is recorded now, but the text is read, its placeholders resolved and the
            // file written only when the returned action runs.
            var outputFilePath = Utils.CombinePath(basePath, className + ".cs");
            GeneratedFilesList.Add(outputFilePath);
            return () =>
            {
                var text = sb.ToString();
                text = ApplyReplacers(text);
                Utils.WriteAllText(outputFilePath, text);
            };
        }

        /// <summary>
        /// Writes nothing for an empty list. Otherwise it emits a method made of the validator
        /// lines, each returning false on the first invalid link, and ending with return true.
        /// Nested jdbuilder types implement it explicitly through IIsAllLinksValid.
        /// </summary>
        static void GenIsAllLinksValid(StringBuilderWithActions sb, List<string> list, bool isInterface)
        {
            if (list.Count > 0)
            {
                if (isInterface)
                    sb.AppendLine(@"bool IIsAllLinksValid.IsAllLinksValid(){");
                else
                    sb.AppendLine(@"internal bool IsAllLinksValid(){");
                foreach (var c in list)
                    sb.AppendLine(c);
                sb.AppendLine(@"return true; }");
            }
        }

        /// <summary>
        /// Only these four type names have a default; any other type yields an empty string, which
        /// leaves the third g.Get argument empty in the emitted call.
        /// </summary>
        string GetTypeDefaultValue(string dataType)
        {
            if (dataType == "string") return "string.Empty";
            if (dataType == "int") return "0";
            if (dataType == "float") return "0.0f";
            if (dataType == "bool") return "false";
            return string.Empty;
        }

        /// <summary>
        /// Handles duration, integer, time, string, text, picture, float and boolean, and returns
        /// false for anything else so Generate can try the other generators. Each handled type sets
        /// TypeName and VariableTypeName, which the member-wise constructor uses for its parameter
        /// types.
        /// </summary>
        bool GenerateSimple(TemplateEntry templateEntry, Entry param, string dataType, string name)
        {
            if (dataType == "duration")
            {
                var units = JsonUtils.Get<string>(param.AdminData, "units");
                var unitsOut = JsonUtils.Get<string>(param.AdminData, "units_out");
                // Duration params are checked to have units_out set to "on"; units is read but not
                // used afterward.
                Invs.Inv(unitsOut == "on", "unitsOut == 'on'");
                var typeName = "TimeSpan";
                param.TypeName = typeName; param.VariableTypeName = typeName;
                var varName = GenParam(name, typeName, templateEntry.sb);
                templateEntry.sbCopyConstructor.AppendLine("this.{0} = other.{0};".F(varName));
                templateEntry.sbConstructor.AppendLine("g.Get(out this.{0}, \"{1}\");".F(varName, param.AdminLabel));
                return true;
            }
            // Integers are stored in an IntEx helper behind a property with a private setter, so
            // the copy constructor copies the helper's Val rather than assigning the property, and
            // a missing value loads as 0.
            if (dataType == "integer")
            {
                param.TypeName = "int"; param.VariableTypeName = "int";
                var varName = VariableName(name);
                templateEntry.sb.AppendLine("internal int {0} {{ get{{ return {0}_countable_helper__.Val; }} private set {{ {0}_countable_helper__.Val = value; }} }}".F(varName));
                templateEntry.sb.AppendLine("readonly IntEx {0}_countable_helper__ = IntEx.Create();".F(varName));
                templateEntry.sbCopyConstructor.AppendLine("this.{0}_countable_helper__.Val = other.{0}_countable_helper__.Val;".F(varName));
                templateEntry.sbConstructor.AppendLine("this.{0}_countable_helper__.Val = JsonUtils.JsonGetInt(\"{1}\", hash, 0);".F(varName, param.AdminLabel));
                return true;
            }
            if (dataType == "time")
            {
                var typeName = "DateTime";
                param.TypeName = typeName; param.VariableTypeName = typeName;
                var varName = GenParam(name, typeName, templateEntry.sb);
                templateEntry.sbCopyConstructor.AppendLine("this.{0} = other.{0};".F(varName));
                templateEntry.sbConstructor.AppendLine("g.Get(out this.{0}, \"{1}\");".F(varName, param.AdminLabel));
                return true;
            }
            // string, text and picture all map to string; boolean maps to bool. No other name
            // reaches the shared code below.
            string typeName2 = string.Empty;
            if (dataType == "string" || dataType == "text" || dataType == "picture")
            {
                typeName2 = "string";
            }
            else if (dataType == "float")
            {
                typeName2 = "float";
            }
            else if (dataType == "boolean")
            {
                typeName2 = "bool";
            }
            else return false;
            param.TypeName = typeName2;
            param.VariableTypeName = typeName2;

            var varName2 = GenParam(name, typeName2, templateEntry.sb);
            templateEntry.sbCopyConstructor.AppendLine("this.{0} = other.{0};".F(varName2));
            // The default comes from GetTypeDefaultValue, so a missing string loads as
            // string.Empty and a missing bool as false.
            templateEntry.sbConstructor.AppendLine("g.Get(out this.{0}, \"{1}\", {2});".F(varName2, param.AdminLabel, GetTypeDefaultValue(typeName2)));
            return true;
        }

        /// <summary>
        /// Creates a private builder, log, and gives sb a lambda that returns log's text plus a
        /// trailing space when it runs. If the struct is moved to root, GenerateJBuilderStruct
        /// writes into its own builder instead, log stays empty, and the returned builder goes to
        /// moveToRootTypesList.
        /// </summary>
        void GenerateJBuilderStructWrap(TemplateEntry entry, Entry param, string trigger, Dictionary<string, object> json, StringBuilderWithActions sb,
            List<StringBuilderWithActions> moveToRootTypesList, List<string> generatedTypes, bool inner, bool choice = false)
        {
            var log = new StringBuilderWithActions();

            var inners = new List<StringBuilderWithActions>();
            inners.Add(log);

            sb.AddAction(() =>
            {
                var aa = string.Empty;
                foreach (var c in inners)
                {
                    aa = (aa + c.ToString()) + " ";
                }
                return aa;
            });

            var r = GenerateJBuilderStruct(entry, param, trigger, json, log, moveToRootTypesList, generatedTypes, inner, choice);
            if (r != null)
                moveToRootTypesList.Add(r);
        }

        /// <summary>
        /// trigger names a key of json whose value maps field keys to type strings. From it, this
        /// emits a class with a constructor from a data dictionary and a member-wise constructor.
        /// Types it refers to are generated through the wrap, once each, tracked by generatedTypes.
        /// The class body is written into sb unless moveTypeToRoot lists it.
        /// </summary>
        StringBuilderWithActions GenerateJBuilderStruct(TemplateEntry entry, Entry param, string trigger, Dictionary<string, object> json, StringBuilderWithActions sb,
            List<StringBuilderWithActions> moveToRootTypesList, List<string> generatedTypes, bool inner, bool choice = false)
        {
            var isServerData = entry.IsServerDataEntry;
            Invs.Inv(entry != null, "templateEntry != null");
            Invs.Inv(trigger != null, "trigger != null", entry.Label);
            var sbConstructor = new StringBuilderWithActions();
            var sbCopyConstructor = new StringBuilderWithActions();
            var sbCopyConstructorParams = new StringBuilderWithActions();
            var struct_name = trigger.CamelName();
            Invs.Inv(json.ContainsKey(trigger), "json.ContainsKey(trigger)", trigger);
            var triggerJson = (Dictionary<string, object>) json[trigger];
            var refsValidators = new List<string>();

            // A moved type gets a fresh builder here, so nothing is written into the caller's sb,
            // and the builder is returned at the end instead.
            var moveType = IsMoveTypeToRoot(entry, struct_name);
            if (moveType)
                sb = new StringBuilderWithActions();


            sb.AppendLine("internal class {0}".F(struct_name));
            // refsValidators is still empty at this point; the lambda reads its count later, after
            // the field loop has added any object<...> checks.
            sb.AddAction (() => refsValidators.Count != 0 ? " : global::ServerData.IIsAllLinksValid " : string.Empty);
            sb.AppendLine("{");
            sb.AppendLine(@"internal {0} (Storage storage, Dictionary<string,object> data) {{ this.Storage = storage; ".F(struct_name));
            sb.AddAction(() => sbConstructor.ToString() );
            sb.AppendLine("}");
            sb.AppendLine(@"internal {0} (Storage storage".F(struct_name));
            sb.AddAction(() => sbCopyConstructorParams.ToString() );
            sb.AppendLine(@") { this.Storage = storage; ");
            sb.AddAction(() => sbCopyConstructor.ToString() );
            sb.AppendLine("}");
            sb.AppendLine("internal readonly Storage Storage;");
            // Accepted type strings are integer, float, boolean, string, select<name>,
            // object<label,...>, array<struct<X>>, array<choice<X>>, struct<X> and choice<X>; any
            // other throws with the key and type.
            foreach (var pair in triggerJson)
            {
                var t = (string)pair.Value;
                var trySc = pair.Key.CamelName();
                if (t == "integer")
                {
                    sb.AppendLine("internal int {0} {{ get{{ return {0}_countable_helper__.Val; }} private set {{ {0}_countable_helper__.Val = value; }} }}".F(trySc));
                    sb.AppendLine("readonly IntEx {0}_countable_helper__ = IntEx.Create();".F(trySc));
                    sbConstructor.AppendLine("this.{0}_countable_helper__.Val = JsonUtils.JsonGetInt(\"{1}\", data, 0);".F(trySc, pair.Key));
                    // Member-wise constructor parameters use the raw JSON key as their name while
                    // the field uses trySc, so a key "hp" gives the parameter "int hp".
                    sbCopyConstructor.AppendLine("this.{0}_countable_helper__.Val = {1};".F(trySc, pair.Key));
                    sbCopyConstructorParams.Append(", int {0}".F(pair.Key));
                }
                else if (t == "float")
                {
                    sb.AppendLine("internal readonly float {0};".F(trySc));
                    sbConstructor.AppendLine("this.{0} = JsonUtils.JsonGetFloat(\"{1}\", data, 0);".F(trySc, pair.Key));
                    sbCopyConstructor.AppendLine("this.{0} = {1};".F(trySc, pair.Key));
                    sbCopyConstructorParams.Append(", float {0}".F(pair.Key));
                }
                else if (t == "boolean")
                {
                    sb.AppendLine("internal readonly bool {0};".F(trySc));
                    sbConstructor.AppendLine("this.{0} = JsonUtils.JsonGet(\"{1}\", data, false);".F(trySc, pair.Key));
                    sbCopyConstructor.AppendLine("this.{0} = {1};".F(trySc, pair.Key));
                    sbCopyConstructorParams.Append(", bool {0}".F(pair.Key));
                }
                else if (t == "string")
                {
                    sb.AppendLine("internal readonly string {0};".F(trySc));
                    sbConstructor.AppendLine("this.{0} = JsonUtils.JsonGet<string>(\"{1}\", data, string.Empty);".F(trySc, pair.Key));
                    sbCopyConstructor.AppendLine("this.{0} = {1};".F(trySc, pair.Key));
                    sbCopyConstructorParams.Append(", string {0}".F(pair.Key));
                }
                else if (t.StartsWith("select<"))
                {
                    // "select<colors>" gives "colors"; the enum members are the keys of
                    // json["colors"], and the constructor compares the loaded string against each
                    // key. With no match, the field keeps its default, None = 0.
                    var selName = JDBuilderGetSelectName(t);
                    var enumName = EnumTypeName(selName);
                    sbConstructor.AppendLine("var {0} = JsonUtils.JsonGet<string>( \"{1}\", data);".F(selName, pair.Key));
                    sbCopyConstructor.AppendLine("this.{0} = {1};".F(trySc, pair.Key));
                    sbCopyConstructorParams.Append(", {0} {1}".F(enumName, pair.Key));
                    sb.AppendLine("public enum {0} {{ None = 0, ".F(enumName));
                    foreach (var tt in (Dictionary<string, object>)json[selName])
                        if (tt.Key.IsNonEmpty())
                        {
                            bool vl;
                            var word = GetWord(tt.Key.ToString(), out vl);
                            CheckedWord(entry, tt.Key.ToString(), vl);
                            sb.AppendLine(word + @",");
                            sbConstructor.AppendLine("if({0} == \"{1}\") this.{2} = {3}.{4};".F(selName, tt.Key.ToString(), trySc, enumName, word));
                        }
                    sb.AppendLine("};");
                    sb.AppendLine("internal readonly {0} {1};".F(enumName, trySc));
                }
                else if (t.StartsWith("object<"))
                {
                    // Only the linked id is stored. The property looks it up in the Storage
                    // collection, whose name is pluralised by MultipleTimeName for inner types,
                    // and the id check is added to refsValidators.
                    sb.AppendLine("readonly int _{0};".F(trySc));
                    var objType = JDBuilderGetObjectTypeName(t);
                    var multi_name = MultipleTimeName(inner, objType);
                    sb.AppendLine(@"internal {3} {0} {{ get{{ return Utils.GetFrom( {4} Storage.{1}, _{0}, ""{2}"" ); }} }}".F(trySc, multi_name, entry.TypeName, objType, isServerData && !inner ? "this," : ""));
                    sbConstructor.AppendLine(@"this._{0} = JsonUtils.JsonGetInt(""{1}"", data, 0);".F(trySc, pair.Key));
                    // The member-wise constructor takes the object itself and keeps its Id, or 0
                    // when null.
                    sbCopyConstructor.AppendLine(@"this._{0} = {1} != null ? {1}.Id : 0;".F(trySc, pair.Key));
                    sbCopyConstructorParams.Append(", {0} {1}".F(objType, pair.Key));

                    refsValidators.Add(@"if(!Utils.IsGetFromValid( Storage.{1}, _{0}, ""{2}"" )) return false;".F(trySc, multi_name, entry.TypeName, objType));
                }
                else if (t.StartsWith("array<"))
                {
                    // A null result means no struct<...> was found, and the type is then read as
                    // choice<...>; the array's elements are built from the values of a JSON
                    // object, not a JSON array.
                    var arrayStructTypeName = pair.Value.ToString().SubstringBetween("struct<", ">");

                    if (arrayStructTypeName != null)
                    {
                        if (!generatedTypes.Contains(arrayStructTypeName))
                        {
                            generatedTypes.Add(arrayStructTypeName);
                            GenerateJBuilderStructWrap(entry, null, arrayStructTypeName, json, sb, moveToRootTypesList, generatedTypes, true);
                        }

                        var trigger2 = arrayStructTypeName.CamelName();

                        sb.AppendLine("internal readonly List<{0}> {1} = new List<{0}>();".F(trigger2, trySc));
                        sbConstructor.AppendLine("this.{1} = new List<{0}>();".F(trigger2, trySc));
                        sbConstructor.AppendLine("if( data.ContainsKey(\"{0}\") )".F(pair.Key));
                        sbConstructor.AppendLine("foreach(var c in (data[\"{0}\"] as Dictionary<string,object>)) {{".F(pair.Key));
                        sbConstructor.AppendLine("this.{0}.Add(new {1}(storage, c.Value as Dictionary<string,object>));".F(trySc, trigger2, pair.Key));
                        sbConstructor.AppendLine("}");
                        sbCopyConstructor.AppendLine("this.{0} = {1};".F(trySc, pair.Key));
                        sbCopyConstructorParams.Append(", List<{0}> {1}".F(trigger2, pair.Key));
                    }
                    else
                    {
                        arrayStructTypeName = pair.Value.ToString().SubstringBetween("choice<", ">");

                        if (!generatedTypes.Contains(arrayStructTypeName))
                        {
                            generatedTypes.Add(arrayStructTypeName);
                            GenerateJBuilderStructWrap(entry, null, arrayStructTypeName, json, sb, moveToRootTypesList, generatedTypes, true, true);
                        }

                        var trigger2 = arrayStructTypeName.CamelName();

                        sb.AppendLine("internal readonly List<{0}> {1} = new List<{0}>();".F(trigger2, trySc));
                        sbConstructor.AppendLine("this.{1} = new List<{0}>();".F(trigger2, trySc));
                        sbConstructor.AppendLine("if( data.ContainsKey(\"{0}\") )".F(pair.Key));
                        sbConstructor.AppendLine("foreach(var c in (data[\"{0}\"] as Dictionary<string,object>)) {{".F(pair.Key));
                        sbConstructor.AppendLine("this.{0}.Add(new {1}(storage, c.Value as Dictionary<string,object>));".F(trySc, trigger2, pair.Key));
                        sbConstructor.AppendLine("}");
                        sbCopyConstructor.AppendLine("this.{0} = {1};".F(trySc, pair.Key));
                        sbCopyConstructorParams.Append(", List<{0}> {1}".F(trigger2, pair.Key));
                    }
                }
                else if (t.StartsWith("struct<"))
                {
                    var objTypeName = pair.Value.ToString().SubstringBetween("struct<", ">");
                    if (!generatedTypes.Contains(objTypeName))
                    {
                        generatedTypes.Add(objTypeName);
                        GenerateJBuilderStructWrap(entry, null, objTypeName, json, sb, moveToRootTypesList, generatedTypes, true, false);
                    }
                    var struct_name2 = objTypeName.CamelName();
                    sb.AppendLine("internal readonly {0} {1};".F(struct_name2, trySc));
                    // Inside a choice type, each struct member is built from the whole data
                    // dictionary, and only when data["choice"] equals this member's key; the other
                    // members stay null.
                    if (choice)
                    {
                        sbConstructor.AppendLine("if( data[\"choice\"].ToString() == \"{0}\")".F(pair.Key));
                        sbConstructor.AppendLine("  this.{0} = new {1}(storage, data);".F(trySc, struct_name2));
                    }
                    else
                        sbConstructor.AppendLine("this.{0} = new {1}(storage, data[\"{2}\"] as Dictionary<string,object>);".F(trySc, struct_name2, pair.Key));
                    sbCopyConstructor.AppendLine("  this.{0} = {1};".F(trySc, pair.Key));
                    sbCopyConstructorParams.Append(", {0} {1}".F(struct_name2, pair.Key));
                }
                else if (t.StartsWith("choice<"))
                {
                    var objTypeName = pair.Value.ToString().SubstringBetween("choice<", ">");


                    if (!generatedTypes.Contains(objTypeName))
                    {
                        generatedTypes.Add(objTypeName);
                        GenerateJBuilderStructWrap(entry, null, objTypeName, json, sb, moveToRootTypesList, generatedTypes, true, true);
                    }
                    var struct_name2 = objTypeName.CamelName();
                    sb.AppendLine("internal readonly {0} {1};".F(struct_name2, trySc));
                    sbConstructor.AppendLine("this.{0} = new {1}(storage, data[\"{2}\"] as Dictionary<string,object>);".F(trySc, struct_name2, pair.Key));
                    sbCopyConstructor.AppendLine("this.{0} = {2};".F(trySc, struct_name2, pair.Key));
                    sbCopyConstructorParams.Append(", {0} {1}".F(struct_name2, pair.Key));
                }
                else
                    throw new Exception("JDBuilder error {0} {1}".F(pair.Key, t));

            }

            // Nested types implement IIsAllLinksValid explicitly, unlike the top-level class,
            // which gets an internal method.
            GenIsAllLinksValid(sb, refsValidators, true);

            sb.AppendLine("}");
            sb.AppendLine();


            // A moved type's builder is handed back to the wrap, which queues it for the class
            // body; otherwise the text already went into sb.
            if (moveType)
                return sb;
            return null;
        }

        /// <summary>
        /// Parses the "builder" JSON string from AdminData, whose "root" value such as
        /// "struct&lt;X&gt;" names the starting type. There are three shapes. A root struct whose
        /// first field is not array&lt;choice&lt;...&gt;&gt; becomes one typed field. A root struct
        /// whose first field is array&lt;choice&lt;C&gt;&gt; becomes a List&lt;object&gt; built per
        /// element by its "choice" value. A non-struct root becomes an object field chosen by
        /// data["choice"].
        /// </summary>
        void GenerateJdBuilder(TemplateEntry templateEntry, Entry param)
        {
            try
            {
                var jdBuilderHash = (Dictionary<string, object>)MiniJSON.Json.Deserialize(param.AdminData["builder"] as string);
                var rootParamPathConvenient = (string)jdBuilderHash["root"];
                var generatedTypes = new List<string>();


                var struct_name = rootParamPathConvenient.SubstringBetween("<", ">");
                var isArrayOfChoices = false;
                if (rootParamPathConvenient.Contains("struct"))
                {
                    // Only the first field of the root struct is examined to decide whether the
                    // root is a wrapper around an array of choices.
                    var select = ((Dictionary<string, object>)jdBuilderHash[struct_name]).First();
                    var s = ((string)select.Value).SubstringBetween("array<choice<", ">");
                    if (s != null)
                    {
                        // The array's choice type replaces the root as the set of structs to
                        // generate, and ArrayOfChoices keeps the field key that holds the array in
                        // the data.
                        struct_name = s;
                        templateEntry.ArrayOfChoices = select.Key;
                    }
                    else
                    {
                        // Here the root struct itself is the single type; ArrayOfChoices is still
                        // set, and the isArrayOfChoices branches below take precedence over it.
                        isArrayOfChoices = true;
                        templateEntry.ArrayOfChoices = struct_name;
                    }
                }
                var rootParam = JsonUtils.GetByPath(jdBuilderHash, struct_name);

                var jdBuilder = new StringBuilderWithActions();

                var moveToRootTypesList = new List<StringBuilderWithActions>();

                if (isArrayOfChoices)
                {
                    GenerateJBuilderStructWrap(templateEntry, param, struct_name, jdBuilderHash, jdBuilder, moveToRootTypesList, generatedTypes, true);
                }
                else
                {
                    foreach (var struch in rootParam.Keys)
                        GenerateJBuilderStructWrap(templateEntry, param, struch, jdBuilderHash, jdBuilder, moveToRootTypesList, generatedTypes, true);
                }

                // Moved-to-root types are inserted into the class body through a lambda, so
                // builders added to moveToRootTypesList are all included when the text is read.
                templateEntry.sb.AddAction(() =>
                    {
                        var aa = string.Empty;
                        foreach (var c in moveToRootTypesList)
                            aa = aa + c + " ";
                        return aa;
                    });
                // The nested structs are fully generated at this point, so their text is copied in
                // now; later lines go straight to the template's own builder.
                templateEntry.sb.AppendLine(jdBuilder.ToString());
                jdBuilder = templateEntry.sb;
                var paramName = param.VariableName;

                if (isArrayOfChoices)
                {
                    param.VariableTypeName = struct_name.CamelName();
                    jdBuilder.AppendLine("internal readonly {1} {0};".F(paramName, param.VariableTypeName));
                }
                else if (templateEntry.ArrayOfChoices != null)
                {
                    // For the array shape, CreateX reads the ArrayOfChoices entry and builds one
                    // struct per element from its "choice" value, passing unknown values to
                    // GeneratorUtils.CantCreateJBuilderElement. A missing entry yields an empty
                    // list.
                    jdBuilder.AppendLine("internal readonly List<object> {0} = new List<object>();".F(paramName));
                    jdBuilder.AppendLine("List<object> Create{0}(Dictionary<string,object> data) {{".F(paramName));
                    jdBuilder.AppendLine(@"List<object> r = new List<object>();");
                    jdBuilder.AppendLine(@"if( !data.ContainsKey(""{0}"") ) return r;".F(templateEntry.ArrayOfChoices));
                    jdBuilder.AppendLine(@"var data2 = JsonUtils.JsonGet<Dictionary<string,object>>(""{0}"", data);".F(templateEntry.ArrayOfChoices));
                    jdBuilder.AppendLine(@"foreach(Dictionary<string,object> c in data2.Values) {");
                    jdBuilder.AppendLine(@"var type = JsonUtils.JsonGet<string>(""choice"", c);");
                    foreach (var s in rootParam.Keys)
                        jdBuilder.AppendLine(@"if(type == ""{0}"") {{ r.Add( new {1}(this.Storage, c) ); continue; }}".F(s, s.CamelName()));
                    jdBuilder.AppendLine(@"GeneratorUtils.CantCreateJBuilderElement(this, ""{0}"", type, c);".F(paramName));
                    jdBuilder.AppendLine(@"}");
                    jdBuilder.AppendLine(@"return r;");
                    jdBuilder.AppendLine(@"}");
                    param.VariableTypeName = "List<object>";
                    // The generated class checks links through every element in the list, since
                    // their struct types are only known at run time.
                    templateEntry.RefsValidators.Add(@"if(!GeneratorUtils.IsAllLinksValid({0})) return false;".F(paramName));
                }
                else
                {
                    // For the single-choice shape, CreateX returns null when "choice" is absent or
                    // names no known struct, logging the unknown value.
                    jdBuilder.AppendLine("internal readonly object {0};".F(paramName));
                    jdBuilder.AppendLine("object Create{0}(Dictionary<string,object> data) {{".F(paramName));
                    jdBuilder.AppendLine(@"if( !data.ContainsKey(""choice"") ) return null;");
                    jdBuilder.AppendLine(@"var type = JsonUtils.JsonGet<string>(""choice"", data);");
                    foreach (var s in rootParam.Keys)
                        jdBuilder.AppendLine(@"if(type == ""{0}"") return new {1}(this.Storage, data);".F(s, s.CamelName()));
                    jdBuilder.AppendLine(@"Utils.Log(""Create{0} failed "" + type);".F(paramName));
                    jdBuilder.AppendLine(@"return null;");
                    jdBuilder.AppendLine(@"}");
                    param.VariableTypeName = "object";
                    templateEntry.RefsValidators.Add(@"if(!GeneratorUtils.IsAllLinksValid({0})) return false;".F(paramName));
                }

                //generate constructors
                templateEntry.sbCopyConstructor.AppendLine("this.{0} = other.{0};".F(paramName));
                // Both shapes first read the param's dictionary through g.Get; only the direct
                // struct shape builds it with new instead of a Create method.
                if (!isArrayOfChoices)
                {
                    templateEntry.sbConstructor.AppendLine("Dictionary<string,object> c{0};".F(paramName))
                        .AppendLine(@"g.Get(out c{0}, ""{1}"");".F(paramName, param.AdminLabel))
                        .AppendLine("this.{0} = Create{0}(c{0});".F(paramName));
                }
                else
                {
                    templateEntry.sbConstructor.AppendLine("Dictionary<string,object> c{0};".F(paramName))
                        .AppendLine(@"g.Get(out c{0}, ""{1}"");".F(paramName, param.AdminLabel))
                        .AppendLine("this.{0} = new {1}(storage, c{0});".F(paramName, param.VariableTypeName));
                }
            }
            catch
            {
                // The template's file name is logged before the original exception is rethrown.
                Utils.Log("GenerateJdBuilder error", templateEntry.FileName);
                throw;
            }

        }

        /// <summary>
        /// Takes the text between the first '&lt;' and the first ',' and maps it through
        /// TemplateTypeName, so "object&lt;item,x&gt;" looks up "item". A string without a comma
        /// makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        string JDBuilderGetObjectTypeName(string s)
        {
            var index = s.IndexOf("<");
            var result = s.Substring(index + 1, s.IndexOf(",") - index - 1);
            return TemplateTypeName(result);
        }

        /// <summary>
        /// Returns the text between the first '&lt;' and the first '&gt;', so
        /// "select&lt;colors&gt;" gives "colors".
        /// </summary>
        string JDBuilderGetSelectName(string s)
        {
            var index = s.IndexOf("<");
            return s.Substring(index + 1, s.IndexOf(">") - index - 1);
        }

        /// <summary>
        /// An object param holds an array of the linked template's type. The array is built by
        /// g.GetArray, which drops entries that fail the version filter and creates each element
        /// through customNew or "new Type". An unknown link_id is only logged, and no member is
        /// emitted.
        /// </summary>
        void GenerateObject(TemplateEntry templateEntry, Entry param)
        {
            var linkId = JsonUtils.JsonGetInt("link_id", param.AdminData);
            if (_templates.ContainsKey(linkId))
            {
                var targetTemplateEntry = _templates[linkId];
                var typeName = targetTemplateEntry.TypeName;
                var paramName = VariableName(param.AdminLabel);
                var varName = "_" + paramName;
                templateEntry.sb.AppendLine("{0}[] {1};".F(targetTemplateEntry.TypeName, varName));
                templateEntry.sb.AppendLine("internal {0}[] {1} {{ get{{ return {2}; }} }}".F(typeName, paramName, varName));
                var cst = GetCustomNew(targetTemplateEntry);
                var custom = cst != null ? cst : "new " + targetTemplateEntry.TypeName;

                templateEntry.sbCopyConstructor.AppendLine("this.{0} = other.{0};".F(varName));
                templateEntry.sbConstructor.AppendLine(@"this.{0} = g.GetArray( ""{1}"", StorageBase.IsValidVersionFilter, (Dictionary<string,object> objHash) => {{ return {2} (storage, objHash); }} );".F(varName, param.AdminLabel, custom));

                param.VariableTypeName = "{0}[]".F(targetTemplateEntry.TypeName);
            }
            else
            {
                Utils.Log("CANT GENERATE \'object\'", templateEntry.Label, param.AdminLabel, linkId);
            }
        }

        /// <summary>
        /// When the first character passes IsNumber, the text is split before each capital letter
        /// except the first, and the first and last pieces are swapped. "2DayBonus" becomes "2 Day
        /// Bonus", then "BonusDay2", before CamelName is applied. An empty string throws at
        /// text[0].
        /// </summary>
        internal static string VariableName(string text)
        {
            if (text[0].IsNumber())
            {
                var splt = Regex.Replace(text, "(?!^)([A-Z])", " $1").Split(' ');
                var f = splt[0];
                splt[0] = splt[splt.Length - 1];
                splt[splt.Length - 1] = f;
                text = string.Empty;
                foreach (var s in splt)
                    text += s;
            }
            return text.CamelName();
        }

        /// <summary>
        /// Stores linked id to count pairs. The generated property yields tuples by indexing the
        /// target's Storage dictionary, which throws KeyNotFoundException for an id not loaded. An
        /// unknown link_id emits nothing and logs nothing.
        /// </summary>
        void GenerateIndex(TemplateEntry templateEntry, Entry param)
        {
            var linkId = JsonUtils.JsonGetInt("link_id", param.AdminData);
            if (_templates.ContainsKey(linkId))
            {
                var targetTemplateEntry = _templates[linkId];
                var typeName = "System.Tuple<" + targetTemplateEntry.TypeName + ",int>";
                var paramName = VariableName(param.AdminLabel);
                var varName = "_" + paramName;
                templateEntry.sb.AppendLine("readonly Dictionary<int,int> {0} = new Dictionary<int,int>();".F(varName));
                templateEntry.sb.AppendLine("internal IEnumerable<{0}> {1} {{ get{{ foreach(var c in {2}) yield return System.Tuple.Create( Storage.{3}[c.Key], c.Value ); }} }}".F(typeName, paramName, varName, targetTemplateEntry.VarName));

                templateEntry.sbCopyConstructor.AppendLine("this.{0} = other.{0};".F(varName));
                templateEntry.sbConstructor.AppendLine(@"g.Get(this.{0}, ""{1}"");".F(varName, param.AdminLabel));

                param.VariableTypeName = "Dictionary<int,int>";
            }
        }
        /// <summary>
        /// Each AdminData key is the numeric value and each value is the member name, translated
        /// through GetWord. {"1":"Fire","2":"Ice"} gives Fire = 1, Ice = 2. The stored int is
        /// converted with Enum.ToObject, so combined bits load as combined flags.
        /// </summary>
        void GenerateFlags(TemplateEntry templateEntry, Entry param)
        {
            var sb = templateEntry.sb;
            var typeName = EnumTypeName(param.AdminLabel);
            sb.AppendLine("[System.Flags]");
            sb.AppendLine(@"public enum {0} {{".F(typeName));
            foreach (var c in param.AdminData)
                if (c.Key.IsNonEmpty())
                {
                    bool vl;
                    sb.AppendLine("{0} = {1},".F(GetWord(c.Value.ToString(), out vl), c.Key));
                    CheckedWord(templateEntry, c.Value.ToString(), vl);
                }
            sb.AppendLine("};");
            var varName = GenParam(param.AdminLabel, typeName, sb);
            templateEntry.sbCopyConstructor.AppendLine("this.{0} = other.{0};".F(varName));
            templateEntry.sbConstructor.AppendLine("this.{0} = ({2}) System.Enum.ToObject(typeof({2}), g.GetInt(\"{1}\", 0));".F(varName, param.AdminLabel, typeName));
            param.TypeName = typeName; param.VariableTypeName = typeName;
        }

        /// <summary>
        /// Logs the word and template and sets HasRusWords, which later makes Generate stop before
        /// writing; valid words do nothing.
        /// </summary>
        void CheckedWord(TemplateEntry template, string word, bool isValid)
        {
            if (!isValid)
            {
                UnityEngine.Debug.Log(
                    ("RUS WORD {0} IN {1}. Add rus word translation" +
                    " in file ServerData/generated/__words__.txt").F(word, template.FileName));
                HasRusWords = true;
            }
        }

        /// <summary>
        /// keys and values are dictionaries with matching keys. A numeric key value becomes the
        /// explicit number of the member named by the matching values entry, so keys {"a":"3"} with
        /// values {"a":"Gold"} give Gold = 3. A non-numeric value is used as the member name
        /// directly.
        /// </summary>
        void GenerateSelect(TemplateEntry templateEntry, Entry param)
        {
            var isMultiple = param.AdminData.ContainsKey("multiple") && (param.AdminData["multiple"] as string == "on");

            var cc = templateEntry.sb;
            var keys = JsonUtils.JsonGetHashtable("keys", param.AdminData);
            var values = JsonUtils.JsonGetHashtable("values", param.AdminData);

            // With no keys, no enum or member is emitted and param.TypeName is left unset.
            if (keys.Count == 0)
                return;

            var enumName = EnumTypeName(param.AdminLabel);
            cc.AppendLine("public enum {0} {{".F(enumName));

            foreach (var c in keys)
            {
                var baseValue = 0;
                if (c.Value is string && int.TryParse(c.Value as string, out baseValue))
                {
                    // The values indexer throws KeyNotFoundException when keys has an entry that
                    // values lacks.
                    var val = values[c.Key].ToString();
                    if (val.IsNonEmpty())
                    {
                        bool vl;
                        cc.AppendLine("{0} = {1},".F(GetWord(val, out vl), c.Value));
                        CheckedWord(templateEntry, val, vl);
                    }
                }
                else if (c.Value is string && (c.Value as string).IsNonEmpty())
                {
                    cc.AppendLine("{0},".F(c.Value));
                }
            }
            // None sits at int.MaxValue so it never collides with a numbered member.
            cc.AppendLine("None = int.MaxValue");
            cc.AppendLine("};");
            param.TypeName = enumName; param.VariableTypeName = enumName;

            // A multiple select is loaded as an enum array by JsonUtils.GetEnums; a single one is
            // converted from an int read with 0 as the default.
            if (!isMultiple)
            {
                var varName = GenParam(param.AdminLabel, enumName, cc);
                templateEntry.sbCopyConstructor.AppendLine("this.{0} = other.{0};".F(varName));
                templateEntry.sbConstructor.AppendLine("this.{0} = ({2}) System.Enum.ToObject(typeof({2}), g.GetInt(\"{1}\", 0));".F(varName, param.AdminLabel, enumName));
            }
            else
            {
                var varName = VariableName(param.AdminLabel);
                cc.AppendLine("internal readonly " + enumName + "[] " + varName + ";");
                templateEntry.sbCopyConstructor.AppendLine("this.{0} = other.{0};".F(varName));
                templateEntry.sbConstructor.AppendLine("JsonUtils.GetEnums<{1}>(out this.{0}, new {1}[] {{}}, \"{2}\", hash, (_) => {{ return ({1}) System.Enum.ToObject(typeof({1}), _); }} );".F(varName, enumName, param.AdminLabel));
            }
        }

        /// <summary>
        /// Inner types add an 's' unless the name already ends in one, so "item" becomes "items"
        /// and "items" stays; top-level names are returned unchanged. An empty name throws.
        /// </summary>
        string MultipleTimeName(bool inner, string name)
        {
            if (inner)
            {
                if (name[name.Length - 1] == 's')
                    return name;
                return name + "s";
            }
            return name;
        }
        /// <summary>
        /// Three shapes. With "multiple" set to "on", the param becomes a list of ids with a lookup
        /// enumerator. With value_field missing or "id", it becomes one id with a lookup property.
        /// Any other value_field copies that field's value and type from the target template. Links
        /// to unknown templates are only logged.
        /// </summary>
        void GenerateLink(TemplateEntry entry, Entry param, bool inner)
        {
            var sb = entry.sb;
            var linkId = JsonUtils.JsonGetInt("link_id", param.AdminData);
            var isMulti = JsonUtils.JsonGet("multiple", param.AdminData, string.Empty);

            if (_templates.ContainsKey(linkId))
            {
                if (isMulti == "on")
                {
                    var targetTemplateEntry = _templates[linkId];
                    var typeName = targetTemplateEntry.TypeName;
                    var paramName = VariableName(param.AdminLabel);
                    var varName = "_" + paramName;
                    entry.sb.AppendLine("internal readonly List<int> {0} = new List<int>();".F(varName));
                    // Top-level server-data entries pass "this," to Utils.GetFrom; inner types and
                    // plain classes do not.
                    entry.sb.AppendLine("internal IEnumerable<{0}> {1} {{ get{{ foreach(var c in {2}) yield return Utils.GetFrom( {4} Storage.{3}, c, \"{2}\" ); }} }}".F(typeName, paramName, varName, targetTemplateEntry.VarName, entry.IsServerDataEntry && !inner ? "this," : ""));
                    entry.RefsValidators.Add(@"foreach(var c in {0}) if(!Utils.IsGetFromValid( Storage.{1}, c, ""{0}"" )) return false;".F(varName, targetTemplateEntry.VarName));
                    var cst = GetCustomNew(targetTemplateEntry);
                    var custom = cst != null ? cst : "new " + targetTemplateEntry.TypeName;
                    entry.sbCopyConstructor.AppendLine("this.{0} = other.{0};".F(varName));
                    entry.sbConstructor.AppendLine(@"g.Get( this.{0}, ""{1}"");".F(varName, param.AdminLabel, custom));

                    param.VariableTypeName = "List<int>";
                }
                else
                {
                    var value_field = JsonUtils.JsonGet<string>("value_field", param.AdminData, null);
                    // A missing value_field is treated the same as "id".
                    if (value_field == null || (value_field != null && value_field == "id"))
                    {
                        var targetTemplateEntry = _templates[linkId];
                        param.TypeName = targetTemplateEntry.TypeName;
                        var paramName = param.AdminLabel.CamelName();
                        var varName = "_" + paramName;
                        sb.AppendLine("readonly int {0};".F(varName));
                        var multi_name = MultipleTimeName(inner, targetTemplateEntry.VarName);
                        sb.AppendLine(@"internal {0} {3} {{ get{{ return Utils.GetFrom( {5} Storage.{1}, {2}, ""{3}"" ); }} }}".F(param.TypeName, multi_name, varName, paramName, entry.TypeName, entry.IsServerDataEntry && !inner ? "this," : ""));
                        entry.sbCopyConstructor.AppendLine("this.{0} = other.{0};".F(varName));
                        entry.sbConstructor.AppendLine("g.Get(out this.{0}, \"{1}\", 0);".F(varName, param.AdminLabel));
                        entry.RefsValidators.Add(@"if(!Utils.IsGetFromValid( Storage.{0}, {1}, ""{2}"" )) return false;".F(multi_name, varName, paramName, entry.TypeName));
                        param.VariableTypeName = "int";
                    }
                    else
                    {
                        var targetTemplateEntry = _templates[linkId];
                        // The target's field type is known only if that template's params were
                        // already generated, which depends on the order of _templates.Values.
                        var targetField = targetTemplateEntry.GetParam(value_field);
                        var paramName = VariableName(param.AdminLabel);
                        entry.sbCopyConstructor.AppendLine("this.{0} = other.{0};".F(paramName));

                        // Only the exact string "yes" switches loading to g.GetIdTitleText; a
                        // missing key reads as "NULL".
                        var isExport = JsonUtils.JsonGet<string>("export_id", param.AdminData, "NULL");
                        var exportIdGet = isExport != null && isExport == "yes";

                        if (targetField.TypeName.IsNonEmpty())
                        {
                            param.TypeName = targetField.TypeName;
                            param.VariableTypeName = targetField.TypeName;
                            GenParam(paramName, param.TypeName, sb);
                            if (exportIdGet)
                                entry.sbConstructor.AppendLine("g.GetIdTitleText(out this.{0}, \"{1}\", {2});".F(paramName, param.AdminLabel, GetTypeDefaultValue(param.TypeName)));
                            else
                                entry.sbConstructor.AppendLine("g.Get(out this.{0}, \"{1}\", {2});".F(paramName, param.AdminLabel, GetTypeDefaultValue(param.TypeName)));
                        }
                        else
                        {
                            // The field type is unknown yet, so VariableTypeName gets a
                            // placeholder such as "---3". ApplyReplacers swaps it for the target
                            // field's TypeName when the write actions run, after every template is
                            // built.
                            if (string.IsNullOrEmpty(param.TypeName))
                            {
                                var p_tmp = 0;
                                param.VariableTypeName = GenReplaceCounter(ref p_tmp);
                                _replacers.Add(p_tmp, () => targetField.TypeName);
                            }
                            // Both the member declaration and the constructor line are lambdas, so
                            // they read targetField.TypeName only when the text is produced.
                            GenParam(entry, param.AdminLabel, () => targetField.TypeName);
                            GenParamConstruct(entry, paramName, param.AdminLabel, () => GetTypeDefaultValue(targetField.TypeName), exportIdGet);
                        }
                    }
                }
            }
            else
            {
                Utils.Log("Unknown 'link'", linkId, param.AdminDataType, "in", param.AdminLabel, "of class", entry.Label);
            }
        }

        /// <summary>
        /// The placeholder format is three dashes and the number, so counter 7 gives "---7";
        /// GenReplaceCounter and ApplyReplacers must agree on it.
        /// </summary>
        static string GetReplaceCounter(int counter)
        {
            return "---" + counter;
        }

        /// <summary>
        /// Gives the caller the new number through ref, so it can register the type lambda under
        /// the same key in _replacers.
        /// </summary>
        string GenReplaceCounter(ref int counter)
        {
            counter = _replaceCounter++;
            return GetReplaceCounter(counter);
        }

        /// <summary>
        /// Runs on each class file's text at write time, calling each type lambda only when its
        /// placeholder appears in that text.
        /// </summary>
        string ApplyReplacers(string text)
        {
            foreach (var c in _replacers)
            {
                var cnt = GetReplaceCounter(c.Key);
                if (text.Contains(cnt))
                    text = text.Replace(cnt, c.Value());
            }
            return text;
        }

        /// <summary>
        /// Emits a readonly field and returns the name derived from name, which the caller then
        /// uses in the constructor lines.
        /// </summary>
        string GenParam(string name, string type, StringBuilderWithActions sb)
        {
            var varName = VariableName(name);
            sb.AppendLine(@"internal readonly " + type + " " + varName + ";");
            return varName;
        }

        /// <summary>
        /// The deferred variant: the field line is produced by a lambda, so the type is read only
        /// when the text is built.
        /// </summary>
        void GenParam(TemplateEntry templateEntry, string name, FuncD<string> type)
        {
            var sb = templateEntry.sb;
            sb.AddAction(() => "internal {0} {1};".F(type(), VariableName(name)));
        }
        /// <summary>
        /// isExport selects g.GetIdTitleText over g.Get, matching the non-deferred link code; type
        /// supplies the default value expression.
        /// </summary>
        void GenParamConstruct(TemplateEntry templateEntry, string varName, string paramAdminLabel, FuncD<string> type, bool isExport = false)
        {
            var sbConstructor = templateEntry.sbConstructor;
            if (isExport)
                sbConstructor.AddAction(() => "g.GetIdTitleText(out this.{0}, \"{1}\", {2});".F(varName, paramAdminLabel, type()));
            else
                sbConstructor.AddAction(() => "g.Get(out this.{0}, \"{1}\", {2});".F(varName, paramAdminLabel, type()));
        }

        /// <summary>
        /// Enum type names get an "E" suffix so they do not clash with the field of the same label.
        /// </summary>
        static string EnumTypeName(string name)
        {
            return name.CamelName() + "E";
        }

        /// <summary>
        /// Every value of "params" must be a dictionary; "data" is optional and stays null when
        /// absent. Each param records whether its template is a settings template.
        /// </summary>
        void ParseParams(TemplateEntry template, Dictionary<string, object> jsonParamsDict)
        {
            foreach (var paramJson in jsonParamsDict.Values)
            {
                var paramDict = (Dictionary<string, object>)paramJson;
                var param = new Entry()
                {
                    AdminId = JsonUtils.JsonGetInt("id", paramDict),
                    AdminLabel = JsonUtils.JsonGet<string>("label", paramDict),
                    AdminTitle = JsonUtils.JsonGet<string>("title", paramDict),
                    AdminDataType = JsonUtils.JsonGet<string>("datatype", paramDict),
                    AdminData = paramDict.ContainsKey("data") ? (Dictionary<string, object>)paramDict["data"] : null,
                    IsSettings = IsSettings(template),
                };
                template.Params.Add(param);
            }
        }

        /// <summary>
        /// Uses the "class_names" entry for this label when one exists, otherwise the CamelName of
        /// the label.
        /// </summary>
        internal string TemplateTypeName(string label)
        {
            var n = FromSettingsSingle("class_names", label);
            return n != null ? n : ServerDataGeneratorExtensions.CamelName(label);
        }
        /// <summary>
        /// Returns the part after "name:" in the first matching comma item. With "customNew =
        /// Shop:Make, Item:Build", name "Item" gives "Build". An item with nothing after the colon
        /// is skipped, and no match or no setting gives null.
        /// </summary>
        internal string FromSettingsSingle(string propName, string name)
        {
            var entries = string.Empty;
            if (_settings.TryGetValue(propName, out entries))
            {
                var k = name + ":";
                foreach (var part in entries.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var pair = part.Trim();
                    if (pair.StartsWith(k) && pair.Length > k.Length)
                        return pair.Substring(k.Length);
                }
            }
            return null;
        }

        /// <summary>
        /// Like FromSettingsSingle but yields every matching item lazily, so one label can list
        /// several values, such as several moveTypeToRoot class names.
        /// </summary>
        internal IEnumerable<string> FromSettingsEnum(string propName, string name)
        {
            var entries = string.Empty;
            if (_settings.TryGetValue(propName, out entries))
            {
                var k = name + ":";
                foreach (var part in entries.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var pair = part.Trim();
                    if (pair.StartsWith(k) && pair.Length > k.Length)
                        yield return pair.Substring(k.Length);
                }
            }
        }
    }
}
