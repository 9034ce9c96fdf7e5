/*
 * Turns strings into raw UTF-16 bytes and back, and XORs a byte array in place with the 16-byte
 * Noise pattern. Apply and UnApply run the same pass, so running it twice with unchanged Noise
 * restores the data.
 */
using System;

namespace Assets.Plugins.Common {
    public static class ByteArrayEx {

        /// <summary>
        /// Only the reference is readonly; other code can change the contents, and Apply checks
        /// only that the length stays 16.
        /// </summary>
        public static readonly byte[] Noise = new byte[16];

        /// <summary>
        /// Copies each char's two bytes as they lie in memory, with no encoding, so the output is
        /// always twice the string length.
        /// </summary>
        public static byte[] GetBytes(this string str) {
            byte[] bytes = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Expects an even length, as GetBytes produces; every two bytes become one char.
        /// </summary>
        public static string GetString(this byte[] bytes) {
            char[] chars = new char[bytes.Length / sizeof(char)];
            Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }

        public static void Apply(this byte[] bytes) {
            if (Noise.Length != 16) {
                throw new Exception("Noise.Length != 16");
            }
            // Example: a 35-byte array gets two full 16-byte passes, then bytes 32..34 use
            // Noise[0..2]; byte k always meets Noise[k % 16]. An empty array is left unchanged.
            int count16 = bytes.Length / 16;
            int remainder =  bytes.Length % 16;
            int i = 0;
            while(count16-- > 0) {
				bytes[i] = (byte)(bytes[i] ^ Noise[0]);
                bytes[i + 1] = (byte)(bytes[i + 1] ^ Noise[1]);
                bytes[i + 2] = (byte)(bytes[i + 2] ^ Noise[2]);
                bytes[i + 3] = (byte)(bytes[i + 3] ^ Noise[3]);
                bytes[i + 4] = (byte)(bytes[i + 4] ^ Noise[4]);
                bytes[i + 5] = (byte)(bytes[i + 5] ^ Noise[5]);
                bytes[i + 6] = (byte)(bytes[i + 6] ^ Noise[6]);
                bytes[i + 7] = (byte)(bytes[i + 7] ^ Noise[7]);
                bytes[i + 8] = (byte)(bytes[i + 8] ^ Noise[8]);
                bytes[i + 9] = (byte)(bytes[i + 9] ^ Noise[9]);
                bytes[i + 10] = (byte)(bytes[i + 10] ^ Noise[10]);
                bytes[i + 11] = (byte)(bytes[i + 11] ^ Noise[11]);
                bytes[i + 12] = (byte)(bytes[i + 12] ^ Noise[12]);
                bytes[i + 13] = (byte)(bytes[i + 13] ^ Noise[13]);
                bytes[i + 14] = (byte)(bytes[i + 14] ^ Noise[14]);
                bytes[i + 15] = (byte)(bytes[i + 15] ^ Noise[15]);
                i += 16;
            }
            for(int r=0; r < remainder; r++) {
                bytes[i + r] = (byte)(bytes[i + r] ^ Noise[r]);
            }
        }

        /// <summary>
        /// Restores the data only if Noise holds the same contents Apply used.
        /// </summary>
        public static void UnApply(this byte[] bytes) {
            //XOR is reversible
            Apply(bytes);
        }


    }

}
