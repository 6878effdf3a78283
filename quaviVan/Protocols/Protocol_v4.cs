using System;
using quaviVan.Utils.HelperFunctions;

namespace quaviVan.Protocols
{
    /// <summary>
    /// A v4 telegram is: start byte, sequence number, 16-bit big-endian length, command group,
    /// payload, CRC. The CRC covers the sequence number, so changing the sequence number means
    /// recomputing the CRC.
    /// </summary>
    internal class Protocol_v4
    {
        #region --- v4 protocol constants

        /// <summary>
        /// Fixed bytes of the v4 protocol telegram
        /// </summary>
        internal enum ProtocolConstants
        {
            /// <summary>
            /// First byte of every v4 telegram (v4 protocol ID)
            /// </summary>
            StartByte = 2
        }

        /// <summary>
        /// Answer lengths of the v4 protocol
        /// </summary>
        internal enum AnswerResponseLength
        {
            /// <summary>
            /// Header bytes needed before the answer length is known: protocol, sequence number, length (2 bytes)
            /// </summary>
            NoLrcNoData = 4
        }

        /// <summary>
        /// Result byte values of v4 answers
        /// </summary>
        internal enum Status
        {
            /// <summary>
            /// Command executed successfully
            /// </summary>
            OK = 0x00,

            /// <summary>
            /// No tag in the field
            /// </summary>
            NoTAG = 0x24
        }

        #endregion

        #region --- building v4 protocol telegram

        /// <summary>
        /// Gets telegram to send in v4 protocol
        /// Message structure: v4 protocol / len./ command / CRC
        /// </summary>
        /// <param name="_cmdGroup">ZENDENIX command group byte</param>
        /// <param name="_cmds">ZENDENIX command bytes to send</param>
        /// <param name="_params">Optional parameter bytes</param>
        /// <param name="_data">Data bytes</param>
        /// <returns></returns>
        internal static byte[] GetCommandToSend(byte _cmdGroup, byte[] _cmds, byte[] _params, byte[] _data = null)
        {
            // Example: 1 command byte and 2 parameter bytes give 5 + 1 + 2 + 2 = 10 bytes.
            int _cmdLength =  
                          /*protocol and seq. number, length (2 bytes), command group */
                          2 + 2 + 1
                          + (_cmds != null ? _cmds.Length : 0)
                          + (_params != null ? _params.Length : 0)
                          + (_data != null ? _data.Length : 0)
                          + 2 /*CRC*/;

            byte[] cmdToSend = new byte[_cmdLength];
            cmdToSend[0] = (byte) ProtocolConstants.StartByte;
            // Byte 1 is the sequence number slot. GetCmdWithUpdatedSeqNum writes the current
            // number there and recomputes the CRC.
            cmdToSend[1] = 0x44;

            // The length field counts everything after the 4-byte header, CRC included: 10 - 4 = 6
            // in the example above. It spans two big-endian bytes, so payloads above 255 bytes
            // still fit.
            int _dataLength = _cmdLength - 4;
            cmdToSend[2] = (byte)((_dataLength & 0xFF00)>>8);
            cmdToSend[3] = (byte)(_dataLength & 0xFF);
            cmdToSend[4] = _cmdGroup;

            int currIdx = 5;

            if (_cmds != null)
            {
                foreach (byte cmd in _cmds)
                {
                    cmdToSend[currIdx] = cmd;
                    currIdx++;
                }
            }
            if (_params != null)
            {
                foreach (byte param in _params)
                {
                    cmdToSend[currIdx] = param;
                    currIdx++;
                }
            }
            if (_data != null)
            {
                foreach (byte d in _data)
                {
                    cmdToSend[currIdx] = d;
                    currIdx++;
                }
            }

            // The CRC must be written last, because it covers every byte before it, including the
            // sequence number.
            SetCRC(cmdToSend);
            return cmdToSend;
        }

