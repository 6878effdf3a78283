using System;
using System.Collections.Generic;
using quaviVan.Utils.HelperFunctions;
using quaviVan.Utils.NFC.TLV_Blocks;

namespace quaviVan.Utils.NFC
{
    /// <summary>
    /// NFC memory blocks are divided into TLV-blocks, see NFC specs for more information
    /// </summary>
    public class NfcTLV
    {
        /// <summary>
        /// Value identifying NULL TLV, own length will be 1
        /// </summary>
        public const byte T_NullTLV = 0x00;

        /// <summary>
        /// Value identifying a Lock Control Block, own length will be 5
        /// </summary>
        public const byte T_LockControlTLV = 0x01;

        /// <summary>
        /// Value identifying a Memory Control Block, own length will be 5
        /// </summary>
        public const byte T_MemoryControlTLV = 0x02;

        /// <summary>
        /// Value identifying the start of normal NDEF messages, own length will be 3 or 5 (if bigger than 255)
        /// </summary>
        public const byte T_NdefMessageTLV = 0x03;

        /// <summary>
        /// Value identifying a file control TLV, own length will be 8
        /// </summary>
        public const byte T_NdefFileControlTLV = 0x04;

        /// <summary>
        /// Value identifying a proprietary file control TLV, own length will be 8
        /// </summary>
        public const byte T_ProprietaryFileControlTLV = 0x05;

        /// <summary>
        /// Value identifying a proprietary TLV, own length will be 3 or 5 (if bigger than 255)
        /// </summary>
        public const byte T_ProprietaryTLV = 0xFD;

        /// <summary>
        /// Value identifying the end of all TLV-blocks
        /// </summary>
        public const byte T_TerminatorTLV = 0xFE;

        /// <summary>
        /// Defines the meaning of this TLV-block
        /// </summary>
        public byte T;

        /// <summary>
        /// Length of the NDEF message
        /// </summary>
        public Int32 L;

        /// <summary>
        /// Value field (NDEF). Leave empty for NULL, Lock Control, Memory Control and Terminator TLVs. Length will adjust automatically for those TLVs.
        /// </summary>
        public byte[] V;

        /// <summary>
        /// Creates TLV Block
        /// </summary>
        /// <param name="_t">T value</param>
        /// <param name="_v">V value</param>
        public NfcTLV(byte _t, byte[] _v)
        {
            // L is taken from _v, so here L always equals V.Length. A null _v throws
            // NullReferenceException.
            T = _t; L = _v.Length; V = _v;
        }

        /// <summary>
        /// Creates a TLV using a _lockControlTlv class. Will automatically use T_LockControlTLV value
        /// </summary>
        /// <param name="_lockControlTlv"></param>
        public NfcTLV(LockControlTlv _lockControlTlv) : this(_lockControlTlv.ToByteArray()) { }
        
        /// <summary>
        /// Creates a TLV using a _memControlTlv class. Will automatically use T_MemoryControlTLV value
        /// </summary>
        /// <param name="_memControlTlv"></param>
        public NfcTLV(MemoryControlTlv _memControlTlv) : this(_memControlTlv.ToByteArray()) { }
        
        /// <summary>
        /// Creates a TLV using a _ndefMessageTlv class. Will automatically use T_NdefMessageTLV value
        /// </summary>
        /// <param name="_ndefMessageTlv"></param>
        public NfcTLV(NdefMessageTlv _ndefMessageTlv) : this(_ndefMessageTlv.ToByteArray()) { }

        /// <summary>
        /// Creates a TLV using a _nullTlv class. Will automatically use T_NullTLV value
        /// </summary>
        /// <param name="_nullTlv"></param>
        public NfcTLV(NullTlv _nullTlv) : this(_nullTlv.ToByteArray()) { }

