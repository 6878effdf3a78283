/*
 * Carries one scanned tag's ID and its NDEF message, with hex and text views for display.
 */
using System;

namespace quaviVan.Utils
{
    public class HfScanReadNdefResultInfo
    {
        public Byte[] TagID { get; private set; }
        public String TagID_Hex { get { return HelperFunctions.HexConverter.FromByteArray(TagID); } }
        public NFC.TLV_Blocks.NdefMessageTlv TagDataNdef { get; private set; }

        public Byte[] TagDataBytes { get; private set; }
        public String TagDataBytes_Hex
        {
            get
            {
                if (TagDataBytes != null)
                {
                    return HelperFunctions.HexConverter.FromByteArray(TagDataBytes);
                }
                return "";
            }
        }

        internal HfScanReadNdefResultInfo(Byte[] _tagID, NFC.TLV_Blocks.NdefMessageTlv _tagDataNdef)
        {
            TagID = _tagID;
            TagDataNdef = _tagDataNdef;
            // TagDataBytes is taken once from the message here. With a null message it stays null,
            // TagDataBytes_Hex returns an empty string and ToString skips both data lines.
            if (_tagDataNdef != null)
            {
                TagDataBytes = _tagDataNdef.ToByteArray();
            }
        }

        public override String ToString()
        {
            String _retVal = "";
            // Each part prints only when present, so a result with nothing set gives an empty
            // string.
            if (TagID != null)
            {
                _retVal += String.Format("TagID: {0}{1}", TagID_Hex, Environment.NewLine);
            }
            if (TagDataNdef != null)
            {
                _retVal += String.Format("NDEF: {0}{1}", TagDataNdef.ToString(), Environment.NewLine);
            }
            if (TagDataBytes != null)
            {
                _retVal += String.Format("TagData: {0}{1}", TagDataBytes_Hex, Environment.NewLine);
            }
            return _retVal;
        }
    }
}
