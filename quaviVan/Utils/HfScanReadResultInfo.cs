/*
 * Holds a tag ID and its raw read data exactly as given, with hex views and a text summary that
 * skips whichever part is null.
 */
using System;

namespace quaviVan.Utils
{
    public class HfScanReadResultInfo
    {
        public Byte[] TagID { get; private set; }
        public String TagID_Hex { get { return HelperFunctions.HexConverter.FromByteArray(TagID); } }
        public Byte[] TagData { get; private set; }
        public String TagData_Hex
        {
            get
            {
                // Null data yields an empty string instead of a HexConverter call.
                if (TagData != null)
                {
                    return HelperFunctions.HexConverter.FromByteArray(TagData);
                }
                return "";
            }
        }

        internal HfScanReadResultInfo(Byte[] _tagID, Byte[] _tagData)
        {
            TagID = _tagID;
            TagData = _tagData;
        }

        public override String ToString()
        {
            String _retVal = "";
            if (TagID != null)
            {
                _retVal += String.Format("TagID: {0}{1}", TagID_Hex, Environment.NewLine);
            }
            if (TagData != null)
            {
                _retVal += String.Format("TagData: {0}{1}", TagData_Hex, Environment.NewLine);
            }
            return _retVal;
        }
    }
}
