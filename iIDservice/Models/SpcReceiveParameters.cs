namespace iIDservice.Models
{
    /// <summary>
    /// Holds parameters for SPC update reception over the API.
    /// </summary>
    public class SpcReceiveParameters
    {
        /// <summary>
        /// Timeout for heartbeats in milliseconds.
        /// Use <see cref="UpdateReportIntervalMs"/> to determine how often to check for timeouts.
        /// Defaults to 5000.
        /// </summary>
        public int HeartbeatTimeoutMs { get; set; } = 5000;

        /// <summary>
        /// Interval in milliseconds determining how often to check for updates.
        /// Defaults to 500.
        /// </summary>
        public int UpdateReportIntervalMs { get; set; } = 500;
    }
}
