using System;

namespace quaviVan.Utils
{
    /// <summary>
    /// One UHF tag found by an inventory: UII, antenna and RSSI
    /// </summary>
    public class UHF_TagInfo
    {
        /// <summary>
        /// PC and UII of the tag
        /// </summary>
        public UHF_TagUII UII { get; private set; }

        /// <summary>
        /// Number of the antenna the tag was found on
        /// </summary>
        public Int32 AntennaNumber { get; private set; }

        /// <summary>
        /// RSSI in dBm; NaN when the reader did not send one
        /// </summary>
        public Double RSSI { get; private set; }

#pragma warning disable IDE1006 // Namensstile
        /// <summary>
        /// _rssi is NaN when the answer carried no RSSI.
        /// </summary>
        internal UHF_TagInfo(UHF_TagUII _uii, Int32 _antennaNumber, Double _rssi)
#pragma warning restore IDE1006 // Namensstile
        {
            // The UII object is kept by reference, not copied.
            UII = _uii;
            AntennaNumber = _antennaNumber;
            RSSI = _rssi;
        }
    }
}
