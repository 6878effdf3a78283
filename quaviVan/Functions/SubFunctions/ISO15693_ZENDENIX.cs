/*
 * Drives ISO15693 tag access through a ZENDENIX reader. Tag discovery parses the reader's search
 * result into UIDs. Block read, write and lock commands are built as raw frames, finished with an
 * ISO15693 CRC and sent through ZENDENIX_DIRECT.Envelope. ReadBytes and WriteBytes sit on top of
 * these and turn a byte range into block addresses, using the block length and offset from
 * HF_TagInfo. Both first run discovery to find the wanted UID's position in the found list, select
 * the tag at that position with SelectTxp, and then loop over blocks. WriteBytes keeps every write
 * whole-block by reading the neighbouring bytes through ReadBytes and merging them in first.
 */
using quaviVan.Exceptions;
using quaviVan.Interfaces;
using quaviVan.ProtocolDefinitions;
using quaviVan.Protocols;
using quaviVan.Utils;
using quaviVan.Utils.HelperFunctions;
using System;
using System.Collections.Generic;

namespace quaviVan.Functions.SubFunctions
{
    /// <summary>
    /// All methods for ISO15693 in ZENDENIX mode
    /// </summary>
    public class ISO15693_ZENDENIX
    {
        #region ReadUIDs
        /// <param name="_firstTagType">Type of first found tag → rest should always be same type</param>
        /// <returns>List of all found tags</returns>
        internal static List<byte[]> ReadUIDs(ICommunicationHandler _commHandler, out int _firstTagType)
        {
            // The tag type stays int.MinValue when the search yields no tags.
            _firstTagType = int.MinValue;
            List<byte[]> resultList = new List<byte[]>();

            byte[] result = ReadUIDs_Bytes(_commHandler);

            if (result != null)
            {
                int nextSubArray = 1;
                // The first byte holds the number of tags, followed by length-prefixed entries;
                // for {2, 8, u0..u7, 8, v0..v7} the first UID is read from indexes 2..9 and the
                // second from 11..18.
                int amountOfTags = result[0];
                // Any failure while walking the entries, such as a length byte pointing past the
                // end of the array, is rethrown as a ReaderErrorCodeException with OK_ERROR.
                try
                {
                    for (int uidLoop = 0; uidLoop < amountOfTags; uidLoop++)
                    {
                        byte[] subArray = new byte[result[nextSubArray]];
                        for (int i = 0; i < subArray.Length; i++)
                        {
                            subArray[i] = result[i + nextSubArray + 1];
                        }

                        // The bytes are stored in the reverse of the reader's order, and the tag
                        // type is identified from this reversed form.
                        Array.Reverse(subArray);

                        resultList.Add(subArray);
                        // This skips the length byte plus the entry itself, so in the example
                        // above it moves from index 1 to index 10.
                        nextSubArray += result[nextSubArray] + 1;

                        // Only the first tag decides the reported type.
                        if (uidLoop == 0)
                        {
                            _firstTagType = HF_TagInfo.IdentifyTagISO15693Type(subArray);
                        }
                    }
                }
                catch { throw new Exceptions.ReaderErrorCodeException(READER_RESULTS.OK_ERROR); }
            }
            // An empty list is reported as null, the same as when no search data came back.
            if (resultList.Count > 0)
            {
                return resultList;
            }
            else
            {
                return null;
            }
        }

        /// <returns>Raw data of ZENDENIX search result (including amount of UIDs etc) or null in case of error / no found tags</returns>
        private static byte[] ReadUIDs_Bytes(ICommunicationHandler _commHandler)
        {
            // A null reply throws. A reply with any other result code, or with a tag count of
            // zero, gives null instead.
            byte[] zendenixResult = ZENDENIX_DIRECT.SearchTxp(_commHandler, 1);
            if (zendenixResult != null)
            {
                if (Protocol_ZENDENIX.GetResultByte(zendenixResult) == READER_RESULTS.OK_COMPLETE)
                {

                    byte[] zendenixDataBytes = Protocol_ZENDENIX.GetDataBytes(zendenixResult);

                    if (zendenixDataBytes != null && zendenixDataBytes[0] > 0) //Amount of found UIDs > 0
                    {
                        return zendenixDataBytes;
                    }
                }
                return null;
            }
            else
            {
                throw new Exceptions.ReaderErrorCodeException(READER_RESULTS.OK_ERROR); ;
            }
        }
        #endregion

