using System;
using quaviVan.ProtocolDefinitions;
using quaviVan.Utils.HelperFunctions;

namespace quaviVan.Protocols
{
    /// <summary>
    /// 3000 protocol constants and functions
    /// </summary>
    internal class Protocol_3000
    {
        #region --- 3000 protocol constants

        /// <summary>
        /// Fixed bytes of the 3000 protocol telegram
        /// </summary>
        internal enum ProtocolConstants
        {
            /// <summary>
            /// First byte of every 3000 telegram (3000 protocol ID)
            /// </summary>
            STX = 1
        }

        /// <summary>
        /// Command groups of the 3000 commands
        /// </summary>
        internal enum Command
        {
            /// <summary>
            /// Transparent command (<see cref="CmdGroups_3000.Transparent_RC663"/>)
            /// </summary>
            Transparent = CmdGroups_3000.Transparent_RC663,

            /// <summary>
            /// Reads the EPC of a UHF tag (<see cref="CmdGroups_3000.EM4423_ReadEpc"/>)
            /// </summary>
            Read_UhfEpc = CmdGroups_3000.EM4423_ReadEpc
        }

        /// <summary>
        /// Command groups of the sydaRel-G commands
        /// </summary>
        internal enum CommandList
        {
            /// <summary>
            /// Reads the ROC (<see cref="CmdGroups_3000.sydaRel_G_ReadROC"/>)
            /// </summary>
            ReadROC = CmdGroups_3000.sydaRel_G_ReadROC,

            /// <summary>
            /// Reads a 16 byte block (<see cref="CmdGroups_3000.sydaRel_G_ReadBlock16"/>)
            /// </summary>
            ReadAddr = CmdGroups_3000.sydaRel_G_ReadBlock16,

            /// <summary>
            /// Writes a 16 byte block (<see cref="CmdGroups_3000.sydaRel_G_WriteBlock16"/>)
            /// </summary>
            WriteAddr = CmdGroups_3000.sydaRel_G_WriteBlock16,

            /// <summary>
            /// Sets the lock (protection) bit of a block (<see cref="CmdGroups_3000.sydaRel_G_SetLockBit"/>)
            /// </summary>
            ReadProt = CmdGroups_3000.sydaRel_G_SetLockBit
        }

        /// <summary>
        /// Result byte values of 3000 answers
        /// </summary>
        internal enum ResultList
        {
            /// <summary>
            /// Command executed successfully
            /// </summary>
            OK = 0x00,

            /// <summary>
            /// No tag in the field
            /// </summary>
            NoTags = 0x24,

            /// <summary>
            /// No valid answer (communication error)
            /// </summary>
            AckTimeOutError = 0x3F
        }

        /// <summary>
        /// Result byte values of 3000 answers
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

        /// <summary>
        /// Error codes of the 3000 functions
        /// </summary>
        internal enum ErrorCodes
        {
            /// <summary>
            /// No valid answer (communication error)
            /// </summary>
            NoValidAnswer = 0x3F
        }

        /// <summary>
        /// Tag type codes of the sydaRel-G tags (as used by <see cref="quaviVan.Utils.HF_TagInfo"/>)
        /// </summary>
        internal enum TagTypeList
        {
            /// <summary>
            /// sydaRel-G, 2000 bytes
            /// </summary>
            PreloadedTagType = 0xF3,

            /// <summary>
            /// sydaRel-G, 4000 bytes (blocks above 124 addressed with parameter bit 0x40)
            /// </summary>
            MultiISO_ST = 0xF8
        }

        /// <summary>
        /// System mask bits
        /// </summary>
        internal enum SystemList : uint
        {
            /// <summary>
            /// HF system: sydaRel-G
            /// </summary>
            ISO_High_Freq_mask = 0x00000008,

            /// <summary>
            /// UHF band Europe
            /// </summary>
            BandEuropa = 0x80000000
        }

        #endregion

        #region --- building 3000 protocol telegram

