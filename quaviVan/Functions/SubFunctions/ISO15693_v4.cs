/*
 * Reads the UID of one ISO15693 tag through a v4-protocol reader, using a single HF UID get
 * command, and identifies the tag type from the returned bytes.
 */
using quaviVan.Exceptions;
using quaviVan.Interfaces;
using quaviVan.ProtocolDefinitions;
using quaviVan.Protocols;
using quaviVan.Utils;
using System;

namespace quaviVan.Functions.SubFunctions
{
    /// <summary>
    /// All methods for ISO15693 in v4 mode
    /// </summary>
    public class ISO15693_v4
    {
        /// <returns>The UID / Null if no tag found</returns>
        public static byte[] ReadUID(ICommunicationHandler _commHandler)
        {
            int tagType;
            // Delegates to the overload and discards the tag type.
            return ReadUID(_commHandler, out tagType);
        }

        /// <param name="_tagType">Type of found tag</param>
        /// <returns>The UID / Null if no tag found</returns>
        public static byte[] ReadUID(ICommunicationHandler _commHandler, out int _tagType)
        {
            _tagType = int.MinValue;

            byte[] sendingBytes = Protocol_v4.GetCommandToSend(
                                    CmdGroups_v4.HF,
                                    CmdList_v4.HF_ISO15693_UID,
                                    StdParams_v4.GET);
            // Reader error codes other than not-found propagate as ReaderErrorCodeException. Any
            // other exception, or a null reply, ends in ReaderErrorCodeException with OK_ERROR.
            try
            {
                byte[] returned = _commHandler.SendAndReceive(sendingBytes);
                if (returned != null)
                {
                    if (Protocol_v4.GetResultByte(returned) == READER_RESULTS.OK_COMPLETE)
                    {
                        _tagType = HF_TagInfo.IdentifyTagISO15693Type(Protocol_v4.GetDataBytes(returned));
                        return Protocol_v4.GetDataBytes(returned);
                    }
                    else if (Protocol_v4.GetResultByte(returned) == READER_RESULTS.T_ERROR_NOT_FOUND)
                    {
                        // A tag that is not found is not an error: the method returns null and
                        // _tagType stays int.MinValue.
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(returned));
                    }
                }
            }
            catch (ReaderErrorCodeException e) { throw e; }
            catch { }

            throw new ReaderErrorCodeException(READER_RESULTS.OK_ERROR); ;
        }
    }
}
