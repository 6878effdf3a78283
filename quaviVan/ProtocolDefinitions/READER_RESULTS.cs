namespace quaviVan.ProtocolDefinitions
{
    /// <summary>
    /// Result byte values of reader answers
    /// </summary>
    internal class READER_RESULTS
    {
        /// <summary>
        /// Command completed successfully
        /// </summary>
        internal const int OK_COMPLETE = 0x00;

        /// <summary>
        /// Tag not found
        /// </summary>
        internal const int T_ERROR_NOT_FOUND = 0x24;

        /// <summary>
        /// No valid answer received (communication error)
        /// </summary>
        internal const int OK_ERROR = 0x3F;
    }
}
