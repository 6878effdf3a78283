namespace quaviVan.ProtocolDefinitions
{
    /// <summary>
    /// Special 13.56 MHz tag types (beside the tag type codes of <see cref="quaviVan.Utils.HF_TagInfo"/>)
    /// </summary>
    internal class TAGTYPES_13MHZ
    {
        /// <summary>
        /// ISO15693 tag addressed by its UID (AFI select)
        /// </summary>
        internal const int ISO15693_AFI_SELECT = 0xFE;

        /// <summary>
        /// ISO15693 tag with automatic AFI handling
        /// </summary>
        internal const int AUTO_ISO15693_AFI = 0xFD;

        /// <summary>
        /// No valid tag type (the value a tag type has before a tag was found)
        /// </summary>
        internal const int Invalid_TagType = int.MinValue;
    }
}
