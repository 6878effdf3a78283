namespace quaviVan.ProtocolDefinitions
{
    /// <summary>
    /// v4 protocol HF command classes
    /// </summary>
    internal enum HF_ProtocolCommandClasses
    {
        /// <summary>
        /// HF command group
        /// </summary>
        HF_15693 = CmdGroups_v4.HF
    }
}
