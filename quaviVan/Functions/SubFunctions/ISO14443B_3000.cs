/*
 * Runs ISO 14443 type B tag operations on a reader that speaks Protocol_3000. Each device call
 * builds a command with GetCommandToSend and sends it through the communication handler. Status OK
 * means success and NoTAG gives null or false. Any other status throws ReaderErrorCodeException
 * with that code, and a null reply or a transport exception becomes COULD_NOT_EXECUTE. ReadBlock32
 * and WriteBlock32 can first set auto-off, activate the tag and select a zone, depending on option
 * bits. ReadLinear and WriteLinear map a linear block number to a zone and a block address.
 * ReadBytes and WriteBytes work on byte addresses on top of those calls.
 */
using System;
using quaviVan.Protocols;
using quaviVan.Exceptions;
using quaviVan.Interfaces;
using quaviVan.Utils;
using quaviVan.ProtocolDefinitions;

namespace quaviVan.Functions.SubFunctions
{
    public class ISO14443B_3000
    {
        #region Tag Methods (15443)
        /// <summary>
        /// Returns true when a tag was activated and false on NoTAG; every other outcome throws.
        /// </summary>
        public static bool Activate(ICommunicationHandler _commHandler)
        {
            byte[] commandToSend = Protocol_3000.GetCommandToSend((int)VHL_3000_ISO15443TagCommands.Activate,
                                                                   null,
                                                                   null,
                                                                   null);
            try
            {
                byte[] resultBytes = _commHandler.SendAndReceive(commandToSend);
                if (resultBytes != null)
                {
                    if (Protocol_3000.GetResultByte(resultBytes) == (int)Protocol_3000.Status.OK)
                        return true;
                    else if (Protocol_3000.GetResultByte(resultBytes) == (int)Protocol_3000.Status.NoTAG)
                        return false;
                    else
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(resultBytes));
                }
            }
            catch (ReaderErrorCodeException ex) { throw ex; }
            catch { }

            // Only a null reply or a non-reader exception ends up here.
            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        /// <summary>
        /// Option bits for ReadBlock32 and WriteBlock32: a cleared bit performs the step, a set bit
        /// skips it.
        /// </summary>
        const byte Flag_AutoOff = 0x01; // Auto-Off das ist auch zusammn mit Activate aktiv
        const byte Flag_Activate = 0x02;
        const byte Flag_SetZone = 0x04;
        const byte IIDK_AutoOffValue = 0x25; // empfohlener Auto-off Wert

