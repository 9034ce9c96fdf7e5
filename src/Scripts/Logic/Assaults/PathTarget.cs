/*
 * Builds, for one spawn area and one target area, a set of parallel tracks for attacking units,
 * and hands those tracks out to units. Compute finds a path between the two area centers and picks
 * one start tile per track, spread across the spawn area. It then shifts evenly spaced path nodes
 * by each start's offset from the center and snaps them to mask tiles through SamplePoint.
 * SamplePoint prefers tiles for which the owning Path has no tile yet, and claims them with
 * TileAddRef. GetTrack reads unit progress across every target of the same Path, so Compute must
 * run before tracks are requested.
 */
using System;

using UnityEngine;

using Yarx;
using Yarx.Collections;
using Assets.Plugins.TiledLocation;

using System.Collections.Generic;

namespace Evolution.GameModel.Assaults
{
	public class PathTarget
    {
        /// <summary>
        /// Divisor that turns path length into waypoint count, with a floor of two waypoints.
        /// </summary>
        public const int cNodeSplitRatio = 10;
        public const int cNodeRadiusFinder = 3;

        public readonly Path Owner;

		private MaskData _mask;
        /// <summary>
        /// Refilled in place by each Compute and exposed through LowestPath, so callers holding the
        /// list see the latest path.
        /// </summary>
        private readonly List<Tuple<int, int>> _lowestPath = new List<Tuple<int, int>>(64);
        private List<Tuple<int, int>> _spawnMask;
        private MaskData _targetMask;
        private Pathfinder _pf;
        private Tuple<int, int> _spawn;
        private Tuple<int, int> _target;

        /// <summary>
        /// Starts true and is set again by OnUnitsChanged whenever a Track gains or loses a unit.
        /// </summary>
        private bool _unitListChanged = true;

        // constructor

        internal PathTarget(Path owner, MaskData mask, List<Tuple<int, int>> spawnMask, MaskData target)
        {
            Owner = owner;

			_mask = mask;
            _spawnMask = spawnMask;
            _targetMask = target;
			// The pathfinder searches only _mask, while the last waypoint of each track is sampled
			// from the target mask instead.
			_pf = new Pathfinder(_mask, false);

            Tracks = new List<Track>();
        }

        // methods

        private Tuple<int, int> SamplePoint(MaskData mask, Tuple<int, int> coord, bool checkTile)
        {
            // When checkTile is set, a coordinate counts only if Owner has no tile there, and
            // taking it adds a reference on Owner; otherwise any coordinate inside the mask is
            // accepted.
            if (mask.ContainsCoord(coord))
            {
                if (checkTile)
                {
                    Path.Tile tile = Owner.GetTile(coord);
                    if (tile == null)
                    {
                        Owner.TileAddRef(coord);
                        return coord;
                    }
                }
                else
                {
                    return coord;
                }
            }
            return null;
        }

        private Tuple<int, int> SamplePoint(MaskData mask, Tuple<int, int> center, int radius, bool checkTile)
        {
            // Scans square rings of growing Chebyshev distance i: top and bottom rows first, then
            // left and right columns without their corners, and returns the first hit. With radius
            // 0 nothing is scanned and the result is null.
            for (int i = 0; i < radius; ++i)
            {
                for (int j = -i; j <= i; ++j)
                {
                    Tuple<int, int> point = SamplePoint(mask, new Tuple<int, int>(center.Item1 + j, center.Item2 + i), checkTile);
                    if (point != null)
                    {
                        return point;
                    }
                    point = SamplePoint(mask, new Tuple<int, int>(center.Item1 + j, center.Item2 - i), checkTile);
                    if (point != null)
                    {
                        return point;
                    }
                }
                for (int j = -i + 1; j <= i - 1; ++j)
                {
                    Tuple<int, int> point = SamplePoint(mask, new Tuple<int, int>(center.Item1 + i, center.Item2 + j), checkTile);
                    if (point != null)
                    {
                        return point;
                    }
                    point = SamplePoint(mask, new Tuple<int, int>(center.Item1 - i, center.Item2 + j), checkTile);
                    if (point != null)
                    {
                        return point;
                    }
                }
            }
            return null;
        }

        private void SortTracks()
        {
            if (_unitListChanged)
            {
                _unitListChanged = false;
                Tracks.Sort((item1, item2) => { return item1.Units.Count.CompareTo(item2.Units.Count); });
            }
        }        
        
