// Stand-in for the reader hardware: the tags in the simulated reader's field and their memory.
using System;
using System.Collections.Generic;

namespace ReaderSimulator
{
    /// <summary>
    /// ISO15693 (HF) tag with block memory
    /// </summary>
    internal class Iso15693Tag
    {
        /// <summary>
        /// UID in the byte order the reader sends it: least significant byte first, [6] = IC manufacturer, [7] = 0xE0
        /// </summary>
        internal byte[] Uid { get; private set; }

        /// <summary>
        /// Bytes per block
        /// </summary>
        internal int BlockSize { get; private set; }

        private readonly byte[] mMemory;

        /// <summary>
        /// Creates a tag; memory byte i starts with the value i (mod 256)
        /// </summary>
        /// <param name="_uid">UID, reader byte order</param>
        /// <param name="_blockSize">Bytes per block</param>
        /// <param name="_blockCount">Number of blocks</param>
        internal Iso15693Tag(byte[] _uid, int _blockSize, int _blockCount)
        {
            Uid = _uid;
            BlockSize = _blockSize;
            mMemory = new byte[_blockSize * _blockCount];
            for (int i = 0; i < mMemory.Length; i++)
            {
                mMemory[i] = (byte)i;
            }
        }

        /// <summary>
        /// The default HF tag: NXP I-Code SLI (UID E0 04 01 00 12 34 56 78), 28 blocks of 4 bytes.
        /// The library's HF_TagInfo.IdentifyTagISO15693Type finds tag type 0x04 from it.
        /// </summary>
        /// <returns>The tag</returns>
        internal static Iso15693Tag CreateDefault()
        {
            return new Iso15693Tag(new byte[] { 0x78, 0x56, 0x34, 0x12, 0x00, 0x01, 0x04, 0xE0 }, 4, 28);
        }

        /// <summary>
        /// Reads bytes starting at a block
        /// </summary>
        /// <param name="_block">First block</param>
        /// <param name="_count">Number of bytes</param>
        /// <returns>The bytes, or null if they are not all inside the memory</returns>
        internal byte[] Read(int _block, int _count)
        {
            int start = _block * BlockSize;
            if (_count < 0 || start + _count > mMemory.Length)
            {
                return null;
            }
            byte[] bytes = new byte[_count];
            Array.Copy(mMemory, start, bytes, 0, _count);
            return bytes;
        }

        /// <summary>
        /// Writes bytes starting at a block
        /// </summary>
        /// <param name="_block">First block</param>
        /// <param name="_data">Bytes holding the data</param>
        /// <param name="_offset">Index of the data in _data</param>
        /// <param name="_count">Number of bytes</param>
        /// <returns>False if they are not all inside the memory (nothing written then)</returns>
        internal bool Write(int _block, byte[] _data, int _offset, int _count)
        {
            int start = _block * BlockSize;
            if (_count < 0 || start + _count > mMemory.Length || _offset + _count > _data.Length)
            {
                return false;
            }
            Array.Copy(_data, _offset, mMemory, start, _count);
            return true;
        }
    }

    /// <summary>
    /// EPC Class 1 Gen 2 (UHF) tag with its four memory banks, the antenna it is seen on and its RSSI
    /// </summary>
    internal class EpcTag
    {
        /// <summary>
        /// Memory bank numbers
        /// </summary>
        internal const int BANK_RESERVED = 0, BANK_EPC = 1, BANK_TID = 2, BANK_USER = 3;

        /// <summary>
        /// Antenna number the reader sees the tag on
        /// </summary>
        internal byte Antenna { get; private set; }

        /// <summary>
        /// RSSI in dBm
        /// </summary>
        internal sbyte Rssi { get; private set; }

        private readonly byte[][] mBanks;

        /// <summary>
        /// Creates a tag. EPC bank: StoredCRC (2 bytes, not kept up to date), PC (2 bytes, EPC length in its upper 5 bits), EPC.
        /// User memory byte i starts with the value i (mod 256).
        /// </summary>
        /// <param name="_epc">EPC (even number of bytes)</param>
        /// <param name="_tid">TID bank contents</param>
        /// <param name="_userBytes">Size of the user bank in bytes</param>
        /// <param name="_antenna">Antenna number</param>
        /// <param name="_rssi">RSSI in dBm</param>
        internal EpcTag(byte[] _epc, byte[] _tid, int _userBytes, byte _antenna, sbyte _rssi)
        {
            Antenna = _antenna;
            Rssi = _rssi;

            byte[] epcBank = new byte[4 + _epc.Length];
            epcBank[2] = (byte)((_epc.Length / 2) << 3);
            Array.Copy(_epc, 0, epcBank, 4, _epc.Length);

            byte[] userBank = new byte[_userBytes];
            for (int i = 0; i < userBank.Length; i++)
            {
                userBank[i] = (byte)i;
            }

            mBanks = new byte[][] { new byte[8], epcBank, _tid, userBank };
        }

