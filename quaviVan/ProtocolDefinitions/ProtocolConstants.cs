namespace quaviVan.ProtocolDefinitions
{
    /// <summary>
    /// v4 protocol constants of the UHF commands
    /// </summary>
    internal class ProtocolConstants
    {
        /// <summary>
        /// Execution results of a command
        /// </summary>
        internal class ExecutionResult
        {
            /// <summary>
            /// Command executed successfully
            /// </summary>
            internal const int Successful = 0x00;
        }

        /// <summary>
        /// Command header byte (command group byte of the telegram)
        /// </summary>
        internal enum Header_CMD
        {
            /// <summary>
            /// Command sent from host to reader: the UHF command group (<see cref="CmdGroups_v4.UHF"/>)
            /// </summary>
            CMD_Direction_HOST_TO_READER = CmdGroups_v4.UHF
        }
    }
}
