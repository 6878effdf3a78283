using System;

namespace quaviVan.Utils.HelperFunctions
{
    /// <summary>
    /// Conversion between byte arrays and hex strings (two characters per byte, no prefix or separators)
    /// </summary>
    public static class HexConverter
    {
        /// <summary>
        /// Converts a hex string (e.g. "E007000012B3F639") into a byte array
        /// </summary>
        /// <param name="_hex">hex string, two characters per byte, upper or lower case, without prefix or separators</param>
        /// <returns>the bytes written in the hex string</returns>
        /// <exception cref="FormatException">odd number of characters or a character that is not a hex digit</exception>
        public static byte[] ToByteArray(string _hex)
        {
            // Upper and lower case are both accepted. An empty string gives an empty array, and
            // null throws ArgumentNullException.
            return Convert.FromHexString(_hex);
        }

        /// <summary>
        /// Converts a byte array into a hex string
        /// </summary>
        /// <param name="_bytes">bytes to convert</param>
        /// <returns>upper case hex string, two characters per byte, without separators</returns>
        public static string FromByteArray(byte[] _bytes)
        {
            // The result is always upper case, e.g. { 0xE0, 0x07 } gives "E007". An empty array
            // gives an empty string.
            return Convert.ToHexString(_bytes);
        }
    }
}
