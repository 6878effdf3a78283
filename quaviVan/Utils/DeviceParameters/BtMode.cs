namespace quaviVan.Utils.DeviceParameters
{
    /// <summary>
    /// Indicates the bluetooth connection Operational Mode
    /// </summary>
    public enum BtMode
    {
        /// <summary>
        /// Class of Device report as USB Keyboard: receiver as Server
        /// </summary>
        HID_AutoClient,

        /// <summary>
        /// Standard Spp profile, receiver are Servers
        /// </summary>
        SPP_Server,

        /// <summary>
        /// Unknown device
        /// </summary>
        Unknown
    }
}