        /// <summary>
        /// Gets telegram to send in 3000 protocol
        /// </summary>
        /// <param name="_cmdGroup">ZENDENIX command group byte</param>
        /// <param name="_cmds">ZENDENIX command bytes to send</param>
        /// <param name="_params">Optional parameter bytes</param>
        /// <param name="_data">Data bytes</param>
        /// <returns></returns>
        internal static byte[] GetCommandToSend(byte _cmdGroup, byte[] _cmds = null, byte[] _params = null, byte[] _data = null)
        {
            // Total size is 3 header bytes (protocol ID, command group, length), plus every
            // payload byte, plus 2 CRC bytes. Example: 1 command byte, 2 parameter bytes and no
            // data give 3 + 1 + 2 + 0 + 2 = 8 bytes.
            int cmdLength = 3 //Protocol_ID, ZENDENIX_Command_group, Length
                          + (_cmds != null ? _cmds.Length : 0)
                          + (_params != null ? _params.Length : 0)
                          + (_data != null ? _data.Length : 0)
                          + 2 /*CRC*/;

            byte[] cmdToSend = new byte[cmdLength];
            cmdToSend[0] = (byte) ProtocolConstants.STX;
            cmdToSend[1] = _cmdGroup;
            // The length byte counts only command, parameter and data bytes: 8 - 5 = 3 in the
            // example above. Being a single byte, it can only represent payloads of up to 255
            // bytes.
            cmdToSend[2] = (byte)(cmdLength - 5); //without protocol ID, command group, length and CRC

            int currIdx = 3;

            // The payload order on the wire is fixed: command bytes, then parameters, then data. A
            // null part adds nothing.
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
        /// Sets CRC16 checksum to given index
        /// </summary>
        /// <param name="_data">Data saved in array</param>
        internal static void SetCRC(byte[] _data)
        {
            // The caller must leave the last two bytes free for the CRC; an array shorter than 2
            // bytes throws. The CRC bytes are stored in the order CRC16 returns them, whereas the
            // ZENDENIX format swaps them.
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
        internal static byte[] GetCmdWithSeqNum(byte[] _cmdBytes)
        {
            // Only telegrams starting with the 3000 protocol ID get a sequence number; anything
            // else returns null. The number is appended after the CRC, so the CRC does not cover
            // it, and the input array is not changed.
            if (_cmdBytes[0] == (byte) ProtocolConstants.STX)
            {
                byte[] cmdWithSeqNum = new byte[_cmdBytes.Length + 1];
                // Incrementing before reading means every call uses a new number.
                Globals.IncrementSeqNum();
                Array.Copy(_cmdBytes, 0, cmdWithSeqNum, 0, _cmdBytes.Length);
                cmdWithSeqNum[_cmdBytes.Length] = Globals.SeqNum;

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
            // Must use the same byte order as SetCRC, or every answer would be rejected. An answer
            // shorter than 2 bytes throws.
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
        internal static int GetResultByte(byte[] _answerBytes)
        {
            // The result byte sits at index 1, right after the protocol ID. A CRC mismatch yields
            // 0x3F, the same value as ResultList.AckTimeOutError, so the caller cannot tell it
            // apart from a device answer carrying that result.
            if (CheckCRC(_answerBytes))
            {
                return _answerBytes[1];
            }
            return (int) ErrorCodes.NoValidAnswer;
        }

        /// <summary>
        /// Gets data from answer
        /// </summary>
        /// <param name="_answerBytes">Data received</param>
        /// <returns>Data bytes extracted from answer received. Null if data is not in correct (3000) format</returns>
        internal static byte[] GetDataBytes(byte[] _answerBytes)
        {
            if (CheckCRC(_answerBytes))
            {
                // Data starts at index 3, and its length comes from byte 2. Example: an answer of
                // ID, result, 2, D0, D1, CRC, CRC yields D0 and D1. A length byte larger than the
                // bytes actually present makes the copy throw.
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
        private static int GetDataLength(byte[] _answerBytes) { return _answerBytes[2]; }

        #endregion

    }
}
