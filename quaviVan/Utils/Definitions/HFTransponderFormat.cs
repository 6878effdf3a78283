namespace quaviVan.Utils.Definitions
{
    /// <summary>
    /// HF transponder formats, given as system mask to the tag functions
    /// </summary>
    public enum HFTransponderFormat
    {
        /// <summary>
        /// sydaRel-G transponders (system mask bit 0x08)
        /// </summary>
        HILO_PROX = 0x08,

        /// <summary>
        /// PicoTag transponders (system mask bit 0x200)
        /// </summary>
        PICO = 0x200
    }
}
