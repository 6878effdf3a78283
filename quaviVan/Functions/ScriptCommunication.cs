using System;
using System.Linq;
using quaviVan.Exceptions;
using quaviVan.Interfaces;
using quaviVan.Protocols;
using quaviVan.Functions.SubFunctions;
using quaviVan.Utils.Definitions;

namespace quaviVan.Functions
{
    /// <summary>
    /// provides tools to communicate with a connected script
    /// </summary>
    public static class ScriptCommunication
    {
        /// <summary>
        /// sends data to the connected script
        /// </summary>
        /// <param name="_commHandler">pointer to communication handler instance</param>
        /// <param name="_scriptData">data to send</param>
        /// <param name="_useProtocol">if true then the data is sent within the currently configured sydaRelReader protocol. If false then the data is sent "raw"</param>
        /// <returns>on success returns 'true', otherwise 'false'</returns>
        public static bool SendDataToScript(ICommunicationHandler _commHandler, byte[] _scriptData, bool _useProtocol)
        {
            if (_useProtocol)
            {
                // In protocol mode the data, including null, goes to SendSpcTrigger unchecked, and
                // its result is returned.
                return Reader_v4.SendSpcTrigger(_commHandler, _scriptData);
            }
            else
            {
                if (_scriptData != null)
                {
                    // The raw frame is one byte longer than the payload, with 0x7E first. Example:
                    // {0x01, 0x02} becomes {0x7E, 0x01, 0x02}. An empty payload sends the single
                    // byte 0x7E.
                    Byte[] triggerCmd = new Byte[_scriptData.Length + 1];
                    triggerCmd[0] = 0x7E; //just to be sure that the script has a valid ID
                    Array.Copy(_scriptData, 0, triggerCmd, 1, _scriptData.Length);

                    _commHandler.SendOnly(triggerCmd);
                    // true only means SendOnly returned without throwing. Delivery is not
                    // confirmed.
                    return true;
                }

                // A null payload sends nothing.
                return false;
            }
        }

        /// <summary>
        /// reads raw data from the script.
        /// If the CommunicationHandler protocol is configured then the data is expected in this protocol.
        /// </summary>
        /// <param name="_commHandler">communication handler instance</param>
        /// <param name="_clearBuffer">if true then the receive buffer of the communication object is cleared</param>
        /// <param name="_checkProtocol">if true then assume that the data is protected with the current value of sydaRelReader protocol</param>
        /// <param name="_protocolType">defines the protocol type. 
        /// If no protocol is used for transmission then set this value to quaviVan.Interfaces.CommunicationHandler.ProtocolType.NoProtocol.
        /// Only used if _checkProtocol is 'true'
        /// </param>
        /// <returns>on success contains the raw data, otherwise null.</returns>
        public static byte[] ReceiveDataFromScript(ICommunicationHandler _commHandler, bool _clearBuffer, bool _checkProtocol,
            int _protocolType = (int)ProtocolTypes.v4StandardNormal)
        {
            //enable or disable the check for the protocol
            bool oldState = _commHandler.ProtocolCheckDisable;
            byte[] data = null;
            try
            {
                // The flag is inverted: checking the protocol means leaving the handler's protocol
                // check enabled.
                _commHandler.ProtocolCheckDisable = !_checkProtocol;
                data = _commHandler.ReceiveOnly(_clearBuffer, int.MinValue);

                // Without the check, the received bytes are returned unchanged.
                if (_checkProtocol)
                {
                    switch (_protocolType)
                    {
                        case (int)ProtocolTypes.v3StandardNormal:
                            {
                                if (data != null)
                                {
                                    // A non-zero result byte discards the frame and yields null
                                    // rather than an error.
                                    if (Protocol_3000.GetResultByte(data) == 0)
                                    {
                                        data = Protocol_3000.GetDataBytes(data);
                                    }
                                    else
                                    {
                                        data = null;
                                    }
                                }
                                break;
                            }
                        case (int)ProtocolTypes.v4StandardNormal:
                            {
                                if (data != null)
                                {
                                    if (Protocol_v4.GetResultByte(data) == 0)
                                    {
                                        data = Protocol_v4.GetDataBytes(data);
                                    }
                                    else
                                    {
                                        data = null;
                                    }
                                }
                                break;
                            }
                        default:
                            {
                                // Any other protocol type yields null even when data was received.
                                data = null;
                                break;
                            }
                    }
                }
            }
            catch
            {
                // Every exception, including one from ReceiveOnly, is reported as null.
                data = null;
            }
            // Runs on every path because the catch above swallows all exceptions, so the caller's
            // setting is always restored.
            _commHandler.ProtocolCheckDisable = oldState;
            return data;
        }
    }
}
