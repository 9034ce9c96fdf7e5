/*
 * Loads the configuration from three sources (internet, device and image), waits for all of them,
 * then orders those that finished and loaded by CompareNewer, breaking ties by lower Latency. It
 * walks that order and tries to pull newer files into each candidate from the next one. The first
 * candidate that completes this step becomes the result. Its data is saved to later sources where
 * CompareNewer returns -1, then turned into a Storage. Success reaches OnLoad through Storage, and
 * failure reaches OnError through ErrorMsg.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Plugins;
using UnityEngine;
using Debug = UnityEngine.Debug;
using FileInfo = Assets.Plugins.ServerData.ServerDataDownload.FileInfo;
using ServerDataDownload = Assets.Plugins.ServerData.ServerDataDownload;

public class ServerDataDownloader2 : MonoBehaviour
{
    /// <summary>
    /// Caches whether the save directory exists, so creation is only attempted until
    /// Directory.Exists confirms it; if creation fails, it is retried on the next access.
    /// </summary>
    private bool _DeviceBasePathExits = false;
    internal Pathes Pathes;
    public ActionD<ServerDataDownloader2> OnError;
    public ActionD<ServerDataDownloader2> OnLoad;

    public readonly bool UseBinary = true;
    public ServerData.Storage Storage;
    public string ErrorMsg;

    public string Language = "ru";

    internal string RemoteBasePath { get { return Pathes.AdminUrl; } }
    internal string DeviceBasePath
    {
        get
        {
            var path = Pathes.SavePath;
            if (!_DeviceBasePathExits) {
                Utils.CreateDirectoryPath(path);
                _DeviceBasePathExits = Directory.Exists(path);
            }
            return path;
        }
    }
    /// <summary>
    /// For example, Language "ru" gives "config_ru".
    /// </summary>
    internal string MainConfigFileName { get { return "config_" + Language; } }
    internal ServerDataDownload.ConfigFile _loadedFileConfig;
    /// <summary>
    /// Matches by file name without extension, so a path like "data/items.bin" answers "items"; the
    /// first match wins, and null comes back when no config has loaded yet or no name matches.
    /// </summary>
    public byte[] GetFileBinaryData(string fileName)
    {
        if (_loadedFileConfig != null) {
            foreach (var fileInfo in _loadedFileConfig._files) {
                if (Path.GetFileNameWithoutExtension(fileInfo.Path) == fileName) {
                    return fileInfo.FileBinary;
                }
            }
        }
        return null;
    }

    private IEnumerator Download(List<ServerDataDownload.ConfigFile> configs, ActionD<ServerData.Storage> onSuccess, ActionD<string> onError)
    {
        var t = Time.realtimeSinceStartup;
        foreach (var config in configs) {
            config.LoadFile();
        }

        // Polls once per frame until every source reports Done; this loop has no timeout of its
        // own.
        while (configs.Find(x => !x.Done) != null) {
            yield return null;
        }

        foreach (var config in configs) {
            if (!config.Done || config.Error != null)
                Utils.Log("LOAD CONFIG FAILED", config.Done, config.Error, config.GetType().Name);
        }

        // Only sources that both finished and loaded take part in the selection below.
        var donedAndSuccededConfigs = new List<ServerDataDownload.ConfigFile>(configs.Where(x => x.Done && x.Loaded));
        Utils.BubbleSort(donedAndSuccededConfigs, (z, y) =>
        {
            var byDate = z.CompareNewer(y);
            if (byDate != 0) return byDate;

            // When CompareNewer ties, the source with the smaller Latency sorts first.
            return z.Latency.CompareTo(y.Latency);
        });

        foreach (var config in donedAndSuccededConfigs) {
            Utils.Log("**** CONFIGFILE", config);
        }

        ServerDataDownload.ConfigFile loadedNewestFileConfig = null;

        for (int i = 0; i < donedAndSuccededConfigs.Count; ++i) {
            var leftFileConfig = donedAndSuccededConfigs[i];
            Utils.Log("~left configs data source", leftFileConfig.GetType().Name);
            var rightFileConfig = i + 1 >= donedAndSuccededConfigs.Count ? null : donedAndSuccededConfigs[i + 1];
            // step is 0 while a callback is pending, 1 after success and -1 after failure.
            int step = 0;

            if (rightFileConfig != null) {
                var comment = rightFileConfig.GetType().Name + " > " + leftFileConfig.GetType().Name;
                var behind = leftFileConfig.LoadNewerFiles(rightFileConfig, comment,
                    () => { step = 1; }, error =>
                    {
                        Utils.Log("(((( LoadNewerFilesText.FAILED", comment, error);
                        step = -1;
                    });

                // A false result from LoadNewerFiles means nothing was taken from the right
                // source, so the left one loads its own files instead.
                if (!behind) {
                    Utils.Log("~ load left only");
                    leftFileConfig.LoadOwnFiles(() => { step = 1; }, error =>
                    {
                        Utils.Log("(((( LoadOwnFilesText.FAILED", leftFileConfig.GetType().Name, error);
                        step = -1;
                    });
                }
            } else {
                // The last candidate has no partner to take newer files from, so the first stage
                // counts as done.
                step = 1;
            }

            while ((rightFileConfig != null) && (step == 0))
                yield return null;
            if (step == 1) {
                step = 0;
                // With no partner, the last candidate copies its files to itself.
                if (rightFileConfig == null) {
                    rightFileConfig = leftFileConfig;
                }

                var comment = rightFileConfig.GetType().Name + " > " + leftFileConfig.GetType().Name;
                rightFileConfig.LoadFilesToOther(leftFileConfig, comment
                    , () => { step = 1; }, error =>
                    {
                        Utils.LogNoFrameInfoForce("(((( LoadFilesToOther.FAILED", comment, error);
                        step = -1;
                    });
                // Chosen provisionally; it is cleared again below if LoadFilesToOther reports
                // failure.
                loadedNewestFileConfig = leftFileConfig;
            }
            // When the first stage failed, step is already -1, so this loop doesn't wait and the
            // candidate is dropped.
            while (step == 0)
                yield return null;

            // The first candidate to complete both stages ends the search; a failure moves on to
            // the next pair.
            if (step == 1) {
                break;
            } else {
                loadedNewestFileConfig = null;
            }
        }

        if (loadedNewestFileConfig != null) {
            var index = donedAndSuccededConfigs.FindIndex(x => object.ReferenceEquals(x, loadedNewestFileConfig));
            // Starts just after the chosen source; each later source for which CompareNewer
            // returns -1 receives the chosen data through SaveFrom.
            for (++index; index < donedAndSuccededConfigs.Count; ++index) {
                var other = donedAndSuccededConfigs[index];
                if (loadedNewestFileConfig.CompareNewer(other) == -1) {
                    other.SaveFrom(loadedNewestFileConfig);
                }
            }
            // Exceptions from building the storage are reported through onError rather than
            // escaping the coroutine.
            try {
                var storage = loadedNewestFileConfig.CreateStorage();
                ServerData.GeneratorUtils.PostCreateStorage(storage);
                _loadedFileConfig = loadedNewestFileConfig;

                var tEnd = Time.realtimeSinceStartup;
                Utils.LogNoFrameInfoForce("EEEEEEEEEE", tEnd - t);
                onSuccess(storage);
            } catch(Exception e) {
                onError("loadedNewestFileConfig.CreateStorage failed " + loadedNewestFileConfig.GetType().Name + " " + Utils.MessageAndStacktraceWithInners(e));
            }
        } else {
            onError("CANT LOAD CONFIGS");
        }

    }

    /// <summary>
    /// Builds fresh source objects and starts a new download coroutine, just as on startup.
    /// </summary>
    public void UpdateServerData()
    {
        Start();
    }

    /// <summary>
    /// Unity calls this once before the first frame; the three sources are created in this order,
    /// and the sort then decides which one wins.
    /// </summary>
    void Start()
    {
        var sourcesFileConfigs = new List<ServerDataDownload.ConfigFile>
        {
            new ServerDataDownload.ConfigFileFromInternet(this),
            new ServerDataDownload.ConfigFileFromDevice(this),
            new ServerDataDownload.ConfigFileFromImage(this),
        };

        this.StartCoroutine(Download(sourcesFileConfigs, storage =>
        {
            Storage = storage;
            if (OnLoad != null) OnLoad(this);
        }, error =>
        {
            ErrorMsg = error;
            if (OnError != null) OnError(this);
        }));
    }
}
