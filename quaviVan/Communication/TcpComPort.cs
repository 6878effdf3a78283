using System;
using System.Net.Sockets;
using System.Net;
using System.Threading.Tasks;
using System.Threading;

namespace quaviVan.Communication
{
    // Have not implemented message structure in this class (since this is a low-level TCP/IP protocol implementation),
    // message structure will be implemented in the higher level implementation of the library.
    // However, the required variables are populated. Additional error checking required on writing when only some of the
    // packet gets written to the stream correctly, or when the entire packet fails to be written correctly.
    internal class TcpComPort : Interfaces.IComPort
    {
        // Public variable and functions:

        // Events:
        // Event generated when the open port task has been completed.
        public event EventHandler OpenPortThreadFinished;

        // Variables:

        // Variables related to the remote and local IP endpoints:
        internal IPEndPoint RemoteEndPoint { get; private set; }
        internal IPEndPoint LocalEndPoint // Not for internal use.
        {
            get
            {
                // Null before the first OpenPort, after ClosePort (which drops the client), or
                // when the query throws.
                try { lock (mTcpClientLock) { try { if (mTcpClient != null) return mTcpClient.Client.LocalEndPoint as IPEndPoint; } catch { /* Ignore Exceptions */ } } } catch { /* Ignore Exceptions */ }
                return null;
            }
        }

        // Variables related to the port being open, being opened and being closed:
        public bool IsOpen
        {
            get
            {
                // Socket.Connected reflects the last send or receive, so a peer that went away
                // reads as open until an operation fails.
                try { lock (mTcpClientLock) { try { if (mTcpClient != null && mTcpClient.Client != null) return mTcpClient.Client.Connected; } catch { /* Ignore Exceptions */ } } } catch { /* Ignore Exceptions */ }
                return false;
            }
        }
        /// <summary>
        /// Reports false as soon as a close is requested, even while an opening thread is still
        /// running.
        /// </summary>
        public bool IsOpening { get { return !mPortClosing && mPortOpening; } }
        public bool IsClosing { get { return mPortClosing; } }

        // Additional variables: Used in case device needs to be powered up/reset using a serial port attribute.
        public bool DtrEnable { get { return false; } set { } }
        /// <summary>
        /// TCP has no such pins. Both setters discard the value and both getters always return
        /// false, so callers can toggle them on any port type.
        /// </summary>
        public bool RtsEnable { get { return false; } set { } }

        // Variables: Used for port properties which may need to be changed while the port is open.
        public int BaudRate { set { } } // No baudrate for TCP/IP.

        // Additional variable: BytesAvailable: Can be useful for determining the number of bytes available to read for the TCP port when used non-blocking.
        public int BytesAvailable
        {
            get
            {
                // -1 when there is no client (before opening or after ClosePort) or when the query
                // throws. 0 means connected with nothing waiting.
                try { lock (mTcpClientLock) { try { if (mTcpClient != null && mTcpClient.Client != null) return mTcpClient.Client.Available; } catch { /* Ignore Exceptions */ } } } catch { /* Ignore Exceptions */ }
                return -1;
            }
        }

        // Private variable and functions:
        // Class objects:
        readonly private object mTcpClientLock = new object(); // Lock object used to prevent thread collisions while reading/writing.

        // Variables:
        // TCP/IP port related:
        private TcpClient mTcpClient; // For TCP/IP
        /// <summary>
        /// Kept so that each OpenPort, which builds a new TcpClient, binds it to the same local
        /// endpoint. A bind failure is swallowed and leaves the port not open.
        /// </summary>
        private readonly IPEndPoint mConstructorLocalEndPoint;

        // Variables related to opening/closing the port:
        private volatile bool mPortOpening; // Flagged when the thread starts, and reset when the thread finishes (both successfully or otherwise).
        private volatile bool mPortClosing; // Flagged when the port is to be closed.

        // Threads related:
        private ThreadClass_OpenPort mOpeningThread;

        // Opening thread:
        private class ThreadClass_OpenPort
        {
            // Private variable used to determine whether the thread created by the parent (to open a port) should be closed
            // or disposed of (to not affect the port, leaving the settings of the port and whether it is open or not as they were).
            private volatile bool mOP_Dispose;

            // Reference to parent object (which created this thread), and the thread itself.
            private readonly TcpComPort mOP_Parent;
            private readonly Thread mOP_ThreadObject;

