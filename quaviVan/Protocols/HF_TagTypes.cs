namespace quaviVan.Protocols
{
    /// <summary>
    /// ISO15693 tag type codes (as used by <see cref="quaviVan.Utils.HF_TagInfo"/>)
    /// </summary>
    internal class HF_TagTypes
    {
        /// <summary>
        /// NXP (Philips) I-Code SLI
        /// </summary>
        internal const int Philips_PHILIPS_SLI = 0x04;

        /// <summary>
        /// STMicroelectronics ST25TV
        /// </summary>
        internal const int STMicroelctronics_ST25TV = 0xA0;

        /// <summary>
        /// STMicroelectronics M24LR16
        /// </summary>
        internal const int STMicroelctronics_M24LR16 = 0xA1;

        /// <summary>
        /// STMicroelectronics M24LR64
        /// </summary>
        internal const int STMicroelctronics_M24LR64 = 0xA2;

        /// <summary>
        /// STMicroelectronics M24LR16E
        /// </summary>
        internal const int STMicroelctronics_M24LR16E = 0xA3;

        /// <summary>
        /// STMicroelectronics M24LR64E
        /// </summary>
        internal const int STMicroelctronics_M24LR64E = 0xA4;

        /// <summary>
        /// STMicroelectronics M24LR64E-R
        /// </summary>
        internal const int STMicroelctronics_M24LR64ER = 0xA5;

        /// <summary>
        /// Tagsys textile tags
        /// </summary>
        internal const int TextileTags_Tagsys = 0xE0;

        /// <summary>
        /// Philips HCS2
        /// </summary>
        internal const int Philips_HCS2 = 0xE1;
    }
}
