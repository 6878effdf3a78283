/*
 * Exception carrying a reader error code, which ToString shows as two-digit uppercase hexadecimal.
 */
using System;

namespace quaviVan.Exceptions
{
    public class ReaderErrorCodeException : Exception
    {
        public int ErrorCode { get; private set; }

        internal ReaderErrorCodeException(int _errorCode)
        {
            this.ErrorCode = _errorCode;
        }

        public override string ToString()
        {
            return $"Reader error 0x{ErrorCode:X2}";
        }
    }
}
