/*
 * Parses a big-endian binary blob into a list of masks. The blob starts with a header whose first
 * uint32 is the full width, followed by mask records repeated until the stream ends. Each record
 * holds two offsets, a tile size, a level and a UTF-8 name, then a packed bit array with one bit
 * per tile. The offsets and the level are read but not kept.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Evolution.Util;

namespace Assets.Plugins.TiledLocation
{
    public class TileDataParser
    {
        readonly uint _width;
        readonly List<MaskData> _maskDatas;

        public TileDataParser(byte[] bytes)
        {
            _maskDatas = new List<MaskData>();
            using (BinaryReaderBigEndian binReader = new BinaryReaderBigEndian(new MemoryStream(bytes)))
            {
                // The width takes 4 bytes, and the five reads below skip the remaining 20 bytes of
                // the header.
                _width = binReader.ReadUInt32();
                // Skip another 20 bytes.
                binReader.ReadUInt32();
                binReader.ReadUInt32();
                binReader.ReadUInt32();
                binReader.ReadUInt32();
                binReader.ReadUInt32();
            
                //MaskHeaders
                while (binReader.PeekChar() >= 0)
                {
                    uint maskOffsetX = binReader.ReadUInt32();
                    uint maskOffsetY = binReader.ReadUInt32();
                    uint maskTileSize = binReader.ReadUInt32();
                    uint level = binReader.ReadUInt32();
                    uint nameLength = binReader.ReadUInt32();
                    byte[] stringBytes = binReader.ReadBytes((int)nameLength);
                    string name = Encoding.UTF8.GetString(stringBytes);
                    // This uses integer division, so width 1024 with tile size 32 gives 32 tiles
                    // per side, and a tile size of 0 throws.
                    int sizeInTiles = (int) (_width/maskTileSize);
                    // The byte count is rounded up: 32x32 gives 1024 bits, which is 128 bytes,
                    // while 10x10 gives 100 bits, which is 12 bytes plus 1, so 13.
                    int needBytes = (sizeInTiles*sizeInTiles)/8;
                    if ((sizeInTiles * sizeInTiles) % 8 != 0)
                    {
                        needBytes += 1;
                    }
                    // BitArray numbers bits from the least significant bit of the first byte.
                    BitArray bits = new BitArray(binReader.ReadBytes(needBytes));
                    _maskDatas.Add(new MaskData(name, sizeInTiles, bits));
                }
            }
        }
        public List<MaskData> MaskDatas
        { 
            get { return _maskDatas; }
        }
    }
}
