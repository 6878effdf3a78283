// Stand-in for the reader hardware: reader running a script (SPC mode), read by quaviVan.SpcInterfaceControl.
using System;
using System.Collections.Generic;
using System.Text;

namespace ReaderSimulator
{
    /// <summary>
    /// Simulated reader in script mode. Sends a heartbeat every second and answers each trigger with data, both as text
    /// between prefix ':' and suffix '@' (SpcInterfaceControl's defaults; give the service the same SpcDataPrefix / SpcDataSufix).
    /// Raw mode: the text as it is. Protocol mode (the service's UseMssProtocol): the text as data of a v4 frame with status 0.
    /// Triggers: 0x7E followed by the request (raw), or the v4 SPC trigger command (protocol); either is answered.
    /// Also answers the 3000 EEPROM reads of ReaderScriptConfiguration.GetScriptModeInfo (reader mode byte, script name).
    /// </summary>
    internal class ReaderSpc : IReaderStandIn
    {
        #region --- framing, commands and EEPROM addresses

        private const string PREFIX = ":";
        private const string SUFFIX = "@";

        /// <summary>
        /// First byte of a raw trigger (SpcInterfaceControl.SendSpcRequest)
        /// </summary>
        private const byte TRIGGER_START = 0x7E;

        private const byte STATUS_OK = 0x00;

        /// <summary>
        /// v4 SPC trigger (Reader_v4.SendSpcTrigger): command group 0x10, command 0x44, 0xFF, parameter 0x00 (set), request bytes
        /// </summary>
        private const byte GROUP_READER = 0x10;
        private const byte CMD_SPC_TRIGGER = 0x44;

        /// <summary>
        /// 3000 EEPROM reads (Reader_3000.ReadEEPROM): 0xFA with a one byte address; 0xE3 with a 3 byte address (high first) and a byte count
        /// </summary>
        private const byte CMD_READ_EEPROM = 0xFA;
        private const byte CMD_READ_EEPROM_EXT = 0xE3;

        /// <summary>
        /// Reader mode byte (0 = DOC, otherwise SPC) and the 16 byte script name field (ReaderScriptConfiguration)
        /// </summary>
        private const int EEPROM_READER_MODE = 0x1E;
        private const int EEPROM_SCRIPT_NAME = 0x1270;
        private const int SCRIPT_NAME_LENGTH = 0x10;

        #endregion

        /// <summary>
        /// Name of the running script, as ScriptModeInfo reads it (ASCII, padded with blanks)
        /// </summary>
        internal const string SCRIPT_NAME = "SpcStandIn.py";

        /// <summary>
        /// Heartbeat bytes (ReaderHeartbeat): reader ID 345678 (3 bytes, low first), 5 bytes not evaluated,
        /// battery counters active 1080 and done 1000 (2 bytes each, high first): 1080 / (1000 * 1.15) = 93.9 % = GOOD
        /// </summary>
        private static readonly byte[] HEARTBEAT = { 0x4E, 0x46, 0x05, 0x00, 0x00, 0x00, 0x00, 0x00, 0x04, 0x38, 0x03, 0xE8 };

        /// <summary>
        /// Request text the script answers with the ID of the tag in the field; every other request is echoed back
        /// </summary>
        private const string REQUEST_TAG_ID = "ID";

        private const int HEARTBEAT_INTERVAL_MS = 1000;

        private readonly bool mUseProtocol;
        private readonly Iso15693Tag mTag;
        private readonly byte[] mEeprom = new byte[EEPROM_SCRIPT_NAME + SCRIPT_NAME_LENGTH];
        private DateTime mNextHeartbeat = DateTime.Now;
        private int mTriggerLength;

        /// <summary>
        /// Creates the reader
        /// </summary>
        /// <param name="_useProtocol">True: heartbeats and data in v4 frames (UseMssProtocol); false: raw text</param>
        /// <param name="_tag">Tag in the field, null for none</param>
        internal ReaderSpc(bool _useProtocol, Iso15693Tag _tag)
        {
            mUseProtocol = _useProtocol;
            mTag = _tag;
            mEeprom[EEPROM_READER_MODE] = 0x01;
            Encoding.ASCII.GetBytes(SCRIPT_NAME.PadRight(SCRIPT_NAME_LENGTH), 0, SCRIPT_NAME_LENGTH, mEeprom, EEPROM_SCRIPT_NAME);
        }

