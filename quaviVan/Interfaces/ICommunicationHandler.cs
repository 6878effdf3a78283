using System;
using System.Threading.Tasks;

namespace quaviVan.Interfaces
{
    /// <summary>
    /// Communication handler interface to external hardware devices.
    /// </summary>
    public interface ICommunicationHandler
    {
        /// <summary>Gets or sets the reader parameters.</summary>
        /// <value>The current reader parameters.</value>
        Utils.ReaderParameters InternalReaderParams
        {
            // Read or replaced as a whole object through this property.
            get;
            set;
        }
        /// <summary>Returns whether port is open.</summary>
        /// <returns>True if port is open.</returns>
        bool IsOpen
        {
            get;
        }
        /// <summary>Returns whether port is currently opening.</summary>
        /// <returns>True if port is opening.</returns>
        bool IsOpening
        {
            // OpenPortStart returns immediately, so IsOpen can still be false right after it.
            // Check this or wait for OpenPortThreadFinished before sending.
            get;
        }

        /// <summary>Gets or sets the default timeout in ms.</summary>
        int Timeout
        {
            // Used by SendAndReceive and ReceiveOnly whenever their _maxWaitTimeMs is left at
            // Int32.MinValue.
            get;
            set;
        }

        /// <summary>Sets Data Terminal Ready (DTR) to the specified enable state.</summary>
        bool DtrEnable
        {
            // Set this before opening, since OpenPortAsync and OpenPortStart apply the previously
            // set properties when the port opens.
            get;
            set;
        }
        /// <summary>Sets Ready To Send (RTS) to the specified enable state.</summary>
        bool RtsEnable
        {
            // Set this before opening, like DtrEnable, so it is applied when the port opens.
            get;
            set;
        }

        /// <summary>The baud rate (bits per second) for communications.</summary>
        /// <value>New baud rate</value>
        int Baudrate
        {
            // There is no getter, so callers must keep the set rate themselves if they need it
            // later.
            set;
        }

        /// <summary>Gets or sets whether protocol checks are disabled.</summary>
        bool ProtocolCheckDisable
        {
            get;
            set;
        }




        /// <summary>OpenPort thread finished event.</summary>
        event EventHandler OpenPortThreadFinished;

        #region Port open/close
        /// <summary>Opens the communication port.</summary>
        void OpenPort();
        /// <summary>
        /// Opens the communication port asynchronously.
        /// The previously set properties are applied on opening the port.
        /// </summary>
        Task OpenPortAsync();
        /// <summary>
        /// Starts a thread to open the communication port asynchronously.
        /// The previously set properties are applied on opening the port.
        /// This function returns immediately.
        /// </summary>
        void OpenPortStart();

        /// <summary>Closes the communication port. Does nothing if the port is already closed.</summary>
        void ClosePort();
        #endregion

        #region Communication
        /// <summary>Executes the specified command.</summary>
        /// <param name="_cmdToSend">Command including length byte and CRC as well as STX and ETX</param>
        /// <param name="_isZendenixProt">Whether command is part of ZENDENIX protocol</param>
        /// <param name="_maxWaitTimeMs">Timeout in ms. Defaults to the current timeout stored in the class.</param>
        /// <returns>Result, includes length byte, result status, result information and CRC</returns>
        byte[] SendAndReceive(byte[] _cmdToSend, bool _isZendenixProt = false, int _maxWaitTimeMs = Int32.MinValue);

        /// <summary>
        /// Sends the command to the reader
        /// </summary>
        /// <param name="_cmdToSend">Command to be sent</param>
        void SendOnly(byte[] _cmdToSend);

        /// <summary>
        /// Receives the data, independent of a prior command sent
        /// </summary>
        /// <param name="_clearInBuffer">Should the input buffer of the port be cleared before receiving?</param>
        /// <param name="_maxWaitTimeMs">Maximum timeout (leave out to use saved default timeout)</param>
        /// <returns>Received data or null in case of error</returns>
        byte[] ReceiveOnly(bool _clearInBuffer, int _maxWaitTimeMs = Int32.MinValue);
        #endregion
    }
}
