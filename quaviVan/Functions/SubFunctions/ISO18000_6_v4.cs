/*
 * Drives UHF tag operations on a reader through an ICommunicationHandler. Each method builds a
 * frame with Protocol_v4.GetCommandToSend, sends it with SendAndReceive and maps the reply's
 * result byte to data, to null or false, or to a ReaderErrorCodeException. Inventory methods read
 * EPC codes, optionally with PC, antenna and RSSI, either unfiltered or through a selection mask;
 * the list-returning overloads parse the length-prefixed reply. Plain byte reads and writes first
 * confirm the EPC appears in a fresh inventory, then align byte offsets to two-byte words and call
 * ReadWords or WriteWord. The _secure variants, Lock and WriteEpc instead chain direct commands
 * through ExecuteDirectCommand: a type 0x00 call with the EPC whose first two reply bytes prefix
 * later commands, an optional type 0xA3 password call, the operation itself, and a type 0x01 call
 * with no data on the cleanup paths, while the only shared state is the sensor type
 * ReadTemperature rotates.
 */
using System;
using System.Collections.Generic;

using quaviVan.Exceptions;
using quaviVan.Utils.HelperFunctions;

using quaviVan.Interfaces;
using quaviVan.Protocols;
using quaviVan.ProtocolDefinitions;

using quaviVan.Utils;

namespace quaviVan.Functions.SubFunctions
{
    /// <summary>
    /// Holds only static members, so every method takes the handler explicitly and the single
    /// static field is shared by every caller and every handler.
    /// </summary>
    public class ISO18000_6_v4
    {
        /// <summary>
        /// Sensor type that ReadTemperature tries when called with type 0. It stays between 0x01
        /// and 0x04 and only advances after a failed or empty attempt, so a type that worked is
        /// tried first again on the next automatic call. Being static and updated without locking,
        /// it is shared across all handlers and threads.
        /// </summary>
        private static byte m_savedTempSensorType = 0x01;

        /// <summary>
        /// The parameterless overloads pass byte.MaxValue, -1, 0 and null. Because the mask length
        /// is 0 and the mask is null, the full overloads take their unfiltered branch, so the bank
        /// and pointer values passed here are never used.
        /// </summary>
        public static List<byte[]> ReadEPCCodes(ICommunicationHandler _commHandler)
        {
            return ReadEPCCodes(_commHandler, byte.MaxValue, -1, 0, null);
        }

        /// <summary>
        /// Same unfiltered path as the overload above, but each result is wrapped in a UHF_TagUII
        /// built from the PC and EPC bytes of one reply item.
        /// </summary>
        public static List<UHF_TagUII> ReadUIIs(ICommunicationHandler _commHandler)
        {
            return ReadUIIs(_commHandler, byte.MaxValue, -1, 0, null);
        }

        /// <summary>
        /// Unfiltered inventory whose reply carries an antenna byte per tag; parsing is left to
        /// UhfScanResultInfo.
        /// </summary>
        public static UhfScanResultInfo ReadUIIs_Antenna(ICommunicationHandler _commHandler)
        {
            return ReadUIIs_Antenna(_commHandler, byte.MaxValue, -1, 0, null);
        }

        /// <summary>
        /// Like ReadUIIs_Antenna, but each reply item also carries an RSSI byte.
        /// </summary>
        public static UhfScanResultInfo ReadUIIs_AntennaRssi(ICommunicationHandler _commHandler)
        {
            return ReadUIIs_AntennaRssi(_commHandler, byte.MaxValue, -1, 0, null);
        }

        /// <summary>
        /// Returns one array per tag, parsed from a reply whose first byte is the tag count,
        /// followed by each EPC behind a one-byte length prefix. For example the reply {2, 3, A, B,
        /// C, 2, D, E} yields {A, B, C} and {D, E}. When no tag is in range the byte method returns
        /// null and the list stays empty; reader errors propagate as ReaderErrorCodeException.
        /// </summary>
        public static List<byte[]> ReadEPCCodes(ICommunicationHandler _commHandler, byte _memBank, int _pointerInBits, byte _maskLengthInBits, byte[] _selectMaskLeftAdjusted)
        {
            List<byte[]> returnList = new List<byte[]>();

            byte[] epcCollectionBytes;

            // The mask length is a byte, so this test means zero. Only when it is zero and the
            // mask is null is the unfiltered command sent; a mask with zero length, or a length
            // with no mask, still goes through the filter builder.
            if (_maskLengthInBits <= 0 && _selectMaskLeftAdjusted == null)
            {
                epcCollectionBytes = ReadEPCCodes_Bytes(_commHandler);
            }
            else
            {
                epcCollectionBytes = ReadEPCCodes_Bytes(_commHandler, _memBank, _pointerInBits, _maskLengthInBits, _selectMaskLeftAdjusted);
            }


            if (epcCollectionBytes != null)
            {
                // current points at the length byte of the next item; index 0 holds the count, so
                // parsing starts at 1.
                int current = 1;
                int itemCount = epcCollectionBytes[0];
                // If the reply is shorter than its count and lengths promise, the
                // IndexOutOfRangeException is swallowed by the empty catch and the list keeps the
                // items finished so far. An item cut off during its copy is never added, because
                // Add runs only after the copy.
                try
                {
                    for (int n = 0; n < itemCount; n++)
                    {
                        byte[] tempBytes = new byte[epcCollectionBytes[current]];
                        for (int m = 0; m < tempBytes.Length; m++)
                        {
                            tempBytes[m] = epcCollectionBytes[m + current + 1];
                        }
                        returnList.Add(tempBytes);
                        // Skips the length byte plus the item itself; in the example above current
                        // goes 1, then 5, then 8.
                        current += epcCollectionBytes[current] + 1;
                    }
                }
                catch { }
            }

            return returnList;
        }


        /// <summary>
        /// Same count-and-length parsing as ReadEPCCodes, but each item holds PC and EPC bytes and
        /// becomes a UHF_TagUII. The byte methods called here differ from the ReadEPCCodes ones
        /// only in their parameter bytes.
        /// </summary>
        public static List<UHF_TagUII> ReadUIIs(ICommunicationHandler _commHandler, byte _memBank, int _pointerInBits, byte _maskLengthInBits, byte[] _selectMaskLeftAdjusted)
        {
            List<UHF_TagUII> returnList = new List<UHF_TagUII>();

            byte[] colBytes;

            if (_maskLengthInBits <= 0 && _selectMaskLeftAdjusted == null)
            {
                colBytes = ReadEpc_PcEpc_Bytes(_commHandler);
            }
            else
            {
                colBytes = ReadEpc_PcEpc_Bytes(_commHandler, _memBank, _pointerInBits, _maskLengthInBits, _selectMaskLeftAdjusted);
            }

            // A null reply means no tag answered, and the empty list is returned.
            if (colBytes != null)
            {
                int current = 1;
                int itemCount = colBytes[0];
                try
                {
                    for (int n = 0; n < itemCount; n++)
                    {
                        byte[] tempBytes = new byte[colBytes[current]];
                        for (int m = 0; m < tempBytes.Length; m++)
                        {
                            tempBytes[m] = colBytes[m + current + 1];
                        }
                        returnList.Add(new UHF_TagUII(tempBytes));

                        current += colBytes[current] + 1;
                    }
                }
                catch { }
            }

            return returnList;
        }

        /// <summary>
        /// Chooses the filtered or unfiltered command by the same rule as ReadEPCCodes and passes
        /// the raw reply, null when no tag answered, to UhfScanResultInfo.NewInstance_PcEpcAntenna
        /// without parsing it here.
        /// </summary>
        public static UhfScanResultInfo ReadUIIs_Antenna(ICommunicationHandler _commHandler, byte _memBank, int _pointerInBits, byte _maskLengthInBits, byte[] _selectMaskLeftAdjusted)
        {
            byte[] data;

            if (_maskLengthInBits <= 0 && _selectMaskLeftAdjusted == null)
            {
                data = ReadEpc_AntennaPcEpc_Bytes(_commHandler);
            }
            else
            {
                data = ReadEpc_AntennaPcEpc_Bytes(_commHandler, _memBank, _pointerInBits, _maskLengthInBits, _selectMaskLeftAdjusted);
            }

            return UhfScanResultInfo.NewInstance_PcEpcAntenna(data);
        }

