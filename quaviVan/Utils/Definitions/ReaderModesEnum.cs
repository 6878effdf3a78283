using System.Collections.Generic;

namespace quaviVan.Utils.Definitions
{
    /// <summary>
    /// List of possible reading modes for the reader
    /// </summary>
    /// <remarks>
    /// DOC = DataLogger On Card
    /// SPC = Sensor Port Connection
    /// </remarks>
    public enum ReaderModesEnum
    {
        /// <summary>
        /// DataLogger On Card
        /// </summary>
        DOC = 0,

        /// <summary>
        /// Sensor Port Connection
        /// </summary>
        SPC = 1
    }
}