        //--------------------
        public void Compute()
        {
            // Old tracks are dropped up front, so an unreachable target leaves Tracks empty after
            // the early return.
            Tracks.Clear();

            _spawn = MaskData.GetCenter(_spawnMask);
            _target = _targetMask.GetCenter();
            _pf.GetPath(_lowestPath, _spawn, _target);
            if (_lowestPath.Count == 0)
            {
                return;
            }

            // The center is taken out of the candidates because track 0 already starts there.
            List<Tuple<int, int>> spawnList = new List<Tuple<int, int>>(_spawnMask);
            spawnList.Remove(_spawn);

            List<Tuple<int, int>>[] spawnPoints = new List<Tuple<int, int>>[MaxNumTracks];
            for (int i = 0; i < MaxNumTracks; ++i)
            {
                spawnPoints[i] = new List<Tuple<int, int>>();

                // base spawn
                if (i == 0)
                {
                    spawnPoints[i].Add(_spawn);
                }

                // размазываем
                else if (spawnList.Count > 0)
                {
                    // ищем спавн позицию максимально удаленную от самой близкой спавн точки
                    float longestDistance = 0;
                    int longestIndex = 0;
                    for (int j = 0; j < spawnList.Count; j++)
                    {
                        // ищем расстояние до самой ближней
                        float closestDistance = 0;
                        for (int k = 0; k < i; ++k)
                        {
                            Vector2 pos = new Vector2(spawnList[j].Item1, spawnList[j].Item2);
                            Vector2 pos2 = new Vector2(spawnPoints[k][0].Item1, spawnPoints[k][0].Item2);
                            float distance = Vector2.Distance(pos, pos2);
                            if (k == 0 || closestDistance > distance)
                            {
                                closestDistance = distance;
                            }
                                
                        }

                        // ищем самую дальнюю
                        if(closestDistance > longestDistance)
                        {
                            longestDistance = closestDistance;
                            longestIndex = j;
                        }
                    }

                    Tuple<int, int> spawn = spawnList[longestIndex];
                    spawnPoints[i].Add(spawn);
                    spawnList.RemoveAt(longestIndex);
                }

                // random spawn
                else
                {
                    // Once spawn tiles run out, the remaining tracks start on random spawn tiles,
                    // so two tracks can share a start.
                    spawnPoints[i].Add(MaskData.GetRandomTile(_spawnMask));
                }
                
                Owner.TileAddRef(spawnPoints[i][0]);
                
            }
            
            // Example: a 35-node path gives max(3, 2) = 3 waypoints at indices 34*1/3 = 11, 22 and
            // 34. A 5-node path gives 2 waypoints at indices 2 and 4. The last index is always the
            // path end.
            int maxCount = Mathf.Max(_lowestPath.Count / cNodeSplitRatio, 2);
            for (int i = 1; i <= maxCount; ++i)
            {
                int index = (_lowestPath.Count - 1) * i / maxCount;
                Tuple<int, int> point = _lowestPath[index];

                for (int j = 0; j < MaxNumTracks; ++j)
                {
                    Tuple<int, int> spawnPoint = spawnPoints[j][0];
                    Tuple<int, int> delta = new Tuple<int, int>(spawnPoint.Item1 - _spawn.Item1, spawnPoint.Item2 - _spawn.Item2);
                    Vector2 length = new Vector2(delta.Item1, delta.Item2);

                    // The search radius grows with the start's distance from the center. For track
                    // 0 the offset is zero, so the radius is 0, both samples return null, and the
                    // raw path node is used unchanged.
                    int num = Mathf.RoundToInt(length.magnitude * 1.5f);
                    Tuple<int, int> pos = new Tuple<int, int>(point.Item1 + delta.Item1, point.Item2 + delta.Item2);
                    MaskData mask = _mask;
                    // The final waypoint is snapped into the target area rather than the walkable
                    // mask.
                    if (i == maxCount)
                    {
                        mask = _targetMask;
                    }

                    // Unclaimed tiles are tried first, then any tile in the mask. If both fail,
                    // the shifted point is kept even though it lies outside the mask.
                    Tuple<int, int> item = SamplePoint(mask, pos, num, true);
                    if (item == null)
                    {
                        item = SamplePoint(mask, pos, num, false);
                    }

                    if (item == null)
                    {
                        item = pos;
                    }

                    spawnPoints[j].Add(item);
                }
            }
            
            for (int k = 0; k < MaxNumTracks; ++k)
            {
                Tracks.Add(new Track(this, spawnPoints[k]));
            }
		}

