using System;
using System.Runtime.CompilerServices;

namespace quaviVan.Utils.NFC.TLV_Blocks
{
    /// <summary>
    /// Format of lock control TLV block class. Ensures proper structure and easy handling of LockControlTLVs
    /// </summary>
    public class LockControlTlv
    {
        /// <summary>
        /// Position holds the page address in its high nibble and the byte offset in its low
        /// nibble. PageControl holds the bytes-per-lock-bit exponent in its high nibble and the
        /// bytes-per-page exponent in its low nibble.
        /// </summary>
        private readonly byte Position;
        private readonly byte Size;
        private readonly byte PageControl;

        /// <summary>
        /// Gets the address of the page that should be locked
        /// </summary>
        public int PageAddress { get { return ((Position & 0xF0) >> 4); } }

        /// <summary>
        /// Gets the offset in bytes inside _pageAddress that should be locked
        /// </summary>
        public int ByteOffset { get { return (Position & 0x0F); } }

        /// <summary>
        /// Gets number of bits that should be locked. Single bytes (1-15) are locked as such, 16+ are multiplied with 2^(bytesPerPage*bytesPerLockBit)
        /// </summary>
        public int NumberOfBits { get { if(Size == 0) {return 256;} else { return Size; } } }

        /// <summary>
        /// Gets the exponent for number of bytes in the page that needs to be locked with a single lock bit
        /// </summary>
        public int BytesPerPage { get { return (PageControl & 0x0F); } }

        /// <summary>
        /// Gets the exponent for the number of bytes that are locked per bit by a single lock bit
        /// </summary>
        public int BytesLockedPerLockBit { get { return ((PageControl & 0xF0) >> 4); } }

        /// <summary>
        /// Returns a lock control TLV class created from _lockControlTlvBytes
        /// </summary>
        /// <param name="_lockControlTlvBytes">Lock control TLV block</param>
        public LockControlTlv(byte[] _lockControlTlvBytes)
        {
            // Exactly 5 bytes are required: T, L = 3, and three value bytes. A longer array is
            // rejected as well.
            if (_lockControlTlvBytes.Length != 5) { throw new ArgumentException("Not enough bytes to contain a Lock Control TLV"); }
            if (_lockControlTlvBytes[0] != NfcTLV.T_LockControlTLV) { throw new ArgumentException("Bytes do not represent a Lock Control TLV"); }
            if (_lockControlTlvBytes[1] != 0x03) { throw new ArgumentException("Bytes do not represent a Lock Control TLV (Wrong L value)"); }

            //Value (Size = 3 bytes = L)
            Position = _lockControlTlvBytes[2];
            Size = _lockControlTlvBytes[3];
            // Example: Position 0x4A and PageControl 0x32 give page 4, offset 10 and 2^3 = 8 bytes
            // per lock bit, so GetByteAddr = 4 * 2^2 + 10 = 26.
            PageControl = _lockControlTlvBytes[4];
        }

        /// <summary>
        /// Returns byte address as in relation to page 00
        /// </summary>
        public int GetByteAddr() { return (int)(PageAddress * Math.Pow(2, BytesPerPage) + ByteOffset); }

        /// <summary>
        /// Gets the number of bytes this lock bit corresponds to
        /// </summary>
        public int GetNumBytesLockedPerLockBit() { return (int)Math.Pow(2, BytesLockedPerLockBit); }

        /// <summary>
        /// The literal type 1 has to equal NfcTLV.T_LockControlTLV, or the constructor rejects this
        /// output.
        /// </summary>
        public byte[] ToByteArray() { return new byte[] { 1, 3, Position, Size, PageControl }; }
    }
}
