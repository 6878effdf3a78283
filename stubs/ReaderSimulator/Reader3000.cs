// Stand-in for the reader hardware: HF reader speaking the 3000 protocol (InterfaceType 1356).
using System;
using System.Collections.Generic;

namespace ReaderSimulator
{
    /// <summary>
    /// Simulated HF reader (3000 protocol) with at most one ISO15693 tag in its field, and an ISO14443A tag beside it
    /// (Iso14443ATag; identify finds the ISO15693 tag first).
    /// Answers what the library's DOC path sends (Reader_3000, Scan_3000, ISO15693_3000, ReadWrite_3000)
    /// and the v4 hardware-information request that DocInterfaceControl also sends to a 3000 reader.
    /// Its configuration EEPROM (ReaderConfigMemory) answers the requests of DocInterfaceControl.ReaderFunctions.
    /// Requests it does not simulate get no answer.
    /// </summary>
    internal class Reader3000 : IReaderStandIn
    {
        #region --- status bytes and command groups (3000 protocol)

        internal const byte STATUS_OK = 0x00;

        /// <summary>
        /// "No tag": ISO15693_3000, iIDL_3000, PICO_3000, ISO14443A/B_3000 return null on it
        /// </summary>
        private const byte STATUS_NO_TAG = 0x24;

        private const byte CMD_ISO15693_UID = 0x20;
        private const byte CMD_SET_OPTION = 0x21;
        private const byte CMD_ISO15693_READ_BLOCK = 0x41;
        private const byte CMD_ISO15693_WRITE_BLOCK = 0x61;
        private const byte CMD_ISO15693_RW_BLOCKS = 0x64;
        private const byte CMD_READ_READER_ID = 0xF6;
        private const byte CMD_TELID_SENSOR = 0xBD;

        /// <summary>
        /// UID commands of the other tag systems the HF identify loop tries (system mask 0xDEF):
        /// sydaRel-L ReadROC, MIFARE (ISO14443A) ReadUID, PICO ReadUID, ISO14443B ReadUID. No such tag is in the field;
        /// the ISO14443A tag, when there, answers its ReadUID before.
        /// </summary>
        private static readonly byte[] OTHER_UID_COMMANDS = { 0xA1, 0xC8, 0xB1, 0xCB };

        #endregion

        /// <summary>
        /// Reader ID answer (ReaderIDInfo): ID 123456 (3 bytes, low first; reserved byte 0x80 marks the 3 byte ID),
        /// hardware 33.01, firmware 03.21
        /// </summary>
        private static readonly byte[] READER_ID = { 0x40, 0xE2, 0x01, 0x33, 0x01, 0x03, 0x21, 0x80 };

        /// <summary>
        /// Hardware information answer (HardwareInfo): device type 33 01, hardware 33.01, firmware 03.21.05,
        /// protocols 3000 and 4.1, one ASIC (ASICInfo: index 0, 13.56 MHz, ASIC 3 = HF, chip version 10 01)
        /// </summary>
        internal static readonly byte[] HARDWARE_INFO = { 0x33, 0x01, 0x33, 0x01, 0x03, 0x21, 0x05, 0x06, 0x01, 0x05, 0x00, 0x02, 0x03, 0x10, 0x01 };

        private readonly ReaderConfigMemory mConfigMemory = new ReaderConfigMemory();
        private readonly Iso15693Tag mTag;
        private readonly Iso14443ATag mTagA;
        private readonly TelidSensorTag mSensorTag;

