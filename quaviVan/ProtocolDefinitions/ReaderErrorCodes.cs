namespace quaviVan.ProtocolDefinitions
{
    /// <summary>
    /// Reader error codes of the v4 reader commands
    /// </summary>
    internal enum ReaderErrorCodes
    {
        /// <summary>
        /// Command executed without error
        /// </summary>
        NO_ERROR = 0x00,

        /// <summary>
        /// The reader did not give a valid answer (communication error)
        /// </summary>
        ERROR_READER_DEVICE_FAILED = 0x3F
    }
}
