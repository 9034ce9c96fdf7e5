/*
 * Keeps a rotatable globe and its markers in step with the game's globe model. Invalidate rebuilds
 * pooled marker icons for map points, PVP points, opponents and instances from the model. It then
 * redraws the lines along the point tree and the boss path, reusing LineRenderers by index and
 * destroying any surplus. GeoToVP and VPToGeo map geo coordinates to and from sphere positions,
 * and VPToFrontRotation turns a position into the sphere rotation that brings it to the front
 * view. Update animates the sphere toward the target rotation in a timed, curve-driven mode or a
 * per-frame slerp mode, raising OnRotFinished when it arrives.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GlobeController : MonoBehaviour
{
    public const float cRotateTime = 0.2f;
    public const float cRotThreshold = 0.1f;

    public const int cTileSize = 60;
    public const float cRotateLerp = 5f;
    public const float cLinesOffset = 0.0002f;
    /// <summary>
    /// Used as radians: TesselateLine compares it with an Acos result and converts it with Rad2Deg.
    /// </summary>
    public const float cLineAngleStep = 0.1308997f; // 7.5 грвдусов

    /// <summary>
    /// Euler offset applied in GeoToVP and undone in VPToGeo, so both mappings share the same
    /// frame.
    /// </summary>
    public Vector3 SphereAngOffset = Vector2.zero;

    public Camera MyCamera;
    public SphereCollider Sphere;

    public Transform SphereRoot;
    private Transform _sphereTransform;
    public Transform GeoPointNode;
    public GameObject PVPPoint;
    public GameObject PVPOpponent;
    public GameObject GeoInstance;
    public GameObject ForceOutPVPPoint;
    public GameObject GeoLine;
    public Texture GeoLineBg;
    public Texture GeoLineStrike;

    /// <summary>
    /// A negative value means no timed rotation is running; SetRotation starts it at 0 and Update
    /// counts it up by deltaTime.
    /// </summary>
    private float _rotTime = -1f;
    private float _rotDuration = cRotateTime;
    /// <summary>
    /// When above zero, Update uses slerp mode instead of the timed mode.
    /// </summary>
    private float _rotLerp = 0f;
    /// <summary>
    /// Target rotation for both animation modes, also returned by GetRotation while the sphere is
    /// still moving.
    /// </summary>
    private Quaternion _rot = Quaternion.identity;
    /// <summary>
    /// Start rotation of a timed rotation, captured in SetRotation.
    /// </summary>
    private Quaternion _sRot = Quaternion.identity;

    public AnimationCurve RotateAnim;

    /// <summary>
    /// Every pickable icon of every kind built by the last UpdateGeoPoints pass; picking,
    /// nearest-point search and GetGeoPoint lookups search it.
    /// </summary>
    private List<GeoPointBase> _baseGeoPoints = new List<GeoPointBase>();
    private List<GeoPointController> _geoPoints = new List<GeoPointController>();
    private List<PVPPointController> _pvpPoints = new List<PVPPointController>();
    private List<PVPOpponentPoint> _opponentPoints = new List<PVPOpponentPoint>();
    private List<GeoInstancePoint> _instancePoints = new List<GeoInstancePoint>();
    /// <summary>
    /// Pool of renderers for both tree lines and boss lines, indexed by one shared counter in
    /// UpdateGeoLine.
    /// </summary>
    private List<LineRenderer> _geoLines = new List<LineRenderer>();
    /// <summary>
    /// Subset of _geoLines holding the boss path line; cleared on each UpdateGeoLine.
    /// </summary>
    private List<LineRenderer> _geoBossLines = new List<LineRenderer>();

    private GameObject _geoPointPrefab;
    private GeoPointController _evo2GeoPoint;

    private GeoPointBase _selectedGeoPoint;

    public event Action OnRotFinished;

    public static Vector3 cFrontVector = new Vector3(-1f, 0f, 0f);
    public static Vector3 cUpVector = new Vector3(0f, 1f, 0f);

    /// <summary>
    /// Must run before any rotation call, because Update and the rotation setters use
    /// _sphereTransform.
    /// </summary>
    public void Init()
    {
        _sphereTransform = Sphere.transform;
        _rot = Sphere.transform.localRotation;
        FrontViewVector = Vector3.Normalize(new Vector3(-1f, 0f, 0f));
    }

    void OnDisable()
    {
        // Releases the UI input lock if a timed rotation is still running when the object is
        // disabled.
        StopRotation();
    }

    /// <summary>
    /// Tests the ray against each icon's own collider and keeps the hit with the smallest distance.
    /// Icons without a collider are skipped. If nothing is hit, it returns null and a default
    /// RaycastHit.
    /// </summary>
    private GeoPointBase PickClosest(List<GeoPointBase> comps, Ray ray, out RaycastHit rayHit)
    {
        GeoPointBase result = null;
        float dist = float.PositiveInfinity;
        rayHit = new RaycastHit();
       
        foreach (var comp in comps)
        {
            RaycastHit hit = new RaycastHit();
            Collider coll = comp.collider;
            // A miss gives -1 so the next test rejects it.
            float curDist = coll && coll.Raycast(ray, out hit, float.PositiveInfinity) ? hit.distance : -1f;

            if (curDist >= 0f && dist > curDist)
            {
                result = comp;
                dist = curDist;
                rayHit = hit;
            }
        }

        return result;
    }

    /// <summary>
    /// Reuses the pooled icon at index when one exists, otherwise instantiates the prefab under
    /// GeoPointNode and appends it. Callers pass indices counting up from 0, so the appended icon
    /// lands at that index.
    /// </summary>
    private T AddGeoPointBase<T>(Vector2 geoCoord, GameObject prefab, int index, List<T> list) where T : GeoPointBase
    {
        T icon = index >= 0 && index < list.Count ? list[index] : null;
        if (icon == null)
        {
            icon = Utils.MakeGameObj(prefab, GeoPointNode).GetComponent<T>();
            list.Add(icon);
        }

        var vp = GeoToVP(geoCoord);
        
        icon.transform.localPosition = vp;
        // LookRotation of the outward direction turns the icon's forward axis away from the sphere
        // centre.
        icon.transform.localRotation = Quaternion.LookRotation(Vector3.Normalize(vp));
        icon.name = "point" + index;

        // Registers the icon for picking; UpdateGeoPoints clears this list before each rebuild.
        _baseGeoPoints.Add(icon);

        return icon;
    }

    /// <summary>
    /// Destroys the pooled icons beyond count. For example, a list of 5 with count 3 destroys items
    /// 3 and 4 and then removes those 2 entries.
    /// </summary>
    private void DeletePoints<T>(List<T> list, int count) where T : GeoPointBase
    {
        if (count < list.Count)
        {
            for (int i = count; i < list.Count; ++i)
            {
                T point = list[i];
                Destroy(point.gameObject);
            }
            list.RemoveRange(count, list.Count - count);
        }
    }

    private GeoPointController AddGeoPoint(Evolution.GameModel.ModelGlobe.GeoPoint geoPoint, int index)
    {
        var isSuperbossLocation = geoPoint.Location.IsSuperboss;
        var state = geoPoint.GetState();
        // Unless everything is opened, a point is skipped when it is hidden, except a superboss
        // location while the boss path is visible. A point without a tile coordinate is also
        // skipped. A null result keeps the caller's index from advancing.
        if (!Model.OpenedAllGeoPoints)
        {
            if (
                !((isSuperbossLocation && Model.BossPathVisible) || state != Evolution.GameModel.ModelGlobe.GeoPoint.StateE.Hidden) 
                || geoPoint.Coord == null)
            {
                return null;
            }
        }

        if (_geoPointPrefab == null)
        {
            // The prefab is loaded once and cached; the evolution-2 marker in UpdateGeoPoints also
            // uses it.
            _geoPointPrefab = Utils.LoadResource("GUI/Globe/GeoPoint") as GameObject;
        }

        GeoPointController icon = AddGeoPointBase(geoPoint.GeoCoord, _geoPointPrefab, index, _geoPoints);
        icon.Init(geoPoint, this, geoPoint.GeoCoord);

        InvalidateGeoPoint(icon);

        return icon;
    }

    /// <summary>
    /// Derives the icon's look from the model. An unfinished ordeal on an available, clean or
    /// terraformed point, or any such point when everything is opened, overrides everything else as
    /// NotAvailable with the ordeal flag. Captured or sabotaged locations, start missions and
    /// superboss locations show Warning. Otherwise the model state maps across one to one, and any
    /// other state becomes NotAvailable.
    /// </summary>
    private void InvalidateGeoPoint(GeoPointController icon)
    {
        var geoPoint = icon.GeoPoint;

        icon.OrdealState = false;

        var isOtherPlanet = geoPoint.Location.Builder.GetSabotageModel() != null && geoPoint.Location.Builder.GetSabotageModel().Captured;
        isOtherPlanet = isOtherPlanet || geoPoint.Location.Dominion.IsCaptured;
        isOtherPlanet = isOtherPlanet || geoPoint.Location.Overlord.IsStartMission;

        var isSuperbossLocation = geoPoint.Location.IsSuperboss;

        var state = geoPoint.GetLocalState(false, true);

        var ordeal = geoPoint.GetOrdeal();
        if (ordeal != null && !ordeal.IsCompleted
            && (state == Evolution.GameModel.ModelGlobe.GeoPoint.StateE.Available
                || state == Evolution.GameModel.ModelGlobe.GeoPoint.StateE.Clean
                || state == Evolution.GameModel.ModelGlobe.GeoPoint.StateE.Terraformed
                || Model.OpenedAllGeoPoints))
        {
            icon.State = GeoPointController.StateE.NotAvailable;
            icon.OrdealState = true;
        }
        else
        {
            if (isOtherPlanet)
            {
                icon.State = GeoPointController.StateE.Warning;
            }
            else if (isSuperbossLocation)
            {
                icon.State = GeoPointController.StateE.Warning;
            }
            else
            {
                switch (state)
                {
                    case Evolution.GameModel.ModelGlobe.GeoPoint.StateE.Terraformed:
                        icon.State = GeoPointController.StateE.Terraformed;
                        break;
                    case Evolution.GameModel.ModelGlobe.GeoPoint.StateE.Clean:
                        icon.State = GeoPointController.StateE.Clean;
                        break;
                    case Evolution.GameModel.ModelGlobe.GeoPoint.StateE.Available:
                        icon.State = GeoPointController.StateE.Available;
                        break;
                    default:
                        icon.State = GeoPointController.StateE.NotAvailable;
                        break;
                }
            }
        }

        // The event marker is set independently of the state chosen above; trader missions and
        // pending anomalies also raise it.
        if (isOtherPlanet)
        {
            icon.EventState = true;
        }
        else if (isSuperbossLocation)
        {
            icon.EventState = true;
        }
        else if (geoPoint.Location.Trader.IsStartMission)
        {
            icon.EventState = true;
        }
        else if (geoPoint.Location.AnomalyGenerator.AnomalyList.Count > 0)
        {
            icon.EventState = true;
        }
        else
        {
            icon.EventState = false;
        }

        // Only an unvisited point that is available blinks.
        icon.StartBlink(!geoPoint.Visited && state == Evolution.GameModel.ModelGlobe.GeoPoint.StateE.Available);
    }
        
    /// <summary>
    /// Shares _pvpPoints and the pvp index with AddPVPPoint. The force-out point takes slot 1 when
    /// the regular PVP point was added, otherwise slot 0.
    /// </summary>
    private PVPPointController AddForceOutPVPPoint(int index)
    {
        if (Model.ForceOutPVPCoord == null) return null;

        Vector2 geo = TileToGeo(Model.ForceOutPVPCoord);

        var icon = AddGeoPointBase(geo, ForceOutPVPPoint, index, _pvpPoints);
        icon.Init(this, geo, true);
        // Without a PVP connection the point is still placed but drawn Offline.
        icon.State = Client.PVP.HasConnection ? PVPPointController.StateE.Normal : PVPPointController.StateE.Offline;

        return icon;
    }

    private PVPPointController AddPVPPoint(int index)
    {
        if (Model.PVPCoord == null) return null;

        Vector2 geo = TileToGeo(Model.PVPCoord);

        var icon = AddGeoPointBase(geo, PVPPoint, index, _pvpPoints);
        icon.Init(this, geo, false);
        icon.State = Client.PVP.HasConnection ? PVPPointController.StateE.Normal : PVPPointController.StateE.Offline;

        return icon;
    }

    private PVPOpponentPoint AddPVPOpponent(Evolution.Client.OpponentPVP entry, int index)
    {
        // Opponents without a coordinate or already attacked get no icon.
        if (entry.Coord == null || entry.Attacked) return null;

        var icon = AddGeoPointBase(entry.Coord.GeoCoord, PVPOpponent, index, _opponentPoints);
        icon.Init(entry, this, entry.Coord.GeoCoord);
        // Reachable opponents show Warning; unreachable ones show NotAvailable.
        icon.State = entry.Coord.IsReachable ? PVPOpponentPoint.StateE.Warning : PVPOpponentPoint.StateE.NotAvailable;

        return icon;
    }

    private GeoInstancePoint AddGeoInstance(Evolution.GameModel.ModelGlobe.GeoInstance entry, int index)
    {
        if (entry.Tile == null || !entry.Instance.IsAvailable) return null;

        var icon = AddGeoPointBase(entry.GeoCoord, GeoInstance, index, _instancePoints);
        icon.Init(entry, this, entry.GeoCoord);

        InvalidateGeoInstance(icon);

        return icon;
    }

    private void InvalidateGeoInstance(GeoInstancePoint icon)
    {
        var entry = icon.Entry;

        // A running cooldown wins over reachability.
        if (!entry.Instance.Cooldown.Done)
        {
            icon.State = GeoInstancePoint.StateE.NotAvailable;
            return;
        }

        if (entry.IsReachable)
            icon.State = GeoInstancePoint.StateE.Available;
        else
            icon.State = GeoInstancePoint.StateE.Clean;
    }

    /// <summary>
    /// Rebuilds all marker icons. Each kind keeps its own running index, which advances only when
    /// an icon was actually placed, so the pools stay packed from 0. The surplus pooled icons are
    /// destroyed at the end.
    /// </summary>
    private void UpdateGeoPoints()
    {
        _baseGeoPoints.Clear();

        int index = 0;
        for (int i = 0; i < Model.GeoPoints.Count; i++)
        {
            var geoPoint = Model.GeoPoints[i];

            // Uses Unity's object-to-bool conversion: a null icon does not consume an index.
            if (AddGeoPoint(geoPoint, index))
                index++;
        }
  
        int pvpIndex = 0;
        int psvpIndex = 0;
        int geoInstanceIndex = 0;

        if (ModelGame.I.Client.PVP.IsAvailable)
        {
            if (AddPVPPoint(pvpIndex)) pvpIndex++;
        }

        if (ModelGame.I.Client.ForceOutPVP.IsAvailable.CurrentValue)
        {
            if (AddForceOutPVPPoint(pvpIndex)) pvpIndex++;
        }

        // Opponent markers need both PVP availability and a live connection.
        if (ModelGame.I.Client.PVP.IsAvailable && ModelGame.I.Client.PVP.HasConnection)
        {
            foreach (var entry in Client.PVP.Opponents)
            {
                if (AddPVPOpponent(entry, psvpIndex)) psvpIndex++;
            }
        }

        // Instance markers are gated on PVP availability as well.
        if (ModelGame.I.Client.PVP.IsAvailable)
        {
            foreach (var entry in Model.GeoInstances)
            {
                if (AddGeoInstance(entry, geoInstanceIndex)) geoInstanceIndex++;
            }
        }

        // The evolution-2 marker is held outside the pooled lists, so DeletePoints never removes
        // it. It is created once and then reused, with its state and Init refreshed on each pass.
        var evolution2Zone = Model.GetZoneMaskByName(ModelGame.I.ServerData.Settings.Evolution2BaseZoneName);
        if (evolution2Zone != null && IsShowEvolution2Point)
        {
            Vector2 geo = TileToGeo(evolution2Zone.GetRandomTile());
            var vp = GeoToVP(geo);

            if (_evo2GeoPoint == null)
            {
                var go = Utils.MakeGameObj(_geoPointPrefab, GeoPointNode);

                go.transform.localPosition = vp;
                go.transform.localRotation = Quaternion.LookRotation(Vector3.Normalize(vp));
                go.name = "evo2";

                _evo2GeoPoint = go.GetComponent<GeoPointController>();
            }

            _evo2GeoPoint.State = GeoPointController.StateE.Info;
            _evo2GeoPoint.Init(null, this, geo);
            _evo2GeoPoint.EventState = true;
            _baseGeoPoints.Add(_evo2GeoPoint);
        }


        DeletePoints(_geoPoints, index);
        DeletePoints(_opponentPoints, psvpIndex);
        DeletePoints(_pvpPoints, pvpIndex);
        DeletePoints(_instancePoints, geoInstanceIndex);
    }

    /// <summary>
    /// Admins always see the evolution-2 marker; other players see it only after the configured
    /// dialog has been shown, and never when no dialog is configured.
    /// </summary>
    private bool IsShowEvolution2Point
    {
        get
        {
            if (ModelGame.I.AuthServer.IsAdmin) return true;

            var dialog = ModelGame.I.ServerData.Settings.Evolution2Dialog;
            if (dialog != null)
            {
                return ModelGame.I.Dialogs.WasDialogShown(dialog);
            }

            return false;
        }
    }

    /// <summary>
    /// Appends ePos to the polyline, adding intermediate vertices along the great circle from the
    /// last vertex so the line follows the sphere. For example, a 0.3 rad arc gives
    /// ceil(0.3/0.1309)=3 steps at 0.1309, 0.2618 and min(0.3927, 0.3)=0.3, so the last vertex
    /// lands exactly on the end direction. Intermediate vertices sit at radius plus cLinesOffset.
    /// The first vertex, or a zero-length step, is added as passed.
    /// </summary>
    private void TesselateLine(List<Vector3> posList, Vector3 ePos)
    {
        if (posList.Count > 0)
        {
            Vector3 start = posList[posList.Count - 1];

            start.Normalize();
            ePos.Normalize();

            float angle = Mathf.Acos(Vector3.Dot(start, ePos));
            int step = Mathf.CeilToInt(angle / cLineAngleStep);

            if (step > 0)
            {
                // The rotation axis is perpendicular to both directions, so rotating start around
                // it sweeps toward ePos.
                Vector3 axis = Vector3.Cross(start, ePos);
                axis.Normalize();

                for (int i = 0; i < step; i++)
                {
                    float a = Mathf.Min((i + 1) * cLineAngleStep, angle);
                    Quaternion rot = Quaternion.AngleAxis(a * Mathf.Rad2Deg, axis);
                    Vector3 vec = rot * start;

                    vec.Normalize();

                    posList.Add(vec * (Sphere.radius + cLinesOffset));
                }
            }
            else
            {
                posList.Add(ePos);
            }
        }
        else
        {
            posList.Add(ePos);
        }
    }

    /// <summary>
    /// Walks down the tree from geoPoint. It takes childIndex at the first level and child 0 after
    /// that, adding a vertex for each shown point that is neither Hidden nor Clean. The walk passes
    /// through skipped points and stops at a point that has no icon.
    /// </summary>
    private void BuildGeoLine(Evolution.GameModel.ModelGlobe.GeoPoint geoPoint, List<Vector3> posList, int childIndex)
    {
        GeoPointController icon = GetGeoPoint(geoPoint);
        if (icon)
        {
            Evolution.GameModel.ModelGlobe.GeoPoint.StateE state = geoPoint.GetState();
            if (state != Evolution.GameModel.ModelGlobe.GeoPoint.StateE.Hidden
                && state != Evolution.GameModel.ModelGlobe.GeoPoint.StateE.Clean)
            {
                // Lifted slightly off the surface so the line is drawn above the sphere.
                var pEnd = icon.transform.localPosition + Vector3.Normalize(icon.transform.localPosition) * cLinesOffset;
                TesselateLine(posList, pEnd);
            }

            if (geoPoint.Children.Count > 0)
            {
                BuildGeoLine(geoPoint.Children[childIndex], posList, 0);
            }
        }
    }

    /// <summary>
    /// Builds one branch line and writes it into the pooled renderer at index. Lines with fewer
    /// than 2 vertices are dropped without consuming the index.
    /// </summary>
    private void AddGeoLine(Evolution.GameModel.ModelGlobe.GeoPoint geoPoint, int childIndex, ref int index)
    {
        List<Vector3> posList = new List<Vector3>();
        BuildGeoLine(geoPoint, posList, childIndex);

        if (posList.Count < 2) return;

        LineRenderer lr = index >= 0 && index < _geoLines.Count ? _geoLines[index] : null;
        if (lr == null)
        {
            lr = Utils.MakeGameObj(GeoLine, GeoPointNode).GetComponent<LineRenderer>();
            _geoLines.Add(lr);
        }

        lr.material.mainTexture = GeoLineBg;

        lr.SetVertexCount(posList.Count);
        for (int i = 0; i < posList.Count; i++)
        {
            lr.SetPosition(i, posList[i]);
        }

        index++;
    }

    /// <summary>
    /// Only the NotAvailable or Hidden points on the path become vertices, in path order.
    /// </summary>
    private void BuildGeoStrike(List<Evolution.GameModel.ModelGlobe.GeoPoint> geoPoints, List<Vector3> posList)
    {
        for (int i = 0; i < geoPoints.Count; i++)
        {
            var point = geoPoints[i];
            var state = point.GetState();
            if (state == Evolution.GameModel.ModelGlobe.GeoPoint.StateE.NotAvailable
                || state == Evolution.GameModel.ModelGlobe.GeoPoint.StateE.Hidden)
            {
                var p = GeoToVP(point.GeoCoord);
                TesselateLine(posList, p + Vector3.Normalize(p) * cLinesOffset);
            }
        }
    }

    /// <summary>
    /// Fills the next pooled renderer with the boss path and also records it in _geoBossLines.
    /// </summary>
    private void AddBossLine(List<Evolution.GameModel.ModelGlobe.GeoPoint> geoPoints, ref int index)
    {
        List<Vector3> posList = new List<Vector3>();
        BuildGeoStrike(geoPoints, posList);

        if (posList.Count < 2) return;

        LineRenderer lr = index >= 0 && index < _geoLines.Count ? _geoLines[index] : null;
        if (lr == null)
        {
            lr = Utils.MakeGameObj(GeoLine, GeoPointNode).GetComponent<LineRenderer>();
            _geoLines.Add(lr);
        }

        lr.material.mainTexture = GeoLineStrike;
        float gap = Vector3.Distance(posList[0], posList[posList.Count - 1]);
        // Texture tiling grows with the straight distance between the first and last vertices; a
        // gap of 0.05 gives a scale of 10.
        lr.material.mainTextureScale = new Vector2(200f * gap, 1f);

        lr.SetVertexCount(posList.Count);
        for (int i = 0; i < posList.Count; i++)
        {
            lr.SetPosition(i, posList[i]);
        }

        index++;

        _geoBossLines.Add(lr);
    }

    /// <summary>
    /// Redraws all lines. A root point starts one line through child 0. Every point also starts a
    /// line for each child from index 1 on, while its child 0 continues the line it already lies
    /// on. For example, root A with children B and C, where B has child D, gives A-B-D and A-C.
    /// </summary>
    private void UpdateGeoLine()
    {
        int index = 0;
        for (int i = 0; i < Model.GeoPoints.Count; i++)
        {
            var geoPoint = Model.GeoPoints[i];
            // Called after UpdateGeoPoints by Invalidate, since BuildGeoLine finds icons through
            // _baseGeoPoints.
            if (geoPoint.Children.Count == 0) continue;

            if (geoPoint.Parent == null)
            {
                AddGeoLine(geoPoint, 0, ref index);
            }

            for (int child = 1; child < geoPoint.Children.Count; child++)
            {
                AddGeoLine(geoPoint, child, ref index);
            }

        }

        _geoBossLines.Clear();
        if (Model.BossPathVisible)
        {
            var bossPath = Model.EvaluateBossPath();
            if (bossPath != null && bossPath.Count > 0)
            {
                var state = bossPath[0].GetState();
                // The boss line is drawn only once the first point of the path is itself revealed
                // and available.
                if (state != Evolution.GameModel.ModelGlobe.GeoPoint.StateE.Hidden && state != Evolution.GameModel.ModelGlobe.GeoPoint.StateE.NotAvailable)
                {
                    AddBossLine(bossPath, ref index);
                }
            }
        }

        // Renderers past the shared index, whether tree or boss lines, were not reused in this
        // pass and are destroyed.
        if (index < _geoLines.Count)
        {
            for (int i = index; i < _geoLines.Count; ++i)
            {
                Destroy(_geoLines[i].gameObject);
            }

            _geoLines.RemoveRange(index, _geoLines.Count - index);
        }
    }

    /// <summary>
    /// Slerp mode takes precedence over the timed mode. Slerp mode moves a deltaTime*_rotLerp
    /// fraction toward the target each frame and snaps once within cRotThreshold degrees. The timed
    /// mode eases from _sRot to _rot along RotateAnim over _rotDuration. Both modes raise
    /// OnRotFinished on arrival.
    /// </summary>
    void Update()
    {
        if (_rotLerp > 0f)
        {
            Quaternion currRot = _sphereTransform.localRotation;

            if (Mathf.Abs(Quaternion.Angle(currRot, _rot)) < cRotThreshold)
            {
                _sphereTransform.localRotation = _rot;

                _rotLerp = 0f;
                if (OnRotFinished != null) OnRotFinished();
            }
            else
            {
                _sphereTransform.localRotation = Quaternion.Slerp(currRot, _rot, Time.deltaTime * _rotLerp);
            }
        }
        else if (_rotTime >= 0f)
        {
            _rotTime += Time.deltaTime;
            float perc = Mathf.Clamp(_rotTime / _rotDuration, 0f, 1f);

            _sphereTransform.localRotation = Quaternion.Slerp(_sRot, _rot, RotateAnim.Evaluate(perc));

            if (perc >= 1f)
            {
                // Ending through StopRotation releases the input lock taken in SetRotation.
                StopRotation();
                if (OnRotFinished != null) OnRotFinished();
            }
        }
    }

    private Evolution.GameModel.ModelGlobe Model
    {
        get { return ModelGame.I.Globe; }
    }

    // Public Methods
    public void Invalidate()
    {
        // Points first: the line pass looks icons up in the freshly rebuilt list.
        UpdateGeoPoints();
        UpdateGeoLine();
    }

    /// <summary>
    /// Refreshes the state of one icon without rebuilding the globe; icons of other kinds are left
    /// unchanged.
    /// </summary>
    public void InvalidateGeoPointBase(GeoPointBase icon)
    {
        if (icon == null) return;

        if (icon.IsGeoPoint)
        {
            InvalidateGeoPoint(icon.GetGeoPoint());
        }
        else if (icon.IsGeoInstance)
        {
            InvalidateGeoInstance(icon.GetGeoInstance());
        }
    }

    /// <summary>
    /// Tests against the sphere collider; on a miss, enter holds the default hit's distance.
    /// </summary>
    public bool RayCastSphere(Ray ray, out float enter)
    {
        RaycastHit hit;
        var result = Sphere.Raycast(ray, out hit, float.MaxValue);
        enter = hit.distance;
        return result;
    }

    public bool RayCastSphere(Vector2 screenPos, out float enter)
    {
        return RayCastSphere(MyCamera.ScreenPointToRay((Vector3)screenPos), out enter);
    }

    public bool PickSphere(Vector2 screenPos)
    {
        Ray ray = MyCamera.ScreenPointToRay((Vector3)screenPos);
        float t0, t1;

        // Uses a virtual sphere 1.5 times the collider radius around the sphere's position, so
        // clicks slightly outside the globe still count. The entry and exit distances are
        // discarded.
        return Utils.RayCastSphere(ray, Sphere.transform.position, Sphere.radius * 1.5F, out t0, out t1);
    }

    public GeoPointBase PickGeoPoint(Ray ray, out RaycastHit hit)
    {
        return PickClosest(_baseGeoPoints, ray, out hit);
    }

    public GeoPointBase PickGeoPoint(Vector2 screenPos, out RaycastHit hit)
    {
        return PickGeoPoint(MyCamera.ScreenPointToRay((Vector3)screenPos), out hit);
    }

    /// <summary>
    /// Rotates the icon's local position and reports it as facing away when it is more than 90
    /// degrees from cFrontVector. For example, a point at (1,0,0) under the identity rotation is
    /// 180 degrees off and counts as a back point.
    /// </summary>
    public bool TestBackPoint(Quaternion rot, GeoPointBase geoPoint)
    {
        Vector3 d = rot * geoPoint.transform.localPosition;

        var angle = Vector3.Angle(d, cFrontVector);
        return angle > 90f;
    }

    /// <summary>
    /// Uses the target rotation, not the current one, so during an animation it answers for the
    /// final view.
    /// </summary>
    public bool TestBackPoint(GeoPointBase geoPoint)
    {
        return TestBackPoint(GetRotation(), geoPoint);
    }

    /// <summary>
    /// Target rotation; GetCurrentRotation gives the transform's actual rotation mid-animation.
    /// </summary>
    public Quaternion GetRotation()
    {
        return _rot;
    }

    public Quaternion GetCurrentRotation()
    {
        return Sphere.transform.localRotation;
    }

    /// <summary>
    /// Switches to slerp mode toward rot and cancels any timed rotation, which also releases its
    /// input lock. A lerp of zero or less snaps immediately.
    /// </summary>
    public void LerpRotation(Quaternion rot, float lerp)
    {
        _rotLerp = lerp;
        _rot = rot;

        StopRotation();
        if (_rotLerp <= 0f)
        {
            _sphereTransform.localRotation = rot;
        }
    }

    /// <summary>
    /// Cancels slerp mode. An instant call snaps the sphere. Otherwise UI input stays locked until
    /// Update finishes the timed rotation or StopRotation ends it.
    /// </summary>
    public void SetRotation(Quaternion rot, bool instant, float duration = cRotateTime)
    {
        _rotLerp = 0f;
        _rot = rot;
        _sRot = _sphereTransform.localRotation;
        _rotDuration = duration;

        if (instant)
        {
            _sphereTransform.localRotation = rot;
        }
        else
        {
            UICamera.LockInput();
            _rotTime = 0f;
        }
    }

    /// <summary>
    /// Unlocks input only when a timed rotation was running, keeping LockInput and UnlockInput
    /// paired.
    /// </summary>
    public void StopRotation()
    {
        if (_rotTime >= 0f)
        {
            _rotTime = -1f;
            UICamera.UnlockInput();
        }
    }

    public void RotateTo(GeoPointBase geoPoint, bool instant, float duration = cRotateTime)
    {
        SetRotation(VPToFrontRotation(geoPoint.transform.localPosition), instant, duration);
    }

    public bool IsRotating
    {
        get { return _rotTime >= 0f; }
    }

    public Vector2 TileToGeo(System.Tuple<int, int> coord)
    {
        return Assets.Plugins.TiledLocation.MaskSpaceModel.Globe.TileToGeo(coord);
    }

    public System.Tuple<int, int> GeoToTile(Vector2 geo)
    {
        return Assets.Plugins.TiledLocation.MaskSpaceModel.Globe.GeoToTile(geo);
    }

    public Vector3 GeoToVP(Vector2 geo)
    {
        return Quaternion.Euler(SphereAngOffset) * Assets.Plugins.TiledLocation.MaskSpaceModel.Globe.GeoToVP(geo, Sphere.radius);
    }

    public Vector2 VPToGeo(Vector3 pos)
    {
        return Assets.Plugins.TiledLocation.MaskSpaceModel.Globe.VPToGeo(Quaternion.Inverse(Quaternion.Euler(SphereAngOffset)) * pos, Sphere.radius);
    }

    public Vector3 TileToVP(System.Tuple<int, int> coord)
    {
        return GeoToVP(TileToGeo(coord));
    }

    public System.Tuple<int, int> VPToTile(Vector3 pos)
    {
        return GeoToTile(VPToGeo(pos));
    }

    /// <summary>
    /// LookRotation maps +Z to the point's direction, so its inverse brings the point onto +Z.
    /// FromToRotation then turns +Z onto FrontViewVector, so the point ends up facing the front
    /// view.
    /// </summary>
    public Quaternion VPToFrontRotation(Vector3 pos)
    {
        Quaternion lookRot = Quaternion.LookRotation(Vector3.Normalize(pos));

        return Quaternion.FromToRotation(new Vector3(0f, 0f, 1f), FrontViewVector) * Quaternion.Inverse(lookRot);
    }

    /// <summary>
    /// Inverse of VPToFrontRotation: the point on the sphere surface that the given rotation places
    /// at the front view.
    /// </summary>
    public Vector3 FrontRotationToVP(Quaternion rotation)
    {
        return Quaternion.Inverse(rotation) * (FrontViewVector * Sphere.radius);
    }

    public Vector3 FrontRotationToVP()
    {
        return FrontRotationToVP(GetRotation());
    }

    public Vector3 FrontViewVector
    {
        get;
        set;
    }

    /// <summary>
    /// Finds the icon with the smallest geo distance to the point under the front view of the
    /// target rotation. It can skip icons on the far side, and returns null when no icon remains.
    /// </summary>
    public GeoPointBase GetNearestGeoPoint(bool discardBackPoints = false)
    {
        Vector3 frontVP = FrontRotationToVP();
        Vector2 geo = VPToGeo(frontVP);

        GeoPointBase res = null;
        float dist = 0f;

        foreach (var comp in _baseGeoPoints)
        {
            if (discardBackPoints && TestBackPoint(comp)) continue;

            var currDist = Assets.Plugins.TiledLocation.MaskSpaceModel.Globe.ComputeGeoDist(comp.GeoCoord, geo, Sphere.radius);
            if (res == null || dist > currDist)
            {
                res = comp;
                dist = currDist;
            }
        }

        return res;
    }

    /// <summary>
    /// Searches the list of shown icons, so points that were skipped when the globe was rebuilt
    /// return null.
    /// </summary>
    public GeoPointController GetGeoPoint(Evolution.GameModel.ModelGlobe.GeoPoint point)
    {
        var icon = _baseGeoPoints.Find(item => 
            item.IsGeoPoint
            && item.GetGeoPoint().GeoPoint == point);

        return icon != null ? icon.GetGeoPoint() : null;
    }

    internal GeoPointController GetGeoPoint(Evolution.GameModel.ModelLocation location)
    {
        if (location == null) return null;

        // The GeoPoint null check skips the evolution-2 marker, which is initialised without one.
        var icon = _baseGeoPoints.Find(item =>
            item.IsGeoPoint
            && item.GetGeoPoint().GeoPoint != null
            && item.GetGeoPoint().GeoPoint.Location == location);

        return icon != null ? icon.GetGeoPoint() : null;
    }

    public GeoInstancePoint GetGeoPoint(Evolution.GameModel.Instances.Instance instance)
    {
        var icon = _instancePoints.Find(item =>
            item.Entry.Instance == instance);

        return icon;
    }

    public PVPOpponentPoint GetPVPPoint(Evolution.Client.OpponentPVP opponent)
    {
        if (opponent == null) return null;

        var icon = _opponentPoints.Find(item =>
            item.Entry.Id == opponent.Id);

        return icon;
    }

    /// <summary>
    /// Re-selecting the current icon just rotates to it again. Otherwise the old icon is deselected
    /// and the new one is selected and brought to the front. Passing null clears the selection
    /// without rotating.
    /// </summary>
    public void SelectGeoPoint(GeoPointBase geoPoint, bool instant = false, float rotDuration = cRotateTime)
    {
        if (SelectedGeoPoint == geoPoint)
        {
            if (SelectedGeoPoint) RotateTo(SelectedGeoPoint, instant, rotDuration);
            return;
        }

        if (SelectedGeoPoint)
        {
            SelectedGeoPoint.Selected = false;
        }

        SelectedGeoPoint = geoPoint;

        if (SelectedGeoPoint)
        {
            SelectedGeoPoint.Selected = true;
            RotateTo(SelectedGeoPoint, instant, rotDuration);
        }
    }

    public GeoPointBase SelectedGeoPoint
    {
        get { return _selectedGeoPoint; }
        private set { _selectedGeoPoint = value; }
    }

    public Evolution.Client.GameClient Client
    {
        get { return ModelGame.I.Client; }
    }
}
