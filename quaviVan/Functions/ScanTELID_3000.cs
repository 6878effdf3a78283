using System;
using quaviVan.Exceptions;
using quaviVan.Functions.SubFunctions;
using quaviVan.Interfaces;
using quaviVan.Protocols;
using quaviVan.Utils;

namespace quaviVan.Functions
{
    /// <summary>
    /// This class implements functions which read sensor data
    /// </summary>
    public class ScanTELID_3000
    {
        #region // DEVICE SPECIFIC SENSOR DATA READS

        /// <summary>
        /// reads sensor data
        /// </summary>
        /// <param name="_commHandler">pointer to communication handler instance</param>
        /// <param name="_sensorType"> sensor type</param>
        /// <param name="_maxScanTimeMs"></param>
        /// <returns> on success returns the sensor data, otherwise returns 'null' </returns>
        public static TELIDSensorResultInfo GetSensorData(ICommunicationHandler _commHandler, int _sensorType, int _maxScanTimeMs = 1000)
        {
            DateTime read_start_time = DateTime.Now;
            TELIDSensorResultInfo result;

            // A do-while makes at least one sensor request, even when _maxScanTimeMs is 0 or
            // negative; retries follow with no delay between them.
            do
            {
                // The cast keeps only the low 8 bits, so for example 257 becomes sensor type 1.
                result = iIDL_3000.GetSensor(_commHandler, (byte)_sensorType);
                if (result != null)
                {
                    return result;
                }
            }
            while ((DateTime.Now - read_start_time).TotalMilliseconds < _maxScanTimeMs);

            // Null means every request within the time budget returned null.
            return null;
        }
        
        #endregion
    }
}
