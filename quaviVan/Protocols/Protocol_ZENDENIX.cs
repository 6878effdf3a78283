using System;
using quaviVan.Utils.HelperFunctions;

namespace quaviVan.Protocols
{
    /// <summary>
    /// Zendenix protocol constants and functions
    /// </summary>
    internal class Protocol_ZENDENIX
    {
        #region --- ZENDENIX protocol constants

        /// <summary>
        /// Result byte values of ZENDENIX answers
        /// </summary>
        internal enum Status
        {
            /// <summary>
            /// Command executed successfully
            /// </summary>
            OK = 0x00
        }

        #endregion

        #region --- Sending command in ZENDENIX protocol telegram

        internal static byte[] GetCommandToSend(byte _cmdGroup, byte[] _cmds, byte[] _params, byte[] _data)
        {
            // Total size is the length byte, the command group, the payload and 2 CRC bytes.
            // Example: 1 command byte and 2 parameter bytes give 2 + 1 + 2 + 2 = 7 bytes, so the
            // length byte is 6.
            int _length = 2 //Lenght and CMD group bytes
                          + (_cmds != null ? _cmds.Length : 0)
                          + (_params != null ? _params.Length : 0)
                          + (_data != null ? _data.Length : 0)
                          + 2 /*CRC*/;

            byte[] cmdToSend = new byte[_length];
            //Length byte doesn't include the length byte itself
            cmdToSend[0] = (byte)(_length - 1);
            cmdToSend[1] = _cmdGroup;

            int currIdx = 2;

            // The payload order is fixed: command bytes, then parameters, then data. A null part
            // adds nothing.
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

            // The CRC must be written last, because it covers every byte before it.
            SetCRC(cmdToSend);
            return cmdToSend;
        }

        /// <summary>
        /// Sets CRC16 checksum to given index in ZENDENIX format
        /// </summary>
        /// <param name="_data">Data saved in array</param>
        internal static void SetCRC(byte[] _data)
        {
            // ZENDENIX stores the two CRC bytes swapped relative to the 3000 and v4 formats.
            // CheckCRC must read them in the same swapped order.
            byte[] dataWithoutCrc = new byte[_data.Length - 2];
            Array.Copy(_data, dataWithoutCrc, dataWithoutCrc.Length);

            byte[] crcBytes = CRC16.GetCRC16(dataWithoutCrc, false);
            _data[_data.Length - 2] = crcBytes[1];
            _data[_data.Length - 1] = crcBytes[0];
        }

        #endregion

        #region --- Processing answer bytes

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
            if (crcBytes[1] != _data[_data.Length - 2]) return false;
            if (crcBytes[0] != _data[_data.Length - 1]) return false;

            return true;
        }

        /// <summary>
        /// Gets result information byte from given answer
        /// </summary>
        /// <param name="_answerBytes">Correct answer bytes received</param>
        /// <returns>Status byte value of the answer</returns>
        internal static int GetResultByte(byte[] _answerBytes)
        {
            // Answers carry the result at index 2, after the length byte and the command group. A
            // CRC mismatch yields 0x3F.
            if (CheckCRC(_answerBytes))
            {
                return _answerBytes[2];
            }
            return 0x3F; //communication error
        }

        /// <summary>
        /// Gets data from answer
        /// </summary>
        /// <param name="_answerBytes">Data received</param>
        /// <returns>Data bytes extracted from answer received. Null if data is not in correct (ZENDENIX) format</returns>
        internal static byte[] GetDataBytes(byte[] _answerBytes)
        {
            if (CheckCRC(_answerBytes))
            {
                // Byte 0 counts every byte except itself: command group, result, data and 2 CRC
                // bytes. So the data length is byte 0 minus 4. Example: byte 0 = 7 gives 3 data
                // bytes at indices 3 to 5 and the CRC at 6 and 7. A value below 4 gives a negative
                // size and throws.
                byte[] dataBytes = new byte[GetDataLength(_answerBytes)];
                Array.Copy(_answerBytes, 3, dataBytes, 0, dataBytes.Length);
                return dataBytes;
            }
            return null;
        }

        /// <summary>
        /// Gets data length from the answer bytes
        /// </summary>
        /// <param name="_answerBytes">Bytes from which data length information needs to be read</param>
        /// <returns>Length of the data received</returns>
        internal static int GetDataLength(byte[] _answerBytes) { return _answerBytes[0] - 4; }

        #endregion
    }
}
