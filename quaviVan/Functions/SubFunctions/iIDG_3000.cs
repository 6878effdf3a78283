/*
 * Reads and writes HF tag memory through a reader that speaks Protocol_3000: a preloaded code,
 * single blocks, block protection and arbitrary byte ranges. Each single-command method builds a
 * frame with Protocol_3000.GetCommandToSend and sends it through the caller's
 * ICommunicationHandler. It then maps the result byte: OK gives data or true, NoTags gives null or
 * false, and any other code raises ReaderErrorCodeException. ReadBytes and WriteBytes first fetch
 * the UID via PICO_3000.ReadUID and optionally compare it with an expected UID. They then turn
 * byte offsets into block addresses using HF_TagInfo's block length and offset, and loop over
 * ReadBlock16 or WriteBlock16. WriteBytes calls ReadBytes to fill partial blocks at both ends, so
 * only whole blocks are written.
 */
using quaviVan.Exceptions;
using quaviVan.Interfaces;
using quaviVan.Protocols;
using quaviVan.Utils;
using System;

namespace quaviVan.Functions.SubFunctions
{
    /// <summary>
    /// Holds no fields; every method is static and takes the communication handler, so no
    /// connection state lives in this class.
    /// </summary>
    public class iIDG_3000
    {
        /// <summary>
        /// Convenience overload for callers that do not need the tag type; it is discarded.
        /// </summary>
        public static byte[] ReadROC(ICommunicationHandler _commHandler)
        {
            int _tagType;
            return ReadROC(_commHandler, out _tagType);
        }

        public static byte[] ReadROC(ICommunicationHandler _commHandler, out int _tagType)
        {
            // Stays int.MinValue unless the reader answers OK, so a NoTags result returns null
            // with this sentinel.
            _tagType = int.MinValue;

            // The command carries only its code, with no parameters or data section.
            byte[] CommandToSend = Protocol_3000.GetCommandToSend(
                    (byte)Protocol_3000.CommandList.ReadROC,
                    null,
                    null,
                    null);

            try
            {
                byte[] Answer = _commHandler.SendAndReceive(CommandToSend, false);

                if (Answer != null)
                {
                    if (Protocol_3000.GetResultByte(Answer) == (byte)Protocol_3000.ResultList.OK)
                    {
                        _tagType = (int)Protocol_3000.TagTypeList.PreloadedTagType;
                        return Protocol_3000.GetDataBytes(Answer);
                    }
                    else
                    {
                        if (Protocol_3000.GetResultByte(Answer) == (byte)Protocol_3000.ResultList.NoTags)
                        {
                            return null;
                        }
                        else
                        {
                            // Any result other than OK or NoTags becomes an exception carrying the
                            // reader's own code.
                            throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(Answer));
                        }
                    }
                }
            }
            catch (ReaderErrorCodeException reEx)
            {
                // Reader error codes raised above pass through to the caller unchanged.
                throw reEx;
            }
            catch
            {
            }

            // Reached when the handler returns null or throws anything other than
            // ReaderErrorCodeException; both cases are reported as AckTimeOutError.
            throw new ReaderErrorCodeException((byte)Protocol_3000.ResultList.AckTimeOutError);
        }

        /// <summary>
        /// Sends the parameter byte and the one-byte block address as the two command parameters,
        /// and returns the block's data bytes.
        /// </summary>
        public static byte[] ReadBlock16(ICommunicationHandler _commHandler, byte _param, int _tagType, byte _address)
        {
            byte[] Parameters = new byte[2];
            Parameters[0] = _param;
            Parameters[1] = _address;

            // MultiISO_ST tags always get bit 0x08 in the parameter byte; for example, 0x10 is
            // sent as 0x18 and 0x18 stays unchanged.
            if ((_tagType == (int)Protocol_3000.TagTypeList.MultiISO_ST) && ((Parameters[0] & 0x08) == 0))
            {
                Parameters[0] = (byte)(Parameters[0] | 0x08);
            }

            byte[] CommandToSend = Protocol_3000.GetCommandToSend(
                    (byte)Protocol_3000.CommandList.ReadAddr,
                    null,
                    Parameters,
                    null);

            try
            {
                byte[] Answer = _commHandler.SendAndReceive(CommandToSend, false);

                if (Answer != null)
                {
                    if (Protocol_3000.GetResultByte(Answer) == (byte)Protocol_3000.ResultList.OK)
                    {
                        return Protocol_3000.GetDataBytes(Answer);
                    }
                    else
                    {
                        if (Protocol_3000.GetResultByte(Answer) == (byte)Protocol_3000.ResultList.NoTags)
                        {
                            return null;
                        }
                        else
                        {
                            throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(Answer));
                        }
                    }
                }
            }
            catch (ReaderErrorCodeException reEx)
            {
                throw reEx;
            }
            catch
            {
            }

