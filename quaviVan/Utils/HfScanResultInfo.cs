/*
 * Holds only a tag ID from a scan, with a hex view; ToString returns an empty string when the ID
 * is null.
 */
using System;

namespace quaviVan.Utils
{
    public class HfScanResultInfo
    {
        public Byte[] TagID { get; private set; }
        public String TagID_Hex { get { return HelperFunctions.HexConverter.FromByteArray(TagID); } }

#pragma warning disable IDE1006 // Namensstile
        internal HfScanResultInfo(Byte[] _tagID)
#pragma warning restore IDE1006 // Namensstile
        {
            TagID = _tagID;
        }

        public override String ToString()
        {
            String _retVal = "";
            if (TagID != null)
            {
                _retVal += String.Format("TagID: {0}{1}", TagID_Hex, Environment.NewLine);
            }
            return _retVal;
        }
    }
}
