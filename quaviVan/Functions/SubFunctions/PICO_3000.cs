using System;
using quaviVan.Interfaces;
using quaviVan.Protocols;
using quaviVan.ProtocolDefinitions;
using quaviVan.Exceptions;
using quaviVan.Utils;

namespace quaviVan.Functions.SubFunctions
{
    /// <summary>
    /// PICO/3000 device functions
    /// </summary>
    public class PICO_3000 {
        /// <summary>
        /// Function reads chip UID and ISO number
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>Tag UID if success. Null in case of error/no chip</returns>
        public static byte[] ReadUID(ICommunicationHandler _commHandler, uint _systemMask) {
            // Delegates to the overload below and drops the tag type it reports.
            int _tagType;
            return ReadUID(_commHandler, _systemMask, out _tagType);
        }

        /// <summary>
        /// Function reads chip UID with it's type and ISO number
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_tagType">UID Tag Type</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>Tag UID if success. Null in case of error/no chip</returns>
        public static byte[] ReadUID(ICommunicationHandler _commHandler, uint _systemMask, out int _tagType) {
            // Set first so the out value is defined on every exit. It stays int.MinValue if
            // neither the PicoPass nor the iIDG bit is in _systemMask, or if the call throws.
            _tagType = int.MinValue;

            // The UID command carries no parameters and no data.
            byte[] toSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.PICO_ReadUID, null, null, null);
            try {
                byte[] rcv = _commHandler.SendAndReceive(toSend);
                if (rcv != null) {
                    if (Protocol_3000.GetResultByte(rcv) == 0) {
                        byte[] UID = Protocol_3000.GetDataBytes(rcv);
                        /*
                         * Read block 1 - the tag type is taken from its flags (byte 5, bit 0x20)
                         */
                        byte[] block = ReadBlock(_commHandler, 0, int.MinValue, 0x01);
                        // If block 1 comes back null, the UID is not returned. Control falls out
                        // of the try and COULD_NOT_EXECUTE is thrown.
                        if (block != null) {
                            // block[5] needs at least 6 data bytes. A shorter reply throws
                            // IndexOutOfRangeException, which the bare catch turns into
                            // COULD_NOT_EXECUTE.
                            if ((_systemMask & (uint)SystemMask.PicoPass) != 0) {
                                if ((block[5] & 0x20) == 0) {
                                    _tagType = 18;
                                } else {
                                    _tagType = 249;
                                }
                            }
                            // Checked after PicoPass, so when both mask bits are set the iIDG
                            // result overwrites the PicoPass one.
                            if ((_systemMask & (uint)SystemMask.iIDG) != 0) {
                                if ((block[5] & 0x20) == 0) {
                                    _tagType = (int)Protocol_3000.TagTypeList.PreloadedTagType;
                                } else {
                                    _tagType = (int)Protocol_3000.TagTypeList.MultiISO_ST;
                                }
                            }
                            return UID;
                        }
                    } else {
                        // NoTAG is the only non-zero result mapped to null. Any other result code
                        // is thrown as a ReaderErrorCodeException.
                        if (Protocol_3000.GetResultByte(rcv) == (int)Protocol_3000.Status.NoTAG) {
                            return null;
                        } else
                            throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(rcv));
                    }
                }
            } catch (ReaderErrorCodeException e) {
                // Reader error codes are passed on to the caller. Every other exception, such as a
                // transport failure, is swallowed by the bare catch and ends as COULD_NOT_EXECUTE,
                // as does a null reply.
                throw e;
            } catch { }
            /*
             * If we've come here...error reply/none
             */
            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        /// <summary>
        /// Function reads 1 block
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_param">Command Parameter - bit0: Option Bit, bit1-5: Don't care; bit6: Select mode, bit7: Addressed mode</param>
        /// <param name="_tagType">Tag Type (used to set the option flag 0x08 for tag type 249)</param>
        /// <param name="_address">Block number to read</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>Chip data if success. Null in case of error (error)</returns>
        public static byte[] ReadBlock(ICommunicationHandler _commHandler, byte _param, int _tagType, byte _address) {
            // Wire parameters are the option byte followed by the block address.
            byte[] param = new byte[] { _param, _address };
            // For tag type 249, bit 0x08 is forced on whatever the caller passed. For example,
            // _param 0x10 is sent as 0x18.
            if (_tagType == 249 && (param[0] & 8) == 0) {
                param[0] |= 8;
            }
            byte[] toSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.PICO_ReadBlock8, null, param, null);

