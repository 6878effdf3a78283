using System;
using System.Collections.Generic;
using quaviVan.Functions.SubFunctions;
using quaviVan.Interfaces;
using quaviVan.Utils;
using quaviVan.Protocols;
using quaviVan.Exceptions;

namespace quaviVan.Functions
{
    /// <summary>
    /// This class combines functions which are specific to UHF-Scan and Read over Protocol v4
    /// </summary>
    public class Scan_v4
    {
        #region // Read UIIs

        /// <summary>
        /// This function performs a scan for UHF-Tags
        /// </summary>
        /// <param name="_commHandler">Instance of CommunicationHandler</param>
        /// <param name="_scanRSSIEnabled">Defines the scan command, with which to perform the scan.
        /// If it is set to true, the command ISO18000-6_AntRSSI is used, otherwise ISO18000-6_Ant</param>
        /// <param name="_maxScanTimeMs">Maximum scan time in ms</param>
        /// <returns>UhfScanResultInfo object containing UIIs, Antenna numbers (and RSSIs)</returns>
        public static UhfScanResultInfo Identify_UhfScan(ICommunicationHandler _commHandler, bool _scanRSSIEnabled, int _maxScanTimeMs = 1000)
        {
            // The RSSI variant returns antenna numbers plus RSSI values; the other returns antenna
            // numbers only.
            if (_scanRSSIEnabled)
            {
                return IdentifyUIIsAntRssi_UHF(_commHandler, _maxScanTimeMs);
            }
            return IdentifyUIIsAnt_UHF(_commHandler, _maxScanTimeMs);
        }

        /// <summary>
        /// Identify UIIDs
        /// </summary>
        /// <param name="_commHandler">Instance of CommunicationHandler</param>
        /// <param name="_maxScanTimeMs">Maximum scan time in ms</param>
        /// <returns>List of UIIs found in scan area</returns>
        public static List<UHF_TagUII> IdentifyUIIs_UHF(ICommunicationHandler _commHandler, int _maxScanTimeMs = 1000)
        {
            // Elapsed time is measured with DateTime.Now, so a system clock change during the loop
            // can shorten or lengthen the effective scan time.
            DateTime read_start_time = DateTime.Now;

            // A do-while always makes one inventory attempt, so _maxScanTimeMs of 0 means a single
            // attempt.
            do
            {
                //inventory ISO18000-6 (needs minimum V1.8)
                List<UHF_TagUII> uidList = ISO18000_6_v4.ReadUIIs(_commHandler);
                // Only null triggers a retry; an empty list is returned immediately as a valid
                // result.
                if (uidList != null)
                {
                    return uidList;
                }
            }
            while ((DateTime.Now - read_start_time).TotalMilliseconds < _maxScanTimeMs);

            // Null means every attempt within _maxScanTimeMs returned null.
            return null;
        }

        /// <summary>
        /// Identify UIIDs with antenna number for special purpose
        /// </summary>
        /// <param name="_commHandler">Instance of CommunicationHandler</param>
        /// <param name="_maxScanTimeMs">Maximum scan time in ms</param>
        /// <returns>UhfScan containing UIDs and Antennas</returns>
        public static UhfScanResultInfo IdentifyUIIsAnt_UHF(ICommunicationHandler _commHandler, int _maxScanTimeMs = 1000)
        {
            DateTime read_start_time = DateTime.Now;

            // At least one attempt is made; retries run back to back until a result arrives or the
            // time runs out.
            do
            {
                //inventory ISO18000-6 for special purpose (needs minimum V1.94)
                UhfScanResultInfo uhfInfo = ISO18000_6_v4.ReadUIIs_Antenna(_commHandler);
                if (uhfInfo != null)
                {
                    return uhfInfo;
                }
            }
            while ((DateTime.Now - read_start_time).TotalMilliseconds < _maxScanTimeMs);

            // Null means every attempt within _maxScanTimeMs returned null.
            return null;
        }


        /// <summary>
        /// Identify UIIDs with antenna number plus RSSI value for special purpose
        /// </summary>
        /// <param name="_commHandler">Instance of CommunicationHandler</param>
        /// <param name="_maxScanTimeMs">Maximum scan time in ms</param>
        /// <returns>UhfScan containing UIDs, Antennas and RSSIs</returns>
        public static UhfScanResultInfo IdentifyUIIsAntRssi_UHF(ICommunicationHandler _commHandler, int _maxScanTimeMs = 1000)
        {
            DateTime read_start_time = DateTime.Now;

            // At least one attempt is made; retries run back to back until a result arrives or the
            // time runs out.
            do
            {
                //inventory ISO18000-6 for special purpose (needs minimum V1.99)
                UhfScanResultInfo uhfInfo = ISO18000_6_v4.ReadUIIs_AntennaRssi(_commHandler);
                if (uhfInfo != null)
                {
                    return uhfInfo;
                }
            }
            while ((DateTime.Now - read_start_time).TotalMilliseconds < _maxScanTimeMs);

            // Null means every attempt within _maxScanTimeMs returned null.
            return null;
        }
        #endregion
    }
}