        /// <summary>
        /// As ReadUIIs_Antenna, but the reply items also carry an RSSI byte and are handed to
        /// NewInstance_PcEpcAntennaRssi.
        /// </summary>
        public static UhfScanResultInfo ReadUIIs_AntennaRssi(ICommunicationHandler _commHandler, byte _memBank, int _pointerInBits, byte _maskLengthInBits, byte[] _selectMaskLeftAdjusted)
        {
            byte[] data;

            if (_maskLengthInBits <= 0 && _selectMaskLeftAdjusted == null)
            {
                data = ReadEpc_AntennaPcEpcRssi_Bytes(_commHandler);
            }
            else
            {
                data = ReadEpc_AntennaPcEpcRssi_Bytes(_commHandler, _memBank, _pointerInBits, _maskLengthInBits, _selectMaskLeftAdjusted);
            }
            return UhfScanResultInfo.NewInstance_PcEpcAntennaRssi(data);
        }


        /// <summary>
        /// This function returns all EPC codes in tuned range. As the number of EPC codes found can vary by big margins, 
        /// if you do not need a full inventory, better use the ReadUIIs function which will target only those that match the existing selection mask.
        /// </summary>
        /// <returns>Found EPC codes</returns>
        public static byte[] ReadEPCCodes_Bytes(ICommunicationHandler _commHandler)
        {
            // Uses the StdParams_v4.GET parameters and no data block, whereas every other
            // inventory request passes an explicit parameter array.
            byte[] cmdData = Protocol_v4.GetCommandToSend(
                    (byte)ProtocolConstants.Header_CMD.CMD_Direction_HOST_TO_READER,
                    CmdList_v4.UHF_ReadEPC,
                    StdParams_v4.GET,
                    null
                );

            // Reply handling shared by every SendAndReceive call in this class: a Successful
            // result returns the data bytes and the no-tag result returns null. Any other result
            // code becomes a ReaderErrorCodeException carrying that code, which the first catch
            // rethrows. A null reply, or any other exception while sending or reading, ends at the
            // COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT exception below.
            try
            {
                // The timeout is the handler's base timeout plus the reader's longest expected
                // inventory time; for example 1000 plus 2000 gives 3000. The other inventory
                // methods add a further 500 on top.
                byte[] r = _commHandler.SendAndReceive(
                    cmdData,
                    false,
                    _commHandler.Timeout + _commHandler.InternalReaderParams.GetMaxReadEpcDuration_ms()
                );

                if (r != null)
                {
                    //Command Successfully executed
                    if (Protocol_v4.GetResultByte(r) == ProtocolConstants.ExecutionResult.Successful)
                    {
                        return Protocol_v4.GetDataBytes(r);
                    }
                    //No Result
                    else if (Protocol_v4.GetResultByte(r) == ResultCodeList_v4.NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(r));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch { }

            // Reached only when the reply was null or a non-reader exception was swallowed; that
            // exception's details are not carried into this one.
            throw new ReaderErrorCodeException(ResultCodeList_v4.COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT);
        }


        /// <summary>
        /// This function returns all EPC codes in tuned range as well as the PC value. As the number of EPC codes found can vary by big margins, 
        /// if you do not need a full inventory, better use the ReadUIIs function which will target only those that match the existing selection mask.
        /// </summary>
        /// <returns>Returns a byte array in the following format: PC (2 bytes) EPC (12 - 62 bytes) PC (2 bytes) EPC (12 - 62 bytes) ...</returns>
        public static byte[] ReadEpc_PcEpc_Bytes(ICommunicationHandler _commHandler)
        {
            // The filtered counterpart sends these bytes with 0x08 added to the last one, {0x01,
            // 0x09}; the antenna and RSSI requests follow the same pattern.
            byte[] cmdParams = { 0x01, 0x01 };

            byte[] cmdData = Protocol_v4.GetCommandToSend(
                    (byte)ProtocolConstants.Header_CMD.CMD_Direction_HOST_TO_READER,
                    CmdList_v4.UHF_ReadEPC,
                    cmdParams,
                    null
                );

            try
            {
                // Same timeout rule as ReadEPCCodes_Bytes plus 500, so 1000 and 2000 give 3500.
                byte[] r = _commHandler.SendAndReceive(
                    cmdData,
                    false,
                    _commHandler.Timeout + _commHandler.InternalReaderParams.GetMaxReadEpcDuration_ms() + 500
                );

                if (r != null)
                {
                    //Command Successfully executed
                    if (Protocol_v4.GetResultByte(r) == ProtocolConstants.ExecutionResult.Successful)
                    {
                        return Protocol_v4.GetDataBytes(r);
                    }
                    //No Result
                    else if (Protocol_v4.GetResultByte(r) == ResultCodeList_v4.NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(r));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch { }

            throw new ReaderErrorCodeException(ResultCodeList_v4.COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT);
        }

        /// <summary>
        /// This function returns all EPC codes in tuned range as well as the Antenna and PC value.
        /// </summary>
        /// <returns>
        /// Returns a byte array in the following format: 
        /// Antenna | PC (2 bytes) | EPC (12 - 62 bytes) , Antenna | PC (2 bytes) | EPC (12 - 62 bytes) , ... 
        /// </returns>
        public static byte[] ReadEpc_AntennaPcEpc_Bytes(ICommunicationHandler _commHandler)
        {
            // Three parameter bytes; the RSSI request differs only in the last one, 0x05 instead
            // of 0x01.
            byte[] cmdParams = { 0x09, 0x01, 0x01 };

            byte[] cmdData = Protocol_v4.GetCommandToSend(
                    (byte)ProtocolConstants.Header_CMD.CMD_Direction_HOST_TO_READER,
                    CmdList_v4.UHF_ReadEPC,
                    cmdParams,
                    null
                );

            try
            {
                // The reply layout is defined by the reader; this method returns it unparsed, and
                // the antenna methods above hand it to UhfScanResultInfo.
                byte[] r = _commHandler.SendAndReceive(
                    cmdData,
                    false,
                    _commHandler.Timeout + _commHandler.InternalReaderParams.GetMaxReadEpcDuration_ms() + 500
                );

                if (r != null)
                {
                    //Command Successfully executed
                    if (Protocol_v4.GetResultByte(r) == ProtocolConstants.ExecutionResult.Successful)
                    {
                        return Protocol_v4.GetDataBytes(r);
                    }
                    //No Result
                    else if (Protocol_v4.GetResultByte(r) == ResultCodeList_v4.NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(r));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch { }

            throw new ReaderErrorCodeException(ResultCodeList_v4.COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT);
        }

        /// <summary>
        ///  This function returns all EPC codes in tuned range as well as the Antenna, PC and RSSI value.
        /// </summary>
        /// <returns>
        /// Returns a byte array in the following format: 
        /// Antenna | PC (2 bytes) | EPC (12 - 62 bytes) | RSSI , Antenna | PC (2 bytes) | EPC (12 - 62 bytes) | RSSI , ... 
        /// </returns>
        public static byte[] ReadEpc_AntennaPcEpcRssi_Bytes(ICommunicationHandler _commHandler)
        {
            // Filtered counterpart sends {0x09, 0x01, 0x0D}, again 0x08 more in the last byte.
            byte[] cmdParams = { 0x09, 0x01, 0x05 };

            byte[] cmdData = Protocol_v4.GetCommandToSend(
                    (byte)ProtocolConstants.Header_CMD.CMD_Direction_HOST_TO_READER,
                    CmdList_v4.UHF_ReadEPC,
                    cmdParams,
                    null
                );

            try
            {
                byte[] r = _commHandler.SendAndReceive(
                    cmdData,
                    false,
                    _commHandler.Timeout + _commHandler.InternalReaderParams.GetMaxReadEpcDuration_ms() + 500
                );

                if (r != null)
                {
                    //Command Successfully executed
                    if (Protocol_v4.GetResultByte(r) == ProtocolConstants.ExecutionResult.Successful)
                    {
                        return Protocol_v4.GetDataBytes(r);
                    }
                    //No Result
                    else if (Protocol_v4.GetResultByte(r) == ResultCodeList_v4.NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(r));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch { }

            throw new ReaderErrorCodeException(ResultCodeList_v4.COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT);
        }



        /// <summary>
        /// This function returns all EPC codes in tuned range. As the number of EPC codes found can vary by big margins, 
        /// if you do not need a full inventory, better use the ReadUIIs function which will target only those that match the existing selection mask.
        /// </summary>
        /// <returns>Found EPC codes</returns>
        public static byte[] ReadEPCCodes_Bytes(ICommunicationHandler _commHandler, byte _memBank, int _pointerInBits, byte _maskLengthInBits, byte[] _selectMaskLeftAdjusted)
        {
            // Filtered EPC-only inventory; unlike the unfiltered request, it uses these explicit
            // parameter bytes instead of StdParams_v4.GET.
            byte[] cmdParams = { 0x01, 0x08 };
            // EpcMaskHelper builds the filter payload from bank, bit pointer, bit length and
            // left-adjusted mask. It travels as the command's data block, while the parameter
            // bytes stay fixed for each reply format.
            byte[] epcFilterBytes = EpcMaskHelper.GetEpcFilterBytes(_memBank, _pointerInBits, _maskLengthInBits, _selectMaskLeftAdjusted);
            byte[] cmdData = Protocol_v4.GetCommandToSend(
                    (byte)ProtocolConstants.Header_CMD.CMD_Direction_HOST_TO_READER,
                    CmdList_v4.UHF_ReadEPC,
                    cmdParams,
                    epcFilterBytes
                );

            try
            {
                // Same extended timeout as the unfiltered inventories with the extra 500, and the
                // same reply handling.
                byte[] r = _commHandler.SendAndReceive(
                    cmdData,
                    false,
                    _commHandler.Timeout + _commHandler.InternalReaderParams.GetMaxReadEpcDuration_ms() + 500
                );

                if (r != null)
                {
                    //Command Successfully executed
                    if (Protocol_v4.GetResultByte(r) == ProtocolConstants.ExecutionResult.Successful)
                    {
                        return Protocol_v4.GetDataBytes(r);
                    }
                    //No Result
                    else if (Protocol_v4.GetResultByte(r) == ResultCodeList_v4.NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(r));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch { }

            throw new ReaderErrorCodeException(ResultCodeList_v4.COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT);
        }



        /// <summary>
        /// Filtered form of ReadEpc_PcEpc_Bytes; the reply feeds the same parsing in ReadUIIs.
        /// </summary>
        public static byte[] ReadEpc_PcEpc_Bytes(ICommunicationHandler _commHandler, byte _memBank, int _pointerInBits, byte _maskLengthInBits, byte[] _selectMaskLeftAdjusted)
        {
            byte[] cmdParams = { 0x01, 0x09 };
            byte[] epcFilterBytes = EpcMaskHelper.GetEpcFilterBytes(_memBank, _pointerInBits, _maskLengthInBits, _selectMaskLeftAdjusted);
            byte[] cmdData = Protocol_v4.GetCommandToSend(
                    (byte)ProtocolConstants.Header_CMD.CMD_Direction_HOST_TO_READER,
                    CmdList_v4.UHF_ReadEPC,
                    cmdParams,
                    epcFilterBytes
                );

            try
            {
                byte[] r = _commHandler.SendAndReceive(
                    cmdData,
                    false,
                    _commHandler.Timeout + _commHandler.InternalReaderParams.GetMaxReadEpcDuration_ms() + 500
                );

                if (r != null)
                {
                    //Command Successfully executed
                    if (Protocol_v4.GetResultByte(r) == ProtocolConstants.ExecutionResult.Successful)
                    {
                        return Protocol_v4.GetDataBytes(r);
                    }
                    //No Result
                    else if (Protocol_v4.GetResultByte(r) == ResultCodeList_v4.NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(r));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch { }

            throw new ReaderErrorCodeException(ResultCodeList_v4.COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT);
        }

        /// <summary>
        /// Filtered form of ReadEpc_AntennaPcEpc_Bytes, called by ReadUIIs_Antenna when a mask or
        /// mask length is given.
        /// </summary>
        public static byte[] ReadEpc_AntennaPcEpc_Bytes(ICommunicationHandler _commHandler, byte _memBank, int _pointerInBits, byte _maskLengthInBits, byte[] _selectMaskLeftAdjusted)
        {
            byte[] cmdParams = { 0x09, 0x01, 0x09 };
            byte[] epcFilterBytes = EpcMaskHelper.GetEpcFilterBytes(_memBank, _pointerInBits, _maskLengthInBits, _selectMaskLeftAdjusted);
            byte[] cmdData = Protocol_v4.GetCommandToSend(
                    (byte)ProtocolConstants.Header_CMD.CMD_Direction_HOST_TO_READER,
                    CmdList_v4.UHF_ReadEPC,
                    cmdParams,
                    epcFilterBytes
                );

            try
            {
                byte[] r = _commHandler.SendAndReceive(
                    cmdData,
                    false,
                    _commHandler.Timeout + _commHandler.InternalReaderParams.GetMaxReadEpcDuration_ms() + 500
                );

                if (r != null)
                {
                    //Command Successfully executed
                    if (Protocol_v4.GetResultByte(r) == ProtocolConstants.ExecutionResult.Successful)
                    {
                        return Protocol_v4.GetDataBytes(r);
                    }
                    //No Result
                    else if (Protocol_v4.GetResultByte(r) == ResultCodeList_v4.NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(r));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch { }

            throw new ReaderErrorCodeException(ResultCodeList_v4.COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT);
        }

        /// <summary>
        /// Filtered form of ReadEpc_AntennaPcEpcRssi_Bytes, called by ReadUIIs_AntennaRssi when a
        /// mask or mask length is given.
        /// </summary>
        public static byte[] ReadEpc_AntennaPcEpcRssi_Bytes(ICommunicationHandler _commHandler, byte _memBank, int _pointerInBits, byte _maskLengthInBits, byte[] _selectMaskLeftAdjusted)
        {
            byte[] cmdParams = { 0x09, 0x01, 0x0D };
            byte[] epcFilterBytes = EpcMaskHelper.GetEpcFilterBytes(_memBank, _pointerInBits, _maskLengthInBits, _selectMaskLeftAdjusted);
            byte[] cmdData = Protocol_v4.GetCommandToSend(
                    (byte)ProtocolConstants.Header_CMD.CMD_Direction_HOST_TO_READER,
                    CmdList_v4.UHF_ReadEPC,
                    cmdParams,
                    epcFilterBytes
                );

            try
            {
                byte[] r = _commHandler.SendAndReceive(
                    cmdData,
                    false,
                    _commHandler.Timeout + _commHandler.InternalReaderParams.GetMaxReadEpcDuration_ms() + 500
                    );

                if (r != null)
                {
                    //Command Successfully executed
                    if (Protocol_v4.GetResultByte(r) == ProtocolConstants.ExecutionResult.Successful)
                    {
                        return Protocol_v4.GetDataBytes(r);
                    }
                    //No Result
                    else if (Protocol_v4.GetResultByte(r) == ResultCodeList_v4.NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(r));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch { }

            throw new ReaderErrorCodeException(ResultCodeList_v4.COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT);
        }







        /// <summary>
        /// Reads _numberOfWords words from one bank of the tag chosen by _selectedEPC, which is
        /// sent as the command's data block. Returns the reply data, null when the reader reports
        /// no tag, and throws on any other result, a null reply or a transport failure.
        /// </summary>
        public static byte[] ReadWords(ICommunicationHandler _commHandler, int _memBank, int _address, int _numberOfWords, byte[] _selectedEPC)
        {
            byte[] cmdParams = new byte[6];

            cmdParams[0] = 1;						              // Session 1
            // Only the low byte of the bank number is sent.
            cmdParams[1] = (byte)(_memBank & 0xFF);             // Memory Bank
            // The word address goes out as three bytes, most significant first, so only its low 24
            // bits count; for example 0x012345 becomes 0x01, 0x23, 0x45.
            cmdParams[2] = (byte)((_address & 0xFF0000) >> 16);	// Starting Address
            cmdParams[3] = (byte)((_address & 0x00FF00) >> 8);	// Starting Address
            cmdParams[4] = (byte)((_address & 0x0000FF) >> 0);	// Starting Address
            // One byte, so counts above 255 wrap; ReadBytes asks for at most 33 words in a single
            // call.
            cmdParams[5] = (byte)(_numberOfWords & 0xFF);		// Number of Words to Read

            byte[] cmdData = Protocol_v4.GetCommandToSend(
                    (byte)ProtocolConstants.Header_CMD.CMD_Direction_HOST_TO_READER,
                    CmdList_v4.UHF_ReadWords,
                    cmdParams,
                    _selectedEPC
                );

            try
            {
                // int.MinValue is passed as the timeout argument here and in the other tag-access
                // commands, instead of the extended value used for inventories.
                byte[] r = _commHandler.SendAndReceive(
                    cmdData,
                    false,
                    int.MinValue
                );

                if (r != null)
                {
                    //Command Successfully executed
                    if (Protocol_v4.GetResultByte(r) == ProtocolConstants.ExecutionResult.Successful)
                    {
                        return Protocol_v4.GetDataBytes(r);
                    }
                    //No Result
                    else if (Protocol_v4.GetResultByte(r) == ResultCodeList_v4.NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(r));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch { }

            throw new ReaderErrorCodeException(ResultCodeList_v4.COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT);
        }

        /// <summary>
        /// Writes one word, _wordToWrite[0] as the high byte and [1] as the low byte, at a word
        /// address in the given bank of the tag selected by _selectedEPC. Returns true on success
        /// and false when the reader reports no tag; other result codes, a null reply or a
        /// transport failure throw.
        /// </summary>
        public static bool WriteWord(ICommunicationHandler _commHandler, int _memBank, int _address, byte[] _wordToWrite, byte[] _selectedEPC)
        {
            byte[] cmdParams = new byte[7];

            // The first parameter byte is 0 here, where ReadWords sends 1.
            cmdParams[0] = 00;					                // Session 0
            cmdParams[1] = (byte)(_memBank & 0xFF);             // Memory Bank
            cmdParams[2] = (byte)((_address & 0xFF0000) >> 16);	// Starting Address
            cmdParams[3] = (byte)((_address & 0x00FF00) >> 8);	// Starting Address
            cmdParams[4] = (byte)((_address & 0x0000FF) >> 0);	// Starting Address
            // _wordToWrite needs at least two bytes; any further bytes are ignored.
            cmdParams[5] = _wordToWrite[0];						// Word High
            cmdParams[6] = _wordToWrite[1];						// Word Low

            byte[] cmdData = Protocol_v4.GetCommandToSend(
                    (byte)ProtocolConstants.Header_CMD.CMD_Direction_HOST_TO_READER,
                    CmdList_v4.UHF_WriteWord,
                    cmdParams,
                    _selectedEPC
                );

            try
            {
                byte[] r = _commHandler.SendAndReceive(
                    cmdData,
                    false,
                    int.MinValue
                );

                if (r != null)
                {
                    //Command Successfully executed
                    if (Protocol_v4.GetResultByte(r) == ProtocolConstants.ExecutionResult.Successful)
                    {
                        return true;
                    }
                    //No Result
                    else if (Protocol_v4.GetResultByte(r) == ResultCodeList_v4.NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK)
                    {
                        return false;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(r));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch { }

            throw new ReaderErrorCodeException(ResultCodeList_v4.COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT);
        }

        /// <summary>
        /// Sends a raw direct command of the given type with optional data and returns the reply
        /// data, or null for the no-tag result. The secure read and write methods, Lock and
        /// WriteEpc build their whole exchange from calls to this method and treat a null return as
        /// failure.
        /// </summary>
        public static byte[] ExecuteDirectCommand(ICommunicationHandler _commHandler, byte _type, byte[] _cmdData)
        {
            // Checked before any I/O, so an oversize payload sends nothing. The longest payload
            // built in this class is the ten-byte secure write.
            if (_cmdData != null && _cmdData.Length > 31)
            {
                throw new ArgumentException(
                        "CMD Data cannot be longer than 31 bytes"
                    );
            }

            // Parameters are a zero byte followed by the type; the payload goes in the data block.
            byte[] cmdParams = { 0, _type };
            byte[] cmdData = Protocol_v4.GetCommandToSend(
                    (byte)ProtocolConstants.Header_CMD.CMD_Direction_HOST_TO_READER,
                    CmdList_v4.UHF_ISO18000_6C_Direct,
                    cmdParams,
                    _cmdData
                );

            try
            {
                byte[] r = _commHandler.SendAndReceive(
                    cmdData,
                    false,
                    int.MinValue
                );

                if (r != null)
                {
                    //Command Successfully executed
                    if (Protocol_v4.GetResultByte(r) == ProtocolConstants.ExecutionResult.Successful)
                    {
                        return Protocol_v4.GetDataBytes(r);
                    }
                    //No Result
                    else if (Protocol_v4.GetResultByte(r) == ResultCodeList_v4.NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(r));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch { }

            throw new ReaderErrorCodeException(ResultCodeList_v4.COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT);
        }

        /// <summary>
        /// Types 1 to 4 send a single measurement request and wrap the reply data in a
        /// TELIDSensorResultInfo. Type 0 tries only the stored sensor type, and any other type
        /// returns null without contacting the reader.
        /// </summary>
        public static TELIDSensorResultInfo ReadTemperature(ICommunicationHandler _commHandler, byte _type, byte[] _selectedEPC)
        {
            byte[] cmdParams;

            TELIDSensorResultInfo temperatureValue = null;

            switch (_type)
            {
                // Automatic mode makes one attempt with the stored type. If that returns null or
                // throws, the stored type advances, wrapping past 4 to 1, and this call returns
                // null without rethrowing. Starting from 1, three failed calls move it to 4 and a
                // fourth wraps it back to 1; a success leaves it unchanged. The recursion ends
                // after one level because the stored type is never 0.
                case 0:
                    try
                    {
                        temperatureValue = ReadTemperature(_commHandler, m_savedTempSensorType, _selectedEPC);

                        if (temperatureValue == null)
                        {
                            m_savedTempSensorType++;
                            if (m_savedTempSensorType > 0x04)
                            {
                                m_savedTempSensorType = 0x01;
                            }
                        }
                    }
                    catch
                    {
                        m_savedTempSensorType++;
                        if (m_savedTempSensorType > 0x04)
                        {
                            m_savedTempSensorType = 0x01;
                        }
                    }
                    return temperatureValue;
                // Types 2 and 4 carry an extra trailing zero byte; types 1 and 3 send only the
                // lead byte and the type.
                case 1: cmdParams = new byte[2] { 0x01, _type }; break;
                case 2: cmdParams = new byte[3] { 0x01, _type, 0x00 }; break;
                case 3: cmdParams = new byte[2] { 0x01, _type }; break;
                case 4: cmdParams = new byte[3] { 0x01, _type, 0x00 }; break;
                default: return null;
            }


            byte[] cmdData = Protocol_v4.GetCommandToSend(
                    (byte)ProtocolConstants.Header_CMD.CMD_Direction_HOST_TO_READER,
                    CmdList_v4.UHF_ReadTemperature,
                    cmdParams,
                    _selectedEPC
                );

            try
            {
                // Same reply handling as the other tag-access commands, with int.MinValue as the
                // timeout argument.
                byte[] r = _commHandler.SendAndReceive(
                    cmdData,
                    false,
                    int.MinValue
                );

                if (r != null)
                {
                    //Command Successfully executed
                    if (Protocol_v4.GetResultByte(r) == ProtocolConstants.ExecutionResult.Successful)
                    {
                        // The result is labelled with the string Ascii6bitConverter makes from the
                        // selected EPC. The measurement kind passed on is int.MinValue plus the
                        // type, for example int.MinValue + 3 for type 3.
                        temperatureValue = new TELIDSensorResultInfo(Ascii6bitConverter.ToASCIIString(_selectedEPC));
                        temperatureValue.SetMeasurementBytes_UHF(int.MinValue + _type, Protocol_v4.GetDataBytes(r));

                        return temperatureValue;
                    }
                    //No Result
                    else if (Protocol_v4.GetResultByte(r) == ResultCodeList_v4.NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK)
                    {
                        // No tag answered: null, the same value the automatic mode reads as a
                        // failed attempt.
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(r));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch { }

            throw new ReaderErrorCodeException(ResultCodeList_v4.COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT);
        }








        /// <summary>
        /// This function returns a byte array containing the values from a selected tag.
        /// Please take note that PC bytes are of concern, a 0 offset will return only user memory bytes but not the PC bytes there. 
        /// If you need to read a complete word use 2 as _from and a size which is a multiple of 2 as _length.
        /// Most tags won't allow to read words at an odd position.
        /// </summary>
        /// <param name="_commHandler"></param>
        /// <param name="_EPC">EPC code where to read from.</param>
        /// <param name="_memBank">Memory Bank where to read from.</param>
        /// <param name="_from">Start with reading from byte [x].</param>
        /// <param name="_length">Read [x] bytes</param>
        /// <returns></returns>
        public static byte[] ReadBytes(ICommunicationHandler _commHandler, byte[] _EPC, int _memBank, int _from, int _length)
        {
            // Only negative values are rejected; a zero length still runs the tag check and one
            // ReadWords call.
            if (_from < 0 || _length < 0)
            {
                throw new ArgumentOutOfRangeException("From/Length out of range");
            }

            // Filled in place; bytes beyond _length in the replies are dropped by the
            // currentOffset checks below.
            byte[] returnValue = new byte[_length];

            #region (check device)

            // Presence check: a full unfiltered inventory must contain _EPC byte for byte, or at
            // least one tag when _EPC is null. Each ReadBytes call repeats this inventory,
            // including the calls WriteBytes makes to pad odd edges.
            List<byte[]> epcCodes = ReadEPCCodes(_commHandler);

            bool epcMatch = false;

            if (_EPC != null)
            {
                foreach (byte[] epcCode in epcCodes)
                {
                    // Arrays of different length never match; a same-length array matches only
                    // when every byte is equal.
                    if (epcCode.Length == _EPC.Length)
                    {
                        epcMatch = true;
                        for (int n = 0; n < epcCode.Length; n++)
                        {
                            if (epcCode[n] != _EPC[n])
                            {
                                epcMatch = false;
                                break;
                            }
                        }
                        if (epcMatch) { break; }
                    }
                }
            }
            else if (epcCodes.Count > 0)
            {
                epcMatch = true;
            }

            if (!epcMatch)
            {
                // Thrown when the tag is absent, including when no tag answered at all; reader
                // errors from the inventory surface earlier as ReaderErrorCodeException.
                throw new ArgumentException("Wrong EPC");
            }
            #endregion

            byte m_wordSize = 2;

            // Count of leading bytes to discard because reads start on a word boundary: 1 for an
            // odd _from, otherwise 0.
            int m_offsetCorrectionFactor = 0;

            if ((_from % m_wordSize) != 0)
            {
                m_offsetCorrectionFactor = _from % m_wordSize;
            }

            int currentOffset = 0;

            // Up to 64 bytes are read in one ReadWords call. Example: _from = 3, _length = 4 gives
            // correction 1, byteAmount 5 and three words from word address 1, covering bytes 2 to
            // 7. Byte 2 is skipped, bytes 3 to 6 are kept, and byte 7 falls past _length.
            if (_length <= 64)
            {
                int byteAmount = _length;
                if (m_offsetCorrectionFactor != 0) { byteAmount++; }
                int m_wordAmount = byteAmount / m_wordSize;
                if ((byteAmount % m_wordSize) != 0) { m_wordAmount++; }

                // The word address is _from / 2. A null reply, meaning no tag answered, makes the
                // whole method return null.
                byte[] m_tempReturn = ReadWords(_commHandler, _memBank, _from / m_wordSize, m_wordAmount, _EPC);

                if (m_tempReturn != null)
                {
                    foreach (byte o in m_tempReturn)
                    {
                        // The correction counter only counts down and is shared by all chunks, so
                        // only the very first reply byte can ever be skipped.
                        if (m_offsetCorrectionFactor > 0)
                        {
                            m_offsetCorrectionFactor--;
                        }
                        else
                        {
                            if (currentOffset < _length)
                            {
                                returnValue[currentOffset] = o;
                            }
                            currentOffset++;
                        }
                    }
                }
                else { return null; }
            }
            else
            {
                // Larger reads go in chunks of 32 words (64 bytes). Example: _from = 1, _length =
                // 150 gives byteAmount 151 and three chunks: two full reads covering bytes 0 to
                // 127, then 151 - 128 = 23 bytes rounded up to 12 words. Of the 152 bytes read,
                // the first is skipped and the next 150 kept.
                int byteAmount = _length;
                if (m_offsetCorrectionFactor != 0) { byteAmount++; }
                int m_wordAmount_Global = byteAmount / 64;
                if ((byteAmount % 64) != 0) { m_wordAmount_Global++; }

                int m_memoryOffsetForReading = _from / m_wordSize;

                // All chunks but the last read a fixed 32 words; the word address then moves on by
                // 32.
                for (int i = 0; i < (m_wordAmount_Global - 1); i++)
                {
                    byte[] m_tempReturn = ReadWords(_commHandler, _memBank, m_memoryOffsetForReading, 32, _EPC);
                    if (m_tempReturn != null)
                    {
                        foreach (byte o in m_tempReturn)
                        {
                            if (m_offsetCorrectionFactor > 0) { m_offsetCorrectionFactor--; } else
                            {
                                if (currentOffset < _length)
                                {
                                    returnValue[currentOffset] = o;
                                }
                                currentOffset++;
                            }
                        }

                        m_memoryOffsetForReading += 32;
                    }
                    else { return null; }
                }

                // What remains after the full chunks, always between 1 and 64 bytes, rounded up to
                // whole words.
                byteAmount -= (m_wordAmount_Global - 1) * 64;
                int m_wordAmount = byteAmount / m_wordSize;
                if ((byteAmount % m_wordSize) != 0) { m_wordAmount++; }

                byte[] m_tempReturn_v2 = ReadWords(_commHandler, _memBank, m_memoryOffsetForReading, m_wordAmount, _EPC);
                if (m_tempReturn_v2 != null)
                {
                    foreach (byte o in m_tempReturn_v2)
                    {
                        if (m_offsetCorrectionFactor > 0) { m_offsetCorrectionFactor--; } else
                        {
                            if (currentOffset < _length)
                            {
                                returnValue[currentOffset] = o;
                            }
                            currentOffset++;
                        }
                    }
                }
                else { return null; }
            }

            return returnValue;
        }

        /// <summary>
        /// Reads like ReadBytes but through direct commands, so an access password can be given.
        /// The tag is chosen with a type 0x00 call carrying _EPC instead of an inventory, the
        /// optional password goes out as type 0xA3, and each block is read with type 0xA1. Returns
        /// the bytes, or null if a block read gets no reply data.
        /// </summary>
        public static byte[] ReadBytes_secure(ICommunicationHandler _commHandler, byte[] _EPC, int _memBank, int _from, int _length, byte[] _password)
        {
            if (_from < 0 || _length < 0)
            {
                throw new ArgumentOutOfRangeException("From/Length out of range");
            }

            byte[] returnValue = new byte[_length];

            // A null reply means the tag was not found; otherwise the first two bytes of the reply
            // prefix each later command.
            byte[] m_secureCommands = ExecuteDirectCommand(_commHandler, 0x00, _EPC);

            if (m_secureCommands == null)
            {
                // Type 0x01 is still sent after a failed selection, before the EPC is reported as
                // wrong.
                ExecuteDirectCommand(_commHandler, 0x01, null);
                throw new ArgumentException(
                        "Wrong EPC"
                    );
            }

            // _password must hold at least four bytes. The 0xA3 reply replaces the previous one,
            // so its first two bytes become the prefix for the reads.
            if (_password != null)
            {
                byte[] m_tempPW = { m_secureCommands[0], m_secureCommands[1], _password[0], _password[1], _password[2], _password[3] };
                m_secureCommands = ExecuteDirectCommand(_commHandler, 0xA3, m_tempPW);
            }

            // A null 0xA3 reply lands in the else branch, which sends type 0x01 and throws the
            // command-flow error.
            if (m_secureCommands != null)
            {
                try
                {
                    byte m_wordSize = 2;
                    int m_offsetCorrectionFactor = 0;

                    if ((_from % m_wordSize) != 0)
                    {
                        m_offsetCorrectionFactor = _from % m_wordSize;
                    }

                    int currentOffset = 0;

                    // Read layout: two prefix bytes, bank, a four-byte word address and a two-byte
                    // word count, both most significant first.
                    byte[] m_secureReadBytes = { m_secureCommands[0], m_secureCommands[1], (byte)(_memBank & 0xFF), 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

                    // Example: _from = 5, _length = 3 gives correction 1, byteAmount 4 and two
                    // words from word address 2, so bytes 3 to 8 become 0, 0, 0, 2, 0, 2.
                    if (_length <= 64)
                    {
                        int byteAmount = _length;
                        if (m_offsetCorrectionFactor != 0) { byteAmount++; }
                        int m_wordAmount = byteAmount / m_wordSize;
                        if ((byteAmount % m_wordSize) != 0) { m_wordAmount++; }

                        m_secureReadBytes[3] = (byte)(((_from / m_wordSize) & 0xFF000000L) >> 24);
                        m_secureReadBytes[4] = (byte)(((_from / m_wordSize) & 0x00FF0000) >> 16);
                        m_secureReadBytes[5] = (byte)(((_from / m_wordSize) & 0x0000FF00) >> 8);
                        m_secureReadBytes[6] = (byte)((_from / m_wordSize) & 0x000000FF);
                        m_secureReadBytes[7] = (byte)((m_wordAmount & 0xFF00) >> 8);
                        m_secureReadBytes[8] = (byte)(m_wordAmount & 0x00FF);

                        byte[] m_tempReturn = ExecuteDirectCommand(_commHandler, 0xA1, m_secureReadBytes);

                        if (m_tempReturn != null)
                        {
                            // The first two reply bytes are skipped along with the correction
                            // byte, and exactly _length bytes are taken.
                            Array.Copy(m_tempReturn, m_offsetCorrectionFactor + 2, returnValue, 0, returnValue.Length);
                        }
                        else 
                        {
                            ExecuteDirectCommand(_commHandler, 0x01, null);
                            return null; 
                        }
                    }
                    else
                    {
                        // Same chunk arithmetic as ReadBytes; each full chunk asks for 0x0020
                        // words.
                        int byteAmount = _length;
                        if (m_offsetCorrectionFactor != 0) { byteAmount++; }
                        int m_wordAmount_Global = byteAmount / 64;
                        if ((byteAmount % 64) != 0) { m_wordAmount_Global++; }

                        int m_memoryOffsetForReading = _from / m_wordSize;

                        for (int i = 0; i < (m_wordAmount_Global - 1); i++)
                        {
                            m_secureReadBytes[3] = (byte)((m_memoryOffsetForReading & 0xFF000000L) >> 24);
                            m_secureReadBytes[4] = (byte)((m_memoryOffsetForReading & 0x00FF0000) >> 16);
                            m_secureReadBytes[5] = (byte)((m_memoryOffsetForReading & 0x0000FF00) >> 8);
                            m_secureReadBytes[6] = (byte)((m_memoryOffsetForReading & 0x000000FF));
                            m_secureReadBytes[7] = 0x00;
                            m_secureReadBytes[8] = 0x20;

                            byte[] m_tempReturn = ExecuteDirectCommand(_commHandler, 0xA1, m_secureReadBytes);
                            if (m_tempReturn != null)
                            {
                                // Each full chunk yields 64 bytes minus the correction, which
                                // applies to the first chunk only and is then cleared, so later
                                // copies start at reply index 2.
                                Array.Copy(m_tempReturn, m_offsetCorrectionFactor + 2, returnValue, currentOffset, 64 - m_offsetCorrectionFactor);
                                currentOffset += 64 - m_offsetCorrectionFactor;
                                if (m_offsetCorrectionFactor > 0) { m_offsetCorrectionFactor = 0; }

                                m_memoryOffsetForReading += 32;
                            }
                            else 
                            {
                                ExecuteDirectCommand(_commHandler, 0x01, null);
                                return null; 
                            }
                        }

                        // What remains after the full chunks, between 1 and 64 bytes, rounded up
                        // to whole words.
                        byteAmount -= (m_wordAmount_Global - 1) * 64;
                        int m_wordAmount = byteAmount / m_wordSize;
                        if ((byteAmount % m_wordSize) != 0) { m_wordAmount++; }


                        m_secureReadBytes[3] = (byte)((m_memoryOffsetForReading & 0xFF000000L) >> 24);
                        m_secureReadBytes[4] = (byte)((m_memoryOffsetForReading & 0x00FF0000) >> 16);
                        m_secureReadBytes[5] = (byte)((m_memoryOffsetForReading & 0x0000FF00) >> 8);
                        m_secureReadBytes[6] = (byte)((m_memoryOffsetForReading & 0x000000FF));
                        m_secureReadBytes[7] = (byte)((m_wordAmount & 0xFF00) >> 8);
                        m_secureReadBytes[8] = (byte)(m_wordAmount & 0x00FF);

                        byte[] m_tempReturn_v2 = ExecuteDirectCommand(_commHandler, 0xA1, m_secureReadBytes);
                        if (m_tempReturn_v2 != null)
                        {
                            // The final copy takes whatever is still missing, _length -
                            // currentOffset bytes, from the last reply.
                            Array.Copy(m_tempReturn_v2, m_offsetCorrectionFactor + 2, returnValue, currentOffset, _length - currentOffset);
                        }
                        else 
                        {
                            ExecuteDirectCommand(_commHandler, 0x01, null);
                            return null; 
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExecuteDirectCommand(_commHandler, 0x01, null);
                    throw ex;
                }
            }
            else
            {
                ExecuteDirectCommand(_commHandler, 0x01, null);
                throw new ReaderErrorCodeException(ResultCodeList_v4.COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT);
            }

            // The success path also ends with type 0x01.
            ExecuteDirectCommand(_commHandler, 0x01, null);
            return returnValue;
        }



        /// <summary>
        /// This function will write the payload to the selected tag.
        /// Please take note that word (2 bytes) are the min. amount to write to a memory location.
        /// Address (_from) will be divided by 2 internally as the function will address words. This means _from = 2 will address the 
        /// second word in memory on the tag.
        /// 
        /// Available memory banks on most tags:
        /// 0 = Reserved Memory
        /// 1 = EPC
        /// 2 = TID
        /// 3 = User memory
        /// </summary>
        /// <param name="_commHandler"></param>
        /// <param name="_EPC">EPC code to write to</param>
        /// <param name="_memBank">Memory Bank to write to</param>
        /// <param name="_from">Word Start address</param>
        /// <param name="_data">Bytes to write</param>
        /// <param name="_lock">Lock not supported by design</param>
        /// <returns></returns>
        public static bool WriteBytes(ICommunicationHandler _commHandler, byte[] _EPC, int _memBank, int _from, byte[] _data, bool _lock)
        {
            if (_from < 0)
            {
                throw new ArgumentOutOfRangeException("From out of range");
            }

            if (_data == null)
            { 
                throw new ArgumentNullException("_data"); 
            }

            // Any true _lock is rejected before the reader is contacted.
            if (_lock)
            {
                throw new ArgumentException("Lock not supported.");
            }

            int m_realAmount = _data.Length;
            byte[] m_data = _data;

            #region (check device)

            // Same presence check as ReadBytes: exact match in a fresh inventory, or any tag when
            // _EPC is null.
            List<byte[]> epcCodes = ReadEPCCodes(_commHandler);

            bool epcMatch = false;

            if (_EPC != null)
            {
                foreach (byte[] epcCode in epcCodes)
                {
                    if (epcCode.Length == _EPC.Length)
                    {
                        epcMatch = true;
                        for (int n = 0; n < epcCode.Length; n++)
                        {
                            if (epcCode[n] != _EPC[n])
                            {
                                epcMatch = false;
                                break;
                            }
                        }
                        if (epcMatch) { break; }
                    }
                }
            }
            else if (epcCodes.Count > 0)
            {
                epcMatch = true;
            }

            if (!epcMatch)
            {
                throw new ArgumentException("Wrong EPC");
            }
            #endregion

            byte m_wordSize = 2;
            // Odd start: the single byte before _from, at the even offset below it, is read and
            // prepended, and writing then starts at that even offset.
            if ((_from % m_wordSize) != 0)
            {
                //Before we can write to memory we will need to know the known memory anyway.. so let us read it :)
                int offsetCorrected = (_from / m_wordSize) * m_wordSize;

                // The length _from - offsetCorrected is always 1 here.
                byte[] m_tempAcquiredBytes = ReadBytes(_commHandler, _EPC, _memBank, offsetCorrected, (_from - offsetCorrected));

                if (m_tempAcquiredBytes != null)
                {
                    m_data = new byte[m_tempAcquiredBytes.Length + _data.Length];

                    Array.Copy(m_tempAcquiredBytes, 0, m_data, 0, m_tempAcquiredBytes.Length);
                    Array.Copy(_data, 0, m_data, m_tempAcquiredBytes.Length, _data.Length);

                    m_realAmount = m_data.Length;
                    _from = offsetCorrected;
                }
                else
                {
                    return false;
                }
            }

            // Odd total: the byte just after the data is read and appended. Example: _from = 3,
            // _data = {A, B}: the first step reads byte 2 (X), giving {X, A, B} from offset 2;
            // this step reads byte 5 (Y), giving {X, A, B, Y}, which is written as words 1 and 2.
            if ((m_realAmount % m_wordSize) != 0)
            {
                int m_realAmount_new = ((m_realAmount / m_wordSize) + 1) * m_wordSize;
                int m_diff = m_realAmount_new - m_realAmount;

                byte[] m_tempAcquiredBytes = ReadBytes(_commHandler, _EPC, _memBank, _from + m_realAmount, m_diff);

                if (m_tempAcquiredBytes != null)
                {
                    byte[] myNewData = new byte[m_realAmount_new];
                    Array.Copy(m_data, 0, myNewData, 0, m_data.Length);
                    Array.Copy(m_tempAcquiredBytes, 0, myNewData, m_data.Length, m_tempAcquiredBytes.Length);

                    m_data = myNewData;
                    m_realAmount = m_realAmount_new;
                }
                else
                {
                    return false;
                }
            }

            // From here on _from is a word address.
            _from = _from / m_wordSize;

            int m_currentAddr = _from;
            int m_currentOffset = 0;

            byte[] m_myBuffer = new byte[m_wordSize];

            // Each pass takes two bytes and writes them at the next word address. By now m_data
            // has an even length, so for non-empty data each pass takes two real bytes.
            do
            {
                for (int i = 0; i < m_myBuffer.Length; i++)
                {
                    if (m_currentOffset < m_data.Length)
                    {
                        m_myBuffer[i] = m_data[m_currentOffset];
                    }
                    else
                    {
                        m_myBuffer[i] = 0x00;
                    }
                    m_currentOffset++;
                }


                // Stops at the first word that fails; words written before it remain on the tag.
                if (!WriteWord(_commHandler, _memBank, m_currentAddr, m_myBuffer, _EPC))
                    { return false; }

                m_currentAddr++;
            }
            while (m_currentOffset < m_realAmount);

            return true;
        }

        /// <summary>
        /// Secure counterpart of WriteBytes: after the tag selection and optional password, odd
        /// edges are padded with single-word 0xA1 reads, and the data is written one word per type
        /// 0xA2 command. Returns false if a padding read or a write gets no reply data, and true
        /// once all words are written.
        /// </summary>
        public static bool WriteBytes_secure(ICommunicationHandler _commHandler, byte[] _EPC, int _memBank, int _from, byte[] _data, byte[] _password)
        {
            if (_from < 0)
            {
                throw new ArgumentOutOfRangeException("From out of range");
            }

            if (_data == null)
            {
                throw new ArgumentNullException("_data");
            }

            int m_realAmount = _data.Length;
            byte[] m_data = _data;

            // No inventory here; a null reply to the type 0x00 selection is the only tag check,
            // and it ends in "Wrong EPC" after type 0x01.
            byte[] m_secureCommands = ExecuteDirectCommand(_commHandler, 0x00, _EPC);

            if (m_secureCommands == null)
            {
                ExecuteDirectCommand(_commHandler, 0x01, null);
                throw new ArgumentException("Wrong EPC");
            }

            // As in ReadBytes_secure, the four password bytes follow the two prefix bytes, and the
            // 0xA3 reply supplies the prefix from here on.
            if (_password != null)
            {
                byte[] m_tempPW = { m_secureCommands[0], m_secureCommands[1], _password[0], _password[1], _password[2], _password[3] };
                m_secureCommands = ExecuteDirectCommand(_commHandler, 0xA3, m_tempPW);
            }

            if (m_secureCommands != null)
            {
                try
                {
                    #region "member function start"
                    byte m_wordSize = 2;

                    // Starts as a one-word read request: prefix, bank, four address bytes, then a
                    // word count of 0x0001.
                    byte[] m_secureWriteBytes = 
                    { 
                        m_secureCommands[0], 
                        m_secureCommands[1], 
                        (byte)(_memBank & 0xFF), 
                        0x00, 0x00, 0x00, 0x00, 
                        0x00, 
                        0x01 
                    };

                    
                    // Odd start: the word containing _from is read, and its first data byte, reply
                    // index 2, which is the byte before _from, is prepended.
                    if ((_from % m_wordSize) != 0)
                    {
                        //Before we can write to memory we will need to know the known memory anyway.. so let us read it :)
                        int offsetCorrected = (_from / m_wordSize) * m_wordSize;

                        m_secureWriteBytes[3] = (byte)(((_from / m_wordSize) & 0xFF000000L) >> 24);
                        m_secureWriteBytes[4] = (byte)(((_from / m_wordSize) & 0x00FF0000) >> 16);
                        m_secureWriteBytes[5] = (byte)(((_from / m_wordSize) & 0x0000FF00) >> 8);
                        m_secureWriteBytes[6] = (byte)((_from / m_wordSize) & 0x000000FF);

                        // This reply replaces m_secureCommands, so its first two bytes become the
                        // prefix for the writes.
                        m_secureCommands = ExecuteDirectCommand(_commHandler, 0xA1, m_secureWriteBytes);

                        if (m_secureCommands != null)
                        {
                            m_data = new byte[1 + _data.Length];
                            Array.Copy(m_secureCommands, 2, m_data, 0, 1);
                            Array.Copy(_data, 0, m_data, 1, _data.Length);

                            m_realAmount = m_data.Length;
                            _from = offsetCorrected;
                        }
                        else
                        {
                            ExecuteDirectCommand(_commHandler, 0x01, null);
                            return false;
                        }
                    }

                    // Odd total: the word holding byte _from + m_realAmount is read and its second
                    // data byte, reply index 3, appended. Example: _from = 3, _data = {A, B}: word
                    // 1 supplies byte 2, giving three bytes from offset 2; then word (2 + 3) / 2 =
                    // 2 supplies byte 5, for four bytes written as words 1 and 2.
                    if ((m_realAmount % m_wordSize) != 0)
                    {
                        int m_realAmount_new = ((m_realAmount / m_wordSize) + 1) * m_wordSize;

                        m_secureWriteBytes[3] = (byte)((((_from + m_realAmount) / m_wordSize) & 0xFF000000L) >> 24);
                        m_secureWriteBytes[4] = (byte)((((_from + m_realAmount) / m_wordSize) & 0x00FF0000) >> 16);
                        m_secureWriteBytes[5] = (byte)((((_from + m_realAmount) / m_wordSize) & 0x0000FF00) >> 8);
                        m_secureWriteBytes[6] = (byte)(((_from + m_realAmount) / m_wordSize) & 0x000000FF);

                        m_secureCommands = ExecuteDirectCommand(_commHandler, 0xA1, m_secureWriteBytes);

                        if (m_secureCommands != null)
                        {
                            // Grown to the even length before the padding byte goes in at index
                            // m_realAmount.
                            m_data = ArrayFunctions.GetCopyWithNewLength(m_data, m_realAmount_new);
                            Array.Copy(m_secureCommands, 3, m_data, m_realAmount, 1);
                            m_realAmount = m_realAmount_new;
                        }
                        else
                        {
                            ExecuteDirectCommand(_commHandler, 0x01, null);
                            return false;
                        }
                    }
                    #endregion

                    _from = _from / m_wordSize;

                    int m_currentAddr = _from;
                    int m_currentOffset = 0;

                    // Write layout: prefix, bank, four-byte word address, high and low data bytes,
                    // and a trailing 0x01. The prefix comes from the latest reply before this
                    // point and is not refreshed by the write replies.
                    m_secureWriteBytes = 
                    new byte[] { 
                        m_secureCommands[0], 
                        m_secureCommands[1],
                        (byte)_memBank,
                        0x00, 0x00, 0x00, 0x00,
                        0x00, 0x00,
                        0x01
                    };

                    do
                    {
                        m_secureWriteBytes[3] = (byte)((m_currentAddr & 0xFF000000L) >> 24);
                        m_secureWriteBytes[4] = (byte)((m_currentAddr & 0x00FF0000) >> 16);
                        m_secureWriteBytes[5] = (byte)((m_currentAddr & 0x0000FF00) >> 8);
                        m_secureWriteBytes[6] = (byte)(m_currentAddr & 0x000000FF);

                        // Bytes past the end of m_data are sent as zero; after the padding above
                        // this only happens for empty data.
                        if (m_currentOffset < m_data.Length)
                        {
                            m_secureWriteBytes[7] = m_data[m_currentOffset];
                        }
                        else
                        {
                            m_secureWriteBytes[7] = 0x00;
                        }

                        m_currentOffset++;

                        if (m_currentOffset < m_data.Length)
                        {
                            m_secureWriteBytes[8] = m_data[m_currentOffset];
                        }
                        else
                        {
                            m_secureWriteBytes[8] = 0x00;
                        }

                        m_currentOffset++;

                        // Replies to the writes overwrite m_secureCommands but are only checked
                        // for null; a null ends the loop with type 0x01 and false.
                        m_secureCommands = ExecuteDirectCommand(_commHandler, 0xA2, m_secureWriteBytes);
                        if (m_secureCommands == null)
                        {
                            ExecuteDirectCommand(_commHandler, 0x01, null);
                            return false;
                        }
                        else 
                        {
                            m_currentAddr++;
                        }
                    }
                    while (m_currentOffset < m_realAmount);

                    ExecuteDirectCommand(_commHandler, 0x01, null);
                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception after the selection steps still sends type 0x01 before it is
                    // rethrown.
                    ExecuteDirectCommand(_commHandler, 0x01, null);
                    throw ex;
                }
            }
            else
            {
                ExecuteDirectCommand(_commHandler, 0x01, null);
                throw new ReaderErrorCodeException(ResultCodeList_v4.COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT);
            }
        }

        /// <summary>
        /// Applies a lock to the tag selected by _selectEpc with the first three bytes of
        /// _lockPayload, sent after the two prefix bytes as a type 0xA4 direct command. Returns
        /// true on success and never false: a missing reply after the selection ends in a
        /// ReaderErrorCodeException with the no-tag code.
        /// </summary>
        public static bool Lock(ICommunicationHandler _commHandler, byte[] _selectEpc, byte[] _lockPayload, byte[] _password)
        {      
            if (_selectEpc == null)
            {
                throw new ArgumentNullException("_selectEpc");
            }
            if (_lockPayload == null)
            {
                throw new ArgumentNullException("_lockPayload");
            }
            if (_lockPayload.Length < 3)
            {
                throw new ArgumentException("_lockPayload -> not enough bytes");
            }

            byte[] m_secureCommands = ExecuteDirectCommand(_commHandler, 0x00, _selectEpc);
            if (m_secureCommands == null)
            {
                // Cleanup calls in Lock and WriteEpc are wrapped so that their own failure cannot
                // replace the exception or result that follows.
                try { ExecuteDirectCommand(_commHandler, 0x01, null); }
                catch { }

                throw new ArgumentException(
                                "Wrong EPC"
                            );
            }

            if (_password != null)
            {
                byte[] m_tempPW = { m_secureCommands[0], m_secureCommands[1], _password[0], _password[1], _password[2], _password[3] };
                m_secureCommands = ExecuteDirectCommand(_commHandler, 0xA3, m_tempPW);
            }

            if (m_secureCommands != null)
            {
                // Only three payload bytes are used; any more are ignored.
                byte[] m_secureLockBytes = { m_secureCommands[0], m_secureCommands[1], _lockPayload[0], _lockPayload[1], _lockPayload[2] };

                m_secureCommands = ExecuteDirectCommand(_commHandler, 0xA4, m_secureLockBytes);
                if (m_secureCommands != null)
                {
                    try { ExecuteDirectCommand(_commHandler, 0x01, null); }
                    catch { }

                    return true;
                }
            }

            try { ExecuteDirectCommand(_commHandler, 0x01, null); }
            catch { }

            // Reached when the password or lock step got no reply data.
            throw new ReaderErrorCodeException(ResultCodeList_v4.NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK);
        }


        /// <summary>
        /// Rewrites the PC word and EPC of the tag answering to _currentEpc: bank 1 word 1 for the
        /// PC and words 2 upward for the EPC, each as a type 0xA2 direct write. Returns true when
        /// every write gets reply data; otherwise it throws the no-tag reader error, so false is
        /// never returned.
        /// </summary>
        public static bool WriteEpc(ICommunicationHandler _commHandler, byte[] _currentEpc, byte[] _newPc, byte[] _newEpc, byte[] _password)
        {
            if (_currentEpc == null)
            {
                throw new ArgumentNullException("_currentEpc");
            }
            if (_newPc == null)
            {
                throw new ArgumentNullException("_newPc");
            }
            if (_newEpc == null)
            {
                throw new ArgumentNullException("_newEpc");
            }

            byte[] m_secureCommands = ExecuteDirectCommand(_commHandler, 0x00, _currentEpc);
            if (m_secureCommands == null)
            {
                try { ExecuteDirectCommand(_commHandler, 0x01, null); }
                catch { }

                throw new ArgumentException(
                                "Wrong EPC"
                            );
            }

            // _password needs at least four bytes; the 0xA3 reply supplies the prefix for the
            // writes that follow.
            if (_password != null)
            {
                byte[] m_tempPW = { m_secureCommands[0], m_secureCommands[1], _password[0], _password[1], _password[2], _password[3] };
                m_secureCommands = ExecuteDirectCommand(_commHandler, 0xA3, m_tempPW);
            }

            if (m_secureCommands != null)
            {
                // Same layout as the secure write in WriteBytes_secure without its trailing byte:
                // prefix, bank 0x01, word address 0x00000001, then the two PC bytes, so _newPc
                // needs at least two.
                byte[] m_secureWriteBytes = { m_secureCommands[0], m_secureCommands[1], 0x01, 0x00, 0x00, 0x00, 0x01, _newPc[0], _newPc[1] };
                m_secureCommands = ExecuteDirectCommand(_commHandler, 0xA2, m_secureWriteBytes);

                if (m_secureCommands != null)
                {
                    // EPC words follow the PC word; a 12-byte EPC is written as six words at
                    // addresses 2 to 7. _newEpc needs an even length, since each pass takes two
                    // bytes.
                    long m_currentAddr = 2;

                    for (int i = 0; i < _newEpc.Length; i += 2)
                    {
                        m_secureWriteBytes[3] = (byte)((m_currentAddr & 0xFF000000L) >> 24);
                        m_secureWriteBytes[4] = (byte)((m_currentAddr & 0x00FF0000L) >> 16);
                        m_secureWriteBytes[5] = (byte)((m_currentAddr & 0x0000FF00L) >> 8);
                        m_secureWriteBytes[6] = (byte)(m_currentAddr & 0x000000FFL);
                        m_secureWriteBytes[7] = _newEpc[i];
                        m_secureWriteBytes[8] = _newEpc[i + 1];

                        m_secureCommands = ExecuteDirectCommand(_commHandler, 0xA2, m_secureWriteBytes);
                        if (m_secureCommands == null)
                        {
                            // A failed word stops the loop; words already written stay, and the
                            // null reply leads to the exception below.
                            break;
                        }
                        else
                        {
                            m_currentAddr++;
                        }
                    }

                    if (m_secureCommands != null)
                    {
                        try { ExecuteDirectCommand(_commHandler, 0x01, null); }
                        catch { }

                        return true;
                    }
                }
            }

            try { ExecuteDirectCommand(_commHandler, 0x01, null); }
            catch { }

            // Reached when the password step, the PC write or an EPC word write got no reply data.
            throw new ReaderErrorCodeException(ResultCodeList_v4.NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK);
        }
    }
}
