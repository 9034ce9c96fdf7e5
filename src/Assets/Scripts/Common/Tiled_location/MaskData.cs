using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Plugins.TiledLocation
{
	/// <summary>
	/// A named zone of a tiled location or map: a square grid of SizeInTiles x SizeInTiles tiles, a bit a tile
	/// (row by row, as the location editor writes them), set where the tile belongs to the zone.
	/// </summary>
	public class MaskData
	{
		readonly BitArray _bits;

		/// <summary>The tiles of the zone, row by row.</summary>
		public readonly List<Tuple<int, int>> targets;

		public MaskData(string name, int sizeInTiles, BitArray bits)
		{
			Name = name;
			SizeInTiles = sizeInTiles;
			_bits = bits;
			targets = new List<Tuple<int, int>>();
			for (int y = 0; y < sizeInTiles; y++)
			{
				for (int x = 0; x < sizeInTiles; x++)
				{
					if (GetTile(x, y))
					{
						targets.Add(new Tuple<int, int>(x, y));
					}
				}
			}
		}

		public string Name { get; private set; }
		public int SizeInTiles { get; private set; }

		public bool GetTile(int x, int y)
		{
			if (x < 0 || y < 0 || x >= SizeInTiles || y >= SizeInTiles)
			{
				return false;
			}
			int index = y*SizeInTiles + x;
			return index < _bits.Length && _bits[index];
		}

		public bool GetTile(Tuple<int, int> coord)
		{
			return coord != null && GetTile(coord.Item1, coord.Item2);
		}

		/// <summary>The zone has no tile.</summary>
		public bool Empty()
		{
			return targets.Count == 0;
		}

		public bool ContainsCoord(Tuple<int, int> coord)
		{
			return GetTile(coord);
		}

		/// <summary>The tile of the zone nearest to its middle.</summary>
		public Tuple<int, int> GetCenter()
		{
			return GetCenter(targets);
		}

		public Tuple<int, int> GetRandomTile()
		{
			return GetRandomTile(targets);
		}

		/// <summary>The tile of the list nearest to the mean of its tiles; null for an empty list.</summary>
		public static Tuple<int, int> GetCenter(List<Tuple<int, int>> tiles)
		{
			if (tiles == null || tiles.Count == 0)
			{
				return null;
			}
			float sx = 0f;
			float sy = 0f;
			foreach (var t in tiles)
			{
				sx += t.Item1;
				sy += t.Item2;
			}
			sx /= tiles.Count;
			sy /= tiles.Count;
			Tuple<int, int> best = tiles[0];
			float bestDist = float.MaxValue;
			foreach (var t in tiles)
			{
				float dx = t.Item1 - sx;
				float dy = t.Item2 - sy;
				float d = dx*dx + dy*dy;
				if (d < bestDist)
				{
					bestDist = d;
					best = t;
				}
			}
			return best;
		}

		public static Tuple<int, int> GetRandomTile(List<Tuple<int, int>> tiles)
		{
			if (tiles == null || tiles.Count == 0)
			{
				return null;
			}
			return tiles[UnityEngine.Random.Range(0, tiles.Count)];
		}

		/// <summary>
		/// A square zone of (2*radius+1)^2 tiles around coord on a grid of sizeInTiles, its tiles counted row by row;
		/// the first startOffset and the last endOffset of them are left out (so two squads can share the square).
		/// </summary>
		public static MaskData Make(string name, int sizeInTiles, Tuple<int, int> coord, int radius, int startOffset, int endOffset)
		{
			var bits = new BitArray(sizeInTiles*sizeInTiles);
			int side = radius*2 + 1;
			int count = side*side;
			int index = 0;
			for (int dy = -radius; dy <= radius; dy++)
			{
				for (int dx = -radius; dx <= radius; dx++, index++)
				{
					if (index < startOffset || index >= count - endOffset)
					{
						continue;
					}
					int x = coord.Item1 + dx;
					int y = coord.Item2 + dy;
					if (x < 0 || y < 0 || x >= sizeInTiles || y >= sizeInTiles)
					{
						continue;
					}
					bits[y*sizeInTiles + x] = true;
				}
			}
			return new MaskData(name, sizeInTiles, bits);
		}

		public override string ToString()
		{
			return string.Format("MaskData[{0}, {1} tiles of {2}x{2}]", Name, targets.Count, SizeInTiles);
		}
	}
}
