using System;

namespace quaviVan.Utils.NFC
{
    /// <summary>
    /// NDEF constants: URI identifier codes of the NFC Forum URI Record Type Definition
    /// </summary>
    internal static class NDEFConstants
    {
        /// <summary>
        /// URI prefixes, indexed by their URI identifier code (0x00 = no prefix)
        /// </summary>
        private static readonly string[] mWktUriPrependings =
        {
            "",                             // 0x00
            "http://www.",                  // 0x01
            "https://www.",                 // 0x02
            "http://",                      // 0x03
            "https://",                     // 0x04
            "tel:",                         // 0x05
            "mailto:",                      // 0x06
            "ftp://anonymous:anonymous@",   // 0x07
            "ftp://ftp.",                   // 0x08
            "ftps://",                      // 0x09
            "sftp://",                      // 0x0A
            "smb://",                       // 0x0B
            "nfs://",                       // 0x0C
            "ftp://",                       // 0x0D
            "dav://",                       // 0x0E
            "news:",                        // 0x0F
            "telnet://",                    // 0x10
            "imap:",                        // 0x11
            "rtsp://",                      // 0x12
            "urn:",                         // 0x13
            "pop:",                         // 0x14
            "sip:",                         // 0x15
            "sips:",                        // 0x16
            "tftp:",                        // 0x17
            "btspp://",                     // 0x18
            "btl2cap://",                   // 0x19
            "btgoep://",                    // 0x1A
            "tcpobex://",                   // 0x1B
            "irdaobex://",                  // 0x1C
            "file://",                      // 0x1D
            "urn:epc:id:",                  // 0x1E
            "urn:epc:tag:",                 // 0x1F
            "urn:epc:pat:",                 // 0x20
            "urn:epc:raw:",                 // 0x21
            "urn:epc:",                     // 0x22
            "urn:nfc:"                      // 0x23
        };

        /// <summary>
        /// Gets the URI identifier code of the longest prefix the URI starts with
        /// </summary>
        /// <param name="_uri">The complete URI</param>
        /// <returns>The URI identifier code; 0x00 if the URI starts with none of the prefixes</returns>
        internal static byte GetWktUriIdCode(string _uri)
        {
            // Starts at 0x00, whose prefix is empty. A URI matching no prefix keeps 0x00, and the
            // length comparison starts from 0.
            byte idCode = 0x00;
            // The array index is the identifier code, so the table order must stay as it is. Index
            // 0 is skipped because the empty prefix matches every URI.
            for (int i = 1; i < mWktUriPrependings.Length; i++)
            {
                if (_uri.StartsWith(mWktUriPrependings[i], StringComparison.Ordinal) &&
                    mWktUriPrependings[i].Length > mWktUriPrependings[idCode].Length)
                {
                    idCode = (byte)i;
                }
            }
            return idCode;
        }

        /// <summary>
        /// Gets the URI prefix of a URI identifier code
        /// </summary>
        /// <param name="_idCode">The URI identifier code</param>
        /// <returns>The prefix; an empty string for 0x00 and for reserved codes</returns>
        internal static string GetWktUriPrepending(byte _idCode)
        {
            // Codes past the table (0x24 and up) give an empty prefix instead of an exception.
            if (_idCode < mWktUriPrependings.Length)
            {
                return mWktUriPrependings[_idCode];
            }
            return "";
        }
    }
}
