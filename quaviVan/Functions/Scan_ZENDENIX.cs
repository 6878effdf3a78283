using System;
using System.Collections.Generic;
using System.Linq;
using quaviVan.Exceptions;
using quaviVan.Functions.SubFunctions;
using quaviVan.Interfaces;
using quaviVan.Protocols;
using quaviVan.Utils;

namespace quaviVan.Functions
{
    /// <summary>
    /// This class implements functions for HF scans and personal badge identification
    /// </summary>
    public class Scan_ZENDENIX
    {
        #region // HF SCAN

        /// <summary>
        /// Identify HF-UID
        /// </summary>
        /// <param name="_commHandler">Instance of CommunicationHandler</param>
        /// <param name="_systemMask">System mask</param>
        /// <param name="_maxScanTimeMs">Maximum scan time in ms</param>
        /// <returns>Array of UID bytes, or null if no UID has been found</returns>
        public static byte[] Identify_HF(ICommunicationHandler _commHandler, uint _systemMask, out int _tagType, int _maxScanTimeMs = 1000)
        {
            // The single-tag result is the first entry of the full list. An empty list is reported
            // as null, the same as no tag.
            List<byte[]> uids = IdentifyAll_HF(_commHandler, _systemMask, out _tagType, _maxScanTimeMs);
            if (uids != null && uids.Count > 0)
            {
                return uids[0];
            }

            return null;
        }

        /// <summary>
        /// Identify HF-UID
        /// </summary>
        /// <param name="_commHandler">Instance of CommunicationHandler</param>
        /// <param name="_systemMask">System mask</param>
        /// <param name="_maxScanTimeMs">Maximum scan time in ms</param>
        /// <returns></returns>
        public static HfScanResultInfo Identify_HfScanResultInfo(ICommunicationHandler _commHandler, uint _systemMask, out int _tagType, int _maxScanTimeMs = 1000)
        {
            // Wraps the first UID only. The tag type comes from the protocol call that produced
            // the list.
            byte[] uid = Identify_HF(_commHandler, _systemMask, out _tagType, _maxScanTimeMs);
            if (uid != null)
            {
                return new HfScanResultInfo(uid);
            }
            return null;
        }

        /// <summary>
        /// Identifies all HF-UIDs
        /// </summary>
        /// <param name="_commHandler">Instance of CommunicationHandler</param>
        /// <param name="_systemMask">System mask</param>
        /// <param name="_maxScanTimeMs">Maximum scan time in ms</param>
        /// <returns>List with all UIDs in the antenna field</returns>

        public static List<byte[]> IdentifyAll_HF(ICommunicationHandler _commHandler, uint _systemMask, int _maxScanTimeMs = 1000)
        {
            int _tagType;
            // The tag type is discarded in this public overload.
            return IdentifyAll_HF(_commHandler, _systemMask, out _tagType, _maxScanTimeMs);
        }

        internal static List<byte[]> IdentifyAll_HF(ICommunicationHandler _commHandler, uint _systemMask, out int _tagType, int _maxScanTimeMs)
        {
            _tagType = int.MinValue;
            DateTime read_start_time = DateTime.Now;
            List<byte[]> uidList = null;

            //we need to keep track of the current communication mode. As there is no information from the reader
            //we keep track of it here. In case that the package format changes based on the reader mode, we switch
            //back into the default mode here.
            bool rfTransponderMode = false;
            // Both flags start false, so the first branch tried never sends a mode switch. A
            // switch is sent only when moving between the NFC branches (ISO15693, A, B) and the
            // LEGICLTM branch, in either direction.
            bool nfcPhoneMode = false;
            
            // The body runs at least once regardless of _maxScanTimeMs. With both NFC and LEGICLTM
            // bits set, each pass switches the reader twice: once before LEGICLTM and again at the
            // next pass's first NFC branch.
            do
            {
                //ISO15693 (SLE66)
                if (((_systemMask & (uint)SystemMask.ISO15693) > 0) || ((_systemMask & (uint)SystemMask.ISO14443) > 0) || ((_systemMask & (uint)SystemMask.TYPE5) > 0))
                {
                    if (rfTransponderMode)
                    {
                        Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS);
                        rfTransponderMode = false;
                    }
                    nfcPhoneMode = true;
                    // uidList is overwritten by every call, so after a timeout it holds the last
                    // call's result. A non-null empty list still ends the scan.
                    uidList = ISO15693_ZENDENIX.ReadUIDs(_commHandler, out _tagType);
                    if (uidList != null)
                    {
                        // break only leaves the loop. The reset after the loop still runs before
                        // the list is returned.
                        break;
                    }
                }

                //NFC-A
                if ((_systemMask & (uint)SystemMask.ISO14443A) > 0)
                {
                    if (rfTransponderMode)
                    {
                        Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS);
                        rfTransponderMode = false;
                    }
                    nfcPhoneMode = true;
                    uidList = ISO14443A_ZENDENIX.ReadUIDs(_commHandler, out _tagType);
                    if (uidList != null)
                    {
                        break;
                    }
                }


