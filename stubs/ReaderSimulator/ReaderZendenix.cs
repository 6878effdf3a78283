// Stand-in for the reader hardware: HF reader of the ZENDENIX family speaking the ZENDENIX protocol (InterfaceType 1356, ProtocolType 5).
using System;
using System.Collections.Generic;

namespace ReaderSimulator
{
    /// <summary>
    /// Simulated ZENDENIX HF reader with at most one ISO15693 tag in its field. The tag carries one ZENDENIX segment
    /// whose first 7 bytes are a personal badge record (4 byte badge number, high byte first, then 3 data bytes).
    /// Answers what the library's DOC path sends (Reader_ZENDENIX, Scan_ZENDENIX, ISO15693_ZENDENIX, ZendenixFs_ZENDENIX,
    /// ZendenixRf_ZENDENIX, ISO14443A/B_ZENDENIX over ZENDENIX_DIRECT) and ZENDENIX_DIRECT.ClearMasterData.
    /// Requests it does not simulate get no answer.
    /// Telegrams (Protocol_ZENDENIX): length n (bytes after it) | command group | parameters and data | CRC16 (2, high byte first);
    /// answers: length n | command group | status (0 = ok) | data | CRC16 (2, high byte first).
    /// </summary>
    internal class ReaderZendenix : IReaderStandIn
    {
        /// <summary>
        /// Baud rate the library sets for the ZENDENIX protocol (DocInterfaceControl.ProtocolType)
        /// </summary>
        internal const int BAUDRATE = 115200;

        #region --- command groups (CmdGroups_ZENDENIX), status bytes, parameter values

        private const byte CMD_APPL_STATE = 0x00;
        private const byte CMD_SEARCH_TXP = 0x01;
        private const byte CMD_SELECT_TXP = 0x02;
        private const byte CMD_SEARCH_SEGMENT = 0x03;
        private const byte CMD_WRITE = 0x04;
        private const byte CMD_READ = 0x05;
        private const byte CMD_ENVELOPE = 0x08;
        private const byte CMD_GET_IDB = 0x0A;
        private const byte CMD_CLEAR_MASTER_DATA = 0x11;

        private const byte STATUS_OK = 0x00;

        /// <summary>
        /// Error status: the library takes every status but 0 as failure
        /// </summary>
        private const byte STATUS_ERROR = 0x01;

        /// <summary>
        /// RF standard of SearchTxp/SelectTxp for ISO15693 (0 ZENDENIX RF, 1 ISO15693, 2 ISO14443-A, 3 ISO14443-B)
        /// </summary>
        private const byte RF_ISO15693 = 1;

        /// <summary>
        /// Application state "back to idle" (Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS): ends the transponder access
        /// </summary>
        private const byte APPL_STATE_IDLE = 0x02;

        /// <summary>
        /// IDB variable holding the reader ID (Reader_ZENDENIX.ReadReaderID)
        /// </summary>
        private const byte IDB_READER_ID = 0x02;

        /// <summary>
        /// ISO15693 request code write single block (ISO15693_ZENDENIX sends it in an envelope)
        /// </summary>
        private const byte ISO15693_WRITE_BLOCK = 0x21;

        /// <summary>
        /// ISO15693 answer flags: 0 = ok, 1 = error (the error code follows)
        /// </summary>
        private const byte ISO15693_OK = 0x00;
        private const byte ISO15693_ERROR = 0x01;

        /// <summary>
        /// ISO15693 error codes: command not supported, block not available
        /// </summary>
        private const byte ISO15693_NOT_SUPPORTED = 0x01;
        private const byte ISO15693_NO_BLOCK = 0x10;

        /// <summary>
        /// Number of the reader's master data places (clear master data takes 0 to 3); the stand-in keeps no master data
        /// </summary>
        private const int MASTER_DATA_PLACES = 4;

        #endregion

        /// <summary>
        /// Reader ID (ReaderIDInfo): ID 234567 (3 bytes, low first; reserved byte 0x80 marks the 3 byte ID), hardware 36.01, firmware 02.10
        /// </summary>
        private static readonly byte[] READER_ID = { 0x47, 0x94, 0x03, 0x36, 0x01, 0x02, 0x10, 0x80 };

        /// <summary>
        /// UID as the reader sends it: most significant byte (0xE0) first; the library turns it round.
        /// The same tag as the HF 3000 mode's: NXP I-Code SLI, UID E0 04 01 00 12 34 56 78.
        /// </summary>
        private static readonly byte[] TAG_UID = { 0xE0, 0x04, 0x01, 0x00, 0x12, 0x34, 0x56, 0x78 };

