/*
 * Packs a memory bank, a bit pointer, a mask length in bits and a left-adjusted mask into one byte
 * array. The layout is the bank, three address bytes and the length byte, followed by the mask
 * bytes.
 */
using System;

namespace quaviVan.Utils
{
    internal class EpcMaskHelper
    {

        internal static Byte[] GetEpcFilterBytes(Byte _memBank, Int32 _pointerInBits, Byte _maskLengthInBits, Byte[] _selectMaskLeftAdjusted)
        {
            // Rounds the bit count up to whole bytes, so 12 bits need 2 bytes; only that many mask
            // bytes are copied.
            var _maskByteLength = _maskLengthInBits / 8;
            if ((_maskLengthInBits % 8) != 0)
            {
                _maskByteLength++;
            }
            if (_selectMaskLeftAdjusted.Length < _maskByteLength)
            {
                throw new ArgumentException("Not enough Mask Bytes");
            }
            Byte[] _retVal = new Byte[5 + _maskByteLength];
            _retVal[0] = _memBank;
            Int32 _startAddress = 0;
            // The pointer is written in 7-bit groups, highest group first, with 0x80 set on every
            // group but the last, left-aligned in three bytes. Example: 32 gives 20 00 00, and 200
            // gives 81 48 00 (1 with the flag, then 72).
            if (_pointerInBits <= 127)
            {
                _startAddress = _pointerInBits * 0x10000;
            }
            else if (_pointerInBits <= 16383)
            {
                _startAddress = (_pointerInBits & 127) * 0x100;
                _startAddress += ((((_pointerInBits & 0x3F80) << 1) + 0x8000) * 0x100);
            } else if (_pointerInBits <= 2097151)
            {
                _startAddress = (_pointerInBits & 127);
                _startAddress += ((((_pointerInBits & 0x3F80) << 1) + 0x8000));
                _startAddress += ((((_pointerInBits & 0x1FC000) << 2) + 0x800000));
            }
            _retVal[1] = (Byte)((_startAddress & 0xFF0000) >> 16);
            _retVal[2] = (Byte)((_startAddress & 0xFF00) >> 8);
            _retVal[3] = (Byte)(_startAddress & 0xFF);
            _retVal[4] = _maskLengthInBits;
            Array.Copy(_selectMaskLeftAdjusted, 0, _retVal, 5, _maskByteLength);
            return _retVal;
        }
    }
}