        /// <summary>
        /// Answers triggers and EEPROM reads; sends a heartbeat when one is due and nothing else is sent
        /// </summary>
        /// <param name="_received">Bytes received and not yet used</param>
        /// <returns>Bytes to send</returns>
        public byte[] Process(List<byte> _received)
        {
            List<byte> send = new List<byte>();
            if (_received.Count > 0 && _received[0] == TRIGGER_START)
            {
                // a raw trigger has no length: it is complete when no more bytes came since the last call
                if (_received.Count == mTriggerLength)
                {
                    byte[] request = _received.GetRange(1, _received.Count - 1).ToArray();
                    _received.Clear();
                    string answer = GetScriptAnswer(request);
                    Console.WriteLine("<- trigger " + Frames.ToHex(request) + ", data " + answer);
                    send.AddRange(Frame(null, answer));
                }
                mTriggerLength = _received.Count;
            }
            else
            {
                send.AddRange(Frames.AnswerAll(_received, Answer));
            }

            if (send.Count == 0 && DateTime.Now >= mNextHeartbeat)
            {
                mNextHeartbeat = DateTime.Now.AddMilliseconds(HEARTBEAT_INTERVAL_MS);
                send.AddRange(Frame(null, "H" + Convert.ToHexString(HEARTBEAT)));
            }
            return send.ToArray();
        }

        /// <summary>
        /// Answer to a framed request: 3000 EEPROM reads, v4 SPC trigger
        /// </summary>
        /// <param name="_request">Request telegram</param>
        /// <returns>Answer bytes, null if not simulated</returns>
        private byte[] Answer(byte[] _request)
        {
            byte[] payload = Frames.GetPayload(_request);
            if (_request[0] == Frames.START_V4)
            {
                if (_request[4] == GROUP_READER && payload[0] == CMD_SPC_TRIGGER)
                {
                    byte[] request = new byte[payload.Length - 3];
                    Array.Copy(payload, 3, request, 0, request.Length);
                    return Frame(_request, GetScriptAnswer(request));
                }
                return null;
            }

            switch (_request[1])
            {
                case CMD_READ_EEPROM:
                    return ReadEeprom(payload[0], 1);
                case CMD_READ_EEPROM_EXT:
                    return ReadEeprom((payload[0] << 16) + (payload[1] << 8) + payload[2], payload[3]);
            }
            return null;
        }

        /// <summary>
        /// 3000 answer with EEPROM bytes; addresses outside the simulated part read 0
        /// </summary>
        /// <param name="_address">First address</param>
        /// <param name="_count">Number of bytes</param>
        /// <returns>Answer telegram</returns>
        private byte[] ReadEeprom(int _address, int _count)
        {
            byte[] data = new byte[_count];
            for (int i = 0; i < _count; i++)
            {
                data[i] = _address + i < mEeprom.Length ? mEeprom[_address + i] : (byte)0;
            }
            return Frames.Answer3000(STATUS_OK, data);
        }

        /// <summary>
        /// What the script sends for a request: "ID" gives the UID of the tag in the field (hex, most significant byte first,
        /// "NOTAG" without one); any other request comes back as it is
        /// </summary>
        /// <param name="_request">Request bytes (without 0x7E or v4 frame)</param>
        /// <returns>Answer text</returns>
        private string GetScriptAnswer(byte[] _request)
        {
            string request = Encoding.ASCII.GetString(_request);
            if (request != REQUEST_TAG_ID)
            {
                return request;
            }
            if (mTag == null)
            {
                return "NOTAG";
            }
            byte[] uid = (byte[])mTag.Uid.Clone();
            Array.Reverse(uid);
            return Convert.ToHexString(uid);
        }

        /// <summary>
        /// Puts text between prefix and suffix; in protocol mode into a v4 frame with status 0
        /// </summary>
        /// <param name="_request">v4 request whose sequence number the frame takes, null for sequence number 0</param>
        /// <param name="_text">Heartbeat or data text</param>
        /// <returns>Bytes to send</returns>
        private byte[] Frame(byte[] _request, string _text)
        {
            byte[] text = Encoding.ASCII.GetBytes(PREFIX + _text + SUFFIX);
            if (!mUseProtocol)
            {
                return text;
            }
            return Frames.AnswerV4(_request ?? new byte[] { Frames.START_V4, 0x00 }, STATUS_OK, text);
        }
    }
}
