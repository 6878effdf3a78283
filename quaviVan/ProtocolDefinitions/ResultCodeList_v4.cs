namespace quaviVan.ProtocolDefinitions
{
    /// <summary>
    /// v4 protocol result codes
    /// </summary>
    internal class ResultCodeList_v4
    {
        /// <summary>
        /// No (memory) tag in range
        /// </summary>
        internal const int NO_MEMORY_TAG_IN_RANGE__SELECT_GENERAL_GET_SESSION_OK = 0x24;

        /// <summary>
        /// Command flow error: no valid answer to the command or timeout (communication error)
        /// </summary>
        internal const int COMMAND_FLOW_ERROR__CMD_OR_TIMEOUT = 0x3F;
    }
}
