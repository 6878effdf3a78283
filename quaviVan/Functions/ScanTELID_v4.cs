using System;
using System.Collections.Generic;
using System.Linq;
using quaviVan.Functions.SubFunctions;
using quaviVan.Interfaces;
using quaviVan.Utils;

namespace quaviVan.Functions
{
    public class ScanTELID_v4
    {
        #region STATIC METHODS

        /// <summary>
        /// reads the temperature sensor value from a connected TELID UHF sensor tag
        /// </summary>
        /// <param name="_commHandler">handler to the communication channel</param>
        /// <param name="_maxScanTimeMs">maximum scan time (ms)</param>
        /// <returns>on success returns the sensor data, otherwise returns 'null'</returns>
        public static TELIDSensorResultInfo GetSensorData(ICommunicationHandler _commHandler, int _maxScanTimeMs = 1000)
        {
            DateTime read_start_time = DateTime.Now;

            // At least one pass runs, even with a zero or negative time budget; passes repeat with
            // no delay.
            do
            {
                // A scan time of 0 gives exactly one inventory attempt per pass, so this loop
                // alone controls the overall time budget.
                List<UHF_TagUII> tags = Scan_v4.IdentifyUIIs_UHF(_commHandler, 0);
                if (tags != null && tags.Count > 0)
                {
                    foreach (UHF_TagUII t in tags)
                    {
                        if (t.IsMssUID)
                        {
                            DIN15459_UID_QCMICS uid_qcmss = t.Get_DIN15459_UID_QCMSS();

                            //check against the product group and the product code of the sensor
                            if ((uid_qcmss.ProductGroup == 'M')
                                && (uid_qcmss.ProductCode == 'C'))
                            {
                                // A tag that returns no reading does not end the pass; the next
                                // matching tag is tried, and the first reading returned wins.
                                TELIDSensorResultInfo sensorResult = ISO18000_6_v4.ReadTemperature(_commHandler, 0, uid_qcmss.GetUIIBytes());
                                if (sensorResult != null)
                                {
                                    return sensorResult;
                                }
                            }
                        }
                    }
                }


            }
            while ((DateTime.Now - read_start_time).TotalMilliseconds < _maxScanTimeMs);

            // Null means no matching tag produced a reading before the time budget ran out.
            return null;
        }
        #endregion
    }
}
