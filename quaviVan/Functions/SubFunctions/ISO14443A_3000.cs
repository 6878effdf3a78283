using System;
using System.Collections.Generic;
using quaviVan.Protocols;
using quaviVan.Interfaces;
using quaviVan.Exceptions;
using quaviVan.Utils;
using quaviVan.Utils.HelperFunctions;

namespace quaviVan.Functions.SubFunctions
{
    /// <summary>
    /// Tag access over Protocol_3000 in three styles: direct reader commands, transparent-mode
    /// frames via Transparent_3000, and Select-based commands. On their failure paths the
    /// Select-based methods try SelectClose before leaving.
    /// </summary>
    public class ISO14443A_3000
    {
        #region Methods

        /// <summary>
        /// reads the UID of a tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <returns>an array containing the UID</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if the reading fails</exception>
        public static byte[] ReadUID(ICommunicationHandler _commHandler)
        {
            int dummy;
            return ReadUID(_commHandler, out dummy);
        }

        /// <summary>
        /// reads the UID of a tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_tagType">the type of the tag</param>
        /// <returns>an array containing the UID</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if the reading fails</exception>
        public static byte[] ReadUID(ICommunicationHandler _commHandler, out int _tagType)
        {
            // _tagType is set only on success and stays int.MinValue otherwise.
            _tagType = int.MinValue;
            byte[] l_commandToSend = Protocol_3000.GetCommandToSend(CommandTypes_3000.ISO14443A_1_READ_TAG, null, null, null);
            try
            {
                byte[] l_result = _commHandler.SendAndReceive(l_commandToSend, false, int.MinValue);
                if (l_result != null)
                {
                    // The same mapping is used by every direct command here. NO_ERROR returns the
                    // data and ISO14443A_TAG_ERROR returns null (no tag answered). Other result
                    // codes throw ReaderErrorCodeException. A null response, or any non-reader
                    // exception such as one from parsing, is swallowed and becomes
                    // COULD_NOT_EXECUTE.
                    if ((Protocol_3000.GetResultByte(l_result)) == (byte)Error_3000.NO_ERROR)
                    {
                        _tagType = (byte)TagType.ISO14443A_UID;
                        return Protocol_3000.GetDataBytes(l_result);
                    }
                    else if ((Protocol_3000.GetResultByte(l_result)) == (byte)Error_3000.ISO14443A_TAG_ERROR)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(l_result));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch
            { }
            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        /// <summary>
        /// reads a block of data of a tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_address">the number of the block to be read</param>
        /// <returns>an array containing the read data</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if the reading fails</exception>
        public static byte[] ReadBlock(ICommunicationHandler _commHandler, byte _address)
        {
            byte[] l_address = { _address };
            byte[] l_commandToSend = Protocol_3000.GetCommandToSend(CommandTypes_3000.ISO14443A_2_READ_BLOCKS, null, l_address, null);
            try
            {
                byte[] l_result = _commHandler.SendAndReceive(l_commandToSend, false, int.MinValue);
                if (l_result != null)
                {
                    if ((Protocol_3000.GetResultByte(l_result)) == (byte)Error_3000.NO_ERROR)
                    {
                        return Protocol_3000.GetDataBytes(l_result);
                    }
                    else if ((Protocol_3000.GetResultByte(l_result)) == (byte)Error_3000.ISO14443A_TAG_ERROR)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(l_result));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch
            { }
            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        /// <summary>
        /// reads a block of data of a HF-Tag using the transparent-mode
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_address">the number of the block to be read</param>
        /// <returns>an array containing the read data</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if the reading fails</exception>
        public static byte[] ReadBlock_TransparentHf(ICommunicationHandler _commHandler, byte _address)
        {
            // The frame is the command byte followed by the block number. A null reply becomes
            // COULD_NOT_EXECUTE, so this method never returns null.
            byte[] l_cmdToSend = { 0x30, _address };
            byte[] l_readData = Transparent_3000.Execute(_commHandler, 0x02, 0x02, 0x02, 0x02, 0x00, 10, null, l_cmdToSend);
            if (l_readData != null)
            {
                return l_readData;
            }
            else
            {
                throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
            }
        }

        /// <summary>
        /// writes a block of data onto a tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_address">the Address of the block to be written</param>
        /// <param name="_data">the data to be written</param>
        /// <returns>true if the data could be written, false if there was an error with the tag</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if the writing fails</exception>
        /// <exception cref="ArgumentNullException">thrown if the _data-Parameter is null</exception>
        public static bool WriteBlock(ICommunicationHandler _commHandler, byte _address, byte[] _data)
        {
            // Unlike the transparent variant, a tag error is reported as false rather than an
            // exception.
            if (_data == null)
            {
                throw new ArgumentNullException("_data");
            }
            byte[] l_address = { _address };
            byte[] l_commandToSend = Protocol_3000.GetCommandToSend(CommandTypes_3000.ISO14443A_3_WRITE_BLOCK, null, l_address, _data);
            try
            {
                byte[] l_result = _commHandler.SendAndReceive(l_commandToSend, false, int.MinValue);
                if (l_result != null)
                {
                    if ((Protocol_3000.GetResultByte(l_result)) == (byte)Error_3000.NO_ERROR)
                    {
                        return true;
                    }
                    else if ((Protocol_3000.GetResultByte(l_result)) == (byte)Error_3000.ISO14443A_TAG_ERROR)
                    {
                        return false;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(l_result));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch
            { }
            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        /// <summary>
        /// writes a block of data onto a HF-Tag using the transparent-mode
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_address">the number of the block to be written</param>
        /// <param name="_data">the 4-Byte-Array containing the data to write</param>
        /// <returns>an array containing the response from the tag</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if the reading fails</exception>
        public static byte[] WriteBlock_TransparentHf(ICommunicationHandler _commHandler, byte _address, byte[] _data)
        {
            if (_data == null)
            {
                throw new ArgumentNullException("\"_data\" cannot be null");
            }
            // Only the first four bytes of _data are sent; any further bytes are ignored.
            if (_data.Length < 4)
            {
                throw new ArgumentOutOfRangeException("Not enough bytes to write");
            }
            byte[] l_cmdToSend = { 0xA2, _address, _data[0], _data[1], _data[2], _data[3] };
            byte[] l_readData = Transparent_3000.Execute(_commHandler, 0x02, 0x02, 0x02, 0x00, 0x00, 10, null, l_cmdToSend);
            if (l_readData != null)
            {
                return l_readData;
            }
            else
            {
                throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
            }
        }

        /// <summary>
        /// reads a given range of bytes of a HF-Tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_UID">the UID of the tag</param>
        /// <param name="_from">the Starting-Position of the area to be read</param>
        /// <param name="_length">the Number of bytes to read</param>
        /// <returns>an array containing the data read on the given location</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if the reading fails</exception>
        /// <exception cref="ArgumentOutOfRangeException">an exception is thrown if the given range is out of the tag's bounds</exception>
        public static byte[] ReadBytes(ICommunicationHandler _commHandler, byte[] _UID, int _from, int _length)
        {
            // Negative values are rejected. Because the loop is do-while, a zero length still
            // reads one block and then returns an empty array.
            if ((_from < 0) || (_length < 0))
            {
                throw new ArgumentOutOfRangeException("From/Length out of range");
            }
            //Array to store the requested Bytes
            byte[] result = new byte[_length];
            //Read the UID
            int l_tagType;
            // No tag answering ends the read with null before any block is read.
            byte[] uid = ReadUID(_commHandler, out l_tagType);
            if (uid == null)
            {
                return null;
            }
            //Make sure the read tag is the same as expected
            if ((_UID != null) && (_UID.Length > 0))
            {
                if (_UID.Length != uid.Length)
                {
                    throw new ArgumentException("Wrong UID");
                }
                for (int i = 0; i < _UID.Length; i++)
                {
                    if (_UID[i] != uid[i])
                    {
                        throw new ArgumentException("Wrong UID");
                    }
                }
            }
            // HF_TagInfo supplies the block length and the offset added to every block address.
            HF_TagInfo tagInfos = new HF_TagInfo(_UID, l_tagType);
            int bytesToSkip = 0;
            int blockSize = tagInfos._iblocklength;
            // Example with a block length of 4: _from 10 gives bytesToSkip 2 and a start block of
            // 2 plus the offset.
            if ((_from % blockSize) != 0)
            {
                bytesToSkip = _from % blockSize;
            }
            //get the starting block number
            _from = (_from / blockSize) + tagInfos._offset;
            //iterate over the tag until enough Bytes have been read
            int actualBlockAddress = _from;
            int actualPosition = 0;
            do
            {
                byte[] block = ReadBlock(_commHandler, (byte)actualBlockAddress);
                if (block != null)
                {
                    foreach (byte blockValue in block)
                    {
                        if (bytesToSkip > 0)
                        {
                            bytesToSkip--;
                        }
                        else
                        {
                            // Bytes past _length in the last block are counted but dropped, so the
                            // result is always exactly _length bytes.
                            if (actualPosition < _length)
                            {
                                result[actualPosition] = blockValue;
                            }
                            actualPosition++;
                        }
                    }
                }
                else
                {
                    // One block returning null aborts the whole read with null, and bytes already
                    // collected are discarded.
                    return null;
                }
                actualBlockAddress += 4;
            }
            while (actualPosition < _length);
            return result;
        }

        /// <summary>
        /// reads a given range of bytes of a ISO14443-4-HF-Tag using the transparent-mode
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_UID">the UID of the ISO14443-4-tag</param>
        /// <param name="_from">the Starting-Position of the area to be read</param>
        /// <param name="_length">the Number of bytes to read</param>
        /// <returns>an array containing the data read on the given location</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if the reading fails</exception>
        /// <exception cref="ArgumentOutOfRangeException">an exception is thrown if the given range is out of the tag's bounds</exception>
        public static byte[] ReadBytes_TransparentHf(ICommunicationHandler _commHandler, byte[] _UID, int _from, int _length)
        {
            if ((_from < 0) || (_length < 0))
            {
                throw new ArgumentOutOfRangeException("From/Length out of range");
            }
            //Array to store the requested Bytes
            byte[] result = new byte[_length];
            //Read the UID
            int l_tagType;
            // _UID must be non-null here. Its length is compared without the null-or-empty check
            // that ReadBytes makes.
            byte[] uid = ReadUID(_commHandler, out l_tagType);
            if (uid == null)
            {
                return null;
            }
            //Make sure the read tag is the same as expected
            if (_UID.Length != uid.Length)
            {
                throw new ArgumentException("Wrong UID");
            }
            for (int i = 0; i < _UID.Length; i++)
            {
                if (_UID[i] != uid[i])
                {
                    throw new ArgumentException("Wrong UID");
                }
            }
            HF_TagInfo tagInfos = new HF_TagInfo(_UID, l_tagType);
            int bytesToSkip = 0;
            int blockSize = tagInfos._iblocklength;
            if ((_from % blockSize) != 0)
            {
                bytesToSkip = _from % blockSize;
            }
            //get the starting block number
            _from = (_from / blockSize) + tagInfos._offset;
            //iterate over the tag until enough Bytes have been read
            int actualBlockAddress = _from;
            int actualPosition = 0;
            do
            {
                // ReadBlock_TransparentHf throws instead of returning null, so a failed block read
                // surfaces as ReaderErrorCodeException.
                byte[] block = ReadBlock_TransparentHf(_commHandler, (byte)actualBlockAddress);
                if (block != null)
                {
                    foreach (byte blockValue in block)
                    {
                        if (bytesToSkip > 0)
                        {
                            bytesToSkip--;
                        }
                        else
                        {
                            if (actualPosition < _length)
                            {
                                result[actualPosition] = blockValue;
                            }
                            actualPosition++;
                        }
                    }
                }
                else
                {
                    return null;
                }
                actualBlockAddress += 4;
            }
            while (actualPosition < _length);
            return result;
        }

        /// <summary>
        /// reads a given range of bytes of a ISO14443A-HF-Tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_UID">the UID of the ISO14443-4-tag</param>
        /// <param name="_from">the Starting-Position of the area to be read</param>
        /// <param name="_length">the Number of bytes to read</param>
        /// <returns>an array containing the data read on the given location</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if the reading fails</exception>
        /// <exception cref="ArgumentOutOfRangeException">an exception is thrown if the given range is out of the tag's bounds</exception>
        public static byte[] ReadBytes_TransparentISO14443(ICommunicationHandler _commHandler, byte[] _UID, int _from, int _length)
        {
            if ((_from < 0) || (_length < 0))
            {
                throw new ArgumentOutOfRangeException("From/Length out of range");
            }
            //Array to store the requested Bytes
            byte[] result = new byte[_length];
            //Helper class to calculate the blockaddress
            HF_TagInfo tagInfos = new HF_TagInfo(_UID, (byte)TagType.ISO14443A_UID);
            //Check if the first Block has to be dropped i.e. if the starting of the read area is not the starting of a block
            //and calculate the starting block
            int bytesToSkip = 0;
            int blockSize = tagInfos._iblocklength;
            if ((_from % blockSize) != 0)
            {
                bytesToSkip = _from % blockSize;
            }
            //get the starting block number
            _from = (_from / blockSize) + tagInfos._offset;
            //iterate over the tag until enough Bytes have been read
            int actualBlockAddress = _from;
            int actualPosition = 0;
            try
            {
                // If Select fails, SelectClose is still attempted and the method returns null.
                // Errors from SelectClose are swallowed so they never replace the original result
                // or exception.
                if (Select(_commHandler, _UID))
                {
                    try
                    {
                        //read the blocks one by one an store them Byte-by-Byte until enough bytes have been read
                        do
                        {
                            // A null block, meaning a tag error, closes the selection and returns
                            // null. Bytes already collected are discarded.
                            byte[] block = SelectedReadBlocks(_commHandler, (byte)actualBlockAddress);
                            if (block != null)
                            {
                                foreach (byte blockValue in block)
                                {
                                    if (bytesToSkip > 0)
                                    {
                                        bytesToSkip--;
                                    }
                                    else
                                    {
                                        if (actualPosition < _length)
                                        {
                                            result[actualPosition] = blockValue;
                                        }
                                        actualPosition++;
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    SelectClose(_commHandler);
                                }
                                catch
                                { }
                                return null;
                            }
                            actualBlockAddress += 4;
                        }
                        while (actualPosition < _length);
                        return result;
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            SelectClose(_commHandler);
                        }
                        catch
                        { }
                        throw ex;
                    }
                }
                else
                {
                    try
                    {
                        SelectClose(_commHandler);
                    }
                    catch
                    { }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    SelectClose(_commHandler);
                }
                catch
                { }
                throw ex;
            }
            return null;
        }


        /// <summary>
        /// reads a given range of bytes of a ISO14443A-Tag using the transparent-mode reading multiple Blocks
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_UID">the UID of the ISO14443-4-tag</param>
        /// <param name="_from">the Starting-Position of the area to be read</param>
        /// <param name="_length">the Number of bytes to read</param>
        /// <returns>an array containing the data read on the given location</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if the reading fails</exception>
        /// <exception cref="ArgumentOutOfRangeException">an exception is thrown if the given range is out of the tag's bounds</exception>
        public static byte[] ReadBytes_TransparentISO14443MultipleBlocks(ICommunicationHandler _commHandler, byte[] _UID, int _from, int _length)
        {
            if ((_from < 0) || (_length < 0))
            {
                throw new ArgumentOutOfRangeException("From/Length out of range");
            }
            //Array to store the requested Bytes
            byte[] result = new byte[_length];
            //Helper class to calculate the blockaddress
            HF_TagInfo tagInfos = new HF_TagInfo(_UID, (byte)TagType.ISO14443A_UID);
            //Check if the first Block has to be dropped i.e. if the starting of the read area is not the starting of a block
            //and calculate the starting block
            int bytesToSkip = 0;
            int blockSize = tagInfos._iblocklength;
            if ((_from % blockSize) != 0)
            {
                bytesToSkip = _from % blockSize;
            }
            //get the starting block number
            _from = (_from / blockSize) + tagInfos._offset;
            //iterate over the tag until enough Bytes have been read
            int actualBlockAddress = _from;
            int actualPosition = 0;
            try
            {
                if (Select(_commHandler, _UID))
                {
                    try
                    {
                        //read the blocks and store them Byte-by-Byte until enough bytes have been read
                        do
                        {
                            //calculate the number of blocks, we want to read
                            int missingBytes = _length - actualPosition;
                            // Reads are counted in 16-byte units and capped at 15 per command,
                            // matching the check in SelectedReadBlocks. Example: 100 missing bytes
                            // need ceil(6.25) = 7 units, and 300 missing bytes are capped at 15.
                            // bytesToSkip is not included in the count, so the loop reads again if
                            // the skipped bytes leave it short.
                            int blocksToRead = (missingBytes > (15 * 16)) ? 15 : (int)Math.Ceiling(missingBytes / 16d);
                            byte[] block = SelectedReadBlocks(_commHandler, (byte)actualBlockAddress, (byte)blocksToRead);
                            if (block != null)
                            {
                                foreach (byte blockValue in block)
                                {
                                    if (bytesToSkip > 0)
                                    {
                                        bytesToSkip--;
                                    }
                                    else
                                    {
                                        if (actualPosition < _length)
                                        {
                                            result[actualPosition] = blockValue;
                                        }
                                        actualPosition++;
                                    }
                                }
                                // The address advances by four for every 16 bytes returned, so a
                                // shorter reply advances it less.
                                actualBlockAddress += block.Length / 4;
                            }
                            else
                            {
                                try
                                {
                                    SelectClose(_commHandler);
                                }
                                catch
                                { }
                                return null;
                            }
                        }
                        while (actualPosition < _length);
                        return result;
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            SelectClose(_commHandler);
                        }
                        catch
                        { }
                        throw ex;
                    }
                }
                else
                {
                    try
                    {
                        SelectClose(_commHandler);
                    }
                    catch
                    { }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    SelectClose(_commHandler);
                }
                catch
                { }
                throw ex;
            }
            return null;
        }

        /// <summary>
        /// writes a range of data onto a HF-Tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_UID">the UID of the tag</param>
        /// <param name="_from">the position where writing is started</param>
        /// <param name="_data">the data to write</param>
        /// <param name="_lock">true to lock the area in the chip</param>
        /// <returns>true if the write operation was successfull</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if the reading fails</exception>
        /// <exception cref="ArgumentNullException">thrown if the _data-Parameter is null</exception>
        public static bool WriteBytes(ICommunicationHandler _commHandler, byte[] _UID, int _from, byte[] _data, bool _lock)
        {
            // _from must be non-negative and _data non-null. Locking is rejected outright.
            if (_from < 0)
            {
                throw new ArgumentOutOfRangeException("From out of range");
            }
            if (_data == null)
            {
                throw new ArgumentNullException("_data");
            }
            if (_lock)
            {
                throw new ArgumentException("Lock not supported.");
            }
            //Prepare the user-input
            int l_datalength = _data.Length;
            byte[] dataToWrite = _data;
            //Find out, whether the Tag is correct
            int l_tagType;
            byte[] uid = ReadUID(_commHandler, out l_tagType);
            if (uid == null)
            {
                return false;
            }
            // As in ReadBytes, the UID is compared only when an expected one is given.
            if ((_UID != null) && (_UID.Length != 0))
            {
                if (_UID.Length != uid.Length)
                {
                    throw new ArgumentException("Wrong UID");
                }
                for (int i = 0; i < _UID.Length; i++)
                {
                    if (_UID[i] != uid[i])
                    {
                        throw new ArgumentException("Wrong UID");
                    }
                }
            }
            HF_TagInfo tagInfos = new HF_TagInfo(_UID, l_tagType);

            // A write that starts inside a block reads that block's leading bytes and prepends
            // them, so writing begins on a block boundary. Example with a block length of 4: _from
            // 6 with 5 data bytes gives start 4, reads 2 bytes, and makes dataToWrite 7 bytes from
            // _from 4.
            if ((_from % tagInfos._iblocklength) != 0)
            {
                int start = (_from / tagInfos._iblocklength) * tagInfos._iblocklength;
                // ReadBytes reads the UID again and re-checks it for this prefix.
                byte[] previousData = ReadBytes(_commHandler, _UID, start, (_from - start));
                if (previousData != null)
                {
                    dataToWrite = new byte[previousData.Length + _data.Length];
                    System.Array.Copy(previousData, 0, dataToWrite, 0, previousData.Length);
                    System.Array.Copy(_data, 0, dataToWrite, previousData.Length, _data.Length);
                    l_datalength = dataToWrite.Length;
                    _from = start;
                }
                else
                {
                    return false;
                }
            }
            // A write that ends inside a block reads the rest of that block from the tag and
            // appends it. Continuing the example, 7 bytes round up to 8, and 1 byte is read at
            // position 11.
            if ((l_datalength % tagInfos._iblocklength) != 0)
            {
                int oldLength = l_datalength;
                l_datalength = ((l_datalength / tagInfos._iblocklength) + 1) * tagInfos._iblocklength;
                int missingBytesCount = l_datalength - oldLength;
                byte[] endData = ReadBytes(_commHandler, _UID, _from + oldLength, missingBytesCount);
                if (endData != null)
                {
                    byte[] restoredData = new byte[l_datalength];
                    System.Array.Copy(dataToWrite, 0, restoredData, 0, dataToWrite.Length);
                    System.Array.Copy(endData, 0, restoredData, dataToWrite.Length, endData.Length);
                    dataToWrite = restoredData;
                }
                else
                {
                    return false;
                }
            }
            //determine the start-block
            _from = (_from / tagInfos._iblocklength) + tagInfos._offset;

            //actual block address
            int blockAddress = _from;
            // Position in the Byte-Array
            int pos = 0;
            //for override the used block always with (blocklength) bytes
            byte[] toWrite = new byte[tagInfos._iblocklength];
            // Each pass sends exactly one block, and positions past dataToWrite are sent as zero.
            // Because the loop is do-while, at least one block is always written.
            do
            {
                for (int i = 0; i < toWrite.Length; i++)
                {
                    if (pos < dataToWrite.Length)
                    {
                        toWrite[i] = dataToWrite[pos];
                    }
                    else
                    {
                        toWrite[i] = 0x00;
                    }
                    pos++;
                }
                // A tag error stops the write with false. Blocks written before it stay written.
                if (!WriteBlock(_commHandler, (byte)blockAddress, toWrite))
                {
                    return false;
                }
                blockAddress++;
            } while (pos < l_datalength)
                ;
            return true;
        }

        /// <summary>
        /// writes a range of data onto a TransparentHF-Tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_UID">the UID of the tag</param>
        /// <param name="_from">the position where writing is started</param>
        /// <param name="_data">the data to write</param>
        /// <param name="_lock">true to lock the area in the chip</param>
        /// <returns>true if the write operation was successfull</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if the reading fails</exception>
        /// <exception cref="ArgumentNullException">thrown if the _data-Parameter is null</exception>
        public static bool WriteBytes_TransparentHf(ICommunicationHandler _commHandler, byte[] _UID, int _from, byte[] _data, bool _lock)
        {
            if (_from < 0)
            {
                throw new ArgumentOutOfRangeException("From out of range");
            }
            if (_data == null)
            {
                throw new ArgumentNullException("_data");
            }
            if (_lock)
            {
                throw new ArgumentException("Lock not supported.");
            }
            //Prepare the user-input
            int l_datalength = _data.Length;
            byte[] dataToWrite = _data;
            //Find out, whether the Tag is correct
            int l_tagType;
            byte[] uid = ReadUID(_commHandler, out l_tagType);
            if (uid == null)
            {
                return false;
            }
            if (_UID.Length != uid.Length)
            {
                throw new ArgumentException("Wrong UID");
            }
            for (int i = 0; i < _UID.Length; i++)
            {
                if (_UID[i] != uid[i])
                {
                    throw new ArgumentException("Wrong UID");
                }
            }
            HF_TagInfo tagInfos = new HF_TagInfo(_UID, l_tagType);

            if ((_from % tagInfos._iblocklength) != 0)
            {
                int start = (_from / tagInfos._iblocklength) * tagInfos._iblocklength;
                // The whole containing block is read, and only its first (_from - start) bytes are
                // kept in front of _data.
                byte[] previousData = ReadBlock_TransparentHf(_commHandler, (byte)((_from / tagInfos._iblocklength) + tagInfos._offset));
                if (previousData != null)
                {
                    dataToWrite = new byte[(_from - start) + _data.Length];
                    System.Array.Copy(previousData, 0, dataToWrite, 0, _from - start);
                    System.Array.Copy(_data, 0, dataToWrite, _from - start, _data.Length);
                    l_datalength = dataToWrite.Length;
                    _from = start;
                }
                else
                {
                    return false;
                }
            }
            if ((l_datalength % tagInfos._iblocklength) != 0)
            {
                int oldLength = l_datalength;
                l_datalength = ((l_datalength / tagInfos._iblocklength) + 1) * tagInfos._iblocklength;
                // The end block is found from the unpadded end. _from is block-aligned by now, so
                // oldLength % blocklength is the end's offset inside that block. Example: _from 4
                // with 7 bytes reads block 2 plus the offset and copies 1 byte from index 3.
                byte[] endData = ReadBlock_TransparentHf(_commHandler, (byte)(((_from + oldLength) / tagInfos._iblocklength) + tagInfos._offset));
                if (endData != null)
                {
                    byte[] restoredData = new byte[l_datalength];
                    System.Array.Copy(dataToWrite, 0, restoredData, 0, dataToWrite.Length);
                    System.Array.Copy(endData, oldLength % tagInfos._iblocklength, restoredData, dataToWrite.Length, l_datalength - oldLength);
                    dataToWrite = restoredData;
                }
                else
                {
                    return false;
                }
            }
            //determine the start-block
            _from = (_from / tagInfos._iblocklength) + tagInfos._offset;

            //actual block address
            int blockAddress = _from;
            // Position in the Byte-Array
            int pos = 0;
            //for override the used block always with (blocklength) bytes
            byte[] toWrite = new byte[tagInfos._iblocklength];
            do
            {
                for (int i = 0; i < toWrite.Length; i++)
                {
                    if (pos < dataToWrite.Length)
                    {
                        toWrite[i] = dataToWrite[pos];
                    }
                    else
                    {
                        toWrite[i] = 0x00;
                    }
                    pos++;
                }
                byte[] l_ack = WriteBlock_TransparentHf(_commHandler, (byte)blockAddress, toWrite);
                // A block counts as written only if the tag replies with exactly one byte, equal
                // to 0x0A. Anything else ends the write with false.
                if (l_ack.Length != 1)
                {
                    return false;
                }
                if (l_ack[0] != 0x0A)
                {
                    return false;
                }
                blockAddress++;
            } while (pos < l_datalength)
                ;
            return true;
        }

        /// <summary>
        /// writes a range of data onto a ISO14443A-Tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_UID">the UID of the ISO14443A tag</param>
        /// <param name="_from">the position where writing is started</param>
        /// <param name="_data">the data to write</param>
        /// <param name="_lock">true to lock the area in the chip</param>
        /// <returns>true if the write operation was successfull</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if the reading fails</exception>
        /// <exception cref="ArgumentNullException">thrown if the _data-Parameter is null</exception>
        public static bool WriteBytes_TransparentISO14443(ICommunicationHandler _commHandler, byte[] _UID, int _from, byte[] _data, bool _lock)
        {
            if (_from < 0)
            {
                throw new ArgumentOutOfRangeException("From out of range");
            }
            if (_data == null)
            {
                throw new ArgumentNullException("_data");
            }
            if (_lock)
            {
                throw new ArgumentException("Lock not supported.");
            }
            //Prepare the user-input
            int l_datalength = _data.Length;
            byte[] dataToWrite = _data;
            //Helper class to calculate the blockaddress
            HF_TagInfo tagInfos = new HF_TagInfo(_UID, (byte)TagType.ISO14443A_UID);
            try
            {
                if (Select(_commHandler, _UID))
                {
                    if ((_from % tagInfos._iblocklength) != 0)
                    {
                        int start = (_from / tagInfos._iblocklength) * tagInfos._iblocklength;
                        try
                        {
                            // A null read means a tag error. The selection is closed and false is
                            // returned before anything is written.
                            byte[] previousData = SelectedReadBlocks(_commHandler, (byte)((_from / tagInfos._iblocklength) + tagInfos._offset));
                            if (previousData != null)
                            {
                                dataToWrite = new byte[(_from - start) + _data.Length];
                                System.Array.Copy(previousData, 0, dataToWrite, 0, _from - start);
                                System.Array.Copy(_data, 0, dataToWrite, _from - start, _data.Length);
                                l_datalength = dataToWrite.Length;
                                _from = start;
                            }
                            else
                            {
                                try
                                {
                                    SelectClose(_commHandler);
                                }
                                catch
                                { }
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                SelectClose(_commHandler);
                            }
                            catch
                            { }
                            throw ex;
                        }
                    }
                    if ((l_datalength % tagInfos._iblocklength) != 0)
                    {
                        int oldLength = l_datalength;
                        l_datalength = ((l_datalength / tagInfos._iblocklength) + 1) * tagInfos._iblocklength;
                        try
                        {
                            byte[] endData = SelectedReadBlocks(_commHandler, (byte)(((_from + oldLength) / tagInfos._iblocklength) + tagInfos._offset));
                            if (endData != null)
                            {
                                byte[] restoredData = new byte[l_datalength];
                                System.Array.Copy(dataToWrite, 0, restoredData, 0, dataToWrite.Length);
                                System.Array.Copy(endData, oldLength % tagInfos._iblocklength, restoredData, dataToWrite.Length, l_datalength - oldLength);
                                dataToWrite = restoredData;
                            }
                            else
                            {
                                try
                                {
                                    SelectClose(_commHandler);
                                }
                                catch
                                { }
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                SelectClose(_commHandler);
                            }
                            catch
                            { }
                            throw ex;
                        }
                    }
                    //determine the start-block
                    _from = (_from / tagInfos._iblocklength) + tagInfos._offset;

                    //actual block address
                    int blockAddress = _from;
                    // Position in the Byte-Array
                    int pos = 0;
                    //for override the used block always with (blocklength) bytes
                    byte[] toWrite = new byte[tagInfos._iblocklength];
                    try
                    {
                        do
                        {
                            for (int i = 0; i < toWrite.Length; i++)
                            {
                                if (pos < dataToWrite.Length)
                                {
                                    toWrite[i] = dataToWrite[pos];
                                }
                                else
                                {
                                    toWrite[i] = 0x00;
                                }
                                pos++;
                            }
                            // A failed block write closes the selection and returns false. Blocks
                            // written before it stay written.
                            if (!SelectedWriteBlock(_commHandler, (byte)blockAddress, toWrite))
                            {
                                try
                                {
                                    SelectClose(_commHandler);
                                }
                                catch
                                { }
                                return false;
                            }
                            blockAddress++;
                        } while (pos < l_datalength)
                            ;
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            SelectClose(_commHandler);
                        }
                        catch
                        { }
                        throw ex;
                    }
                }
                else
                {
                    // If Select fails, SelectClose is still attempted and the method returns
                    // false.
                    try
                    {
                        SelectClose(_commHandler);
                    }
                    catch
                    { }
                    return false;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    SelectClose(_commHandler);
                }
                catch
                { }
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// writes a range of data onto a ISO14443A-Tag using multiple blocks
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_UID">the UID of the ISO14443A tag</param>
        /// <param name="_from">the position where writing is started</param>
        /// <param name="_data">the data to write</param>
        /// <param name="_lock">true to lock the area in the chip</param>
        /// <returns>true if the write operation was successfull</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if the reading fails</exception>
        /// <exception cref="ArgumentNullException">thrown if the _data-Parameter is null</exception>
        public static bool WriteBytes_TransparentISO14443MultipleBlocks(ICommunicationHandler _commHandler, byte[] _UID, int _from, byte[] _data, bool _lock)
        {
            if (_from < 0)
            {
                throw new ArgumentOutOfRangeException("From out of range");
            }
            if (_data == null)
            {
                throw new ArgumentNullException("_data");
            }
            if (_lock)
            {
                throw new ArgumentException("Lock not supported.");
            }
            //Prepare the user-input
            int l_datalength = _data.Length;
            byte[] dataToWrite = _data;
            //Helper class to calculate the blockaddress
            HF_TagInfo tagInfos = new HF_TagInfo(_UID, (byte)TagType.ISO14443A_UID);
            try
            {
                if (Select(_commHandler, _UID))
                {
                    if ((_from % tagInfos._iblocklength) != 0)
                    {
                        int start = (_from / tagInfos._iblocklength) * tagInfos._iblocklength;
                        try
                        {
                            byte[] previousData = SelectedReadBlocks(_commHandler, (byte)((_from / tagInfos._iblocklength) + tagInfos._offset));
                            if (previousData != null)
                            {
                                dataToWrite = new byte[(_from - start) + _data.Length];
                                System.Array.Copy(previousData, 0, dataToWrite, 0, _from - start);
                                System.Array.Copy(_data, 0, dataToWrite, _from - start, _data.Length);
                                l_datalength = dataToWrite.Length;
                                _from = start;
                            }
                            else
                            {
                                try
                                {
                                    SelectClose(_commHandler);
                                }
                                catch
                                { }
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                SelectClose(_commHandler);
                            }
                            catch
                            { }
                            throw ex;
                        }
                    }
                    if ((l_datalength % tagInfos._iblocklength) != 0)
                    {
                        int oldLength = l_datalength;
                        l_datalength = ((l_datalength / tagInfos._iblocklength) + 1) * tagInfos._iblocklength;
                        try
                        {
                            byte[] endData = SelectedReadBlocks(_commHandler, (byte)(((_from + oldLength) / tagInfos._iblocklength) + tagInfos._offset));
                            if (endData != null)
                            {
                                byte[] restoredData = new byte[l_datalength];
                                System.Array.Copy(dataToWrite, 0, restoredData, 0, dataToWrite.Length);
                                System.Array.Copy(endData, oldLength % tagInfos._iblocklength, restoredData, dataToWrite.Length, l_datalength - oldLength);
                                dataToWrite = restoredData;
                            }
                            else
                            {
                                try
                                {
                                    SelectClose(_commHandler);
                                }
                                catch
                                { }
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                SelectClose(_commHandler);
                            }
                            catch
                            { }
                            throw ex;
                        } 
                    }
                    //determine the start-block
                    _from = (_from / tagInfos._iblocklength) + tagInfos._offset;

                    //actual block address
                    int blockAddress = _from + (l_datalength / tagInfos._iblocklength);
                    // Position in the Byte-Array
                    int pos = l_datalength - 1;
                    //the number of bytes to write
                    int toWriteSize = l_datalength;
                    try
                    {
                        do
                        {
                            //in one run, we can only write 200 Bytes, otherwise the command will fail (write 50 blocks)
                            byte[] toWrite;
                            // 200 bytes stays under the 252-byte limit in SelectedWriteBlocks.
                            // l_datalength is already a multiple of the block length, which keeps
                            // every chunk a multiple of 4 when that length is 4.
                            if (toWriteSize > 200)
                            {
                                toWrite = new byte[200];
                            }
                            else
                            {
                                toWrite = new byte[toWriteSize];
                            }
                            //set the actual Blockaddress(-start)
                            blockAddress = blockAddress - (toWrite.Length / tagInfos._iblocklength);
                            for (int i = toWrite.Length - 1; i >= 0; i--)
                            {
                                if (pos < dataToWrite.Length)
                                {
                                    toWrite[i] = dataToWrite[pos];
                                }
                                else
                                {
                                    toWrite[i] = 0x00;
                                }
                                pos--;
                            }
                            //transmission of one pack with maximum 200 Bytes (the non-transparent mode only supports this)
                            if (!SelectedWriteBlocks(_commHandler, (byte)blockAddress, toWrite, false))
                            {
                                try
                                {
                                    SelectClose(_commHandler);
                                }
                                catch
                                { }
                                return false;
                            }
                            toWriteSize -= toWrite.Length;
                        }
                        // After the last chunk pos is -1, which ends the loop.
                        while (pos > 0)
                            ;
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            SelectClose(_commHandler);
                        }
                        catch
                        { }
                        throw ex;
                    }
                }
                else
                {
                    try
                    {
                        SelectClose(_commHandler);
                    }
                    catch
                    { }
                    return false;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    SelectClose(_commHandler);
                }
                catch
                { }
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// reads the UID as well as the SAK of an ISO14443A-Tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <returns>the UID and the SAK of the tag</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if executing the command fails</exception>
        public static ISO14443A_UidSak ReadUidSak(ICommunicationHandler _commHandler)
        {
            byte[] l_uid = null;
            //first cascade level
            byte[] l_cmdRaw = { 0x26 };
            // The reply to this first frame only has to be non-null; its content is not inspected.
            byte[] l_result = Transparent_3000.Execute(_commHandler, 0x02, 0x02, 0x00, 0x00, 0x00, 10, new byte[] { 0x07, 0x00 }, l_cmdRaw);
            if (l_result != null)
            {
                l_cmdRaw = new byte[] { 0x93, 0x20 };
                l_result = Transparent_3000.Execute(_commHandler, 0x02, 0x02, 0x00, 0x00, 0x00, 10, null, l_cmdRaw);
                if (l_result != null)
                {
                    //fifth Byte is the BCC (can be ignored because in case of error, the tag will return an error-code
                    if (l_result.Length != 5)
                    {
                        // A reply of any other length is treated as a tag error rather than a
                        // transport failure.
                        throw new ReaderErrorCodeException(Error_3000.ISO14443A_TAG_ERROR);
                    }
                    l_uid = new byte[4];
                    System.Array.Copy(l_result, 0, l_uid, 0, 4);
                    // The select frame echoes all five received bytes, check byte included.
                    l_cmdRaw = new byte[] { 0x93, 0x70, l_result[0], l_result[1], l_result[2], l_result[3], l_result[4] };
                    // The first byte of this reply is both returned as SAK and tested for 0x04 to
                    // decide whether another level follows.
                    l_result = Transparent_3000.Execute(_commHandler, 0x02, 0x02, 0x02, 0x02, 0x00, 10, null, l_cmdRaw);
                    if (l_result != null)
                    {
                        //is 0x04 then there are more cascade levels
                        if (l_result[0] != 0x04)
                        {
                            //this is the last cascade level
                            return new ISO14443A_UidSak(l_uid, l_result[0]);
                        }
                        else
                        {
                            //allocate space for bigger UID
                            l_uid = ArrayFunctions.GetCopyWithNewLength(l_uid, 7);
                            //shift of 3 Bytes (overwrite CL-Tag
                            System.Array.Copy(l_uid, 1, l_uid, 0, 3);
                            //second cascade level
                            l_cmdRaw = new byte[] { 0x95, 0x20 };
                            // After the shift the 7-byte UID holds level-1 bytes 1–3 at positions
                            // 0–2. The level-2 bytes go to positions 3–6.
                            l_result = Transparent_3000.Execute(_commHandler, 0x02, 0x02, 0x00, 0x00, 0x00, 10, null, l_cmdRaw);
                            if (l_result != null)
                            {
                                if (l_result.Length != 5)
                                {
                                    throw new ReaderErrorCodeException(Error_3000.ISO14443A_TAG_ERROR);
                                }
                                System.Array.Copy(l_result, 0, l_uid, 3, 4);
                                l_cmdRaw = new byte[] { 0x95, 0x70, l_result[0], l_result[1], l_result[2], l_result[3], l_result[4] };
                                l_result = Transparent_3000.Execute(_commHandler, 0x02, 0x02, 0x02, 0x02, 0x00, 10, null, l_cmdRaw);
                                if (l_result != null)
                                {
                                    //is 0x04 then there are more cascade levels
                                    if (l_result[0] != 0x04)
                                    {
                                        //this is the last cascade level
                                        return new ISO14443A_UidSak(l_uid, l_result[0]);
                                    }
                                    else
                                    {
                                        //allocate space for bigger UID
                                        l_uid = ArrayFunctions.GetCopyWithNewLength(l_uid, 10);
                                        //shift of 3 Bytes (overwrite CL-Tag
                                        System.Array.Copy(l_uid, 4, l_uid, 3, 3);
                                        //third cascade level
                                        l_cmdRaw = new byte[] { 0x97, 0x20 };
                                        // After this shift the 10-byte UID holds level-1 bytes at
                                        // 0–2 and level-2 bytes 1–3 at 3–5. The level-3 bytes go
                                        // to 6–9.
                                        l_result = Transparent_3000.Execute(_commHandler, 0x02, 0x02, 0x00, 0x00, 0x00, 10, null, l_cmdRaw);
                                        if (l_result != null)
                                        {
                                            if (l_result.Length != 5)
                                            {
                                                throw new ReaderErrorCodeException(Error_3000.ISO14443A_TAG_ERROR);
                                            }
                                            System.Array.Copy(l_result, 0, l_uid, 6, 4);
                                            l_cmdRaw = new byte[] { 0x97, 0x70, l_result[0], l_result[1], l_result[2], l_result[3], l_result[4] };
                                            l_result = Transparent_3000.Execute(_commHandler, 0x02, 0x02, 0x02, 0x02, 0x00, 10, null, l_cmdRaw);
                                            if (l_result != null)
                                            {
                                                // The third level is taken as the last, with no 0x04
                                                // check. Every null reply in this method throws
                                                // COULD_NOT_EXECUTE, so it never returns null.
                                                return new ISO14443A_UidSak(l_uid, l_result[0]);
                                            }
                                            else
                                            {
                                                throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
                                            }
                                        }
                                        else
                                        {
                                            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
                                        }
                                    }
                                }
                                else
                                {
                                    throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
                                }
                            }
                            else
                            {
                                throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
                            }
                        }
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
                    }
                }
                else
                {
                    throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
                }
            }
            else
            {
                throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
            }
        }

        /// <summary>
        /// reads the UID's of ISO14443-3-Tags without interrupting their transparent mode
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <returns>a List containing UID-Byte-Arrays</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if executing the command fails</exception>
        public static System.Collections.Generic.List<byte[]> ReadUIDs(ICommunicationHandler _commHandler)
        {
            byte[] l_commandToSend = Protocol_3000.GetCommandToSend(CommandTypes_3000.ISO14443A_5_READ_UID, null, null, null);
            try
            {
                byte[] l_result = _commHandler.SendAndReceive(l_commandToSend, false, int.MinValue);
                if (l_result != null)
                {
                    if ((Protocol_3000.GetResultByte(l_result)) == (byte)Error_3000.NO_ERROR)
                    {
                        byte[] data = Protocol_3000.GetDataBytes(l_result);
                        // Null data falls through to COULD_NOT_EXECUTE instead of returning an
                        // empty list.
                        if (data != null)
                        {
                            //read the number of Tags
                            int stackLen = data[0];
                            //pointer to the current position in the data-Array
                            int pointer = 1;
                            //stacknumber of returned UID
                            System.Collections.Generic.List<byte[]> returnUIDs = new System.Collections.Generic.List<byte[]>();
                            // The layout is a count byte, then for each tag a length byte followed
                            // by that many UID bytes, and pointer steps over both. Example: count
                            // 2 with lengths 4 and 7 puts entries at 1 and 6, and pointer ends at
                            // 14. A count or length running past the data is caught below and
                            // reported as COULD_NOT_EXECUTE.
                            for (int i = 0; i < stackLen; i++)
                            {
                                returnUIDs.Add(ArrayFunctions.GetCopyOfRange(data, pointer + 1, pointer + data[pointer]));
                                pointer = pointer + data[pointer] + 1;
                            }
                            return returnUIDs;
                        }
                    }
                    else if ((Protocol_3000.GetResultByte(l_result)) == (byte)Error_3000.ISO14443A_TAG_ERROR)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(l_result));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch
            { }
            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        /// <summary>
        /// execute a command of the "ISO14443A Select"-Range
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_commandType">the command to execute</param>
        /// <param name="_commandParameters">the parameters for executing the command (e.g. the Block-Number)</param>
        /// <returns>an array containing the response from the tag</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if executing the command fails</exception>
        public static byte[] ExecuteISO14443A(ICommunicationHandler _commHandler, byte _commandType, byte[] _commandParameters)
        {
            byte[] l_data = { _commandType };
            // The sub-command byte goes in the data slot, ahead of its parameters.
            byte[] l_commandToSend = Protocol_3000.GetCommandToSend(CommandTypes_3000.ISO14443A_11_EXECUTE_MIFARE, null, l_data, _commandParameters);
            try
            {
                byte[] l_result = _commHandler.SendAndReceive(l_commandToSend, false, int.MinValue);
                if (l_result != null)
                {
                    if ((Protocol_3000.GetResultByte(l_result)) == (byte)Error_3000.NO_ERROR)
                    {
                        return Protocol_3000.GetDataBytes(l_result);
                    }
                    else if ((Protocol_3000.GetResultByte(l_result)) == (byte)Error_3000.ISO14443A_TAG_ERROR)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(l_result));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch
            { }
            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        /// <summary>
        /// Selects an ISO14443A-Tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_uidBytes">The UID of the ISO14443A-Tag to select (only 3 or 4 Bytes are allowed!)</param>
        /// <returns>true if successful</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if command-execution fails</exception>
        public static bool Select(ICommunicationHandler _commHandler, byte[] _uidBytes)
        {
            // Parameters are the UID length followed by the UID bytes, so a 4-byte UID gives 5
            // bytes starting with 4. Success means any non-null reply, even an empty one.
            byte[] l_commandParameters = new byte[_uidBytes.Length + 1];
            l_commandParameters[0] = (byte)_uidBytes.Length;
            System.Array.Copy(_uidBytes, 0, l_commandParameters, 1, _uidBytes.Length);
            return ExecuteISO14443A(_commHandler, (byte)ExecuteISO_3000.SELECT_CID, l_commandParameters) != null;
        }

        /// <summary>
        /// Reads a Block of a selected ISO14443A-Tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_blockNum">Block-Number of the Block to read</param>
        /// <returns>the read data as an array of Bytes</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if command-execution fails</exception>
        public static byte[] SelectedReadBlocks(ICommunicationHandler _commHandler, byte _blockNum)
        {
            byte[] l_commandParameters = { _blockNum };
            return ExecuteISO14443A(_commHandler, (byte)ExecuteISO_3000.SELECT_READ_BLOCKS, l_commandParameters);
        }

        /// <summary>
        /// Reads multiple Blocks of a selected ISO14443A-Tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_firstBlockNum">Block-Number of the first Block to read</param>
        /// <param name="_number16BytesBlocks">the Number of Blocks to read (16 Byte each block)</param>
        /// <returns>the read data as an array of Bytes</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if command-execution fails</exception>
        /// <exception cref="ArgumentException">an exception is thrown if trying to read more than 15 Blocks at once (TAL-HW3000-UT is limited)</exception>
        public static byte[] SelectedReadBlocks(ICommunicationHandler _commHandler, byte _firstBlockNum, byte _number16BytesBlocks)
        {
            // At most 15 units of 16 bytes are allowed per command.
            // ReadBytes_TransparentISO14443MultipleBlocks caps its requests to match.
            if (_number16BytesBlocks > 15)
            {
                throw new ArgumentException("Cannot read more than 15 blocks at once");
            }
            byte[] l_commandParameters = { _firstBlockNum, _number16BytesBlocks };
            return ExecuteISO14443A(_commHandler, (byte)ExecuteISO_3000.SELECT_READ_BLOCKS_MULTIPLE, l_commandParameters);
        }

        /// <summary>
        /// Writes a Block onto a selected ISO14443A-Tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_blockNum">Block-Number of the Block to write to</param>
        /// <param name="_toWrite">the data to write as an Array of size four</param>
        /// <returns>true if successful</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if command-execution fails</exception>
        /// <exception cref="ArgumentException">an exception is thrown if thy to write more than 4 Bytes onto one Block (must be equal to blocklength of the tag)</exception>
        public static bool SelectedWriteBlock(ICommunicationHandler _commHandler, byte _blockNum, byte[] _toWrite)
        {
            // Exactly four bytes are required, which is the block length HF_TagInfo must report
            // for WriteBytes_TransparentISO14443 to work.
            if (_toWrite.Length != 4)
            {
                throw new ArgumentException("Block length is 4");
            }
            byte[] l_commandParameters = new byte[5];
            l_commandParameters[0] = _blockNum;
            System.Array.Copy(_toWrite, 0, l_commandParameters, 1, _toWrite.Length);
            return ExecuteISO14443A(_commHandler, (byte)ExecuteISO_3000.SELECT_WRITE_BLOCK, l_commandParameters) != null;
        }

        /// <summary>
        /// Writes multiple Blocks onto a selected ISO14443A-Tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <param name="_lowerBlockNum">Block-Number of the first Block to write to</param>
        /// <param name="_toWrite">the data to write (size must be a multiple of 4)</param>
        /// <param name="_writeLowerToHigherAddress">true if sorting should be from lower to highter blockaddresses</param>
        /// <returns>true if successful</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if command-execution fails</exception>
        /// <exception cref="ArgumentException">an exception is thrown if trying to write more than 252 Bytes / 63 Blocks at once (TAL-HW3000-UT is limited) or if the Bytes do not fit to the Blocks (size must be a multiple of 4)</exception>
        public static bool SelectedWriteBlocks(ICommunicationHandler _commHandler, byte _lowerBlockNum, byte[] _toWrite, bool _writeLowerToHigherAddress)
        {
            // At most 252 bytes, in whole 4-byte blocks, are allowed per command.
            if (_toWrite.Length > 252)
            {
                throw new ArgumentException("Cannot write more than 252 Bytes");
            }
            if ((_toWrite.Length % 4) != 0)
            {
                throw new ArgumentException("Block length is 4");
            }
            byte[] l_commandParameters = new byte[_toWrite.Length + 2];
            // The first parameter is the direction byte: 0x00 for lower to higher addresses, 0x01
            // otherwise.
            l_commandParameters[0] = (byte)(_writeLowerToHigherAddress ? 0x00 : 0x01);
            l_commandParameters[1] = _lowerBlockNum;
            System.Array.Copy(_toWrite, 0, l_commandParameters, 2, _toWrite.Length);
            return ExecuteISO14443A(_commHandler, (byte)ExecuteISO_3000.SELECT_WRITE_BLOCKS, l_commandParameters) != null;
        }

        /// <summary>
        /// Sends HALT-command to a selected ISO14443A-Tag
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <returns>true if successful</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if command-execution fails</exception>
        public static bool SelectedHalt(ICommunicationHandler _commHandler)
        {
            return ExecuteISO14443A(_commHandler, (byte)ExecuteISO_3000.SELECT_HALT, null) != null;
        }

        /// <summary>
        /// close the ISO-14443A-Connection to a tag and switch to the non- transpartent mode
        /// </summary>
        /// <param name="_commHandler">Instance of a ICommunicationHandler</param>
        /// <returns>true if successful</returns>
        /// <exception cref="ReaderErrorCodeException">an exception containing an error-code is thrown if command-execution fails</exception>
        public static bool SelectClose(ICommunicationHandler _commHandler)
        {
            // Callers run this on their failure paths inside try/catch, so an error here never
            // replaces their own result.
            return ExecuteISO14443A(_commHandler, (byte)ExecuteISO_3000.CID_CLOSE, null) != null;
        }

        #endregion
    }
}
