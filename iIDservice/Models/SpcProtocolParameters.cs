namespace iIDservice.Models
{
    /// <summary>
    /// This class just holds the SPC protocol parameters used to encode/decode SPC requests.
    /// The default values set here must be manually configured in the Memory Mapping settings of the reader first.
    /// Also make sure to enable the SPC interface in the Memory Mapping settings or the GPIO.PY GPIO Settings to make the SPC commands available.
    /// For the the difference between the MSS and non MSS protocol refer to the SPC User Manual.
    /// If you wish to configure the prefix or suffix please do so over the API or via the GPIO.PY GPIO Settings.
    /// </summary>
    public class SpcProtocolParameters
    {
        /// <summary>
        /// Indicate, <see langword="true"/> if the reader firmware is configured to use the SPC-MSS protocol.
        /// In this case the package will contain a 2-byte Modbus encapsulated Service Layer ID, the ID will be provided in the request or response.
        /// </summary>
        public bool UseMssProtocol { get; set; } = default;

        /// <summary>
        /// Specify an SPC prefix, e.g. &lt;STX>
        /// For the C# API using ASCII encoding, a test prefix should be visible as a character.
        /// </summary>
        public string SpcDataPrefix { get; set; } = "";

        /// <summary>
        /// Specify an SPC suffix e.g. &lt;ETX>.
        /// For the C# API using ASCII encoding, a test suffix should be visible as a character.
        /// </summary>
        public string SpcDataSufix { get; set; } = "\r\n";
    }
}
