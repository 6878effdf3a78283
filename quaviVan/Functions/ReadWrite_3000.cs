using System;
using System.Linq;
using quaviVan.Utils;
using quaviVan.Functions.SubFunctions;
using System.Collections.Generic;
using quaviVan.Interfaces;
using quaviVan.Communication;
using quaviVan.Utils.Definitions;
using quaviVan.Utils.HelperFunctions;
using quaviVan.Utils.NFC;
using quaviVan.Utils.NFC.TLV_Blocks;
using quaviVan.Utils.NFC.CCBlocks;

namespace quaviVan.Functions
{
    /// <summary>
    /// Static functions for standard v3.000 ReadWrite actions
    /// </summary>
    public class ReadWrite_3000
    {
        #region READ FUNCTIONS

        #region HF Read

        /// <summary>
        /// Reads bytes using a seleced ID (hex string) from transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_systemMask">The <see cref="SystemMask"/> mask</param>
        /// <param name="_IDhex">the transponders id to address as hex string</param>
        /// <param name="_from">read from block</param>
        /// <param name="_length">read this many bytes</param>
        /// <param name="_maxReadTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>The bytes on success; otherwise null.</returns>
        public static byte[] ReadBytes_HF(ICommunicationHandler _commHandler, uint _systemMask, string _IDhex, int _from, int _length, int _maxReadTimeMs = 1000)
        {
            // The ID is converted here, and the byte overload does the range check and the retry
            // loop.
            return ReadBytes_HF(_commHandler, _systemMask, HexConverter.ToByteArray(_IDhex), _from, _length, _maxReadTimeMs);
        }
        /// <summary>
        /// Reads bytes using a seleced ID (byte array) from transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_systemMask">The <see cref="SystemMask"/> mask</param>
        /// <param name="_ID">the transponders id to address</param>
        /// <param name="_from">read from block</param>
        /// <param name="_length">read this many bytes</param>
        /// <param name="_maxReadTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>The bytes on success; otherwise null.</returns>
        public static byte[] ReadBytes_HF(ICommunicationHandler _commHandler, uint _systemMask, byte[] _ID, int _from, int _length, int _maxReadTimeMs = 1000)
        {
            // Negative offsets or lengths are rejected. A zero length passes through to the
            // protocol readers.
            if (_from < 0 || _length < 0)
                throw new ArgumentOutOfRangeException();

            // The deadline counts from here. With the default 1000 ms and 10 bytes, the window is
            // 1000 + 100 * (10 / 4) = 1200 ms, since integer division drops the remainder.
            DateTime start = DateTime.Now;

            // calculate maxread time: increase 100ms per 4 bytes to read
            int maxReadTimeMs = _maxReadTimeMs + (100 * (_length / 4));

            byte[] response;
            // As a do-while, every enabled protocol is tried at least once even with a zero or
            // negative window. Passes then repeat with no pause until the deadline.
            do
            {
                #region ISO15693, raw

                // Order matters: the first non-null response wins, so a tag answering several
                // protocols is read through the earliest enabled branch. The transparent and Type
                // 5 paths sit under the ISO15693 bit and are never tried when that bit is clear.
                if ((_systemMask & (int)SystemMask.ISO15693) != 0)
                {
                    // IEC1443 (e.g. my-d)
                    if ((_systemMask & (int)SystemMask.ISO14443) != 0)
                    {
                        response = ISO15693_3000.ReadBytesAddressed_TransparentHf(_commHandler, _ID, _from, _length);
                        if (response != null)
                            return response;
                    }

                    // Type 5 tag (e.g. my-d)
                    if ((_systemMask & (int)SystemMask.TYPE5) != 0)
                    {
                        response = ISO15693_3000.ReadBytes_rwBlocks(_commHandler, _ID, _from, _length);
                        if (response != null)
                            return response;
                    }

                    // raw iso 15693
                    response = ISO15693_3000.ReadBytes(_commHandler, _ID, _from, _length);
                    if (response != null)
                        return response;
                }
                #endregion

                #region iIDL

                if ((_systemMask & (int)SystemMask.iIDL) != 0)
                {
                    response = iIDL_3000.ReadBytes(_commHandler, _ID, _from, _length);
                    if (response != null)
                        return response;
                }
                #endregion

                #region iIDG

                if ((_systemMask & (int)SystemMask.iIDG) != 0)
                {
                    // The iIDG and PicoPass readers get a fixed transponder format rather than one
                    // taken from the mask.
                    response = iIDG_3000.ReadBytes(_commHandler, _ID, _from, _length, (uint)HFTransponderFormat.HILO_PROX);
                    if (response != null)
                        return response;
                }
                #endregion

                #region PicoPass

                if ((_systemMask & (int)SystemMask.PicoPass) != 0)
                {
                    response = PICO_3000.ReadBytes(_commHandler, _ID, _from, _length, (uint)HFTransponderFormat.PICO);
                    if (response != null)
                        return response;
                }
                #endregion

                #region iso 14443 type A

                if ((_systemMask & (int)SystemMask.ISO14443A) != 0)
                {
                    response = ISO14443A_3000.ReadBytes(_commHandler, _ID, _from, _length);
                    if (response != null)
                        return response;
                }
                #endregion

                #region iso 14443 type B

                if ((_systemMask & (int)SystemMask.ISO14443B) != 0)
                {
                    response = ISO14443B_3000.ReadBytes(_commHandler, _ID, _from, _length);
                    if (response != null)
                        return response;
                }
                #endregion

            } while ((DateTime.Now - start).TotalMilliseconds < maxReadTimeMs);
            // Null comes back only after the window has passed. Exceptions from the protocol
            // readers are not caught here and leave the method at once.
            return null;
        }
        #endregion