            // Constructor/Destructor:
            public ThreadClass_OpenPort(TcpComPort _parentInstance)
            {
                mOP_Dispose = false;

                // Variables representing the object which created this thread, and the thread itself.
                mOP_Parent = _parentInstance;

                // Create the thread object.
                mOP_ThreadObject = new Thread(() => ThreadFunction_OpenPort());
                // IsBackground is left false, so a pending connect keeps the process alive until
                // it finishes.
                mOP_ThreadObject.Priority = ThreadPriority.Normal;
                mOP_ThreadObject.Name = "OpenPort Thread";

                // Start the thread.
                mOP_ThreadObject.Start();
            }

            /// <summary>
            /// Only sets a flag. It neither stops the thread nor interrupts a Connect already in
            /// progress.
            /// </summary>
            public void Dispose()
            {
                // Tell the thread to dispose of itself once done.
                mOP_Dispose = true;
            }

            // Thread Function:
            private void ThreadFunction_OpenPort()
            {
                // If closing, don't open the port yet.
                if (mOP_Parent.mPortClosing)
                    return;

                // Open/Close port:
                try
                {
                    // Reached only when no close was requested before the thread began. The early
                    // return above also skips OpenPortThreadFinished; otherwise that event fires
                    // on this worker thread whether or not the connection succeeded.
                    mOP_Parent.OpenPort();

                    // Close the port if disposed, unless a newer opening thread has replaced this one (the port is then its own).
                    if (mOP_Dispose && mOP_Parent.mOpeningThread == this)
                        mOP_Parent.ClosePort();
                }
                catch { /* Ignore Exceptions */ }

                // Event to the main program to let it know that the opening has completed.
                mOP_Parent.OpenPortThreadFinished?.Invoke(mOP_Parent, new EventArgs());
            }
        }

        // Constructor/Destructor functions:
        internal TcpComPort(IPEndPoint _remoteEndPoint, IPEndPoint _localEndPoint = null)
        {
            // No connection is made here. A null remote endpoint is stored as given; it only makes
            // Connect throw, and OpenPort swallows that.
            RemoteEndPoint = _remoteEndPoint;
            mConstructorLocalEndPoint = _localEndPoint;
        }
        
        ~TcpComPort()
        {
            // Runs on the finalizer thread and waits on the same lock as the other members.
            ClosePort();
        }

        // Functions:

        // Close any port which is currently still open.
        public void ClosePort()
        {
            // Set flag that port is to be closed.
            mPortClosing = true;

            // Dispose of any original opening threads.
            if (mOpeningThread != null)
                mOpeningThread.Dispose();

            // Closes the TcpClient (Wrapper of System.Net.Sockets.Socket object, hence the object is not deleted explicitly)
            // and then sets the object to null.
            try
            {
                // Waits for a Connect in progress or a read or write to finish. A blocked Connect
                // is not aborted.
                lock (mTcpClientLock)
                {
                    try
                    {
                        // Close port.
                        if (mTcpClient != null)
                            mTcpClient.Close();
                    }
                    catch { /* Ignore Exceptions */ }
                }
            }
            catch { /* Ignore Exceptions */ }

            try
            {
                // After this, reads and writes hit a null client, are caught, and return an empty
                // array or false. The next OpenPort creates a fresh client.
                lock (mTcpClientLock)
                {
                    // Set object to null.
                    mTcpClient = null;
                }
            }
            catch { /* Ignore Exceptions */ }
        }

        // Open a port in the current thread.
        public void OpenPort()
        {
            // Set flag that opening the port has begun.
            mPortOpening = true;

            // Reset flag for port closing (as it is being opened).
            mPortClosing = false;

            // Open the port.
            try
            {
                // The lock is held through Connect, which blocks until the connection succeeds or
                // fails. IsOpen, ClosePort, reads and writes all wait for it.
                lock (mTcpClientLock)
                {
                    try
                    {
                        // If a TcpClient already exists, close it first.
                        if (mTcpClient != null)
                        {
                            // A closed TcpClient cannot connect again, so each open builds a new
                            // one and closes the previous one here to release its socket.
                            try
                            {
                                // Close the previous port attempt.
                                if (mTcpClient != null)
                                    mTcpClient.Close();
                            }
                            catch { /* Ignore Exceptions */ }
                        }

                        // Open a TcpClient object, and connect it to the remote endpoint. Bind it to the local endpoint, if specified.
                        if (mConstructorLocalEndPoint != null)
                            mTcpClient = new TcpClient(mConstructorLocalEndPoint);
                        else
                            mTcpClient = new TcpClient();

                        // Connect throws when the endpoint refuses or is unreachable. The catch
                        // then skips setting the receive timeout, and IsOpen stays false.
                        mTcpClient.Connect(RemoteEndPoint);

                        // Bound blocking reads (like the serial port's read timeout), so that a read does not hold the lock while the port is closed or written.
                        mTcpClient.Client.ReceiveTimeout = 10;
                    }
                    catch { /* Ignore Exceptions */ }
                }
            }
            catch { /* Ignore Exceptions */ }

            // Set flag that opening the port has completed.
            mPortOpening = false;
        }

