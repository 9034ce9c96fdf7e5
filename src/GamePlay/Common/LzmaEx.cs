/*
 * ApplyLzma compresses the bytes with SharpCompress's LzmaStream and puts the 13-byte header in
 * front of them. UnApplyLzma reads that header back to set up a Decoder and expands the rest to
 * the stored length. IsLzmaBytes checks only whether the header is plausible, without decoding
 * anything, so a caller can tell packed data from raw data.
 */
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace Assets.Plugins.Common {
    /// <summary>
    /// Сжатие сохранений LZMA в формате LZMA SDK: 5 байт свойств кодера, 8 байт исходной длины (little-endian), затем сжатые данные.
    /// </summary>
    public static class LzmaEx {

        /// <summary>
        /// The 5 property bytes plus the 8-byte length; the packed data starts at this offset.
        /// </summary>
        private const int HeaderSize = 13;

        public static byte[] ApplyLzma(this byte[] bytes) {
            var output = new MemoryStream();
            byte[] properties;
            // The packed bytes are read from output only after this block has disposed the stream,
            // which ends the encoding.
            using (var lzma = new LzmaStream(new LzmaEncoderProperties(), false, output)) {
                properties = lzma.Properties;
                lzma.Write(bytes, 0, bytes.Length);
            }
            var packed = output.ToArray();
            var result = new byte[HeaderSize + packed.Length];
            Array.Copy(properties, result, 5);
            Array.Copy(BitConverter.GetBytes((long)bytes.Length), 0, result, 5, 8);
            Array.Copy(packed, 0, result, HeaderSize, packed.Length);
            return result;
        }

        public static byte[] UnApplyLzma(this byte[] bytes) {
            var properties = new byte[5];
            Array.Copy(bytes, properties, 5);
            // The original length: a 1000-byte save gives 1000 here, and the decoder stops
            // producing output at that count.
            var size = BitConverter.ToInt64(bytes, 5);
            var decoder = new Decoder();
            decoder.SetDecoderProperties(properties);
            using (var input = new MemoryStream(bytes, HeaderSize, bytes.Length - HeaderSize))
            using (var output = new MemoryStream()) {
                decoder.Code(input, output, bytes.Length - HeaderSize, size, null);
                return output.ToArray();
            }
        }

        /// <summary>Похожи ли байты на заголовок LZMA: допустимые lc/lp/pb, словарь от 4 КБ до 1 ГБ, длина в пределах int.</summary>
        public static bool IsLzmaBytes(this byte[] bytes) {
            if (bytes == null || bytes.Length < HeaderSize) {
                return false;
            }
            // The first byte packs lc, lp and pb as (pb*5+lp)*9+lc, so the valid values are 0 to
            // 224.
            if (bytes[0] >= 9 * 5 * 5) {
                return false;
            }
            var dictionarySize = BitConverter.ToUInt32(bytes, 1);
            // Bytes 1 to 4 hold the dictionary size; it is accepted only from 4096 to 1073741824
            // bytes.
            if (dictionarySize < (1 << 12) || dictionarySize > (1 << 30)) {
                return false;
            }
            var size = BitConverter.ToInt64(bytes, 5);
            return size >= 0 && size <= int.MaxValue;
        }
    }
}
