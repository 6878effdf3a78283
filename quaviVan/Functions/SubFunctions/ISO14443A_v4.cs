/*
 * Reads the UID of one ISO 14443 type A tag through the v4 protocol. A GET with the
 * HF_ISO14443A_UID command is sent, and the status byte of the reply decides the outcome. OK
 * returns the data bytes with tag type MF1K, and NoTAG returns null. Any other status throws
 * ReaderErrorCodeException carrying that status code.
 */
using quaviVan.Protocols;
using quaviVan.ProtocolDefinitions;
using quaviVan.Exceptions;
using quaviVan.Interfaces;

namespace quaviVan.Functions.SubFunctions
{
    public class ISO14443A_v4
    {
        #region Tag Methods (15444A) v4       
        /// <summary>
        /// Overload for callers that do not need the tag type.
        /// </summary>
        public static byte[] ReadUID(ICommunicationHandler _commHandler)
        {
            int tagType;
            return ReadUID(_commHandler, out tagType);
        }

        public static byte[] ReadUID(ICommunicationHandler _commHandler, out int _tagType)
        {
            // Stays int.MinValue unless the reader answers OK.
            _tagType = int.MinValue;
            byte[] commandToSend = Protocol_v4.GetCommandToSend((int)HF_ProtocolCommandClasses.HF_15693, CmdList_v4.HF_ISO14443A_UID, StdParams_v4.GET);
            try
            {
                byte[] resultBytes = _commHandler.SendAndReceive(commandToSend);
                if (resultBytes != null)
                {
                    if (Protocol_v4.GetResultByte(resultBytes) == (int)Protocol_v4.Status.OK)
                    {
                        _tagType = (int)TagTypeList.MF1K;
                        return Protocol_v4.GetDataBytes(resultBytes);
                    }
                    else if (Protocol_v4.GetResultByte(resultBytes) == (int)Protocol_v4.Status.NoTAG)                                        
                        return null;                    
                    else
                        throw new ReaderErrorCodeException(Protocol_v4.GetResultByte(resultBytes));
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                // Reader status errors from the else branch are passed on here, so the bare catch
                // below does not hide them.
                throw ex;
            }
            catch { }

            // Reached when the reply is null or the send throws any other exception; both become
            // OK_ERROR.
            throw new ReaderErrorCodeException(READER_RESULTS.OK_ERROR);
        }
        #endregion
    }
}
