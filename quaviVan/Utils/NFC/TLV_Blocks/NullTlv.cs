/*
 * Represents the one-byte Null TLV, which has no length or value: the byte constructor only checks
 * the first byte's type, and ToByteArray always writes the single byte 0x00.
 */
using System;

namespace quaviVan.Utils.NFC.TLV_Blocks
{
    public class NullTlv
    {
        public NullTlv()
        {
        }

        public NullTlv(byte[] _nullTlvBytes)
        {
            if (_nullTlvBytes == null)
            {
                throw new ArgumentNullException();
            }
            if (_nullTlvBytes.Length < 1)
            {
                throw new ArgumentException("Not enough bytes to contain a Null TLV");
            }
            if (_nullTlvBytes[0] != NfcTLV.T_NullTLV)
            {
                throw new ArgumentException("Bytes do not represent a Null TLV");
            }
        }

        public byte[] ToByteArray()
        {
            return new byte[]
                       {
                           0x00
                       };
        }

        /// <summary>
        /// Returns that single byte without keeping an instance.
        /// </summary>
        public static byte[] GetAsByteArray()
        {
            return (new NullTlv()).ToByteArray();
        }
    }
}