        /// <summary>
        /// Personal badge record at the start of the segment: badge number 123456 (00 01 E2 40), data 4B 31 07
        /// </summary>
        private static readonly byte[] BADGE_RECORD = { 0x00, 0x01, 0xE2, 0x40, 0x4B, 0x31, 0x07 };

        private const int SEGMENT_SIZE = 64;

        private readonly bool mTagPresent;
        private readonly byte[] mSegment;

        /// <summary>
        /// The tag's ISO15693 blocks that ISO15693 requests in an envelope write; kept apart from the segment's bytes
        /// </summary>
        private readonly Iso15693Tag mBlocks = Iso15693Tag.CreateDefault();

        private byte mApplState = APPL_STATE_IDLE;
        private bool mTagSelected;
        private bool mSegmentSelected;

        /// <summary>
        /// Creates the reader. Segment byte i after the badge record starts with the value i.
        /// </summary>
        /// <param name="_tagPresent">False for an empty field</param>
        internal ReaderZendenix(bool _tagPresent)
        {
            mTagPresent = _tagPresent;
            mSegment = new byte[SEGMENT_SIZE];
            for (int i = 0; i < mSegment.Length; i++)
            {
                mSegment[i] = (byte)i;
            }
            Array.Copy(BADGE_RECORD, mSegment, BADGE_RECORD.Length);
        }

        /// <summary>
        /// Answers all complete requests and logs them on the console
        /// </summary>
        /// <param name="_received">Bytes received and not yet used</param>
        /// <returns>Answer bytes</returns>
        public byte[] Process(List<byte> _received)
        {
            return Frames.AnswerAll(_received, Answer, Take);
        }

        /// <summary>
        /// Takes the first complete telegram off the received bytes; a telegram with a wrong CRC is dropped whole
        /// </summary>
        /// <param name="_received">Received bytes; the telegram is removed from it</param>
        /// <returns>The telegram, or null if no complete telegram is there yet</returns>
        private static byte[] Take(List<byte> _received)
        {
            while (_received.Count > 0)
            {
                int length = _received[0] + 1;
                if (length < 4)
                {
                    _received.RemoveAt(0);
                    continue;
                }
                if (_received.Count < length)
                {
                    return null;
                }
                byte[] telegram = _received.GetRange(0, length).ToArray();
                _received.RemoveRange(0, length);
                byte[] crc = Crc16.Get(telegram, length - 2);
                if (crc[1] == telegram[length - 2] && crc[0] == telegram[length - 1])
                {
                    return telegram;
                }
                Console.WriteLine("<- " + Frames.ToHex(telegram) + "  (CRC wrong, dropped)");
            }
            return null;
        }