        /// <summary>
        /// Picks the track whose least-advanced unit is farthest along. For each track it checks
        /// the units on that track and on every sibling target's track with the same start tile.
        /// Progress is CoordIndex * Distance + Pos. Example: A has units at 4 and 9, giving 4; B
        /// has one at 7; C has none, giving float.MaxValue. C is chosen, and without C, B wins.
        /// Among equal values the earlier track is kept.
        /// </summary>
        public Track GetTrack()
        {
            Track result = null;
            float num = 0f;

            // перебираем все треки этой точки спавна
            foreach (Track track in Tracks)
            {
                // ищем трек, щадя которого юнитов, все юниты в целом находятся дальше всего от места спавна

                // доходим по минимальной дистанции до спавна в треке этого пути
                float num2 = float.MaxValue;
                bool corrected = false;

                // для каждой цели данного пути
                foreach(PathTarget me in Owner.Targets)
                {
                    Track toTarget = null;

                    if (me == this)
                    {
                        toTarget = track;
                    }
                    else
                    {
                        foreach (Track toTrack in me.Tracks)
                        {
                            // Tracks of different targets are matched only by their first point,
                            // which is the start tile chosen in Compute.
                            if (toTrack.Points[0].Equals(track.Points[0]))
                            {
                                toTarget = toTrack;
                                break;
                            }
                        }
                    }

                    if (toTarget != null)
                    {
                        // перебираем всех юнитов в текущем треке
                        for (int i = 0; i < toTarget.Units.Count; i++)
                        {
                            Assaulter unit = toTarget.Units[i];
                            float dist = unit.CoordIndex * unit.Distance + unit.Pos;
                            if (num2 > dist || !corrected)
                            {
                                num2 = dist;
                                corrected = true;
                            }
                        }
                    }
                }

                // если этот трек хуже не нашли или даже не сравнивали, то ставим заглушку
                if (num2 > num || result == null)
                {
                    num = num2;
                    result = track;
                }
            }

            if(result == null && Tracks.Count > 0)
            {
                return Tracks[UnityEngine.Random.Range(0, Tracks.Count)];
            }

            return result;
		}

		/// <summary>
		/// Matches the start tile by components and returns the first such track, or null if none
		/// starts there.
		/// </summary>
		public Track GetTrack(Tuple<int, int> start)
		{
			foreach (var i in Tracks)
			{
				if (i.Points.Count > 0 && i.Points[0].Item1 == start.Item1 && i.Points[0].Item2 == start.Item2)
				{
					return i;
				}
			}

			return null;
		}

        /// <summary>
        /// Called by Track.RegUnit and UnregUnit; it only raises the flag and does not reorder
        /// Tracks.
        /// </summary>
        public void OnUnitsChanged()
        {
            _unitListChanged = true;
        }


        public List<Track> Tracks { get; private set; }
        /// <summary>
        /// One track is built per unit the owning Path allows.
        /// </summary>
        public int MaxNumTracks { get { return Owner.MaxUnits; } }
        public List<Tuple<int, int>> LowestPath {  get { return _lowestPath; } }
        internal ModelBuilding TargetBuilding { get; set; }
        /// <summary>
        /// Null until Compute has run; afterwards it is the spawn-mask center used as the path
        /// origin.
        /// </summary>
        public Tuple<int, int> Spawn { get { return _spawn; } }
        public Tuple<int, int> Target { get { return _target; } }
    }

    /// <summary>
    /// Ordered route for units: Points[0] is the start tile, followed by the waypoints Compute
    /// sampled, ending in the target area.
    /// </summary>
    public class Track
    {
        public readonly PathTarget Owner;

        public Track(PathTarget owner, List<Tuple<int, int>> points)
        {
            Owner = owner;
            Points = points;
            Units = new List<Assaulter>();
        }

        public void RegUnit(Assaulter unit)
        {
            // Adding the same unit twice stores it twice, and UnregUnit removes one occurrence per
            // call.
            Units.Add(unit);
            Owner.OnUnitsChanged();
        }

        public void UnregUnit(Assaulter unit)
        {
            Units.Remove(unit);
            Owner.OnUnitsChanged();
        }

        public List<Assaulter> Units { get; private set; }
        public readonly List<Tuple<int, int>> Points;
    }
}
