using System;
using System.IO.Ports;
using quaviVan.Interfaces;
using System.Collections.Generic;
using quaviVan.Protocols;
using quaviVan.ProtocolDefinitions;
using quaviVan.Exceptions;
using quaviVan.Utils;

namespace quaviVan.Functions.SubFunctions {
    /// <summary>
    /// Reader/3000 device functions
    /// </summary>
    public static class Reader_3000 {
        /// <summary>
        /// Function reads reader ID info
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>Reader ID info (length: 8 bytes) in case of success, null in case of error</returns>
        public static ReaderIDInfo ReadReaderID(ICommunicationHandler _commHandler) {
            // The reader ID command carries no parameters and no data.
            byte[] toSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.ReadReaderID, null, null, null);

            try {
                byte[] rcv = _commHandler.SendAndReceive(toSend);
                if (rcv != null) {
                    if (Protocol_3000.GetResultByte(rcv) == 0) {
                        // The reply is cached on the handler's InternalReaderParams and that same
                        // object is returned.
                        _commHandler.InternalReaderParams.ReaderIdInfo = new ReaderIDInfo(Protocol_3000.GetDataBytes(rcv));
                        return _commHandler.InternalReaderParams.ReaderIdInfo;
                    } else
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(rcv));
                }
            } catch (ReaderErrorCodeException e) {
                throw e;
            } catch { }
            // Unlike the PICO functions, there is no NoTAG case: any non-zero result throws its
            // code. A null reply or any other exception ends here.
            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        /// <summary>
        /// Function sets reader antenna configuration option
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_tagType">Tag Tag to select (dedicated tags, Zendenix Advant)</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>true/false</returns>
        public static bool SetOption(ICommunicationHandler _commHandler, int _tagType) {
            byte[] option = new byte[1];
            // Maps a tag type to the option byte. Every type not listed, including 251 and 252,
            // gets 0x01.
            switch (_tagType) {
                case 4:
                case 212:
                case 213:
                    option[0] = 0x00;
                    break;
                case 214:
                case 215:
                case 216:
                case 217:
                    option[0] = 0x02;
                    break;
                case 8:
                case 22:
                    option[0] = 0x81;
                    break;
                case 5:
                    option[0] = 0xA0;
                    break;
                case 245:
                    option[0] = 0x10;
                    break;
                case 54:
                    option[0] = 0x41;
                    break;
                case 251:
                case 252:
                default:
                    option[0] = 0x01;
                    break;
            }
            byte[] toSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.SetOption, null, option, null);

