/*
 * Reads and writes the config and its files in the device folder for the host's language. The file
 * loader is compressed or plain, depending on the host's binary flag. Paths from the config are
 * reduced to the language folder plus the file name, and saves create the folder before writing.
 */
using System.IO;

namespace Assets.Plugins.ServerData.ServerDataDownload
{
    class ConfigFileFromDevice : ConfigFile
    {
        public bool ForceFail;

        public ConfigFileFromDevice(ServerDataDownloader2 host) : base(host)
        {
            if (ForceFail)
            {
                _loadTextFrom = Utils.LoadTextFromAlwaysError;
                _loadTextsFrom = Utils.LoadTextsFromAlwaysError;
            } 
            else
            {
                _loadTextFrom = Utils.LoadTextFromDevice;
                if (_host.UseBinary)
                {
                    _loadTextsFrom = Utils.LoadAdminCompressedFilesFromDevice;
                }
                else
                {
                    _loadTextsFrom = Utils.LoadFilesFromDevice;
                }
            }
        }

        public override string ConfigFilePath { get { return _host.DeviceBasePath + "config_" + _host.Language + ".json"; } }

        /// <summary>
        /// Keeps only the file name and maps ".js" to ".json": "shr/j/items.js" becomes
        /// DeviceBasePath + Language + "/items.json".
        /// </summary>
        protected override string GetFilePath(string path)
        {
            string ext = Path.GetExtension(path);
            if (ext == ".js") ext = ".json";
            return _host.DeviceBasePath + _host.Language + "/" + Path.GetFileNameWithoutExtension(path) + ext; 
        }

        /// <summary>
        /// Sits between the resources copy at 0 and the internet copy at 2.
        /// </summary>
        public override int Latency { get { return 1; } }

        protected override void SaveFile(string path, string text)
        {
            Utils.Log("SaveTextToDevice", path);
            Utils.CreateFilePath(path);
            Utils.WriteAllText(path, text);
        }

        protected override void SaveFile(string path, byte[] data)
        {
            Utils.Log("SaveBinaryToDevice", path);
            Utils.CreateFilePath(path);
            Utils.WriteAllBytes(path, data);
        }
    }
}
