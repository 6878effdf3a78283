namespace iIDservice.Models
{
    /// <summary>
    /// Holds the most significant information from a SPC Heartbeat.
    /// </summary>
    public class SpcHeartbeatResult
    {
        /// <summary>
        /// A Timestamp indicating when the cosumer (this application) most recently communicated with the reader.
        /// </summary>
        public System.DateTime Timestamp { get; set; } = default;

        /// <summary>
        /// The serial number of the reporting reader.
        /// </summary>
        public int ReaderID { get; set; } = default;

        /// <summary>
        /// The most recently reported battery level.
        /// Possible values are: LOW, Not_Chargeable, Error, USB_Powered.
        /// </summary>
        public string BatteryStatus { get; set; } = default;

        /// <summary>
        /// The script most recently running on the reporting reader.
        /// Note that in cases where no script is running ScriptName will be empty.
        /// </summary>
        public string ScriptName { get; set; } = default;
    }
}
