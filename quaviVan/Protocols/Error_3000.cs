namespace quaviVan.Protocols
{
    /// <summary>
    /// 3000 protocol error codes
    /// </summary>
    internal class Error_3000
    {
        /// <summary>
        /// Command executed without error
        /// </summary>
        internal const int NO_ERROR = 0x00;

        /// <summary>
        /// Tag error (no tag or tag did not answer)
        /// </summary>
        internal const int ISO14443A_TAG_ERROR = 0x24;

        /// <summary>
        /// The command could not be executed: no valid answer (communication error)
        /// </summary>
        internal const int COULD_NOT_EXECUTE = 0x3F;
    }
}