        /// <summary>
        /// Selects the zone used by later block commands; returns false on NoTAG.
        /// </summary>
        public static bool SetActiveZone(ICommunicationHandler _commHandler, int _zone)
        {
            byte[] parameters = new byte[1];
            // Only the low 8 bits of the zone are sent.
            parameters[0] = (byte)_zone;

            byte[] commandToSend = Protocol_3000.GetCommandToSend((int)VHL_3000_ISO15443TagCommands.SetActiveZone,
                                                                   null,
                                                                   parameters,
                                                                   null);

            try
            {
                byte[] resultBytes = _commHandler.SendAndReceive(commandToSend);
                if (resultBytes != null)
                {
                    if (Protocol_3000.GetResultByte(resultBytes) == (int)Protocol_3000.Status.OK)
                        return true;
                    else if (Protocol_3000.GetResultByte(resultBytes) == (int)Protocol_3000.Status.NoTAG)
                        return false;
                    else
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(resultBytes));
                }
            }
            catch (ReaderErrorCodeException ex) { throw ex; }
            catch { }

            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        /// <summary>
        /// Overload that discards the tag type.
        /// </summary>
        public static byte[] ReadUID(ICommunicationHandler _commHandler)
        {
            int tagType;
            return ReadUID(_commHandler, out tagType);
        }
        public static byte[] ReadUID(ICommunicationHandler _commHandler, out int _tagType)
        {
            _tagType = int.MinValue;
            // The request block parameter is a single zero byte.
            byte[] requestBlock = new byte[1]; // request block
            byte[] commandToSend = Protocol_3000.GetCommandToSend((int)VHL_3000_ISO15443TagCommands.ReadUID,
                                                                   null,
                                                                   requestBlock,
                                                                   null);

			try
			{
				byte[] resultBytes = _commHandler.SendAndReceive(commandToSend);
				if (resultBytes != null)
				{
					if (Protocol_3000.GetResultByte(resultBytes) == (int)Protocol_3000.Status.OK)
                    {
                        // A successful read always reports the tag type as ProSmartB.
                        _tagType = (int)TagTypeList.ProSmartB;
						return Protocol_3000.GetDataBytes(resultBytes);
                    }
					else if (Protocol_3000.GetResultByte(resultBytes) == (int)Protocol_3000.Status.NoTAG)
						return null;
                    else
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(resultBytes));
				}
			}
			catch (ReaderErrorCodeException ex) { throw ex; }
			catch { }

            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        public static byte[] ReadBlock32(ICommunicationHandler _commHandler, int _zone, int _blockAddr, int _optionsParam, int _readerParam, byte _pwIndx, byte[] _pw)
        {
            // Callers in this class pass 255 as options, so all three preparation steps are
            // skipped there; an options value of 0 runs all three.
            if ((_optionsParam & Flag_AutoOff) == 0)   // set Auto Off
                Reader_3000.SetAutoOff(_commHandler, IIDK_AutoOffValue);

            // The bool result of Activate is ignored, so NoTAG does not stop the read; a reader
            // error from Activate still propagates.
            if ((_optionsParam & Flag_Activate) == 0)   // activate same time
                Activate(_commHandler);

            // If zone selection reports NoTAG, the method returns null without sending the block
            // command.
            if ((_optionsParam & Flag_SetZone) == 0) // setactive zone same time
                if (!SetActiveZone(_commHandler, _zone))
                    return null;

            // Parameter layout: reader parameter, password index, three zero bytes, zone, block
            // address; each int is cut to its low byte.
            byte[] parameters = new byte[7];
            parameters[0] = (byte)(_readerParam);
            parameters[1] = _pwIndx;
            parameters[2] = 0; // 0 = Block32, not applicable
            parameters[3] = 0; // 0 = Block32, not applicable
            parameters[4] = 0; // 0 = Block32, not applicable
            parameters[5] = (byte)_zone;
            parameters[6] = (byte)_blockAddr;


            byte[] commandToSend = Protocol_3000.GetCommandToSend((int)VHL_3000_ISO15443TagCommands.Block_Read32,
                                                                   null,
                                                                   parameters,
                                                                   null);


			try
			{
				byte[] resultBytes = _commHandler.SendAndReceive(commandToSend);
				if (resultBytes != null)
				{
					// OK returns the data bytes, NoTAG returns null, and any other status throws
					// with the reader's code.
					if (Protocol_3000.GetResultByte(resultBytes) == (int)Protocol_3000.Status.OK)
						return Protocol_3000.GetDataBytes(resultBytes);
                    else if(Protocol_3000.GetResultByte(resultBytes) == (int)Protocol_3000.Status.NoTAG)
                        return null;
                    else
						throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(resultBytes));						
				}
			}
			catch (ReaderErrorCodeException ex){ throw ex; }
			catch { }

            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        public static bool WriteBlock32(ICommunicationHandler _commHandler, int _zone, int _blockAddr, int _optionsParam, int _readerParam, byte[] _data, byte _pwIndx, byte[] _pw)
        {
            // A null _data is rejected before any command is sent, even the preparation steps.
            if (_data == null)
                throw new ArgumentNullException("_data");

            if ((_optionsParam & Flag_AutoOff) == 0)   // set Auto Off
                Reader_3000.SetAutoOff(_commHandler, IIDK_AutoOffValue);

            if ((_optionsParam & Flag_Activate) == 0)   // activate same time
                Activate(_commHandler);

            if ((_optionsParam & Flag_SetZone) == 0) // setactive zone same time
                if (!SetActiveZone(_commHandler, _zone))
                    return false;

            // Uses the same seven-byte layout as ReadBlock32; the payload goes as the last
            // GetCommandToSend argument.
            byte[] parameters = new byte[7];
            parameters[0] = (byte)(_readerParam);
            parameters[1] = _pwIndx;
            parameters[2] = 0; // 0 = Block32, not applicable
            parameters[3] = 0; // 0 = Block32, not applicable
            parameters[4] = 0; // 0 = Block32, not applicable
            parameters[5] = (byte)_zone;
            parameters[6] = (byte)_blockAddr;


            byte[] commandToSend = Protocol_3000.GetCommandToSend((int)VHL_3000_ISO15443TagCommands.Block_Write32,
                                                                   null,
                                                                   parameters,
                                                                   _data);

			try
			{
				byte[] resultBytes = _commHandler.SendAndReceive(commandToSend);
				if (resultBytes != null)
				{
					if (Protocol_3000.GetResultByte(resultBytes) == (int)Protocol_3000.Status.OK)
                        return true;
                    else if (Protocol_3000.GetResultByte(resultBytes) == (int)Protocol_3000.Status.NoTAG)
                        return false;
                    else
						throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(resultBytes));						
				}
			}
			catch (ReaderErrorCodeException ex){throw ex;}
			catch { }

            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        public static byte[] ReadLinear(ICommunicationHandler _commHandler, int _block, int _optionsParam, int _readerParam, byte _pwIndx, byte[] _pw)
        {
            // A linear block maps to zone block*32/480 (that is, block/15) and address block%15,
            // e.g. block 20 gives zone 1, address 5.
            int _zone = (_block * 32) / 480;
            int _blockAddr = _block % 15;
            return ReadBlock32(_commHandler, _zone, _blockAddr, _optionsParam, _readerParam, _pwIndx, _pw);
        }
        public static bool WriteLinear(ICommunicationHandler _commHandler, int _block, int _optionsParam, int _readerParam, byte[] _data, byte _pwIndx, byte[] _pw)
        {
            if (_data == null)
                throw new ArgumentNullException("_data");

            // Same zone and address mapping as ReadLinear, e.g. block 14 gives zone 0, address 14
            // and block 15 gives zone 1, address 0.
            int _zone = (_block * 32) / 480;
            int _blockAddr = _block % 15;
            return WriteBlock32(_commHandler, _zone, _blockAddr, _optionsParam, _readerParam, _data, _pwIndx, _pw);
        }