        #region HF Write

        /// <summary>
        /// Writes bytes using a seleced ID (hex string) from transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_systemMask">The <see cref="SystemMask"/> mask</param>
        /// <param name="_IDhex">the transponders id to address as hex string</param>
        /// <param name="_from">writing starts at this address</param>
        /// <param name="_dataHex">write this hex string to the transponder</param>
        /// <param name="_lock">if set to true the written data will be locked permanently</param>
        /// <param name="_maxWriteTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>success</returns>
        public static bool WriteBytes_HF(ICommunicationHandler _commHandler, uint _systemMask, string _IDhex, int _from, string _dataHex, bool _lock, int _maxWriteTimeMs = 1000)
        {
            return WriteBytes_HF(_commHandler, _systemMask, _IDhex, _from, HexConverter.ToByteArray(_dataHex), _lock, _maxWriteTimeMs);
        }
        /// <summary>
        /// Writes bytes using a seleced ID (hex string) from transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_systemMask">The <see cref="SystemMask"/> mask</param>
        /// <param name="_IDhex">the transponders id to address as hex string</param>
        /// <param name="_from">writing starts at this address</param>
        /// <param name="_data">write this byte array to the transponder</param>
        /// <param name="_lock">if set to true the written data will be locked permanently</param>
        /// <param name="_maxWriteTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>success</returns>
        public static bool WriteBytes_HF(ICommunicationHandler _commHandler, uint _systemMask, string _IDhex, int _from, byte[] _data, bool _lock, int _maxWriteTimeMs = 1000)
        {
            // Both hex overloads end in the byte array overload, which checks the arguments and
            // runs the retry loop.
            return WriteBytes_HF(_commHandler, _systemMask, HexConverter.ToByteArray(_IDhex), _from, _data, _lock, _maxWriteTimeMs);
        }
        /// <summary>
        /// Writes bytes using a seleced ID (byte array) from transponder
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_systemMask">The <see cref="SystemMask"/> mask</param>
        /// <param name="_ID">the transponders id to address as hex string</param>
        /// <param name="_from">writing starts at this address</param>
        /// <param name="_data">write this byte array to the transponder</param>
        /// <param name="_lock">if set to true the written data will be locked permanently</param>
        /// <param name="_maxWriteTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>success</returns>
        public static bool WriteBytes_HF(ICommunicationHandler _commHandler, uint _systemMask, byte[] _ID, int _from, byte[] _data, bool _lock, int _maxWriteTimeMs = 1000)
        {
            // _ID is not checked here and goes to the protocol writers as is.
            if (_from < 0)
                throw new ArgumentOutOfRangeException("From out of range");
            if (_data == null)
                throw new ArgumentNullException("_data");

            // For example, the default 1000 ms with 8 data bytes gives 1000 + 100 * 2 = 1200 ms.
            // An empty array adds nothing.
            DateTime start = DateTime.Now;

            // calculate max write time: increase 100ms per 4 bytes to write
            int maxWriteTimeMs = _maxWriteTimeMs + (100 * (_data.Length / 4));
            
            // This follows the same pattern as reading: at least one full pass, then immediate
            // repeats until the deadline. The first writer that reports true ends the search.
            do
            {
                #region ISO15693, raw

                // With _lock set, the Type 5 path is skipped and the request falls through to the
                // raw ISO15693 write, which receives the lock flag.
                if ((_systemMask & (int)SystemMask.ISO15693) != 0)
                {
                    // IEC1443 (e.g. my-d)
                    if ((_systemMask & (int)SystemMask.ISO14443) != 0)
                    {
                        if (ISO15693_3000.WriteBytesAddressed_TransparentHf(_commHandler, _ID, _from, _data, _lock))
                            return true;
                    }

                    // Type 5 tag (e.g. my-d)
                    if ((_systemMask & (int)SystemMask.TYPE5) != 0)
                    {
                        // no lock for type5!!!
                        if (!_lock && ISO15693_3000.WriteBytes_rwBlocks(_commHandler, _ID, _from, _data))
                            return true;
                    }

                    // raw iso 15693
                    if (ISO15693_3000.WriteBytes(_commHandler, _ID, _from, _data, _lock))
                        return true;
                }
                #endregion

                #region iIDG

                if ((_systemMask & (int)SystemMask.iIDG) != 0)
                {
                    if (iIDG_3000.WriteBytes(_commHandler, _ID, _from, _data, _lock, (uint)HFTransponderFormat.HILO_PROX))
                        return true;
                }
                #endregion

                #region PicoPass

                if ((_systemMask & (int)SystemMask.PicoPass) != 0)
                {
                    if (PICO_3000.WriteBytes(_commHandler, _ID, _from, _data, _lock, (uint)HFTransponderFormat.PICO))
                        return true;
                }
                #endregion

                #region iso 14443 type A

                if ((_systemMask & (int)SystemMask.ISO14443A) != 0)
                {
                    if (ISO14443A_3000.WriteBytes(_commHandler, _ID, _from, _data, _lock))
                        return true;
                }
                #endregion

                #region iso 14443 type B

                if ((_systemMask & (int)SystemMask.ISO14443B) != 0)
                {
                    if (ISO14443B_3000.WriteBytes(_commHandler, _ID, _from, _data, _lock))
                        return true;
                }
                #endregion

            } while ((DateTime.Now - start).TotalMilliseconds < maxWriteTimeMs);
            // False comes back only after the window has passed. Writer exceptions are not caught
            // and go to the caller.
            return false;
        }
        #endregion 

