using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Assets.Plugins.TiledLocation;
using Xunit;

public class TiledLocationTests
{
	// A location file as the editor writes it (big-endian): map width in pixels, 20 skipped bytes, then masks:
	// offset x, offset y, tile size, level, name length, name, one bit a tile (row by row).
	static byte[] LocationFile(string name, int size, Func<int, int, bool> tile)
	{
		var s = new MemoryStream();
		// Writes a 32-bit value big-endian, high byte first.
		Action<uint> u32 = v => { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); };
		const int tileSize = 16;
		// Width in pixels: 8 tiles × 16 = 128.
		u32((uint)(size*tileSize));
		// Five zero words fill the 20 skipped bytes.
		for (int i = 0; i < 5; i++) u32(0);
		// Offset x, offset y, tile size and level of the one mask.
		u32(0); u32(0); u32(tileSize); u32(1);
		var nameBytes = Encoding.UTF8.GetBytes(name);
		u32((uint)nameBytes.Length);
		s.Write(nameBytes, 0, nameBytes.Length);
		// One bit per tile, rounded up to whole bytes: 8×8 gives 8 bytes, 6×6 gives 36 bits and so
		// 5 bytes.
		var bytes = new byte[(size*size + 7)/8];
		for (int y = 0; y < size; y++)
			for (int x = 0; x < size; x++)
				if (tile(x, y)) bytes[(y*size + x)/8] |= (byte)(1 << ((y*size + x)%8));
		s.Write(bytes, 0, bytes.Length);
		return s.ToArray();
	}

	[Fact]
	public void PathfinderWalksAroundTheWallOfAParsedMask()
	{
		// 8x8 walkable, a wall at x=4 from y=0 to y=6: the way from (1,1) to (6,1) goes round below it.
		var parser = new TileDataParser(LocationFile("walk", 8, (x, y) => !(x == 4 && y <= 6)));
		var mask = Assert.Single(parser.MaskDatas);
		Assert.Equal("walk", mask.Name);
		Assert.Equal(8, mask.SizeInTiles);

		var path = new List<Tuple<int, int>>();
		new Pathfinder(mask, true).GetPath(path, Tuple.Create(1, 1), Tuple.Create(6, 1));

		Assert.Equal(Tuple.Create(1, 1), path[0]);
		Assert.Equal(Tuple.Create(6, 1), path[path.Count - 1]);
		// (4,7) is the only open tile in column 4.
		Assert.Contains(Tuple.Create(4, 7), path);
		for (int i = 1; i < path.Count; i++)
		{
			Assert.True(mask.GetTile(path[i]));
			// Orthogonal mode: every step moves exactly one tile along one axis.
			Assert.Equal(1, Math.Abs(path[i].Item1 - path[i - 1].Item1) + Math.Abs(path[i].Item2 - path[i - 1].Item2));
		}
		// 18 tiles: the start, then 9 steps to (4,7) (3 across, 6 down) and 8 steps to (6,1) (2
		// across, 6 up).
		Assert.Equal(5 + 6 + 6 + 1, path.Count);
	}

	[Fact]
	public void PathfinderGoesDiagonallyWithoutOrthoMovement()
	{
		var mask = new TileDataParser(LocationFile("open", 6, (x, y) => true)).MaskDatas[0];
		var path = new List<Tuple<int, int>>();
		new Pathfinder(mask, false).GetPath(path, Tuple.Create(0, 0), Tuple.Create(4, 4));

		// Without orthogonal movement, the open mask is crossed in 4 diagonal steps, 5 tiles in
		// all.
		Assert.Equal(new[] { Tuple.Create(0, 0), Tuple.Create(1, 1), Tuple.Create(2, 2), Tuple.Create(3, 3), Tuple.Create(4, 4) }, path);
	}
}