            try {
                byte[] rcv = _commHandler.SendAndReceive(toSend);
                if (rcv != null) {
                    if (Protocol_3000.GetResultByte(rcv) == 0)
                        return Protocol_3000.GetDataBytes(rcv);
                    else {
                        // No tag gives null rather than an exception. ReadBytes relies on this to
                        // retry a block once or stop.
                        if (Protocol_3000.GetResultByte(rcv) == (int)Protocol_3000.Status.NoTAG) {
                            return null;
                        } else
                            throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(rcv));
                    }
                }
            } catch (ReaderErrorCodeException e) {
                throw e;
            } catch { }
            /*
             * If we've come here...error reply/none
             */
            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        /// <summary>
        /// Function writes 1 block
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_param">Command Parameter - bit0: Option Bit, bit1-5: Don't care; bit6: Select mode, bit7: Addressed mode</param>
        /// <param name="_tagType">Tag Type (used to set the option flag 0x08 for tag type 249)</param>
        /// <param name="_address">Block number to write</param>
        /// <param name="_data">Data to write</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>true/false. In case error - false</returns>
        public static bool WriteBlock(ICommunicationHandler _commHandler, byte _param, int _tagType, byte _address, byte[] _data) {
            // Same parameter layout as ReadBlock: option byte, then block address.
            byte[] param = new byte[] { _param, _address };
            /*
             * For tag type 249 - ALWAYS set Option flag for writing
             */
            if (_tagType == 249 && (param[0] & 8) == 0) {
                param[0] |= 8;
            }
            // The block contents go in the data part of the frame, not in the parameters.
            byte[] toSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.PICO_WriteBlock8, null, param, _data);

            try {
                byte[] rcv = _commHandler.SendAndReceive(toSend);
                if (rcv != null) {
                    if (Protocol_3000.GetResultByte(rcv) == 0)
                        return true;
                    else {
                        // Only NoTAG gives false. Other result codes throw, so WriteBytes' retry
                        // path runs only for a missing tag.
                        if (Protocol_3000.GetResultByte(rcv) == (int)Protocol_3000.Status.NoTAG) {
                            return false;
                        } else
                            throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(rcv));
                    }
                }
            } catch (ReaderErrorCodeException e) {
                throw e;
            } catch { }

            /*
             * If we've come here...error reply/none
             */
            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        /// <summary>
        /// Function reads Tag contents
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_UID">UID to use for reading (optional)</param>
        /// <param name="_from">Index of byte to start reading from</param>
        /// <param name="_length">Number of bytes to read</param>
        /// <param name="_systemMask">Read mask to mask chips to read with an ID command(optional, should not be set)</param>
        /// <exception cref="ArgumentOutOfRangeException"/>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>Chip contents if success. Null in case of error/no chip</returns>
        public static byte[] ReadBytes(ICommunicationHandler _commHandler, byte[] _UID, int _from, int _length, uint _systemMask = (uint)SystemMask.PicoPass) {
            // A zero _length is accepted. One block is still read, because the loop condition is
            // tested after the first read, and an empty array is returned.
            if (_from < 0 || _length < 0)
                throw new ArgumentOutOfRangeException("From/Length out of range");
            // Sized to the request. Extra bytes of the last block are counted but not stored.
            byte[] _retVal = new byte[_length];

            /*
             * Check if Tag ID is the same or must be read (first time)
             */
            byte[] uid;
            int tagType;
            // The UID is read on every call. It also supplies the tag type that ReadBlock needs
            // for its option flag.
            uid = ReadUID(_commHandler, _systemMask, out tagType);
            if (uid == null) // probably no tag
                return null;
            // A null or empty _UID skips the check. Otherwise it must match the tag UID byte for
            // byte.
            if (_UID != null && _UID.Length > 0) {
                if (_UID.Length != uid.Length)
                    throw new ArgumentException("Wrong UID");
                for (int i = 0; i < _UID.Length; i++) {
                    if (_UID[i] != uid[i])
                        throw new ArgumentException("Wrong UID");
                }
            }

            HF_TagInfo _tagInfo = new HF_TagInfo(_UID, tagType);
            /*
             * In case _from is not aligned to Tag Read block start - modify the _from & _length relevantly
             */
            int subLength = 0;
            // Example with _iblocklength 8 and _from 13: subLength is 5, reading starts at block 1
            // + _offset, and the first 5 bytes of that block are dropped.
            if (_from % _tagInfo._iblocklength != 0) {
                subLength = _from % _tagInfo._iblocklength;
            }
            /*
             * Divide the _from by Tag iblocklength but offset by the HF_TagInfo._offset
             */
            _from = _from / _tagInfo._iblocklength + _tagInfo._offset;

            int _from2 = _from;
            int bytesReceived = 0;
            // Bit 0x40 is added once the block number passes 255. Bit 0x10 is added after a block
            // reads successfully and marks that one retry is allowed.
            byte readOptions = 0;
            do {
                byte[] block;
                // Block numbers above 255 do not fit the address byte. They are sent with 0x40 set
                // and address _from2 - 253, so block 256 becomes 3 and block 300 becomes 47.
                if (_from2 > 255) {
                    if ((readOptions & 64) == 0)
                        readOptions |= 64;
                    block = ReadBlock(_commHandler, readOptions, tagType, (byte)(_from2 - 256 + 3));
                } else {
                    block = ReadBlock(_commHandler, readOptions, tagType, (byte)_from2);
                }
                if (block != null) {
                    if ((readOptions & 16) == 0)
                        readOptions |= 16;
                    // bytesReceived counts every byte after the skipped prefix, including bytes
                    // past _length, so the loop ends once the request is covered.
                    foreach (byte b in block) {
                        /*
                         * If subLength > 0, means input _from is not aligned blocks
                         * Discard initial bytes upto the index _from
                         */
                        if (subLength > 0) {
                            --subLength;
                        } else {
                            if (bytesReceived < _length) {
                                _retVal[bytesReceived] = b;
                            }
                            ++bytesReceived;
                        }
                    }
                } else {
                    // A null after a successful block clears the options and rereads the same
                    // block. continue skips the ++_from2 below. Clearing 0x10 means a second null
                    // in a row, or a null on the very first block, returns null.
                    if ((readOptions & 16) != 0) {
                        readOptions = 0;
                        continue;
                    }
                    return null;
                }
                ++_from2;
            } while (bytesReceived < _length);
            return _retVal;
        }

        /// <summary>
        /// Function writes bytas to Tag contents
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_UID">UID to use for reading (optional)</param>
        /// <param name="_from">Index of byte to start writing from</param>
        /// <param name="_data">Data to write</param>
        /// <param name="_lock">Automatically lock blocks after write (in case chip supports it)</param>
        /// <param name="_systemMask">Read mask to mask chips to read with an ID command(optional, should not be set)</param>
        /// <exception cref="ArgumentOutOfRangeException"/>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>true/false</returns>
        public static bool WriteBytes(ICommunicationHandler _commHandler, byte[] _UID, int _from, byte[] _data, bool _lock, uint _systemMask = (uint)SystemMask.PicoPass) {
            // Negative start indexes are rejected before anything is sent to the reader.
            if (_from < 0)
                throw new ArgumentOutOfRangeException("from out of range");
            if (_data == null)
                throw new ArgumentNullException("_data");
            // Any request with _lock set is rejected, so callers must pass false.
            if (_lock)
                throw new ArgumentException("Lock not supported.");
            // Grows below to cover read-back bytes before and after _data. From then on it equals
            // _dataToWrite.Length and is a whole number of blocks.
            int totalLength = _data.Length; // if we will need padding.
            byte[] _dataToWrite = _data;

            /*
             * Check if Tag ID is the same or must be read (first time)
             */
            byte[] uid;
            int tagType;
            // The UID is read first, and a missing tag returns false before any block is touched.
            uid = ReadUID(_commHandler, _systemMask, out tagType);
            if (uid == null) // probably no tag
                return false;
            if (_UID != null && _UID.Length > 0) {
                if (_UID.Length != uid.Length)
                    throw new ArgumentException("Wrong UID");
                for (int i = 0; i < _UID.Length; i++) {
                    if (_UID[i] != uid[i])
                        throw new ArgumentException("Wrong UID");
                }
            }

            // _iblocklength and _offset map byte positions to block numbers, as in ReadBytes.
            HF_TagInfo _tagInfo = new HF_TagInfo(_UID, tagType);

            /*
             * In case _from is not aligned to block start - read the bytes from block start up to _from
             * and put them in front of the data to write
             */
            if (_from % _tagInfo._iblocklength != 0) {
                // Example with block length 8 and _from 13: the aligned start is 8, bytes 8..12
                // are read back and put in front of _data, and writing restarts at 8.
                int _tmpAlignedStart = _from / _tagInfo._iblocklength * _tagInfo._iblocklength;
                // ReadBytes repeats the UID read and check. A null here means the tag was lost, so
                // nothing is written.
                byte[] _tmpData = ReadBytes(_commHandler, _UID, _tmpAlignedStart, _from - _tmpAlignedStart, _systemMask);
                if (_tmpData != null) {
                    _dataToWrite = new byte[_tmpData.Length + _data.Length];
                    Array.Copy(_tmpData, 0, _dataToWrite, 0, _tmpData.Length);
                    Array.Copy(_data, 0, _dataToWrite, _tmpData.Length, _data.Length);
                    /*
                     * re-adjust total length to write
                     */
                    totalLength = _dataToWrite.Length;
                    /*
                     * writing now starts at the start of the block
                     */
                    _from = _tmpAlignedStart;
                } else {
                    return false;
                }
            }

            // Example: 13 bytes with block length 8 gives _tmpDataToRead 16. So 3 existing bytes
            // at _from + 13 are read and appended, keeping the tail of the last block intact.
            if (totalLength % _tagInfo._iblocklength != 0) {
                int _tmpDataToRead = (totalLength / _tagInfo._iblocklength + 1) * _tagInfo._iblocklength;
                int _actualDataToRead = _tmpDataToRead - totalLength;
                byte[] _tmpData = ReadBytes(_commHandler, _UID, _from + totalLength, _actualDataToRead, _systemMask);
                if (_tmpData != null) {
                    byte[] _padded = new byte[_tmpDataToRead];
                    Array.Copy(_dataToWrite, 0, _padded, 0, _dataToWrite.Length);
                    Array.Copy(_tmpData, 0, _padded, _dataToWrite.Length, _tmpData.Length);
                    _dataToWrite = _padded;
                    totalLength = _tmpDataToRead;
                } else {
                    return false;
                }
            }

            // Block number of the first write, computed the same way as in ReadBytes.
            int _from2 = _from / _tagInfo._iblocklength + _tagInfo._offset;
            int bytesSend = 0;
            int writeOptions = 0;
            int totalDataToSend = 0;
            // One buffer is reused for every block. It is refilled only after the previous block
            // was written successfully.
            byte[] toSend = new byte[_tagInfo._iblocklength];
            // Starts true so the first pass fills the buffer.
            bool _canSendNew = true;
            do {
                /*
                 * After a failed write the same block data is sent again, so it is only filled after a successful write
                 */
                if (_canSendNew == true) {
                    for (int i = 0; i < toSend.Length; i++) {
                        if (bytesSend < _dataToWrite.Length)
                            toSend[i] = _dataToWrite[bytesSend];
                        else
                            toSend[i] = 0;
                        ++bytesSend;
                    }
                }

                // Same addressing as ReadBytes: blocks above 255 are sent with 0x40 set and
                // address _from2 - 253, so block 256 becomes 3.
                if (_from2 > 255) {
                    if ((writeOptions & 64) == 0)
                        writeOptions |= 64;
                    _canSendNew = WriteBlock(_commHandler, (byte)writeOptions, tagType, (byte)(_from2 - 256 + 3), toSend);
                } else {
                    _canSendNew = WriteBlock(_commHandler, (byte)writeOptions, tagType, (byte)_from2, toSend);
                }
                // totalDataToSend advances only after a confirmed write, so the loop ends only
                // when the last block succeeds.
                if (_canSendNew == true) {
                    if ((writeOptions & 16) == 0)
                        writeOptions |= 16;
                    totalDataToSend = bytesSend;
                } else {
                    // A failure after a success clears the options and resends the same buffer.
                    // The next attempt gets 0x10 again. A first-block failure, or two failures in
                    // a row, returns false, and blocks already written stay written.
                    if ((writeOptions & 16) != 0) {
                        writeOptions = 0;
                        continue;
                    }
                    return false;
                }
                ++_from2; // next block
            } while (totalDataToSend < totalLength);
            return true;
        }
    }
}
