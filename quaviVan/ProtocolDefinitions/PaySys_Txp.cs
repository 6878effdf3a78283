namespace quaviVan.ProtocolDefinitions
{
    /// <summary>
    /// RF standards of the ZENDENIX transponder search (SearchTxp)
    /// </summary>
    internal enum PaySys_Txp
    {
        /// <summary>
        /// ISO14443-A
        /// </summary>
        ISO_A = 2,

        /// <summary>
        /// ISO14443-B
        /// </summary>
        ISO_B = 3
    }
}
