/*
 * Builds reader-group commands for a v4 protocol, sends each one through an ICommunicationHandler,
 * and turns the reply into a bool, a byte, a byte array or a parsed info object. Each method
 * frames its request with Protocol_v4.GetCommandToSend and waits on SendAndReceive; SendSpcTrigger
 * alone uses SendOnly. A reply is accepted only when Protocol_v4.GetResultByte equals
 * ReaderErrorCodes.NO_ERROR, and the payload is then taken with Protocol_v4.GetDataBytes. Several
 * getters and setters also store their result in _commHandler.InternalReaderParams, which
 * therefore holds the last identity, hardware, Q and antenna values read or confirmed here. The
 * multi-byte EEPROM helpers split long transfers at 64-byte block boundaries and call the
 * single-request overloads in address order, and the custom-memory pair keeps a length-prefixed
 * record through those helpers.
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
    /// All members are static and the class keeps no state of its own. A nonzero result byte always
    /// surfaces as a ReaderErrorCodeException carrying that byte. A null reply, or any other
    /// exception inside the try, is swallowed. After that, value-returning methods throw
    /// ERROR_READER_DEVICE_FAILED, and most bool methods return false. Argument checks sit before
    /// the try, so their exceptions reach the caller unchanged.
    /// </summary>
    public class Reader_v4
    {
        /// <summary>
        /// Asks for the reader identity and parses the payload with the ReaderIDInfo constructor.
        /// The new object is stored in InternalReaderParams.ReaderIdInfo and that same cached
        /// instance is returned, so the caller and the handler share it.
        /// </summary>
        public static ReaderIDInfo GetReaderInformation(ICommunicationHandler _commHandler)
        {
            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_GetReaderInformation,
                        StdParams_v4.GET
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                // A null reply skips both branches and falls through past the try to the final
                // statement of the method.
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        // The cache is written only after a NO_ERROR reply, so a failed query
                        // leaves the previous ReaderIdInfo in place. An exception from the parse
                        // is swallowed and becomes ERROR_READER_DEVICE_FAILED.
                        _commHandler.InternalReaderParams.ReaderIdInfo = new ReaderIDInfo(Protocol_v4.GetDataBytes(dataReceived));

                        return _commHandler.InternalReaderParams.ReaderIdInfo;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                // Rethrown so the reader's own error code is not replaced by the device-failed
                // outcome of the catch-all below.
                throw readerEx;
            }
            catch { }
            // Reached on a null reply or on any swallowed exception other than a
            // ReaderErrorCodeException.
            throw new ReaderErrorCodeException((byte)ReaderErrorCodes.ERROR_READER_DEVICE_FAILED);
        }

        /// <summary>
        /// Sets the RF state with the parameter bytes 0x00 then _state, and _state is passed on
        /// unchecked. Returns true on NO_ERROR, false on a null reply or a swallowed exception.
        /// </summary>
        public static bool SetRFState(ICommunicationHandler _commHandler,
            byte _state)
        {
            byte[] paramsToSend = new byte[] { 0x00, _state };
            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_RFState,
                        paramsToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        return true;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Sends the two boost bytes after a leading 0x00, with the same result rules as
        /// SetRFState. Neither value is range-checked here.
        /// </summary>
        public static bool SetPower(ICommunicationHandler _commHandler,
            byte _boost1,
            byte _boost2)
        {
            byte[] paramsToSend = new byte[] { 0x00, _boost1, _boost2 };
            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_Power,
                        paramsToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        return true;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Values above 10 are refused with ArgumentException before any traffic, so 0 to 10 is the
        /// accepted range. Returns false on a null reply or a swallowed exception.
        /// </summary>
        public static bool SetQ(ICommunicationHandler _commHandler,
            byte _Qvalue)
        {
            if (_Qvalue > 10)
                throw new ArgumentException();

            byte[] paramsToSend = new byte[] { 0x00, _Qvalue };
            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_Q,
                        paramsToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        // The cache is updated only after the reader confirms, so UHF_QValue is
                        // not set through this path to a value the reader rejected.
                        _commHandler.InternalReaderParams.UHF_QValue = _Qvalue;
                        return true;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Uses the same command code as SetQ but with the GET parameters. The first payload byte
        /// becomes both the cached UHF_QValue and the return value.
        /// </summary>
        public static byte GetQ(ICommunicationHandler _commHandler)
        {

            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_Q,
                        StdParams_v4.GET
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        // An empty payload makes the [0] index throw, and the catch-all turns that
                        // into ERROR_READER_DEVICE_FAILED.
                        _commHandler.InternalReaderParams.UHF_QValue = Protocol_v4.GetDataBytes(dataReceived)[0];
                        return _commHandler.InternalReaderParams.UHF_QValue;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            throw new ReaderErrorCodeException((byte)ReaderErrorCodes.ERROR_READER_DEVICE_FAILED);
        }

        /// <summary>
        /// Selects antennas from a bit mask in which bit n stands for antenna n. Only bits 0 to 13
        /// are sent; higher bits are dropped by the 0x7F masks. Unlike the other setters, a null
        /// reply or a swallowed exception throws ERROR_READER_DEVICE_FAILED instead of returning
        /// false.
        /// </summary>
        public static bool SetSelectedAntennaMask(ICommunicationHandler _commHandler,
            Int32 _antennaMask)
        {
            // Byte 1 starts at 0x80, so its top bit stays set after the low seven antenna bits are
            // added, and byte 2 takes the next seven bits. Example: mask 0x0105 (antennas 0, 2 and
            // 8) gives 0x80 + 0x05 = 0x85 for byte 1 and (0x0105 >> 7) & 0x7F = 0x02 for byte 2.
            byte[] paramsToSend = new byte[] { 0x00, 0x80, 0x00 };
            paramsToSend[1] += (byte)(_antennaMask & 0x7F);         //antennas 0-6
            paramsToSend[2] += (byte)((_antennaMask >> 7) & 0x7F);  //antennas 7-13
            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_Antenna,
                        paramsToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        // The cache is patched only if an earlier GetSelectedAntennaInfo filled
                        // UHF_AntInfo. When it is patched it stores the full _antennaMask,
                        // including any bits above 13 that were not sent.
                        if (_commHandler.InternalReaderParams.UHF_AntInfo != null)
                            _commHandler.InternalReaderParams.UHF_AntInfo.SelectedAntennaMask = _antennaMask;

                        return true;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            throw new ReaderErrorCodeException((byte)ReaderErrorCodes.ERROR_READER_DEVICE_FAILED);
        }

        /// <summary>
        /// Reads the antenna configuration, builds a SelectedAntennaInfo from the payload, and
        /// replaces InternalReaderParams.UHF_AntInfo with it. Having that object cached is what
        /// lets SetSelectedAntennaMask keep the cached mask current afterwards.
        /// </summary>
        public static SelectedAntennaInfo GetSelectedAntennaInfo(ICommunicationHandler _commHandler)
        {
            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_Antenna,
                        StdParams_v4.GET
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        _commHandler.InternalReaderParams.UHF_AntInfo = new SelectedAntennaInfo(Protocol_v4.GetDataBytes(dataReceived));

                        return _commHandler.InternalReaderParams.UHF_AntInfo;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            throw new ReaderErrorCodeException((byte)ReaderErrorCodes.ERROR_READER_DEVICE_FAILED);
        }

        /// <summary>
        /// Writes one byte to the EEPROM of _controller at a 24-bit address. Addresses outside 0 to
        /// 0xFFFFFF throw before sending. Returns false on a null reply or a swallowed exception.
        /// </summary>
        public static bool WriteEEPROM(ICommunicationHandler _commHandler,
            byte _controller,
            Int32 _address,
            byte _toWrite)
        {
            if (_address < 0x000000 || _address > 0xFFFFFF)
            {
                throw new ArgumentOutOfRangeException("Address out of range");
            }

            // The write overloads send a leading 0x00 where the read overloads send 0x01. It is
            // followed by the controller and the address in big-endian order, so 0x000812 becomes
            // 0x00, 0x08, 0x12.
            byte[] paramsToSend = new byte[] { 0x00, _controller,
                    (byte)((_address & 0xFF0000) >> 16),
                    (byte)((_address & 0x00FF00) >> 8),
                    (byte)(_address & 0x0000FF) };

            // The value travels as the data part of the frame, not among the parameters.
            byte[] dataToSend = new byte[] { _toWrite };

            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_ConfigEEPROM,
                        paramsToSend,
                        dataToSend
                        );
            try
            {
                byte[] dataRcvd = _commHandler.SendAndReceive(dataSend);
                if (dataRcvd != null)
                {
                    if (Protocol_v4.GetResultByte(dataRcvd) == (byte)ReaderErrorCodes.NO_ERROR)
                        return true;
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataRcvd));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Array form of the single-byte write, with the same framing, sending up to 64 bytes in
        /// one request. A null array throws ArgumentNullException and more than 64 bytes throws
        /// ArgumentOutOfRangeException, both before sending. This overload does not split at block
        /// boundaries; WriteBytesEEPROM does that.
        /// </summary>
        public static bool WriteEEPROM(ICommunicationHandler _commHandler,
            byte _controller,
            Int32 _address,
            byte[] _toWrite)
        {
            if (_address < 0x000000 || _address > 0xFFFFFF)
            {
                throw new ArgumentOutOfRangeException("Address out of range");
            }
            if (_toWrite == null)
                throw new ArgumentNullException("_toWrite");

            if (_toWrite.Length > 64)
                throw new ArgumentOutOfRangeException("Data MAX length is 64");


            byte[] paramsToSend = new byte[] { 0x00, _controller,
                    (byte)((_address & 0xFF0000) >> 16),
                    (byte)((_address & 0x00FF00) >> 8),
                    (byte)(_address & 0x0000FF) };

            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_ConfigEEPROM,
                        paramsToSend,
                        _toWrite
                        );
            try
            {
                byte[] dataRcvd = _commHandler.SendAndReceive(dataSend);
                if (dataRcvd != null)
                {
                    if (Protocol_v4.GetResultByte(dataRcvd) == (byte)ReaderErrorCodes.NO_ERROR)
                        return true;
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataRcvd));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Writes data of any length starting at _startAddress. It cuts the data into pieces that
        /// never cross a 64-byte block and writes each piece with the array overload of
        /// WriteEEPROM, using controller 0. It stops and returns false at the first piece that
        /// returns false, and pieces already written stay written. A ReaderErrorCodeException from
        /// a piece propagates the same way.
        /// </summary>
        public static bool WriteBytesEEPROM(ICommunicationHandler _commHandler,
            Int32 _startAddress,
            byte[] _toWrite)
        {
            if (_startAddress < 0x000000 || _startAddress > 0xFFFFFF)
            {
                throw new ArgumentOutOfRangeException("StartAddress out of range");
            }
            if (_toWrite == null)
                throw new ArgumentNullException("_toWrite");

            byte[] tempData;
            int currentByteIndex = 0;
            List<Int32> addrsToWrite = new List<int>();
            List<byte[]> dataToWrite = new List<byte[]>();

            // An unaligned start first gets a head piece that reaches up to the next multiple of
            // 64, or the whole array if it is shorter. Example: start 100 with 150 bytes gives a
            // next block of 64 + 64 = 128, so the head is 28 bytes at 100, leaving 122 bytes from
            // 128.
            if (_startAddress % 64 != 0)
            {
                Int32 nextBlockAddr = (_startAddress / 64) * 64 + 64;
                addrsToWrite.Add(_startAddress);

                if (_toWrite.Length > nextBlockAddr - _startAddress)
                {
                    tempData = new byte[nextBlockAddr - _startAddress];
                }
                else
                {
                    // An empty array at an unaligned start still yields a zero-length head piece,
                    // so one request is sent.
                    tempData = new byte[_toWrite.Length];
                }
                  
                Array.Copy(_toWrite, currentByteIndex, tempData, 0, tempData.Length);

                dataToWrite.Add(tempData);
                currentByteIndex += tempData.Length;

                _startAddress = nextBlockAddr;
            }

            // From here the address is aligned. More than 64 remaining bytes are cut into full
            // 64-byte blocks plus a shorter tail, while 64 or fewer go as one piece. Continuing
            // the example: 64 bytes at 128, then 58 at 192, for three requests in all. With an
            // aligned start and an empty array this block is skipped, nothing is sent and the
            // method returns true.
            if (currentByteIndex < _toWrite.Length && _startAddress % 64 == 0)
            {
                if (_toWrite.Length - currentByteIndex > 64)
                {
                    while (currentByteIndex < _toWrite.Length)
                    {
                        addrsToWrite.Add(_startAddress);

                        if (_toWrite.Length - currentByteIndex > 64)
                        {
                            tempData = new byte[64];
                        }
                        else
                        {
                            tempData = new byte[_toWrite.Length - currentByteIndex];
                        }

                        Array.Copy(_toWrite, currentByteIndex, tempData, 0, tempData.Length);

                        dataToWrite.Add(tempData);
                        currentByteIndex += tempData.Length;

                        // Advancing by the piece length keeps every piece after the head on a
                        // block boundary.
                        _startAddress += tempData.Length;

                    }
                }
                else
                {
                    tempData = new byte[_toWrite.Length - currentByteIndex];
                    Array.Copy(_toWrite, currentByteIndex, tempData, 0, tempData.Length);

                    addrsToWrite.Add(_startAddress);
                    dataToWrite.Add(tempData);
                }
            }

            // Guards that the two parallel lists stay the same length; index u pairs an address
            // with its data.
            if (dataToWrite.Count != addrsToWrite.Count)
            { throw new Exception("Error in implementation!"); }

            for (int u = 0; u < addrsToWrite.Count; u++)
            {
                // Pieces go out strictly in address order. A piece whose address passes 0xFFFFFF
                // makes WriteEEPROM throw ArgumentOutOfRangeException after the earlier pieces
                // were already written.
                if (WriteEEPROM(_commHandler, 0, addrsToWrite[u], dataToWrite[u]) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads one byte with the parameters 0x01, the controller, the 24-bit address and a count
        /// of 1, and returns the first payload byte. The range check happens before sending. An
        /// empty payload or a null reply ends in ERROR_READER_DEVICE_FAILED.
        /// </summary>
        public static byte ReadEEPROM(ICommunicationHandler _commHandler,
            byte _controller,
            Int32 _address)
        {
            if (_address < 0x000000 || _address > 0xFFFFFF)
            {
                throw new ArgumentOutOfRangeException("Address out of range");
            }

            byte[] paramsToSend = new byte[] { 0x01, _controller,
                    (byte)((_address & 0xFF0000) >> 16),
                    (byte)((_address & 0x00FF00) >> 8),
                    (byte)(_address & 0x0000FF),
                    0x01 };

            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_ConfigEEPROM,
                        paramsToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        byte[] toReturn = Protocol_v4.GetDataBytes(dataReceived);
                        return toReturn[0];
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            throw new ReaderErrorCodeException((byte)ReaderErrorCodes.ERROR_READER_DEVICE_FAILED);
        }

        /// <summary>
        /// Reads up to 64 bytes in one request and returns the payload as GetDataBytes gives it, so
        /// its length is whatever the reader sent back. A count above 64 throws before sending; a
        /// count of 0 is not refused here.
        /// </summary>
        public static byte[] ReadEEPROM(ICommunicationHandler _commHandler,
            byte _controller,
            Int32 _address,
            byte _numToRead)
        {
            if (_address < 0x000000 || _address > 0xFFFFFF)
            {
                throw new ArgumentOutOfRangeException("Address out of range");
            }

            if (_numToRead > 64)
                throw new ArgumentOutOfRangeException("Data MAX length is 64");

            byte[] paramsToSend = new byte[] { 0x01, _controller,
                    (byte)((_address & 0xFF0000) >> 16),
                    (byte)((_address & 0x00FF00) >> 8),
                    (byte)(_address & 0x0000FF),
                    _numToRead };

            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_ConfigEEPROM,
                        paramsToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        return Protocol_v4.GetDataBytes(dataReceived);
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            throw new ReaderErrorCodeException((byte)ReaderErrorCodes.ERROR_READER_DEVICE_FAILED);
        }

        /// <summary>
        /// Reads _numToRead bytes into one array. It splits the range at 64-byte blocks the same
        /// way WriteBytesEEPROM does and calls the counted ReadEEPROM once per piece. Counts of
        /// zero or less and out-of-range starts throw before any traffic. Returns null if a piece
        /// returns null, and a ReaderErrorCodeException from a piece propagates.
        /// </summary>
        public static byte[] ReadBytesEEPROM(ICommunicationHandler _commHandler,
            Int32 _startAddress,
            Int32 _numToRead)
        {
            if (_startAddress < 0x000000 || _startAddress > 0xFFFFFF)
            {
                throw new ArgumentOutOfRangeException("StartAddress out of range");
            }

            if (_numToRead <= 0)
                throw new ArgumentOutOfRangeException("Length of data to read should be > 0!");

            List<Int32> addrsToRead = new List<int>();
            List<byte> dataNumToRead = new List<byte>();
            // The buffer is allocated at full size up front and filled piece by piece.
            byte[] finalData = new byte[_numToRead];
            byte[] receivedData;
            int curIndex;

            // Head piece for an unaligned start. It is at most 63 bytes, so the byte cast holds.
            // Example: start 100 with count 150 reads 28 bytes at 100, and the rest starts at 128
            // with 122 left.
            if (_startAddress % 64 != 0)
            {
                Int32 nextBlockAddr = (_startAddress / 64) * 64 + 64;
                while (nextBlockAddr % 64 != 0)
                {
                    nextBlockAddr += 1;
                }
                addrsToRead.Add(_startAddress);

                if (_numToRead > nextBlockAddr - _startAddress)
                {
                    dataNumToRead.Add((byte)(nextBlockAddr - _startAddress));
                }
                else
                {
                    dataNumToRead.Add((byte)_numToRead);
                }

                _startAddress = nextBlockAddr;
                _numToRead -= dataNumToRead[0];
            }

            // For the aligned remainder, 64-byte pieces are taken while more than 64 remain, then
            // the tail. For the example that is 64 bytes at 128 and 58 at 192. A remaining count
            // of exactly 64 is a single piece.
            if (_numToRead > 0 && _startAddress % 64 == 0)
            {
                if (_numToRead > 64)
                {
                    while (_numToRead > 0)
                    {
                        addrsToRead.Add(_startAddress);

                        if (_numToRead > 64)
                        {
                            dataNumToRead.Add(64);
                            _numToRead -= 64;
                            _startAddress += 64;
                        }
                        else
                        {
                            dataNumToRead.Add((byte)((_numToRead) & 0xFF));
                            _numToRead -= _numToRead;
                            _startAddress += _numToRead;
                        }                      
                    }
                }
                else
                {
                    addrsToRead.Add(_startAddress);
                    dataNumToRead.Add((byte)((_numToRead) & 0xFF));
                }
            }

            if (dataNumToRead.Count != addrsToRead.Count)
            { throw new Exception("Error in implementation!"); }

            curIndex = 0;

            for (int u = 0; u < addrsToRead.Count; u++)
            {
                // Controller 0 is used for every piece. Each count is between 1 and 64 by
                // construction, which fits the counted overload's limit.
                receivedData = ReadEEPROM(_commHandler, 0, addrsToRead[u], dataNumToRead[u]);

                if (receivedData == null)
                {
                    return null;
                }

                // Each reply is copied at the running offset, so the buffer fills in planned
                // address order. If a reply is shorter than requested, later bytes shift down and
                // the end of the buffer stays zero.
                Array.Copy(receivedData, 0, finalData, curIndex, receivedData.Length);
                curIndex += receivedData.Length;
            }

            return finalData;
        }

        /// <summary>
        /// Sends the soft-reset command with the SET parameters. Returns true once the reader
        /// answers NO_ERROR, and false on a null reply or a swallowed exception.
        /// </summary>
        public static bool SoftReset(ICommunicationHandler _commHandler)
        {
            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_SoftReset,
                        StdParams_v4.SET
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        return true;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Queries hardware information with the parameters 0x01, 0x00 and parses the payload into
        /// a HardwareInfo. The object is cached in InternalReaderParams.ReaderHwInfo and the cached
        /// instance is returned.
        /// </summary>
        public static HardwareInfo GetHardwareInformation(ICommunicationHandler _commHandler)
        {
            byte[] paramsToSend = new byte[] { 0x01, 0x00 };
            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_GetHardwareInformation,
                        paramsToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        _commHandler.InternalReaderParams.ReaderHwInfo =
                            new HardwareInfo(Protocol_v4.GetDataBytes(dataReceived));

                        return _commHandler.InternalReaderParams.ReaderHwInfo;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            throw new ReaderErrorCodeException((byte)ReaderErrorCodes.ERROR_READER_DEVICE_FAILED);
        }

        /// <summary>
        /// Uses the same command code as GetHardwareInformation, but the second parameter byte is
        /// 0x10 instead of 0x00. Returns only the first payload byte and caches nothing.
        /// </summary>
        public static byte GetSPCVersion(ICommunicationHandler _commHandler)
        {
            byte[] paramsToSend = new byte[] { 0x01, 0x10 };
            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_GetHardwareInformation,
                        paramsToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        byte[] toReturn = Protocol_v4.GetDataBytes(dataReceived);
                        return toReturn[0];
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            throw new ReaderErrorCodeException((byte)ReaderErrorCodes.ERROR_READER_DEVICE_FAILED);
        }

        /// <summary>
        /// Writes _toWrite to MPC memory at _address and refuses any write whose last byte would
        /// pass 0x7F. Address 0x70 with 16 bytes ends at 0x7F and is sent; with 17 bytes it ends at
        /// 0x80 and throws ArgumentException. A null array throws NullReferenceException at that
        /// check. Returns false on a null reply or a swallowed exception.
        /// </summary>
        public static bool WriteMPCMemory(ICommunicationHandler _commHandler,
            Int32 _address,
            byte[] _toWrite)
        {
            if (_address + _toWrite.Length - 1 > 0x07F)
                throw new ArgumentException("Address > 0x7F not allowed");

            // Same command as EraseMPCMemory and ReadMPCMemory. Here the first and last parameter
            // bytes are both 0x00, and the bytes to store travel as frame data.
            byte[] paramsToSend = new byte[] { 0x00,
                (byte)((_address & 0xFF0000) >> 16),
                (byte)((_address & 0x00FF00) >> 8),
                (byte)(_address & 0x0000FF),
                0x00};

            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_DataMemory,
                        paramsToSend,
                        _toWrite
                        );

            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        return true;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Sends the DataMemory command with no data and with _param as the last parameter byte.
        /// _param must be 1 or 2; any other value throws ArgumentException before sending. The
        /// address is not range-checked.
        /// </summary>
        public static bool EraseMPCMemory(ICommunicationHandler _commHandler,
            Int32 _address,
            byte _param)
        {
            if (_param < 0x01 || _param > 0x02)
                throw new ArgumentException();

            byte[] paramsToSend = new byte[] { 0x00,
                (byte)((_address & 0xFF0000) >> 16),
                (byte)((_address & 0x00FF00) >> 8),
                (byte)(_address & 0x0000FF),
                _param};

            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_DataMemory,
                        paramsToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        return true;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Reads _numToRead bytes from MPC memory, sending a leading 0x01 where write and erase
        /// send 0x00. Neither the address nor the count is checked, and the payload is returned as
        /// received.
        /// </summary>
        public static byte[] ReadMPCMemory(ICommunicationHandler _commHandler,
            Int32 _address,
            byte _numToRead)
        {
            byte[] paramsToSend = new byte[] { 0x01,
                (byte)((_address & 0xFF0000) >> 16),
                (byte)((_address & 0x00FF00) >> 8),
                (byte)(_address & 0x0000FF),
                _numToRead};

            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_DataMemory,
                        paramsToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        byte[] toReturn = Protocol_v4.GetDataBytes(dataReceived);
                        return toReturn;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            throw new ReaderErrorCodeException((byte)ReaderErrorCodes.ERROR_READER_DEVICE_FAILED);
        }

        /// <summary>
        /// When _state is 0 the request leaves out _timeOn and carries two parameter bytes. Any
        /// other state sends three bytes, with _timeOn last.
        /// </summary>
        public static bool SetBuzzer(ICommunicationHandler _commHandler,
            byte _state,
            byte _timeOn)
        {
            byte[] paramsToSend;
            if (_state == 0x00)
            {
                paramsToSend = new byte[2];
                paramsToSend[0x00] = 0x00;
                paramsToSend[0x01] = _state;
            }
            else
            {
                paramsToSend = new byte[3];
                paramsToSend[0x00] = 0x00;
                paramsToSend[0x01] = _state;
                paramsToSend[0x02] = _timeOn;
            }

            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_Buzzer,
                        paramsToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        return true;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Always sends three parameter bytes: the leading 0x00, then _ledMask and _timeOn. Neither
        /// value is checked.
        /// </summary>
        public static bool SetLed(ICommunicationHandler _commHandler,
            byte _ledMask,
            byte _timeOn)
        {
            byte[] paramsToSend = new byte[3];
            paramsToSend[0x00] = 0x00;
            paramsToSend[0x01] = _ledMask;
            paramsToSend[0x02] = _timeOn;

            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_LED,
                        paramsToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        return true;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        public static bool SetDisplay(ICommunicationHandler _commHandler,
            byte _type,
            byte _format,
            byte[] _data)
        {
            byte[] paramsToSend;

            // Types 0 and 2, and any type not listed, send four bytes ending in 0x00 and ignore
            // _data. Types 1, 3, 5 and 6 append _data directly after _format. Type 4 puts the data
            // length at index 3 before the data; for example, three data bytes give 0x00, 0x04,
            // _format, 0x03, d0, d1, d2.
            switch (_type)
            {
                case 0x02:
                case 0x00:
                    paramsToSend = new byte[4];
                    paramsToSend[0x00] = 0x00;
                    paramsToSend[0x01] = _type;
                    paramsToSend[0x02] = _format;
                    paramsToSend[0x03] = 0x00;
                    break;

                case 0x06:
                case 0x05:
                case 0x03:
                case 0x01:
                    // _data is read here and in the type 4 branch, outside the try. A null array
                    // for those types therefore throws NullReferenceException to the caller.
                    paramsToSend = new byte[3 + _data.Length];
                    paramsToSend[0x00] = 0x00;
                    paramsToSend[0x01] = _type;
                    paramsToSend[0x02] = _format;

                    for (int nDx = 0; nDx < _data.Length; nDx++)
                        paramsToSend[nDx + 3] = _data[nDx];

                    break;

                case 0x04:
                    paramsToSend = new byte[4 + _data.Length];
                    paramsToSend[0x00] = 0x00;
                    paramsToSend[0x01] = _type;
                    paramsToSend[0x02] = _format;
                    paramsToSend[0x03] = (byte)_data.Length;

                    for (int nDx = 0; nDx < _data.Length; nDx++)
                        paramsToSend[nDx + 4] = _data[nDx];

                    break;

                default:
                    paramsToSend = new byte[4];
                    paramsToSend[0x00] = 0x00;
                    paramsToSend[0x01] = _type;
                    paramsToSend[0x02] = _format;
                    paramsToSend[0x03] = 0x00;
                    break;
            }



            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_Display,
                        paramsToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        return true;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Sets the reader clock from _currentDateTime as converted by BcdFunctions.DateTimeToArray
        /// with its flag true. The converted bytes are sent as frame data after the SET parameters,
        /// and no UTC offset is sent.
        /// </summary>
        public static bool SetDateTime(ICommunicationHandler _commHandler,
            DateTime _currentDateTime)
        {
            byte[] dateTimeToSet = BcdFunctions.DateTimeToArray(_currentDateTime, true);

            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_TimeDate,
                        StdParams_v4.SET,
                        dateTimeToSet
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        return true;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Works like the single-argument overload but appends three bytes for the offset from UTC.
        /// Offsets that are not whole minutes throw ArgumentException first: 1:30:15 gives
        /// TotalMinutes 90.25, which differs from 90.
        /// </summary>
        public static bool SetDateTime(ICommunicationHandler _commHandler,
            DateTime _currentDateTime,
            TimeSpan _timeFromUtc)
        {
            if (_timeFromUtc.TotalMinutes != (int)_timeFromUtc.TotalMinutes)
            {
                throw new ArgumentException("No seconds/milliseconds supported as TimeSpan from UTC");
            }

            byte[] dateTimeToSet = BcdFunctions.DateTimeToArray(_currentDateTime, true);
            // The date bytes are copied to the start of a buffer three bytes longer, and the
            // offset is then written at indexes 7, 8 and 9.
            byte[] dataToSend = new byte[dateTimeToSet.Length + 3];
            Array.Copy(dateTimeToSet, dataToSend, dateTimeToSet.Length);

            // Index 7 is 0x00 for a zero or positive offset and 0xFF for a negative one. Indexes 8
            // and 9 hold the hours and minutes as plain binary magnitudes, not BCD. Example: -5:30
            // gives Hours -5 and Minutes -30, so the three bytes are 0xFF, 5, 30.
            dataToSend[7] = 0x00;
            dataToSend[8] = (byte)Math.Abs(_timeFromUtc.Hours);
            dataToSend[9] = (byte)Math.Abs(_timeFromUtc.Minutes);
            if (_timeFromUtc.TotalMilliseconds < 0)
            {
                dataToSend[7] = 0xFF;
            }

            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_TimeDate,
                        StdParams_v4.SET,
                        dataToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        return true;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Reads the clock with the single parameter 0x01 and decodes the payload with
        /// BcdFunctions.ArrayToDateTime, flag true. A decode exception is swallowed and reported as
        /// ERROR_READER_DEVICE_FAILED.
        /// </summary>
        public static DateTime GetDateTime_UTC(ICommunicationHandler _commHandler)
        {
            byte[] paramsToSend = new byte[] { 0x01 };
            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_TimeDate,
                        paramsToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        return BcdFunctions.ArrayToDateTime(Protocol_v4.GetDataBytes(dataReceived), true);
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            throw new ReaderErrorCodeException((byte)ReaderErrorCodes.ERROR_READER_DEVICE_FAILED);
        }

        /// <summary>
        /// Sends the stop-script command with the SET parameters and follows the same bool rules as
        /// the other setters.
        /// </summary>
        public static bool StopScript(ICommunicationHandler _commHandler)
        {
            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_StopScript,
                        StdParams_v4.SET
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        return true;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Queries trigger _source with the parameters 0x01, _source and returns true only when the
        /// first payload byte is 0. A null reply, an empty payload or another swallowed exception
        /// also returns false. So false alone does not tell a nonzero trigger byte from a failed
        /// query.
        /// </summary>
        public static bool GetTrigger(ICommunicationHandler _commHandler, byte _source)
        {
            byte[] paramsToSend = new byte[] { 0x01, _source };
            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_GetTrigger,
                        paramsToSend
                        );
            try
            {
                byte[] dataReceived = _commHandler.SendAndReceive(dataSend);
                if (dataReceived != null)
                {
                    if (Protocol_v4.GetResultByte(dataReceived) == (byte)ReaderErrorCodes.NO_ERROR)
                    {
                        return Protocol_v4.GetDataBytes(dataReceived)[0] == 0;
                    }
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(dataReceived));
                }
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Sends the SPC trigger with _scriptData as frame data through SendOnly, so no reply is
        /// read and no result byte is checked. A return of true means only that SendOnly returned
        /// without throwing.
        /// </summary>
        public static bool SendSpcTrigger(ICommunicationHandler _commHandler, byte[] _scriptData)
        {
            byte[] dataSend = Protocol_v4.GetCommandToSend(
                        CmdGroups_v4.Reader,
                        CmdList_v4.Reader_SpcTrigger,
                        StdParams_v4.SET,
                        _scriptData
                        );
            try
            {
                _commHandler.SendOnly(dataSend);
                return true;
            }
            catch (ReaderErrorCodeException readerEx)
            {
                throw readerEx;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Reads the length-prefixed record that WriteCustomMemory stores: 64 bytes from 0x000800,
        /// where byte 0 is the length and bytes 1 onward are the contents. Because 0x000800 is a
        /// multiple of 64, ReadBytesEEPROM issues a single 64-byte read.
        /// </summary>
        public static byte[] ReadCustomMemory(ICommunicationHandler _commHandler)
        {
            byte[] readData = ReadBytesEEPROM(_commHandler, 0x00_08_00, 64);
            if (readData != null)
            {
                if (readData.Length != 64)
                {
                    throw new ReaderErrorCodeException((byte)ReaderErrorCodes.ERROR_READER_DEVICE_FAILED);
                }

                // A length above 63 cannot fit behind the prefix within 64 bytes, so the record is
                // treated as absent and null is returned. Example: a first byte of 5 returns bytes
                // 1 to 5.
                if (readData[0] > 63)
                {
                    return null;
                }
                else
                {
                    byte[] toReturn = new byte[readData[0]];
                    Array.Copy(readData, 1, toReturn, 0, toReturn.Length);

                    return toReturn;
                }
            }

            return null;
        }

        /// <summary>
        /// Stores up to 63 bytes at 0x000800 as a length byte followed by the contents, using
        /// WriteBytesEEPROM. The record fits one aligned 64-byte block, so it goes out as a single
        /// write, and bytes beyond the new record are left as they were. A null array throws
        /// NullReferenceException at the length check.
        /// </summary>
        public static bool WriteCustomMemory(ICommunicationHandler _commHandler, byte[] _customContents)
        {
            if (_customContents.Length > 63)
            {
                throw new ArgumentException("Maximum 63 bytes allowed");
            }

            byte[] toWrite = new byte[_customContents.Length + 1];
            // Example: { 0xA1, 0xB2 } becomes { 0x02, 0xA1, 0xB2 }.
            toWrite[0] = (byte)_customContents.Length;
            Array.Copy(_customContents, 0, toWrite, 1, _customContents.Length);

            return WriteBytesEEPROM(_commHandler, 0x00_08_00, toWrite);
        }

    }
}
