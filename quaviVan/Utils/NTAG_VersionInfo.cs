using System;
using System.IO.Ports;
using System.Runtime.CompilerServices;

namespace quaviVan.Utils
{
    /// <summary>
    /// Holds NTAG<sup>®</sup> version info
    /// </summary>
    public class NTAG_VersionInfo
    {
        /// <summary>
        /// Identifier of the manufacturer
        /// </summary>
        public byte VendorID { get; private set; }
        /// <summary>
        /// Type of the tag
        /// </summary>
        public byte ProductType { get; private set; }
        /// <summary>
        /// Subtype of the tag
        /// </summary>
        public byte ProductSubType { get; private set; }

        /// <summary>
        /// Major product version
        /// </summary>
        public byte ProductVersionMajor { get; private set; }

        /// <summary>
        /// Minor product version
        /// </summary>
        public byte ProductVersionMinor { get; private set; }

        /// <summary>
        /// Size of the storage container. Coded on 4 bits LSB: ---1F -> 16 128 Byte, 20 -> 32 256 Byte
        /// </summary>
        public byte StorageSize { get; private set; }

        /// <summary>
        /// Protocoltype supported by the tag
        /// </summary>
        public byte ProtType { get; private set; }


        /// <summary>
        /// Index 0 of the answer is skipped and indices 1 to 7 are read. The array must therefore
        /// hold at least 8 bytes, otherwise IndexOutOfRangeException is thrown, and a null array
        /// throws NullReferenceException.
        /// </summary>
        internal NTAG_VersionInfo(byte[] _NTAG_getVersionBytes)
        {
            VendorID = _NTAG_getVersionBytes[1];
            ProductType = _NTAG_getVersionBytes[2];
            ProductSubType = _NTAG_getVersionBytes[3];
            ProductVersionMajor = _NTAG_getVersionBytes[4];
            ProductVersionMinor = _NTAG_getVersionBytes[5];
            // GetTagType matches this raw byte directly against values such as 0x0F, 0x11 and
            // 0x13.
            StorageSize = _NTAG_getVersionBytes[6];
            ProtType = _NTAG_getVersionBytes[7];
        }
    }
}
