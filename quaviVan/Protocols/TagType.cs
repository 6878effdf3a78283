namespace quaviVan.Protocols
{
    /// <summary>
    /// Tag type codes (as used by <see cref="quaviVan.Utils.HF_TagInfo"/>)
    /// </summary>
    internal enum TagType
    {
        /// <summary>
        /// ISO14443A
        /// </summary>
        ISO14443A_UID = 0xF7
    }
}
