namespace quaviVan.Utils.HelperFunctions
{
    /// <summary>
    /// Comparison of byte arrays
    /// </summary>
    internal static class Compare
    {
        /// <summary>
        /// Compares two byte arrays byte by byte
        /// </summary>
        /// <param name="_a">first byte array</param>
        /// <param name="_b">second byte array</param>
        /// <returns>true if both have the same length and the same bytes (or both are null)</returns>
        internal static bool CompareByteArrays(byte[] _a, byte[] _b)
        {
            // Two nulls count as equal; null against an array counts as unequal.
            if (_a == null || _b == null)
            {
                return _a == _b;
            }
            // Different lengths are unequal without reading any byte, so the range overload never
            // reads past the shorter array.
            if (_a.Length != _b.Length)
            {
                return false;
            }
            return CompareByteArrays(_a, 0, _b, 0, _a.Length);
        }

        /// <summary>
        /// Compares a range of two byte arrays byte by byte
        /// </summary>
        /// <param name="_a">first byte array</param>
        /// <param name="_offsetA">index of the first byte to compare in _a</param>
        /// <param name="_b">second byte array</param>
        /// <param name="_offsetB">index of the first byte to compare in _b</param>
        /// <param name="_length">number of bytes to compare</param>
        /// <returns>true if the _length bytes are equal</returns>
        internal static bool CompareByteArrays(byte[] _a, int _offsetA, byte[] _b, int _offsetB, int _length)
        {
            // Nothing is checked here: both ranges must lie inside their arrays, otherwise
            // IndexOutOfRangeException is thrown. A _length of 0 or less returns true.
            for (int i = 0; i < _length; i++)
            {
                if (_a[_offsetA + i] != _b[_offsetB + i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
