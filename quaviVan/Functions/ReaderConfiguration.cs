using System;
using quaviVan.Utils.DeviceParameters;
using quaviVan.Interfaces;

namespace quaviVan.Functions
{
    /// <summary>
    /// Static functions for reader configuration
    /// </summary>
    public class ReaderConfiguration
    {
        /// <summary>
        /// Performs a device restart
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <returns>success</returns>
        public static bool PerformReaderRestart(ICommunicationHandler _commHandler)
        {
            // The restart is requested through SetSleepOn with 1, and its result is returned
            // unchanged as the success flag.
            return SubFunctions.Reader_3000.SetSleepOn(_commHandler, 1);
        }

        /// <summary>
        /// Reads the reader's general parameters
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <returns>reader parameter as <see cref="GeneralParameters"/> on success; null otherwise</returns>
        public static GeneralParameters ReadGeneralParameters(ICommunicationHandler _commHandler)
        {
            if (_commHandler == null)
                throw new ArgumentNullException("_commHandler");

            // The general parameters are the 64 bytes at 0x00–0x3F, directly below the Bluetooth
            // block that starts at 0x40 (0x00 + 0x40).
            byte[] response = SubFunctions.Reader_3000.ReadBytesEEPROM(_commHandler, 0x0, 0x40);
            // A failed read gives null rather than an exception. The base address 0x0 is stored
            // with the bytes so that the object can later report where it came from.
            if (response != null)
                return new GeneralParameters(new EepromParameter(0x0, response));
            return null;
        }
        /// <summary>
        /// Writes the reader's general parameters
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_param">new GeneralParameters</param>
        /// <returns>success</returns>
        public static bool WriteGeneralParameters(ICommunicationHandler _commHandler, GeneralParameters _param)
        {
            if (_param == null)
                throw new ArgumentNullException("_param");

            // The target address and bytes come from the parameter object, so the write range is
            // whatever GetContentsToWrite reports, not a fixed 0x00 here.
            EepromParameter eepromParam = _param.GetContentsToWrite();
            return SubFunctions.Reader_3000.WriteBytesEEPROM(_commHandler, eepromParam.EepromGlobalAddress, eepromParam.ContentBytes);
        }

        /// <summary>
        /// Reads the reader's bluetooth-parameters
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <returns>reader parameter as <see cref="BluetoothParameters"/> on success; null otherwise</returns>
        public static BluetoothParameters ReadBluetoothParameters(ICommunicationHandler _commHandler)
        {
            if (_commHandler == null)
                throw new ArgumentNullException("_commHandler");

            // The Bluetooth parameters are the 64 bytes at 0x40–0x7F, following the general block.
            // The same 0x40 base is passed to EepromParameter below.
            byte[] response = SubFunctions.Reader_3000.ReadBytesEEPROM(_commHandler, 0x40, 0x40);
            if (response != null)
                return new BluetoothParameters(new EepromParameter(0x40, response));
            return null;
        }
        /// <summary>
        /// Writes the reader's bluetooth-parameters
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. SerialCommunicationHandler)</param>
        /// <param name="_param">new BluetoothParameters</param>
        /// <returns>success</returns>
        public static bool WriteBluetoothParameters(ICommunicationHandler _commHandler, BluetoothParameters _param)
        {
            if (_param == null)
                throw new ArgumentNullException("_param");

            // The address comes from the parameter object, so it must still carry the 0x40 base it
            // was read with.
            EepromParameter eepromParam = _param.GetContentsToWrite();
            return SubFunctions.Reader_3000.WriteBytesEEPROM(_commHandler, eepromParam.EepromGlobalAddress, eepromParam.ContentBytes);
        }
    }
}
