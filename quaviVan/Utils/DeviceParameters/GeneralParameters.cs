namespace quaviVan.Utils.DeviceParameters
{
    /// <summary>
    /// General reader parameters (EEPROM area 0x00..0x3F)
    /// </summary>
    public class GeneralParameters
    {
        private readonly EepromParameter mEepromParameter;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_eepromParameter">EEPROM contents read from the reader</param>
        internal GeneralParameters(EepromParameter _eepromParameter)
        {
            mEepromParameter = _eepromParameter;
        }

        /// <summary>
        /// Gets the EEPROM contents to write to the reader
        /// </summary>
        /// <returns>EEPROM address and content bytes</returns>
        internal EepromParameter GetContentsToWrite()
        {
            // Hands back the very instance given to the constructor, so the write uses the address
            // and bytes exactly as they were read, with no copy made.
            return mEepromParameter;
        }
    }
}
