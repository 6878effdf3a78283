namespace quaviVan.Utils.Definitions
{
    /// <summary>
    /// ZENDENIX transponder formats, given as system mask to the ZENDENIX file system functions
    /// </summary>
    public enum ZendenixTransponderFormat
    {
        /// <summary>
        /// ISO15693-3 transponders, standard encryption (system mask bit 0x01)
        /// </summary>
        ISO15693_3_STANDARD_NORMAL = 0x01
    }
}
