namespace quaviVan.Utils.DeviceParameters
{
    /// <summary>
    /// Bluetooth parameters of the reader (EEPROM area 0x40..0x7F)
    /// </summary>
    public class BluetoothParameters
    {
        /// <summary>
        /// Holds the caller's EepromParameter by reference. GetContentsToWrite returns that same
        /// object, so any change made to it reaches what gets written.
        /// </summary>
        private readonly EepromParameter mEepromParameter;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_eepromParameter">EEPROM contents read from the reader</param>
        internal BluetoothParameters(EepromParameter _eepromParameter)
        {
            mEepromParameter = _eepromParameter;
        }

        /// <summary>
        /// Gets the EEPROM contents to write to the reader
        /// </summary>
        /// <returns>EEPROM address and content bytes</returns>
        internal EepromParameter GetContentsToWrite()
        {
            return mEepromParameter;
        }
    }
}
