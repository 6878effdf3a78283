using System;
using System.Collections.Generic;
using quaviVan.Exceptions;
using quaviVan.Functions.SubFunctions;
using quaviVan.Interfaces;
using quaviVan.Protocols;
using quaviVan.Utils;

namespace quaviVan.Functions
{
    /// <summary>
    /// This class implements functions for HF scans
    /// </summary>
    public class Scan_3000
    {
        #region // HF SCAN

        /// <summary>
        /// Identify HF-UID
        /// </summary>
        /// <param name="_commHandler">Instance of CommunicationHandler</param>
        /// <param name="_systemMask">System mask</param>
        /// <param name="_tagType">Tag type</param>
        /// <param name="_maxScanTimeMs">Maximum scan time in ms</param>
        /// <returns>Array of UID bytes, or null if no UID has been found</returns>
        public static byte[] Identify_HF(ICommunicationHandler _commHandler, uint _systemMask, out int _tagType, int _maxScanTimeMs = 1000)
        {
            // Passing false skips the UID+SAK attempt, so an ISO14443A tag's type comes only from
            // ReadUID.
            HfScanResultInfo resultInfo = Identify_HfScanResultInfo(_commHandler, _systemMask, out _tagType, _maxScanTimeMs, false);
            if (resultInfo != null)
            {
                return resultInfo.TagID;
            }

            return null;
        }

        /// <summary>
        /// Identify HF-UID and get type of tag
        /// </summary>
        /// <param name="_commHandler">Instance of CommunicationHandler</param>
        /// <param name="_systemMask">System mask</param>
        /// <param name="_tagType">Tag type</param>
        /// <param name="_maxScanTimeMs">Maximum scan time in ms</param>
        /// <param name="_readISO14443_Sak"></param>
        /// <returns>HF UID scan result</returns>
        public static HfScanResultInfo Identify_HfScanResultInfo(ICommunicationHandler _commHandler, uint _systemMask, out int _tagType, int _maxScanTimeMs, bool _readISO14443_Sak)
        {
            // Each reader call below writes _tagType through its out parameter even when it
            // returns null, so after a failed scan this holds whatever the last attempted call
            // wrote. int.MinValue remains only if no branch ran.
            _tagType = int.MinValue;
            DateTime read_start_time = DateTime.Now;

            // A do-while runs the body at least once, even when _maxScanTimeMs is zero or
            // negative. Branches are tried in this fixed order on every pass, and the first
            // non-null result wins, so the order sets protocol priority. Passes follow each other
            // with no pause.
            do
            {
                //ISO15693, EPC_C1G2
                if (((_systemMask & (uint)SystemMask.ISO15693) > 0) | ((_systemMask & (uint)SystemMask.ISO14443) > 0) | ((_systemMask & (uint)SystemMask.TYPE5) > 0))
                {
                    byte[] uid = ISO15693_3000.ReadUID(_commHandler, out _tagType);
                    if (uid != null)
                    {
                        return new HfScanResultInfo(uid);
                    }
                }

                //reads the MultiTagID (MTID)
                if ((_systemMask & (uint)SystemMask.iIDL) > 0)
                {
                    byte[] mtid = iIDL_3000.ReadROC(_commHandler, out _tagType);
                    if (mtid != null)
                    {
                        return new HfScanResultInfo(mtid);
                    }
                }

                //reads the MultiTagID (MTID)
                if ((_systemMask & 0x00000010u) > 0)
                {
                    byte[] mtid = iIDN_3000.ReadROC(_commHandler, out _tagType);
                    if (mtid != null)
                    {
                        return new HfScanResultInfo(mtid);
                    }
                }

                //searches for UHF tags
                if ((_systemMask & 0x80000000u) > 0)
                {
                    byte[] result = DualHfUhf_3000.Read_UhfEPC(_commHandler, 1, out _tagType);
                    if (result != null)
                    {
                        return new HfScanResultInfo(result);
                    }
                }

                //NFC-A
                if ((_systemMask & (uint)SystemMask.ISO14443A) > 0)
                {
                    if (_readISO14443_Sak)
                    {
                        // Any exception or a null result from the UID+SAK read falls through to
                        // the plain ReadUID below, which then supplies the tag type instead of
                        // GetTagType.
                        try
                        {
                            //read UID + SAK
                            ISO14443A_UidSak uidsak = ISO14443A_3000.ReadUidSak(_commHandler);
                            if (uidsak != null)
                            {
                                // This replaces the type written by ReadUidSak's caller chain, so
                                // the returned type is the one derived from the UID+SAK data.
                                _tagType = uidsak.GetTagType(_commHandler);
                                return new HfScanResultInfo(uidsak.Uid);
                            }
                        }
                        catch { } //do nothing, just try to scan for the iso14443a tags with iip firmware
                    }

                    //read UID
                    byte[] uid = ISO14443A_3000.ReadUID(_commHandler, out _tagType);
                    if (uid != null)
                    {
                        return new HfScanResultInfo(uid);
                    }
                }

                //NFC-F Pico + Felica
                if (((_systemMask & (uint)SystemMask.iIDG) > 0) | ((_systemMask & (uint)SystemMask.PicoPass) > 0))
                {
                    byte[] uid = PICO_3000.ReadUID(_commHandler, _systemMask, out _tagType);
                    if (uid != null)
                    {
                        return new HfScanResultInfo(uid);
                    }
                }

                //NFC-B
                if ((_systemMask & (uint)SystemMask.ISO14443B) > 0)
                {
                    byte[] uid = ISO14443B_3000.ReadUID(_commHandler, out _tagType);
                    if (uid != null)
                    {
                        return new HfScanResultInfo(uid);
                    }
                }

            }
            while ((DateTime.Now - read_start_time).TotalMilliseconds < _maxScanTimeMs);


            // Reached only after the time limit has passed without any protocol returning a
            // result.
            return null;
        }