            try {
                byte[] rcv = _commHandler.SendAndReceive(toSend);
                if (rcv != null) {
                    if (Protocol_3000.GetResultByte(rcv) == 0)
                        return true;
                    else
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(rcv));
                }
            } catch (ReaderErrorCodeException e) {
                throw e;
            } catch {
            }
            // A null reply or a swallowed non-reader exception returns false instead of throwing.
            return false;
        }

        /// <summary>
        /// Function sets reader antenna configuration option
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_option">Command Antenna o1/X10 (in case option is other than default)</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>true/false</returns>
        public static bool SetOption(ICommunicationHandler _commHandler, byte _option) {
            byte[] toSend = new byte[] { _option };
            // 0xFF is rejected before anything is sent. The earlier array is only built, never
            // transmitted.
            if (_option == 0xFF)
                throw new ArgumentException("Option 0xFF not supported");
            toSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.SetOption, null, toSend, null);

            try {
                byte[] rcv = _commHandler.SendAndReceive(toSend);
                if (rcv != null) {
                    if (Protocol_3000.GetResultByte(rcv) == 0)
                        return true;
                    else
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(rcv));
                }
            } catch (ReaderErrorCodeException e) {
                throw e;
            } catch {
            }
            return false;
        }

        /// <summary>
        /// Function sets AUTOOFF option
        /// (This function is part of all reader lib implementations but it does not have effect on current readers.
        /// For reader version 3.xx might and will be implemented.)
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_value">no_relay_answer</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>true/false</returns>
        public static bool SetAutoOff(ICommunicationHandler _commHandler, int _value) {
            // The cast keeps only the low 8 bits, so 257 is sent as 1 and -1 as 0xFF.
            return SetAutoOff(_commHandler, (byte)_value);
        }

        /// <summary>
        /// Function sets AUTOOFF option
        /// (This function is part of all reader lib implementations but it does not have effect on current readers.
        /// For reader version 3.xx might and will be implemented.)
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_value">no_relay_answer</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>true/false</returns>
        public static bool SetAutoOff(ICommunicationHandler _commHandler, byte _value) {
            byte[] toSend = new byte[] { _value };
            toSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.SetAutoOff, null, toSend, null);

            try {
                byte[] rcv = _commHandler.SendAndReceive(toSend);
                if (rcv != null) {
                    if (Protocol_3000.GetResultByte(rcv) == 0)
                        return true;
                    else
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(rcv));
                }
            } catch (ReaderErrorCodeException e) {
                throw e;
            } catch {
            }
            return false;
        }

        /// <summary>
        /// Function writes 1B value to EEPROM
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_address">Address to write to</param>
        /// <param name="_toWrite">Value to write</param>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>true/false</returns>
        public static bool WriteEEPROM(ICommunicationHandler _commHandler, int _address, byte _toWrite) {
            // Addresses are 24-bit: 0 to 0xFFFFFF.
            if (_address < 0 || _address > 0xFFFFFF)
                throw new ArgumentOutOfRangeException("Address out of range");
            byte[] param;
            byte[] toWrite = new byte[] { _toWrite };
            byte[] toSend;
            // Addresses 0..255 use the short command with one address byte. Higher ones use the
            // extended command with three big-endian bytes, so 0x012345 is sent as 01 23 45.
            if ((_address & 0xFFFF00) != 0) {
                param = new byte[3];
                param[0] = (byte)((_address & 0xFF0000) >> 16);
                param[1] = (byte)((_address & 0xFF00) >> 8);
                param[2] = (byte)(_address & 0xFF);
                toSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.WriteEEPROM_Ext, null, param, toWrite);
            } else {
                param = new byte[1];
                param[0] = (byte)(_address & 0xFF);
                toSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.WriteEEPROM, null, param, toWrite);
            }

            try {
                byte[] rcv = _commHandler.SendAndReceive(toSend);
                if (rcv != null) {
                    if (Protocol_3000.GetResultByte(rcv) == 0)
                        return true;
                    else
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(rcv));
                }
            } catch (ReaderErrorCodeException e) {
                throw e;
            } catch {
            }
            return false;
        }

        /// <summary>
        /// Function writes byte data to EEPROM 
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_address">Address to start writing from</param>
        /// <param name="_toWrite">Data to write MAX=64</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        /// <exception cref="ArgumentNullException"/>
        /// <returns>true/false</returns>
        public static bool WriteEEPROM(ICommunicationHandler _commHandler, int _address, byte[] _toWrite) {
            if (_address < 0 || _address > 0xFFFFFF)
                throw new ArgumentOutOfRangeException("Address out of range");
            if (_toWrite == null)
                throw new ArgumentNullException("_toWrite");
            // At most 64 bytes per command. An empty array is not rejected.
            if (_toWrite.Length > 0x40)
                throw new ArgumentOutOfRangeException("Data MAX length is 64");

            // Always uses the extended three-byte address, even for addresses below 256.
            byte[] param = new byte[] { (byte)((_address & 0xFF0000) >> 16), (byte)((_address & 0xFF00) >> 8), (byte)(_address & 0xFF) };
            byte[] toSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.WriteEEPROM_Ext, null, param, _toWrite);

            try {
                byte[] rcv = _commHandler.SendAndReceive(toSend);
                if (rcv != null) {
                    if (Protocol_3000.GetResultByte(rcv) == 0)
                        return true;
                    else
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(rcv));
                }
            } catch (ReaderErrorCodeException e) {
                throw e;
            } catch {
            }
            return false;
        }

        /// <summary>
        /// Function writes byte data to EEPROM         
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_startAddress">Address to start writing from</param>
        /// <param name="_toWrite">Data to write</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        /// <exception cref="ArgumentNullException"/>
        /// <returns>true/false</returns>
        public static bool WriteBytesEEPROM(ICommunicationHandler _commHandler, int _startAddress, byte[] _toWrite) {
            if (_startAddress < 0 || _startAddress > 0xFFFFFF)
                throw new ArgumentOutOfRangeException("StartAddress out of range");
            if (_toWrite == null)
                throw new ArgumentNullException("_toWrite");

            byte[] _chunk;
            int written = 0;
            List<int> _startAddresses = new List<Int32>();
            List<byte[]> _toWriteData = new List<byte[]>();
            /*
             * If what we're writing, doesn't start at page0 byte0, we need to generate B* commands which write just up to the point where a new page start
             */
            if (_startAddress % 64 != 0) {
                // Example: start 100 ends its page at 128, so the first chunk is at most 28 bytes
                // and later chunks start on 64-byte boundaries.
                int _tmpAddrEnd = (_startAddress / 64 + 1) * 64;
                _startAddresses.Add(_startAddress);
                if (_toWrite.Length > (_tmpAddrEnd - _startAddress)) {
                    _chunk = new byte[_tmpAddrEnd - _startAddress];
                } else {
                    _chunk = new byte[_toWrite.Length];
                }
                Array.Copy(_toWrite, written, _chunk, 0, _chunk.Length);
                _toWriteData.Add(_chunk);
                written += _chunk.Length;
                _startAddress = _tmpAddrEnd;
            }

            /*
             * Split everything else in 64 byte chunks
             */
            if (written < _toWrite.Length && _startAddress % 64 == 0) {
                // Example: 150 aligned bytes from 0 are split into 64, 64 and 22 at 0, 64 and 128.
                // No chunk crosses a 64-byte boundary.
                if (_toWrite.Length - written > 0x40) {
                    while (written < _toWrite.Length) {
                        _startAddresses.Add(_startAddress);
                        if (_toWrite.Length - written > 0x40) {
                            _chunk = new byte[0x40];
                        } else {
                            _chunk = new byte[(_toWrite.Length - written)];
                        }
                        Array.Copy(_toWrite, written, _chunk, 0, _chunk.Length);
                        _toWriteData.Add(_chunk);
                        written += _chunk.Length;
                        _startAddress += _chunk.Length;
                    }
                } else {
                    _chunk = new byte[(_toWrite.Length - written)];
                    Array.Copy(_toWrite, written, _chunk, 0, _chunk.Length);
                    _startAddresses.Add(_startAddress);
                    _toWriteData.Add(_chunk);
                }
            }
            // Addresses and chunks must stay paired by index for the loop below.
            if (_toWriteData.Count != _startAddresses.Count)
                throw new Exception("Error in implementation!");
            // Chunks are written in order, and writing stops at the first false, leaving earlier
            // chunks written. An empty _toWrite at an aligned start sends nothing and returns
            // true.
            for (int j = 0; j < _startAddresses.Count; j++) {
                if (!WriteEEPROM(_commHandler, _startAddresses[j], _toWriteData[j])) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Function reads 1 byte from EEPROM
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_address">Address to read from</param>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>Read byte if success, throws exception in case of error</returns>
        public static byte ReadEEPROM(ICommunicationHandler _commHandler, int _address) {
            if (_address < 0 || _address > 0xFFFFFF)
                throw new ArgumentOutOfRangeException("Address out of range");
            byte[] param;
            byte[] toSend;

            // Addresses 0..255 use the short read. Higher ones use the extended read with a count
            // byte of 1.
            if ((_address & 0xFFFF00) != 0) {
                param = new byte[4];
                param[0] = (byte)((_address & 0xFF0000) >> 16);
                param[1] = (byte)((_address & 0xFF00) >> 8);
                param[2] = (byte)(_address & 0xFF);
                param[3] = 0x01;
                toSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.ReadEEPROM_Ext, null, param, null);
            } else {
                param = new byte[1];
                param[0] = (byte)(_address & 0xFF);
                toSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.ReadEEPROM, null, param, null);
            }

            try {
                byte[] rcv = _commHandler.SendAndReceive(toSend);
                if (rcv != null) {
                    // Only the first data byte is returned.
                    if (Protocol_3000.GetResultByte(rcv) == 0)
                        return Protocol_3000.GetDataBytes(rcv)[0];
                    else
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(rcv));
                }
            } catch (ReaderErrorCodeException e) {
                throw e;
            } catch {
            }
            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        /// <summary>
        /// Function reads byte data from EEPROM starting at given address
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_address">Address to read from</param>
        /// <param name="_numToRead">Number of bytes to read (MAX=64)</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        /// <returns>Read data if success, null on error</returns>
        public static byte[] ReadEEPROM(ICommunicationHandler _commHandler, int _address, byte _numToRead) {
            if (_address < 0 || _address > 0xFFFFFF)
                throw new ArgumentOutOfRangeException("Address out of range");

            if (_numToRead > 0x40)
                throw new ArgumentOutOfRangeException("Data MAX length is 64");

            // Always the extended read: three big-endian address bytes, then the count.
            byte[] param = new byte[] { (byte)((_address & 0xFF0000) >> 16), (byte)((_address & 0xFF00) >> 8), (byte)(_address & 0xFF), _numToRead };
            byte[] toSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.ReadEEPROM_Ext, null, param, null);

            try {
                byte[] rcv = _commHandler.SendAndReceive(toSend);
                if (rcv != null) {
                    if (Protocol_3000.GetResultByte(rcv) == 0)
                        return Protocol_3000.GetDataBytes(rcv);
                    else
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(rcv));
                }
            } catch (ReaderErrorCodeException e) {
                throw e;
            } catch {
            }
            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        /// <summary>
        /// Function reads byte data from EEPROM
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_startAddress">Address to start reading from</param>
        /// <param name="_numToRead">Number of bytes to read</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        /// <returns>Read data if success, null on error</returns>
        public static byte[] ReadBytesEEPROM(ICommunicationHandler _commHandler, int _startAddress, int _numToRead) {
            if (_startAddress < 0 || _startAddress > 0xFFFFFF)
                throw new ArgumentOutOfRangeException("StartAddress out of range");
            if (_numToRead <= 0)
                throw new ArgumentOutOfRangeException("Length of data to read should be > 0!");

            List<int> _startAddresses = new List<Int32>();
            List<byte> _lengthsToRead = new List<Byte>();
            byte[] _retVal = new byte[_numToRead];
            byte[] _chunk;

            int bytesRead = 0;
            /*
             * If what we're reading, doesn't start at page0 byte0, we need to generate R* commands which read just up to the point where a new page start
             */
            if (_startAddress % 64 != 0) {
                // Example: start 2040 with 100 bytes reads 8 bytes (2040..2047), then 64 and 28
                // from 2048.
                int _tmpAddrEnd = (_startAddress / 64 + 1) * 64;
                _startAddresses.Add(_startAddress);
                if (_numToRead > (_tmpAddrEnd - _startAddress)) {
                    _lengthsToRead.Add((byte)(_tmpAddrEnd - _startAddress));
                } else {
                    _lengthsToRead.Add((byte)_numToRead);
                }
                _startAddress = _tmpAddrEnd;
                // _lengthsToRead[0] is the first-page chunk just added.
                _numToRead -= _lengthsToRead[0];
            }

            /*
             * Split everything else in 64 byte chunks
             */
            if (_numToRead > 0 && _startAddress % 64 == 0) {
                if (_numToRead > 0x40) {
                    while (_numToRead > 0) {
                        _startAddresses.Add(_startAddress);
                        if (_numToRead > 0x40) {
                            _lengthsToRead.Add(0x40);
                            _numToRead -= 0x40;
                            _startAddress += 0x40;
                        } else {
                            _lengthsToRead.Add((byte)_numToRead);
                            _numToRead -= _numToRead;
                            _startAddress += _numToRead;
                        }
                    }
                } else {
                    _startAddresses.Add(_startAddress);
                    _lengthsToRead.Add((byte)_numToRead);
                }
            }
            if (_lengthsToRead.Count != _startAddresses.Count)
                throw new Exception("Error in implementation!");
            int retValPointer = 0;
            for (int i = 0; i < _startAddresses.Count; i++) {
                _chunk = ReadEEPROM(_commHandler, _startAddresses[i], _lengthsToRead[i]);
                if (_chunk == null) {
                    return null;
                }
                // Chunks are placed back to back in request order. retValPointer follows the
                // actual reply lengths.
                Array.Copy(_chunk, 0, _retVal, retValPointer, _chunk.Length);
                retValPointer += _chunk.Length;
            }
            return _retVal;
        }

        /// <summary>
        /// Function sets sleep mode
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_paramByte">Wakeup via: [Bit0 IGN]; [Bit1 Antenna]; [Bit2 N/A]; [Bit3 COMM]; [Bit4-7. N/A]</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>true/false</returns>
        public static bool SetSleepOn(ICommunicationHandler _commHandler, byte _paramByte) {
            byte[] toWrite = new byte[] { _paramByte };
            byte[] toSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.SleepOn, null, toWrite, null);

            try {
                byte[] rcv = _commHandler.SendAndReceive(toSend);
                if (rcv != null) {
                    if (Protocol_3000.GetResultByte(rcv) == 0)
                        return true;
                    else
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(rcv));
                }
            } catch (ReaderErrorCodeException e) {
                throw e;
            } catch {
            }
            return false;
        }

        /// <summary>
        /// Function control led indicator
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_param">Param: 1-ON/2-Blinking/3-OFF</param>
        /// <exception cref="ReaderErrorCodeException"/>
        /// <returns>true/false</returns>
        public static bool LedControl(ICommunicationHandler _commHandler, byte _param) {
            byte[] toWrite = new byte[] { _param };
            byte[] toSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.LedControl, null, toWrite, null);

            try {
                byte[] rcv = _commHandler.SendAndReceive(toSend);
                if (rcv != null) {
                    if (Protocol_3000.GetResultByte(rcv) == 0)
                        return true;
                    else
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(rcv));
                }
            } catch (ReaderErrorCodeException e) {
                throw e;
            } catch {
            }
            return false;
        }

        /// <summary>
        /// Function reads custom memory in EEPROM
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <returns>Requested data, or NULL in case of error. If memory haven't been written - will return 0 length array</returns>
        public static byte[] ReadCustomMemory(ICommunicationHandler _commHandler) {
            // The custom area is one 64-byte page at 2048. Byte 0 holds the content length and
            // bytes 1..63 hold the content.
            byte[] _memoryBytes = ReadBytesEEPROM(_commHandler, 2048, 64);
            if (_memoryBytes != null) {
                // Any other reply size is treated as a reader failure.
                if (_memoryBytes.Length != 64)
                    throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
                // A length byte above 63 cannot describe content that fits after it, so null is
                // returned.
                if (_memoryBytes[0] > 63)
                    return null;
                byte[] retVal = new byte[_memoryBytes[0]];
                Array.Copy(_memoryBytes, 1, retVal, 0, retVal.Length);
                return retVal;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Function writes custom memory in EEPROM
        /// </summary>
        /// <param name="_commHandler">Communication class handler</param>
        /// <param name="_customContents">Bytes to write in CustomMemory (MAX=63)</param>
        /// <exception cref="ArgumentException"/>
        /// <returns>true/false</returns>
        public static bool WriteCustomMemory(ICommunicationHandler _commHandler, byte[] _customContents) {
            // A null array throws NullReferenceException here, before anything is sent.
            if (_customContents.Length > 63)
                throw new ArgumentException("Maximum 63 bytes allowed");

            // Length prefix then content, so 3 bytes are stored as [03, a, b, c]. Bytes after the
            // content are left as they were, and ReadCustomMemory ignores them through the prefix.
            byte[] _toWrite = new byte[_customContents.Length + 1];
            _toWrite[0] = (byte)_customContents.Length;
            Array.Copy(_customContents, 0, _toWrite, 1, _customContents.Length);
            // 2048 is page-aligned and the buffer is at most 64 bytes, so this becomes a single
            // extended write.
            return WriteBytesEEPROM(_commHandler, 2048, _toWrite);
        }
    }
}