        // Open a port using a task.
        public async Task OpenPortAsync()
        {
            // Setup a task to open the port.
            await Task.Run(() => OpenPort());
        }

        // Open a port using an independent managed thread object.
        public void OpenPortStart()
        {
            // Set flags:
            mPortOpening = true; // Set flag to port being opened.
            // These are set on the caller's thread before the new thread starts. IsOpening is
            // therefore true on return, and the thread's closing check passes unless ClosePort
            // runs in between.
            mPortClosing = false; // Reset flag for port being closed.

            // Setup a thread to open the port.
            // If a thread has already been created, dispose of it (so that it only tries to open once).
            if (mOpeningThread != null)
                mOpeningThread.Dispose();

            // Create the thread to open the port in.
            mOpeningThread = new ThreadClass_OpenPort(this);
        }

        // Connect read/write functions (i.e. to only be used after the port has been opened properly):
        public byte[] ReadBytes(int _byteCountToRead)
        {
            // Zero or negative counts, including the -1 from BytesAvailable, return an empty array
            // without touching the socket.
            if (_byteCountToRead > 0)
            {
                try
                {
                    lock (mTcpClientLock)
                    {
                        try
                        {
                            byte[] recvdData = new byte[_byteCountToRead];
                            // Receive returns at most the requested count. After 10 ms with no
                            // data it throws and an empty array is returned. A peer that closed
                            // gracefully yields 0, which also gives an empty array. For example,
                            // asking for 100 with 40 buffered returns 40 bytes.
                            int bytesReceived = mTcpClient.Client.Receive(recvdData, 0, recvdData.Length, SocketFlags.None);

                            if (bytesReceived == recvdData.Length)
                            {
                                // Data received was of the same length as requested, return the complete byte array.
                                return recvdData;
                            }
                            else if (bytesReceived < recvdData.Length) // Received data has not reached the correct length yet (e.g. partially received from network).
                            {
                                // Copy the received bytes into a smaller byte array and return that.
                                byte[] recvdDataCopy = new byte[bytesReceived];

                                Array.Copy(recvdData, recvdDataCopy, recvdDataCopy.Length);

                                return recvdDataCopy;
                            }
                        }
                        catch { /* Ignore Exceptions */ }
                    }
                }
                catch { /* Ignore Exceptions */ }
            }

            return new byte[] { }; // If none of the above conditions are met then return a blank buffer.
        }

        // Read from available bytes: Can be used to read bytes available at the TcpClient's socket.
        public byte[] ReadBytesAvailable()
        {
            // Reads only what is already buffered. When nothing is waiting the count is 0 and no
            // receive is attempted.
            return ReadBytes(BytesAvailable);
        }

        public bool WriteBytes(byte[] _toWrite)
        {
            // Null or empty input returns false without touching the socket, so false does not
            // always mean a connection failure.
            if (_toWrite != null)
            {
                if (_toWrite.Length > 0)
                {
                    try
                    {
                        lock (mTcpClientLock)
                        {
                            try
                            {
                                // Returns once the bytes are in the socket's send buffer, not when
                                // the peer has them, so true means only that. It throws, giving
                                // false, when there is no connected client.
                                mTcpClient.Client.SendTo(_toWrite, 0, _toWrite.Length, SocketFlags.None, RemoteEndPoint);

                                return true;
                            }
                            catch { /* Ignore Exceptions */ }
                        }
                    }
                    catch { /* Ignore Exceptions */ }
                }
            }

            return false;
        }
    }
}
