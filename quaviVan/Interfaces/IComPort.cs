using System.Threading.Tasks;

namespace quaviVan.Interfaces
{
    /// <summary>
    /// ComPort interface
    /// This interface embraces typical functionalities of COM ports in drivers.
    /// </summary>
    internal interface IComPort
    {
        /// <summary>OpenPort thread finished event.</summary>
        event System.EventHandler OpenPortThreadFinished;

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
            // Kept apart from IsOpen so a pending open, such as one started by OpenPortStart, can
            // be told from a closed port. OpenPortThreadFinished marks when that thread ends.
            get;
        }
        /// <summary>Returns whether port is currently closing.</summary>
        /// <returns>True if port is closing.</returns>
        bool IsClosing
        {
            get;
        }

        /// <summary>Sets Data Terminal Ready (DTR) to the specified enable state.</summary>
        /// <value>New Enable state</value>
        /// <exception cref="System.InvalidOperationException">Port is not initialized.</exception>
        bool DtrEnable
        {
            get;
            // Throws InvalidOperationException if the port is not initialized.
            set;
        }
        /// <summary>Sets Ready To Send (RTS) to the specified enable state.</summary>
        /// <value>New Enable state</value>
        /// <exception cref="System.InvalidOperationException">Port is not initialized.</exception>
        bool RtsEnable
        {
            get;
            // Throws InvalidOperationException if the port is not initialized.
            set;
        }
        /// <summary>The baud rate (bits per second) for communications.</summary>
        /// <value>New baud rate</value>
        int BaudRate
        {
            // Write-only, with no getter, so callers that need the current rate must keep their
            // own copy. The open methods apply previously set properties, so set this before
            // opening.
            set;
        }

        /// <summary>
        /// Get number of bytes waiting in the port's receive buffer
        /// </summary>
        /// <returns>Number of bytes waiting in buffer</returns>
        int BytesAvailable
        {
            // Counts only what is already buffered. ReadBytes may still return fewer bytes than
            // requested.
            get;
        }

        /// <summary>Closes the COM port. Does nothing if the port is already closed.</summary>
        void ClosePort();

        /// <summary>Opens the COM port.</summary>
        void OpenPort();
        /// <summary>
        /// Opens the COM port asynchronously.
        /// The previously set properties are applied on opening the COM port.
        /// </summary>
        System.Threading.Tasks.Task OpenPortAsync();
        /// <summary>
        /// Starts a thread to open the COM port asynchronously.
        /// The previously set properties are applied on opening the COM port.
        /// This function returns immediately.
        /// </summary>
        void OpenPortStart();

        /// <summary>
        /// Read all currently available data from the COM port.
        /// </summary>
        /// <returns>Array of data read</returns>
        byte[] ReadBytesAvailable();

        /// <summary>Read a specified number of bytes from the COM port.
        /// If less are received, a shorter array is returned.</summary>
        /// <param name="_byteCountToRead">Number of maximum bytes to read</param>
        /// <returns>Array of read bytes</returns>
        byte[] ReadBytes(int _byteCountToRead);

        /// <summary>Sends bytes to the COM port.</summary>
        /// <param name="_toWrite">Byte array. All data are sent.</param>
        /// <returns>true on success</returns>
        bool WriteBytes(byte[] _toWrite);

    }
}
