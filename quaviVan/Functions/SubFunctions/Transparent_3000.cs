/*
 * Builds and sends a Protocol_3000 Transparent command and returns the answer's data bytes,
 * turning a nonzero result byte or a missing answer into a ReaderErrorCodeException.
 */
using quaviVan.Exceptions;
using quaviVan.Interfaces;
using quaviVan.Protocols;

namespace quaviVan.Functions.SubFunctions
{
    public class Transparent_3000
    {
        public static byte[] Execute(ICommunicationHandler _commHandler, byte _ctl, byte _modulation, byte _txCRC,
            byte _rxCRCCheck, byte _waitRec, byte _recTimeout, byte[] _params, byte[] _transpData)
        {
            // Fixed 8-byte parameter block: six settings, then the first two bytes of _params,
            // which are zero when missing; any further _params bytes are ignored.
            var dataToSend = new byte[8];

            dataToSend[0] = _ctl;
            dataToSend[1] = _modulation;
            dataToSend[2] = _txCRC;
            dataToSend[3] = _rxCRCCheck;
            dataToSend[4] = _waitRec;
            dataToSend[5] = _recTimeout;
            dataToSend[6] = 0;
            dataToSend[7] = 0;

            if (_params != null)
            {
                if (_params.Length > 0)
                {
                    dataToSend[6] = _params[0];
                }
                if (_params.Length > 1)
                {
                    dataToSend[7] = _params[1];
                }
            }

            var cmdToSend = Protocol_3000.GetCommandToSend((int) Protocol_3000.Command.Transparent, null, dataToSend, _transpData);
            try
            {
                // Uses the handler's default timeout with the Zendenix flag off.
                var ansBytes = _commHandler.SendAndReceive(cmdToSend, false);

                if (ansBytes != null)
                {
                    if (Protocol_3000.GetResultByte(ansBytes) == 0x00)
                    {
                        return Protocol_3000.GetDataBytes(ansBytes);
                    }
                    throw new ReaderErrorCodeException(Protocol_3000.GetResultByte(ansBytes));
                }
            }
            catch (ReaderErrorCodeException err)
            {
                // Reader error codes go to the caller unchanged; any other exception, such as one
                // from a null handler, falls through to NoValidAnswer, as a null answer does.
                throw err;
            }
            catch
            {
                // ignored
            }
            throw new ReaderErrorCodeException((int) Protocol_3000.ErrorCodes.NoValidAnswer);
        }
    }
}
