/*
 * Builds and sends one reader command per method over the ZENDENIX protocol and returns the raw
 * reply. Each method packs any arguments into a parameter byte array, with multi-byte numbers
 * written high byte first. It passes the command group, a null second argument, that array and an
 * optional data payload to Protocol_ZENDENIX.GetCommandToSend, then sends the frame with
 * SendAndReceive and returns the bytes that come back without parsing them. A null reply and any
 * exception thrown during the exchange both end in a ReaderErrorCodeException with
 * FuncterrNoDataReceived. The class keeps no state, and calls share only the handler passed in, so
 * any required order of commands rests with the caller.
 */
using System;

using quaviVan.Exceptions;
using quaviVan.Functions.Command_Parts;
using quaviVan.ProtocolDefinitions;
using quaviVan.Utils;
using quaviVan.Interfaces;

namespace quaviVan.Functions.SubFunctions
{
    /// <summary>
    /// Static wrappers with no fields; being internal, the class can only be called from within its
    /// own assembly.
    /// </summary>
    internal class ZENDENIX_DIRECT
    {
        #region ApplState
        /// <summary>
        /// Sends the sub-command as a one-byte parameter block with no payload. The reply is handed
        /// back exactly as received, so the caller interprets it.
        /// </summary>
        public static byte[] ApplState(ICommunicationHandler _commHandler,  byte _subCmd)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.APPL_STATE,
                null,
                new byte[] { 
                    _subCmd
                },
                null);