        /// <summary>
        /// Creates the reader
        /// </summary>
        /// <param name="_tag">Tag in the field, null for none (then the ISO14443A tag is not there either)</param>
        /// <param name="_sensorTag">TELID sensor tag in the field, null for none</param>
        internal Reader3000(Iso15693Tag _tag, TelidSensorTag _sensorTag = null)
        {
            mTag = _tag;
            mTagA = _tag != null ? new Iso14443ATag() : null;
            mSensorTag = _sensorTag;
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
        /// Answer to one request
        /// </summary>
        /// <param name="_request">Request telegram</param>
        /// <returns>Answer telegram, null if not simulated</returns>
        private byte[] Answer(byte[] _request)
        {
            if (mConfigMemory.Answer(_request) is byte[] configAnswer)
            {
                return configAnswer;
            }
            if (_request[0] == Frames.START_V4)
            {
                return ReaderV4.AnswerHardwareInfo(_request, HARDWARE_INFO);
            }
            if (mTagA != null && mTagA.Answer(_request) is byte[] tagAAnswer)
            {
                return tagAAnswer;
            }

            byte[] payload = Frames.GetPayload(_request);
            switch (_request[1])
            {
                case CMD_READ_READER_ID:
                    return Frames.Answer3000(STATUS_OK, READER_ID);

                case CMD_SET_OPTION:
                    return Frames.Answer3000(STATUS_OK, null);

                case CMD_ISO15693_UID:
                    return mTag != null ? Frames.Answer3000(STATUS_OK, mTag.Uid) : NoTag();

                case CMD_ISO15693_READ_BLOCK:
                    return AnswerData(mTag != null ? mTag.Read(payload[0], mTag.BlockSize) : null);

                case CMD_ISO15693_WRITE_BLOCK:
                    return AnswerDone(mTag != null && mTag.Write(payload[0], payload, 1, payload.Length - 1));

                case CMD_ISO15693_RW_BLOCKS:
                    return AnswerWriteBlocks(payload);

                case CMD_TELID_SENSOR:
                    return AnswerTelidSensor(payload);

                default:
                    if (Array.IndexOf(OTHER_UID_COMMANDS, _request[1]) >= 0)
                    {
                        return NoTag();
                    }
                    return null;
            }
        }

        /// <summary>
        /// Multiple blocks write (ISO15693_3000.WriteBlocks). Parameters: 0x01 (write), flags, block size, first block,
        /// UID length (0, or 8 for addressed mode) and the UID; data: number of bytes, the bytes.
        /// The multiple blocks read (0x00) is not simulated.
        /// </summary>
        /// <param name="_payload">Request payload</param>
        /// <returns>Answer telegram, null for a read</returns>
        private byte[] AnswerWriteBlocks(byte[] _payload)
        {
            if (_payload[0] != 0x01)
            {
                return null;
            }
            int uidLength = _payload[4];
            if (mTag == null || (uidLength > 0 && !mTag.Uid.AsSpan().SequenceEqual(_payload.AsSpan(5, uidLength))))
            {
                return NoTag();
            }
            int countIndex = 5 + uidLength;
            return AnswerDone(mTag.Write(_payload[3], _payload, countIndex + 1, _payload[countIndex]));
        }

        /// <summary>
        /// TELID sensor command (iIDL_3000.GetSensor), parameters: sensor type, 0 -> info bytes; 0xFF, 0 -> measurement bytes.
        /// The sensor in the field needs no calibration, so the calibration requests (serial number, 1 / 0xFF, 0, 1) are not simulated.
        /// </summary>
        /// <param name="_payload">Request payload</param>
        /// <returns>Answer telegram, null for the calibration requests</returns>
        private byte[] AnswerTelidSensor(byte[] _payload)
        {
            if (mSensorTag == null)
            {
                return NoTag();
            }
            if (_payload.Length != 2)
            {
                return null;
            }
            return Frames.Answer3000(STATUS_OK, _payload[0] == 0xFF ? mSensorTag.GetHfMeasurement() : mSensorTag.GetHfInfo());
        }

        /// <summary>
        /// Answer with data, or "no tag" if there is none
        /// </summary>
        /// <param name="_data">Data, null if the tag did not deliver it</param>
        /// <returns>Answer telegram</returns>
        internal static byte[] AnswerData(byte[] _data)
        {
            return _data != null ? Frames.Answer3000(STATUS_OK, _data) : NoTag();
        }

        /// <summary>
        /// Answer to a write: ok, or "no tag" if it was not done
        /// </summary>
        /// <param name="_done">True if written</param>
        /// <returns>Answer telegram</returns>
        internal static byte[] AnswerDone(bool _done)
        {
            return _done ? Frames.Answer3000(STATUS_OK, null) : NoTag();
        }

        /// <summary>
        /// "No tag" answer
        /// </summary>
        /// <returns>Answer telegram</returns>
        internal static byte[] NoTag()
        {
            return Frames.Answer3000(STATUS_NO_TAG, null);
        }
    }
}
