namespace quaviVan.ProtocolDefinitions
{
    /// <summary>
    /// Tag type codes (as used by <see cref="quaviVan.Utils.HF_TagInfo"/>)
    /// </summary>
    internal enum TagTypeList
    {
        /// <summary>
        /// NXP MIFARE Classic 1K
        /// </summary>
        MF1K = 0xC4,

        /// <summary>
        /// ISO14443B
        /// </summary>
        ProSmartB = 0xFA
    }
}