        /// <summary>
        /// Sets CRC16 checksum to given index
        /// </summary>
        /// <param name="_data">Data saved in array</param>
        internal static void SetCRC(byte[] _data)
        {
            byte[] dataWithoutCrc = new byte[_data.Length - 2];
            Array.Copy(_data, dataWithoutCrc, dataWithoutCrc.Length);

            byte[] crcBytes = CRC16.GetCRC16(dataWithoutCrc, false);
            _data[_data.Length - 2] = crcBytes[0];
            _data[_data.Length - 1] = crcBytes[1];
        }

        /// <summary>
        /// Adds Sequence number. Has to be implemented in the command sending function
        /// </summary>
        /// <param name="_cmdBytes">Command byte array to send</param>
        /// <returns>Command with sequence number</returns>
        internal static byte[] GetCmdWithUpdatedSeqNum(byte[] _cmdBytes)
        {
            // Only telegrams that start with the v4 start byte and are longer than 7 bytes
            // qualify. A 7-byte telegram holding only the command group returns null. The passed
            // array is changed in place and returned.
            if (_cmdBytes[0] == (byte) ProtocolConstants.StartByte && _cmdBytes.Length > 7)
            {
                byte[] cmdWithSeqNum = _cmdBytes;
                Globals.IncrementSeqNum();
                cmdWithSeqNum[1] = Globals.SeqNum;
                // The sequence number lies inside the CRC range, so the CRC has to be recomputed
                // after writing it.
                SetCRC(cmdWithSeqNum);

                return cmdWithSeqNum;
            }
            return null;
        }

        #endregion

        #region --- processing answer telegram

        /// <summary>
        /// Checks if received checksum can be verified
        /// </summary>
        /// <param name="_data">Data saved in array</param>
        /// <returns>True when checksum is OK</returns>
        internal static bool CheckCRC(byte[] _data)
        {
            // Must match the byte order of SetCRC. An answer shorter than 2 bytes throws.
            byte[] dataWithoutCrc = new byte[_data.Length - 2];
            Array.Copy(_data, dataWithoutCrc, dataWithoutCrc.Length);

            byte[] crcBytes = CRC16.GetCRC16(dataWithoutCrc, false);
            if (crcBytes[0] != _data[_data.Length - 2]) return false;
            if (crcBytes[1] != _data[_data.Length - 1]) return false;

            return true;
        }

        /// <summary>
        /// Gets result information byte from given answer
        /// </summary>
        /// <param name="_answerBytes">Correct answer bytes received</param>
        /// <returns>Status byte value of the answer</returns>
        public static int GetResultByte(byte[] _answerBytes)
        {
            if (CheckCRC(_answerBytes))
            {
                // In answers, index 4 holds the result byte, right after the length field. A CRC
                // mismatch yields 0x3F.
                return _answerBytes[4];
            }
            return 0x3F; //communication error
        }

        /// <summary>
        /// Gets data from answer
        /// </summary>
        /// <param name="_answerBytes">Data received</param>
        /// <returns>Data bytes extracted from answer received. Null if data is not in correct (v4) format</returns>
        public static byte[] GetDataBytes(byte[] _answerBytes)
        {
            if (CheckCRC(_answerBytes))
            {
                // Data follows the result byte, starting at index 5. Its length is the length
                // field minus 2 CRC bytes and minus the result byte. Example: a length field of
                // 0x0005 gives 2 data bytes at 5 and 6, the CRC at 7 and 8, and 9 bytes in total.
                byte[] dataBytes = new byte[GetDataLength(_answerBytes)];
                Array.Copy(_answerBytes, 5, dataBytes, 0, dataBytes.Length);
                return dataBytes;
            }
            return null;
        }

        /// <summary>
        /// Gets data length from the answer bytes
        /// </summary>
        /// <param name="_answerBytes">Bytes from which data length information needs to be read</param>
        /// <returns>Length of the data received</returns>
        private static int GetDataLength(byte[] _answerBytes) { return ((_answerBytes[2]<<8) + _answerBytes[3]) - 2 /*CRC*/ - 1 /*info byte*/; }

        #endregion
    }
}
