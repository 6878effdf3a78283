using System.Collections.Generic;
using quaviVan.Exceptions;
using quaviVan.Interfaces;
using quaviVan.ProtocolDefinitions;
using quaviVan.Protocols;

namespace quaviVan.Functions.SubFunctions
{
    /// <summary>Helper class for sydaRel from Selretec, used to read ID from ZendenixRf tags and communicate with them.
    /// </summary>
    public class ZendenixRf_ZENDENIX
    {
        /// <summary> Reads the UID | with checkbytes.
        /// </summary>
        /// <param name="_commHandler">The port.</param>
        /// <param name="_tagType">This is zero.</param>
        /// <returns>UID (4 bytes) with checkbytes, null if nothing found, exception if error</returns>
        public static List<byte[]> ReadUIDs(ICommunicationHandler _commHandler, out int _tagType)
        {
            // Never returns an empty list: either null when nothing is found, or at least one UID.
            List<byte[]> _ret = new List<byte[]>();
            byte[] _oneRead = ReadUIDs_Bytes(_commHandler, out _tagType);

            if (_oneRead != null)
            {
                // The layout is [count][len][UID bytes][len][UID bytes]... For example, 02 04 a b
                // c d 04 e f g h gives two 4-byte UIDs, and _pos moves 1 → 6 → 11.
                int _pos = 1;
                int _numOfUIDs = _oneRead[0];
                // Data shorter than the count and lengths claim causes an index error, which is
                // reported as OK_ERROR.
                try
                {
                    for (int i = 0; i < _numOfUIDs; i++)
                    {
                        byte[] _UID = new byte[_oneRead[_pos]];
                        for (int j = 0; j < _UID.Length; j++)
                        {
                            _UID[j] = _oneRead[j + _pos + 1];
                        }
                        _ret.Add(_UID);
                        _pos += _oneRead[_pos] + 1;
                    }
                }
                catch { throw new ReaderErrorCodeException(READER_RESULTS.OK_ERROR); }
            }

            if (_ret.Count > 0) { return _ret; }
            return null;
        }

        /// <summary> Reads the UID (with checkbytes | 4 bytes total) via ZendenixRf
        /// </summary>
        /// <param name="_commHandler">The communication handler.</param>
        /// <param name="_tagType">This is zero.</param>
        /// <returns></returns>
        /// <exception cref="ReaderErrorCodeException">Some errors might occur</exception>
        private static byte[] ReadUIDs_Bytes(ICommunicationHandler _commHandler, out int _tagType)
        {
            // int.MinValue marks that no tag was found. 0xF4 is only set when at least one UID
            // came back.
            _tagType = int.MinValue;
            byte[] _antiColl = ZENDENIX_DIRECT.SearchTxp(_commHandler, 0x00);
            if (_antiColl != null)
            {
                if (Protocol_ZENDENIX.GetResultByte(_antiColl) == 0)
                {
                    byte[] _zendenixResult = Protocol_ZENDENIX.GetDataBytes(_antiColl);
                    // The first data byte is the UID count. A count of zero is treated as no tag.
                    if (_zendenixResult != null && _zendenixResult[0] > 0)
                    {
                        _tagType = 0xF4;
                        return _zendenixResult;
                    }
                }
                // A non-zero result byte means no tag and gives null. Only a missing response
                // throws.
                return null;
            }
            else
            {
                throw new ReaderErrorCodeException(READER_RESULTS.OK_ERROR);
            }
        }
    }
}
