namespace quaviVan.Utils.NFC
{
    /// <summary>
    /// Holds values of different NFC tag types
    /// </summary>
    public class NfcTagTypes
    {
        /// <summary>
        /// Each constant equals the tag type number, 1 to 5.
        /// </summary>
        public const int TagType1 = 1;
        public const int TagType2 = 2;
        public const int TagType3 = 3;
        public const int TagType4 = 4;
        public const int TagType5 = 5;
    }
}
