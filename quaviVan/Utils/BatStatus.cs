namespace quaviVan.Utils
{
    /// <summary>
    /// UNKNOWN is 0, so a default or unset value reads as unknown; later members rise as charge
    /// falls.
    /// </summary>
    public enum BatStatus
    {
        /// <summary>
        /// Battery Status Unknown since heartbeat is not providing necessary information
        /// </summary>
        UNKNOWN = 0,
        /// <summary>
        /// Battery Status Perfect (>95%)
        /// </summary>
        PERFECT,
        /// <summary>
        /// Battery Status Good (>90%)
        /// </summary>
        GOOD,
        /// <summary>
        /// Battery Status Medium (>86%)
        /// </summary>
        MEDIUM,
        /// <summary>
        /// Battery Status Low
        /// </summary>
        LOW
    }
}
