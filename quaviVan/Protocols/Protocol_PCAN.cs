using System;
using System.Collections.Generic;
using System.Text;
using quaviVan.Utils.HelperFunctions;

namespace quaviVan.Protocols
{
    /// <summary>
    /// Specification of PCAN protocol
    /// </summary>
    internal class Protocol_PCAN
    {
        /// <summary>
        /// Returns PCAN bytes of the given parameters. Special case where keepalive is this array.
        /// </summary>
        /// <param name="_remotePcan">Reader's PCAN address</param>
        /// <param name="_localPcan">Software controlling reader's PCAN address</param>
        /// <param name="_cmdBytes">Sending bytes</param>
        /// <returns>Bytes</returns>
        internal static byte[] GetCommandToSend(uint _remotePcan, uint _localPcan, byte[] _cmdBytes)
        {
            if (_cmdBytes == null) throw new ArgumentNullException();

            // The header is 8 raw bytes: the reader address, then the local address, each
            // big-endian. Example: 0x01020304 gives 01 02 03 04. Only the command after the header
            // is converted to ASCII hex text.
            List<byte> toSend = new List<byte>() {  (byte)((_remotePcan & 0xFF000000)>>24),
                                                    (byte)((_remotePcan & 0x00FF0000)>>16),
                                                    (byte)((_remotePcan & 0x0000FF00)>> 8),
                                                    (byte)((_remotePcan & 0x000000FF)>> 0),

                                                    (byte)((_localPcan & 0xFF000000)>>24),
                                                    (byte)((_localPcan & 0x00FF0000)>>16),
                                                    (byte)((_localPcan & 0x0000FF00)>> 8),
                                                    (byte)((_localPcan & 0x000000FF)>> 0)};

            toSend.AddRange(FromByteArray(_cmdBytes));

            return toSend.ToArray();
        }

        /// <summary>
        /// Gets answer from received PCAN sequence
        /// </summary>
        /// <param name="_pcanReceivedBytes">Pcan sequence</param>
        /// <param name="_localPcanCheck">Local PCAN address to validate</param>
        /// <param name="_remotePcanCheck">Remote PCAN address to validate</param>
        /// <param name="_skipSeqNumCheck">Defines if sequence number check needs to be skipped or done</param>
        /// <returns>Answer bytes at success, null at invalid message</returns>
        internal static byte[] GetAnswerBytes(byte[] _pcanReceivedBytes, uint _localPcanCheck, uint _remotePcanCheck, bool _skipSeqNumCheck)
        {
            // Answers carry the addresses in the opposite order to GetCommandToSend: the local
            // address first, then the reader's. Any mismatch returns null instead of throwing.
            if (_pcanReceivedBytes == null) throw new ArgumentNullException();
            if (_pcanReceivedBytes.Length < 8) throw new ArgumentException("Not enough bytes");

            // The (uint) cast keeps the top-byte product out of int. Without it, a top byte of
            // 0x80 or more would overflow int and make Convert.ToUInt32 throw.
            if (Convert.ToUInt32((uint)_pcanReceivedBytes[0] * 16777216 + _pcanReceivedBytes[1] * 65536 + _pcanReceivedBytes[2] * 256 + _pcanReceivedBytes[3]) != _localPcanCheck) { return null; }
            if (Convert.ToUInt32((uint)_pcanReceivedBytes[4] * 16777216 + _pcanReceivedBytes[5] * 65536 + _pcanReceivedBytes[6] * 256 + _pcanReceivedBytes[7]) != _remotePcanCheck) { return null; }

            byte[] pcanCmdBytes = new byte[_pcanReceivedBytes.Length - 8];
            // Everything after the 8-byte header is ASCII hex text and is turned back into bytes
            // before the protocol check.
            Array.Copy(_pcanReceivedBytes, 8, pcanCmdBytes, 0, pcanCmdBytes.Length);
            return ProtocolCheck.GetAnswerBytes(ToByteArray(pcanCmdBytes), false, _skipSeqNumCheck);
        }

        internal static int GetExpectedLength(byte[] _pcanReceivedBytes)
        {
            // Fewer than 16 bytes (8 header bytes plus at least 8 text characters) means the
            // length cannot be known yet; -1 signals this.
            if (_pcanReceivedBytes.Length < 16 /*PCAN header and answer hex chars*/) { return -1; }

            byte[] pcanCmdBytes = new byte[_pcanReceivedBytes.Length - 8];
            Array.Copy(_pcanReceivedBytes, 8, pcanCmdBytes, 0, pcanCmdBytes.Length);

            // The result counts text characters: two per byte, plus 4 and 4 more. Example: an
            // expected length of 10 gives 10 * 2 + 8 = 28.
            return (ProtocolCheck.GetExpectedLength(ToByteArray(pcanCmdBytes), false) * 2 + 4 + 4 /*space and crc hex chars*/);
        }

        /// <summary>
        /// Converts bytes to ascii printable format
        /// </summary>
        /// <param name="_bArray">Bytes to convert</param>
        /// <returns>Ascii printable bytes</returns>
        internal static byte[] FromByteArray(byte[] _bArray)
        {
            return AsciiConverter.ToByteArray(HexConverter.FromByteArray(_bArray));
        }


        /// <summary>
        /// Converts ascii bytes to byte array form.
        /// Ex. 0x0A,0x0B,0x0C,0x0D is converted to 0xA,0xB,0xC,0xD
        /// </summary>
        /// <param name="_asciiBytes">Ascii hex string bytes to convert</param>
        /// <returns>Byte array</returns>
        internal static byte[] ToByteArray(byte[] _asciiBytes)
        {
            // Inverse of FromByteArray. Both directions must stay matched, since one encodes sent
            // commands and the other decodes answers.
            return HexConverter.ToByteArray(AsciiConverter.FromByteArray(_asciiBytes));
        }
    }
}
