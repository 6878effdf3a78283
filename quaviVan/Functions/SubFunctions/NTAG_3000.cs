/*
 * Sends two single-frame tag commands through Transparent_3000.Execute and converts the replies.
 * Both methods build a raw command array and pass it with the same fixed transfer settings and a
 * 10 ms timeout. A null reply becomes a ReaderErrorCodeException with FuncterrNoDataReceived.
 */
using System;

using quaviVan.Exceptions;
using quaviVan.Functions.Command_Parts;
using quaviVan.Interfaces;
using quaviVan.Utils;

namespace quaviVan.Functions.SubFunctions
{
    public class NTAG_3000
    {
        #region PasswordAuth
        public static int NTAG_PasswordAuth(ICommunicationHandler _commHandler, byte[] _password)
        {
            // Only the first four bytes become part of the command, so a longer array is accepted
            // and its extra bytes are ignored.
            if (_password.Length < 4)
            {
                throw new ArgumentException("Not enough password bytes");
            }

            byte[] cmd = new byte[] { 0x1B, _password[0], _password[1], _password[2], _password[3] };

            byte[] response = Transparent_3000.Execute(_commHandler,
                0x02,
                0x02,    /* TFLA  = 2 */
                0x02,    /* TFLB  = 2 */
                0x02,    /* TVAL  = 2 */
                0x00,    /* ERROR = Fieldhandling on error */
                10,               /* timeout = 10ms */
                null,
                cmd);

            if (response != null)
            {
                // The first two reply bytes are read as a big-endian 16-bit value, so 0x12 0x34
                // returns 0x1234 (4660), and any bytes after them are ignored.
                int pck = response[0] * 256 + response[1];
                return pck;
            }
            else
            {
                throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
            }
        }
        #endregion PasswordAuth

        #region Get Version
        public static NTAG_VersionInfo NTAG_GetVersion(ICommunicationHandler _commHandler)
        {
            byte[] cmd = new byte[] { 0x60 };

            byte[] response = Transparent_3000.Execute(_commHandler,
                       0x02,
                       0x02,    /* TFLA  = 2 */
                       0x02,    /* TFLB  = 2 */
                       0x02,    /* TVAL  = 2 */
                       0x00,    /* ERROR = Fieldhandling on error */
                       10,               /* timeout = 10ms */
                       null,
                       cmd);

            if (response != null)
            {
                // A reply shorter than eight bytes is rejected with TransparentErrGeneric before
                // NTAG_VersionInfo sees it.
                if (response.Length >= 8)
                    return new NTAG_VersionInfo(response);
                else
                    throw new ReaderErrorCodeException(ReaderErrorCode.TransparentErrGeneric);
            }
            else
            {
                throw new ReaderErrorCodeException(ReaderErrorCode.FuncterrNoDataReceived);
            }
        }
        #endregion Get Version
    }
}
