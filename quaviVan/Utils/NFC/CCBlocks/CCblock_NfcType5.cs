using System;

namespace quaviVan.Utils.NFC.CCBlocks
{
    /// <summary>
    /// Capability container of an NFC Forum Type 5 tag (block 0: magic number, version/access, data area size / 8, features)
    /// </summary>
    internal class CCblock_NfcType5 : CCBlock_Base
    {
        /// <summary>
        /// NFC Forum magic number of a Type 5 capability container with 2 byte addressing
        /// </summary>
        internal const byte MagicNumber_2ByteAddressing = 0xE2;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_ccBytes">Bytes read from block 0 on; the first 4 bytes are the capability container</param>
        /// <exception cref="ArgumentException">The bytes are no NFC capability container</exception>
        internal CCblock_NfcType5(byte[] _ccBytes)
        {
            // Both 0xE1 and 0xE2 are accepted, 0xE2 marking 2 byte addressing. No other CC byte is
            // checked, and an empty array throws IndexOutOfRangeException.
            if (_ccBytes[0] != MagicNumber && _ccBytes[0] != MagicNumber_2ByteAddressing)
            {
                throw new ArgumentException("Bytes do not represent an NFC Type 5 capability container");
            }
        }
    }
}
