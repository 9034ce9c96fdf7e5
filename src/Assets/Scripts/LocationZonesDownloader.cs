/*
 * Downloads tile mask files for queued locations and maps and parses each into a list of masks
 * keyed by its id. Callers queue entries with Add; when Unity calls Start, one batch load runs per
 * list, both building URLs with GetPath and reporting failures to LoadError. A counter shared by
 * the two completion callbacks makes Finish run only after both batches report done, which settles
 * State and raises OnFinish.
 */
using System.Collections.Generic;
using Assets.Plugins.TiledLocation;

using UnityEngine;

class LocationZonesDownloader : MonoBehaviour
{
    /// <summary>
    /// Start sets Progess and any load error sets Failed. Finish turns State into Successed only if
    /// no error occurred, so one failed file marks the whole run Failed.
    /// </summary>
    internal enum StateE { None, Progess, Failed, Successed };
    internal StateE State { get; private set; }

    internal Assets.Plugins.Pathes Pathes;

    readonly List<ServerData.Location> MaskUrl = new List<ServerData.Location>();
    readonly List<ServerData.Map> MapMaskUrl = new List<ServerData.Map>();

    internal readonly Dictionary<int, List<MaskData>> LocationMasks = new Dictionary<int, List<MaskData>>();
    internal readonly Dictionary<int, List<MaskData>> MapsMasks = new Dictionary<int, List<MaskData>>();

    internal ActionD OnFinish;

    internal void Add(ServerData.Map map)
    {
        MapMaskUrl.Add(map);
    }

    internal void Add(ServerData.Location location)
    {
        MaskUrl.Add(location);
    }

    private void LoadedLocation(object data, WWW www)
    {
        Utils.Log("LOADED LOCATION", www.url);
        var tileDataParser = new TileDataParser(www.bytes);
        // Parsed masks replace any earlier entry with the same location id.
        LocationMasks[((ServerData.Location)data).Id] = tileDataParser.MaskDatas;
    }

    private void LoadedMap(object data, WWW www)
    {
        Utils.Log("LOADED MAP", www.url);
        var tileDataParser = new TileDataParser(www.bytes);
        MapsMasks[((ServerData.Map)data).Id] = tileDataParser.MaskDatas;
    }

    private void LoadError(object data, string errorMessage)
    {
        State = StateE.Failed;
    }

    private void Finish()
    {
        if (State != StateE.Failed)
        {
            State = StateE.Successed;
        }

        if (OnFinish != null) OnFinish();
    }

    /// <summary>
    /// Any object that is not a Location is cast to Map, so only those two types should be passed
    /// in.
    /// </summary>
    private string GetPath(object obj)
    {
        if (obj is ServerData.Location)
        {
            return Pathes.AdminUrl + Utils.F("shr/d/locations_picture/map_{0}.map", ((ServerData.Location)obj).Id);
        }
        else
        {
            return Pathes.AdminUrl + Utils.F("shr/d/maps_picture/map_{0}.map", ((ServerData.Map)obj).Id);
        }
    }

    private void Start()
    {
        State = StateE.Progess;

        // Both lambdas capture this one local, so whichever batch finishes second triggers Finish.
        int count = 0;
        Utils.WWWsLoad(this, MaskUrl, 10000, GetPath, LoadedLocation, LoadError,
            () =>
            {
                count++;
                if (count == 2) Finish();
            }
        );
        Utils.WWWsLoad(this, MapMaskUrl, 10000, GetPath, LoadedMap, LoadError,
            () =>
            {
                count++;
                if (count == 2) Finish();
            }
        );
    }
}
