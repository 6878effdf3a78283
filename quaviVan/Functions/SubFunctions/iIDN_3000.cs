/*
 * Reads the identifier of the tag in the field with the N-group ROC command, handling the reply
 * like the L-group version: success returns the data bytes and tag type code 242, NoTAG returns
 * null, and other result codes throw. A null reply or any other exception becomes
 * COULD_NOT_EXECUTE.
 */
using quaviVan.Utils;
using quaviVan.Exceptions;
using quaviVan.Protocols;
using quaviVan.ProtocolDefinitions;
using quaviVan.Interfaces;
using quaviVan.Utils.TELID;

namespace quaviVan.Functions.SubFunctions
{
	public class iIDN_3000
	{
        public static byte[] ReadROC(ICommunicationHandler _commHandler, out int _tagType)
        {
            // Stays at int.MinValue unless the read succeeds, so a failed read never reports a
            // type.
            _tagType = int.MinValue;
            byte[] cmd = Protocol_3000.GetCommandToSend(CmdGroups_3000.sydaRel_N_ReadROC);
            try
            {
                byte[] res = _commHandler.SendAndReceive(cmd);
                if (res != null)
                {
                    if (Protocol_3000.GetResultByte(res) == 0)
                    {
                        _tagType = 242;
                        return (Protocol_3000.GetDataBytes(res));
                    }
                    else if (Protocol_3000.GetResultByte(res) == (int)Protocol_3000.Status.NoTAG)
                        return (null);
                    else
                        throw (new ReaderErrorCodeException(Protocol_3000.GetResultByte(res)));
                }
            }
            catch (ReaderErrorCodeException rErr) { throw (rErr); }
            catch {; }
            throw (new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE));
        }
        /// <summary>
        /// Overload for callers that do not need the tag type code.
        /// </summary>
        public static byte[] ReadROC(ICommunicationHandler _commHandler)
        {
            int tagType;
            return (ReadROC(_commHandler, out tagType));
        }
	}
}
