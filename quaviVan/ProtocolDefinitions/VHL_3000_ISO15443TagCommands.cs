namespace quaviVan.ProtocolDefinitions
{
    /// <summary>
    /// 3000 protocol command groups of the ISO14443B (sydaRel-K) tag commands
    /// </summary>
    internal enum VHL_3000_ISO15443TagCommands
    {
        /// <summary>
        /// Activates the tag
        /// </summary>
        Activate = CmdGroups_3000.sydaRel_K_Activate,

        /// <summary>
        /// Sets the active zone
        /// </summary>
        SetActiveZone = CmdGroups_3000.sydaRel_K_SetActiveZone,

        /// <summary>
        /// Reads the UID
        /// </summary>
        ReadUID = CmdGroups_3000.sydaRel_K_ReadUID,

        /// <summary>
        /// Reads a 32 byte block
        /// </summary>
        Block_Read32 = CmdGroups_3000.sydaRel_K_ReadBlock32,

        /// <summary>
        /// Writes a 32 byte block
        /// </summary>
        Block_Write32 = CmdGroups_3000.sydaRel_K_WriteBlock32
    }
}
