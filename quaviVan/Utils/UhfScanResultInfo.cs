using System;
using System.Collections.Generic;

namespace quaviVan.Utils
{
    /// <summary>
    /// Result of an UHF inventory with antenna numbers (and RSSI values)
    /// </summary>
    /// <remarks>
    /// Answer data of the inventory (UHF_ReadEPC with antenna option), as for the other inventory answers:
    /// number of tags (1 byte), then per tag: record length (1 byte) | Antenna (1 byte) | PC (2 bytes) | EPC | RSSI (1 byte, signed dBm, only with the RSSI option)
    /// </remarks>
    public class UhfScanResultInfo
    {
        /// <summary>
        /// Tags found
        /// </summary>
        public List<UHF_TagInfo> TagInfoList { get; private set; } = new List<UHF_TagInfo>();

        /// <summary>
        /// Creates the result from answer data with antenna, PC and EPC per tag
        /// </summary>
        /// <param name="_data">Answer data</param>
        /// <returns>The result, null if no data</returns>
        internal static UhfScanResultInfo NewInstance_PcEpcAntenna(Byte[] _data)
        {
            return NewInstance(_data, false);
        }

        /// <summary>
        /// Creates the result from answer data with antenna, PC, EPC and RSSI per tag
        /// </summary>
        /// <param name="_data">Answer data</param>
        /// <returns>The result, null if no data</returns>
        internal static UhfScanResultInfo NewInstance_PcEpcAntennaRssi(Byte[] _data)
        {
            return NewInstance(_data, true);
        }

        private static UhfScanResultInfo NewInstance(Byte[] _data, Boolean _withRssi)
        {
            // Null data gives null. An empty array throws at _data[0], and a count of 0 gives an
            // empty list.
            if (_data == null)
            {
                return null;
            }
            UhfScanResultInfo _retVal = new UhfScanResultInfo();
            // Byte 0 is the tag count, so the first record's length byte is at index 1.
            int current = 1;
            for (int n = 0; n < _data[0]; n++)
            {
                int recordLength = _data[current];
                // The record length counts the bytes after the length byte: antenna, PC, EPC and
                // the optional RSSI byte. For example, length 15 without RSSI gives 14 PC+EPC
                // bytes, and length 16 with RSSI also gives 14.
                int pcEpcLength = recordLength - 1 - (_withRssi ? 1 : 0);
                // This copies indices current + 2 up to current + 1 + pcEpcLength, skipping the
                // length and antenna bytes.
                Byte[] pcEpc = HelperFunctions.ArrayFunctions.GetCopyOfRange(_data, current + 2, current + 1 + pcEpcLength);
                // The RSSI is the last byte of the record, read as signed: 0xC4 gives -60 dBm.
                Double rssi = _withRssi ? (SByte)_data[current + recordLength] : Double.NaN;
                _retVal.TagInfoList.Add(new UHF_TagInfo(new UHF_TagUII(pcEpc), _data[current + 1], rssi));
                // Moves past the length byte and the record. Data shorter than the count promises
                // throws IndexOutOfRangeException.
                current += recordLength + 1;
            }
            return _retVal;
        }
    }
}