        /// <summary>
        /// Creates a TLV using a _terminatorTlv class. Will automatically use T_TerminatorTLV value
        /// </summary>
        /// <param name="_terminatorTlv"></param>
        public NfcTLV(TerminatorTlv _terminatorTlv) : this(_terminatorTlv.ToByteArray()) { }

        /// <summary>
        /// Constructor that takes a TLV-block as parameter and ensures proper values of T, L and V
        /// </summary>
        /// <param name="_tlvBytes">TLV-block bytes</param>
        public NfcTLV(byte[] _tlvBytes)
        {
            if (_tlvBytes == null) { throw new ArgumentNullException("_tlvBytes parameter cannot be null"); }
            if (_tlvBytes.Length < 1) { throw new ArgumentException("Min length of _tlvBytes is 1"); }

            T = _tlvBytes[0];

            // A single byte has no length field, and L stays 0.
            if (_tlvBytes.Length > 1)
            {
                // Lengths 0..254 fit in one byte. 0xFF announces a 3-byte form with the length in
                // the next two bytes, big-endian, e.g. FF 01 2C means 300.
                if (_tlvBytes[1] < 255)
                {
                    L = _tlvBytes[1];
                }
                else
                {
                    // T, 0xFF and both length bytes must be present before they are read.
                    if (_tlvBytes.Length < 4) { throw new ArgumentException("Not enough bytes for TLV!"); }
                    L = _tlvBytes[2] * 256 + _tlvBytes[3];
                }
            }

            // Unknown T values throw; GetTlvList relies on this to stop parsing.
            switch (T)
            {
                default:
                    throw new ArgumentException("T value not supported");

                // NULL and Terminator carry no length or value. L is reset to 0 and any following
                // bytes are ignored.
                case T_NullTLV:
                case T_TerminatorTLV:
                    L = 0;
                    V = new byte[0];
                    break;

                case T_LockControlTLV:
                case T_MemoryControlTLV:
                case T_NdefMessageTLV:
                case T_ProprietaryTLV:

                    // The header size follows from L: 2 bytes for L up to 254, 4 bytes above.
                    // Bytes after the value are left for the next TLV.
                    if (L < 255){
                        if (_tlvBytes.Length < L + 2){ throw new ArgumentException("Not enough bytes"); }
                    }
                    else{
                        if (_tlvBytes.Length < L + 4){ throw new ArgumentException("Not enough bytes"); }
                    }

                    V = new byte[L];
                    for (int i = 0; i < V.Length; i++)
                    {
                        if (L < 255)
                        {
                            V[i] = _tlvBytes[i + 2];
                        }
                        else
                        {
                            V[i] = _tlvBytes[i + 4];
                        }
                    }
                    break;

                case T_NdefFileControlTLV:
                case T_ProprietaryFileControlTLV:

                    // File control TLVs are read as a fixed 6-byte value, whatever the length byte
                    // says, so TotalByteLength gives 8.
                    L = 6;

                    if (_tlvBytes.Length < L + 2) { throw new ArgumentException("Not enough bytes"); }
                    V = new byte[L];
                    for (int i = 0; i < V.Length; i++) { if (L < 255) { V[i] = _tlvBytes[i + 2]; } }
                    break;
            }
        }

        /// <summary>
        /// Gets the expected length this TLV-block takes.
        /// </summary>
        public int TotalByteLength
        {
            get
            {
                // This must agree with the header rule of the constructor so that GetTlvList
                // removes exactly one TLV. NULL and Terminator take 1 byte. The others take 2 + L,
                // or 4 + L from 255 on, e.g. L 300 gives 304.
                switch (T)
                {
                    // -1 marks an unknown T.
                    default: return -1;
                    case T_NullTLV:
                    case T_TerminatorTLV:
                        return 1;

                    case T_LockControlTLV:
                    case T_MemoryControlTLV:
                    case T_NdefMessageTLV:
                    case T_ProprietaryTLV:
                    case T_NdefFileControlTLV:
                    case T_ProprietaryFileControlTLV:

                        if (L <= 254) { return 2 + L; }
                        else { return 4 + L; }
                }
            }
        }