        /// <summary>
        /// Answer to one request
        /// </summary>
        /// <param name="_request">Request telegram</param>
        /// <returns>Answer telegram, null if not simulated</returns>
        private byte[] Answer(byte[] _request)
        {
            byte command = _request[1];
            byte[] parameters = new byte[_request.Length - 4];
            Array.Copy(_request, 2, parameters, 0, parameters.Length);

            switch (command)
            {
                case CMD_APPL_STATE:
                    if (parameters[0] != 0)
                    {
                        mApplState = parameters[0];
                    }
                    if (mApplState == APPL_STATE_IDLE)
                    {
                        mTagSelected = false;
                        mSegmentSelected = false;
                    }
                    return Build(command, STATUS_OK, new byte[] { mApplState });

                case CMD_GET_IDB:
                    if (parameters[0] != IDB_READER_ID)
                    {
                        return Build(command, STATUS_ERROR, null);
                    }
                    byte[] idb = new byte[2 + READER_ID.Length];
                    idb[0] = IDB_READER_ID;
                    idb[1] = (byte)READER_ID.Length;
                    Array.Copy(READER_ID, 0, idb, 2, READER_ID.Length);
                    return Build(command, STATUS_OK, idb);

                case CMD_SEARCH_TXP:
                    // number of transponders found, then for each: UID length, UID
                    if (mTagPresent && parameters[0] == RF_ISO15693)
                    {
                        byte[] found = new byte[2 + TAG_UID.Length];
                        found[0] = 1;
                        found[1] = (byte)TAG_UID.Length;
                        Array.Copy(TAG_UID, 0, found, 2, TAG_UID.Length);
                        return Build(command, STATUS_OK, found);
                    }
                    return Build(command, STATUS_OK, new byte[] { 0 });

                case CMD_SELECT_TXP:
                    // RF standard, index in the search result, mode, speed
                    mTagSelected = mTagPresent && parameters[0] == RF_ISO15693 && parameters[1] == 0;
                    mSegmentSelected = false;
                    return Build(command, mTagSelected ? STATUS_OK : STATUS_ERROR, null);

                case CMD_SEARCH_SEGMENT:
                    // segment number (0 = the first one), type, number of stamp bytes, stamp bytes (must match the segment start)
                    mSegmentSelected = mTagSelected && parameters[0] <= 1 && StampMatches(parameters, 3, parameters[2]);
                    return Build(command, mSegmentSelected ? STATUS_OK : STATUS_ERROR, null);

                case CMD_READ:
                    // address (2 bytes, high first), length; the data start with a result byte that ZendenixFs_ZENDENIX skips
                    int readAddress = (parameters[0] << 8) + parameters[1];
                    int readLength = parameters[2];
                    if (!mSegmentSelected || readAddress + readLength > mSegment.Length)
                    {
                        return Build(command, STATUS_ERROR, null);
                    }
                    byte[] read = new byte[1 + readLength];
                    Array.Copy(mSegment, readAddress, read, 1, readLength);
                    return Build(command, STATUS_OK, read);

                case CMD_WRITE:
                    // address (2 bytes, high first), length, data
                    int writeAddress = (parameters[0] << 8) + parameters[1];
                    int writeLength = parameters[2];
                    if (!mSegmentSelected || writeAddress + writeLength > mSegment.Length || 3 + writeLength > parameters.Length)
                    {
                        return Build(command, STATUS_ERROR, null);
                    }
                    Array.Copy(parameters, 3, mSegment, writeAddress, writeLength);
                    return Build(command, STATUS_OK, null);

                case CMD_ENVELOPE:
                    // length, ISO15693 request to the selected tag (flags, request code, block, data, CRC16)
                    if (!mTagSelected)
                    {
                        return Build(command, STATUS_ERROR, null);
                    }
                    return Build(command, STATUS_OK, AnswerIso15693(parameters));

                case CMD_CLEAR_MASTER_DATA:
                    // place
                    if (parameters.Length != 1 || parameters[0] >= MASTER_DATA_PLACES)
                    {
                        return Build(command, STATUS_ERROR, null);
                    }
                    return Build(command, STATUS_OK, null);

                default:
                    return null;
            }
        }

        /// <summary>
        /// The tag's answer to an ISO15693 request in an envelope: flags (0 = ok), then for an error the error code.
        /// Any other request, lock block (0x22) among them, is refused as not supported: the stand-in keeps no lock state,
        /// so it does not report a lock it does not make.
        /// </summary>
        /// <param name="_parameters">Envelope parameters: length, the ISO15693 request</param>
        /// <returns>Answer data</returns>
        private byte[] AnswerIso15693(byte[] _parameters)
        {
            if (_parameters[2] == ISO15693_WRITE_BLOCK)
            {
                // data between the block number and the CRC16
                if (mBlocks.Write(_parameters[3], _parameters, 4, _parameters[0] - 5))
                {
                    return new byte[] { ISO15693_OK };
                }
                return new byte[] { ISO15693_ERROR, ISO15693_NO_BLOCK };
            }
            return new byte[] { ISO15693_ERROR, ISO15693_NOT_SUPPORTED };
        }

        /// <summary>
        /// Checks the stamp bytes of a segment search against the start of the segment
        /// </summary>
        /// <param name="_bytes">Request parameters</param>
        /// <param name="_offset">Index of the stamp bytes</param>
        /// <param name="_count">Number of stamp bytes</param>
        /// <returns>True if they match (always for none)</returns>
        private bool StampMatches(byte[] _bytes, int _offset, int _count)
        {
            for (int i = 0; i < _count; i++)
            {
                if (_bytes[_offset + i] != mSegment[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds an answer telegram
        /// </summary>
        /// <param name="_command">Command group of the request</param>
        /// <param name="_status">Status byte</param>
        /// <param name="_data">Data bytes, may be null</param>
        /// <returns>Answer telegram</returns>
        private static byte[] Build(byte _command, byte _status, byte[] _data)
        {
            int dataLength = _data != null ? _data.Length : 0;
            byte[] answer = new byte[3 + dataLength + 2];
            answer[0] = (byte)(answer.Length - 1);
            answer[1] = _command;
            answer[2] = _status;
            if (_data != null)
            {
                Array.Copy(_data, 0, answer, 3, dataLength);
            }
            byte[] crc = Crc16.Get(answer, answer.Length - 2);
            answer[answer.Length - 2] = crc[1];
            answer[answer.Length - 1] = crc[0];
            return answer;
        }
    }
}
