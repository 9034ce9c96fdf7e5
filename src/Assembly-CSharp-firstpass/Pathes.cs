using System;
using UnityEngine;

namespace Assets.Plugins
{
    /// <summary>
    /// Where the game finds its data and servers: the game data in Resources, the save folder, the admin
    /// server (config and data files), the PvP and friends servers. The server address is a setting:
    /// the environment variable EVOLUTION_SERVER (the game-server stand-in on 127.0.0.1 when unset).
    /// </summary>
    public class Pathes
    {
        internal const string ServerSettingName = "EVOLUTION_SERVER";
        internal const string DefaultServerUrl = "http://127.0.0.1:8080/";

        internal static readonly Pathes AppStore = new Pathes(ServerUrlSetting());

        internal readonly string ServerUrl;

        internal Pathes(string serverUrl)
        {
            ServerUrl = serverUrl.EndsWith("/") ? serverUrl : serverUrl + "/";
        }

        /// <summary>Admin server: config_LANG.js and the data files (shr/...).</summary>
        internal string AdminUrl { get { return ServerUrl; } }

        internal string PVPUrlRoot { get { return ServerUrl; } }

        internal string PVPUrl { get { return ServerUrl + "pvp/"; } }

        internal string FriendsUrl { get { return ServerUrl + "friends/"; } }

        /// <summary>Folder of the shipped game data under Resources.</summary>
        internal string ResourcesPath { get { return "ServerData/"; } }

        /// <summary>Folder of the downloaded data and the content database on the device.</summary>
        internal string SavePath { get { return Application.persistentDataPath + "/ServerData/"; } }

        static string ServerUrlSetting()
        {
            var url = Environment.GetEnvironmentVariable(ServerSettingName);
            return string.IsNullOrEmpty(url) ? DefaultServerUrl : url;
        }
    }
}
