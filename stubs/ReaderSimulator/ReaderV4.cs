// Stand-in for the reader hardware: UHF reader speaking the v4 protocol (InterfaceType 868).
using System;
using System.Collections.Generic;

namespace ReaderSimulator
{
    /// <summary>
    /// Simulated UHF reader (v4 protocol) with EPC tags in its field.
    /// Answers what the library's DOC path sends (Reader_v4, Scan_v4, ISO18000_6_v4, ReadWrite_v4).
    /// Its configuration EEPROM (ReaderConfigMemory) answers the requests of DocInterfaceControl.ReaderFunctions.
    /// Requests it does not simulate get no answer.
    /// </summary>
    internal class ReaderV4 : IReaderStandIn
    {
        #region --- status bytes, command groups and commands (v4 protocol)

        private const byte STATUS_OK = 0x00;

        /// <summary>
        /// No tag in range (ResultCodeList_v4.NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK):
        /// ISO18000_6_v4 returns null / false on it
        /// </summary>
        private const byte STATUS_NO_TAG = 0x24;

        private const byte GROUP_READER = 0x10;
        private const byte GROUP_UHF = 0x30;

        private const byte CMD_READER_INFORMATION = 0x10;
        private const byte CMD_READER_Q = 0x1A;
        private const byte CMD_READER_ANTENNA = 0x22;
        private const byte CMD_READER_HARDWARE_INFORMATION = 0x28;
        private const byte CMD_READER_TIME_DATE = 0x36;
        private const byte CMD_READER_DATA_MEMORY = 0x2C;

        private const byte CMD_UHF_READ_EPC = 0x10;
        private const byte CMD_UHF_READ_WORDS = 0x12;
        private const byte CMD_UHF_WRITE_WORD = 0x14;
        private const byte CMD_UHF_READ_TEMPERATURE = 0xB0;
        private const byte CMD_UHF_DIRECT = 0xD4;

        /// <summary>
        /// ISO18000-6C direct command types (ISO18000_6_v4.ExecuteDirectCommand): open a tag by its EPC, close it,
        /// read words, write a word (with the handle the open gave)
        /// </summary>
        private const byte DIRECT_OPEN = 0x00, DIRECT_CLOSE = 0x01, DIRECT_READ = 0xA1, DIRECT_WRITE = 0xA2;

        /// <summary>
        /// Parameter "set"
        /// </summary>
        private const byte PARAM_SET = 0x00;

        /// <summary>
        /// Parameter "get"
        /// </summary>
        private const byte PARAM_GET = 0x01;

        /// <summary>
        /// Read EPC: first parameter byte asking for the antenna number in each record
        /// </summary>
        private const byte READ_EPC_ANTENNA = 0x09;

        /// <summary>
        /// Read EPC option bits: PC in each record, RSSI in each record, select filter follows
        /// </summary>
        private const byte READ_EPC_PC = 0x01, READ_EPC_RSSI = 0x04, READ_EPC_FILTER = 0x08;

        #endregion

        /// <summary>
        /// Reader information answer (ReaderIDInfo): ID 654321 (3 bytes, low first; reserved byte 0x80 marks the 3 byte ID),
        /// hardware 41.01, firmware 04.12
        /// </summary>
        private static readonly byte[] READER_ID = { 0xF1, 0xFB, 0x09, 0x41, 0x01, 0x04, 0x12, 0x80 };

        /// <summary>
        /// Hardware information answer (HardwareInfo): device type 41 01, hardware 41.01, firmware 04.12.03,
        /// protocol 4.1, one ASIC (ASICInfo: index 0, frequency bytes 84 01 = UHF, 868 MHz EU; ASIC 1 = UHF; chip version 10 02)
        /// </summary>
        private static readonly byte[] HARDWARE_INFO = { 0x41, 0x01, 0x41, 0x01, 0x04, 0x12, 0x03, 0x04, 0x01, 0x06, 0x00, 0x84, 0x01, 0x01, 0x10, 0x02 };

        /// <summary>
        /// Q value of the inventory
        /// </summary>
        private const byte Q_VALUE = 4;

        /// <summary>
        /// Antenna information answer (SelectedAntennaInfo): 2 antennas, antennas 0 and 1 selected (mask low byte, high byte)
        /// </summary>
        private static readonly byte[] ANTENNA_INFO = { 0x02, 0x03, 0x00 };

        /// <summary>
        /// Handle the reader gives a tag opened by a direct command
        /// </summary>
        private static readonly byte[] DIRECT_HANDLE = { 0x5A, 0xC3 };

        private readonly ReaderConfigMemory mConfigMemory = new ReaderConfigMemory();
        private readonly List<EpcTag> mTags;
        private readonly TelidSensorTag mSensorTag;

