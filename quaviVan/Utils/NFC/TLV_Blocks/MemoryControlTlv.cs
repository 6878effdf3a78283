using System;
using System.Collections.Generic;

namespace quaviVan.Utils.NFC.TLV_Blocks
{
    /// <summary>
    /// Format of memory control TLV block class. Ensures proper structure and easy handling of MemoryControlTLVs
    /// </summary>
    public class MemoryControlTlv
    {
        /// <summary>
        /// These use the same nibble packing as LockControlTlv. A Size of 0 is reported as 256
        /// bytes.
        /// </summary>
        private readonly byte Position;
        private readonly byte Size;
        private readonly byte PartialPageControl;

        /// <summary>
        /// Gets the address of the page that this MemoryControlTLV applies to.
        /// </summary>
        public int PageAddress { get { return ((Position & 0xF0) >> 4); } }
        /// <summary>
        /// Gets the offset in bytes within _pageAddress that this MemoryControlTLV starts at.
        /// </summary>
        public int ByteOffset { get { return (Position & 0x0F); } }
        /// <summary>
        /// Gets size in bytes of the data block that this MemoryControlTLV applies to.
        /// </summary>
        public int NumberOfBytes { get { if(Size == 0) {return 256;} else { return Size; } } }
        /// <summary>
        /// Gets the number of bytes per page (2^(Value)) - How the data block is divided into pages.
        /// </summary>
        public int BytesPerPage { get { return (PartialPageControl & 0x0F); } }

        /// <summary>
        /// Returns a memory control TLV class created from _memControlTlvBytes
        /// </summary>
        /// <param name="_memControlTlvBytes">Memory control TLV block</param>
        public MemoryControlTlv(byte[] _memControlTlvBytes)
        {
            // Exactly 5 bytes are required: T, L = 3, and three value bytes.
            if (_memControlTlvBytes.Length != 5) { throw new ArgumentException("Not enough bytes to contain a Memory Control TLV"); }
            if (_memControlTlvBytes[0] != NfcTLV.T_MemoryControlTLV) { throw new ArgumentException("Bytes do not represent a Memory Control TLV"); }
            if (_memControlTlvBytes[1] != 0x03) { throw new ArgumentException("Bytes do not represent a Memory Control TLV (Wrong L value)"); }

            //Value (Size = 3 bytes = L)
            Position = _memControlTlvBytes[2];
            Size = _memControlTlvBytes[3];
            PartialPageControl = _memControlTlvBytes[4];
        }

        /// <summary>
        /// Returns byte address
        /// </summary>
        public int GetByteAddr() { return (int)(PageAddress * Math.Pow(2, BytesPerPage) + ByteOffset); }

        /// <summary>
        /// The literal type 2 has to equal NfcTLV.T_MemoryControlTLV, or the constructor rejects
        /// this output.
        /// </summary>
        public byte[] ToByteArray() { return new byte[] { 2, 3, Position, Size, PartialPageControl }; }

        /// <summary>
        /// Holds the bytes read from inside the controlled area, at most NumberOfBytes of them.
        /// </summary>
        public List<byte> ControlledContentBytes = new List<byte>();
        /// <summary>
        /// True when the absolute address lies in [GetByteAddr, GetByteAddr + NumberOfBytes) and
        /// the area isn't fully collected yet. Example: Position 0x2C, Size 0x10 and
        /// PartialPageControl 0x03 give a start of 2 * 8 + 12 = 28, covering addresses 28 to 43.
        /// </summary>
        public bool GetIsCurrentDataInControlledBlock(int _readByteAddrFrom0)
        {
            if (_readByteAddrFrom0 >= GetByteAddr() && _readByteAddrFrom0 < GetByteAddr() + NumberOfBytes)
            {
                if (ControlledContentBytes.Count < NumberOfBytes)
                {
                    return true;
                }
            }
            return false;
        } 

        /// <summary>
        /// Moves bytes from the front of _readBytes until NumberOfBytes are held or the source runs
        /// out. The moved bytes are removed from the caller's list.
        /// </summary>
        public void AddControlledContentBytesAndRemoveFromSource(ref List<byte>_readBytes)
        {
            while (ControlledContentBytes.Count < NumberOfBytes)
            {
                if (_readBytes.Count > 0)
                {
                    ControlledContentBytes.Add(_readBytes[0]);
                    _readBytes.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }
        }
    }
}
