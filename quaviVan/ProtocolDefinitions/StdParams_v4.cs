namespace quaviVan.ProtocolDefinitions
{
    /// <summary>
    /// v4 standard commands parameters
    /// </summary>
    internal class StdParams_v4 
    {
        /// <summary>
        /// Command param - get
        /// </summary>
        internal const byte Get = 0x01;

        /// <summary>
        /// Command param - set
        /// </summary>
        internal const byte Set = 0x00;

        /// <summary>
        /// One-byte forms of Get (0x01) and Set (0x00); shared instances, not to be modified.
        /// </summary>
        internal static readonly byte[] GET = { Get };
        internal static readonly byte[] SET = { Set };
    }
}