        #endregion


        #region Tag Extended Methods

        public static byte[] ReadBytes(ICommunicationHandler _commHandler, byte[] _UID, int _from, int _length)
        {
            // Negative values are rejected; a zero length still reads one block before it returns
            // an empty array.
            if (_from < 0 || _length < 0)
                throw new ArgumentOutOfRangeException("From/Length out of range");

            byte[] data = new byte[_length];
            byte[] uid;
            int tagType;
            // read Info:
            uid = ISO14443B_3000.ReadUID(_commHandler, out tagType);
            if (uid == null)
                return null;

            // A non-empty _UID must match the tag's UID byte for byte; a null or empty _UID skips
            // the check.
            if (_UID != null && _UID.Length > 0)
            {
                if (_UID.Length != uid.Length)
                    throw new ArgumentException("Wrong UID");
                for (int i = 0; i < _UID.Length; i++)
                {
                    if (_UID[i] != uid[i])
                        throw new ArgumentException("Wrong UID");
                }
            }
            // HF_TagInfo is built from the caller's _UID and the read tag type; its _iblocklength
            // and _offset drive all addressing below.
            HF_TagInfo tagInfo = new HF_TagInfo(_UID, tagType);

            int startByte = 0;
            // startByte is the position of _from inside its block, e.g. with block length 4 and
            // _from 10 it is 2, so two bytes of the first block are skipped.
            if (_from % tagInfo._iblocklength != 0)
            {
                startByte = _from % tagInfo._iblocklength;
            }
            // Converts the byte address to a linear block number, e.g. 10/4 = 2, plus the tag
            // offset.
            _from = (_from / tagInfo._iblocklength) + tagInfo._offset;
            int from = _from;
            int lPointer = 0;
            do
            {
                // Options 255 skip auto-off, activation and zone selection; reader parameter and
                // password index are 0.
                byte[] temp = ISO14443B_3000.ReadLinear(_commHandler, from, 255, 0, 0, null);
                if (temp != null)
                {
                    foreach (byte b in temp)
                    {
                        if (startByte > 0)
                        {
                            startByte--;
                            continue;
                        }
 
                        // Bytes past _length still advance lPointer but are dropped, so surplus
                        // bytes of the last block are discarded and the loop ends.
                        if (lPointer < _length)
                            data[lPointer] = b;

                        lPointer++;
                    }
                }
                else
                    return null;  // wrong bytes must be removed, but what else can we do
                from++;
            } while (lPointer < _length);
            
            return data;
        }