        /// <summary>
        /// The default UHF field: three tags with 96 bit EPCs on antennas 0 and 1, RSSI -48, -61 and -55 dBm, 128 bytes user memory each
        /// </summary>
        /// <returns>The tags</returns>
        internal static List<EpcTag> CreateDefaults()
        {
            return new List<EpcTag>
            {
                new EpcTag(new byte[] { 0x30, 0x08, 0x33, 0xB2, 0xDD, 0xD9, 0x01, 0x40, 0x00, 0x00, 0x00, 0x01 },
                           new byte[] { 0xE2, 0x80, 0x11, 0x05, 0x20, 0x00, 0x4A, 0x10, 0x00, 0x00, 0x00, 0x01 }, 128, 0, -48),
                new EpcTag(new byte[] { 0x30, 0x08, 0x33, 0xB2, 0xDD, 0xD9, 0x01, 0x40, 0x00, 0x00, 0x00, 0x02 },
                           new byte[] { 0xE2, 0x80, 0x11, 0x05, 0x20, 0x00, 0x4A, 0x10, 0x00, 0x00, 0x00, 0x02 }, 128, 1, -61),
                new EpcTag(new byte[] { 0xE2, 0x00, 0x34, 0x12, 0x01, 0x30, 0xF4, 0x00, 0x0A, 0x8B, 0x6C, 0x21 },
                           new byte[] { 0xE2, 0x80, 0x11, 0x05, 0x20, 0x00, 0x4A, 0x10, 0x00, 0x00, 0x00, 0x03 }, 128, 1, -55)
            };
        }

        /// <summary>
        /// PC word (2 bytes) from the EPC bank
        /// </summary>
        /// <returns>PC bytes</returns>
        internal byte[] GetPc()
        {
            return new byte[] { mBanks[BANK_EPC][2], mBanks[BANK_EPC][3] };
        }

        /// <summary>
        /// EPC from the EPC bank, as long as the PC says (at most up to the end of the bank)
        /// </summary>
        /// <returns>EPC bytes</returns>
        internal byte[] GetEpc()
        {
            int length = Math.Min((mBanks[BANK_EPC][2] >> 3) * 2, mBanks[BANK_EPC].Length - 4);
            byte[] epc = new byte[length];
            Array.Copy(mBanks[BANK_EPC], 4, epc, 0, length);
            return epc;
        }

        /// <summary>
        /// Checks whether the bytes are this tag's EPC
        /// </summary>
        /// <param name="_epc">EPC bytes</param>
        /// <returns>True if they are</returns>
        internal bool HasEpc(byte[] _epc)
        {
            byte[] epc = GetEpc();
            if (_epc.Length != epc.Length)
            {
                return false;
            }
            for (int i = 0; i < epc.Length; i++)
            {
                if (_epc[i] != epc[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads words from a memory bank
        /// </summary>
        /// <param name="_bank">Bank number</param>
        /// <param name="_wordAddress">First word</param>
        /// <param name="_wordCount">Number of words</param>
        /// <returns>The bytes, or null if the bank does not exist or the words are not all inside it</returns>
        internal byte[] ReadWords(int _bank, int _wordAddress, int _wordCount)
        {
            if (_bank < 0 || _bank >= mBanks.Length || (_wordAddress + _wordCount) * 2 > mBanks[_bank].Length)
            {
                return null;
            }
            byte[] bytes = new byte[_wordCount * 2];
            Array.Copy(mBanks[_bank], _wordAddress * 2, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Writes one word into a memory bank (a write into the EPC bank changes PC or EPC)
        /// </summary>
        /// <param name="_bank">Bank number</param>
        /// <param name="_wordAddress">Word address</param>
        /// <param name="_high">High byte</param>
        /// <param name="_low">Low byte</param>
        /// <returns>False if the bank does not exist or the word is outside it</returns>
        internal bool WriteWord(int _bank, int _wordAddress, byte _high, byte _low)
        {
            if (_bank < 0 || _bank >= mBanks.Length || (_wordAddress + 1) * 2 > mBanks[_bank].Length)
            {
                return false;
            }
            mBanks[_bank][_wordAddress * 2] = _high;
            mBanks[_bank][_wordAddress * 2 + 1] = _low;
            return true;
        }
    }
}