        #region Block commands
        /// <returns>Null in case of error</returns>
        /// <exception cref="System.ArgumentException">Tag Type not supported</exception>
        public static byte[] ReadBlock(ICommunicationHandler _commHandler, int tagType, byte _address, byte[] _uid)
        {
            byte[] zendenixTelegramm = null;

            // The frame layout depends on the tag type. Its last two zero bytes are placeholders
            // that SetIso15693CRC overwrites.
            switch (tagType)
            {
                case 22:
                    // Type 22 leads with 0x23 instead of 0x20 and carries one more zero byte after
                    // the address, which makes the frame six bytes.
                    zendenixTelegramm = new byte[] { 0x03, 0x23, _address, 0x00, 0x00, 0x00 };
                    SetIso15693CRC(zendenixTelegramm);
                    break;

                case TAGTYPES_13MHZ.ISO15693_AFI_SELECT:
                    // The frame is 13 bytes: two leading bytes, the 8-byte UID at 2..9, the
                    // address at 10 and the CRC at 11..12. _uid needs at least 8 bytes, or
                    // Array.Copy throws.
                    zendenixTelegramm = new byte[13];
                    zendenixTelegramm[0] = 0x23; zendenixTelegramm[1] = 0x20;
                    Array.Copy(_uid, 0, zendenixTelegramm, 2, 8);
                    zendenixTelegramm[10] = _address;
                    SetIso15693CRC(zendenixTelegramm);
                    break;

                case TAGTYPES_13MHZ.Invalid_TagType:
                    throw new ArgumentException("Tag Type not supported");

                case TAGTYPES_13MHZ.AUTO_ISO15693_AFI:
                    throw new ArgumentException("Tag Type not supported");
                default:
                    // The default frame carries no UID, only the two leading bytes, the address
                    // and the CRC.
                    zendenixTelegramm = new byte[] { 0x03, 0x20, _address, 0x00, 0x00 };
                    SetIso15693CRC(zendenixTelegramm);
                    break;
            }

            if (zendenixTelegramm != null)
            {
                byte[] zendenixResult = ZENDENIX_DIRECT.Envelope(_commHandler, zendenixTelegramm);

                if (zendenixResult != null && Protocol_ZENDENIX.GetResultByte(zendenixResult) == READER_RESULTS.OK_COMPLETE)
                {
                    byte[] data = Protocol_ZENDENIX.GetDataBytes(zendenixResult);

                    if (data != null)
                    {
                        // The second data byte is taken as the status, and zero means success.
                        if (data[1] == 0) //0x00 = No error
                        {
                            // The first two and last two bytes are dropped; a 10-byte reply yields
                            // the 6 bytes at indexes 2..7.
                            byte[] cleanData = new byte[data.Length - 2 - 2]; //- Offset - ErrorCode
                            Array.Copy(data, 2, cleanData, 0, cleanData.Length);

                            return cleanData;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                return null;
            }
            else
            {
                throw new ArgumentException("Tag Type not supported");
            }
        }

        /// <returns>True if successful / False otherwise</returns>
        /// <exception cref="System.ArgumentNullException">_data is null</exception>
        /// <exception cref="System.ArgumentException">Tag Type not supported</exception>
        public static bool WriteBlock(ICommunicationHandler _commHandler, int tagType, byte _address, byte[] _uid, byte[] _data)
        {
            if (_data == null)
            {
                throw new ArgumentNullException(nameof(_data));
            }

            byte[] zendenixTelegramm = null;

            switch (tagType)
            {
                case 7:
                    // The frame holds three header bytes, the data and two CRC bytes; 4 data bytes
                    // give a 9-byte frame, with the data at 3..6 and the CRC at 7..8. Type 7
                    // differs from the default only in its first byte.
                    zendenixTelegramm = new byte[3 + _data.Length + 2];
                    zendenixTelegramm[0] = 0x43;
                    zendenixTelegramm[1] = 0x21;
                    zendenixTelegramm[2] = _address;

                    for (int dataLoop = 0; dataLoop < _data.Length; dataLoop++)
                    {
                        zendenixTelegramm[dataLoop + 3] = _data[dataLoop];
                    }

                    SetIso15693CRC(zendenixTelegramm);
                    break;

                // ISO15693_AFI_SELECT
                case TAGTYPES_13MHZ.ISO15693_AFI_SELECT:
                    // The layout matches ReadBlock's UID frame, with the data placed from index 11
                    // before the CRC.
                    zendenixTelegramm = new byte[11 + _data.Length + 2];
                    zendenixTelegramm[0] = 0x23;
                    zendenixTelegramm[1] = 0x21;
                    Array.Copy(_uid, 0, zendenixTelegramm, 2, 8);
                    zendenixTelegramm[10] = _address;

                    for (int dataLoop = 0; dataLoop < _data.Length; dataLoop++)
                    {
                        zendenixTelegramm[dataLoop + 11] = _data[dataLoop];
                    }
                    SetIso15693CRC(zendenixTelegramm);
                    break;

                // Unsupported case
                case TAGTYPES_13MHZ.Invalid_TagType:
                    throw new ArgumentException("Tag Type not supported");

                default:
                    zendenixTelegramm = new byte[3 + _data.Length + 2];
                    zendenixTelegramm[0] = 0x03;
                    zendenixTelegramm[1] = 0x21;
                    zendenixTelegramm[2] = _address;

                    for (int dataLoop = 0; dataLoop < _data.Length; dataLoop++)
                    {
                        zendenixTelegramm[dataLoop + 3] = _data[dataLoop];
                    }

                    SetIso15693CRC(zendenixTelegramm);
                    break;
            }

            if (zendenixTelegramm != null)
            {
                byte[] zendenixResult = ZENDENIX_DIRECT.Envelope(_commHandler, zendenixTelegramm);

                if (zendenixResult != null && Protocol_ZENDENIX.GetResultByte(zendenixResult) == READER_RESULTS.OK_COMPLETE)
                {
                    byte[] data = Protocol_ZENDENIX.GetDataBytes(zendenixResult);

                    if (data != null && data.Length > 0)
                    {
                        // Success needs a first data byte of zero. A missing or empty reply gives
                        // false.
                        return data[0] == 0; //0x00 = No error
                    }
                }

                return false;
            }
            else
            {
                throw new ArgumentException("Tag Type not supported");
            }
        }

        /// <returns>True in case of success / false otherwise</returns>
        public static bool LockBlock(ICommunicationHandler _commHandler, byte _address)
        {
            // The lock frame carries no UID and does not vary by tag type.
            byte[] zendenixTelegramm = new byte[] { 0x03, 0x22, _address, 0x00, 0x00 };
            SetIso15693CRC(zendenixTelegramm);

            byte[] zendenixResult = ZENDENIX_DIRECT.Envelope(_commHandler, zendenixTelegramm);

            if (zendenixResult != null && Protocol_ZENDENIX.GetResultByte(zendenixResult) == READER_RESULTS.OK_COMPLETE)
            {
                byte[] data = Protocol_ZENDENIX.GetDataBytes(zendenixResult);

                if (data != null && data.Length > 0)
                {
                    return data[0] == 0; //0x00 = No error
                }
            }
            return false;
        }

        /// <param name="data">Data must be at least 2 bytes long</param>
        private static void SetIso15693CRC(byte[] data)
        {
            int i;
            int j;
            int crc;
            byte b;
            // The CRC-16 uses the reflected polynomial 0x8408 and starts at 0xFFFF. It covers
            // every byte except the last two, which receive the result.
            crc = 0xFFFF;
            for (i = 0; i < data.Length - 2; i++)
            {
                b = (byte)(data[i] & 0xFF);
                crc = (crc ^ b) & 0xFFFF;
                for (j = 0; j < 8; j++)
                {
                    if ((crc & 1) != 0)
                    {
                        crc = ((crc >> 1) ^ 0x8408) & 0xFFFF;
                    }
                    else
                    {
                        crc = (crc >> 1) & 0xFFFF;
                    }
                }
            }
            // The complemented CRC is stored low byte first.
            crc = ~crc;
            data[data.Length - 2] = (byte)(crc & 0xFF);
            data[data.Length - 1] = (byte)((crc >> 8) & 0xFF);
        }
        #endregion

        #region Read/Write bytes
        /// <returns>Byte array in case of success / Null otherwise</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">From/Length out of range</exception>
        public static byte[] ReadBytes(ICommunicationHandler _commHandler, byte[] _UID, int _from, int _length)
        {
            if (_from < 0 || _length < 0)
            {
                throw new ArgumentOutOfRangeException("From/Length out of range");
            }

            byte[] returnData = new byte[_length];

            //Get card number
            int tagNumber = -1;
            int tagType = int.MinValue;
            // Discovery exceptions are swallowed, which leaves tagNumber at -1 and tagType at
            // int.MinValue.
            try
            {
                var uids = ReadUIDs(_commHandler, out tagType);

                if (uids == null || uids.Count == 0)
                {
                    return null;
                }
                // The loop does not stop at a match, so if a UID appears twice the last index
                // wins.
                for (byte i = 0; i < uids.Count; i++)
                {
                    if (Compare.CompareByteArrays(_UID, uids[i]))
                    {
                        tagNumber = i;
                    }
                }
            }
            catch { }

            // A null _UID skips this check.
            if (_UID != null && tagNumber == -1)
            {
                throw new ArgumentException("Wrong UID");
            }

            // HF_TagInfo supplies the block length and the block offset used below.
            HF_TagInfo tagInfo = new HF_TagInfo(_UID, tagType);

            int offset = 0;

            // If _from is not even divisor of tagInfo._iblocklength, skip difference at start of first block
            if (_from % tagInfo._iblocklength != 0)
            {
                // The offset counts the bytes to skip in the first block; with a block length of 4
                // and _from 6, the first 2 bytes are skipped.
                offset = _from % tagInfo._iblocklength;
            }

            // The byte position becomes a block address; with a block length of 4, _from 6 and
            // _offset 0 this gives block 1.
            _from = (_from / tagInfo._iblocklength) + tagInfo._offset;

            //Select correct Tag
            byte[] zendenixResult = ZENDENIX_DIRECT.SelectTxp(_commHandler, 1, (byte)tagNumber, 1, 0);

            // A null reply from the select does not stop the read. Only a reply carrying another
            // result code does.
            if (zendenixResult != null && Protocol_ZENDENIX.GetResultByte(zendenixResult) != READER_RESULTS.OK_COMPLETE)
            {
                return null;
            }

            int blockAddress = _from;
            int returnDataPosition = 0;
            // Being a do-while, the loop reads at least one block even when _length is 0.
            do
            {
                byte[] blockData = ISO15693_ZENDENIX.ReadBlock(_commHandler, tagType, (byte)blockAddress, _UID);

                if (blockData != null)
                {
                    foreach (byte singleByte in blockData)
                    {
                        if (offset > 0)
                        {
                            //Skip not needed bytes at start
                            offset--;
                        }
                        else
                        {
                            // Reading 5 bytes from _from 6 with a block length of 4 copies 2 bytes
                            // of block 1 and 3 of block 2. The last byte of block 2 is dropped,
                            // but the position still moves to 6, which ends the loop.
                            if (returnDataPosition < _length)
                            {
                                //Normal copy to return array
                                returnData[returnDataPosition] = singleByte;
                            }

                            //Increase position even if byte does not get copied if _length is not divisor of tagInfo._iblocklength
                            returnDataPosition++;
                        }
                    }
                }
                else
                { 
                    // A failed block read discards everything read so far.
                    return null; 
                }
                blockAddress++;
            }
            while (returnDataPosition < _length);

            // The application state is set to RST_MIS only after a complete read.
            Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS);

            return returnData;
        }

        /// <returns>True in case of success / False otherwise</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">From out of range</exception>
        /// <exception cref="System.ArgumentNullException">_data is null</exception>
        public static bool WriteBytes(ICommunicationHandler _commHandler, byte[] _UID, int _from, byte[] _data, bool _lock)
        {
            if (_from < 0)
            {
                throw new ArgumentOutOfRangeException("From out of range");
            }
            if (_data == null)
            {
                throw new ArgumentNullException(nameof(_data));
            }

            // From here on, length and data follow the widened, block-aligned buffer.
            int length = _data.Length;
            byte[] data = _data;

            //Get tag type
            int tagNumber = -1;
            int tagType = int.MinValue;
            try
            {
                var uids = ReadUIDs(_commHandler, out tagType);

                if (uids == null || uids.Count == 0)
                {
                    return false;
                }
                for (byte i = 0; i < uids.Count; i++)
                {
                    if (Compare.CompareByteArrays(_UID, uids[i]))
                    {
                        tagNumber = i;
                    }
                }
            }
            catch { }

            if (_UID != null && tagNumber == -1)
            {
                throw new ArgumentException("Wrong UID");
            }

            HF_TagInfo tagInfo = new HF_TagInfo(_UID, tagType);

            // Prepend data if _from is not even divisor of tagInfo._iblocklength
            if (_from % tagInfo._iblocklength != 0)
            {
                // With a block length of 4 and _from 6 this gives a startOffset of 4 and a prepend
                // of 2, so bytes 4..5 are read and placed before _data.
                int startOffset = (_from / tagInfo._iblocklength) * tagInfo._iblocklength;

                int prepend = _from - startOffset;

                byte[] oldData = ReadBytes(_commHandler, _UID, startOffset, prepend);

                if (oldData != null)
                {
                    data = new byte[oldData.Length + _data.Length];

                    Array.Copy(oldData, 0, data, 0, oldData.Length);

                    Array.Copy(_data, 0, data, oldData.Length, _data.Length);

                    length = data.Length;

                    // After the merge the write starts on the block boundary.
                    _from = startOffset;
                }
                else
                {
                    return false;
                }
            }

            // Append data if length is not even divisor of tagInfo._iblocklength
            if (length % tagInfo._iblocklength != 0)
            {
                // With a block length of 4 and a length of 5 this gives an endOffset of 8 and an
                // append of 3. The bytes right after the merged range are read and added, so the
                // buffer ends on a block boundary.
                int endOffset = ((length / tagInfo._iblocklength) + 1) * tagInfo._iblocklength;

                int append = endOffset - length;

                // _from has already moved to the aligned start, so _from + length is the first
                // byte after the merged data.
                byte[] oldData = ReadBytes(_commHandler, _UID, _from + length, append);

                if (oldData != null)
                {
                    byte[] newData = new byte[endOffset];

                    Array.Copy(data, 0, newData, 0, data.Length);

                    Array.Copy(oldData, 0, newData, data.Length, oldData.Length);

                    data = newData;

                    length = endOffset;
                }
                else
                {
                    return false;
                }
            }

            //Reset number of found tags
            tagNumber = -1;
            //Get card number
            try
            {
                // The ReadBytes calls above ran their own search, select and SetApplState. The tag
                // list is therefore fetched again and the tag selected anew before writing.
                var uids = ReadUIDs(_commHandler, out tagType);

                if (uids == null || uids.Count == 0)
                {
                    return false;
                }
                for (byte i = 0; i < uids.Count; i++)
                {
                    if (Compare.CompareByteArrays(_UID, uids[i]))
                    {
                        tagNumber = i;
                    }
                }
            }
            catch { }

            // Unlike the first lookup, this check also throws when _UID is null.
            if (tagNumber == -1)
            {
                throw new ArgumentException("Wrong UID");
            }

            //Select correct Tag
            byte[] zendenixResult = ZENDENIX_DIRECT.SelectTxp(_commHandler, 1, (byte)tagNumber, 1, 0);

            if (zendenixResult != null && Protocol_ZENDENIX.GetResultByte(zendenixResult) != READER_RESULTS.OK_COMPLETE)
            {
                return false;
            }

            //Write all Blocks
            _from = (_from / tagInfo._iblocklength) + tagInfo._offset;

            int blockAddress = _from;

            int returnLoop = 0;

            // The same buffer is refilled for each block, and any bytes past the end of data are
            // padded with zeros.
            byte[] blockData = new byte[tagInfo._iblocklength];
            do
            {
                for (int blockdataloop = 0; blockdataloop < blockData.Length; blockdataloop++)
                {
                    if (returnLoop < data.Length)
                    {
                        blockData[blockdataloop] = data[returnLoop];
                    }
                    else
                    {
                        blockData[blockdataloop] = 0x00;
                    }
                    returnLoop++;
                }

                // The first failed write stops the loop, and blocks written before it stay
                // written.
                if (!WriteBlock(_commHandler, tagType, (byte)blockAddress, _UID, blockData)) 
                { 
                    return false; 
                }

                // When _lock is set, each block is locked right after it is written, and a failed
                // lock ends the write with false.
                if (_lock && !LockBlock(_commHandler, (byte)blockAddress))
                {
                    return false;
                }

                blockAddress++;
            }
            while (returnLoop < length);

            // True means every block, and every lock when requested, was acknowledged with a zero
            // status.
            return true;
        }
        #endregion
    }
}
