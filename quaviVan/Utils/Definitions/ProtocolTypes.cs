namespace quaviVan.Utils.Definitions
{
    /// <summary>
    /// Protocols the readers use (same numbers as <see cref="quaviVan.Utils.SystemFamilyConstants"/>)
    /// </summary>
    public enum ProtocolTypes
    {
        /// <summary>
        /// 3000 protocol (v3), standard mode
        /// </summary>
        v3StandardNormal = 3,

        /// <summary>
        /// v4 protocol, standard mode
        /// </summary>
        v4StandardNormal = 4
    }
}
