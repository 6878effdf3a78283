using System;

namespace quaviVan.Utils.HelperFunctions
{
    /// <summary>
    /// Copy functions for byte arrays
    /// </summary>
    internal static class ArrayFunctions
    {
        /// <summary>
        /// Copies a range of a byte array
        /// </summary>
        /// <param name="_source">array to copy from</param>
        /// <param name="_from">index of the first byte to copy</param>
        /// <param name="_to">index of the last byte to copy (inclusive)</param>
        /// <returns>new array with the bytes _from.._to</returns>
        internal static byte[] GetCopyOfRange(byte[] _source, int _from, int _to)
        {
            // _to is inclusive, so _from 2 and _to 5 give a 4-byte array, and _to one below _from
            // gives an empty one. A range past the end of _source makes Array.Copy throw.
            byte[] returnValue = new byte[_to - _from + 1];
            Array.Copy(_source, _from, returnValue, 0, returnValue.Length);
            return returnValue;
        }

        /// <summary>
        /// Copies a byte array into a new array of another length (cut off or filled up with 0x00 at the end)
        /// </summary>
        /// <param name="_source">array to copy from</param>
        /// <param name="_newLength">length of the new array</param>
        /// <returns>new array of length _newLength starting with the bytes of _source</returns>
        internal static byte[] GetCopyWithNewLength(byte[] _source, int _newLength)
        {
            byte[] returnValue = new byte[_newLength];
            // Only the bytes both arrays share are copied. The rest of a longer result stays 0x00
            // from the allocation, e.g. 3 bytes widened to 5 end in two zero bytes.
            Array.Copy(_source, returnValue, Math.Min(_source.Length, _newLength));
            return returnValue;
        }
    }
}
