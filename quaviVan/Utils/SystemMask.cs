namespace quaviVan.Utils
{
    /// <summary>
    /// Bits of the system mask that selects the tag systems to search (same bits as HF_TagInfo.SystemMaskValue and Scan_3000)
    /// </summary>
    public enum SystemMask : uint
    {
        /// <summary>ISO15693</summary>
        ISO15693 = 0x01,
        /// <summary>sydaRel-L</summary>
        iIDL = 0x02,
        /// <summary>sydaRel-G</summary>
        iIDG = 0x08,
        /// <summary>ZENDENIX Prime</summary>
        LEGICLTM = 0x40,
        /// <summary>ISO14443A / MIFARE</summary>
        ISO14443A = 0x100,
        /// <summary>PicoTag</summary>
        PicoPass = 0x200,
        /// <summary>ISO14443B</summary>
        ISO14443B = 0x800,
        /// <summary>ISO15693 tags read over ISO14443 transparent commands (e.g. my-d)</summary>
        ISO14443 = 0x10000000,
        /// <summary>NFC type 5 tags (e.g. my-d)</summary>
        TYPE5 = 0x20000000
    }
}
