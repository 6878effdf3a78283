namespace quaviVan.Functions.SubFunctions
{
  using Exceptions;
  using quaviVan.Functions.Command_Parts;
  using quaviVan.Interfaces;
  using quaviVan.Protocols;
  using quaviVan.ProtocolDefinitions;
  using quaviVan.Utils;
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Implementation of ISO15693 HF tags compatible to SL300/3000 protocol behaviour.
  /// </summary>
  public class ISO15693_3000
  {
    /// <summary>
    /// Gets the UID of a tag.
    /// </summary>
    /// <param name="_commHandler">The communication handler.</param>
    /// <returns>The requested UID, or NULL if no tag is close.</returns>
    /// <exception cref="ReaderErrorCodeException">Error while transmitting.</exception>
    public static byte[] ReadUID(ICommunicationHandler _commHandler)
    {
      int dummy;
      return ReadUID(_commHandler, out dummy);
    }

    /// <summary>
    /// Gets the UID of a tag and the type of the tag.
    /// </summary>
    /// <param name="_commHandler">The communication handler.</param>
    /// <param name="_tagType">Output parameter for the tag type.</param>
    /// <returns>The requested UID, or NULL if no tag is close.</returns>
    /// <exception cref="ReaderErrorCodeException">Error while transmitting.</exception>
    public static byte[] ReadUID(ICommunicationHandler _commHandler, out int _tagType)
    {
      // Stays int.MinValue unless the tag answers with status 0.
      _tagType = int.MinValue;
      byte[] cmdToSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.ISO15693_UID, null, null, null);
      // Reader error codes pass through unchanged; a null reply or any other exception falls
      // through to COULD_NOT_EXECUTE at the end.
      try
      {
        byte[] result = _commHandler.SendAndReceive(cmdToSend, false);
        if (result != null)
        {
          if (Protocol_3000.GetResultByte(result) == 0)
          {
            // The type is derived from the same data bytes that are returned as the UID.
            _tagType = HF_TagInfo.IdentifyTagISO15693Type(Protocol_3000.GetDataBytes(result));
            return Protocol_3000.GetDataBytes(result);
          }
          else if (Protocol_3000.GetResultByte(result) == (int)Protocol_3000.Status.NoTAG)
          {
            return null;
          }
          else
            throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(result));
        }
      }
      catch (ReaderErrorCodeException ex)
      {
        throw ex;
      }
      catch
      {
      }
      throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
    }

    public static byte[] InventoryAnticollision_Bytes(ICommunicationHandler _commHandler, byte _maskBitLength, byte[] _maskBytes)
    {
      byte[] paramBytes = new byte[] { 0x82, 0x01, 0x01, 1, 0, 0xa, 0, 0 };
      byte[] dataBytes = null;

      // The data field is the mask bit length followed by the mask bytes, e.g. 16 bits with mask
      // {0x12, 0x34} sends {16, 0x12, 0x34}. Without a mask no data field is sent, which is how
      // the first inventory round goes out.
      if (_maskBitLength > 0 && _maskBytes != null && _maskBytes.Length >= (_maskBitLength / 8) )
      {
        dataBytes = new byte[_maskBytes.Length + 1];
        dataBytes[0] = _maskBitLength;
        Array.Copy(_maskBytes, 0, dataBytes, 1, _maskBytes.Length);
      }
      byte[] cmdToSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.Transparent_RC663, null, paramBytes, dataBytes);
      try
      {
        // Find a tag
        byte[] result = _commHandler.SendAndReceive(cmdToSend, false);
        if (result != null)
        {
          // Tag was found, add it to the list
          if (Protocol_3000.GetResultByte(result) == 0 || Protocol_3000.GetResultByte(result) == 0x25)
          {
            return Protocol_3000.GetDataBytes(result);
          }
          else
            throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(result));
        }
      }
      catch (ReaderErrorCodeException ex)
      {
        throw ex;
      }
      catch
      {
      }
      throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
    }

    internal static ISO15693_InvAnticollResult InventoryAnticollision(ICommunicationHandler _commHandler, byte _maskBitLength, byte[] _maskBytes)
    {
      return new ISO15693_InvAnticollResult(_maskBitLength, _maskBytes, InventoryAnticollision_Bytes(_commHandler, _maskBitLength, _maskBytes));
    }

    /// <summary>
    /// Resolves collisions breadth-first. Every collided mask is queued and queried again with that
    /// mask, and its UIDs and further collisions are added until the queue is empty. Any exception
    /// ends the search silently and keeps the UIDs found so far. With none found, null is returned,
    /// never an empty list.
    /// </summary>
    public static List<byte[]> InventoryAnticollision(ICommunicationHandler _commHandler)
    {
      List<byte[]> uidList = new List<byte[]>();
      try
      {
        ISO15693_InvAnticollResult result = InventoryAnticollision(_commHandler, 0, null);
        if (result.UidList.Count > 0)
          uidList.AddRange(result.UidList.ToArray());
        if (result.CollidedMaskList.Count > 0)
        {
          List<ISO15693_InvAnticollResult.ISO15693_InvAnticoll_Collision> collisions = new List<ISO15693_InvAnticollResult.ISO15693_InvAnticoll_Collision>();
          collisions.AddRange(result.CollidedMaskList);
          while (collisions.Count > 0)
          {
            ISO15693_InvAnticollResult.ISO15693_InvAnticoll_Collision collIgnored = collisions[0];
            result = InventoryAnticollision(_commHandler, collIgnored.CollisionMaskBitLength, collIgnored.CollisionMaskBytes);
            if (result.UidList.Count > 0)
              uidList.AddRange(result.UidList.ToArray());
            if (result.CollidedMaskList.Count > 0)
              collisions.AddRange(result.CollidedMaskList.ToArray());
            collisions.RemoveAt(0);
          }
        }
      }
      catch { }
      if (uidList.Count > 0)
        return uidList;
      return null;
    }

    /// <summary>
    /// Reads a block from an HF tag.
    /// </summary>
    /// <param name="_commHandler">The communication handler.</param>
    /// <param name="_address">The TAG address.</param>
    /// <returns>The requested block data.</returns>
    /// <exception cref="ReaderErrorCodeException">Error while transmitting.</exception>
    public static byte[] ReadBlock(ICommunicationHandler _commHandler, byte _address)
    {
      byte[] addr = new byte[] { _address };
      byte[] cmdToSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.ISO15693_ReadBlock, null, addr, null);
      try
      {
        byte[] result = _commHandler.SendAndReceive(cmdToSend, false);
        if (result != null)
        {
          // NoTAG gives null, which the byte-level readers treat as the tag having left.
          if (Protocol_3000.GetResultByte(result) == 0)
          {
            // Ok, return the read block
            return Protocol_3000.GetDataBytes(result);
          }
          else if (Protocol_3000.GetResultByte(result) == (int)Protocol_3000.Status.NoTAG)
          {
            // Tag error code, return null...
            return null;
          }
          else
            throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(result));
        }
      }
      catch (ReaderErrorCodeException ex)
      {
        throw ex;
      }
      catch
      {
      }
      throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
    }

    /// <summary>
    /// Executes the standard command ReadBlock, controlling the behaviour on all details.
    /// Normally you don't need this method.
    /// </summary>
    /// <param name="_commHandler">The communication handler.</param>
    /// <param name="_flags">The tag memory flags. Default: 0x2.</param>
    /// <param name="_blockSize">size of a memory block in BYTEs.</param>
    /// <param name="_blockNum">Block to read, or start block, if _numBytes is ">" 0.</param>
    /// <param name="_uid">The tag UID.</param>
    /// <param name="_numBytes">The number of blocks to read.</param>
    /// <returns>The data of the requested blocks.</returns>
    /// <exception cref="ReaderErrorCodeException">An exception is thrown if an error occured.</exception>
    public static byte[] ReadBlocks(ICommunicationHandler _commHandler, byte _flags, byte _blockSize, byte _blockNum, byte[] _uid, byte _numBytes)
    {
      // Layout without UID: {0, flags, block size, block number, UID length 0, count}. With an
      // 8-byte UID it grows to 15 bytes: index 4 becomes 8, indexes 5..12 take the UID and the
      // count moves to index 13. UIDs of any other length are ignored and the short form is sent.
      byte[] paramBytes = new byte[] { 0, _flags, _blockSize, _blockNum, 0, _numBytes };
      if (_uid != null && _uid.Length == 8)
      {
        paramBytes = Utils.HelperFunctions.ArrayFunctions.GetCopyWithNewLength(paramBytes, paramBytes.Length + 9);   // Add additional bytes for address mode
        paramBytes[4] = 8;
        paramBytes[5] = _uid[0];
        paramBytes[6] = _uid[1];
        paramBytes[7] = _uid[2];
        paramBytes[8] = _uid[3];
        paramBytes[9] = _uid[4];
        paramBytes[10] = _uid[5];
        paramBytes[11] = _uid[6];
        paramBytes[12] = _uid[7];
        paramBytes[13] = _numBytes;
      }

      byte[] cmdToSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.ISO15693_RWBlocks, null, paramBytes, null);
      try
      {
        byte[] result = _commHandler.SendAndReceive(cmdToSend, false); // Do not resend if not ok, because maybe a tag error occured
        if (result != null)
        {
          if (Protocol_3000.GetResultByte(result) == 0)
          {
            return Protocol_3000.GetDataBytes(result);
          }
          else if (Protocol_3000.GetResultByte(result) == (int)Protocol_3000.Status.NoTAG)
          {
            // Tag error code, return null...
            return null;
          }
          else
            throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(result));
        }
      }
      catch (ReaderErrorCodeException ex)
      {
        throw ex;
      }
      catch
      {
      }
      throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
    }

    /// <summary>
    /// Executes a transparent HF tag command, using a tag in addressed mode.
    /// Normally you don't need to use this method for this kind of tags, because the standard property methods can handle this.
    /// In some cases the reader manufacturer does not offer a proper protocol and you must call these commands manually to read or write data.
    /// </summary>
    /// <param name="_commHandler">The communication handler.</param>
    /// <param name="_tagType">The type of the tag.</param>
    /// <param name="_uid">UID of the tag</param>
    /// <param name="_address">The address of the block to read.</param>
    /// <returns>The data read - or NULL if the read was not successful.</returns>
    /// <exception cref="ReaderErrorCodeException">Error during the reader operation.</exception>
    public static byte[] ReadBlockAddressed_TransparentHf(
      ICommunicationHandler _commHandler,
      int _tagType,
      byte[] _uid,
      byte _address)
    {
      // Frames start with 0x22 and a command byte, then the UID, then the block address. Unknown
      // tag types throw ArgumentException before anything is sent.
      byte[] command = null;
      switch (_tagType)
      {
        case HF_TagTypes.Philips_PHILIPS_SLI:
          command = new byte[2 + _uid.Length + 2];    // Command 23: Read, tag in addressed mode
          command[0] = 0x22;
          command[1] = 0x23;
          int index = 2;
          foreach (byte actByte in _uid)
          {
            command[index] = actByte;
            index++;
          }
          command[index] = _address;
          index++;
          command[index] = 0;   // Number of addresses to read. 0 means that one address is read.
          break;
        case HF_TagTypes.TextileTags_Tagsys:
        case HF_TagTypes.Philips_HCS2:
        case HF_TagTypes.STMicroelctronics_M24LR16:
        case HF_TagTypes.STMicroelctronics_M24LR64:
        case HF_TagTypes.STMicroelctronics_M24LR16E:
        case HF_TagTypes.STMicroelctronics_M24LR64E:
        case HF_TagTypes.STMicroelctronics_M24LR64ER:
        case HF_TagTypes.STMicroelctronics_ST25TV:
          // Single-block read: there is no count byte, so the frame is one byte shorter than the
          // SLI one.
          command = new byte[2 + _uid.Length + 1];
          command[0] = 0x22;
          command[1] = 0x20;
          // index is the variable declared in the case above; all switch sections share one scope.
          index = 2;
          foreach (byte actByte in _uid)
          {
            command[index] = actByte;
            index++;
          }
          command[index] = _address;
          break;
        default:
          throw new ArgumentException();
      }

      // Send the command
      byte[] result = Transparent_3000.Execute(_commHandler, 2, 1, 1, 1, 0, 0xa, null, command);
      if (result != null)
      {
        // The first reply byte is a status. On 0 the bytes after it are returned; any other status
        // throws.
        if (result[0] == 0)
        {
          // Ok, return the read data
          byte[] resultData = new byte[result.Length - 1];
          Array.Copy(result, 1, resultData, 0, resultData.Length);
          return resultData;
        }
        else
          throw new ReaderErrorCodeException(ReaderErrorCode.TransparentErrGeneric);
      }
      else
        throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);

    }

    /// <summary>
    /// Writes a block to an HF tag.
    /// </summary>
    /// <param name="_commHandler">The communication handler.</param>
    /// <param name="_address">The TAG address.</param>
    /// <param name="_data">The data - must be the exact size of a TAG memory block.</param>
    /// <returns>True if the operation was successful.</returns>
    /// <exception cref="ReaderErrorCodeException">Error while transmitting.</exception>
    public static bool WriteBlock(ICommunicationHandler _commHandler, byte _address, byte[] _data)
    {
      if (_data == null)
        throw new ArgumentNullException("_data");

      byte[] addr = new byte[] { _address };
      byte[] cmdToSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.ISO15693_WriteBlock, null, addr, _data);
      try
      {
        byte[] result = _commHandler.SendAndReceive(cmdToSend, false);
        if (result != null)
        {
          if (Protocol_3000.GetResultByte(result) == 0)
          {
            return true;
          }
          else if (Protocol_3000.GetResultByte(result) == (int)Protocol_3000.Status.NoTAG)
          {
            return false;
          }
          else
            throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(result));
        }
      }
      catch (ReaderErrorCodeException ex)
      {
        throw ex;
      }
      catch
      {
      }
      throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
    }

    /// <summary>
    /// Executes a transparent HF tag command, using a tag in addressed mode.
    /// Normally you don't need to use this method for this kind of tags, because the standard property methods can handle this.
    /// In some cases the reader manufacturer does not offer a proper protocol and you must call these commands manually to read or write data.
    /// If you write TAGs it is important that you know exactly what you have to transmit,
    /// because wrongly formatted TAG commands may destroy a TAG!!!
    /// Example: To write data to a TAG you can use the following command:
    /// byte[] dataToWrite = new byte[] {0x6b, 0x7, 0x3e, 0, 0x65, 0x2, 0x10, 0};
    /// WriteBlockAddressed_TransparentHf(reader, HF_TagTypes.STMicroelctronics_M24LR64ER, uid, 1, dataToWrite);
    /// </summary>
    /// <param name="_commHandler">The communication handler.</param>
    /// <param name="_tagType">The type of the tag.</param>
    /// <param name="_uid">UID of the tag</param>
    /// <param name="_address">The address of the block to write.</param>
    /// <param name="_data">The data to write.</param>
    /// <returns>True if the write was successful.</returns>
    /// <exception cref="ReaderErrorCodeException">Error during the reader operation - if this exception is thrown, the TAG is definetly no longer useable and must be thrown away!!!!.</exception>
    public static bool WriteBlockAddressed_TransparentHf(
      ICommunicationHandler _commHandler,
      int _tagType,
      byte[] _uid,
      byte _address,
      byte[] _data)
    {
      if (_uid == null)
        throw new ArgumentNullException("_uid");
      if (_data == null)
        throw new ArgumentNullException("_data");

      byte[] command = null;
      switch (_tagType)
      {
        case HF_TagTypes.Philips_PHILIPS_SLI:
        case HF_TagTypes.Philips_HCS2:
        case HF_TagTypes.TextileTags_Tagsys:
        case HF_TagTypes.STMicroelctronics_M24LR16:
        case HF_TagTypes.STMicroelctronics_M24LR64:
        case HF_TagTypes.STMicroelctronics_M24LR16E:
        case HF_TagTypes.STMicroelctronics_M24LR64E:
        case HF_TagTypes.STMicroelctronics_M24LR64ER:
        case HF_TagTypes.STMicroelctronics_ST25TV:
          // Frame: 0x22, 0x21, UID, block address, data. _data is copied as given; its length is
          // not checked against the block size.
          command = new byte[2 + _uid.Length + 1 + _data.Length];
          command[0] = 0x22;
          command[1] = 0x21;
          int index = 2;
          foreach (byte actByte in _uid)
          {
            command[index] = actByte;
            index++;
          }
          command[index] = _address;
          index++;
          foreach (byte actByte in _data)
          {
            command[index] = actByte;
            index++;
          }
          break;
        default:
          throw new ArgumentException();
      }

      // Send the command
      byte[] result = Transparent_3000.Execute(_commHandler, 2, 1, 1, 1, 0, 0xa, null, command);
      if (result != null)
      {
        if (result[0] == 0)
        {
          // Ok, return true
          return true;
        }
        else
          throw new ReaderErrorCodeException(ReaderErrorCode.TransparentErrGeneric);
      }
      else
        throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);

    }

    /// <summary>
    /// Executes the standard command WriteBlock, controlling the behaviour on all details.
    /// Normally you don't need this method.
    /// </summary>
    /// <param name="_commHandler">The communication handler.</param>
    /// <param name="_flags">The tag memory flags. Default: 0x2.</param>
    /// <param name="_blockSize">size of a memory block in BYTEs.</param>
    /// <param name="_blockNum">Block to read, or start block, if _numBytes is GT 0.</param>
    /// <param name="_uid">The tag UID.</param>
    /// <param name="_data">The data to write, If _uid is valid and len(_data) is GT 0, a muliple blocks write is started. In this case _data length must be blocksize*_numBytes resp.</param>
    /// <returns>True if successful.</returns>
    /// <exception cref="ReaderErrorCodeException">An exception is thrown if an error occured.</exception>
    public static bool WriteBlocks(ICommunicationHandler _commHandler, byte _flags, byte _blockSize, byte _blockNum, byte[] _uid, byte[] _data)
    {
      if (_data == null)
        throw new ArgumentNullException("_data");

      // Write layout: {1, flags, block size, block number, UID length 0}. With an 8-byte UID it
      // grows to 13 bytes: index 4 becomes 8 and indexes 5..12 take the UID. Unlike ReadBlocks no
      // count byte follows; the data carry their own length prefix.
      byte[] paramBytes = new byte[] { 0x01, _flags, _blockSize, _blockNum, 0 };
      if (_uid != null && _uid.Length == 8)
      {
        paramBytes = Utils.HelperFunctions.ArrayFunctions.GetCopyWithNewLength(paramBytes, paramBytes.Length + 8);   // Add additional bytes for address mode
        paramBytes[4] = 8;
        paramBytes[5] = _uid[0];
        paramBytes[6] = _uid[1];
        paramBytes[7] = _uid[2];
        paramBytes[8] = _uid[3];
        paramBytes[9] = _uid[4];
        paramBytes[10] = _uid[5];
        paramBytes[11] = _uid[6];
        paramBytes[12] = _uid[7];
      }

      // One length byte precedes the data, so _data must be at most 255 bytes for the prefix to
      // hold its size.
      byte[] dataBytes = new byte[_data.Length + 1];
      dataBytes[0] = (byte)(_data.Length);
      Array.Copy(_data, 0, dataBytes, 1, _data.Length);

      byte[] cmdToSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.ISO15693_RWBlocks, null, paramBytes, dataBytes);
      try
      {
        byte[] result = _commHandler.SendAndReceive(cmdToSend, false); // Do not resend if not ok, because maybe a tag error occured
        if (result != null)
        {
          if (Protocol_3000.GetResultByte(result) == 0)
          {
            return true;
          }
          else if (Protocol_3000.GetResultByte(result) == (int)Protocol_3000.Status.NoTAG)
          {
            // Tag error code occured
            return false;
          }
          else
            throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(result));
        }
      }
      catch (ReaderErrorCodeException ex)
      {
        throw ex;
      }
      catch
      {
      }
      throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
    }

    /// <summary>
    /// Locks a block to an HF tag.
    /// </summary>
    /// <param name="_commHandler">The communication handler.</param>
    /// <param name="_address">The TAG address.</param>
    /// <returns>True if the operation was successful.</returns>
    /// <exception cref="ReaderErrorCodeException">Error while transmitting.</exception>
    public static bool LockBlock(ICommunicationHandler _commHandler, byte _address)
    {
      byte[] addr = new byte[] { _address };
      byte[] cmdToSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.ISO15693_LockBlock, null, addr, null);
      try
      {
        byte[] result = _commHandler.SendAndReceive(cmdToSend, false);
        if (result != null)
        {
          if (Protocol_3000.GetResultByte(result) == 0)
          {
            return true;
          }
          else if (Protocol_3000.GetResultByte(result) == (int)Protocol_3000.Status.NoTAG)
          {
            return false;
          }
          else
            throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(result));
        }
      }
      catch (ReaderErrorCodeException ex)
      {
        throw ex;
      }
      catch
      {
      }
      throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
    }

    /// <summary>
    /// Reads bytes from a tag. This method assures that the requested bytes can be read.
    /// Normally, the ISO15693 tags can read only complete blocks - so you cannot read from offsets which are not at blockboundaries.
    /// This method reads from the memory layer and corrects the differences, so that the request will work in all cases...
    /// </summary>
    /// <param name="_commHandler">The communication handler.</param>
    /// <param name="_UID">The UID of the tag you wish to read or null if the active tag needs to be read. The UID is needed at least if an ComPort is used, because the serial ComPort does not offer any tag auto-detection.</param>
    /// <param name="_from">The begin address.</param>
    /// <param name="_length">The length in bytes to be read.</param>
    /// <returns>The readed data or NULL if no tag was close...</returns>
    public static byte[] ReadBytes(ICommunicationHandler _commHandler, byte[] _UID, int _from, int _length)
    {
      if ((_from < 0) || (_length < 0))
        throw new ArgumentOutOfRangeException("From/Length out of range");

      byte[] returnBytes = new byte[_length];

      byte[] tagBytes;
      try
      {
        tagBytes = ReadUID(_commHandler, out int tagType);        // Hard to say what happens if UID is used at USBReader...
        if (tagBytes == null)
          return null;
        // A given UID must match the tag in the field byte for byte, otherwise ArgumentException.
        // A null or empty UID skips the check.
        if (_UID != null && _UID.Length > 0)
        {
          if (_UID.Length != tagBytes.Length)
            throw new ArgumentException("Wrong UID");
          for (int i = 0; i < _UID.Length; i++)
          {
            if (_UID[i] != tagBytes[i])
              throw new ArgumentException("Wrong UID");
          }
        }

        // Set the correct tag options
        Reader_3000.SetOption(_commHandler, tagType);
        HF_TagInfo tagInfo = new HF_TagInfo(_UID, tagType);

        // Example with 4-byte blocks and _offset 0: _from 6 with _length 5 skips 2 bytes and
        // starts at block 1. Block 1 gives bytes 6-7 and block 2 gives 8-10; its last byte is
        // dropped. bytesRead also counts dropped bytes, which is what ends the loop. With _length
        // 0 one block is still read.
        int bytesToIgnoreAtBeginning = 0;
        if ((_from % tagInfo._iblocklength) != 0)
        {
          bytesToIgnoreAtBeginning = _from % tagInfo._iblocklength;   // Read from the begin of the block
        }

        // Calculate the start block
        _from = (_from / tagInfo._iblocklength) + tagInfo._offset;
        int actBlock = _from;
        int bytesRead = 0;
        // Read the blocks
        do
        {
          // The block number is cast to byte, so only blocks 0..255 are reachable. NoTAG on any
          // block discards the partial data and returns null.
          byte[] block = ReadBlock(_commHandler, (byte)actBlock);

          if (block != null)
          {
            foreach (byte actByte in block)
            {
              if (bytesToIgnoreAtBeginning > 0)
                bytesToIgnoreAtBeginning--;
              else
              {
                if (bytesRead < _length)
                {
                  returnBytes[bytesRead] = actByte;
                }
                bytesRead++;
              }

            }
          }
          else
            return null;
          actBlock++;
        } while (bytesRead < _length);
      }
      catch
      {
        throw;
      }
      return returnBytes;
    }

    /// <summary>
    /// Reads bytes from a tag. This method assures that the requested bytes can be read.
    /// Normally, the ISO15693 tags can read only complete blocks - so you cannot read from offsets which are not at blockboundaries.
    /// This method reads from the memory layer and corrects the differences, so that the request will work in all cases...
    /// </summary>
    /// <param name="_commHandler">The communication handler.</param>
    /// <param name="_UID">The UID of the tag you wish to read or null if the active tag needs to be read. The UID is needed at least if an ComPort is used, because the serial ComPort does not offer any tag auto-detection.</param>
    /// <param name="_from">The begin address.</param>
    /// <param name="_length">The length in bytes to be read.</param>
    /// <returns>The readed data or NULL if no tag was close...</returns>
    public static byte[] ReadBytesAddressed_TransparentHf(ICommunicationHandler _commHandler, byte[] _UID, int _from, int _length)
    {
      if ((_from < 0) || (_length < 0))
        throw new ArgumentOutOfRangeException("From/Length out of range");
      // The UID is required here because every block read puts it into the addressed frame.
      if (_UID == null)
        throw new ArgumentNullException("_UID");
      if (_UID.Length == 0)
        throw new ArgumentException("UID length");

      byte[] returnBytes = new byte[_length];

      byte[] tagBytes;
      try
      {
        tagBytes = ReadUID(_commHandler, out int tagType);        // Hard to say what happens if UID is used at USBReader...
        if (tagBytes == null)
          return null;

        if (_UID.Length != tagBytes.Length)
          throw new ArgumentException("Wrong UID");
        for (int i = 0; i < _UID.Length; i++)
        {
          if (_UID[i] != tagBytes[i])
            throw new ArgumentException("Wrong UID");
        }

        // Set the correct tag options
        Reader_3000.SetOption(_commHandler, tagType);
        HF_TagInfo tagInfo = new HF_TagInfo(_UID, tagType);

        int bytesToIgnoreAtBeginning = 0;
        if ((_from % tagInfo._iblocklength) != 0)
        {
          bytesToIgnoreAtBeginning = _from % tagInfo._iblocklength;   // Read from the begin of the block
        }

        // Calculate the start block
        _from = (_from / tagInfo._iblocklength) + tagInfo._offset;
        int actBlock = _from;
        int bytesRead = 0;
        // Read the blocks
        do
        {
          // Same alignment and skipping as ReadBytes, but each block goes through the addressed
          // transparent read, which throws on a bad status.
          byte[] block = ReadBlockAddressed_TransparentHf(_commHandler, tagType, _UID, (byte)actBlock);

          if (block != null)
          {
            foreach (byte actByte in block)
            {
              if (bytesToIgnoreAtBeginning > 0)
                bytesToIgnoreAtBeginning--;
              else
              {
                if (bytesRead < _length)
                {
                  returnBytes[bytesRead] = actByte;
                }
                bytesRead++;
              }

            }
          }
          else
            return null;
          actBlock++;
        } while (bytesRead < _length);
      }
      catch
      {
        throw;
      }
      return returnBytes;
    }

    /// <summary>
    /// Reads bytes from a tag using the multiple blocks commands.
    /// Mostly, some tags do not offer this functionallity.
    /// This method assures that the requested bytes can be read.
    /// Normally, the ISO15693 tags can read only complete blocks - so you cannot read from offsets which are not at blockboundaries.
    /// This method reads from the memory layer and corrects the differences, so that the request will work in all cases...
    /// </summary>
    /// <param name="_commHandler">The communication handler.</param>
    /// <param name="_UID">The UID of the tag you wish to read or null if the active tag needs to be read. The UID is needed at least if an ComPort is used, because the serial ComPort does not offer any tag auto-detection.</param>
    /// <param name="_from">The begin address.</param>
    /// <param name="_length">The length in bytes to be read.</param>
    /// <returns>The readed data or NULL if no tag was close...</returns>
    public static byte[] ReadBytes_rwBlocks(ICommunicationHandler _commHandler, byte[] _UID, int _from, int _length)
    {
      if ((_from < 0) || (_length < 0))
        throw new ArgumentOutOfRangeException("From/Length out of range");

      byte[] returnBytes = new byte[_length];

      byte[] tagBytes;
      try
      {
        tagBytes = ReadUID(_commHandler, out int tagType);        // Hard to say what happens if UID is used at USBReader...
        if (tagBytes == null)
          return null;
        if (_UID != null && _UID.Length > 0)
        {
          if (_UID.Length != tagBytes.Length)
            throw new ArgumentException("Wrong UID");
          for (int i = 0; i < _UID.Length; i++)
          {
            if (_UID[i] != tagBytes[i])
              throw new ArgumentException("Wrong UID");
          }
        }

        HF_TagInfo tagInfo = new HF_TagInfo(_UID, tagType);

        // Calculate the start block
        byte readFlags = 0;
        switch (tagInfo._itagtype) 
        {
          case 4:
          case 7:
          case 22:
          case 160:
          case 216:
          case 217:
          case 252:
            readFlags = 1;
            break;
        }
        int bytesToIgnoreAtBeginning = 0;
        if ((_from % tagInfo._iblocklength) != 0)
        {
          bytesToIgnoreAtBeginning = _from % tagInfo._iblocklength;   // Read from the begin of the block
        }
        _from = (_from / tagInfo._iblocklength) + tagInfo._offset;

        // Size of read-length must be blocksize-boundary
        int lengthToRead = _length;
        if (bytesToIgnoreAtBeginning != 0)
          lengthToRead += bytesToIgnoreAtBeginning;
        while ((lengthToRead % tagInfo._iblocklength) > 0)
          lengthToRead++;
        // Read the complete block using the rwBlocks mode...
        byte[] result = ReadBlocks(_commHandler, readFlags, (byte)tagInfo._iblocklength, (byte)_from, _UID, (byte)lengthToRead);

        // Copy the bytes to the result
        if (result != null)
        {
          // If the reply is shorter than expected, the unfilled tail of returnBytes stays zero.
          int bytesRead = 0;
          foreach (byte actByte in result)
          {
            if (bytesToIgnoreAtBeginning > 0)
              bytesToIgnoreAtBeginning--;
            else
            {
              if (bytesRead < _length)
              {
                returnBytes[bytesRead] = actByte;
              }
              bytesRead++;
            }
          }
          return returnBytes;
        }
        return null;
      }
      catch
      {
        throw;
      }

    }

    /// <summary>
    /// Writes the bytes to a tag. This method assures that the bytes are written.
    /// Normally, the ISO15693 tags can write only complete blocks - so you cannot write to offsets which are not at blockboundaries.
    /// This method writes to the memory layer and corrects the differences, so that the request will work in all cases...
    /// </summary>
    /// <param name="_commHandler">The communication handler.</param>
    /// <param name="_UID">The UID of the tag you wish to write or null if the avtive tag needs to be read. The UID is needed at least if an ComPort is used, because the serial ComPort does not offer any tag auto-detection.</param>
    /// <param name="_from">The begin address.</param>
    /// <param name="_data">the data.</param>
    /// <param name="_lock">Lock the written blocks.</param>
    /// <returns>True if the write was successful.</returns>
    public static bool WriteBytes(ICommunicationHandler _commHandler, byte[] _UID, int _from, byte[] _data, bool _lock)
    {
      if (_from < 0)
        throw new ArgumentOutOfRangeException("From out of range");
      if (_data == null)
        throw new ArgumentNullException("_data");
      int lengthToWrite = _data.Length;
      byte[] dataToWrite = _data;
      byte[] tagBytes = ReadUID(_commHandler, out int tagType);        // Hard to say what happens if UID is used at USBReader...
      if (tagBytes == null)
        return false;
      if (_UID != null && _UID.Length > 0)
      {
        if (_UID.Length != tagBytes.Length)
          throw new ArgumentException("Wrong UID");
        for (int i = 0; i < _UID.Length; i++)
        {
          if (_UID[i] != tagBytes[i])
            throw new ArgumentException("Wrong UID");
        }
      }
      // Set the correct tag options
      Reader_3000.SetOption(_commHandler, tagType);
      HF_TagInfo tagInfo = new HF_TagInfo(_UID, tagType);
      // Read-modify-write: partial blocks at both ends are filled with the tag's current bytes so
      // that only whole blocks are written. Example with 4-byte blocks: _from 6 with 5 data bytes
      // first reads bytes 4-5, giving 7 bytes from 4. Then toPosition = (7/4 + 1)*4 = 8, so 1 byte
      // is read at 11, and blocks 1 and 2 are written.
      if ((_from % tagInfo._iblocklength) != 0)
      {
        // Is not on a block-start position - so we must fill the beginning of the block
        int fromPosition = (_from / tagInfo._iblocklength) * tagInfo._iblocklength;
        // Each fill read calls ReadUID again, so it re-checks the UID and yields null, and so
        // false, if the tag has left.
        byte[] fillBytes = ReadBytes(_commHandler, _UID, fromPosition, (_from - fromPosition));
        if (fillBytes != null)
        {
          dataToWrite = new byte[fillBytes.Length + _data.Length];
          Array.Copy(fillBytes, 0, dataToWrite, 0, fillBytes.Length);
          Array.Copy(_data, 0, dataToWrite, fillBytes.Length, _data.Length);
          lengthToWrite = dataToWrite.Length;
          _from = fromPosition;
        }
        else
          return false;
      }

      if ((lengthToWrite % tagInfo._iblocklength) != 0)
      {
        // We must fill up the last bytes
        int toPosition = ((lengthToWrite / tagInfo._iblocklength) + 1) * tagInfo._iblocklength;
        int lengthOfFillBytes = toPosition - lengthToWrite;
        // _from already points at the block start here, so _from + lengthToWrite is the first byte
        // after the data.
        byte[] fillBytes = ReadBytes(_commHandler, _UID, (_from + lengthToWrite), lengthOfFillBytes);
        if (fillBytes != null)
        {
          byte[] allBytes = new byte[toPosition];
          Array.Copy(dataToWrite, 0, allBytes, 0, dataToWrite.Length);
          Array.Copy(fillBytes, 0, allBytes, dataToWrite.Length, fillBytes.Length);
          dataToWrite = allBytes;
          lengthToWrite = toPosition;
        }
        else
          return false;
      }

      // O.k. - we have the data to write aligned prpoperly - so do the writes...
      _from = (_from / tagInfo._iblocklength) + tagInfo._offset;        // Block where to start
      int startBlock = _from;
      int bytesWritten = 0;
      // After alignment dataToWrite is a whole number of blocks. The zero padding only applies
      // when _data is empty on a block boundary; the do-while then writes one block of zeros.
      byte[] block = new byte[tagInfo._iblocklength];
      do
      {
        for (int i = 0; i < block.Length; i++)
        {
          if (bytesWritten < dataToWrite.Length)
            block[i] = dataToWrite[bytesWritten];
          else
            block[i] = 0x00;
          bytesWritten++;
        }
        // A false return stops here but leaves earlier blocks written and locked. LockBlock's
        // result is not checked; only a reader error from it leaves the method.
        if (!WriteBlock(_commHandler, (byte)startBlock, block))
          return false;
        if (_lock)
          LockBlock(_commHandler, (byte)startBlock);

        startBlock++;
      } while (bytesWritten < lengthToWrite);


      return true;
    }

    /// <summary>
    /// Writes the bytes to a tag in addressed mode. This method assures that the bytes are written.
    /// Normally, the ISO15693 tags can write only complete blocks - so you cannot write to offsets which are not at blockboundaries.
    /// This method writes to the memory layer and corrects the differences, so that the request will work in all cases...
    /// </summary>
    /// <param name="_commHandler">The communication handler.</param>
    /// <param name="_UID">The UID of the tag you wish to write.</param>
    /// <param name="_from">The begin address.</param>
    /// <param name="_data">the data.</param>
    /// <param name="_lock">Lock the written blocks.</param>
    /// <returns>True if the write was successful.</returns>
    public static bool WriteBytesAddressed_TransparentHf(ICommunicationHandler _commHandler, byte[] _UID, int _from, byte[] _data, bool _lock)
    {
      if (_from < 0)
        throw new ArgumentOutOfRangeException("From out of range");
      if (_UID == null)
        throw new ArgumentNullException("_UID");
      if (_UID.Length == 0)
        throw new ArgumentException("UID length");
      if (_data == null)
        throw new ArgumentNullException("_data");
      int lengthToWrite = _data.Length;
      byte[] dataToWrite = _data;
      byte[] tagBytes = ReadUID(_commHandler, out int tagType);        // Hard to say what happens if UID is used at USBReader...
      if (tagBytes == null)
        return false;
      if (_UID.Length != tagBytes.Length)
        throw new ArgumentException("Wrong UID");
      for (int i = 0; i < _UID.Length; i++)
      {
        if (_UID[i] != tagBytes[i])
          throw new ArgumentException("Wrong UID");
      }
      // Set the correct tag options
      Reader_3000.SetOption(_commHandler, tagType);
      HF_TagInfo tagInfo = new HF_TagInfo(_UID, tagType);
      if ((_from % tagInfo._iblocklength) != 0)
      {
        // Is not on a block-start position - so we must fill the beginning of the block
        int fromPosition = (_from / tagInfo._iblocklength) * tagInfo._iblocklength;
        // Fill bytes come from the addressed read, so they are taken from the same UID that is
        // written.
        byte[] fillBytes = ReadBytesAddressed_TransparentHf(_commHandler, _UID, fromPosition, (_from - fromPosition));
        if (fillBytes != null)
        {
          dataToWrite = new byte[fillBytes.Length + _data.Length];
          Array.Copy(fillBytes, 0, dataToWrite, 0, fillBytes.Length);
          Array.Copy(_data, 0, dataToWrite, fillBytes.Length, _data.Length);
          lengthToWrite = dataToWrite.Length;
          _from = fromPosition;
        }
        else
          return false;
      }

      if ((lengthToWrite % tagInfo._iblocklength) != 0)
      {
        // We must fill up the last bytes
        int toPosition = ((lengthToWrite / tagInfo._iblocklength) + 1) * tagInfo._iblocklength;
        int lengthOfFillBytes = toPosition - lengthToWrite;
        byte[] fillBytes = ReadBytesAddressed_TransparentHf(_commHandler, _UID, (_from + lengthToWrite), lengthOfFillBytes);
        if (fillBytes != null)
        {
          byte[] allBytes = new byte[toPosition];
          Array.Copy(dataToWrite, 0, allBytes, 0, dataToWrite.Length);
          Array.Copy(fillBytes, 0, allBytes, dataToWrite.Length, fillBytes.Length);
          dataToWrite = allBytes;
          lengthToWrite = toPosition;
        }
        else
          return false;
      }

      // O.k. - we have the data to write aligned prpoperly - so do the writes...
      _from = (_from / tagInfo._iblocklength) + tagInfo._offset;        // Block where to start
      int startBlock = _from;
      int bytesWritten = 0;
      byte[] block = new byte[tagInfo._iblocklength];
      do
      {
        for (int i = 0; i < block.Length; i++)
        {
          if (bytesWritten < dataToWrite.Length)
            block[i] = dataToWrite[bytesWritten];
          else
            block[i] = 0x00;
          bytesWritten++;
        }
        // This call returns true or throws, so write failures leave the method as exceptions
        // rather than false.
        if (!WriteBlockAddressed_TransparentHf(_commHandler, tagType, _UID, (byte)startBlock, block))
          return false;
        if (_lock)
          LockBlock(_commHandler, (byte)startBlock);

        startBlock++;
      } while (bytesWritten < lengthToWrite);


      return true;
    }
    /// <summary>
    /// Write bytes to a tag using the multiple blocks commands.
    /// Mostly, some tags do not offer this functionallity.
    /// This method assures that the bytes are written.
    /// Normally, the ISO15693 tags can write only complete blocks - so you cannot write to offsets which are not at blockboundaries.
    /// This method writes to the memory layer and corrects the differences, so that the request will work in all cases...
    /// </summary>
    /// <param name="_commHandler">The communication handler.</param>
    /// <param name="_UID">The UID of the tag you wish to write or null if the avtive tag needs to be read. The UID is needed at least if an ComPort is used, because the serial ComPort does not offer any tag auto-detection.</param>
    /// <param name="_from">The begin address.</param>
    /// <param name="_data">the data.</param>
    /// <returns>True if the write was successful.</returns>
    public static bool WriteBytes_rwBlocks(ICommunicationHandler _commHandler, byte[] _UID, int _from, byte[] _data)
    {
      if (_from < 0)
        throw new ArgumentOutOfRangeException("From out of range");
      if (_data == null)
        throw new ArgumentNullException("_data");

      int lengthToWrite = _data.Length;
      byte[] dataToWrite = _data;
      byte[] tagBytes = ReadUID(_commHandler, out int tagType);        // Hard to say what happens if UID is used at USBReader...
      if (tagBytes == null)
        return false;
      if (_UID != null && _UID.Length > 0)
      {
        if (_UID.Length != tagBytes.Length)
          throw new ArgumentException("Wrong UID");
        for (int i = 0; i < _UID.Length; i++)
        {
          if (_UID[i] != tagBytes[i])
            throw new ArgumentException("Wrong UID");
        }
      }

      HF_TagInfo tagInfo = new HF_TagInfo(_UID, tagType);
      if ((_from % tagInfo._iblocklength) != 0)
      {
        // Is not on a block-start position - so we must fill the beginning of the block
        int fromPosition = (_from / tagInfo._iblocklength) * tagInfo._iblocklength;
        byte[] fillBytes = ReadBytes_rwBlocks(_commHandler, _UID, fromPosition, (_from - fromPosition));
        if (fillBytes != null)
        {
          dataToWrite = new byte[fillBytes.Length + _data.Length];
          Array.Copy(fillBytes, 0, dataToWrite, 0, fillBytes.Length);
          Array.Copy(_data, 0, dataToWrite, fillBytes.Length, _data.Length);
          lengthToWrite = dataToWrite.Length;
          _from = fromPosition;
        }
        else
          return false;
      }

      if ((lengthToWrite % tagInfo._iblocklength) != 0)
      {
        // We must fill up the last bytes
        int toPosition = ((lengthToWrite / tagInfo._iblocklength) + 1) * tagInfo._iblocklength;
        int lengthOfFillBytes = toPosition - lengthToWrite;
        byte[] fillBytes = ReadBytes_rwBlocks(_commHandler, _UID, (_from + lengthToWrite), lengthOfFillBytes);
        if (fillBytes != null)
        {
          byte[] allBytes = new byte[toPosition];
          Array.Copy(dataToWrite, 0, allBytes, 0, dataToWrite.Length);
          Array.Copy(fillBytes, 0, allBytes, dataToWrite.Length, fillBytes.Length);
          dataToWrite = allBytes;
          lengthToWrite = toPosition;
        }
        else
          return false;
      }

      // O.k. - we have the data to write aligned properly - so do the writes...
      _from = (_from / tagInfo._iblocklength) + tagInfo._offset;        // Block where to start
      // All aligned blocks go out in one WriteBlocks call with flags 0x2. Its one-byte length
      // prefix limits the aligned data to 255 bytes. A NoTAG status yields false.
      return WriteBlocks(_commHandler, 0x2, (byte)tagInfo._iblocklength, (byte)_from, _UID, dataToWrite);

    }

  }
}