                //NFC-B
                if ((_systemMask & (uint)SystemMask.ISO14443B) > 0)
                {
                    if (rfTransponderMode)
                    {
                        Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS);
                        rfTransponderMode = false;
                    }
                    nfcPhoneMode = true;
                    uidList = ISO14443B_ZENDENIX.ReadUIDs(_commHandler, out _tagType);
                    if (uidList != null)
                    {
                        break;
                    }
                }

                //ZENDENIX RF Transponders
                if ((_systemMask & (uint)SystemMask.LEGICLTM) > 0)
                {
                    if (nfcPhoneMode)
                    {
                        Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS);
                        nfcPhoneMode = false;
                    }
                    rfTransponderMode = true;
                    uidList = ZendenixRf_ZENDENIX.ReadUIDs(_commHandler, out _tagType);
                    if (uidList != null)
                    {
                        break;
                    }
                }

            }
            while ((DateTime.Now - read_start_time).TotalMilliseconds < _maxScanTimeMs);

            //and set the reader back in HF transponder mode...
            try
            {
                // Always sent after the loop, whether or not a tag was found. Errors are swallowed
                // so a failed reset can neither throw nor replace the scan result.
                Reader_ZENDENIX.SetApplState(_commHandler, (byte)Reader_ZENDENIX.RECORD_START_TYPES.RST_MIS);
            }
            catch { }

            // Null when the time limit elapsed and the last attempted call returned null.
            return uidList;
        }

        /// <summary>
        /// Identify HF-UID and get type of tag
        /// </summary>
        /// <param name="_commHandler">Instance of CommunicationHandler</param>
        /// <param name="_systemMask">System mask</param>
        /// <param name="_maxScanTimeMs">Maximum scan time in ms</param>
        /// <returns></returns>
        public static HF_TagInfo IdentifyAndTagDetails_HF(ICommunicationHandler _commHandler, uint _systemMask, int _maxScanTimeMs = 1000)
        {
            // _tagType is only meaningful when uid is non-null.
            byte[] uid = Identify_HF(_commHandler, _systemMask, out int _tagType, _maxScanTimeMs);

            if (uid != null)
            {
                HF_TagInfo taginfo = new HF_TagInfo(uid, _tagType);
                if (taginfo != null)
                {
                    return taginfo;
                }
            }

            return null;
        }

        #endregion


        #region // ZENDENIX PERSONAL BADGE
        #region // PERSONAL BADGE WITHOUT UID

        /// <summary>
        /// identifies a personal badge
        /// </summary>
        /// <param name="_commHandler">handler to the communication channel</param>
        /// <param name="_systemMask">system mask</param>
        /// <param name="_maxScanTimeMs">maximum scan time (ms)</param>
        /// <returns>on success returns the personal badge ID, otherwise returns 'null'</returns>
        public static PersonalBadgeResultInfo IdentifyPersonalBadgeID(ICommunicationHandler _commHandler, uint _systemMask,
            int _maxScanTimeMs = 1000)
        {
            // Any exception from the read is swallowed and the read is retried until the time
            // limit passes. The body runs at least once.
            DateTime read_start_time = DateTime.Now;

            do
            {
                try
                {
                    // This overload differs from the next one only in passing null instead of a
                    // UID.
                    PersonalBadgeResultInfo perso_id = ZendenixFs_ZENDENIX.ReadPersonalBadgeID(_commHandler, _systemMask, null, 0x00, null);
                    if (perso_id != null)
                    {
                        return perso_id;
                    }
                }
                catch { }
            }
            while ((DateTime.Now - read_start_time).TotalMilliseconds < _maxScanTimeMs);

            return null;
        }
        #endregion


        #region // PERSONAL BADGE WITH UID BUT WITHOUT KEY

        /// <summary>
        /// identifies a personal badge
        /// </summary>
        /// <param name="_commHandler">handler to the communication channel</param>
        /// <param name="_systemMask">system mask</param>
        /// <param name="_UID">content of existing token UID</param>
        /// <param name="_maxScanTimeMs">maximum scan time (ms)</param>
        /// <returns>on success returns the personal badge ID, otherwise returns 'null'</returns>
        public static PersonalBadgeResultInfo IdentifyPersonalBadgeID(ICommunicationHandler _commHandler, uint _systemMask, byte[] _UID,
            int _maxScanTimeMs = 1000)
        {
            // Same retry rule as the overload without UID: exceptions are ignored until time runs
            // out.
            DateTime read_start_time = DateTime.Now;

            do
            {
                try
                {
                    PersonalBadgeResultInfo perso_id = ZendenixFs_ZENDENIX.ReadPersonalBadgeID(_commHandler, _systemMask, _UID, 0x00, null);
                    if (perso_id != null)
                    {
                        return perso_id;
                    }
                }
                catch { }
            }
            while ((DateTime.Now - read_start_time).TotalMilliseconds < _maxScanTimeMs);

            return null;
        }
        #endregion

        #endregion
    }
}
