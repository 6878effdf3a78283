namespace quaviVan.Protocols
{
    /// <summary>
    /// Sub commands of the 3000 protocol ISO14443A command (<see cref="CommandTypes_3000.ISO14443A_11_EXECUTE_MIFARE"/>)
    /// </summary>
    internal enum ExecuteISO_3000
    {
        /// <summary>
        /// Selects a tag by its UID
        /// </summary>
        SELECT_CID = 0x01,

        /// <summary>
        /// Reads blocks of the selected tag
        /// </summary>
        SELECT_READ_BLOCKS = 0x02,

        /// <summary>
        /// Reads multiple 16 byte blocks of the selected tag
        /// </summary>
        SELECT_READ_BLOCKS_MULTIPLE = 0x03,

        /// <summary>
        /// Writes a block of the selected tag
        /// </summary>
        SELECT_WRITE_BLOCK = 0x04,

        /// <summary>
        /// Writes multiple blocks of the selected tag
        /// </summary>
        SELECT_WRITE_BLOCKS = 0x05,

        /// <summary>
        /// Sends HALT to the selected tag
        /// </summary>
        SELECT_HALT = 0x06,

        /// <summary>
        /// Closes the connection to the selected tag
        /// </summary>
        CID_CLOSE = 0x07
    }
}
