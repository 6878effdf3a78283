using System;

namespace quaviVan.Utils
{
    /// <summary>
    /// UII of an UHF tag as the reader hands it over: PC (2 bytes) followed by the UII (EPC) bytes
    /// </summary>
    public class UHF_TagUII
    {
        /// <summary>
        /// Protocol control word (2 bytes)
        /// </summary>
        public Byte[] PC { get; private set; }

        /// <summary>
        /// UII (EPC) bytes
        /// </summary>
        public Byte[] UII { get; private set; }

        /// <summary>
        /// UII as hex string
        /// </summary>
        public String UII_Hex { get { return HelperFunctions.HexConverter.FromByteArray(UII); } }

        /// <summary>
        /// True when the UII is a DIN15459 QC/MICS UID (see <see cref="DIN15459_UID_QCMICS"/>)
        /// </summary>
        public Boolean IsMssUID
        {
            get
            {
                try
                {
                    // The UII is parsed anew on each access. Any exception, including the
                    // ArgumentException for a UII that is not such a UID, gives false.
                    return Get_DIN15459_UID_QCMSS() != null;
                }
                catch
                {
                    return false;
                }
            }
        }

#pragma warning disable IDE1006 // Namensstile
        internal UHF_TagUII(Byte[] _pcUii)
#pragma warning restore IDE1006 // Namensstile
        {
            // The range ends are last indices. PC gets bytes 0..1 and UII gets bytes 2 up to the
            // last byte.
            PC = HelperFunctions.ArrayFunctions.GetCopyOfRange(_pcUii, 0, 1);
            UII = HelperFunctions.ArrayFunctions.GetCopyOfRange(_pcUii, 2, _pcUii.Length - 1);
        }

        /// <summary>
        /// Gets the UII as DIN15459 QC/MICS UID
        /// </summary>
        /// <returns>The UID; throws an ArgumentException when the UII is no such UID</returns>
        public DIN15459_UID_QCMICS Get_DIN15459_UID_QCMSS()
        {
            // A new instance is built on each call.
            return new DIN15459_UID_QCMICS(UII);
        }
    }
}
