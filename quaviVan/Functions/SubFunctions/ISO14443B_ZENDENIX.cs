/*
 * Searches a ZENDENIX reader for ISO 14443 type B tags and splits the reply into a list of UIDs.
 * ReadUIDs_Bytes sends the search for ISO_B and returns the raw data block only when the status is
 * OK and the tag count is non-zero. ReadUIDs walks the length-prefixed entries in that block. No
 * reply throws ReaderErrorCodeException, and no tags gives null.
 */
using System.Collections.Generic;
using quaviVan.Protocols;
using quaviVan.Interfaces;
using quaviVan.Exceptions;
using quaviVan.ProtocolDefinitions;

namespace quaviVan.Functions.SubFunctions
{
    internal class ISO14443B_ZENDENIX
    {
        internal static List<byte[]> ReadUIDs(ICommunicationHandler _commHandler, out int _firstTagType)
        {
            List<byte[]> uidList = new List<byte[]>();
            byte[] resultBytes = ReadUIDs_Bytes(_commHandler, out _firstTagType);
            if (resultBytes != null)
            {
                // Entries start after the count byte: one length byte, then that many UID bytes,
                // e.g. {1, 8, ...} gives one 8-byte UID.
                int pos = 1;
                int tagsFounded = resultBytes[0];
                // A count or length that runs past the end of the block makes the indexing throw,
                // which is reported as OK_ERROR.
                try
                {
                    for (int i=0; i < tagsFounded; i++)
                    {
                        byte[] tempUID = new byte[resultBytes[pos]];
                        for (int j = 0; j < tempUID.Length; j++)
                            tempUID[j] = resultBytes[j + pos + 1];
                        uidList.Add(tempUID);
                        pos += resultBytes[pos] + 1;
                    }
                }
                catch { throw new ReaderErrorCodeException(READER_RESULTS.OK_ERROR); }
            }

            // Null, not an empty list, signals that no UIDs were found.
            if (uidList.Count > 0)
                return uidList;

            return null;
        }
        private static byte[] ReadUIDs_Bytes(ICommunicationHandler _commHandler, out int _tagType)
        {
            _tagType = int.MinValue;

            byte[] resultbytes = ZENDENIX_DIRECT.SearchTxp(_commHandler, (int)PaySys_Txp.ISO_B);
            if (resultbytes != null)
            {
                if (Protocol_ZENDENIX.GetResultByte(resultbytes) == (int)Protocol_ZENDENIX.Status.OK)
                {
                    byte[] UIDs = Protocol_ZENDENIX.GetDataBytes(resultbytes);                    
                    // Found tags are all reported as ProSmartB; a zero count is handled like no
                    // tag.
                    if (UIDs != null && UIDs[0] > 0)
                    {
                        _tagType = (int)TagTypeList.ProSmartB;
                        return UIDs;
                    }
                }
                return null;
            }

            throw new ReaderErrorCodeException(READER_RESULTS.OK_ERROR);
        }
    }
}
