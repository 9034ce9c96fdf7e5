using System;
using UnityEngine;

namespace Assets.Plugins.TiledLocation
{
	/// <summary>
	/// The geometry of a tile mask space: tiles -> mask units (a tile is 1x1, its centre at +0.5) -> viewport.
	/// Location: the square location picture of ViewportSize units, x to the right from 0, y down from 0 (NGUI's y is up,
	/// so y is negative), a height z (viewport units) lifts a point by z. Globe: the square mask spread over the sphere
	/// (longitude -180..180 along x, latitude 90..-90 along y).
	/// </summary>
	public class MaskSpaceModel
	{
		/// <summary>The location maps: 2048 units, 128 tiles a side (the 16px tiles of the location editor).</summary>
		public static readonly MaskSpaceModel Location = new MaskSpaceModel(2048f, 128);

		/// <summary>The globe map: 180 tiles a side (2 degrees of longitude, 1 of latitude a tile).</summary>
		public static readonly MaskSpaceModel Globe = new MaskSpaceModel(1f, 180);

		public MaskSpaceModel(float viewportSize, int sizeInTiles)
		{
			ViewportSize = viewportSize;
			SizeInTiles = sizeInTiles;
		}

		public float ViewportSize { get; private set; }
		public int SizeInTiles { get; private set; }

		/// <summary>Viewport units a tile.</summary>
		public float TileSize { get { return ViewportSize/SizeInTiles; } }

		/// <summary>2x1 isometric tiles: a step along iso x goes right and down, along iso y right and up; z is height.</summary>
		public static Vector2 ConvertIsoToDecart(Vector3 iso)
		{
			return new Vector2((iso.x + iso.y)*0.5f, (iso.y - iso.x)*0.25f + iso.z);
		}

		public Vector3 TileCenterToMask(Tuple<int, int> tile)
		{
			return new Vector3(tile.Item1 + 0.5f, tile.Item2 + 0.5f, 0f);
		}

		public Tuple<int, int> MaskToTile(Vector3 mask)
		{
			int x = Mathf.Clamp(Mathf.FloorToInt(mask.x), 0, SizeInTiles - 1);
			int y = Mathf.Clamp(Mathf.FloorToInt(mask.y), 0, SizeInTiles - 1);
			return new Tuple<int, int>(x, y);
		}

		public Vector3 MaskToViewport(Vector3 mask)
		{
			float k = TileSize;
			return new Vector3(mask.x*k, -mask.y*k + mask.z, mask.z);
		}

		public Vector3 ViewportToMask(Vector3 viewport)
		{
			float k = TileSize;
			return new Vector3(viewport.x/k, -viewport.y/k, 0f);
		}

		public Vector2 TileToViewport(Tuple<int, int> tile)
		{
			return MaskToViewport(TileCenterToMask(tile));
		}

		public Tuple<int, int> ViewportToTile(Vector3 viewport)
		{
			return MaskToTile(ViewportToMask(viewport));
		}

		/// <summary>Longitude (x) and latitude (y) in degrees of the tile's centre.</summary>
		public Vector2 TileToGeo(Tuple<int, int> tile)
		{
			Vector3 m = TileCenterToMask(tile);
			return new Vector2(m.x/SizeInTiles*360f - 180f, 90f - m.y/SizeInTiles*180f);
		}

		public Tuple<int, int> GeoToTile(Vector2 geo)
		{
			float lon = Mathf.Repeat(geo.x + 180f, 360f);
			float lat = Mathf.Clamp(geo.y, -90f, 90f);
			return MaskToTile(new Vector3(lon/360f*SizeInTiles, (90f - lat)/180f*SizeInTiles, 0f));
		}

		/// <summary>The point of the sphere of the radius at geo (y up, longitude 0 towards -z, growing to +x).</summary>
		public Vector3 GeoToVP(Vector2 geo, float radius)
		{
			float lon = geo.x*Mathf.Deg2Rad;
			float lat = geo.y*Mathf.Deg2Rad;
			float c = Mathf.Cos(lat);
			return new Vector3(c*Mathf.Sin(lon), Mathf.Sin(lat), -c*Mathf.Cos(lon))*radius;
		}

		public Vector2 VPToGeo(Vector3 pos, float radius)
		{
			Vector3 n = pos.normalized;
			float lat = Mathf.Asin(Mathf.Clamp(n.y, -1f, 1f))*Mathf.Rad2Deg;
			float lon = Mathf.Atan2(n.x, -n.z)*Mathf.Rad2Deg;
			return new Vector2(lon, lat);
		}

		/// <summary>The great-circle distance between two geo points on the sphere of the radius.</summary>
		public float ComputeGeoDist(Vector2 geo1, Vector2 geo2, float radius)
		{
			float lat1 = geo1.y*Mathf.Deg2Rad;
			float lat2 = geo2.y*Mathf.Deg2Rad;
			float dLat = lat2 - lat1;
			float dLon = (geo2.x - geo1.x)*Mathf.Deg2Rad;
			float a = Mathf.Sin(dLat/2f)*Mathf.Sin(dLat/2f) + Mathf.Cos(lat1)*Mathf.Cos(lat2)*Mathf.Sin(dLon/2f)*Mathf.Sin(dLon/2f);
			return 2f*Mathf.Atan2(Mathf.Sqrt(a), Mathf.Sqrt(Mathf.Max(0f, 1f - a)))*radius;
		}
	}
}
