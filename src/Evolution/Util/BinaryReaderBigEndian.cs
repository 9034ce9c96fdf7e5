using System;
using System.IO;

namespace Evolution.Util
{
	/// <summary>A BinaryReader for the big-endian (Flash) files: the tile masks of the location editor.</summary>
	public class BinaryReaderBigEndian : BinaryReader
	{
		public BinaryReaderBigEndian(Stream input) : base(input)
		{
		}

		public override uint ReadUInt32()
		{
			byte[] b = ReadExactly(4);
			return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
		}

		public override int ReadInt32()
		{
			return (int)ReadUInt32();
		}

		/// <summary>The next byte without reading it, -1 at the end of the data.</summary>
		public override int PeekChar()
		{
			Stream s = BaseStream;
			if (s.Position >= s.Length)
			{
				return -1;
			}
			int b = s.ReadByte();
			s.Position -= 1;
			return b;
		}

		byte[] ReadExactly(int count)
		{
			byte[] b = ReadBytes(count);
			if (b.Length < count)
			{
				throw new EndOfStreamException();
			}
			return b;
		}
	}
}