        /// <summary>
        /// Tag opened by a direct command, null if none
        /// </summary>
        private EpcTag mOpenTag;

        /// <summary>
        /// Date and time as last set (Reader_v4.SetDateTime): 7 BCD bytes (UTC), then with a UTC offset its sign (0 or 0xFF),
        /// hours and minutes. The clock does not run.
        /// </summary>
        private byte[] mTimeDate;

        /// <summary>
        /// The reader's data memory (Reader_v4.WriteMPCMemory, ReadMPCMemory), addresses 0x00 to 0x7F
        /// </summary>
        private readonly byte[] mDataMemory = new byte[0x80];

        /// <summary>
        /// Creates the reader
        /// </summary>
        /// <param name="_tags">Tags in the field (may be empty)</param>
        /// <param name="_sensorTag">TELID sensor tag, added to the tags in the field; null for none</param>
        internal ReaderV4(List<EpcTag> _tags, TelidSensorTag _sensorTag = null)
        {
            mTags = _tags;
            mSensorTag = _sensorTag;
            if (_sensorTag != null)
            {
                mTags.Add(_sensorTag.UhfTag);
            }
        }

        /// <summary>
        /// Answers all complete requests
        /// </summary>
        /// <param name="_received">Bytes received and not yet used</param>
        /// <returns>Answer bytes</returns>
        public byte[] Process(List<byte> _received)
        {
            return Frames.AnswerAll(_received, Answer);
        }

        /// <summary>
        /// Answer to the v4 hardware-information request (Reader_v4.GetHardwareInformation); also used by the HF reader
        /// </summary>
        /// <param name="_request">Request telegram</param>
        /// <param name="_hardwareInfo">Hardware information of the reader</param>
        /// <returns>Answer telegram, null if the request is a different one</returns>
        internal static byte[] AnswerHardwareInfo(byte[] _request, byte[] _hardwareInfo)
        {
            byte[] payload = Frames.GetPayload(_request);
            if (_request[0] == Frames.START_V4 && _request[4] == GROUP_READER && payload[0] == CMD_READER_HARDWARE_INFORMATION)
            {
                return Frames.AnswerV4(_request, STATUS_OK, _hardwareInfo);
            }
            return null;
        }

        /// <summary>
        /// Answer to one request. v4 commands: command byte, 0xFF, parameters, data.
        /// </summary>
        /// <param name="_request">Request telegram</param>
        /// <returns>Answer telegram, null if not simulated</returns>
        private byte[] Answer(byte[] _request)
        {
            if (mConfigMemory.Answer(_request) is byte[] configAnswer)
            {
                return configAnswer;
            }
            if (_request[0] != Frames.START_V4)
            {
                return null;
            }
            byte[] payload = Frames.GetPayload(_request);

            if (_request[4] == GROUP_READER)
            {
                switch (payload[0])
                {
                    case CMD_READER_INFORMATION:
                        return Frames.AnswerV4(_request, STATUS_OK, READER_ID);
                    case CMD_READER_HARDWARE_INFORMATION:
                        return AnswerHardwareInfo(_request, HARDWARE_INFO);
                    case CMD_READER_Q:
                        return payload[2] == PARAM_GET ? Frames.AnswerV4(_request, STATUS_OK, new byte[] { Q_VALUE }) : null;
                    case CMD_READER_ANTENNA:
                        return payload[2] == PARAM_GET ? Frames.AnswerV4(_request, STATUS_OK, ANTENNA_INFO) : null;
                    case CMD_READER_TIME_DATE:
                        return AnswerTimeDate(_request, payload);
                    case CMD_READER_DATA_MEMORY:
                        return AnswerDataMemory(_request, payload);
                }
            }
            else if (_request[4] == GROUP_UHF)
            {
                switch (payload[0])
                {
                    case CMD_UHF_READ_EPC:
                        return AnswerReadEpc(_request, payload);
                    case CMD_UHF_READ_WORDS:
                        return AnswerReadWords(_request, payload);
                    case CMD_UHF_WRITE_WORD:
                        return AnswerWriteWord(_request, payload);
                    case CMD_UHF_READ_TEMPERATURE:
                        return AnswerReadTemperature(_request, payload);
                    case CMD_UHF_DIRECT:
                        return AnswerDirect(_request, payload);
                }
            }
            return null;
        }

