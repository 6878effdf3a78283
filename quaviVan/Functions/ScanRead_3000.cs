using quaviVan.Interfaces;
using quaviVan.Utils;
using quaviVan.Exceptions;
using quaviVan.Utils.NFC;
using quaviVan.Utils.NFC.TLV_Blocks;

namespace quaviVan.Functions
{
    public class ScanRead_3000
    {
        #region // HF SCAN + DATA READ

        #region // READ COMPLETE BODY AREA, NFC PAGE -> NEEDS MINIMUM V1.8

        /// <summary>
        /// identifies a tag and reads the body area of an NFC tag. The content is returned as plain byte array.
        /// </summary>
        /// <param name="_commHandler"></param>
        /// <param name="_systemMask"></param>
        /// <param name="_tagType"></param>
        /// <param name="_maxScanTimeMs"></param>
        /// <param name="_from"></param>
        /// <param name="_length"></param>
        /// <param name="_maxReadTimeMs"></param>
        /// <returns></returns>
        public static HfScanReadResultInfo IdentifyAndRead(ICommunicationHandler _commHandler, uint _systemMask, out int _tagType, 
            int _maxScanTimeMs, int _from, int _length, int _maxReadTimeMs)
        {
            // The out value must be set before any return, so callers see 0 when no tag is
            // identified.
            _tagType = 0;
            // The scan and the read get separate time budgets, so the call can take up to about
            // _maxScanTimeMs plus _maxReadTimeMs.
            HF_TagInfo taginfo = Scan_3000.IdentifyAndTagDetails_HF(_commHandler, _systemMask, _maxScanTimeMs);
            if (taginfo != null)
            {
                _tagType = taginfo._itagtype;
                // The read uses the system mask the tag was identified with, with its top four
                // bits forced on, and addresses the tag by UID so it reads the same tag the scan
                // found.
                byte[] data = ReadWrite_3000.ReadBytes_HF(_commHandler, taginfo.SystemMaskValue | 0xF0000000u,
                    taginfo.UID, _from, _length, _maxReadTimeMs);

                return new HfScanReadResultInfo(taginfo.UID, data);
            }

            // Null means no tag was identified within _maxScanTimeMs; no read is attempted then.
            return null;
        }


        /// <summary>
        /// identifies a tag and reads the body area of an NFC tag. The content is read completely and analyzed via NFC tags. 
        /// Only NFC memory structures are returned.
        /// </summary>
        /// <param name="_commHandler"></param>
        /// <param name="_systemMask"></param>
        /// <param name="_tagType"></param>
        /// <param name="_maxScanTimeMs"></param>
        /// <param name="_maxReadTimeMs"></param>
        /// <returns></returns>
        public static HfScanReadNfcResultInfo IdentifyAndReadNfcMemoryStructure(ICommunicationHandler _commHandler, uint _systemMask, out int _tagType,
            int _maxScanTimeMs, int _maxReadTimeMs)
        {
            // The out value must be set before any return; it stays 0 when no tag is found.
            _tagType = 0;
            HF_TagInfo taginfo = Scan_3000.IdentifyAndTagDetails_HF(_commHandler, _systemMask, _maxScanTimeMs);
            if (taginfo != null)
            {
                _tagType = taginfo._itagtype;
                // Same mask and UID rule as the raw byte read; here the whole body is parsed and
                // only the NFC TLV blocks are kept.
                NfcTLV[] data = ReadWrite_3000.ReadNfcMemoryStructure(_commHandler, taginfo.SystemMaskValue | 0xF0000000u,
                    taginfo.UID, _maxReadTimeMs);

                return new HfScanReadNfcResultInfo(taginfo.UID, data);
            }

            // Null means no tag was identified; no read was attempted.
            return null;
        }


        /// <summary>
        /// identifies a tag and reads the body area of an NFC tag. The content is read completely and analyzed via NFC tags. 
        /// Only NDEF messages are returned.
        /// </summary>
        /// <param name="_commHandler"></param>
        /// <param name="_systemMask"></param>
        /// <param name="_tagType"></param>
        /// <param name="_maxScanTimeMs"></param>
        /// <param name="_maxReadTimeMs"></param>
        /// <returns></returns>
        public static HfScanReadNdefResultInfo IdentifyAndReadNdefMessage(ICommunicationHandler _commHandler, uint _systemMask, out int _tagType,
            int _maxScanTimeMs, int _maxReadTimeMs)
        {
            // The out value must be set before any return; it stays 0 when no tag is found.
            _tagType = 0;
            HF_TagInfo taginfo = Scan_3000.IdentifyAndTagDetails_HF(_commHandler, _systemMask, _maxScanTimeMs);
            if (taginfo != null)
            {
                _tagType = taginfo._itagtype;
                // Same mask and UID rule as the other reads; only the NDEF message TLV is
                // returned.
                NdefMessageTlv data = ReadWrite_3000.ReadNdefMessage(_commHandler, taginfo.SystemMaskValue | 0xF0000000u,
                    taginfo.UID, _maxReadTimeMs);

                return new HfScanReadNdefResultInfo(taginfo.UID, data);
            }

            return null;
        }

        #endregion

        #endregion
    }
}