            // Send Command
            try
            {
                // The true argument is passed on every send in this class. Only this exchange is
                // inside the try, so a transport exception turns into the same
                // FuncterrNoDataReceived error as a null reply, while errors from building the
                // command above are not caught.
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            // Reached when the handler returned null or threw. The caught exception is discarded,
            // so a caller cannot tell which of the two happened or what was thrown.
            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion ApplState

        #region SearchTxp
        /// <summary>
        /// Sends the RF standard selector as the only parameter byte, with no payload. SearchTxp2
        /// builds the same frame and differs only in its command group.
        /// </summary>
        public static byte[] SearchTxp(ICommunicationHandler _commHandler,  byte _rfStd)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.SEARCH_TXP,
                null,
                new byte[] { 
                    _rfStd
                },
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion SearchTxp

        #region SearchTxp2
        /// <summary>
        /// Same one-byte layout as SearchTxp, sent under SEARCH_TXP_2. The reply is not parsed
        /// here, so any difference in its content must be handled by the caller.
        /// </summary>
        public static byte[] SearchTxp2(ICommunicationHandler _commHandler,  byte _rfStd)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.SEARCH_TXP_2,
                null,
                new byte[] { 
                    _rfStd
                },
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion SearchTxp2

        #region SelectTxp
        /// <summary>
        /// Packs four caller bytes in a fixed order: RF standard, index, mode, speed. Swapped
        /// arguments still produce a well-formed frame, so the order has to be kept at the call
        /// site, and none of the values is range-checked.
        /// </summary>
        public static byte[] SelectTxp(ICommunicationHandler _commHandler,  byte _rfStd, byte _index, byte _mode, byte _speed)
        {
            // Convert Input
            byte[] byt_select_txp =  new byte[] { 
                _rfStd, 
                _index, 
                _mode, 
                _speed
            };
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.SELECT_TXP,
                null,
                byt_select_txp,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion SelectTxp

        #region SelectTxp2
        /// <summary>
        /// Identical four-byte layout to SelectTxp, sent with the SELECT_TXP_2 group, so a change
        /// to one layout should be mirrored in the other.
        /// </summary>
        public static byte[] SelectTxp2(ICommunicationHandler _commHandler,  byte _rfStd, byte _index, byte _mode, byte _speed)
        {
            // Convert Input
            byte[] byt_select_txp =  new byte[] { 
                _rfStd, 
                _index, 
                _mode, 
                _speed
            };
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.SELECT_TXP_2,
                null,
                byt_select_txp,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion SelectTxp2

        #region SearchSegment
        /// <summary>
        /// The parameter block is segment number, type and a count of stamp bytes, and the stamps
        /// themselves follow as the data payload.
        /// </summary>
        public static byte[] SearchSegment(ICommunicationHandler _commHandler,  byte _num, byte _type, byte[] _stamps)
        {
            // Convert Input
            byte[] byt_segmentinfo =  new byte[] { 
                _num, 
                _type, 
                0
            };
            // With a null stamp array the count stays 0 and null is passed on as the payload, so a
            // search without stamps is allowed.
            if (_stamps != null)
            {
                // The count is a single byte, so it equals the payload length only for arrays of
                // up to 255 bytes; for example, 10 stamp bytes give 0x0A.
                byt_segmentinfo[2] = (byte)_stamps.Length;
            }
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.SEARCH_SEGMENT,
                null,
                byt_segmentinfo,
                _stamps);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion SearchSegment

        #region SearchSegment2
        /// <summary>
        /// Same segment-info layout and null handling as SearchSegment, sent under
        /// SEARCH_SEGMENT_2.
        /// </summary>
        public static byte[] SearchSegment2(ICommunicationHandler _commHandler,  byte _num, byte _type, byte[] _stamps)
        {
            // Convert Input
            byte[] byt_segmentinfo =  new byte[] { 
                _num, 
                _type, 
                0
            };
            if (_stamps != null)
            {
                byt_segmentinfo[2] = (byte)_stamps.Length;
            }
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.SEARCH_SEGMENT_2,
                null,
                byt_segmentinfo,
                _stamps);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion SearchSegment2

        #region SelectUserKey
        /// <summary>
        /// Sends only the key index as one parameter byte; no key material is part of this command.
        /// </summary>
        public static byte[] SelectUserKey(ICommunicationHandler _commHandler,  byte _index)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.SELECT_USER_KEY,
                null,
                new byte[] { 
                    _index
                },
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion SelectUserKey

        #region SwitchFs
        /// <summary>
        /// Sends the file-system selector as the only parameter byte, with no payload.
        /// </summary>
        public static byte[] SwitchFs(ICommunicationHandler _commHandler,  byte _fileSystem)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.SWITCH_FS,
                null,
                new byte[] { 
                    _fileSystem
                },
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion SwitchFs

        #region Read
        /// <summary>
        /// The parameter block is a 16-bit address, high byte first, followed by the number of
        /// bytes to read; nothing is sent as payload.
        /// </summary>
        public static byte[] Read(ICommunicationHandler _commHandler,  int _address, byte _length)
        {
            // Convert Input
            byte[] byt_read_block =  new byte[3];
            // Masking with 0xFF00 and shifting by eight keeps bits 8 to 15, so address 0x0123
            // gives 0x01 here and 0x23 in the next byte. Bits above 15 are dropped, so only
            // addresses 0 to 65535 reach the reader unchanged.
            byt_read_block[0] = (byte)((_address & 0xFF00) >> 0x08);
            byt_read_block[1] = (byte)(_address & 0x00FF);
            byt_read_block[2] = _length;
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.READ,
                null,
                byt_read_block,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion Read

        #region Write
        /// <summary>
        /// Uses the same address layout as Read, but the third byte is the length of _data, and
        /// _data itself goes out as the payload.
        /// </summary>
        public static byte[] Write(ICommunicationHandler _commHandler,  int _address, byte[] _data)
        {
            // Convert Input
            byte[] byt_write_block =  new byte[3];
            byt_write_block[0] = (byte)((_address & 0xFF00) >> 0x08);
            byt_write_block[1] = (byte)(_address & 0x00FF);
            // _data is read here, before the try block, so a null array raises
            // NullReferenceException to the caller instead of FuncterrNoDataReceived. The length
            // byte matches the array only up to 255 bytes.
            byt_write_block[2] = (byte)_data.Length;
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.WRITE,
                null,
                byt_write_block,
                _data);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion Write

        #region MakeCrc
        /// <summary>
        /// Six-byte parameter block: CRC type, CRC address high and low, data address high and low,
        /// then data length. For example, type 1, CRC at 0x0010 and 16 bytes of data at 0x0020 give
        /// 01 00 10 00 20 10.
        /// </summary>
        public static byte[] MakeCrc(ICommunicationHandler _commHandler,  byte _crcType, int _crcAddress, int _dataAddress, byte _dataLength)
        {
            // Convert Input
            byte[] byt_make_crc =  new byte[6];
            byt_make_crc[0] = _crcType;
            // Both addresses keep only their low 16 bits, split high byte first as in Read.
            byt_make_crc[1] = (byte)((_crcAddress & 0xFF00) >> 0x08);
            byt_make_crc[2] = (byte)(_crcAddress & 0x00FF);
            byt_make_crc[3] = (byte)((_dataAddress & 0xFF00) >> 0x08);
            byt_make_crc[4] = (byte)(_dataAddress & 0x00FF);
            byt_make_crc[5] = _dataLength;
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.MAKE_CRC,
                null,
                byt_make_crc,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion MakeCrc

        #region CheckCrc
        /// <summary>
        /// Uses exactly the MakeCrc parameter layout and differs only in the CHECK_CRC group, so a
        /// layout change must be made in both methods.
        /// </summary>
        public static byte[] CheckCrc(ICommunicationHandler _commHandler,  byte _crcType, int _crcAddress, int _dataAddress, byte _dataLength)
        {
            // Convert Input
            byte[] byt_check_crc =  new byte[6];
            byt_check_crc[0] = _crcType;
            byt_check_crc[1] = (byte)((_crcAddress & 0xFF00) >> 0x08);
            byt_check_crc[2] = (byte)(_crcAddress & 0x00FF);
            byt_check_crc[3] = (byte)((_dataAddress & 0xFF00) >> 0x08);
            byt_check_crc[4] = (byte)(_dataAddress & 0x00FF);
            byt_check_crc[5] = _dataLength;
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.CHECK_CRC,
                null,
                byt_check_crc,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion CheckCrc

        #region ReadDcf
        /// <summary>
        /// Sends the command group with neither a parameter block nor a payload.
        /// </summary>
        public static byte[] ReadDcf(ICommunicationHandler _commHandler)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.READ_DCF,
                null,
                null,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion ReadDcf

        #region WriteDcf
        /// <summary>
        /// Sends the value as two bytes, high first: 1000 becomes 0x03 0xE8. Anything above 0xFFFF
        /// loses its upper bits.
        /// </summary>
        public static byte[] WriteDcf(ICommunicationHandler _commHandler,  int _dcfValue)
        {
            // Convert Input
            byte[] byt_write_dcf =  new byte[2];
            byt_write_dcf[0] = (byte)((_dcfValue & 0xFF00) >> 0x08);
            byt_write_dcf[1] = (byte)(_dcfValue & 0x00FF);
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.WRITE_DCF,
                null,
                byt_write_dcf,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion WriteDcf

        #region SetIDB
        /// <summary>
        /// The parameter block is the tag number and the length of the bytes to write, and those
        /// bytes follow as the payload. A null _toWrite throws before anything is sent, and the
        /// length byte matches only arrays of up to 255 bytes.
        /// </summary>
        public static byte[] SetIDB(ICommunicationHandler _commHandler,  byte _tagNum, byte[] _toWrite)
        {
            // Convert Input
            byte[] byt_set_id =  new byte[2];
            byt_set_id[0] = _tagNum;
            byt_set_id[1] = (byte)_toWrite.Length;
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.SET_IDB,
                null,
                byt_set_id,
                _toWrite);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion SetIDB

        #region GetIDB
        /// <summary>
        /// Counterpart of SetIDB that sends only the tag number. The stored bytes come back inside
        /// the unparsed reply.
        /// </summary>
        public static byte[] GetIDB(ICommunicationHandler _commHandler,  byte _tagNum)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.GET_IDB,
                null,
                new byte[] { 
                    _tagNum
                },
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion GetIDB

        #region SetPort
        /// <summary>
        /// Sends direction, then output level, as two parameter bytes in that order, with no
        /// payload.
        /// </summary>
        public static byte[] SetPort(ICommunicationHandler _commHandler,  byte _direction, byte _outLevel)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.SET_PORT,
                null,
                new byte[] { 
                    _direction, 
                    _outLevel
                },
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion SetPort

        #region GetPort
        /// <summary>
        /// Sends the group with no parameters or payload and returns the reply as received.
        /// </summary>
        public static byte[] GetPort(ICommunicationHandler _commHandler)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.GET_PORT,
                null,
                null,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion GetPort

        #region SetBuzzer
        /// <summary>
        /// Packs frequency and time as two 16-bit big-endian values, so freq 2000 and time 500 give
        /// 07 D0 01 F4. Each value keeps only its low 16 bits.
        /// </summary>
        public static byte[] SetBuzzer(ICommunicationHandler _commHandler,  int _freq, int _time)
        {
            // Convert Input
            byte[] byt_buzzer =  new byte[4];
            byt_buzzer[0] = (byte)((_freq & 0xFF00) >> 0x08);
            byt_buzzer[1] = (byte)(_freq & 0x00FF);
            byt_buzzer[2] = (byte)((_time & 0xFF00) >> 0x08);
            byt_buzzer[3] = (byte)(_time & 0x00FF);
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.SET_BUZZER,
                null,
                byt_buzzer,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion SetBuzzer

        #region SetUserKey
        /// <summary>
        /// The parameter block is index, type and derivation. The key bytes go as the payload with
        /// no length byte of their own, unlike SetIDB, and the key array is passed on without being
        /// read here.
        /// </summary>
        public static byte[] SetUserKey(ICommunicationHandler _commHandler,  byte _index, byte _type, byte _derivation, byte[] _key)
        {
            // Convert Input
            byte[] byt_user_key =  new byte[] { 
                _index, 
                _type, 
                _derivation
            };
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.SET_USER_KEY,
                null,
                byt_user_key,
                _key);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion SetUserKey

        #region GetUserKey
        /// <summary>
        /// Sends only the key index; the key data, if any, is in the unparsed reply.
        /// </summary>
        public static byte[] GetUserKey(ICommunicationHandler _commHandler,  byte _index)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.GET_USER_KEY,
                null,
                new byte[] { 
                    _index
                },
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion GetUserKey

        #region SendNdefMessage
        /// <summary>
        /// The NDEF length is sent as four bytes, high first, and is independent of _data.Length,
        /// so 1000 gives 00 00 03 E8. Bits above 31 are dropped by the masks. _data is not read
        /// here, so a null payload is passed on to GetCommandToSend.
        /// </summary>
        public static byte[] SendNdefMessage(ICommunicationHandler _commHandler,  long _ndefLength, byte[] _data)
        {
            // Convert Input
            byte[] byt_Send_Ndef_Message =  new byte[] { 
                (byte)((_ndefLength & 0xFF000000) >> 0x18), 
                (byte)((_ndefLength & 0x00FF0000) >> 0x10), 
                (byte)((_ndefLength & 0x0000FF00) >> 0x08), 
                (byte)(_ndefLength & 0x000000FF)
            };
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.SEND_NDEF_MESSAGE,
                null,
                byt_Send_Ndef_Message,
                _data);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion SendNdefMessage

        #region PollNdefMessage
        /// <summary>
        /// Sends the group with no parameters or payload; each call is a single exchange with no
        /// retry or loop.
        /// </summary>
        public static byte[] PollNdefMessage(ICommunicationHandler _commHandler)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.POLL_NDEF_MESSAGE,
                null,
                null,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion PollNdefMessage

        #region Auth_A
        /// <summary>
        /// Sends the AUTH_A group with no parameters or payload and returns the reply unparsed.
        /// </summary>
        public static byte[] Auth_A(ICommunicationHandler _commHandler)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.AUTH_A,
                null,
                null,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion Auth_A

        #region Auth_B
        /// <summary>
        /// The caller's bytes go as the payload under a null parameter block, so no length byte
        /// precedes them. The array is not read here, so null is passed on to GetCommandToSend.
        /// </summary>
        public static byte[] Auth_B(ICommunicationHandler _commHandler,  byte[] _encryptedData)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.AUTH_B,
                null,
                null,
                _encryptedData);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion Auth_B

        #region Encrypted
        /// <summary>
        /// Prefixes the payload with its length as one byte, which matches only arrays of up to 255
        /// bytes. Because the length is read outside the try block, a null array throws before
        /// anything is sent.
        /// </summary>
        public static byte[] Encrypted(ICommunicationHandler _commHandler,  byte[] _encryptedData)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.ENCRYPTED,
                null,
                new byte[] { 
                    (byte)_encryptedData.Length
                },
                _encryptedData);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion Encrypted

        #region AuthenticateTxp
        /// <summary>
        /// Passes the TLV stream through unchanged as the payload with no parameter block; building
        /// the TLV is left to the caller.
        /// </summary>
        public static byte[] AuthenticateTxp(ICommunicationHandler _commHandler,  byte[] _tlvStream)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.AUTHENTICATE_TXP,
                null,
                null,
                _tlvStream);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion AuthenticateTxp

        #region Mifare
        /// <summary>
        /// Same payload-only layout as AuthenticateTxp, sent under the MIFARE group.
        /// </summary>
        public static byte[] Mifare(ICommunicationHandler _commHandler,  byte[] _tlvStream)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.MIFARE,
                null,
                null,
                _tlvStream);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion Mifare

        #region Envelope
        /// <summary>
        /// Same one-byte-length-plus-payload layout as Encrypted, sent under the ENVELOPE group,
        /// with the same null behaviour.
        /// </summary>
        public static byte[] Envelope(ICommunicationHandler _commHandler,  byte[] _transparentCmd)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.ENVELOPE,
                null,
                new byte[] { 
                    (byte)_transparentCmd.Length
                },
                _transparentCmd);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion Envelope

        #region Envelope_2
        /// <summary>
        /// Unlike Envelope, sends the TLV stream with no leading length byte and no parameter
        /// block.
        /// </summary>
        public static byte[] Envelope_2(ICommunicationHandler _commHandler,  byte[] _tlvStream)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.ENVELOPE_2,
                null,
                null,
                _tlvStream);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion Envelope_2

        #region GetInfo
        /// <summary>
        /// Sends info type, then segment number, as two parameter bytes in that order.
        /// </summary>
        public static byte[] GetInfo(ICommunicationHandler _commHandler,  byte _infoType, byte _segmentNumber)
        {
            // Convert Input
            byte[] byt_segmentInfo =  new byte[] { 
                _infoType, 
                _segmentNumber
            };
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.GET_INFO,
                null,
                byt_segmentInfo,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion GetInfo

        #region SetMasterDataTimeout
        /// <summary>
        /// The timeout travels as a single byte, so only values 0 to 255 can be expressed.
        /// </summary>
        public static byte[] SetMasterDataTimeout(ICommunicationHandler _commHandler,  byte _timeoutMinutes)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.SET_MASTER_DATA_TIMEOUT,
                null,
                new byte[] { 
                    _timeoutMinutes
                },
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion SetMasterDataTimeout

        #region AddMasterData
        /// <summary>
        /// Builds one of two parameter layouts depending on _enableCounting; neither has a payload.
        /// </summary>
        public static byte[] AddMasterData(ICommunicationHandler _commHandler,  bool _enableCounting, int _numberOfAuthorizations)
        {
            // Convert Input
            byte[] byt_add_md;
            if (_enableCounting)
            {
                byt_add_md = new byte[5];
                // With counting on, the fixed bytes 0x01 and 0x03 come first and three count bytes
                // follow.
                byt_add_md[0] = 0x01;
                byt_add_md[1] = 0x03;
                // Only the low 24 bits of the count are sent, high first, so 70000 (0x011170)
                // gives 01 11 70, and larger values lose their upper bits.
                byt_add_md[2] = (byte)((_numberOfAuthorizations & 0xFF0000) >> 0x10);
                byt_add_md[3] = (byte)((_numberOfAuthorizations & 0x00FF00) >> 0x08);
                byt_add_md[4] = (byte)(_numberOfAuthorizations & 0x0000FF);
            }
            else
            {
                // With counting off, the block is two zero bytes and _numberOfAuthorizations is
                // ignored.
                byt_add_md = new byte[2];
                byt_add_md[0] = 0x00;
                byt_add_md[1] = 0x00;
            }
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.ADD_MASTER_DATA,
                null,
                byt_add_md,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion AddMasterData

        #region GetMasterData
        /// <summary>
        /// Sends the place byte followed by a counting flag byte.
        /// </summary>
        public static byte[] GetMasterData(ICommunicationHandler _commHandler,  byte _place, bool _countingEnabled)
        {
            // Convert Input
            byte[] byt_get_md =  new byte[2];
            byt_get_md[0] = _place;
            // The flag is 0x00 when counting is enabled and 0x01 when it is not, which is the
            // reverse of the first byte AddMasterData writes for the same setting.
            if (_countingEnabled)
            {
                byt_get_md[1] = 0x00;
            }
            else
            {
                byt_get_md[1] = 0x01;
            }
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.GET_MASTER_DATA,
                null,
                byt_get_md,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion GetMasterData

        #region ClearMasterData
        /// <summary>
        /// Sends only the place byte, with no payload.
        /// </summary>
        public static byte[] ClearMasterData(ICommunicationHandler _commHandler,  byte _place)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.CLEAR_MASTER_DATA,
                null,
                new byte[] { 
                    _place
                },
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion ClearMasterData

        #region AddSegment
        /// <summary>
        /// Sends the segment number as the single parameter byte and the TLV stream as the payload,
        /// with no length prefix.
        /// </summary>
        public static byte[] AddSegment(ICommunicationHandler _commHandler,  byte _segmentNumber, byte[] _tlvStream)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.ADD_SEGMENT,
                null,
                new byte[] { 
                    _segmentNumber
                },
                _tlvStream);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion AddSegment

        #region RemoveSegment
        /// <summary>
        /// Sends only the segment number.
        /// </summary>
        public static byte[] RemoveSegment(ICommunicationHandler _commHandler,  byte _segmentNumber)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.REMOVE_SEGMENT,
                null,
                new byte[] { 
                    _segmentNumber
                },
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion RemoveSegment

        #region ReadAmpData
        /// <summary>
        /// Sends the group with no parameters or payload and returns the reply unparsed.
        /// </summary>
        public static byte[] ReadAmpData(ICommunicationHandler _commHandler)
        {
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.READ_AMp_DATA,
                null,
                null,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion ReadAmpData

        #region WriteAmpData
        /// <summary>
        /// The layout is a leading authorization byte followed by the same tail AddMasterData
        /// builds: either the two fixed bytes and a 24-bit count, or two zero bytes.
        /// </summary>
        public static byte[] WriteAmpData(ICommunicationHandler _commHandler,  bool _isInitialAuthorization, bool _countingEnabled, int _numberOfAuthorizations)
        {
            // Convert Input
            byte[] byt_write_amp;
            // The array size is fixed here, and the second _countingEnabled test below must agree
            // with it: 6 bytes leave room for the three count bytes, while 3 bytes hold only the
            // two zero bytes after the first.
            if (_countingEnabled)
            {
                byt_write_amp = new byte[6];
            }
            else
            {
                byt_write_amp = new byte[3];
            }
            // The first byte depends only on _isInitialAuthorization and is written in both
            // layouts.
            if (_isInitialAuthorization)
            {
                byt_write_amp[0] = 0x00;
            }
            else
            {
                byt_write_amp[0] = 0x01;
            }
            if (_countingEnabled)
            {
                byt_write_amp[1] = 0x01;
                byt_write_amp[2] = 0x03;
                // Same 24-bit big-endian count as AddMasterData, so 5 gives 00 00 05 and 70000
                // gives 01 11 70.
                byt_write_amp[3] = (byte)((_numberOfAuthorizations & 0xFF0000) >> 0x10);
                byt_write_amp[4] = (byte)((_numberOfAuthorizations & 0x00FF00) >> 0x08);
                byt_write_amp[5] = (byte)(_numberOfAuthorizations & 0x0000FF);
            }
            else
            {
                // These bytes are already zero in a new array, so these two assignments spell out
                // the layout rather than change it.
                byt_write_amp[1] = 0x00;
                byt_write_amp[2] = 0x00;
            }
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.WRITE_AMp_DATA,
                null,
                byt_write_amp,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion WriteAmpData

        #region ConfigTxp
        /// <summary>
        /// Takes nothing besides the handler and always sends a two-byte parameter block of zeros,
        /// because a new byte array is zero-filled.
        /// </summary>
        public static byte[] ConfigTxp(ICommunicationHandler _commHandler)
        {
            // Convert Input
            byte[] byt_config_txp =  new byte[2];
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.CONFIG_TXP,
                null,
                byt_config_txp,
                null);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion ConfigTxp

        #region ZendenixCash
        /// <summary>
        /// The parameter block is the tag byte and the length of _cashParam, and _cashParam follows
        /// as the payload. A null _cashParam throws before sending, and the length byte matches
        /// only arrays of up to 255 bytes.
        /// </summary>
        public static byte[] ZendenixCash(ICommunicationHandler _commHandler,  byte _tag, byte[] _cashParam)
        {
            // Convert Input
            byte[] byt_zendenix_cash =  new byte[2];
            byt_zendenix_cash[0] = _tag;
            byt_zendenix_cash[1] = (byte)_cashParam.Length;
            
            // Build Command
            byte[] sendData = Protocols.Protocol_ZENDENIX.GetCommandToSend(
                CmdGroups_ZENDENIX.ZENDENIX_CASH,
                null,
                byt_zendenix_cash,
                _cashParam);

            // Send Command
            try
            {
                byte[] recData = _commHandler.SendAndReceive(sendData, true);
                if (recData != null)
                {
                    return recData;
                }
            }
            catch { }

            throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
        }
                
        #endregion ZendenixCash
        
    } // class
}