        /// <summary>
        /// True if this TLV is a NULL-TLV
        /// </summary>
        public bool IsNullTLV { get { return T == T_NullTLV; } }

        /// <summary>
        /// True if this TLV is a Terminator-TLV
        /// </summary>
        public bool IsTerminatorTLV { get { return T == T_TerminatorTLV; } }

        /// <summary>
        /// True if this TLV is a Lock Control-TLV
        /// </summary>
        public bool IsLockControlTLV { get { return T == T_LockControlTLV; } }

        /// <summary>
        /// True if this TLV is a Memory Control-TLV
        /// </summary>
        public bool IsMemoryControlTLV { get { return T == T_MemoryControlTLV; } }

        /// <summary>
        /// True if this TLV is a NDEF Message-TLV
        /// </summary>
        public bool IsNdefMessageTLV { get { return T == T_NdefMessageTLV; } }

        /// <summary>
        /// True if this TLV is a Proprietary-TLV
        /// </summary>
        public bool IsProprietaryTLV { get { return T == T_ProprietaryTLV; } }

        /// <summary>
        /// True if this TLV is a NDEF File Control-TLV
        /// </summary>
        public bool IsNdefFileControlTLV { get { return T == T_NdefFileControlTLV; } }

        /// <summary>
        /// True if this TLV is a Proprietary File Control-TLV
        /// </summary>
        public bool IsProprietaryFileControlTLV { get { return T == T_ProprietaryFileControlTLV; } }

        /// <summary>
        /// Returns TLV-block as a byte array
        /// </summary>
        /// <returns>TLV-block</returns>
        public byte[] ToByteArray()
        {
            List<byte> returnList = new List<byte>();
            returnList.Add(T);

            switch (T)
            {
                // NULL and Terminator are written as the T byte only, whatever V holds.
                case T_NullTLV:
                case T_TerminatorTLV:
                    return returnList.ToArray();

                // Unknown T values are written like the known ones: T, length, V.
                default:
                case T_LockControlTLV:
                case T_MemoryControlTLV:
                case T_NdefMessageTLV:
                case T_NdefFileControlTLV:
                case T_ProprietaryFileControlTLV:
                case T_ProprietaryTLV:

                    // Lengths from 255 on use 0xFF and two big-endian bytes, e.g. 300 gives FF 01
                    // 2C.
                    if (L < 255)
                    {
                        returnList.Add((byte)L);
                    }
                    else
                    {
                        returnList.Add(0xFF);
                        returnList.Add((byte)((L & 0xFF00) >> 8));
                        returnList.Add((byte)(L & 0xFF));
                    }

                    // V is written as it is, so L must equal V.Length. The constructors keep this,
                    // but direct changes to the public fields can break it. A null V throws
                    // ArgumentNullException.
                    returnList.AddRange(V);
                    break;

            }

            return returnList.ToArray();
        }

        public override string ToString()
        {
            string returnStr = "";
            returnStr += string.Format("T: {0}\n", T);
            returnStr += string.Format("L: {0}\n", L);
            if (V != null) { returnStr += string.Format("V: {0}\n", HexConverter.FromByteArray(V)); }
            return returnStr;
        }