        /// <summary>
        /// Inventory (ISO18000_6_v4.ReadEPCCodes_Bytes, ReadEpc_PcEpc_Bytes, ReadEpc_AntennaPcEpc_Bytes, ReadEpc_AntennaPcEpcRssi_Bytes).
        /// Parameters: [0x09 for antenna numbers,] 0x01 (get)[, option bits]. Answer data: number of tags, then per tag
        /// record length | [antenna] | [PC (2)] | EPC | [RSSI (signed dBm)].
        /// </summary>
        /// <param name="_request">Request telegram</param>
        /// <param name="_payload">Request payload</param>
        /// <returns>Answer telegram, null for a filtered inventory (not simulated)</returns>
        private byte[] AnswerReadEpc(byte[] _request, byte[] _payload)
        {
            int index = 2;
            bool withAntenna = _payload[index] == READ_EPC_ANTENNA;
            if (withAntenna)
            {
                index++;
            }
            index++;
            byte options = index < _payload.Length ? _payload[index] : (byte)0;
            if ((options & READ_EPC_FILTER) != 0)
            {
                return null;
            }
            if (mTags.Count == 0)
            {
                return Frames.AnswerV4(_request, STATUS_NO_TAG, null);
            }

            List<byte> data = new List<byte> { (byte)mTags.Count };
            foreach (EpcTag tag in mTags)
            {
                List<byte> record = new List<byte>();
                if (withAntenna)
                {
                    record.Add(tag.Antenna);
                }
                if ((options & READ_EPC_PC) != 0)
                {
                    record.AddRange(tag.GetPc());
                }
                record.AddRange(tag.GetEpc());
                if ((options & READ_EPC_RSSI) != 0)
                {
                    record.Add((byte)tag.Rssi);
                }
                data.Add((byte)record.Count);
                data.AddRange(record);
            }
            return Frames.AnswerV4(_request, STATUS_OK, data.ToArray());
        }

        /// <summary>
        /// Read words (ISO18000_6_v4.ReadWords). Parameters: session, bank, word address (3 bytes, high first), number of words;
        /// data: EPC of the tag. Answer data: the words.
        /// </summary>
        /// <param name="_request">Request telegram</param>
        /// <param name="_payload">Request payload</param>
        /// <returns>Answer telegram</returns>
        private byte[] AnswerReadWords(byte[] _request, byte[] _payload)
        {
            EpcTag tag = FindTag(_payload, 8);
            byte[] words = tag != null ? tag.ReadWords(_payload[3], GetWordAddress(_payload), _payload[7]) : null;
            return Frames.AnswerV4(_request, words != null ? STATUS_OK : STATUS_NO_TAG, words);
        }

        /// <summary>
        /// Write word (ISO18000_6_v4.WriteWord). Parameters: session, bank, word address (3 bytes, high first), high byte, low byte;
        /// data: EPC of the tag.
        /// </summary>
        /// <param name="_request">Request telegram</param>
        /// <param name="_payload">Request payload</param>
        /// <returns>Answer telegram</returns>
        private byte[] AnswerWriteWord(byte[] _request, byte[] _payload)
        {
            EpcTag tag = FindTag(_payload, 9);
            bool written = tag != null && tag.WriteWord(_payload[3], GetWordAddress(_payload), _payload[7], _payload[8]);
            return Frames.AnswerV4(_request, written ? STATUS_OK : STATUS_NO_TAG, null);
        }

        /// <summary>
        /// Read temperature (ISO18000_6_v4.ReadTemperature). Parameters: 0x01, temperature sensor type (1..4), 0x00 for types 2 and 4;
        /// data: EPC of the tag. Answer data: the raw temperature (2 bytes) of the TELID sensor tag.
        /// </summary>
        /// <param name="_request">Request telegram</param>
        /// <param name="_payload">Request payload</param>
        /// <returns>Answer telegram</returns>
        private byte[] AnswerReadTemperature(byte[] _request, byte[] _payload)
        {
            int type = _payload[3];
            EpcTag tag = FindTag(_payload, type == 2 || type == 4 ? 5 : 4);
            byte[] raw = mSensorTag != null && tag == mSensorTag.UhfTag ? mSensorTag.GetUhfMeasurement(type) : null;
            return Frames.AnswerV4(_request, raw != null ? STATUS_OK : STATUS_NO_TAG, raw);
        }

        /// <summary>
        /// Time and date (Reader_v4.SetDateTime, GetDateTime_UTC). Set: 7 BCD bytes (UTC)[, sign, hours, minutes of the UTC offset];
        /// an offset of more than 23 hours or 59 minutes is refused (no answer). Get: the bytes set.
        /// </summary>
        /// <param name="_request">Request telegram</param>
        /// <param name="_payload">Request payload</param>
        /// <returns>Answer telegram, null for a refused set or a get before any set</returns>
        private byte[] AnswerTimeDate(byte[] _request, byte[] _payload)
        {
            if (_payload[2] != PARAM_SET)
            {
                return mTimeDate != null ? Frames.AnswerV4(_request, STATUS_OK, mTimeDate) : null;
            }
            if (_payload.Length >= 13 && (_payload[11] > 23 || _payload[12] > 59))
            {
                return null;
            }
            mTimeDate = new byte[_payload.Length - 3];
            Array.Copy(_payload, 3, mTimeDate, 0, mTimeDate.Length);
            return Frames.AnswerV4(_request, STATUS_OK, null);
        }

