/*
 * Defines a spawn path. Its entry tiles come from a named zone mask, and every building whose
 * assault mask contains some of them gets one PathTarget that supplies tracks. Compute rebuilds
 * these targets. LocationAssault calls HasTarget to skip paths with no working building and
 * GetTarget to obtain a track, and GetTarget prefers the nearest working building by index when
 * the random pick is broken. OnCompleteTarget damages the building at the end of a unit's track,
 * and Tiles holds reference-counted coordinates for the path.
 */
using System;
using Evolution;

using UnityEngine;

using Yarx;
using Yarx.Collections;
using Assets.Plugins.TiledLocation;

using System.Collections.Generic;


namespace Evolution.GameModel.Assaults
{
    public class Path
    {
        public readonly LocationAssault Owner;

        private ServerData.AssaultPath _data;

        /// <summary>
        /// A tile coordinate with the number of TileAddRef calls made for it since the last
        /// ResetTiles.
        /// </summary>
        public class Tile
        {
            public Tuple<int, int> Coord;
            public int refCount;  
            
            public Tile(Tuple<int, int> coord)
            {
                Coord = coord;
                refCount = 0;
            }
         }

        // constructor

        public Path(LocationAssault owner, ServerData.AssaultPath data)
        {
            Owner = owner;
            _data = data;

            SpawnMaskName = _data.SpawnMask;
            // If no mask is found, Compute leaves the path with no targets, so HasTarget is false
            // and spawning skips the path.
            SpawnMask = Owner.Location.GetZoneMaskByName(SpawnMaskName, -1);

            Targets = new List<PathTarget>();
            Tiles = new List<Tile>();
            Compute();
        }

		public Tile GetTile(Tuple<int, int> coord)
		{
            // Linear search that compares coordinates by value rather than by tuple instance;
            // returns null when the coordinate is absent.
            foreach (var i in Tiles)
            {
                if (i.Coord.Item1 == coord.Item1 && i.Coord.Item2 == coord.Item2)
                {
                    return i;
                }
            }
            return null;
		}

        /// <summary>
        /// Creates the tile on first use, so repeated coordinates share one entry whose count keeps
        /// growing.
        /// </summary>
        public Tile TileAddRef(Tuple<int, int> coord)
        {
            Tile tile = GetTile(coord);
            if (tile == null)
            {
                tile = new Tile(coord);
                Tiles.Add(tile);
            }
            ++tile.refCount;
            return tile;
        }

        public void ResetTiles()
        {
            Tiles.Clear();
        }


        public Track GetTarget()
        {
            if (Targets.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, Targets.Count);

                var target = Targets[index].TargetBuilding;
                if (target != null)
                {
                    if (target.IsBroken || !target.IsNormal)
                    {
                        // Searches outward from the broken pick, checking the lower neighbour
                        // before the higher one at each distance. With 5 targets and index 1, k
                        // runs from 0 to 2 and checks 0, 2, 3, then 4; if none of them works, the
                        // original index is kept.
                        for (int k = 0; k < Mathf.Max(index, Targets.Count - index - 1); ++k)
                        {
                            int idx;

                            idx = index - k - 1;
                            target = idx < 0 ? null : Targets[idx].TargetBuilding;
                            if (target != null && !target.IsBroken && target.IsNormal)
                            {
                                index = idx;
                                break;
                            }

                            idx = index + k + 1;
                            target = idx >= Targets.Count ? null : Targets[idx].TargetBuilding;
                            if (target != null && !target.IsBroken && target.IsNormal)
                            {
                                index = idx;
                                break;
                            }
                        }
                    }
                }

                // If the first GetTrack yields null, it is asked once more, and that result,
                // possibly null, is returned.
                Track track = Targets[index].GetTrack();
                if (track != null)
                {
                    return track;
                }

                return Targets[index].GetTrack();
            }

            return null;
        }

        public bool HasTarget()
        {
			// A target counts only when its building exists, is normal and is not broken.
			foreach (PathTarget target in Targets)
			{
				if (target.TargetBuilding == null) continue;
                if (target.TargetBuilding.IsNormal == false) continue;
				if (target.TargetBuilding.IsBroken) continue;
				return true;
			}

			return false;
        }

        // properties

        public string SpawnMaskName { get; private set; }
        public MaskData SpawnMask { get; private set; }
        public List<Tile> Tiles { get; private set; }
        public List<PathTarget> Targets { get; private set; }

        //--------------------
        public void Compute()
        {
            // Clears tiles and targets first, so a recompute never keeps entries from an earlier
            // layout.
            ResetTiles();
            Targets.Clear();
            if (SpawnMask == null)
            {
                return;
            }

            for (int i = 0; i < Owner.Location.Builder.Buildings.Count; ++i)
            {
                ModelBuilding building = Owner.Location.Builder.Buildings[i];
                if (building.AssaultMask == null)
                {
                    continue;
                }

                List<Tuple<int, int>> list = new List<Tuple<int, int>>();
                // Only spawn-mask targets lying inside this building's assault mask become entry
                // points for it; buildings with none are skipped.
                foreach (var target in SpawnMask.targets)
                {
                    if (building.AssaultMask.ContainsCoord(target))
                    {
                        list.Add(target);
                    }
                }

                if (list.Count == 0)
                {
                    continue;
                }

                MaskData borderMask = building.BorderMask;
                if (borderMask == null)
                {
                    // Without a border mask, one is built from the spawn mask's size and the
                    // building's zone coordinate.
                    borderMask = MaskData.Make(string.Empty, SpawnMask.SizeInTiles, building.ZoneCoord, 1, 0, 0);
                }

                PathTarget target2 = new PathTarget(this, building.AssaultMask, list, borderMask);
                target2.TargetBuilding = building;
                target2.Compute();
                // Targets that produced no track are dropped, so GetTarget always picks from
                // targets that have tracks.
                if (target2.Tracks.Count > 0)
                {
                    Targets.Add(target2);
                }
            }
        }

        public bool OnCompleteTarget(Assaulter unit)
        {
            // Damages the target building when one is set and returns true in every case. When an
            // assaulter's Update passes this result back, LocationAssault.Update kills that unit.
            if (unit.Track != null && unit.Track.Owner.TargetBuilding != null)
            {
                unit.Track.Owner.TargetBuilding.Damage();
            }
            return true;
        }

        /// <summary>
        /// Upper bound on how many units one immediate SpawnUnits call places on this path.
        /// </summary>
        public int MaxUnits { get { return _data.MaxUnits; } }
    }
}
