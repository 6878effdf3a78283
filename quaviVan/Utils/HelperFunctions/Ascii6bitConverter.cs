using System.Text;

namespace quaviVan.Utils.HelperFunctions
{
    /// <summary>
    /// Decoding of 6-bit ASCII (ISO/IEC 15962 6-bit compaction), as used for DIN 15459 / ISO 15459 UIIs in UHF tags
    /// </summary>
    internal static class Ascii6bitConverter
    {
        /// <summary>
        /// 6-bit code of the end of transmission character (binary 100001)
        /// </summary>
        private const int EOT_6BIT = 0x21;

        /// <summary>
        /// Decodes 6-bit ASCII characters, packed MSB first without gaps, into a string.
        /// Decoding stops at &lt;EOT&gt; or when less than 6 bits are left (padding bits).
        /// 6-bit codes 0x20..0x3F stand for ' '..'?', codes 0x00..0x1F for '@'..'_'.
        /// </summary>
        /// <param name="_bytes">bytes holding the 6-bit characters</param>
        /// <param name="_offset">index of the first byte to decode</param>
        /// <returns>decoded string</returns>
        public static string ToASCIIString(byte[] _bytes, int _offset = 0)
        {
            StringBuilder returnValue = new StringBuilder();
            int numBits = (_bytes.Length - _offset) * 8;

            // Only whole 6-bit groups are read. 3 bytes give 24 bits and 4 characters; 2 bytes
            // give 16 bits, 2 characters and 4 unused bits.
            for (int bitPos = 0; bitPos + 6 <= numBits; bitPos += 6)
            {
                //take the 6 bits starting at bitPos out of the two bytes they can span
                int byteIdx = _offset + bitPos / 8;
                int twoBytes = _bytes[byteIdx] << 8;
                // At the last byte the low byte stays 0. The loop bound means a group taken there
                // never needs bits from past the end.
                if (byteIdx + 1 < _bytes.Length)
                {
                    twoBytes += _bytes[byteIdx + 1];
                }
                // The group starts bitPos % 8 bits below the top of the 16-bit window. Shifting by
                // 10 minus that offset brings it to the low 6 bits, e.g. offset 6 shifts by 4.
                int code = (twoBytes >> (10 - bitPos % 8)) & 0x3F;

                if (code == EOT_6BIT)
                {
                    break;
                }
                // Adding 0x40 maps 0x00..0x1F to '@'..'_'. Codes 0x20..0x3F already are ' '..'?'
                // in ASCII.
                returnValue.Append((char)(code < 0x20 ? code + 0x40 : code));
            }
            return returnValue.ToString();
        }
    }
}
