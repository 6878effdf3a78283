using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace quaviVan.Communication
{
    // Have not implemented message structure in this class (since this is a low-level COM-port/SerialPort implementation),
    // message structure might be implemented in the higher level implementation (with packet-based retransmission).
    // However, the required variables are populated. Additional error checking required on writing when only some of the
    // packet gets written to the stream correctly, or when the entire packet fails to be written correctly.
    internal class SerialComPort : Interfaces.IComPort
    {
        // Public variable and functions:

        // Events:
        // Event generated when the open port task has been completed.
        public event EventHandler OpenPortThreadFinished;

        // Variables:

        // Variable related to the serial port being open, being opened and being closed:
        public bool IsOpen
        {
            get
            {
                // Takes the same lock as OpenPort, so while an open is in progress (including its
                // 500 ms wait) this blocks until it ends. It is also false when the port object
                // was never created.
                try { lock (mSerialPortLock) { try { if (mSerialPort != null) return mSerialPort.IsOpen; } catch { /* Ignore Exceptions */ } } } catch { /* Ignore Exceptions */ }
                return false;
            }
        }
        /// <summary>
        /// Reports false as soon as a close is requested, even while an opening thread is still
        /// running.
        /// </summary>
        public bool IsOpening { get { return !mPortClosing && mPortOpening; } }
        public bool IsClosing { get { return mPortClosing; } }

        // Additional variables: Used for device power-up functions.
        public bool DtrEnable
        {
            get
            {
                try { lock (mSerialPortLock) { try { if (mSerialPort != null) return mSerialPort.DtrEnable; } catch { /* Ignore Exceptions */ } } } catch { /* Ignore Exceptions */ }
                return false;
            }
            set
            {
                // Ignored when there is no port object. OpenPort raises DTR after opening, so a
                // value set while the port is closed does not survive an open.
                try { lock (mSerialPortLock) { try { if (mSerialPort != null) mSerialPort.DtrEnable = value; } catch { /* Ignore Exceptions */ } } } catch { /* Ignore Exceptions */ }
            }
        }
        public bool RtsEnable
        {
            get
            {
                try { lock (mSerialPortLock) { try { if (mSerialPort != null) return mSerialPort.RtsEnable; } catch { /* Ignore Exceptions */ } } } catch { /* Ignore Exceptions */ }
                return false;
            }
            set
            {
                // Ignored when there is no port object. OpenPort does not touch RTS, so a value
                // set while the port is closed is kept by the SerialPort for the next open.
                try { lock (mSerialPortLock) { try { if (mSerialPort != null) mSerialPort.RtsEnable = value; } catch { /* Ignore Exceptions */ } } } catch { /* Ignore Exceptions */ }
            }
        }

        // Variables: Used for serial port properties which may need to be changed while the port is open.
        public int BaudRate
        {
            set
            {
                // Works whether the port is open or closed. A rate the SerialPort rejects (zero or
                // negative) throws inside and is swallowed.
                try { lock (mSerialPortLock) { try { if (mSerialPort != null) mSerialPort.BaudRate = value; } catch { /* Ignore Exceptions */ } } } catch { /* Ignore Exceptions */ }
                // Set the private field in a separate call, as the port may not be open yet (e.g. can be set while setting the public property).
                mBaudRate = value;
            }
        }

        // Additional variable: BytesAvailable: Useful for determining the number of bytes available to read.
        public int BytesAvailable
        {
            get
            {
                // -1 means there is no port object or the count could not be read (BytesToRead
                // throws on a closed port). This keeps it distinct from 0 bytes waiting.
                try { lock (mSerialPortLock) { try { if (mSerialPort != null) return mSerialPort.BytesToRead; } catch { /* Ignore Exceptions */ } } } catch { /* Ignore Exceptions */ }
                return -1;
            }
        }

        // Private variable and functions:
        // Class objects:
        readonly private object mSerialPortLock = new object();

        // Variables:
        // Serial port related:
        // Variables related to opening/closing the port:
        private volatile bool mPortOpening; // Flagged when the thread starts, and reset when the thread finishes (both successfully or otherwise).
        /// <summary>
        /// Volatile because the opening thread reads it without the lock to decide whether to start
        /// at all.
        /// </summary>
        private volatile bool mPortClosing; // Flagged when the port is to be closed.

        // Serial port object:
        private SerialPort mSerialPort; // Port has always been a .NET SerialPort.

        // Serial port properties: For (mainly) showing a list of properties to the user.
        private int mBaudRate = 57600; // Default value.

        // Threads related:
        private ThreadClass_OpenPort mOpeningThread;

        // Opening thread:
        private class ThreadClass_OpenPort
        {
            // Private variable used to determine whether the thread created by the parent (to open a port) should be closed
            // or disposed of (to not affect the port, leaving the settings of the port and whether it is open or not as they were).
            private volatile bool mOP_Dispose;

            // Reference to parent object (which created this thread), and the thread object itself.
            private readonly SerialComPort mOP_Parent;
            private readonly Thread mOP_ThreadObject;

            // Constructor/Destructor:
            public ThreadClass_OpenPort(SerialComPort _parentInstance)
            {
                mOP_Dispose = false;

                // Variables representing the object which created this thread, and the thread itself.
                mOP_Parent = _parentInstance;

                // Create the thread object.
                mOP_ThreadObject = new Thread(() => ThreadFunction_OpenPort());
                // IsBackground is left false, so a pending open keeps the process alive until it
                // finishes.
                mOP_ThreadObject.Priority = ThreadPriority.Normal;
                mOP_ThreadObject.Name = "OpenPort Thread";

                // Start the thread.
                mOP_ThreadObject.Start();
            }

            /// <summary>
            /// Only sets a flag. It neither stops the thread nor interrupts an OpenPort already in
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
                    // on this worker thread whether or not the port opened.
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
        internal SerialComPort(string _portName)
        {
            // If the name or any setting is rejected, the initializer never assigns the field and
            // mSerialPort stays null. Every member then falls back to its failure value (false, -1
            // or an empty array).
            try
            {
                lock (mSerialPortLock)
                {
                    // A ReadTimeout of 10 ms makes a read that holds the lock give up quickly:
                    // Read throws TimeoutException and ReadBytes returns an empty array. A
                    // WriteTimeout of 50 ms likewise turns a stalled write into false. DTR starts
                    // low, and OpenPort raises it.
                    try
                    {
                        // Create the serial port object, with the required settings.
                        mSerialPort = new SerialPort(_portName)
                        {
                            BaudRate = mBaudRate,
                            Parity = Parity.None,
                            DataBits = 8,
                            StopBits = StopBits.One,
                            Handshake = Handshake.None,
                            ReadTimeout = 10,
                            WriteTimeout = 50,
                            DtrEnable = false,
                            RtsEnable = false
                        };
                    }
                    catch { /* Ignore Exceptions */ }
                }
            }
            catch { /* Ignore Exceptions */ }
        }

        ~SerialComPort()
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

            // Close the port.
            try
            {
                // Waits for any open in progress (including its 500 ms wait), read or write to
                // finish before closing.
                lock (mSerialPortLock)
                {
                    try
                    {
                        // If the port is not open, BaseStream throws and the catch below skips
                        // Close, leaving the port as it was.
                        if (mSerialPort != null)
                        {
                            // Lower the DTR pin, so that any device with the pin connected will be reset (a port without the pin is closed all the same).
                            try { mSerialPort.DtrEnable = false; } catch { /* Ignore Exceptions */ }

                            // Close the underlying stream, then the port.
                            mSerialPort.BaseStream.Close();
                            mSerialPort.Close();

                            // Keep the closed port object (with its settings), so that the port can be opened again.
                        }
                    }
                    catch { /* Ignore Exceptions */ }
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
                // The lock is held through Open and the 500 ms wait, so every other member,
                // including IsOpen and ClosePort, blocks for that time.
                lock (mSerialPortLock)
                {
                    try
                    {
                        // Open port.
                        mSerialPort.Open();

                        // Open throws when the port is missing, in use or already open, and that
                        // is swallowed, so callers check IsOpen afterwards. An already open port
                        // therefore skips the DTR raise and the wait.
                        if (mSerialPort.IsOpen)
                        {
                            // Raise the DTR pin (in case the device requires the pin to be raised to power up the device).
                            mSerialPort.DtrEnable = true;

                            // Wait for the port to initialize.
                            Thread.Sleep(500);
                        }
                    }
                    catch { /* Ignore Exceptions */ }
                }
            }
            catch { /* Ignore Exceptions */ }

            // Set flag that opening the port is completed.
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
            // runs in between. A replaced thread still runs its own OpenPort; a second Open on an
            // open port throws and is swallowed.
            mPortClosing = false; // Reset flag for port being closed.

            // Setup a thread to open the port.
            // If a thread has already been created, dispose of it (so that it only tries to open once).
            if (mOpeningThread != null)
                mOpeningThread.Dispose();

            // Create the thread to open the port in.
            mOpeningThread = new ThreadClass_OpenPort(this);
        }

        // Connect read/write functions (i.e. to only be used after the port has been opened properly).

        public byte[] ReadBytes(int _byteCountToRead)
        {
            // Zero or negative counts, including the -1 from BytesAvailable, return an empty array
            // without touching the port.
            if (_byteCountToRead > 0)
            {
                try
                {
                    lock (mSerialPortLock)
                    {
                        try
                        {
                            byte[] recvdData = new byte[_byteCountToRead];
                            // Read waits up to ReadTimeout for the first byte and returns at most
                            // the requested count, so the two branches below cover every result.
                            // For example, asking for 8 when 3 have arrived returns a 3-byte
                            // array.
                            int bytesReceived = mSerialPort.Read(recvdData, 0, recvdData.Length);

                            if (bytesReceived == recvdData.Length)
                            {
                                // Data received was of the same length as requested, return the complete byte array.
                                return recvdData;
                            }
                            else if (bytesReceived < recvdData.Length) // Received data has not reached the requested length yet (e.g. partially received).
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

            // An empty result can mean no data in time, a closed or missing port, or a bad count.
            // Callers cannot tell these apart.
            return new byte[] { }; // If none of the above conditions are met then return a blank buffer.
        }

        // Read from available bytes: Can be used to read bytes available at the serial port.
        public byte[] ReadBytesAvailable()
        {
            // Reads only what is already buffered. When nothing is waiting the count is 0 and no
            // read is attempted.
            return ReadBytes(BytesAvailable);
        }

        public bool WriteBytes(byte[] _toWrite)
        {
            // Null or empty input returns false without touching the port, so false does not
            // always mean a port failure.
            if (_toWrite != null)
            {
                if (_toWrite.Length > 0)
                {
                    try
                    {
                        lock (mSerialPortLock)
                        {
                            try
                            {
                                // Write blocks until the bytes are handed to the driver or
                                // WriteTimeout expires. Only a return without an exception gives
                                // true.
                                mSerialPort.Write(_toWrite, 0, _toWrite.Length);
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
