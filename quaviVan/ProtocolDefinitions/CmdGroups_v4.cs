/*
 * Base bytes of the six v4 command groups.
 */
namespace quaviVan.ProtocolDefinitions
{
    /// <summary>
    /// v4 protocol command groups
    /// </summary>
    internal class CmdGroups_v4
    {
        /// <summary>
        /// CmdList_v4 adds offsets to Reader and SCRIPT, so changing these values moves those codes
        /// too.
        /// </summary>
        internal const byte Reader = 0x10,
                            UHF = 0x30,
                            HF = 0x50,
                            ZENDENIX = 0x70,
                            SCRIPT = 0xD0,
                            SERVICE = 0xF0;
    }
}
