using System;
using quaviVan.Utils.Definitions;
using quaviVan.Interfaces;

namespace quaviVan.Functions
{
    /// <summary>
    /// Static functions for reader personalization
    /// </summary>
    public class ReaderPersonalization
    {
        /// <summary>
        /// Reads the 8 bytes of the reader's custom memory
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_protocolType">The protocol used by this reader</param>
        /// <returns>the 8 content byte on success; null otherwise</returns>
        public static byte[] ReadCustomMemory(ICommunicationHandler _commHandler, int _protocolType = (int)ProtocolTypes.v3StandardNormal)
        {
            // With no protocol given, v3StandardNormal is used and the call goes to Reader_3000.
            // Any value other than the two handled ones throws NotImplementedException instead of
            // returning null.
            switch (_protocolType)
            {
                case (int)ProtocolTypes.v3StandardNormal:
                    return SubFunctions.Reader_3000.ReadCustomMemory(_commHandler);
                case (int)ProtocolTypes.v4StandardNormal:
                    return SubFunctions.Reader_v4.ReadCustomMemory(_commHandler);
                default:
                    throw new NotImplementedException("Protocol type not supported");
            }
        }
        /// <summary>
        /// Writes the reader's custom memory
        /// </summary>
        /// <param name="_commHandler">The current communication handler (e.g. <see cref="SerialCommunicationHandler"/>)</param>
        /// <param name="_customBytes">the 8 bytes to write</param>
        /// <param name="_protocolType">The protocol used by this reader</param>
        /// <returns>success</returns>
        public static bool WriteCustomMemory(ICommunicationHandler _commHandler, byte[] _customBytes, int _protocolType = (int)ProtocolTypes.v3StandardNormal)
        {
            // The byte array goes to the sub-function without a length check here, so the 8-byte
            // size is enforced there, if anywhere. Unknown protocols throw as in ReadCustomMemory.
            switch (_protocolType)
            {
                case (int)ProtocolTypes.v3StandardNormal:
                    return SubFunctions.Reader_3000.WriteCustomMemory(_commHandler, _customBytes);
                case (int)ProtocolTypes.v4StandardNormal:
                    return SubFunctions.Reader_v4.WriteCustomMemory(_commHandler, _customBytes);
                default:
                    throw new NotImplementedException("Protocol type not supported");
            }
        }
    }
}
