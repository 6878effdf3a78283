using System.Text;

namespace quaviVan.Utils.HelperFunctions
{
    /// <summary>
    /// Conversion between byte arrays and ASCII strings
    /// </summary>
    public static class AsciiConverter
    {
        /// <summary>
        /// Converts a string into its ASCII bytes
        /// </summary>
        /// <param name="_ascii">string to convert</param>
        /// <returns>one byte per character</returns>
        public static byte[] ToByteArray(string _ascii)
        {
            // Encoding.ASCII writes characters outside ASCII as '?'.
            return Encoding.ASCII.GetBytes(_ascii);
        }

        /// <summary>
        /// Converts ASCII bytes into a string. Null bytes (unused/padding bytes of memory fields) are left out
        /// </summary>
        /// <param name="_bytes">ASCII bytes</param>
        /// <returns>string of the non-null bytes</returns>
        public static string FromByteArray(byte[] _bytes)
        {
            // Zero bytes are removed anywhere in the text, not only at the end, so embedded zeros
            // also shorten the result.
            return Encoding.ASCII.GetString(_bytes).Replace("\0", "");
        }
    }
}
