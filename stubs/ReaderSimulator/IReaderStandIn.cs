// Stand-in for the reader hardware: what every simulated reader mode implements.
using System.Collections.Generic;

namespace ReaderSimulator
{
    /// <summary>
    /// One simulated reader. Program calls Process whenever bytes arrive and at least every 50 ms without them,
    /// so a reader that sends on its own (e.g. heartbeats) can do that from Process too.
    /// </summary>
    internal interface IReaderStandIn
    {
        /// <summary>
        /// Takes the complete requests off the received bytes (an incomplete one stays) and gives the bytes to send back
        /// </summary>
        /// <param name="_received">Bytes received and not yet used</param>
        /// <returns>Bytes to send; empty if none</returns>
        byte[] Process(List<byte> _received);
    }
}