        /// <summary>
        /// Returns total length of _byteArray's first TLV-block
        /// </summary>
        /// <param name="_byteArray">TLV-block</param>
        /// <returns>Total byte length</returns>
        public static int GetTlvTotalLength(byte[] _byteArray)
        {
            if (_byteArray == null) { throw new ArgumentNullException(); }
            // Returns -1 for an empty array and for an unknown T, as TotalByteLength does.
            if (_byteArray.Length == 0) { return -1; }

            switch (_byteArray[0])
            {
                default: return -1;
                case T_NullTLV:
                case T_TerminatorTLV:
                    return 1;

                case T_LockControlTLV:
                case T_MemoryControlTLV:
                case T_NdefMessageTLV:
                case T_ProprietaryTLV:
                case T_NdefFileControlTLV:
                case T_ProprietaryFileControlTLV:

                    // With no length byte, or with 0xFF but fewer than 4 bytes, the result is 4,
                    // the size of the longer header.
                    if (_byteArray.Length > 1)
                    {
                        if (_byteArray[1] < 255)
                        {
                            // One-byte length, e.g. 03 10 gives 2 + 16 = 18.
                            return 2 + _byteArray[1];
                        }
                        else
                        {
                            if (_byteArray.Length < 4) { return 4; }
                            // Three-byte length, e.g. 03 FF 01 2C gives 4 + 300 = 304.
                            return 4 + (_byteArray[2] * 256) + _byteArray[3];
                        }
                    }
                    else { return 4; }
            }
        }

        /// <summary>
        /// Returns list of TLV-blocks contained in _byteArray
        /// </summary>
        /// <param name="_byteArray">TLV-blocks</param>
        /// <returns>List of TLV-blocks</returns>
        public static NfcTLV[] GetTlvList(byte[] _byteArray)
        {
            if (_byteArray == null) { throw new ArgumentNullException(); }

            var tlvList = new List<NfcTLV>();
            var tmpList = new List<byte>();
            tmpList.AddRange(_byteArray);

            // Each pass parses the first TLV of the remaining bytes and removes TotalByteLength
            // bytes, so the next pass starts at the following TLV. NULL TLVs remove one byte each
            // and stay in the list.
            while (tmpList.Count > 0)
            {
                // Any failure clears the rest and ends the loop: an unknown T, too few bytes, or a
                // length past the end. The TLVs parsed so far are returned, so cut-off input gives
                // a partial list, not an exception.
                try
                {
                    tlvList.Add(new NfcTLV(tmpList.ToArray()));
                    // A Terminator ends parsing. It stays in the list, and bytes after it are not
                    // read.
                    if (tlvList[tlvList.Count - 1].T == NfcTLV.T_TerminatorTLV) { break; }
                    tmpList.RemoveRange(0, tlvList[tlvList.Count - 1].TotalByteLength);
                }
                catch { tmpList.Clear(); }
            }

            return tlvList.ToArray();
        }

        /// <summary>
        /// Returns messages contained in _byteArray
        /// </summary>
        /// <param name="_byteArray">TLV-blocks</param>
        /// <returns>List of NDEF messages</returns>
        public static NdefMessageTlv[] GetNdefMessages(byte[] _byteArray)
        {
            var tlvList = GetTlvList(_byteArray);
            var msgList = new List<NdefMessageTlv>();
            for (int i = 0; i < tlvList.Length; i++)
            {
                if (tlvList[i].IsNdefMessageTLV)
                {
                    // Each NDEF message TLV is turned back into bytes to build an NdefMessageTlv.
                    // Other TLV types are dropped.
                    msgList.Add(new NdefMessageTlv(tlvList[i].ToByteArray()));
                }
            }
            return msgList.ToArray();
        }

        /// <summary>
        /// Function that determines if _firstTlvBytes are the start of an NDEF message based on the length if the first 2 bytes contain a valid NDEF TLV header
        /// </summary>
        /// <param name="_firstTlvBytes">First bytes that might represent a TLV</param>
        /// <returns>True if _firstTlvBytes are the start of an NDEF message</returns>
        public static bool IsNdefMessageTLVStart(byte[] _firstTlvBytes)
        {
            // An exception from GetNdefMessageDataLength counts as no NDEF start, just as a
            // negative length does.
            try
            {
                var tlvLength = NdefMessageTlv.GetNdefMessageDataLength(_firstTlvBytes);
                if (tlvLength >= 0) { return true; }
            }
            catch{}
            return false;
        }
    }
}
