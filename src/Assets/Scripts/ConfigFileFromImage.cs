/*
 * Reads the config and its files from Unity Resources under the host's language. In binary mode
 * the file loader fetches each file as a TextAsset's bytes and decodes compressed text for
 * non-binary indexes. Saving into the Resources folder is switched off by DontSaveToImage, so both
 * SaveFile overrides return at once.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Assets.Plugins.ServerData.ServerDataDownload
{
    class ConfigFileFromImage : ConfigFile
    {
        /// <summary>
        /// While true, both SaveFile overrides return before writing anything.
        /// </summary>
        private bool DontSaveToImage = true;
        public ConfigFileFromImage(ServerDataDownloader2 host) : base(host)
        {
            _loadTextFrom = Utils.LoadTextFromResources;
            if (_host.UseBinary)
            {
                _loadTextsFrom = LoadAdminCompressedFilesFromResources;
            }
            else
            {
                _loadTextsFrom = Utils.LoadFilesFromResources;
            }
        }

        /// <summary>
        /// Stops at the first asset that cannot be loaded, reporting onError and never calling
        /// onSuccess.
        /// </summary>
        private static void LoadAdminCompressedFilesFromResources(MonoBehaviour go, IEnumerable<string> pathes,
            FuncD<int, bool> isBinary, ActionD<int, string, byte[]> onSuccessFile, ActionD onSuccess, ActionD<string> onError)
        {
            try
            {
                int i = 0;
                foreach (var path in pathes)
                {
                    string filePath1 = path;
                    var bin = isBinary(i);
                    // Resources.Load takes a path without its last extension, so binary paths drop
                    // it. For example, ".../items.json.bytes" is loaded as ".../items.json".
                    if (bin)
                    {
                        string ext = Path.GetExtension(filePath1);
                        filePath1 = filePath1.Remove(filePath1.Length - ext.Length);
                    }
                    var asset = Resources.Load(filePath1) as TextAsset;
                    if (asset == null)
                    {
                        onError("LoadTextsFromResources failed cant load file " + filePath1);
                        return;
                    }
                    if (bin)
                    {
                        Utils.Log("LOAD FROM RESOURCES DATA", filePath1);
                        onSuccessFile(i, null, asset.bytes);
                    }
                    else
                    {
                        Utils.Log("LOAD FROM RESOURCES adminTEXT", filePath1);
                        // Non-binary entries are stored compressed and decoded to text before
                        // being passed on.
                        string text1 =  Utils.DecodeCompressedToString(asset.bytes, Utils.SKBAD);
                        onSuccessFile(i, text1, null);
                    }
                    ++i;
                }
                onSuccess();
            }
            catch (System.Exception ex)
            {
                onError("LoadTextsFromResources failed  " + ex.Message);
            }
        }

        public override string ConfigFilePath { get { return ModelGame.Pathes.ResourcesPath + "config_" + _host.Language + ".json"; } }

        /// <summary>
        /// In binary mode the saved copy of the config gets ".txt" so Unity can read it as a
        /// TextAsset.
        /// </summary>
        protected override string ConfigFileSaveExt { get { return _host.UseBinary ? ".txt" : string.Empty; } }

        protected override string GetFilePath(string path)
        {
            string ext = Path.GetExtension(path);
            if (ext == ".js") ext = ".json";
            // Binary mode maps "shr/je/items.js" to ResourcesPath + Language +
            // "/items.json.bytes".
            if (_host.UseBinary) ext += ".bytes";

            return ModelGame.Pathes.ResourcesPath + _host.Language + "/" + Path.GetFileNameWithoutExtension(path) + ext; 
        }

        public override int Latency { get { return 0; } }

        protected override string SaveFilePathBase { get { return Application.dataPath + "/Resources/"; } }

        protected override void SaveFile(string path, string text)
        {
            if (DontSaveToImage) return;
            Utils.Log("SaveTextToImage", path);
            Utils.CreateFilePath(path);
            // Outside binary mode ".txt" is appended to the path, so Unity imports the file as a
            // TextAsset.
            if (_host.UseBinary)
            {
                Utils.WriteAllText(path, text);
            }
            else
            {
                Utils.WriteAllText(path + ".txt", text);
            }
        }

        protected override void SaveFile(string path, byte[] data)
        {
            if (DontSaveToImage) return;
            Utils.Log("SaveBytesToImage", path);
            Utils.CreateFilePath(path);
            if (_host.UseBinary)
            {
                Utils.WriteAllBytes(path, data);
            }
            else
            {
                Utils.WriteAllBytes(path + ".txt", data);
            }
        }
    }
}
