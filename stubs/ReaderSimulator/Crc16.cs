// Stand-in for the reader hardware: CRC16 of the reader telegrams (3000 and v4 protocol).
using System;

namespace ReaderSimulator
{
    /// <summary>
    /// CRC16 as the reader library computes it for 3000 and v4 telegrams: preset 0xFFFF, polynomial 0x8408 (reflected),
    /// low byte first (see quaviVan.Utils.HelperFunctions.CRC16)
    /// </summary>
    internal static class Crc16
    {
        private const int PRESET = 0xFFFF;
        private const int POLYNOMIAL = 0x8408;

        /// <summary>
        /// Computes the CRC16 of a part of a byte array
        /// </summary>
        /// <param name="_bytes">Bytes</param>
        /// <param name="_count">Number of bytes from the start to include</param>
        /// <returns>CRC bytes: low byte, high byte</returns>
        internal static byte[] Get(byte[] _bytes, int _count)
        {
            int crc = PRESET;
            for (int i = 0; i < _count; i++)
            {
                crc ^= _bytes[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) != 0)
                    {
                        crc = (crc >> 1) ^ POLYNOMIAL;
                    }
                    else
                    {
                        crc = crc >> 1;
                    }
                }
            }
            return new byte[] { (byte)(crc & 0xFF), (byte)((crc >> 8) & 0xFF) };
        }

        /// <summary>
        /// Checks the CRC in the last two bytes of a telegram
        /// </summary>
        /// <param name="_telegram">Whole telegram including CRC</param>
        /// <returns>True when the CRC is right</returns>
        internal static bool Check(byte[] _telegram)
        {
            byte[] crc = Get(_telegram, _telegram.Length - 2);
            return crc[0] == _telegram[_telegram.Length - 2] && crc[1] == _telegram[_telegram.Length - 1];
        }
    }
}
