namespace quaviVan.Functions.Command_Parts
{
    /// <summary>
    /// Error codes the library functions report (as <see cref="quaviVan.Exceptions.ReaderErrorCodeException.ErrorCode"/>)
    /// </summary>
    internal static class ReaderErrorCode
    {
        /// <summary>
        /// No data received from the reader (communication error)
        /// </summary>
        internal const int FuncterrNoDataReceived = 0x3F;

        /// <summary>
        /// The tag's answer to a transparent command is not valid (tag error)
        /// </summary>
        internal const int TransparentErrGeneric = 0x24;
    }
}
