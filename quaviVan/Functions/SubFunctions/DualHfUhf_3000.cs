using System.Linq;
using quaviVan.Exceptions;
using quaviVan.Interfaces;
using quaviVan.Protocols;
using quaviVan.Utils;

namespace quaviVan.Functions.SubFunctions
{
    /// <summary>
    /// This class combines all functions that are specific to the dual reader protocol v3
    /// </summary>
    public class DualHfUhf_3000
    {
        /// <summary>
        /// Reads Epc from UHF-Tag
        /// </summary>
        /// <param name="_commHandler">Instance of CommunicationHandler</param>
        /// <param name="_paramByte">Parameter for ParamByte, 0 for UII, 1(0x31) for UID</param>
        /// <returns>UID</returns>
        public static byte[] Read_UhfEPC(ICommunicationHandler _commHandler, byte _paramByte)
        {
            int _tagType;
            return Read_UhfEPC(_commHandler, _paramByte, out _tagType);
        }

        /// <summary>
        /// Reads Epc from UHF-Tag
        /// </summary>
        /// <param name="_commHandler">Instance of CommunicationHandler</param>
        /// <param name="_paramByte">Parameter for ParamByte, 0 for UII, 1(0x31) for UID</param>
        /// <returns>UID</returns>
        public static byte[] Read_UhfEPC(ICommunicationHandler _commHandler, byte _paramByte, out int _tagType)
        {
            // _tagType keeps int.MinValue unless the reader reports success, so a set value always
            // comes with returned data.
            _tagType = int.MinValue;
            byte[] paramBytes = new byte[] { _paramByte };

            byte[] cmd = Protocol_3000.GetCommandToSend((byte)Protocol_3000.Command.Read_UhfEpc, null, paramBytes, null);
            try
            {
                byte[] retBytes = _commHandler.SendAndReceive(cmd, false, int.MinValue);
                if (retBytes != null)
                {
                    // Result 0 returns the tag data and NoTAG returns null. Any other result code
                    // is thrown as ReaderErrorCodeException. A null response, or any other
                    // exception, ends in COULD_NOT_EXECUTE.
                    if (Protocol_3000.GetResultByte(retBytes) == 0)
                    {
                        _tagType = 144;
                        return Protocol_3000.GetDataBytes(retBytes);
                    }
                    else if (Protocol_3000.GetResultByte(retBytes) == (int)Protocol_3000.Status.NoTAG)
                    {
                        return null;
                    }
                    else
                    {
                        throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(retBytes));
                    }
                }
            }
            catch (ReaderErrorCodeException ex)
            {
                throw ex;
            }
            catch { }

            throw new ReaderErrorCodeException(Error_3000.COULD_NOT_EXECUTE);
        }

        /// <summary>
        /// Read UHF - UID
        /// </summary>
        /// <param name="_commHandler">Instance of CommunicationHandler</param>
        /// <returns></returns>
        public static UHF_TagUII Read_UhfUid(ICommunicationHandler _commHandler)
        {
            // Parameter 1 selects the UID read. A null from the read, meaning no tag, is passed
            // through as null instead of wrapping it in UHF_TagUII.
            byte[] uid = Read_UhfEPC(_commHandler, 1);
            if (uid != null)
            { 
                return new UHF_TagUII(uid);
            }
            return null;
        }
    }
}
