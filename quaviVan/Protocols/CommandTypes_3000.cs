/*
 * Gives the 3000 protocol ISO14443A commands byte constants, each taken from a CmdGroups_3000
 * command group.
 */
using quaviVan.ProtocolDefinitions;

namespace quaviVan.Protocols
{
    /// <summary>
    /// 3000 protocol command groups of the ISO14443A commands
    /// </summary>
    internal class CommandTypes_3000
    {
        /// <summary>
        /// These are const, so each CmdGroups_3000 value they use must be a compile-time constant
        /// that fits in a byte.
        /// </summary>
        internal const byte ISO14443A_1_READ_TAG = CmdGroups_3000.MIFARE_ReadUID,
                            ISO14443A_2_READ_BLOCKS = CmdGroups_3000.MIFARE_ReadBlock,
                            ISO14443A_3_WRITE_BLOCK = CmdGroups_3000.MIFARE_WriteBlock,
                            ISO14443A_5_READ_UID = CmdGroups_3000.ISO14443A_ReadAllUIDs,
                            ISO14443A_11_EXECUTE_MIFARE = CmdGroups_3000.ISO14443A_Command;
    }
}
