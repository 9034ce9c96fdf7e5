/*
 * Reads the config and its files from the host's remote base path, choosing the "je" or "j" folder
 * for the config by the host's binary flag. File paths from the config are used relative to that
 * base. Nothing is saved to this source, since SaveFrom only logs.
 */
namespace Assets.Plugins.ServerData.ServerDataDownload
{
    class ConfigFileFromInternet : ConfigFile
    {
        public bool ForceFail;
        public ConfigFileFromInternet(ServerDataDownloader2 host) : base(host)
        {
            if (ForceFail)
            {
                _loadTextFrom = Utils.LoadTextFromAlwaysError;
                _loadTextsFrom = Utils.LoadTextsFromAlwaysError;
            } 
            else
            {
                _loadTextFrom = Utils.LoadTextFromInternet;
                _loadTextsFrom = Utils.LoadFilesFromInternet;
            }
        }

        public override string ConfigFilePath
        {
            get
            {
                string basePath = _host.UseBinary ? "shr/je/" : "shr/j/";
                // Example: binary mode gives RemoteBasePath + "shr/je/" + MainConfigFileName +
                // ".js".
                return _host.RemoteBasePath + basePath + _host.MainConfigFileName + ".js";
            }
        }

        protected override string GetFilePath(string path)
        {
            return _host.RemoteBasePath + path;
        }

        /// <summary>
        /// Overrides the base so nothing is written to the remote side.
        /// </summary>
        public override void SaveFrom(ConfigFile other)
        {
            Utils.Log("ConfigFileFromInternet.SaveFrom do nothing");
        }

        public override int Latency { get { return 2; } }
    }
}
