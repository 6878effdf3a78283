namespace quaviVan.Utils
{
    /// <summary>
    /// Numbers of the reader families: interface (frequency) and protocol
    /// </summary>
    public static class SystemFamilyConstants
    {
        /// <summary>UHF interface, 868 MHz</summary>
        public const int Interface_868 = 868;

        /// <summary>HF interface, 13.56 MHz</summary>
        public const int Interface_1356 = 1356;

        /// <summary>3000 protocol (HF readers)</summary>
        public const int Protocol_3000 = 3;

        /// <summary>v4 protocol (UHF readers)</summary>
        public const int Protocol_v4 = 4;

        /// <summary>ZENDENIX protocol (HF readers, 115200 baud)</summary>
        public const int Protocol_ZENDENIX = 5;
    }
}
