using System;
using System.Collections.Generic;

namespace quaviVan.Protocols
{
    internal class Protocol_v4
    {
        #region Checking of CRC-Byte

        /// <summary>
        /// Checks the last two bytes of the provided byte array 
        /// against a calculated CRC from that byte array
        /// </summary>
        /// <param name="_data">byte array containing CRC at the last two bytes</param>
        /// <returns>true if CRC is regular, false if not</returns>
        internal static bool CheckCRC(byte[] _data)
        {
            //the actual CRC check operates only on the data
            //so copy the data only from the given array...
            byte[] checkData = new byte[_data.Length - 2];
            Array.Copy(_data, checkData, checkData.Length);

            //calculate the CRC from the given data EXCEPT the CRC itself
            byte[] calculatedCRC = CRC16.GetCRC16(checkData);

            //check the calculated crc against the provided last two bytes
            if (calculatedCRC[0] != _data[_data.Length - 2])
            {
                return false;
            }
            if (calculatedCRC[1] != _data[_data.Length - 1])
            {
                return false;
            }

            //CRC check successful
            return true;
        }

        #endregion //Checking of CRC-Byte

        #region Result and Data retrieval from answer-bytes

        public static int GetResultByte(byte[] _answerBytes)
        {
            if (CheckCRC(_answerBytes))
            {
                return _answerBytes[4];
            }
            return 63;
        }

        public static byte[] GetDataBytes(byte[] _answerBytes)
        {
            if (CheckCRC(_answerBytes))
            {
                byte[] returnValue = new byte[GetDataLength(_answerBytes)];
                Array.Copy(_answerBytes, 5, returnValue, 0, returnValue.Length);
                return returnValue;
            }
            else
            {
                return null;
            }
        }

        private static int GetDataLength(byte[] _answerBytes)
        {
            int overallLength = _answerBytes[2] * 256 + _answerBytes[3];
            return overallLength - 3;
        }

        #endregion //Result and Data retrieval from answer-bytes

        #region CRC16 class to calculate CRC

        private class CRC16
        {
            /// <summary>
            /// --- CRC PARAMETER TYPE : MSS ---
            /// </summary>
            private const int CRC_POLYNOMIAL_MSS = 33800; //0x8408 Polynomial | x16 + x12 + x5 + 1
            /// <summary>
            /// --- CRC PARAMETER TYPE : MSS ---
            /// </summary>
            private const int CRC_PRESET_MSS = 65535;     //0xFFFF Preset CRC | 0xFFFF

            public static byte[] GetCRC16(byte[] _input, bool _returnCrcWithData = false)
            {
                return GetCRC16(CRC_PRESET_MSS, CRC_POLYNOMIAL_MSS, _input, _returnCrcWithData);
            }

            public static byte[] GetCRC16(List<byte> _input, bool _returnCrcWithData = false)
            {
                return GetCRC16(_input.ToArray(), _returnCrcWithData);
            }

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
                return returnValueList.ToArray();
            }
        }

        #endregion //CRC16 class to calculate CRC
    }
}