        #region TLV HF Read
        /// <summary>
        /// Reads the NFC TLV Memory Structure from a selected transponder (hex string)
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_systemMask">The <see cref="SystemMask"/> mask</param>
        /// <param name="_IDhex">the transponders id as hex string</param>
        /// <param name="_maxReadTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>the TLV blocks on success; otherwise null</returns>
        public static NfcTLV[] ReadNfcMemoryStructure(ICommunicationHandler _commHandler, uint _systemMask, string _IDhex, int _maxReadTimeMs = 1000)
        {
            return ReadNfcMemoryStructure(_commHandler, _systemMask, HexConverter.ToByteArray(_IDhex), _maxReadTimeMs);
        }
        /// <summary>
        /// Reads the NFC TLV Memory Structure from a selected transponder (byte array)
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_systemMask">The <see cref="SystemMask"/> mask</param>
        /// <param name="_ID">the transponders id as byte array</param>
        /// <param name="_maxReadTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>the TLV blocks on success; otherwise null</returns>
        public static NfcTLV[] ReadNfcMemoryStructure(ICommunicationHandler _commHandler, uint _systemMask, byte[] _ID, int _maxReadTimeMs = 1000)
        {
            // Unlike ReadBytes_HF, the window starts at _maxReadTimeMs with no up-front extension.
            // It grows inside the read loops, so a long structure pushes the deadline out while it
            // is being read.
            DateTime start = DateTime.Now;

            List<byte> memoryContents = new List<byte>();
            CCBlock_Base cc_block;
            int numBytesToRead;

            // Only the ISO15693 and ISO14443A bits matter here. Type 5 is tried first, and Type 2
            // is tried only when the Type 5 attempt did not return.
            do
            {
                // NOTE: NFC TLV STRUCTURE IS ONLY SUPPORTED BY TYPE 5 TRANSPONDERS AND TYPE 2(NFC) TRANSPONDERS!
                #region Type 5
                if ((_systemMask & (int)SystemMask.ISO15693) != 0)
                {
                    // Any exception inside is swallowed, and the pass moves on to Type 2 or the
                    // next retry.
                    try
                    {
                        // 1. read CC Block for first 4 blocks
                        cc_block = new CCblock_NfcType5(ISO15693_3000.ReadBytes(_commHandler, _ID, 0, 4));
                        if (cc_block != null)
                        {
                            // clear memory contents
                            memoryContents.Clear();

                            // The buffer is cleared just above so a retried pass starts empty. It
                            // then holds memory from byte 0, CC included, because each read starts
                            // at the current buffer length.
                            numBytesToRead = NfcTlvFunctions.GetNumBytesStillToRead(cc_block, memoryContents.ToArray());
                            // Each update adds 100 ms per 4 bytes still to read; for example, 40
                            // bytes left adds 1000 ms. A null read makes AddRange throw, and the
                            // whole structure is read again on the next pass.
                            while (numBytesToRead > 0)
                            {
                                // read as much as possible at a time
                                memoryContents.AddRange(ISO15693_3000.ReadBytes(_commHandler, _ID, memoryContents.Count, numBytesToRead));

                                // update numBytesToRead
                                numBytesToRead = NfcTlvFunctions.GetNumBytesStillToRead(cc_block, memoryContents.ToArray());

                                // increase maxReadTime since we are reading more than 4 bytes at a time...
                                _maxReadTimeMs += (100 * (numBytesToRead / 4));
                            }

                            return NfcTLV.GetTlvList(memoryContents.ToArray());
                        }
                    }
                    catch
                    {

                    }
                }
                #endregion

                #region Type 2 (NFC)
                if ((_systemMask & (int)SystemMask.ISO14443A) != 0)
                {
                    try
                    {
                        // Type 2 needs a select before the block reads.
                        if (ISO14443A_3000.Select(_commHandler, _ID))
                        {
                            // 1. read CC block for first 4 pages
                            cc_block = new CCblock_NfcType2(ISO14443A_3000.SelectedReadBlocks(_commHandler, 0x3));
                            if (cc_block != null)
                            {
                                // clear memory contents
                                memoryContents.Clear();

                                // Here the buffer starts at page 4, after the CC read from page 3,
                                // so unlike the Type 5 buffer it holds no CC bytes.
                                numBytesToRead = NfcTlvFunctions.GetNumBytesStillToRead(cc_block, memoryContents.ToArray());
                                byte pageToReadFrom = 0x4;
                                // Time grows more slowly than for Type 5, at 100 ms per 16 bytes;
                                // for example, 64 bytes left adds 400 ms.
                                while (numBytesToRead > 0)
                                {
                                    // read as much as possible at a time
                                    byte[] response = ISO14443A_3000.SelectedReadBlocks(_commHandler, pageToReadFrom);
                                    memoryContents.AddRange(response);
                                    // Advances by the pages actually returned; for example, 16
                                    // bytes move on 4 pages. The counter is a byte, so it wraps to
                                    // 0 after page 255.
                                    pageToReadFrom += ((byte)(response.Length / 4));

                                    // update numBytesToRead
                                    numBytesToRead = NfcTlvFunctions.GetNumBytesStillToRead(cc_block, memoryContents.ToArray());

                                    // increase maxReadTime since we are reading more than 4 bytes at a time...
                                    _maxReadTimeMs += (100 * (numBytesToRead / 16));
                                }

                                return NfcTLV.GetTlvList(memoryContents.ToArray());
                            }
                        }
                    }
                    catch
                    {

                    }
                }
                #endregion

            } while ((DateTime.Now - start).TotalMilliseconds < _maxReadTimeMs);
            // Null means neither type gave a structure before the deadline, which includes a mask
            // with neither bit set.
            return null;
        }
        /// <summary>
        /// Reads the first NDEF message from a selected transponder (hex string)
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_systemMask">The <see cref="SystemMask"/> mask</param>
        /// <param name="_IDhex">the transponders id as hex string</param>
        /// <param name="_maxReadTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>the first NDEF message on success; otherwise null</returns>
        public static NdefMessageTlv ReadNdefMessage(ICommunicationHandler _commHandler, uint _systemMask, string _IDhex, int _maxReadTimeMs = 1000)
        {
            return ReadNdefMessage(_commHandler, _systemMask, HexConverter.ToByteArray(_IDhex), _maxReadTimeMs);
        }
        /// <summary>
        /// Reads the first NDEF message from a selected transponder (byte array)
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_systemMask">The <see cref="SystemMask"/> mask</param>
        /// <param name="_ID">the transponders id as byte array</param>
        /// <param name="_maxReadTimeMs">retry until timeout if transponder could not be accessed at time</param>
        /// <returns>the first NDEF message on success; otherwise null</returns>
        public static NdefMessageTlv ReadNdefMessage(ICommunicationHandler _commHandler, uint _systemMask, byte[] _ID, int _maxReadTimeMs = 1000)
        {
            // The same timeout covers the whole structure read. Only the first NDEF message TLV is
            // returned, and null means either no structure or no NDEF TLV in it.
            NfcTLV[] nfcMemoryStructure = ReadNfcMemoryStructure(_commHandler, _systemMask, _ID, _maxReadTimeMs);
            if (nfcMemoryStructure != null)
            {
                foreach (NfcTLV tlv in nfcMemoryStructure)
                {
                    if (tlv.IsNdefMessageTLV)
                        return new NdefMessageTlv(tlv.ToByteArray());
                }
            }
            return null;
        }
        #endregion

        #endregion
    }
}
