namespace quaviVan.ReaderV5
{
    /// <summary>
    /// Types of the port a reader is connected with
    /// </summary>
    internal enum PortType
    {
        /// <summary>
        /// Serial port
        /// </summary>
        SerialPort = 0,

        /// <summary>
        /// Bluetooth (serial port profile)
        /// </summary>
        Bluetooth = 2,

        /// <summary>
        /// USB (FTDI)
        /// </summary>
        USB = 4
    }
}