        public static bool WriteBytes(ICommunicationHandler _commHandler, byte[] _UID, int _from, byte[] _data, bool _lock)
        {
            if (_from < 0)
                throw new ArgumentOutOfRangeException("From out of range");

            if (_data == null)
                throw new ArgumentNullException("_data");


            // data and dataLength may be replaced below by a widened buffer; the caller's _data
            // array is not modified.
            int dataLength = _data.Length;
            byte[] data = _data;
            // read Info and seek back to UID:
            byte[] uid;
            int tagType;
            // Uses the same UID read and match as ReadBytes; no tag means false.
            uid = ISO14443B_3000.ReadUID(_commHandler, out tagType);
            if (uid == null)
                return false;

            if (_UID != null && _UID.Length > 0)
            {
                if (_UID.Length != uid.Length)
                    throw new ArgumentException("Wrong UID");
                for (int i = 0; i < _UID.Length; i++)
                {
                    if (_UID[i] != uid[i])
                        throw new ArgumentException("Wrong UID");
                }
            }

            HF_TagInfo tagInfo = new HF_TagInfo(_UID, tagType);

            // if not begin at a beginning of a block, then read beginning
            if (_from % tagInfo._iblocklength != 0)
            {
                int blockStart = (_from / tagInfo._iblocklength) * tagInfo._iblocklength; // = _from - _from % _tagInfo.iblocklength
                // Reads the bytes between the block start and _from and puts them in front of the
                // data, e.g. block length 4, _from 10: two bytes from offset 8 are read and the
                // write starts at 8.
                byte[] newFirstBytes = ReadBytes(_commHandler, _UID, blockStart, (_from - blockStart));
                if (newFirstBytes != null)
                {
                    data = new byte[newFirstBytes.Length + _data.Length];

                    System.Array.Copy(newFirstBytes, 0, data, 0, newFirstBytes.Length);
                    System.Array.Copy(_data, 0, data, newFirstBytes.Length, _data.Length);
                    dataLength = data.Length;
                    _from = blockStart;
                }
                else
                    return false; // wrong bytes must be removed, but what else can we do
            }

            // always write full blocks (adapt if less is needed)
            if (dataLength % tagInfo._iblocklength != 0)
            {
                // Rounds up to whole blocks and reads the tag bytes that follow the data so they
                // are written back unchanged, e.g. length 6, block 4: padded to 8, two bytes read
                // from _from+6.
                int paddedLength = ((dataLength / tagInfo._iblocklength) + 1) * tagInfo._iblocklength;
                int lengthdif = paddedLength - dataLength;
                byte[] newEndBytes = ReadBytes(_commHandler, _UID, _from + dataLength, lengthdif);
                if (newEndBytes != null)
                {
                    byte[] newData = new byte[paddedLength];

                    System.Array.Copy(data, 0, newData, 0, data.Length);
                    System.Array.Copy(newEndBytes, 0, newData, data.Length, newEndBytes.Length);

                    data = newData;
                    dataLength = paddedLength;
                }
                else
                    return false; // wrong bytes must be removed, but what else can we do
            }

            // From here on, _from holds a linear block number and no longer a byte offset.
            _from = (_from / tagInfo._iblocklength) + tagInfo._offset;
            int from = _from;
            int lPointer = 0;

            // One block buffer is reused for every write, filled from data at lPointer.
            byte[] uBytes = new byte[tagInfo._iblocklength];
            do
            {
                for (int i = 0; i < uBytes.Length; i++)
                {
                    // After padding, data is a whole number of blocks; with empty data on a block
                    // boundary, the do-while still writes one all-zero block.
                    if(lPointer < data.Length)
                        uBytes[i] = data[lPointer];
                    else
                        uBytes[i] = 0; // default Wert        

                    lPointer++;
                }

                // Options 255 skip the preparation steps; a failing block returns false, and the
                // blocks written before it stay written.
                if (!ISO14443B_3000.WriteLinear(_commHandler, from, 255, 0, uBytes, 0, null))                
                    return false; // wrong bytes must be removed, but what else can we do
                
                from++;
            } while (lPointer < dataLength);

            return (true);
        }
        #endregion

    }
}
