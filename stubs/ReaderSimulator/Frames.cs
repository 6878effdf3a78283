// Stand-in for the reader hardware: cuts requests out of the received bytes and builds answers (3000 and v4 protocol).
using System;
using System.Collections.Generic;

namespace ReaderSimulator
{
    /// <summary>
    /// Telegrams as the reader library builds and parses them (Protocol_3000, Protocol_v4, ProtocolCheck).
    /// 3000: 1 | command group (request) or status (answer) | length n | n bytes | CRC16 (2).
    /// v4: 2 | sequence number | length (2 bytes, high first, counts all bytes after it) | command group (request) or status (answer) | bytes | CRC16 (2).
    /// </summary>
    internal static class Frames
    {
        /// <summary>
        /// First byte of a 3000 telegram
        /// </summary>
        internal const byte START_3000 = 1;

        /// <summary>
        /// First byte of a v4 telegram
        /// </summary>
        internal const byte START_V4 = 2;

        /// <summary>
        /// Takes the first complete telegram off the received bytes. Bytes that cannot start a telegram are dropped,
        /// a telegram with a wrong CRC is dropped whole.
        /// </summary>
        /// <param name="_received">Received bytes; the telegram is removed from it</param>
        /// <returns>The telegram, or null if no complete telegram is there yet</returns>
        internal static byte[] Take(List<byte> _received)
        {
            while (_received.Count > 0)
            {
                int length;
                if (_received[0] == START_3000 && _received.Count >= 3)
                {
                    length = _received[2] + 5;
                }
                else if (_received[0] == START_V4 && _received.Count >= 4)
                {
                    length = (_received[2] << 8) + _received[3] + 4;
                }
                else if (_received[0] == START_3000 || _received[0] == START_V4)
                {
                    return null;
                }
                else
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
                if (Crc16.Check(telegram))
                {
                    return telegram;
                }
                Console.WriteLine("<- " + ToHex(telegram) + "  (CRC wrong, dropped)");
            }
            return null;
        }

        /// <summary>
        /// Takes all complete requests off the received bytes, answers each and logs both on the console
        /// </summary>
        /// <param name="_received">Bytes received and not yet used</param>
        /// <param name="_answer">Gives the answer telegram to a request, null for none</param>
        /// <param name="_take">Takes the next request off the received bytes; null for 3000 and v4 telegrams (Take)</param>
        /// <returns>All answer bytes</returns>
        internal static byte[] AnswerAll(List<byte> _received, Func<byte[], byte[]> _answer, Func<List<byte>, byte[]> _take = null)
        {
            _take ??= Take;
            List<byte> answers = new List<byte>();
            byte[] request;
            while ((request = _take(_received)) != null)
            {
                byte[] answer = null;
                try
                {
                    answer = _answer(request);
                }
                catch (IndexOutOfRangeException)
                {
                    // request shorter than its command needs: no answer
                }
                Console.WriteLine("<- " + ToHex(request) + (answer == null ? "  (not simulated, no answer)" : ""));
                if (answer != null)
                {
                    Console.WriteLine("-> " + ToHex(answer));
                    answers.AddRange(answer);
                }
            }
            return answers.ToArray();
        }

        /// <summary>
        /// Bytes after the header of a request: 3000 after protocol, command group and length; v4 after protocol,
        /// sequence number, length and command group. Without the CRC.
        /// </summary>
        /// <param name="_telegram">Request telegram</param>
        /// <returns>Payload bytes</returns>
        internal static byte[] GetPayload(byte[] _telegram)
        {
            int start = _telegram[0] == START_3000 ? 3 : 5;
            byte[] payload = new byte[_telegram.Length - start - 2];
            Array.Copy(_telegram, start, payload, 0, payload.Length);
            return payload;
        }

        /// <summary>
        /// Builds a 3000 answer
        /// </summary>
        /// <param name="_status">Status byte</param>
        /// <param name="_data">Data bytes, may be null</param>
        /// <returns>Answer telegram</returns>
        internal static byte[] Answer3000(byte _status, byte[] _data)
        {
            int dataLength = _data != null ? _data.Length : 0;
            byte[] answer = new byte[3 + dataLength + 2];
            answer[0] = START_3000;
            answer[1] = _status;
            answer[2] = (byte)dataLength;
            if (_data != null)
            {
                Array.Copy(_data, 0, answer, 3, dataLength);
            }
            SetCrc(answer);
            return answer;
        }

        /// <summary>
        /// Builds a v4 answer with the sequence number of the request
        /// </summary>
        /// <param name="_request">Request telegram</param>
        /// <param name="_status">Status byte</param>
        /// <param name="_data">Data bytes, may be null</param>
        /// <returns>Answer telegram</returns>
        internal static byte[] AnswerV4(byte[] _request, byte _status, byte[] _data)
        {
            int dataLength = _data != null ? _data.Length : 0;
            byte[] answer = new byte[5 + dataLength + 2];
            int lengthField = answer.Length - 4;
            answer[0] = START_V4;
            answer[1] = _request[1];
            answer[2] = (byte)((lengthField >> 8) & 0xFF);
            answer[3] = (byte)(lengthField & 0xFF);
            answer[4] = _status;
            if (_data != null)
            {
                Array.Copy(_data, 0, answer, 5, dataLength);
            }
            SetCrc(answer);
            return answer;
        }

        /// <summary>
        /// Writes the CRC16 into the last two bytes
        /// </summary>
        /// <param name="_telegram">Telegram with room for the CRC</param>
        private static void SetCrc(byte[] _telegram)
        {
            byte[] crc = Crc16.Get(_telegram, _telegram.Length - 2);
            _telegram[_telegram.Length - 2] = crc[0];
            _telegram[_telegram.Length - 1] = crc[1];
        }

        /// <summary>
        /// Bytes as hex text for the console log
        /// </summary>
        /// <param name="_bytes">Bytes</param>
        /// <returns>Hex text, bytes separated by blanks</returns>
        internal static string ToHex(byte[] _bytes)
        {
            return BitConverter.ToString(_bytes).Replace("-", " ");
        }
    }
}
