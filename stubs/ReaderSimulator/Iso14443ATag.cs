// Stand-in for the reader hardware: an ISO14443A tag in the HF reader's field and the 3000 requests that reach it.
using System;

namespace ReaderSimulator
{
    /// <summary>
    /// ISO14443A tag (MIFARE Ultralight layout: 16 pages of 4 bytes, user memory from page 4) with the requests
    /// ISO14443A_3000 sends to write and read it: ReadUID, transparent READ (4 pages) and WRITE (1 page),
    /// and the select commands (select by UID, read block, write block, write blocks, close).
    /// </summary>
    internal class Iso14443ATag
    {
        #region --- commands (3000 protocol)

        private const byte CMD_READ_UID = 0xC8;
        private const byte CMD_TRANSPARENT = 0x7D;

        /// <summary>
        /// Select command group (ISO14443A_3000.ExecuteISO14443A): sub command, then its parameters
        /// </summary>
        private const byte CMD_SELECT_GROUP = 0xC1;

        private const byte SELECT_CID = 0x01, SELECT_READ_BLOCKS = 0x02, SELECT_WRITE_BLOCK = 0x04, SELECT_WRITE_BLOCKS = 0x05, CID_CLOSE = 0x07;

        /// <summary>
        /// Tag commands sent in the transparent request after its 8 parameter bytes, and the tag's ACK to a write
        /// </summary>
        private const byte TAG_READ = 0x30, TAG_WRITE = 0xA2, TAG_ACK = 0x0A;

        private const int TRANSPARENT_PARAMETERS = 8;

        #endregion

        private const int PAGE_SIZE = 4;

        /// <summary>
        /// A read returns 4 pages
        /// </summary>
        private const int READ_SIZE = 16;

        /// <summary>
        /// UID (4 bytes)
        /// </summary>
        internal byte[] Uid { get; } = { 0x04, 0xA1, 0xB2, 0xC3 };

        private readonly byte[] mMemory = new byte[16 * PAGE_SIZE];
        private bool mSelected;

        /// <summary>
        /// Creates the tag; memory byte i starts with the value i
        /// </summary>
        internal Iso14443ATag()
        {
            for (int i = 0; i < mMemory.Length; i++)
            {
                mMemory[i] = (byte)i;
            }
        }

        /// <summary>
        /// Answer to a request for this tag
        /// </summary>
        /// <param name="_request">Request telegram (3000)</param>
        /// <returns>Answer telegram, null if the request is not one of these</returns>
        internal byte[] Answer(byte[] _request)
        {
            if (_request[0] != Frames.START_3000)
            {
                return null;
            }
            byte[] payload = Frames.GetPayload(_request);
            switch (_request[1])
            {
                case CMD_READ_UID:
                    return Frames.Answer3000(Reader3000.STATUS_OK, Uid);

                case CMD_TRANSPARENT:
                    if (payload[TRANSPARENT_PARAMETERS] == TAG_READ)
                    {
                        return Reader3000.AnswerData(Read(payload[TRANSPARENT_PARAMETERS + 1]));
                    }
                    if (payload[TRANSPARENT_PARAMETERS] == TAG_WRITE)
                    {
                        return Write(payload[TRANSPARENT_PARAMETERS + 1], payload, TRANSPARENT_PARAMETERS + 2, PAGE_SIZE)
                            ? Frames.Answer3000(Reader3000.STATUS_OK, new byte[] { TAG_ACK }) : Reader3000.NoTag();
                    }
                    return null;

                case CMD_SELECT_GROUP:
                    return AnswerSelected(payload);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Select command group: select by UID (length, UID), read block (page), write block (page, 4 bytes),
        /// write blocks (direction, first page, bytes), close
        /// </summary>
        /// <param name="_payload">Request payload: sub command, parameters</param>
        /// <returns>Answer telegram, null for sub commands not simulated</returns>
        private byte[] AnswerSelected(byte[] _payload)
        {
            switch (_payload[0])
            {
                case SELECT_CID:
                    mSelected = _payload[1] == Uid.Length && _payload.AsSpan(2).SequenceEqual(Uid);
                    return mSelected ? Frames.Answer3000(Reader3000.STATUS_OK, null) : Reader3000.NoTag();

                case SELECT_READ_BLOCKS:
                    return Reader3000.AnswerData(mSelected ? Read(_payload[1]) : null);

                case SELECT_WRITE_BLOCK:
                    return Reader3000.AnswerDone(mSelected && Write(_payload[1], _payload, 2, PAGE_SIZE));

                case SELECT_WRITE_BLOCKS:
                    return Reader3000.AnswerDone(mSelected && Write(_payload[2], _payload, 3, _payload.Length - 3));

                case CID_CLOSE:
                    mSelected = false;
                    return Frames.Answer3000(Reader3000.STATUS_OK, null);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads 4 pages
        /// </summary>
        /// <param name="_page">First page</param>
        /// <returns>The bytes, or null if they are not all inside the memory</returns>
        private byte[] Read(int _page)
        {
            int start = _page * PAGE_SIZE;
            // A read from one of the last three pages gives "no tag" in this stub. A real MIFARE
            // Ultralight READ instead rolls over to page 0 past the last page.
            return start + READ_SIZE <= mMemory.Length ? mMemory.AsSpan(start, READ_SIZE).ToArray() : null;
        }

        /// <summary>
        /// Writes whole pages
        /// </summary>
        /// <param name="_page">First page</param>
        /// <param name="_data">Bytes holding the data</param>
        /// <param name="_offset">Index of the data in _data</param>
        /// <param name="_count">Number of bytes, a multiple of the page size</param>
        /// <returns>False if they are not all inside the memory (nothing written then)</returns>
        private bool Write(int _page, byte[] _data, int _offset, int _count)
        {
            int start = _page * PAGE_SIZE;
            if (_count % PAGE_SIZE != 0 || start + _count > mMemory.Length || _offset + _count > _data.Length)
            {
                return false;
            }
            // This stub writes any page in range, pages 0 and 1 included, and overwrites whole
            // bytes. A real MIFARE Ultralight does not let pages 0 and 1 be rewritten, and it only
            // sets bits in its lock and OTP bytes.
            Array.Copy(_data, _offset, mMemory, start, _count);
            return true;
        }
    }
}
