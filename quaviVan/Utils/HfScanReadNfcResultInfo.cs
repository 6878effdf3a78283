/*
 * Carries one scanned tag's ID with its NFC TLV blocks. It also keeps the blocks serialized back
 * to back as raw bytes for hex display.
 */
using System;
using System.Collections.Generic;

namespace quaviVan.Utils
{
    public class HfScanReadNfcResultInfo
    {
        public Byte[] TagID { get; private set; }
        public String TagID_Hex { get { return HelperFunctions.HexConverter.FromByteArray(TagID); } }
        public NFC.NfcTLV[] TagDataNfc { get; private set; }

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

#pragma warning disable IDE1006 // Namensstile
        internal HfScanReadNfcResultInfo(Byte[] _tagID, NFC.NfcTLV[] _tagDataTlv)
#pragma warning restore IDE1006 // Namensstile
        {
            TagID = _tagID;
            TagDataNfc = _tagDataTlv;
            // Each TLV's ToByteArray output is appended in array order. An empty array yields an
            // empty, non-null byte array, so ToString still prints the TLVs header and a TagData
            // line.
            if (_tagDataTlv != null)
            {
                List<Byte> _tmp = new List<byte>();
                foreach (var _tlv in _tagDataTlv)
                {
                    _tmp.AddRange(_tlv.ToByteArray());
                }
                TagDataBytes = _tmp.ToArray();
            }
        }

        public override String ToString()
        {
            String _retVal = "";
            if (TagID != null)
            {
                _retVal += String.Format("TagID: {0}{1}", TagID_Hex, Environment.NewLine);
            }
            // Each TLV gets its own tab-indented line under the header.
            if (TagDataNfc != null )
            {
                _retVal = _retVal + "TLVs: " + Environment.NewLine;
                foreach (var _tlv in TagDataNfc)
                {
                    _retVal += String.Format("\t{0}{1}", _tlv.ToString(), Environment.NewLine);
                }
            }
            if (TagDataBytes != null)
            {
                _retVal += String.Format("TagData: {0}{1}", TagDataBytes_Hex, Environment.NewLine);
            }
            return _retVal;
        }
    }
}
