using System.Collections.Generic;

namespace quaviVan.Utils.HelperFunctions
{
    /// <summary>
    /// CRC16 calculation used by the reader protocols (preset 0xFFFF, polynomial 0x8408)
    /// </summary>
    internal static class CRC16
    {
        /// <summary>
        /// --- CRC PARAMETER TYPE : MSS ---
        /// </summary>
        private const int CRC_POLYNOMIAL_MSS = 33800; //0x8408 Polynomial | x16 + x12 + x5 + 1
        /// <summary>
        /// --- CRC PARAMETER TYPE : MSS ---
        /// </summary>
        private const int CRC_PRESET_MSS = 65535;     //0xFFFF Preset CRC | 0xFFFF

        /// <summary>
        /// Uses preset 0xFFFF and polynomial 0x8408. Returns the 2 CRC bytes, or _input followed by
        /// them.
        /// </summary>
        public static byte[] GetCRC16(byte[] _input, bool _returnCrcWithData = false)
        {
            return GetCRC16(CRC_PRESET_MSS, CRC_POLYNOMIAL_MSS, _input, _returnCrcWithData);
        }

        /// <summary>
        /// Same result as the byte array overload; the list is copied into an array first.
        /// </summary>
        public static byte[] GetCRC16(List<byte> _input, bool _returnCrcWithData = false)
        {
            return GetCRC16(_input.ToArray(), _returnCrcWithData);
        }

        /// <summary>
        /// Same polynomial, but the register starts from a value chosen by the caller.
        /// </summary>
        public static byte[] GetCRC16(int _preset, byte[] _input, bool _returnCrcWithData)
        {
            return GetCRC16(_preset, CRC_POLYNOMIAL_MSS, _input, _returnCrcWithData);
        }

        /// <summary>
        /// Full CRC16 Implementation with Parameter handling
        /// </summary>
        /// <param name="_preset">Preset for the CRC register</param>
        /// <param name="_polynomial">Polynomial to be used</param>
        /// <param name="_input">byte array to calculate CRC16</param>
        /// <param name="_returnCrcWithData">true to return the byte array parsed with -> _input .. CRC16</param>
        /// <returns>CRC16 of byte array with or without preceding byte array</returns>
        public static byte[] GetCRC16(int _preset, int _polynomial, byte[] _input, bool _returnCrcWithData)
        {
            //use the given preset value
            int calculatedCRC = _preset;

            //create the output array (may be empty or may contain _input)
            List<byte> returnValueList = new List<byte>();
            if (_returnCrcWithData)
            {
                returnValueList.AddRange(_input);
            }

            //do CRC calculation...
            for (int i = 0; i < _input.Length; i++)
            {
                // Reflected CRC: each byte enters the low end of the register and is shifted out
                // to the right. That is why the polynomial is the bit-reversed form 0x8408 of
                // 0x1021.
                calculatedCRC ^= _input[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((calculatedCRC & 1) > 0)
                    {
                        calculatedCRC = (calculatedCRC >> 1) ^ _polynomial;
                    }
                    else
                    {
                        calculatedCRC = calculatedCRC >> 1;
                    }
                }
            }

            //transform preset byte into output format
            returnValueList.AddRange(new byte[]
                                         {
                                             (byte)(calculatedCRC & 0xFF),
                                             (byte)((calculatedCRC >> 8) & 0xFF)
                                         });
            // The CRC is appended low byte first, e.g. 0x1234 gives 0x34 0x12. No final XOR is
            // applied, so an empty input returns the preset itself (0xFF 0xFF by default).
            return returnValueList.ToArray();
        }
    }
}