        /// <summary>
        /// Identifies all HF-UIDs in scanning area
        /// </summary>
        /// <param name="_commHandler">Instance of CommunicationHandler</param>
        /// <param name="_systemMask">System mask</param>
        /// <param name="_maxScanTimeMs">Maximum scan time in ms</param>
        /// <returns>list of byte arrays containing all found UIDs</returns>
        public static List<byte[]> IdentifyAll_HF(ICommunicationHandler _commHandler, uint _systemMask, int _maxScanTimeMs = 1000)
        {
            // Unlike the single-tag scan, no tag type is reported here.
            DateTime read_start_time = DateTime.Now;

            do
            {
                //ISO15693
                if (((_systemMask & (uint)SystemMask.ISO15693) > 0) | ((_systemMask & (uint)SystemMask.ISO14443) > 0) | ((_systemMask & (uint)SystemMask.TYPE5) > 0))
                {
                    // A returned list ends the scan even when it is empty. Only a null list lets
                    // the scan try the next protocol.
                    List<byte[]> uidList = ISO15693_3000.InventoryAnticollision(_commHandler);
                    if (uidList != null)
                    {
                        return uidList;
                    }
                }

                //NFC-A + NFC-B
                if (((_systemMask & (uint)SystemMask.ISO14443A) > 0) | ((_systemMask & (uint)SystemMask.ISO14443B) > 0))
                {
                    // The ISO14443B bit alone also leads here. No separate NFC-B reader call
                    // exists in this method.
                    List<byte[]> uidList = ISO14443A_3000.ReadUIDs(_commHandler);
                    if (uidList != null)
                    {
                        return uidList;
                    }
                }
            }
            while ((DateTime.Now - read_start_time).TotalMilliseconds < _maxScanTimeMs);

            return null;
        }


        /// <summary>
        /// Identifies first tag with given Systemmask and reades UID and Type of tag
        /// </summary>
        /// <param name="_commHandler">Instance of CommunicationHandler</param>
        /// <param name="_systemMask">System mask</param>
        /// <param name="_maxScanTimeMs">Maximum scan time in ms</param>
        /// <returns>Object containing UID and type of tag</returns>
        public static HF_TagInfo IdentifyAndTagDetails_HF(ICommunicationHandler _commHandler, uint _systemMask, int _maxScanTimeMs = 1000)
        {
            // Passing true makes the ISO14443A branch try UID+SAK first so that GetTagType can set
            // the type.
            HfScanResultInfo resultInfo = Identify_HfScanResultInfo(_commHandler, _systemMask, out int tagType, _maxScanTimeMs, true);

            if (resultInfo != null)
            {
                HF_TagInfo taginfo = new HF_TagInfo(resultInfo.TagID, tagType);
                if (taginfo != null)
                {
                    return taginfo;
                }
            }

            return null;
        }

        #endregion
    }
}
