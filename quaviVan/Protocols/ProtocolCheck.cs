using quaviVan.ProtocolDefinitions;
using System;

namespace quaviVan.Protocols
{
    /// <summary>
    /// Checks that received data is one complete telegram in the 3000, v4 or ZENDENIX format, with
    /// or without a leading sequence number.
    /// </summary>
    internal class ProtocolCheck
    {
        /// <summary>
        /// Extracts answer bytes from received data
        /// </summary>
        /// <param name="_receivedBytes">The data that has been received</param>
        /// <param name="_isZendenixProtocol">Defines if the protocol needs to be treated as a ZENDENIX protocol</param>
        /// <param name="_skipSeqNumCheck">Defines if sequece number check should be skipped in v4 protocol</param>
        /// <returns>Received bytes that are valid answer bytes. Null if in invalid format </returns>
        internal static byte[] GetAnswerBytes(byte[] _receivedBytes, bool _isZendenixProtocol, bool _skipSeqNumCheck)
        {
            // Shorter data gives null; GetExpectedLength reads up to index 3.
            if (_receivedBytes.Length >= 4 /*minimum answer length*/)
            {
                int expectedLength = GetExpectedLength(_receivedBytes, _isZendenixProtocol);

                //correct length of received bytes
                if (expectedLength > 0 && _receivedBytes.Length == expectedLength)
                {
                    byte[] answerBytes = null;

                    //command might have already been removed from UHF command
                    if (!_isZendenixProtocol && _receivedBytes[0] != (byte) Protocol_v4.ProtocolConstants.StartByte && _receivedBytes[0] != (byte) Protocol_3000.ProtocolConstants.STX)
                    {
                        if (_skipSeqNumCheck || _receivedBytes[0] == Globals.SeqNum)
                        {
                            // For example, 11 received bytes give 10 answer bytes.
                            answerBytes = new byte[expectedLength - 1];
                            Array.Copy(_receivedBytes, 1, answerBytes, 0, answerBytes.Length);
                        }
                    }
                    else //no seqNum or already removed
                    {
                        answerBytes = new byte[expectedLength];
                        Array.Copy(_receivedBytes, answerBytes, answerBytes.Length);
                    }

                    //got hands on possible answer bytes
                    if (answerBytes != null)
                    {
                        if (answerBytes[0] == (byte) Protocol_3000.ProtocolConstants.STX)
                        {
                            if (Protocol_3000.CheckCRC(answerBytes)) return answerBytes;
                        }
                        else if (answerBytes[0] == (byte) Protocol_v4.ProtocolConstants.StartByte)
                        {
                            if (Protocol_v4.CheckCRC(answerBytes))
                            {
                                // In v4 the sequence number sits at index 1, after the start byte.
                                if (_skipSeqNumCheck || _receivedBytes[1] == Globals.SeqNum)
                                {
                                    return answerBytes;
                                }
                            }
                        }
                        else //ZENDENIX protocol or not supported (in LAN case)
                        {
                            // Any other first byte is accepted only as ZENDENIX, and no CRC is
                            // checked.
                            if (_isZendenixProtocol) return answerBytes;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Detects what should be expected answer length
        /// </summary>
        /// <param name="_receivedBytes">Already received data</param>
        /// <param name="_isZendenixProtocol">Defines if the protocol needs to be treated as a ZENDENIX protocol</param>
        /// <returns></returns>
        internal static int GetExpectedLength(byte[] _receivedBytes, bool _isZendenixProtocol)
        {
            // -1 marks an unknown length, which GetAnswerBytes rejects.
            if (_receivedBytes.Length < 4 /*minimum answer length*/) return -1;

            if (_receivedBytes[0] == (byte) Protocol_3000.ProtocolConstants.STX)
            {
                // Byte 2 is the length field and 5 bytes are added, so a length of 5 gives 10
                // bytes.
                return _receivedBytes[2] + 3 + 2;
            }
            // Length = length field + protocol, sequence number and 2 length bytes
            // Length field high byte is shifted 8 bits
            else if (_receivedBytes[0] == (byte) Protocol_v4.ProtocolConstants.StartByte)
            {
                // For example, bytes 0x01 and 0x02 give 258 + 4 = 262.
                return (_receivedBytes[2] * 256 + _receivedBytes[3]) + 4;
            }
            else if (_isZendenixProtocol) //ZENDENIX case
            {
                // For example, a first byte of 7 gives 8 bytes in all.
                return _receivedBytes[0] + 1; //len = received length + to receive length byte
            }
            else if (_receivedBytes[1] == (byte) Protocol_3000.ProtocolConstants.STX /*after sequence number*/)
            {
                // The leading sequence number shifts the 3000 length field to index 3 and adds one
                // byte, so a length of 5 gives 11 bytes.
                return _receivedBytes[3] + /*seq.no., protocol, command group, length*/4 + 2;
            }
            return -1;
        }

    }
}
