// Stand-in for the reader hardware: the reader's configuration EEPROM and the requests that read and write it.
using System;

namespace ReaderSimulator
{
    /// <summary>
    /// Configuration EEPROM of a simulated reader, used by the HF (3000) and the UHF (v4) reader alike:
    /// DocInterfaceControl.ReaderFunctions sends the 3000 EEPROM requests (Reader_3000) and the v4 StopScript to either reader,
    /// and the v4 EEPROM requests (Reader_v4) for the custom memory of a v4 reader.
    /// Layout as the library uses it: 0x00..0x3F general parameters (0x1E = reader mode, 0 DOC / 1 SPC),
    /// 0x40..0x7F Bluetooth parameters, 0x800 custom memory (number of bytes, then the bytes),
    /// 0x1000..0x127F script (CRC, script bytes, name in the last 16 bytes at 0x1270).
    /// Starts erased to 0: DOC mode, no script, no custom bytes.
    /// </summary>
    internal class ReaderConfigMemory
    {
        #region --- commands (3000 and v4 protocol)

        private const byte STATUS_OK = 0x00;

        /// <summary>
        /// 3000 EEPROM commands (Reader_3000): write / read one byte at a one byte address,
        /// write bytes / read a number of bytes at a 3 byte address (high first)
        /// </summary>
        private const byte CMD_WRITE_EEPROM = 0xF9, CMD_READ_EEPROM = 0xFA, CMD_WRITE_EEPROM_EXT = 0xE2, CMD_READ_EEPROM_EXT = 0xE3;

        /// <summary>
        /// 3000 sleep command (Reader_3000.SetSleepOn), used to restart the reader
        /// </summary>
        private const byte CMD_SLEEP = 0xF3;

        private const byte GROUP_READER_V4 = 0x10;

        /// <summary>
        /// v4 EEPROM command (Reader_v4.WriteEEPROM/ReadEEPROM): 0x00 set / 0x01 get, controller, 3 byte address (high first),
        /// for a get the number of bytes; for a set the bytes follow
        /// </summary>
        private const byte CMD_V4_CONFIG_EEPROM = 0x24;

        /// <summary>
        /// v4 stop script command (Reader_v4.StopScript)
        /// </summary>
        private const byte CMD_V4_STOP_SCRIPT = 0x38;

        private const byte PARAM_V4_SET = 0x00;

        #endregion

        private const int EEPROM_SIZE = 0x2000;

        private readonly byte[] mEeprom = new byte[EEPROM_SIZE];

        /// <summary>
        /// Answer to a request for the configuration EEPROM
        /// </summary>
        /// <param name="_request">Request telegram (3000 or v4)</param>
        /// <returns>Answer telegram, null if the request is not one of these or its address is outside the EEPROM</returns>
        internal byte[] Answer(byte[] _request)
        {
            byte[] payload = Frames.GetPayload(_request);
            if (_request[0] == Frames.START_3000)
            {
                switch (_request[1])
                {
                    case CMD_READ_EEPROM:
                        return Frames.Answer3000(STATUS_OK, new byte[] { mEeprom[payload[0]] });
                    case CMD_WRITE_EEPROM:
                        mEeprom[payload[0]] = payload[1];
                        return Frames.Answer3000(STATUS_OK, null);
                    case CMD_READ_EEPROM_EXT:
                        byte[] bytes = Read(GetAddress(payload, 0), payload[3]);
                        return bytes != null ? Frames.Answer3000(STATUS_OK, bytes) : null;
                    case CMD_WRITE_EEPROM_EXT:
                        return Write(GetAddress(payload, 0), payload, 3) ? Frames.Answer3000(STATUS_OK, null) : null;
                    case CMD_SLEEP:
                        return Frames.Answer3000(STATUS_OK, null);
                }
            }
            else if (_request[0] == Frames.START_V4 && _request[4] == GROUP_READER_V4)
            {
                switch (payload[0])
                {
                    case CMD_V4_STOP_SCRIPT:
                        return Frames.AnswerV4(_request, STATUS_OK, null);
                    case CMD_V4_CONFIG_EEPROM:
                        if (payload[2] == PARAM_V4_SET)
                        {
                            return Write(GetAddress(payload, 4), payload, 7) ? Frames.AnswerV4(_request, STATUS_OK, null) : null;
                        }
                        byte[] read = Read(GetAddress(payload, 4), payload[7]);
                        return read != null ? Frames.AnswerV4(_request, STATUS_OK, read) : null;
                }
            }
            return null;
        }

        /// <summary>
        /// 3 byte EEPROM address (high first)
        /// </summary>
        /// <param name="_payload">Request payload</param>
        /// <param name="_index">Index of the address</param>
        /// <returns>Address</returns>
        private static int GetAddress(byte[] _payload, int _index)
        {
            return (_payload[_index] << 16) + (_payload[_index + 1] << 8) + _payload[_index + 2];
        }

        /// <summary>
        /// Reads EEPROM bytes
        /// </summary>
        /// <param name="_address">First address</param>
        /// <param name="_count">Number of bytes</param>
        /// <returns>The bytes, null if they are not all inside the EEPROM</returns>
        private byte[] Read(int _address, int _count)
        {
            if (_address + _count > mEeprom.Length)
            {
                return null;
            }
            byte[] bytes = new byte[_count];
            Array.Copy(mEeprom, _address, bytes, 0, _count);
            return bytes;
        }

        /// <summary>
        /// Writes the bytes at the end of a request payload into the EEPROM
        /// </summary>
        /// <param name="_address">First address</param>
        /// <param name="_payload">Request payload</param>
        /// <param name="_index">Index of the first byte to write</param>
        /// <returns>False if they are not all inside the EEPROM (nothing written then)</returns>
        private bool Write(int _address, byte[] _payload, int _index)
        {
            int count = _payload.Length - _index;
            if (_address + count > mEeprom.Length)
            {
                return false;
            }
            Array.Copy(_payload, _index, mEeprom, _address, count);
            return true;
        }
    }
}
