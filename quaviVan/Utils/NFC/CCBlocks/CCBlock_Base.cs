namespace quaviVan.Utils.NFC.CCBlocks
{
    /// <summary>
    /// Base class of the NFC capability containers (CC)
    /// </summary>
    internal abstract class CCBlock_Base
    {
        /// <summary>
        /// NFC Forum magic number: first byte of a capability container
        /// </summary>
        internal const byte MagicNumber = 0xE1;
    }
}
