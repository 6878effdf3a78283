using quaviVan.Exceptions;
using quaviVan.Interfaces;
using quaviVan.Protocols;
using quaviVan.ProtocolDefinitions;

namespace quaviVan.Functions.SubFunctions
{
    /// <summary>Helper class for sydaRel from Selretec, used to read ID from Zendenix tags
    /// </summary>
    public class Zendenix_3000
    {
        /// <summary> Reads the UID (with checkbytes: 4 bytes in total) via sydaRel[R]Zendenix commands 
        /// </summary>
        /// <param name="_commHandler">The communication handler.</param>
        /// <param name="_tagType">Type of the tag (returns always 0xF4) [im normal Cmd 0xFF].</param>
        /// <returns></returns>
        /// <exception cref="ReaderErrorCodeException">Some errors might occur</exception>
        public static byte[] ReadUID(ICommunicationHandler _commHandler, out int _tagType)
        {
            // int.MinValue stays if no tag was read. 0xF4 is set only on a zero result byte.
            _tagType = int.MinValue;
            byte[] _cmdSend = Protocol_3000.GetCommandToSend(CmdGroups_3000.ZENDENIX_ReadUID);
            // Only ReaderErrorCodeException passes through unchanged. Any other exception, and a
            // null response, end in COULD_NOT_EXECUTE below.
            try
            {
                byte[] _cmdReceived = _commHandler.SendAndReceive(_cmdSend, false);
                if (_cmdReceived != null)
                {
                    if (Protocol_3000.GetResultByte(_cmdReceived) == 0x00)
                    {
                        _tagType = 0xF4;
                        return Protocol_3000.GetDataBytes(_cmdReceived);
                    }
                    else
                    {
                        // NoTAG is the only non-zero result mapped to null. Every other code is
                        // thrown with its value.
                        if (Protocol_3000.GetResultByte(_cmdReceived) == (int)Protocol_3000.Status.NoTAG)
                        {
                            return null;
                        }
                        else
                        {
                            throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(_cmdReceived));
                        }
                    }
                }
            }
            catch (ReaderErrorCodeException _r)
            {
                throw _r;
            }
            catch { }

            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE); // weird Error
        }
    }
}
