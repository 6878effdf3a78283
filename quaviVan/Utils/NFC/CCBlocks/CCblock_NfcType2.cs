using System;

namespace quaviVan.Utils.NFC.CCBlocks
{
    /// <summary>
    /// Capability container of an NFC Forum Type 2 tag (page 3: magic number, version, data area size / 8, access)
    /// </summary>
    internal class CCblock_NfcType2 : CCBlock_Base
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_ccPageBytes">Bytes read from page 3 on; the first 4 bytes are the capability container</param>
        /// <exception cref="ArgumentException">The bytes are no NFC capability container</exception>
        internal CCblock_NfcType2(byte[] _ccPageBytes)
        {
            // Only the magic number is checked; version, size and access bytes are not read. An
            // empty array throws IndexOutOfRangeException.
            if (_ccPageBytes[0] != MagicNumber)
            {
                throw new ArgumentException("Bytes do not represent an NFC Type 2 capability container");
            }
        }
    }
}