            throw new ReaderErrorCodeException((byte)Protocol_3000.ResultList.AckTimeOutError);
        }

        /// <summary>
        /// Same parameter handling and result mapping as ReadBlock16, with _data sent as the
        /// command's data section; its length is not checked here.
        /// </summary>
        public static bool WriteBlock16(ICommunicationHandler _commHandler, byte _param, int _tagType, byte _address, byte[] _data)
        {
            if (_data == null)
            {
                // Rejected before any command is sent.
                throw new ArgumentNullException(nameof(_data));
            }
            byte[] Parameters = new byte[2];
            Parameters[0] = _param;
            Parameters[1] = _address;

            if ((_tagType == (int)Protocol_3000.TagTypeList.MultiISO_ST) && ((Parameters[0] & 0x08) == 0))
            {
                Parameters[0] = (byte)(Parameters[0] | 0x08);
            }

            byte[] CommandToSend = Protocol_3000.GetCommandToSend(
                    (byte)Protocol_3000.CommandList.WriteAddr,
                    null,
                    Parameters,
                    _data);

            try
            {
                byte[] Answer = _commHandler.SendAndReceive(CommandToSend, false);

                if (Answer != null)
                {
                    if (Protocol_3000.GetResultByte(Answer) == (byte)Protocol_3000.ResultList.OK)
                    {
                        return true;
                    }
                    else
                    {
                        if (Protocol_3000.GetResultByte(Answer) == (byte)Protocol_3000.ResultList.NoTags)
                        {
                            return false;
                        }
                        else
                        {
                            throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(Answer));
                        }
                    }
                }
            }
            catch (ReaderErrorCodeException reEx)
            {
                throw reEx;
            }
            catch
            {
            }

            throw new ReaderErrorCodeException((byte)Protocol_3000.ResultList.AckTimeOutError);
        }

        /// <summary>
        /// Sends the CommandList.ReadProt command with the address as its only parameter; the
        /// result is mapped as in WriteBlock16.
        /// </summary>
        public static bool SetLockBit(ICommunicationHandler _commHandler, byte _address)
        {
            byte[] Parameters = new byte[1];
            Parameters[0] = _address;

            byte[] CommandToSend = Protocol_3000.GetCommandToSend(
                    (byte)Protocol_3000.CommandList.ReadProt,
                    null,
                    Parameters,
                    null);

            try
            {
                byte[] Answer = _commHandler.SendAndReceive(CommandToSend, false);

                if (Answer != null)
                {
                    if (Protocol_3000.GetResultByte(Answer) == (byte)Protocol_3000.ResultList.OK)
                    {
                        return true;
                    }
                    else
                    {
                        if (Protocol_3000.GetResultByte(Answer) == (byte)Protocol_3000.ResultList.NoTags)
                        {
                            return false;
                        }
                        else
                        {
                            throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(Answer));
                        }
                    }
                }
            }
            catch (ReaderErrorCodeException reEx)
            {
                throw reEx;
            }
            catch
            {
            }

            throw new ReaderErrorCodeException((byte)Protocol_3000.ResultList.AckTimeOutError);
        }

        /// <summary>
        /// Returns _length bytes starting at byte offset _from, or null when no tag answers, when
        /// the first block read finds no tag, or when the first retry after a missed block finds
        /// none.
        /// </summary>
        public static byte[] ReadBytes(
            ICommunicationHandler _commHandler,
            byte[] _UID,
            int _from,
            int _length,
            uint _systemMask = (uint)(Protocol_3000.SystemList.ISO_High_Freq_mask | Protocol_3000.SystemList.BandEuropa))
        {
            // Negative offsets or lengths are rejected before the reader is contacted.
            if (_from < 0 || _length < 0)
            {
                throw new ArgumentOutOfRangeException("From/Length out of range");
            }

            byte[] data = new byte[_length];
            // Reading the UID also yields the tag type that drives block size and addressing
            // below.
            byte[] UID = PICO_3000.ReadUID(_commHandler, _systemMask, out int _tagType);
            if (UID == null)
            {
                return null;
            }

            // A null or empty expected UID skips the check; otherwise both length and every byte
            // must match.
            if ((_UID != null) && (_UID.Length > 0))
            {
                if (_UID.Length != UID.Length)
                {
                    throw new ArgumentException("Wrong UID");
                }

                for (int i = 0; i < _UID.Length; ++i)
                {
                    if (_UID[i] != UID[i])
                    {
                        throw new ArgumentException("Wrong UID");
                    }
                }
            }

            // Built from the caller-supplied _UID and the tag type just read.
            HF_TagInfo info = new HF_TagInfo(_UID, _tagType);

            // Example with block length 4 and offset 0: _from 10 gives BytesToSkip 2 and start
            // block 2, so bytes 8 and 9 of block 2 are dropped.
            int BytesToSkip = 0;
            if (_from % info._iblocklength != 0)
            {
                BytesToSkip = _from % info._iblocklength;
            }
            _from = _from / info._iblocklength + info._offset;

            int Position = _from;
            int DataPosition = 0;
            // Bit 0x10 marks that at least one block was read; bit 0x40 marks MultiISO_ST
            // addresses moved above 124.
            byte Param = 0x00;

            do
            {
                if (_tagType == (int)Protocol_3000.TagTypeList.MultiISO_ST)
                {
                    if ((Param & 0x08) != 0)
                    {
                        Param |= 0x08;
                    }

                    // Addresses above 124 are sent reduced by 124 with bit 0x40 set. For example,
                    // block 130 goes out as 6, and later blocks continue from 7 with 0x40 kept.
                    if (Position > 124)
                    {
                        Position -= 124;

                        if ((Param & 0x40) == 0)
                        {
                            Param |= 0x40;
                        }
                    }
                }

                // The position is cast to a byte, so it must fit in one byte after the adjustment
                // above.
                byte[] Block = ReadBlock16(_commHandler, Param, _tagType, (byte)Position);
                if (Block != null)
                {
                    if ((Param & 0x10) == 0)
                    {
                        Param |= 0x10;
                    }

                    foreach (byte b in Block)
                    {
                        if (BytesToSkip > 0)
                        {
                            BytesToSkip -= 1;
                        }
                        else
                        {
                            // The last block may carry bytes past _length; they still advance
                            // DataPosition but are not stored.
                            if (DataPosition < _length)
                            {
                                data[DataPosition] = b;
                            }
                            DataPosition += 1;
                        }
                    }
                }
                else
                {
                    // After a success, a missed block keeps only bit 0x40 and retries the same
                    // position, because continue skips the increment.
                    if ((Param & 0x10) != 0)
                    {
                        Param &= 0x40;
                        continue;
                    }
                    else
                    {
                        // A miss on the very first block means no readable tag, so null is
                        // returned.
                        return null;
                    }
                }

                ++Position;
            }
            while (DataPosition < _length);

            return data;
        }

        /// <summary>
        /// Writes _data at byte offset _from, widening it to whole blocks, and returns false when
        /// no tag answers, when padding cannot be read, or when the first block write finds no tag.
        /// </summary>
        public static bool WriteBytes(
            ICommunicationHandler _commHandler,
            byte[] _UID,
            int _from,
            byte[] _data,
            bool _lock,
            uint _systemMask = (uint)(Protocol_3000.SystemList.ISO_High_Freq_mask | Protocol_3000.SystemList.BandEuropa))
        {
            if (_from < 0)
            {
                throw new ArgumentOutOfRangeException("From out of range");
            }

            if (_data == null)
            {
                throw new ArgumentNullException(nameof(_data));
            }

            int TotalLength = _data.Length;
            byte[] data = _data;

            // The tag type from this read decides block length, offset and MultiISO_ST addressing
            // for the whole write.
            byte[] UID = PICO_3000.ReadUID(_commHandler, _systemMask, out int _tagType);
            if (UID == null)
            {
                return false;
            }

            if ((_UID != null) && (_UID.Length > 0))
            {
                if (_UID.Length != UID.Length)
                {
                    throw new ArgumentException("Wrong UID");
                }

                for (int i = 0; i < _UID.Length; ++i)
                {
                    if (_UID[i] != UID[i])
                    {
                        throw new ArgumentException("Wrong UID");
                    }
                }
            }

            // Built from the caller-supplied _UID, as in ReadBytes.
            HF_TagInfo info = new HF_TagInfo(_UID, _tagType);

            // Example with block length 4: _from 6 reads the 2 existing bytes at 4 and 5 and
            // prepends them, so writing starts at 4.
            if (_from % info._iblocklength != 0)
            {
                int PreBlock = (_from / info._iblocklength) * info._iblocklength;
                // Padding reads pass only the high-frequency mask, not the caller's _systemMask,
                // and each one reads the UID again.
                byte[] PreData = ReadBytes(_commHandler, _UID, PreBlock, _from - PreBlock, (uint)(Protocol_3000.SystemList.ISO_High_Freq_mask));

                if (PreData != null)
                {
                    data = new byte[PreData.Length + _data.Length];

                    Array.Copy(PreData, 0, data, 0, PreData.Length);
                    Array.Copy(_data, 0, data, PreData.Length, _data.Length);

                    TotalLength = data.Length;
                    _from = PreBlock;
                }
                else
                {
                    return false;
                }
            }

            // Example continuing from above: 7 bytes give PostBlock 8, so 1 byte is read from
            // offset 4 + 7 = 11 and appended.
            if (TotalLength % info._iblocklength != 0)
            {
                // PostBlock is a total length rounded up to the next block multiple, not an
                // address.
                int PostBlock = ((TotalLength / info._iblocklength) + 1) * info._iblocklength;
                int BytesToRead = PostBlock - TotalLength;
                byte[] PostData = ReadBytes(_commHandler, _UID, _from + TotalLength, BytesToRead, (uint)(Protocol_3000.SystemList.ISO_High_Freq_mask));

                if (PostData != null)
                {
                    byte[] NewData = new byte[PostBlock];

                    Array.Copy(data, 0, NewData, 0, data.Length);
                    Array.Copy(PostData, 0, NewData, data.Length, PostData.Length);

                    data = NewData;
                    TotalLength = PostBlock;
                }
                else
                {
                    return false;
                }
            }

            // Converts the now block-aligned byte offset into a block number plus the tag's
            // offset, as ReadBytes does.
            _from = _from / info._iblocklength + info._offset;

            int Position = _from;
            int DataPosition = 0;
            byte Param = 0x00;
            // Reused buffer for each outgoing block.
            byte[] divBlock = new byte[info._iblocklength];

            do
            {
                // Bytes past the end of data are sent as zeros, although data is already
                // block-aligned at this point.
                for(int i = 0; i < divBlock.Length; ++i)
                {
                    if (DataPosition < data.Length)
                    {
                        divBlock[i] = data[DataPosition];
                    }
                    else
                    {
                        divBlock[i] = 0;
                    }
                    DataPosition += 1;
                }

                // Applies the same MultiISO_ST address folding above 124 as ReadBytes.
                if (_tagType == (int)Protocol_3000.TagTypeList.MultiISO_ST)
                {
                    if ((Param & 0x08) != 0)
                    {
                        Param |= 0x08;
                    }

                    if (Position > 124)
                    {
                        Position -= 124;

                        if ((Param & 0x40) == 0)
                        {
                            Param |= 0x40;
                        }
                    }
                }

                if (WriteBlock16(_commHandler, Param, _tagType, (byte)Position, divBlock))
                {
                    if ((Param & 0x10) == 0)
                    {
                        Param |= 0x10;
                    }

                    // Each block is protected right after it is written; SetLockBit's result is
                    // ignored.
                    if (_lock)
                    {
                        SetLockBit(_commHandler, (byte)Position);
                    }
                }
                else
                {
                    // After an earlier success, a failed write keeps only bit 0x40 and rewinds
                    // DataPosition by one block, so the same data is written again at the same
                    // position.
                    if ((Param & 0x10) != 0)
                    {
                        Param &= 0x40;
                        DataPosition -= divBlock.Length;
                        continue;
                    }
                    else
                    {
                        // A failure on the first block means no tag accepted the write.
                        return false;
                    }
                }

                ++Position;
            }
            while (DataPosition < TotalLength);

            // Reached only after every block up to TotalLength was written.
            return true;
        }
    }
}
