/*
 * Represents the one-byte Terminator TLV that ends a TLV sequence: the byte constructor only
 * checks the first byte's type and ignores any others, and ToByteArray always writes 0xfe.
 */
using System;

namespace quaviVan.Utils.NFC.TLV_Blocks
{
    public class TerminatorTlv
    {
        public TerminatorTlv()
        {
        }

        public TerminatorTlv(byte[] _terminatorTlvBytes)
        {
            if (_terminatorTlvBytes == null)
            {
                throw new ArgumentNullException();
            }
            if (_terminatorTlvBytes.Length < 1)
            {
                throw new ArgumentException("Not enough bytes to contain a Terminator TLV");
            }
            if (_terminatorTlvBytes[0] != NfcTLV.T_TerminatorTLV)
            {
                throw new ArgumentException("Bytes do not represent a Terminator TLV");
            }
        }

        public byte[] ToByteArray()
        {
            return new byte[]
                       {
                           0xfe
                       };
        }

        /// <summary>
        /// Returns the single terminator byte without keeping an instance.
        /// </summary>
        public static byte[] GetAsByteArray()
        {
            return (new TerminatorTlv()).ToByteArray();
        }
    }
}