        /// <summary>
        /// Data memory (Reader_v4.WriteMPCMemory, ReadMPCMemory). Parameters: 0x00 write or 0x01 read, address (3 bytes, high first),
        /// number of bytes to read; data: the bytes to write. Answer data of a read: the bytes.
        /// </summary>
        /// <param name="_request">Request telegram</param>
        /// <param name="_payload">Request payload</param>
        /// <returns>Answer telegram, null for other operations or bytes beyond the memory</returns>
        private byte[] AnswerDataMemory(byte[] _request, byte[] _payload)
        {
            int address = (_payload[3] << 16) + (_payload[4] << 8) + _payload[5];
            int length = _payload[2] == PARAM_SET ? _payload.Length - 7 : _payload[6];
            if (_payload[2] > PARAM_GET || address + length > mDataMemory.Length)
            {
                return null;
            }
            if (_payload[2] == PARAM_GET)
            {
                byte[] read = new byte[length];
                Array.Copy(mDataMemory, address, read, 0, length);
                return Frames.AnswerV4(_request, STATUS_OK, read);
            }
            Array.Copy(_payload, 7, mDataMemory, address, length);
            return Frames.AnswerV4(_request, STATUS_OK, null);
        }

        /// <summary>
        /// ISO18000-6C direct command (ISO18000_6_v4.ExecuteDirectCommand). Parameters: 0x00, type; data by type:
        /// open: EPC of the tag -> answer data: handle (2); close: nothing;
        /// read: handle (2), bank, word address (4 bytes, high first), number of words (2 bytes, high first) -> handle, the words;
        /// write: handle (2), bank, word address (4 bytes, high first), high byte, low byte -> handle.
        /// The access with a password (0xA3) is not simulated.
        /// </summary>
        /// <param name="_request">Request telegram</param>
        /// <param name="_payload">Request payload</param>
        /// <returns>Answer telegram, null if not simulated</returns>
        private byte[] AnswerDirect(byte[] _request, byte[] _payload)
        {
            byte type = _payload[3];
            if (type == DIRECT_OPEN)
            {
                mOpenTag = FindTag(_payload, 4);
                return Frames.AnswerV4(_request, mOpenTag != null ? STATUS_OK : STATUS_NO_TAG, mOpenTag != null ? DIRECT_HANDLE : null);
            }
            if (type == DIRECT_CLOSE)
            {
                mOpenTag = null;
                return Frames.AnswerV4(_request, STATUS_OK, null);
            }
            if (type != DIRECT_READ && type != DIRECT_WRITE)
            {
                return null;
            }
            bool open = mOpenTag != null && _payload[4] == DIRECT_HANDLE[0] && _payload[5] == DIRECT_HANDLE[1];
            int address = (_payload[7] << 24) + (_payload[8] << 16) + (_payload[9] << 8) + _payload[10];
            if (type == DIRECT_READ)
            {
                byte[] words = open ? mOpenTag.ReadWords(_payload[6], address, (_payload[11] << 8) + _payload[12]) : null;
                if (words == null)
                {
                    return Frames.AnswerV4(_request, STATUS_NO_TAG, null);
                }
                byte[] data = new byte[2 + words.Length];
                Array.Copy(DIRECT_HANDLE, data, 2);
                Array.Copy(words, 0, data, 2, words.Length);
                return Frames.AnswerV4(_request, STATUS_OK, data);
            }
            bool written = open && mOpenTag.WriteWord(_payload[6], address, _payload[11], _payload[12]);
            return Frames.AnswerV4(_request, written ? STATUS_OK : STATUS_NO_TAG, written ? DIRECT_HANDLE : null);
        }

        /// <summary>
        /// Word address of a read or write request (3 bytes after session and bank)
        /// </summary>
        /// <param name="_payload">Request payload</param>
        /// <returns>Word address</returns>
        private static int GetWordAddress(byte[] _payload)
        {
            return (_payload[4] << 16) + (_payload[5] << 8) + _payload[6];
        }

        /// <summary>
        /// Finds the tag whose EPC is at the end of the request payload; without an EPC the first tag
        /// </summary>
        /// <param name="_payload">Request payload</param>
        /// <param name="_epcIndex">Index of the EPC in the payload</param>
        /// <returns>The tag, null if none</returns>
        private EpcTag FindTag(byte[] _payload, int _epcIndex)
        {
            byte[] epc = new byte[_payload.Length - _epcIndex];
            Array.Copy(_payload, _epcIndex, epc, 0, epc.Length);
            foreach (EpcTag tag in mTags)
            {
                if (epc.Length == 0 || tag.HasEpc(epc))
                {
                    return tag;
                }
            }
            return null;
        }
    }
}
