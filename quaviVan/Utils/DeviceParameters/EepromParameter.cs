namespace quaviVan.Utils.DeviceParameters
{
    /// <summary>
    /// Contents of a reader EEPROM area
    /// </summary>
    public class EepromParameter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_eepromGlobalAddress">EEPROM address of the first content byte</param>
        /// <param name="_contentBytes">Content bytes</param>
        internal EepromParameter(int _eepromGlobalAddress, byte[] _contentBytes)
        {
            EepromGlobalAddress = _eepromGlobalAddress;
            // The array reference is kept, not copied, so later changes made through the caller's
            // array show up in ContentBytes.
            ContentBytes = _contentBytes;
        }

        /// <summary>
        /// EEPROM address of the first content byte
        /// </summary>
        internal int EepromGlobalAddress { get; private set; }

        /// <summary>
        /// Content bytes
        /// </summary>
        internal byte[] ContentBytes { get; private set; }
    }
}
